/*
 * Holds one hull model (a Brep, an optional half Brep or a mesh) together with its hydrostatic and
 * stability results, and supplies the geometric steps that produce and share those results.
 * CreateHydroSections slices the hull with evenly spaced transverse planes and stores the contour
 * curves and their real spacing in HydroSections and step. DuplicateSFHull deep-copies the
 * geometry and, on request, a subset of the computed values. GetProperty looks up a result by its
 * field name and returns it with a unit description, frame text and category tag. SolveAreaNull
 * sums strip areas across a curve to estimate its area and centroid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Forms;

using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Rhino.UI;
using Color = System.Drawing.Color;
using Label = Eto.Forms.Label;
using Newtonsoft.Json;
using Application = Rhino.RhinoApp;
using Formatting = Newtonsoft.Json.Formatting;

namespace FenreDex;

public partial class SFHull
{
    /// <summary>
    /// DuplicateSFHull copies neither DWL nor ImmersedBrep, so a duplicate starts with both lists
    /// empty.
    /// </summary>
    public List<Curve> DWL = new List<Curve>(0);
    public List<Brep> ImmersedBrep = new List<Brep>(0);
    /// <summary>
    /// Unset marks a point that has not been computed yet. Both DuplicateSFHull branches copy CG,
    /// but CB, CF and M_t are copied only when withProperties is true.
    /// </summary>
    public Point3d CB = Point3d.Unset;
    public Point3d CF = Point3d.Unset;
    public Point3d CG = Point3d.Unset;
    public Point3d M_t = Point3d.Unset;
    /// <summary>
    /// The hull's own frame of reference. GetProperty puts its text into the FoR description of the
    /// "Proper FoR" properties, and DuplicateSFHull(true) copies it.
    /// </summary>
    public Plane FoR = Plane.WorldXY;
    public List<Curve> HydroSections = new List<Curve>(0);
    /// <summary>
    /// NaN until CreateHydroSections runs. Both branches of DuplicateSFHull copy it next to
    /// HydroSections so that the spacing stays paired with the curves.
    /// </summary>
    public double step = Double.NaN;
    
    /// <summary>
    /// DuplicateSFHull copies none of the design grid lists or the timing report.
    /// </summary>
    public List<DesignGridPlane> Sections = new List<DesignGridPlane>();
    public List<DesignGridPlane> Buttocks = new List<DesignGridPlane>();
    public List<DesignGridPlane> Waterlines = new List<DesignGridPlane>();
    public List<DesignGridPlane> DesignDWL = new List<DesignGridPlane>();

    public List<string> TimingReport = new List<string>();

    public List<Curve> StabilityDisplayCurves = new List<Curve>();
    public Point3d CPA = Point3d.Unset;
    public List<Curve> PAcurves = new List<Curve>();

    public Point3d FFpt = Point3d.Unset;
    public Point3d FApt = Point3d.Unset;
    public Point3d FMpt = Point3d.Unset;

    public List<Curve> SACgeom = new List<Curve>();

    /// <summary>
    /// Fixed at 181 slots (indices 0 to 180), each null until assigned. DuplicateSFHull gives the
    /// copy a fresh array of nulls.
    /// </summary>
    public SFHull[] Stability = new SFHull[181];

    public List<Compartment> Compartments = new List<Compartment>();

    /// <summary>
    /// Picks the geometry CreateHydroSections slices: 0 or 1 uses Hull, 2 uses HullMesh, and any
    /// other value makes it stop with an error.
    /// </summary>
    public int Source { get; set; }

    public string Name = "My Hull Name";
 
    /// <summary>
    /// Each of these is deep-copied by DuplicateSFHull only when it is non-null.
    /// </summary>
    public Brep HalfHull;
    public Brep Hull;
    public Mesh HullMesh;

    public bool IsMixedTracking { get; set; } = false;

    /// <summary>
    /// These plain doubles default to 0, so a 0 cannot be told apart from a value that was never
    /// computed. Of this block, only Vol, LOA, BOA, WPA, BM_l, BM_t and Weight survive
    /// DuplicateSFHull(true).
    /// </summary>
    public double Vol;
    public double LOA;
    public double BOA;
    public double WPA;
    public double BM_l;
    public double BM_t;
    public double GM_t;
    public bool IsInBalance;
    public double WSA;
    public double LCB;
    public double LCF;
    public double VCB;
    public double TCB;
    public double T;
    /// <summary>
    /// The nullable results can be null. Reading one through GetProperty with a value type such as
    /// double then makes Convert.ChangeType throw.
    /// </summary>
    public double? GT;
    public bool IsPrimaryHP;
    public bool IsSecondaryHP;

    public double LWL;
    public double BWL;
    public double Displ;
    public double LCB_perc;
    public double LCF_perc;
    public double LCB_LCF_perc;
    public double PA;
    public double LCP;
    public double VCP;
    public double? Am;
    public double? AmX;
    public double? Cp;
    public double? Cp_aft;
    public double? Cp_fwd;
    public double? VolumeAft;
    public double? VolumeFwd;
    public double Cb;
    public double? Cm;
    public double Cwp;

    public double LWLonV13;
    public double TPc;
    public double FF;
    public double FA;
    public double FM;
    public double LOAonBOA;
    public double LWLonBWL;
    public double BWLonT;
    public double BWLonBOA;
    public double LWLonT;
    public double FFonFA;
    public double RMat1deg;
    public double VCG;
    public double Trim;
    public double Heel;
    public double ZShift;
    public double GZ;
    public double RM;
    public double Weight;
    
    /// <summary>
    /// None of the constructors sets Source, so it starts at 0 and the Brep path of
    /// CreateHydroSections is used.
    /// </summary>
    public SFHull() {}
    public SFHull(Brep hull) { this.Hull = hull; }
    public SFHull(Brep hull, Brep halfHull) { this.Hull = hull; this.HalfHull = halfHull; }

    /// <summary>
    /// Replaces HydroSections with transverse contours. Type 0 reads parameter as a spacing, type 1
    /// reads it as a section count. An optional preview shows curves as they are made, and an
    /// optional label reports the count and any open curves.
    /// </summary>
    public void CreateHydroSections(int type, double parameter, CustomDisplay prev = null, Label homeLabel = null, bool toMesh = false) // type 0 = LBP, type 1 = Sections
    {
        // Clears old preview geometry before the first plane so that only curves from this run are
        // shown.
        if (prev != null)
        {
            prev.Clear();
            RhinoDoc.ActiveDoc.Views.Redraw();
        }

        // Earlier sections are dropped at the start. An early return below leaves only the curves
        // gathered before it.
        HydroSections.Clear();

        int fails = 0;

        BoundingBox bb = GetBoundingBox();

        Brep hullBrep =  Hull;

        // The LBP line runs along X at the box's minimum Y and Z. Only its length and direction
        // are used.
        Line LBP = new Line(new Point3d(bb.Min.X, bb.Min.Y, bb.Min.Z), new Point3d(bb.Max.X, bb.Min.Y, bb.Min.Z));
        
        // Worked example: LBP = 10000. Type 0 with parameter 500 gives step 500. Type 1 with
        // parameter 10 gives step 1000. Any other type leaves step unchanged, NaN on a fresh hull.
        if (type == 0) { step = parameter; }
        else if (type == 1) { step = LBP.Length / parameter; }

        // The line is shortened by half a step at each end, so planes sit at the centres of equal
        // stations rather than on the bow and stern extremes. With step 1000 it runs from 500 to
        // 9500.
        Line LBPcheck = new Line(new Point3d(bb.Min.X + step / 2, bb.Min.Y, bb.Min.Z), new Point3d(bb.Max.X - step / 2, bb.Min.Y, bb.Min.Z));
        
        Curve checkCurve = LBPcheck.ToNurbsCurve();

        int divs = 0;

        // Continuing the example: type 1 gives divs = 9. Type 0 gives round(9500/500) = 19.
        // Convert.ToInt32 rounds halves to even.
        if (type == 0) { divs = Convert.ToInt32(checkCurve.GetLength()/step); }
        else if (type == 1) { divs = Convert.ToInt32(parameter-1); }
        // DivideByCount with ends included returns divs + 1 parameters, so 9 divisions give 10
        // planes. A null result means the curve could not be divided, and the method stops before
        // touching step.
        double[] t = checkCurve.DivideByCount(divs, true);
        if (t == null)
        {
            Application.WriteLine("*** SWORDFISH ERROR: from Create HydroSection Curves: cannot divide the hull in {0} sections.", parameter);
            return;
        }

        // The actual spacing between the first two planes, stored in step after the loop. In type
        // 0, rounding divs can make it differ from the requested spacing.
        double realStep = (checkCurve.PointAt(t[0])).DistanceTo(checkCurve.PointAt(t[1]));

        Application.WriteLine("Starting sections for {0} intersection planes...", t.Length.ToString());
     
        // Planes take the LBP direction as their normal, so each cut is transverse to the hull's
        // length.
        var sectDir = new Vector3d(LBPcheck.To - LBPcheck.From);

        for (int i = 0; i < t.Length; i++)
        {
            Plane pl = new Plane(new Point3d(checkCurve.PointAt(t[i])), sectDir);

            Curve[] sects;

            // Source 0 and 1 cut the Brep (hullBrep, read once above). Source 2 cuts the mesh at
            // the document's absolute tolerance. Any other source returns, leaving the partial
            // results described above.
            if (Source == 0 || Source == 1)
            {
                if (Hull != null) { sects = Brep.CreateContourCurves(hullBrep, pl); }
                else
                {
                    Application.WriteLine("*** SWORDFISH ERROR: from Create HydroSection Curves: Hull is null.");
                    return;
                }
            }
            else if (Source == 2) { sects = Mesh.CreateContourCurves(HullMesh, pl, (RhinoDoc.ActiveDoc.ModelAbsoluteTolerance)); }
            else
            {
                // Reached for any Source other than 0, 1 or 2.
                Application.WriteLine("*** SWORDFISH ERROR: from Create HydroSection Curves: SFHull source is already Sections.");
                return;
            }
            

            foreach (Curve crv in sects)
            {
                // Open contours are still kept but counted, so the caller gets every curve and a
                // warning instead of losing a section.
                if (!(crv.IsClosed)) { fails++; }
                
                HydroSections.Add(crv);

                if (prev != null) { prev.AddCurve(crv, Color.White); }
            }

            // Redrawing after every plane shows progress in the viewport, at the cost of one
            // redraw per section.
            if (prev != null) { RhinoDoc.ActiveDoc.Views.Redraw(); }
            // Every 100 planes, after the first, a progress line is written and RhinoApp.Wait lets
            // the application process pending events during long runs.
            if (i % 100 == 0 && i != 0)
            {
                Application.WriteLine("Done {0} of {1} section planes", i, t.Length.ToString());
                Application.Wait();
            }
        }

        // Replaces the nominal step set earlier with the measured spacing, so later users of step
        // match the stored curves.
        this.step = realStep;

        if (fails > 0) { RhinoApp.WriteLine("*** SWORDFISH WARNING: from Create HydroSection Curves: There are {0} open curves.", fails); }
        
        // Green label with the curve count when all curves are closed. Orange with the open-curve
        // count otherwise.
        if (homeLabel != null && fails == 0) { homeLabel.Text = "\u2713 " + HydroSections.Count + " Sections"; homeLabel.TextColor = SFPlugin.GreenColor; }
        else if (homeLabel != null && fails > 0) { homeLabel.Text = "\u2713 " + HydroSections.Count + " Sections. " + fails + " are open."; homeLabel.TextColor = Color.Orange.ToEto(); }

        // The preview is emptied once the curves are stored. Only the success path reaches here.
        if (prev != null)
        {
            prev.Clear();
            RhinoDoc.ActiveDoc.Views.Redraw();
        }
    }

    /// <summary>
    /// Returns a new hull with deep-copied geometry. withProperties chooses whether a set of scalar
    /// results and key points come along.
    /// </summary>
    public SFHull DuplicateSFHull(bool withProperties)
    {
        SFHull newHull = new SFHull();

        // Source is copied first, so the duplicate slices the same kind of geometry in
        // CreateHydroSections.
        newHull.Source = this.Source;

        // DuplicateBrep and DuplicateMesh make independent copies, so changing the copy's geometry
        // leaves this hull unchanged.
        if(HalfHull != null) newHull.HalfHull = this.HalfHull.DuplicateBrep();
        if (Hull != null) newHull.Hull = this.Hull.DuplicateBrep();
        if (HullMesh != null) newHull.HullMesh = this.HullMesh.DuplicateMesh();

        newHull.Name = this.Name;

        var cCurves = new List<Curve>();
        // Display curves are copied curve by curve in both modes.
        foreach (Curve c in this.StabilityDisplayCurves) cCurves.Add(c.DuplicateCurve());
        newHull.StabilityDisplayCurves = cCurves;


        // Simple copy: geometry, sections, compartments, step and CG only. All other result fields
        // keep their defaults.
        if (!(withProperties)) // simple copy action
        {
            var hycurves = new List<Curve>();
            foreach (Curve c in this.HydroSections) hycurves.Add(c.DuplicateCurve());
            newHull.HydroSections = hycurves;

            var newCompartments = new List<Compartment>();

            // Each compartment gets a new object with a duplicated Brep and duplicated section
            // curves. The damaged flag is copied by value.
            foreach(Compartment c in this.Compartments)
            {
                var comCopy = new List<Curve>();
                foreach (Curve crv in c.Sections) comCopy.Add(crv.DuplicateCurve());

                newCompartments.Add(new Compartment()
                {
                     BrepGeo = c.BrepGeo.DuplicateBrep(),
                      isDamaged = c.isDamaged,
                       Sections = comCopy
                });
            }

            newHull.Compartments = newCompartments;
            // step goes with HydroSections so the copied sections keep their spacing.
            newHull.step = this.step;
            newHull.CG = this.CG;

            return newHull;
        }

        else
        {
            // Property copy: the same geometry, sections, step and CG as the simple branch, plus
            // the values below.
            var hycurves = new List<Curve>();
            foreach (Curve c in this.HydroSections) hycurves.Add(c.DuplicateCurve());
            newHull.HydroSections = hycurves;

            newHull.step = this.step;
            newHull.CG = this.CG;

            newHull.Name = this.Name;
            // Only these results are copied. Fields such as T, LCB, Displ, GZ and the nullable
            // coefficients stay at their defaults in the duplicate.
            newHull.Vol = this.Vol;
            newHull.LOA = this.LOA;
            newHull.BOA = this.BOA;
            newHull.WPA = this.WPA;
            newHull.CB = this.CB;
            newHull.CF = this.CF;
            newHull.BM_l = this.BM_l;
            newHull.BM_t = this.BM_t;
            newHull.M_t = this.M_t;
            newHull.Weight = this.Weight;

            newHull.FoR = this.FoR;

            // Same deep compartment copy as the simple branch, written with LINQ.
            newHull.Compartments = this.Compartments.Select(c => new Compartment()
            {
                BrepGeo = c.BrepGeo.DuplicateBrep(),
                isDamaged = c.isDamaged,
                Sections = c.Sections.Select(crv => crv.DuplicateCurve()).ToList()
            }).ToList();

            return newHull;
        }
    }

    /// <summary>
    /// Matches name exactly and case-sensitively against a field name. It returns that field
    /// converted to Type, a text that starts with its unit in brackets, a frame-of-reference text,
    /// and a category tag such as "length" or "area".
    /// </summary>
    public void GetProperty<Type>(string name, out Type prop, out string descr, out string FoRdescr, out string datatype)
    {
        if(name == "Name")
        {
            // Convert.ChangeType needs the value to be convertible to Type. A string such as Name
            // works only with Type string or another type that can parse it, and a failed
            // conversion throws.
            prop = (Type)Convert.ChangeType(Name, typeof(Type));
            descr = "Hull's name";
            FoRdescr = "";
            datatype = "string";

            return;
        }

        if (name == "Vol")
        {
            prop = (Type)Convert.ChangeType(Vol, typeof(Type));
            descr = "[mm3] Volume of submerged hull";
            FoRdescr = "World XY";
            // The frame text is "World XY", "Proper FoR: " followed by the hull frame, or empty.
            // It is fixed for each property and not computed.
            datatype = "volume";

            return;
        }

        if(name == "LOA")
        {
            prop = (Type)Convert.ChangeType(LOA, typeof(Type));
            descr = "[mm] Lenght Overall";
            FoRdescr = "Proper FoR: " + FoR.ToString();
            datatype = "length";

            return;
        }

        if (name == "BOA")
        {
            prop = (Type)Convert.ChangeType(BOA, typeof(Type));
            descr = "[mm] Beam Overall";
            FoRdescr = "Proper FoR: " + FoR.ToString();
            datatype = "length";

            return;
        }

        if (name == "WPA")
        {
            prop = (Type)Convert.ChangeType(WPA, typeof(Type));
            descr = "[mm2] Waterplane Area";
            FoRdescr = "World XY";
            datatype = "area";

            return;
        }

        if (name == "BM_l")
        {
            prop = (Type)Convert.ChangeType(BM_l, typeof(Type));
            descr = "[mm] Longitudinal Metacentric Height";
            FoRdescr = "World XY";
            datatype = "length";

            return;
        }

        if (name == "BM_t")
        {
            prop = (Type)Convert.ChangeType(BM_t, typeof(Type));
            descr = "[mm] Transversal Metacentric Height";
            FoRdescr = "World XY";
            datatype = "length";

            return;
        }

        if (name == "IsInBalance")
        {
            prop = (Type)Convert.ChangeType(IsInBalance, typeof(Type));
            descr = "Retrieve the equilibrium condition of the hull.";
            FoRdescr = "World XY";
            datatype = "bool";

            return;
        }

        if (name == "WSA")
        {
            prop = (Type)Convert.ChangeType(WSA, typeof(Type));
            descr = "[mm2] Wetted Surface Area";
            FoRdescr = "World XY";
            datatype = "area";

            return;
        }

        if (name == "LCB")
        {
            prop = (Type)Convert.ChangeType(LCB, typeof(Type));
            descr = "[mm] X coordinate of CB (+ve fwd)";
            FoRdescr = "Proper FoR: " + FoR.ToString();
            datatype = "length";

            return;
        }

        if(name == "LCF")
        {
            prop = (Type)Convert.ChangeType(LCF, typeof(Type));
            descr = "[mm] X coordinate of CF (+ve fwd)";
            FoRdescr = "Proper FoR: " + FoR.ToString();
            datatype = "length";

            return;
        }
        
        if (name == "TPc")
        {
            prop = (Type)Convert.ChangeType(TPc, typeof(Type));
            descr = "[t/cm] tonne per centimeter";
            FoRdescr = "";
            datatype = "t/cm";

            return;
        }

        if (name == "VCB")
        {
            prop = (Type)Convert.ChangeType(VCB, typeof(Type));
            descr = "[mm] X coordinate of CB (+ve fwd)";
            FoRdescr = "Proper FoR: " + FoR.ToString();
            datatype = "length";

            return;
        }

        if (name == "TCB")
        {
            prop = (Type)Convert.ChangeType(TCB, typeof(Type));
            descr = "[mm] Y coordinate of CB (+ve fwd)";
            FoRdescr = "Proper FoR: " + FoR.ToString();
            datatype = "length";

            return;
        }

        if (name == "LWL")
        {
            prop = (Type)Convert.ChangeType(LWL, typeof(Type));
            descr = "[mm] Lenght Waterline";
            FoRdescr = "World XY";
            datatype = "length";

            return;
        }

        if (name == "BWL")
        {
            prop = (Type)Convert.ChangeType(BWL, typeof(Type));
            descr = "[mm] Beam Waterline";
            FoRdescr = "";
            datatype = "length";

            return;
        }

        if (name == "T")
        {
            prop = (Type)Convert.ChangeType(T, typeof(Type));
            descr = "[mm] Draft.";
            FoRdescr = "World XY";
            datatype = "length";

            return;
        }

        if (name == "Displ")
        {
            prop = (Type)Convert.ChangeType(Displ, typeof(Type));
            descr = "[kg] Displacement.";
            FoRdescr = "";
            datatype = "mass";

            return;
        }

        if (name == "LCB_perc")
        {
            prop = (Type)Convert.ChangeType(LCB_perc, typeof(Type));
            descr = "[] X coordinate of CB in percentage of LWL (+ve fwd).";
            FoRdescr = "Proper FoR: " + FoR.ToString();
            datatype = "%";

            return;
        }

        if (name == "LCF_perc")
        {
            prop = (Type)Convert.ChangeType(LCF_perc, typeof(Type));
            descr = "[] X coordinate of CF in percentage of LWL (+ve fwd).";
            FoRdescr = "Proper FoR: " + FoR.ToString();
            datatype = "%";

            return;
        }

        if (name == "LCB_LCF_perc")
        {
            prop = (Type)Convert.ChangeType(LCB_LCF_perc, typeof(Type));
            descr = "[] Delta between LCB and LCF in percentage of LWL.";
            FoRdescr = "Proper FoR: " + FoR.ToString();
            datatype = "%";

            return;
        }

        if (name == "PA")
        {
            prop = (Type)Convert.ChangeType(PA, typeof(Type));
            descr = "[mm2] Projected Area.";
            FoRdescr = "World XY";
            datatype = "area";

            return;
        }

        if (name == "LCP")
        {
            prop = (Type)Convert.ChangeType(LCP, typeof(Type));
            descr = "[mm] X coordiante of Center of Projected Area (+ve fwd).";
            FoRdescr = "World XY";
            datatype = "length";

            return;
        }

        if (name == "VCP")
        {
            prop = (Type)Convert.ChangeType(VCP, typeof(Type));
            descr = "[mm] Z coordinate of Center of Projected Area (+ve fwd).";
            FoRdescr = "World XY";
            datatype = "length";

            return;
        }

        if (name == "Am")
        {
            // Am and the other nullable fields are boxed as null when unset. ChangeType then
            // returns null for a reference Type but throws for a value Type.
            prop = (Type)Convert.ChangeType(Am, typeof(Type));
            descr = "[mm2] Maximum area section of the wetted solid.";
            FoRdescr = "World XY";
            datatype = "area";

            return;
        }

        if (name == "AmX")
        {
            prop = (Type)Convert.ChangeType(AmX, typeof(Type));
            descr = "[mm] X position of the maximum area section plane.";
            FoRdescr = "World XY";
            datatype = "length";

            return;
        }

        if (name == "Cp")
        {
            prop = (Type)Convert.ChangeType(Cp, typeof(Type));
            descr = "[] Prismatic coefficient.";
            FoRdescr = "World XY";
            datatype = "unitless";

            return;
        }

        if (name == "Cp_aft")
        {
            prop = (Type)Convert.ChangeType(Cp_aft, typeof(Type));
            descr = "[] Prismatic coefficient - Afterward Am.";
            FoRdescr = "World XY";
            datatype = "unitless";

            return;
        }

        if (name == "Cp_fwd")
        {
            prop = (Type)Convert.ChangeType(Cp_fwd, typeof(Type));
            descr = "[] Prismatic coefficient - Forward Am.";
            FoRdescr = "World XY";
            datatype = "unitless";

            return;
        }

        if (name == "Cb")
        {
            prop = (Type)Convert.ChangeType(Cb, typeof(Type));
            descr = "[] Block Coefficient.";
            FoRdescr = "Proper FoR: " + FoR.ToString();
            datatype = "unitless";

            return;
        }

        if (name == "Cm")
        {
            prop = (Type)Convert.ChangeType(Cm, typeof(Type));
            descr = "[] Amidship Coefficient.";
            FoRdescr = "";
            datatype = "unitless";

            return;
        }

        if (name == "Cwp")
        {
            prop = (Type)Convert.ChangeType(Cwp, typeof(Type));
            descr = "[] Waterplance Coefficient.";
            FoRdescr = "Proper FoR: " + FoR.ToString();
            datatype = "unitless";

            return;
        }

        if (name == "LWLonV13")
        {
            prop = (Type)Convert.ChangeType(LWLonV13, typeof(Type));
            descr = "[] Slenderness Coefficient";
            FoRdescr = "Proper FoR: " + FoR.ToString();
            datatype = "unitless";

            return;
        }

        if (name == "LWLonBWL")
        {
            prop = (Type)Convert.ChangeType(LWLonBWL, typeof(Type));
            descr = "[] Lenght over Beam";
            FoRdescr = "Proper FoR: " + FoR.ToString();
            datatype = "unitless";

            return;
        }

        if (name == "LWLonT")
        {
            prop = (Type)Convert.ChangeType(LWLonT, typeof(Type));
            descr = "[] Length over Draft";
            FoRdescr = "";
            datatype = "unitless";

            return;
        }

        if (name == "BWLonT")
        {
            prop = (Type)Convert.ChangeType(BWLonT, typeof(Type));
            descr = "[] Beam Waterline over Draft";
            FoRdescr = "World XY";
            datatype = "unitless";

            return;
        }

        if (name == "BWLonBOA")
        {
            prop = (Type)Convert.ChangeType(BWLonBOA, typeof(Type));
            descr = "[] Beam Waterline over Beam";
            FoRdescr = "";
            datatype = "unitless";

            return;
        }

        if (name == "Trim")
        {
            prop = (Type)Convert.ChangeType(Trim, typeof(Type));
            descr = "[°] Trim due to Balance or Stability";
            FoRdescr = "World XY";
            datatype = "degrees";

            return;
        }

        if (name == "Heel")
        {
            prop = (Type)Convert.ChangeType(Heel, typeof(Type));
            descr = "[°] Heel due to Balance or Stability";
            FoRdescr = "World XY";
            datatype = "degrees";

            return;
        }

        if (name == "ZShift")
        {
            prop = (Type)Convert.ChangeType(ZShift, typeof(Type));
            descr = "[mm] Immersion due to Balance or Stability.";
            FoRdescr = "World XY";
            datatype = "length";

            return;
        }

        if (name == "RMat1deg")
        {
            prop = (Type)Convert.ChangeType(RMat1deg, typeof(Type));
            descr = "[kg*m] Righting Moment at 1 degree";
            FoRdescr = "World XY";
            datatype = "moment";

            return;
        }

        if (name == "GZ")
        {
            prop = (Type)Convert.ChangeType(GZ, typeof(Type));
            descr = "[mm] Righting Arm";
            FoRdescr = "World XY";
            datatype = "length";

            return;
        }

        if (name == "FF")
        {
            prop = (Type)Convert.ChangeType(FF, typeof(Type));
            descr = "[mm] Forward Freeboard";
            FoRdescr = "World XY";
            datatype = "length";

            return;
        }

        if (name == "FA")
        {
            prop = (Type)Convert.ChangeType(FA, typeof(Type));
            descr = "[mm] Afterward Freeboard";
            FoRdescr = "World XY";
            datatype = "length";

            return;
        }

        if (name == "FM")
        {
            prop = (Type)Convert.ChangeType(FM, typeof(Type));
            descr = "[mm] Midship Freeboard";
            FoRdescr = "World XY";
            datatype = "length";

            return;
        }

        if (name == "LOAonBOA")
        {
            prop = (Type)Convert.ChangeType(LOAonBOA, typeof(Type));
            descr = "[] LOAonBOA";
            FoRdescr = "";
            datatype = "unitless";

            return;
        }

        if (name == "IsPrimaryHP")
        {
            prop = (Type)Convert.ChangeType(IsPrimaryHP, typeof(Type));
            descr = "[] IsPrimaryHP";
            FoRdescr = "";
            datatype = "bool";

            return;
        }

        if (name == "IsSecondaryHP")
        {
            prop = (Type)Convert.ChangeType(IsSecondaryHP, typeof(Type));
            descr = "[] IsSecondaryHP";
            FoRdescr = "";
            datatype = "bool";

            return;
        }

        if (name == "RM")
        {
            prop = (Type)Convert.ChangeType(RM, typeof(Type));
            descr = "[kg*m] Righting Moment";
            FoRdescr = "World XY";
            datatype = "moment";

            return;
        }

        if (name == "Weight")
        {
            prop = (Type)Convert.ChangeType(Weight, typeof(Type));
            descr = "[kg] Weight";
            FoRdescr = "";
            datatype = "mass";

            return;
        }

        if (name == "GT")
        {
            prop = (Type)Convert.ChangeType(GT, typeof(Type));
            descr = "[] Gross Tonnage";
            FoRdescr = "";
            datatype = "unitless";

            return;
        }
        
        // An unknown name returns default(Type), empty texts and the tag "undefined" instead of
        // throwing.
        prop = default(Type);
        descr = "";
        FoRdescr = "";
        datatype = "undefined";
    }

    /// <summary>
    /// Estimates the area and centroid of curve sec by cutting it with parallel planes. Each pair
    /// of crossing points on a plane forms a strip whose width is the division spacing. dist sets
    /// the target spacing.
    /// </summary>
    public void SolveAreaNull(Curve sec, double dist, out double totArea, out Point3d center)
    {
        totArea = 0;
        center = new Point3d(0, 0, 0);
        var divdist = 0.0;

        // Curves shorter than 1 return zero area and the origin as center.
        if (sec.GetLength() < 1) return;

        var secBB = sec.GetBoundingBox(true);

        var minp = secBB.Min;
        var maxp = secBB.Max;
        // Z is flattened, so the chord is the XY diagonal of the curve's bounding box, and the cut
        // points lie at Z = 0.
        minp.Z = 0;
        maxp.Z = 0;

        var bbchord = new Line(minp, maxp);

        // A chord of 10 or less skips sampling. totArea stays 0 and center stays at the origin.
        if (bbchord.Length > 10)
        {
            // Scaling about the midpoint by (L - dist)/L shortens the chord by dist in total.
            // Example: L = 1000, dist = 100 gives 900.
            bbchord.Transform(Transform.Scale(bbchord.PointAt(0.5), (bbchord.Length - dist) / bbchord.Length));

            Point3d[] divpoints;

            int divs = Convert.ToInt32(bbchord.Length / dist);

            // When dist exceeds the chord, divs rounds to 0, so 2 is used to still get three
            // sample points.
            if (divs == 0) { divs = 2; }

            divdist = bbchord.Length / divs;

            // Example continued: divs = round(900/100) = 9, so divdist = 100 and the chord has 10
            // points, ends included.
            bbchord.ToNurbsCurve().DivideByCount(divs, true, out divpoints);


            foreach (Point3d point in divpoints)
            {
                // A plane with Y as its normal cuts sec along a line of constant Y through each
                // sample point.
                var cutPlane = new Plane(point, Vector3d.YAxis);
                // The intersection tolerance is a fixed 0.1, not the document tolerance used for
                // culling just below.
                var intersections = Intersection.CurvePlane(sec, cutPlane, 0.1);
                CurveIntersections points = null;

                if (intersections != null)
                {
                    points = intersections;

                    var tempPoints = new List<Point3d>();

                    foreach (IntersectionEvent interPoint in points) tempPoints.Add(interPoint.PointA);

                    // Sorting puts crossings in order along the cut, and culling merges
                    // near-duplicates, such as a crossing reported twice at a curve seam.
                    var sortedAndCulledPoints = Point3d.SortAndCullPointList(tempPoints, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);

                    // Only an even count can be split into entry and exit pairs. A plane with an
                    // odd count, such as one touching a vertex, adds nothing.
                    if (sortedAndCulledPoints.Length % 2 == 0) // is the result even
                    {
                        for (int i = 0; i < sortedAndCulledPoints.Length; i++)
                        {
                            if (i % 2 == 0)
                            {
                                var startPointOne = sortedAndCulledPoints[i];
                                var endPointOne = sortedAndCulledPoints[i + 1];

                                // Pairs (0,1), (2,3) and so on are the inside spans. A span of 40
                                // with divdist 100 adds 4000 to totArea.
                                var jointSurf = startPointOne.DistanceTo(endPointOne) * divdist; // multiplied by a shift

                                totArea += jointSurf;

                                var jointCrv = new Line(endPointOne, startPointOne);

                                var jointCP = jointCrv.PointAt(0.5);

                                // The midpoint of each span, weighted by its strip area, adds to a
                                // running first moment that becomes the centroid.
                                center.X += jointCP.X * jointSurf;
                                center.Y += jointCP.Y * jointSurf;
                                center.Z += jointCP.Z * jointSurf;
                            }

                        }

                    }

                }

            }
        }

        // Dividing the moment by the total area gives the area-weighted centroid. When no strip
        // was added, center stays at the origin.
        if (totArea != 0) center = center / totArea;
    }

}
