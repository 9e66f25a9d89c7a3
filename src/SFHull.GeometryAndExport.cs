/*
 * Slices, closes, measures and moves the hull geometry held by SFHull, and exports hydrostatic
 * results per heel angle as tables. GetSBWAtPoint contours HalfHull with three axis planes through
 * a point. CloseHull mirrors an open brep across the world ZX plane and lofts its naked edges to
 * their mirrored copies. GetBoundingBox and TransformGeo read or move whichever of Hull, HalfHull,
 * HullMesh and HydroSections are set, with Source choosing what is measured. ExportCSVData reads
 * Stability entries 0 to 180 and passes each chosen property through FormatNumber for unit
 * conversion, rounding and text.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Rhino;
using Rhino.Collections;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;
using Rhino.Geometry.Collections;
using Rhino.UI;

using Eto.Drawing;
using Eto.Forms;


namespace FenreDex
{
    public partial class SFHull
    {
        /// <summary>
        /// Cuts the brep with three planes through point, normal to X (section), Y (buttock) and Z
        /// (waterline), and returns the cut curves in sec, but and wat. All three out lists are
        /// always assigned, and they are empty when origin is not 0.
        /// </summary>
        public void GetSBWAtPoint(int origin, Point3d point, out List<Curve> sec, out List<Curve> but, out List<Curve> wat)
        {
            // The lists are created first so the early return below can hand back empty, non-null
            // results.
            var outSec = new List<Curve>();
            var outBut = new List<Curve>();
            var outWat = new List<Curve>();

            // Only origin 0 is handled here; any other value writes a note to the Rhino command
            // line and returns the three empty lists.
            if (origin != 0)
            {
                RhinoApp.WriteLine("*** MISSING CODE *** Case with origin != 0 not developed yet");

                sec = outSec;
                but = outBut;
                wat = outWat;

                return;
            }

            Brep hull = new Brep();
            Mesh mesh = new Mesh();

            // Past the guard above origin is 0, so hull is set to HalfHull and all three cuts
            // below are taken from the half hull.
            if (origin == 0)
                hull = HalfHull;
            else if (origin == 1)
                hull = Hull;
            else if (origin == 2)
                mesh = HullMesh;

            // section
            Plane pp = new Plane(point, Vector3d.XAxis);

            // The plane's normal is X, so the section cut is parallel to the world YZ plane at
            // point.X. CreateContourCurves can return more than one curve for a single plane, and
            // each one is copied into the list.
            var crvArraySec = Brep.CreateContourCurves(hull, pp);
            foreach (var item in crvArraySec)
            {
                outSec.Add(item);
            }

            // buttock
            Plane bb = new Plane(point, Vector3d.YAxis);

            // Normal along Y gives a cut parallel to the world ZX plane at the point's Y.
            var crvArrayBut = Brep.CreateContourCurves(hull, bb);
            foreach (var item in crvArrayBut)
            {
                outBut.Add(item);
            }

            // waterline
            Plane ww = new Plane(point, Vector3d.ZAxis);

            // Normal along Z gives a horizontal cut at the point's height.
            var crvArrayWat = Brep.CreateContourCurves(hull, ww);
            foreach (var item in crvArrayWat)
            {
                outWat.Add(item);
            }

            sec = outSec;
            but = outBut;
            wat = outWat;
        }

        /// <summary>
        /// Turns an open half hull into a closed one: it copies hh, mirrors the copy across the
        /// world ZX plane, lofts each naked edge lying off that plane to its mirrored twin, and
        /// joins the lofts with both halves. On success outType and outMsg are empty strings. On
        /// abort outType is "Warning" or "Error", outMsg explains why, and outBreps stays empty. hh
        /// itself is not modified.
        /// </summary>
        public void CloseHull(Brep hh, out List<Brep> outBreps, out string outType, out string outMsg)
        {
            // outBreps is assigned before any check, so every early return still gives an empty
            // list.
            outBreps = new List<Brep>();

            // A solid brep has no open edges to close, so it is refused with a warning rather than
            // an error.
            if (hh.IsSolid)
            {
                outType = "Warning";
                outMsg = "*** SWORDFISH Closing hull message: Your Brep is already closed. Operation aborted.";

                return;
            }

            // check first if it's not positioned across the XZ plane
            BoundingBox bb = hh.GetBoundingBox(true);

            // The box is axis aligned, so its eight corners split into four at minimum Y and four
            // at maximum Y. In the counting branches nCor can therefore only end up 0 or 4. It is
            // 1 when the centre sits exactly on Y = 0.
            Point3d[] corners = bb.GetCorners();

            int nCor = 0;

            // A box centred exactly on Y = 0 straddles the plane. nCor = 1 is neither 0 nor 8, so
            // the check below aborts.
            if (bb.Center.Y == 0)
                nCor = 1;
            else
            {
                // For a hull on the negative side, any corner beyond Y = 0.05 means it crosses the
                // plane by more than that margin. Example: Y from -2000 to 0.03 gives nCor 0 and
                // the method continues, while Y from -2000 to 10 gives nCor 4 and it aborts.
                if (bb.Center.Y < 0)
                {
                    foreach (Point3d p in corners)
                    {
                        if (p.Y > 0.05)
                            nCor += 1;
                    }
                }

                else if (bb.Center.Y > 0)
                {
                    // The same test for a hull on the positive side, with the same 0.05 margin in
                    // model units.
                    foreach (Point3d p in corners)
                    {
                        if (p.Y < -0.05)
                            nCor += 1;
                    }
                }
            }

            // Any count other than no corners or all corners is treated as lying across the plane.
            if (nCor != 0 && nCor != corners.Length)
            {
                outType = "Error";
                outMsg = "*** SWORDFISH Closing hull message: Your Brep seems positioned across the XZ plane. Operation aborted.";
                
                return;
            }

            // Both halves are duplicates, so hh is left untouched and the returned breps do not
            // share geometry with it.
            Brep half = hh.DuplicateBrep();
            Brep mir = hh.DuplicateBrep();

            // Mirroring in the world ZX plane negates Y, which puts the copy on the other side of
            // the centre plane.
            Transform xform_mir = Transform.Mirror(Plane.WorldZX);
            mir.Transform(xform_mir);

            var breps_out = new List<Brep>();

            // DuplicateEdgeCurves(true) returns naked edges only. mir is a duplicate transformed
            // after copying, so its edges come back in the same order. This is what lets index i
            // pair an edge with its mirror image in the loft below.
            var crvs_half = half.DuplicateEdgeCurves(true);
            var crvs_mir = mir.DuplicateEdgeCurves(true);

            var closed_list= new List<int>();

            // check if there are any edges lying on the XZ plane
            for (int i = 0; i < crvs_half.Length; i++)
            {
                // An edge lying in the ZX plane within model tolerance already meets its mirror,
                // so there is no gap to bridge. Its index is recorded here and the loop below
                // skips it.
                bool check = crvs_half[i].IsInPlane(Plane.WorldZX, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);

                if (check)
                    closed_list.Add(i);
            }

            for (int i = 0; i < crvs_half.Length; i++)
            {
                if (!closed_list.Contains(i))
                {
                    // Lofting an edge with its mirror builds the strip that spans the gap across
                    // the centre plane.
                    var crvs_loft = new List<Curve>(){crvs_half[i],crvs_mir[i]};
                    // Unset start and end points, the Normal loft type and closed = false give a
                    // plain open loft between the two curves.
                    var breps = Brep.CreateFromLoft(crvs_loft, Point3d.Unset, Point3d.Unset, LoftType.Normal, false);

                    // Only a loft that returns exactly one brep is kept. Any other result is
                    // dropped without a message, which can leave a gap in the joined hull.
                    if (breps.Length == 1)
                    {
                        breps_out.Add(breps[0]);
                    }
                }
            }

            breps_out.Add(half);
            breps_out.Add(mir);

            // JoinBreps stitches together pieces whose edges meet within model tolerance. Pieces
            // that do not meet stay separate, so more than one brep can come back.
            var closedHull = Brep.JoinBreps(breps_out, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);

            var outHullBreps = new List<Brep>();

            foreach (var brep in closedHull)
            {
                outHullBreps.Add(brep);
            }

            outBreps = outHullBreps;

            // Empty type and message tell the caller the operation succeeded.
            outType = "";
            outMsg = "";
        }

        /// <summary>
        /// Returns the tight bounding box of the geometry picked by Source: 0 is HalfHull, 1 is
        /// Hull, 2 is HullMesh and 3 is the union of the HydroSections curves. BoundingBox.Empty
        /// comes back when the picked object is null, when Source is outside 0 to 3, or when no
        /// section curve has a valid box, so callers should check IsValid.
        /// </summary>
        public BoundingBox GetBoundingBox()
        {
            BoundingBox bb = BoundingBox.Empty;

            if (Source == 0 && HalfHull != null)
                bb = HalfHull.GetBoundingBox(true);
            else if (Source == 1 && Hull != null)
                bb = Hull.GetBoundingBox(true);
            else if (Source == 2 && HullMesh != null)
                bb = HullMesh.GetBoundingBox(true);
            else if (Source == 3)
            {
                // With no section curves there is nothing to measure.
                if (HydroSections == null || HydroSections.Count == 0)
                    return BoundingBox.Empty;

                foreach (Curve crv in HydroSections)
                {
                    // Null curves and curves with an invalid box are skipped, so they do not spoil
                    // the result for the others.
                    if (crv != null)
                    {
                        BoundingBox crvBB = crv.GetBoundingBox(true);

                        if (crvBB.IsValid)
                        {
                            // bb starts as BoundingBox.Empty, which is not valid. The first valid
                            // curve box therefore replaces it, and later boxes are merged in with
                            // Union.
                            if (!bb.IsValid)
                            {
                                bb = crvBB;
                            }
                            else
                            {
                                bb.Union(crvBB);
                            }
                        }
                    }
                }
            }
            
            return bb;
        }

        /// <summary>
        /// Applies t in place to each stored hull form that is set, and to CG, CB and FoR.
        /// HydroSections move only when tSec is true. StabilityDisplayCurves move whenever that
        /// list exists. Everything is changed directly, so applying the same transform twice moves
        /// the geometry twice.
        /// </summary>
        public void TransformGeo(Transform t, bool tSec)
        {
            if (Hull != null)
                Hull.Transform(t);

            if (HalfHull != null)
                HalfHull.Transform(t);

            if (HullMesh != null)
                HullMesh.Transform(t);

            // With tSec false the hull forms move while the sections stay where they were, so the
            // two no longer line up.
            if (tSec)
            {
                foreach (Curve crv in HydroSections)
                {
                    crv.Transform(t);
                }
            }

            CG.Transform(t);
            CB.Transform(t);

            FoR.Transform(t);

            // StabilityDisplayCurves may be null. Returning early here skips nothing else, because
            // those curves are transformed last.
            if (StabilityDisplayCurves == null)
                return;

            foreach (Curve crv in StabilityDisplayCurves)
            {
                crv.Transform(t);
            }
        }

        /// <summary>
        /// Converts value from base units into the unit named for its type, rounds it to decPlace
        /// places and returns it as text. The divide-by-one branches show the base units are mm,
        /// mm2, mm3, degrees, kg*m and kg. type decides which unit string is read. A type or unit
        /// that is not listed, such as "ratio" or "t/cm", leaves the number unconverted. A null
        /// value returns null. Example: 2.5e9 with type "volume" and volUnit "m3" becomes 2.5, and
        /// with comma set the text is "2,5".
        /// </summary>
        private string FormatNumber(double? value, int decPlace, string lenUnit, string areaUnit, string volUnit, string angleUnit, string momUnit, string weiUnit, string type, bool comma)
        {
            if (!value.HasValue)
                return null;

            if (type == "length")
            {
                if (lenUnit == "m")
                    value /= 1000;
                else if (lenUnit == "cm")
                    value /= 10;
                else if (lenUnit == "mm")
                    value /= 1;
            }

            else if (type == "area")
            {
                if (areaUnit == "m2")
                    value /= 1000000;
                else if (areaUnit == "cm2")
                    value /= 100;
                else if (areaUnit == "mm2")
                    value /= 1;
            }

            else if (type == "volume")
            {
                if (volUnit == "m3")
                    value /= 1000000000;
                else if (volUnit == "cm3")
                    value /= 1000;
                else if (volUnit == "mm3")
                    value /= 1;
            }

            else if (type == "angle")
            {
                // Angles are held in degrees. rad multiplies by pi/180, so 90 becomes about
                // 1.5708.
                if (angleUnit == "rad")
                    value = value * Math.PI / 180;
                else if (angleUnit == "deg")
                    value /= 1;
            }

            else if (type == "momentum")
            {
                // kg*m passes through unchanged, while t*m divides by 1000, so 2500 becomes 2.5.
                if (momUnit == "kg*m")
                    value /= 1;
                else if (momUnit == "t*m")
                    value /= 1000;
            }

            else if (type == "weight")
            {
                if (weiUnit == "t")
                    value /= 1000; // 1 ton = 1000 kg
                else if (weiUnit == "q")
                    value /= 100; // 1 quintal = 100 kg
                else if (weiUnit == "kg")
                    value *= 1;
            }

            // Math.Round(double, int) rounds halves to even, so 2.125 at two places gives 2.12.
            // decPlace must lie between 0 and 15, otherwise it throws.
            if (value.HasValue)
                value = Math.Round((double)value, decPlace);

            // ToString uses the current culture, so on some systems the decimal mark is already a
            // comma. The replace below only swaps a dot.
            string realValue = value.ToString();

            // Swapping '.' for ',' does not clash with the export's ';' separator, because commas
            // do not split cells there.
            if (comma)
                realValue = realValue.Replace('.', ',');

            return realValue;
        }

        /// <summary>
        /// Builds two tables of the properties named in propList for heel angles 0 to 180. outData
        /// holds the raw values, one list per property with one entry per angle. outCsv holds
        /// semicolon-separated text: first a header row of angles, then one row per property.
        /// Missing angles and unknown property names produce null in outData and an empty cell in
        /// outCsv, so every row stays 181 cells wide.
        /// </summary>
        public void ExportCSVData(List<string> propList, double waterdensity, bool validOnly, string lenUnit, string areaUnit, string volUnit, string angleUnit, string momUnit, string weiUnit, int dp, bool comma, out List<List<Object>> outData, out List<string> outCsv)
        {
            // stability results don't need to be solved again, since they're stored in SFHulls already

            var outD = new List<List<Object>>();
            var outC = new List<string>();

            var SFHulls = new List<SFHull>();

            // The header starts with an empty cell above the property-name column and then lists 0
            // to 180, each followed by ';'. It therefore ends with a trailing separator that the
            // data rows lack.
            string header = ";";

            for (int i = 0; i < 181; i++)
            {
                header += i.ToString() + ";";
            }

            outC.Add(header);

            // Row v + 1 of outC matches list v of outD, because row 0 is the header. Each text row
            // begins with the property name.
            for (int v = 0; v < propList.Count; v++)
            {
                outD.Add(new List<object>());
                outC.Add(propList[v]);
            }
            
            // Stability is read by index, so it must hold at least 181 entries or this loop
            // throws.
            for (int i = 0; i < 181; i++)
            {
                // heel angle is 'i'

                var hull = Stability[i];

                SFHulls.Add(hull);

                // With no result at this angle, each row gets an empty cell and each data list a
                // null, which keeps the columns aligned.
                if (hull == null)
                {
                    // no row results -- add null to all values and separator ';' to csv
                    for (int v = 0; v < propList.Count; v++)
                    {
                        outD[v].Add(null);
                        outC[v + 1] += ";";
                    }
                }
                else
                {
                    // need to compute hidrostaic values again, since now most probably the model is inclined
                    // but the global hydrostatic values are computed on the upright position

                    if (!hull.IsSecondaryHP)
                        hull.ComputeSecondaryHydroProp(false, waterdensity);

                    // Each case adds the raw property to outD and the converted text to the
                    // matching row. The type string passed to FormatNumber decides which unit
                    // applies.
                    for (int v = 0; v < propList.Count; v++)
                    {
                        string val;

                        switch (propList[v])
                        {
                            // Volume uses volUnit, so with m3 a value of 1.2e9 is written as 1.2.
                            case "Vol":
                                outD[v].Add(hull.Vol);

                                val = FormatNumber(hull.Vol, dp, lenUnit, areaUnit, volUnit, angleUnit, momUnit, weiUnit, "volume", comma);
                                outC[v + 1] += ";" + val;

                                break;

                            // Displacement is formatted as a weight, so weiUnit applies.
                            case "Displ":
                                outD[v].Add(hull.Displ);

                                val = FormatNumber(hull.Displ, dp, lenUnit, areaUnit, volUnit, angleUnit, momUnit, weiUnit, "weight", comma);
                                outC[v + 1] += ";" + val;

                                break;

                            case "LOA":
                                outD[v].Add(hull.LOA);

                                val = FormatNumber(hull.LOA, dp, lenUnit, areaUnit, volUnit, angleUnit, momUnit, weiUnit, "length", comma);
                                outC[v + 1] += ";" + val;

                                break;

                            case "BOA":
                                outD[v].Add(hull.BOA);

                                val = FormatNumber(hull.BOA, dp, lenUnit, areaUnit, volUnit, angleUnit, momUnit, weiUnit, "length", comma);
                                outC[v + 1] += ";" + val;

                                break;

                            // Ratios are passed as "ratio", which FormatNumber does not convert,
                            // so they are only rounded.
                            case "LOAonBOA":
                                outD[v].Add(hull.LOAonBOA);

                                val = FormatNumber(hull.LOAonBOA, dp, lenUnit, areaUnit, volUnit, angleUnit, momUnit, weiUnit, "ratio", comma);
                                outC[v + 1] += ";" + val;

                                break;

                            case "LWL":
                                outD[v].Add(hull.LWL);

                                val = FormatNumber(hull.LWL, dp, lenUnit, areaUnit, volUnit, angleUnit, momUnit, weiUnit, "length", comma);
                                outC[v + 1] += ";" + val;

                                break;

                            case "BWL":
                                outD[v].Add(hull.BWL);

                                val = FormatNumber(hull.BWL, dp, lenUnit, areaUnit, volUnit, angleUnit, momUnit, weiUnit, "length", comma);
                                outC[v + 1] += ";" + val;

                                break;

                            case "T":
                                outD[v].Add(hull.T);

                                val = FormatNumber(hull.T, dp, lenUnit, areaUnit, volUnit, angleUnit, momUnit, weiUnit, "length", comma);
                                outC[v + 1] += ";" + val;

                                break;

                            case "WSA":
                                outD[v].Add(hull.WSA);

                                val = FormatNumber(hull.WSA, dp, lenUnit, areaUnit, volUnit, angleUnit, momUnit, weiUnit, "area", comma);
                                outC[v + 1] += ";" + val;

                                break;

                            case "WPA":
                                outD[v].Add(hull.WPA);

                                val = FormatNumber(hull.WPA, dp, lenUnit, areaUnit, volUnit, angleUnit, momUnit, weiUnit, "area", comma);
                                outC[v + 1] += ";" + val;

                                break;

                            case "Cp":
                                outD[v].Add(hull.Cp);

                                val = FormatNumber(hull.Cp, dp, lenUnit, areaUnit, volUnit, angleUnit, momUnit, weiUnit, "ratio", comma);
                                outC[v + 1] += ";" + val;

                                break;

                            case "Cp_aft":
                                outD[v].Add(hull.Cp_aft);

                                val = FormatNumber(hull.Cp_aft, dp, lenUnit, areaUnit, volUnit, angleUnit, momUnit, weiUnit, "ratio", comma);
                                outC[v + 1] += ";" + val;

                                break;

                            case "Cp_fwd":
                                outD[v].Add(hull.Cp_fwd);

                                val = FormatNumber(hull.Cp_fwd, dp, lenUnit, areaUnit, volUnit, angleUnit, momUnit, weiUnit, "ratio", comma);
                                outC[v + 1] += ";" + val;

                                break;

                            case "Cb":
                                outD[v].Add(hull.Cb);

                                val = FormatNumber(hull.Cb, dp, lenUnit, areaUnit, volUnit, angleUnit, momUnit, weiUnit, "ratio", comma);
                                outC[v + 1] += ";" + val;

                                break;

                            case "Cm":
                                outD[v].Add(hull.Cm);

                                val = FormatNumber(hull.Cm, dp, lenUnit, areaUnit, volUnit, angleUnit, momUnit, weiUnit, "ratio", comma);
                                outC[v + 1] += ";" + val;

                                break;

                            case "Cwp":
                                outD[v].Add(hull.Cwp);

                                val = FormatNumber(hull.Cwp, dp, lenUnit, areaUnit, volUnit, angleUnit, momUnit, weiUnit, "ratio", comma);
                                outC[v + 1] += ";" + val;

                                break;

                            case "LCB":
                                outD[v].Add(hull.LCB);

                                val = FormatNumber(hull.LCB, dp, lenUnit, areaUnit, volUnit, angleUnit, momUnit, weiUnit, "length", comma);
                                outC[v + 1] += ";" + val;

                                break;

                            case "LCF":
                                outD[v].Add(hull.LCF);

                                val = FormatNumber(hull.LCF, dp, lenUnit, areaUnit, volUnit, angleUnit, momUnit, weiUnit, "length", comma);
                                outC[v + 1] += ";" + val;

                                break;

                            case "LCB_perc":
                                outD[v].Add(hull.LCB_perc);

                                val = FormatNumber(hull.LCB_perc, dp, lenUnit, areaUnit, volUnit, angleUnit, momUnit, weiUnit, "ratio", comma);
                                outC[v + 1] += ";" + val;

                                break;

                            case "LCF_perc":
                                outD[v].Add(hull.LCF_perc);

                                val = FormatNumber(hull.LCF_perc, dp, lenUnit, areaUnit, volUnit, angleUnit, momUnit, weiUnit, "ratio", comma);
                                outC[v + 1] += ";" + val;

                                break;

                            case "LCB_LCF_perc":
                                outD[v].Add(hull.LCB_LCF_perc);

                                val = FormatNumber(hull.LCB_LCF_perc, dp, lenUnit, areaUnit, volUnit, angleUnit, momUnit, weiUnit, "ratio", comma);
                                outC[v + 1] += ";" + val;

                                break;

                            case "TCB":
                                outD[v].Add(hull.TCB);

                                val = FormatNumber(hull.TCB, dp, lenUnit, areaUnit, volUnit, angleUnit, momUnit, weiUnit, "length", comma);
                                outC[v + 1] += ";" + val;

                                break;

                            case "VCB":
                                outD[v].Add(hull.VCB);

                                val = FormatNumber(hull.VCB, dp, lenUnit, areaUnit, volUnit, angleUnit, momUnit, weiUnit, "length", comma);
                                outC[v + 1] += ";" + val;
                                
                                break;

                            case "BM_t":
                                outD[v].Add(hull.BM_t);

                                val = FormatNumber(hull.BM_t, dp, lenUnit, areaUnit, volUnit, angleUnit, momUnit, weiUnit, "length", comma);
                                outC[v + 1] += ";" + val;

                                break;

                            case "BM_l":
                                outD[v].Add(hull.BM_l);

                                val = FormatNumber(hull.BM_l, dp, lenUnit, areaUnit, volUnit, angleUnit, momUnit, weiUnit, "length", comma);
                                outC[v + 1] += ";" + val;

                                break;

                            case "PA":
                                outD[v].Add(hull.PA);

                                val = FormatNumber(hull.PA, dp, lenUnit, areaUnit, volUnit, angleUnit, momUnit, weiUnit, "area", comma);
                                outC[v + 1] += ";" + val;

                                break;

                            case "LCP":
                                outD[v].Add(hull.LCP);

                                val = FormatNumber(hull.LCP, dp, lenUnit, areaUnit, volUnit, angleUnit, momUnit, weiUnit, "length", comma);
                                outC[v + 1] += ";" + val;

                                break;

                            case "VCP":
                                outD[v].Add(hull.VCP);

                                val = FormatNumber(hull.VCP, dp, lenUnit, areaUnit, volUnit, angleUnit, momUnit, weiUnit, "length", comma);
                                outC[v + 1] += ";" + val;

                                break;

                            // "t/cm" has no branch in FormatNumber, so TPc is rounded but not
                            // converted.
                            case "TPc":
                                outD[v].Add(hull.TPc);

                                val = FormatNumber(hull.TPc, dp, lenUnit, areaUnit, volUnit, angleUnit, momUnit, weiUnit, "t/cm", comma);
                                outC[v + 1] += ";" + val;

                                break;

                            case "LWLonV13":
                                outD[v].Add(hull.LWLonV13);

                                val = FormatNumber(hull.LWLonV13, dp, lenUnit, areaUnit, volUnit, angleUnit, momUnit, weiUnit, "ratio", comma);
                                outC[v + 1] += ";" + val;

                                break;

                            case "LWLonBWL":
                                outD[v].Add(hull.LWLonBWL);

                                val = FormatNumber(hull.LWLonBWL, dp, lenUnit, areaUnit, volUnit, angleUnit, momUnit, weiUnit, "ratio", comma);
                                outC[v + 1] += ";" + val;

                                break;

                            case "LWLonT":
                                outD[v].Add(hull.LWLonT);

                                val = FormatNumber(hull.LWLonT, dp, lenUnit, areaUnit, volUnit, angleUnit, momUnit, weiUnit, "ratio", comma);
                                outC[v + 1] += ";" + val;

                                break;

                            case "BWLonT":
                                outD[v].Add(hull.BWLonT);

                                val = FormatNumber(hull.BWLonT, dp, lenUnit, areaUnit, volUnit, angleUnit, momUnit, weiUnit, "ratio", comma);
                                outC[v + 1] += ";" + val;

                                break;

                            case "BWLonBOA":
                                outD[v].Add(hull.BWLonBOA);

                                val = FormatNumber(hull.BWLonBOA, dp, lenUnit, areaUnit, volUnit, angleUnit, momUnit, weiUnit, "ratio", comma);
                                outC[v + 1] += ";" + val;

                                break;

                            // Trim and Heel use angleUnit, and rad converts them from degrees.
                            case "Trim":
                                outD[v].Add(hull.Trim);

                                val = FormatNumber(hull.Trim, dp, lenUnit, areaUnit, volUnit, angleUnit, momUnit, weiUnit, "angle", comma);
                                outC[v + 1] += ";" + val;

                                break;

                            case "Heel":
                                outD[v].Add(hull.Heel);

                                val = FormatNumber(hull.Heel, dp, lenUnit, areaUnit, volUnit, angleUnit, momUnit, weiUnit, "angle", comma);
                                outC[v + 1] += ";" + val;

                                break;

                            case "ZShift":
                                outD[v].Add(hull.ZShift);

                                val = FormatNumber(hull.ZShift, dp, lenUnit, areaUnit, volUnit, angleUnit, momUnit, weiUnit, "length", comma);
                                outC[v + 1] += ";" + val;

                                break;

                            // RM and RMat1deg use momUnit, where t*m divides by 1000.
                            case "RM":
                                outD[v].Add(hull.RM);

                                val = FormatNumber(hull.RM, dp, lenUnit, areaUnit, volUnit, angleUnit, momUnit, weiUnit, "momentum", comma);
                                outC[v + 1] += ";" + val;

                                break;

                            case "RMat1deg":
                                outD[v].Add(hull.RMat1deg);

                                val = FormatNumber(hull.RMat1deg, dp, lenUnit, areaUnit, volUnit, angleUnit, momUnit, weiUnit, "momentum", comma);
                                outC[v + 1] += ";" + val;

                                break;

                            case "GZ":
                                outD[v].Add(hull.GZ);

                                val = FormatNumber(hull.GZ, dp, lenUnit, areaUnit, volUnit, angleUnit, momUnit, weiUnit, "length", comma);
                                outC[v + 1] += ";" + val;

                                break;

                            case "FF":
                                outD[v].Add(hull.FF);

                                val = FormatNumber(hull.FF, dp, lenUnit, areaUnit, volUnit, angleUnit, momUnit, weiUnit, "length", comma);
                                outC[v + 1] += ";" + val;

                                break;

                            case "FA":
                                outD[v].Add(hull.FA);

                                val = FormatNumber(hull.FA, dp, lenUnit, areaUnit, volUnit, angleUnit, momUnit, weiUnit, "length", comma);
                                outC[v + 1] += ";" + val;

                                break;

                            case "FM":
                                outD[v].Add(hull.FM);

                                val = FormatNumber(hull.FM, dp, lenUnit, areaUnit, volUnit, angleUnit, momUnit, weiUnit, "length", comma);
                                outC[v + 1] += ";" + val;

                                break;

                            // The boolean is written with ToString, so it is neither rounded nor
                            // affected by comma.
                            case "IsInBalance":
                                outD[v].Add(hull.IsInBalance);

                                val = hull.IsInBalance.ToString();
                                outC[v + 1] += ";" + val;

                                break;

                            case "GT":
                                outD[v].Add(hull.GT);

                                val = FormatNumber(hull.GT, dp, lenUnit, areaUnit, volUnit, angleUnit, momUnit, weiUnit, "ratio", comma);
                                outC[v + 1] += ";" + val;

                                break;

                            // An unknown property name still fills its cell with an empty value,
                            // so the row keeps its width.
                            default:
                                outD[v].Add(null);
                                outC[v + 1] += ";";

                                break;
                        }
                    }
                }
            }

            outData = outD;
            outCsv = outC;
        }
    }
}
