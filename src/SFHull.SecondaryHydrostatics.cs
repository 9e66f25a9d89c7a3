/*
 * Derives secondary hydrostatic values for the hull from the design waterline curves (DWL), the
 * immersed breps and the hull geometry, and stores them in fields of the partial class. It first
 * takes waterline length and beam from bounding boxes, then builds the side-projected immersed
 * outline and its centroid. If requested, it samples a sectional area curve along X, first
 * coarsely and then finely around the peak, to locate the largest section. It then splits the
 * immersed volume at that section and finishes with form coefficients, ratios, freeboard points
 * and the righting moment at one degree. It reads LCB, LCF, T, Vol, WPA, LOA, BOA, BM_t, VCB, VCG
 * and Displ, so these must hold values before the call, and it sets IsSecondaryHP last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace FenreDex
{
    public partial class SFHull
    {

        /// <summary>
        /// Full set of secondary Hydro properties
        /// </summary>
        public void ComputeSecondaryHydroProp(bool runSAC, double waterdensity)
        {

            //find the rotation with the smallest waterline bounding box
            List<BoundingBox> TotArea = new List<BoundingBox>();
            // Index into TotArea of the rotation whose waterline box is smallest; index k stands
            // for an angle of k - 45 degrees, so the starting value 0 means -45 degrees.
            int IDwl = 0;

            // 91 trial rotations from -45 to +45 degrees in one-degree steps; each adds one box,
            // so TotArea index 45 is the unrotated case.
            for (int i = -45; i <= 45; i++)
            {

                // Transform.Rotation(angle, center) turns about the world Z axis through the
                // origin, so the waterline turns within its own plane.
                Transform tr = new Transform(Transform.Rotation(i * Math.PI / 180, Point3d.Origin));
                List<Curve> rotDWL = new List<Curve>();

                foreach (var dwl in DWL)
                {
                    // Each curve is duplicated before transforming so the DWL curves themselves
                    // are never moved.
                    var dup = dwl.DuplicateCurve(); dup.Transform(tr); rotDWL.Add(dup);
                }

                BoundingBox allDWLs = new BoundingBox();

                for (int j = 0; j < rotDWL.Count; j++)
                {
                    // The first curve's box seeds the union; with no DWL curves the box stays
                    // default.
                    if(j==0)
                        allDWLs = rotDWL[0].GetBoundingBox(true);
                    else
                    {
                        allDWLs.Union(rotDWL[j].GetBoundingBox(true));
                    }
                }

                TotArea.Add(allDWLs);

            }

            for(int i = 0; i < TotArea.Count; i++)
            {
                // BoundingBox.Area is the surface area of the whole box; for flat waterline curves
                // this is about twice length times width. Strict < keeps the lowest angle on ties.
                if (TotArea[i].Area < TotArea[IDwl].Area)
                    IDwl = i;
            }

            BoundingBox rotDWLbb = TotArea[IDwl];
            BoundingBox totalBB = new BoundingBox();

            // Unrotated box of all waterline curves, used for LWL and later as the sampling span
            // and the fore and aft ends.
            for (int i = 0; i < DWL.Count; i++)
            {
                if (i == 0)
                    totalBB = DWL[0].GetBoundingBox(true);
                else
                {
                    totalBB.Union(DWL[i].GetBoundingBox(true));
                }
            }

            // LWL comes from the unrotated X extent, while BWL comes from the Y extent of the
            // tightest rotated box, e.g. Min.Y -1500 and Max.Y 1500 give BWL 3000.
            LWL= Math.Abs(totalBB.Max.X - totalBB.Min.X);
            BWL = Math.Abs(rotDWLbb.Min.Y - rotDWLbb.Max.Y);


            // Positions as percentages of LWL, e.g. LCB 4000 with LWL 10000 gives 40; the last
            // value is their difference in percentage points.
            LCB_perc = LCB / LWL * 100;
            LCF_perc = LCF / LWL * 100;
            LCB_LCF_perc = LCB_perc - LCF_perc;


            // PAcurves is rebuilt on each call, so earlier outlines are discarded.
            PAcurves.Clear();


            //Compute Cut Water Plane
            List<Brep> preplanarBrep = new List<Brep>();
            // Collects every immersed edge and side silhouette flattened onto the world ZX plane,
            // giving the hull outline seen from the side.
            List<Curve> projectedCurves = new List<Curve>();


            foreach (Brep immBrep in ImmersedBrep)
            {




                var brepbb = immBrep.GetBoundingBox(true);

                // Edges alone can miss the side outline of curved surfaces, so the silhouette
                // below is added as well.
                var imEdges = immBrep.DuplicateEdgeCurves();

                foreach (var imEdge in imEdges)
                {
                    if (imEdge != null)
                    {
                        // ProjectToPlane onto WorldZX sets Y to zero, so all curves end up
                        // coplanar for the planar brep step.
                        var projected = Curve.ProjectToPlane(imEdge, Plane.WorldZX);
                        projectedCurves.Add(projected);
                    }
                }

                // Boundary silhouette viewed along the Y axis, with a tolerance of 1 model unit
                // and an angle tolerance of 1 radian.
                var sils = Silhouette.Compute(immBrep, SilhouetteType.Boundary, Vector3d.YAxis, 1, 1);
                foreach (var sil in sils)
                {
                    if (sil.Curve != null)
                    {
                        var projected = Curve.ProjectToPlane(sil.Curve, Rhino.Geometry.Plane.WorldZX);
                        projectedCurves.Add(projected);
                    }

                }
            }


            // Builds planar regions from all flattened curves at tolerance 1; the result may be
            // null, in which case no outline is found.
            Brep[] tmpPlanarBrep = Brep.CreatePlanarBreps(projectedCurves, 1);

            if (tmpPlanarBrep != null)
            {
                foreach (var item in tmpPlanarBrep)
                {
                    var brepbb = item.GetBoundingBox(true);

                    if (item != null)
                    {
                        // Keeps only regions whose lowest point lies within 10 units of the draft
                        // depth, compared by magnitude, e.g. T 1200 and Min.Z -1195 give 5 < 10,
                        // so the region is kept.
                        if (Math.Abs(Math.Abs(brepbb.Min.Z) - Math.Abs(T)) < 10)
                        {
                            preplanarBrep.Add(item);
                        }
                    }
                }
            }

            // The union merges overlapping side regions into one outline; if it returns null,
            // PAcurves stays empty and PA becomes 0.
            Brep[] PlanarBrep = Brep.CreateBooleanUnion(preplanarBrep, 1);

            if (PlanarBrep != null)
            {
                foreach (var item in PlanarBrep)
                {
                    // DuplicateEdgeCurves(true) returns only naked edges, i.e. the outer border of
                    // each merged region, which are then joined into loops.
                    var crvs = item.DuplicateEdgeCurves(true);

                    List<Curve> cWL = new List<Curve>();
                    foreach (var cr in crvs)
                        cWL.Add(cr);

                    var tmpArrWL = Curve.JoinCurves(cWL);

                    foreach (var cr in tmpArrWL)
                        PAcurves.Add(cr);

                }
            }



            //close curves try to close with a line

            List<double> areasPA = new List<double>();
            List<Point3d> cntrPA = new List<Point3d>();

            // An open loop is closed with a straight chord between its ends, but it is replaced
            // only when the join yields exactly one closed curve.
            for (int i = 0; i < PAcurves.Count; i++)
            {
                if (!PAcurves[i].IsClosed)
                {

                    var l = new Line(PAcurves[i].PointAtStart, PAcurves[i].PointAtEnd);
                    var jointcrv = Curve.JoinCurves(new List<Curve>() { PAcurves[i], l.ToNurbsCurve() });

                    if (jointcrv.Length == 1 && jointcrv[0].IsClosed)
                    {
                        PAcurves[i] = jointcrv[0];
                    }
                }

                // AreaMassProperties.Compute gives null for curves it cannot treat as closed
                // planar regions; such loops count as zero area at the origin.
                var ami = AreaMassProperties.Compute(PAcurves[i]);

                if (ami == null)
                {
                    areasPA.Add(0);
                    cntrPA.Add(new Point3d(0, 0, 0));

                }
                else
                {
                    areasPA.Add(ami.Area);
                    cntrPA.Add(ami.Centroid);
                }
            }

            // Area-weighted centroid: areas 2 and 1 with centroid X 3 and 6 give CPA.X = (2·3 +
            // 1·6) / 3 = 4. If PA is 0, the divisions give NaN.
            PA = 0; CPA = new Point3d(0, 0, 0);
            for (int i = 0; i < areasPA.Count; i++)
            {
                PA += areasPA[i];

                CPA.X = CPA.X + cntrPA[i].X * areasPA[i];
                CPA.Y = CPA.Y + cntrPA[i].Y * areasPA[i];
                CPA.Z = CPA.Z + cntrPA[i].Z * areasPA[i];

            }

            CPA.X = CPA.X / PA;
            CPA.Y = CPA.Y / PA;
            CPA.Z = CPA.Z / PA;

            // The outline lies in the ZX plane, so X and Z of its centroid give the longitudinal
            // and vertical centre.
            LCP = CPA.X;
            VCP = CPA.Z;



            // SACgeom holds the display curves of the sectional area curve and is refilled below.
            SACgeom.Clear();






            #region SAC
            // sample customization
            if(runSAC)
                {
                // intersection area per sample
                List<double> output = new List<double>();

                // points of the sectional area curve
                List<Point3d> outputAreas = new List<Point3d>();

                // x position of each sample
                List<double> outputCenters = new List<double>();

                #region hull

                // number of curve subdivisions
                // sample points based on supporting curve below hull
                // sample planes are cutting hull with a plane through resulting support curve parameter
                // the area of the immersed parts of the hull is computed for each sample plane
                int division = 50;

                // bounding box computation below - compute bounding box for whole model and hull
                Point3d mergedMin = totalBB.Min;
                // The sample line runs along the world X axis at Y = Z = 0 across the waterline's
                // X range.
                Point3d oppTrPoint = new Point3d(mergedMin.X, 0, 0);
                Point3d oppPoint = new Point3d(totalBB.Max.X, 0, 0);
                Line baseCurve = new Line(oppTrPoint, oppPoint);

                // line is reduced by length / subdivisions - will be the sample span
                double div = baseCurve.Length / division;
                // length is reduced to avoid line ends are aligned with hull edges
                baseCurve.Transform  (Transform.Scale(baseCurve.PointAt(0.5), (baseCurve.Length-div)/baseCurve.Length));

                // The scaled line is turned into a curve so it can be divided by parameter.
                Curve supCurve = baseCurve.ToNurbsCurve();

                if (supCurve == null)
                {
                    RhinoApp.WriteLine("*** Swordfish Error: Cannot run SAC. supCurve is null");
                    return;
                }
                //divide support curve in the needed number of segments - samples areas are computed here
                double[] supParams = supCurve.DivideByCount(division, true);
                // DivideByCount(50, true) includes both ends, giving 51 sample stations; output[i]
                // accumulates the section area at station i.
                for (int i = 0; i < supParams.Length; i++)
                {
                    output.Add(0);
                    // Station X is stored in the same order as output, so index i pairs a position
                    // with its area.
                    outputCenters.Add(supCurve.PointAt(supParams[i]).X);

                    if (ImmersedBrep.Count > 0)
                    {
                        foreach (var hull in ImmersedBrep)
                        {
                            // A plane through the station with normal X cuts a transverse section;
                            // every section curve of every immersed brep adds to the station area.
                            Plane cutPlane = new Plane(supCurve.PointAt(supParams[i]), Vector3d.XAxis);
                            var lcurve = Brep.CreateContourCurves(hull, cutPlane);

                            if (lcurve.Length != 0 && lcurve != null)
                            {
                                foreach (var lcurv in lcurve)
                                {
                                    var amp = AreaMassProperties.Compute(lcurv);
                                    if (amp != null)
                                        output[i] += amp.Area;
                                    else
                                        RhinoApp.WriteLine("Problem computing area for SAC - " + i.ToString() + " of " + division.ToString());
                                }
                            }
                        }
                    }

                    // no immersed breps: cut the hull and keep the parts below the waterline
                    else
                    {
                        // Without immersed breps, the full hull section is cut at Z = 0 and only
                        // the pieces below it are kept and closed before their areas are summed.
                        List<Curve> allEndCurves = new List<Curve>();
                        Plane cutPlane = new Plane(supCurve.PointAt(supParams[i]), Vector3d.XAxis);
                        var contCrvsPA = Brep.CreateContourCurves(this.Hull, cutPlane);

                        if (contCrvsPA.Length != 0 && contCrvsPA != null)
                        {
                            foreach (var cpa in contCrvsPA)
                            {
                                // we need to grab the closed planar curves
                                List<double> overLapsTS = new List<double>();

                                // Parameters where the section crosses the world XY plane, i.e. Z
                                // = 0, become split points.
                                var intersections1 = Rhino.Geometry.Intersect.Intersection.CurvePlane(cpa, Rhino.Geometry.Plane.WorldXY, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);
                                if (intersections1 != null)
                                    foreach (var intersection in intersections1)
                                    {
                                        overLapsTS.Add(intersection.ParameterA);
                                    }
                                else
                                {
                                    // no self-overlap
                                    var ptmid1 = cpa.PointAtLength(cpa.GetLength() / 2);
                                    // Without crossings the curve is kept whole when its midpoint
                                    // lies at or below Z = 0; continue skips the split. A curve
                                    // above Z = 0 goes on to the split with an empty list.
                                    if (ptmid1.Z <= 0)
                                    {
                                        allEndCurves.Add(cpa);
                                        continue;
                                    }
                                }

                                //Split all valid curves
                                var psCrvs = cpa.Split(overLapsTS);

                                // An empty split result means the curve was not cut, so it is
                                // judged whole by its midpoint.
                                if (psCrvs.Length == 0)
                                {

                                    var ptmid1 = cpa.PointAtLength(cpa.GetLength() / 2);
                                    if (ptmid1.Z <= 0)
                                        allEndCurves.Add(cpa);
                                }
                                else
                                {
                                    foreach (var psCrv in psCrvs)
                                    {
                                        // Each piece is judged by the point halfway along its
                                        // length; pieces above Z = 0 are dropped.
                                        var ptmid1 = psCrv.PointAtLength(psCrv.GetLength() / 2);
                                        if (ptmid1.Z <= 0)
                                        {
                                            //close curve
                                            var line = new Line(psCrv.PointAtStart, psCrv.PointAtEnd);
                                            // The chord between the piece's ends seals the cut at
                                            // Z = 0 so the region can yield an area.
                                            var jointcrv = Curve.JoinCurves(new List<Curve>() { psCrv, line.ToNurbsCurve() });

                                            //it should produce a closed curve in every instance
                                            if (jointcrv.Length == 1)
                                                allEndCurves.Add(jointcrv[0]);
                                        }
                                    }
                                }
                            }

                            // Areas of all kept closed curves add to this station's sample.
                            foreach (var curve in allEndCurves)
                            {
                                var amp = AreaMassProperties.Compute(curve);
                                if (amp != null)
                                    output[i] += amp.Area;
                                else
                                    RhinoApp.WriteLine("Problem computing area for SAC - " + i.ToString() + " of " + division.ToString());
                            }
                        }
                    }

                }

                // The largest station area is the scale for normalising the curve heights.
                double normMax = Enumerable.Max(output);

                #endregion


                #region mostPointsDistributed
                // create final list of sample points
                for (int i = 0; i < outputCenters.Count; i++)
                {
                    // Curve point: X is the station, Y is the area as a fraction of the maximum
                    // times 0.3 of the sample span, e.g. span 9800 and half the maximum give Y =
                    // 0.5 · 0.3 · 9800 = 1470.
                    outputAreas.Add(new Point3d(outputCenters[i], (output[i] / normMax) * 0.3 * (baseCurve.To.X - baseCurve.From.X), 0));
                }

                // Degree-3 curve through the samples; it is the first item in SACgeom.
                Curve endC = Curve.CreateInterpolatedCurve(outputAreas, 3, CurveKnotStyle.ChordSquareRoot);
                SACgeom.Add(endC);
                #endregion

                //find point with maximum area

                BoundingBox endCbb = endC.GetBoundingBox(true);

                // A line along the top edge of the curve's box, moved 1 unit up in Y, so the
                // closest point on the curve to it lies near the curve's peak.
                var crvend = new Line(new Point3d(endCbb.Min.X, endCbb.Max.Y, 0), endCbb.Max);
                var endCCu = crvend.ToNurbsCurve();
                endCCu.Translate(new Vector3d(0, 1, 0));

                Point3d endCCupt = new Point3d();
                Point3d endCptA = new Point3d();

                // endCptA receives the point on the curve nearest that line, taken as the coarse
                // location of the largest section.
                endC.ClosestPoints(endCCu, out endCptA, out endCCupt);

                #region pointMaximumAreadistributed
                // refine the samples around the point with maximum area
                int division1 = 20;
                // The refined window spans one twentieth of the sample span on each side of the
                // coarse peak, e.g. span 9800 gives ±490.
                Point3d oppTrPoint1 = new Point3d(endCptA.X - baseCurve.Length / 20, 0, 0);
                Point3d oppPoint1 = new Point3d(endCptA.X + baseCurve.Length / 20, 0, 0);
                Line baseCurve1 = new Line(oppTrPoint1, oppPoint1);

                List<double> output1 = new List<double>();
                List<double> outputCenters1 = new List<double>();
                List<Point3d> outputAreas1 = new List<Point3d>();
                Curve supCurve1 = baseCurve1.ToNurbsCurve();


                double[] supParams1 = supCurve1.DivideByCount(division1, true);
                // Same station sampling as the coarse pass, now with 21 stations across the
                // window, e.g. 49 units apart for a 980-unit window.
                for (int i = 0; i < supParams1.Length; i++)
                {

                    output1.Add(0);
                    outputCenters1.Add(supCurve1.PointAt(supParams1[i]).X);

                    //Intersection line and ImmBrep
                    if (ImmersedBrep.Count > 0)
                    {
                        foreach (var hull in ImmersedBrep)
                        {
                            Plane cutPlane = new Plane(supCurve1.PointAt(supParams1[i]), Vector3d.XAxis);
                            var lcurve = Brep.CreateContourCurves(hull, cutPlane);

                            if (lcurve.Length != 0 && lcurve != null)
                            {
                                foreach (var lcurv in lcurve)
                                {
                                    var amp = AreaMassProperties.Compute(lcurv);

                                    if (amp != null)
                                        output1[i] += amp.Area;
                                    else
                                        RhinoApp.WriteLine("Problem computing area for SAC - " + i.ToString() + " of " + division1.ToString());
                                }
                            }
                        }
                    }
                    else
                    {
                        List<Curve> allEndCurves = new List<Curve>();
                        Plane cutPlane = new Plane(supCurve1.PointAt(supParams1[i]), Vector3d.XAxis);
                        var contCrvsPA = Brep.CreateContourCurves(this.Hull, cutPlane);

                        if (contCrvsPA.Length != 0 && contCrvsPA != null)
                        {
                            foreach (var cpa in contCrvsPA)
                            {
                                // we need to grab the closed planar curves
                                List<double> overLapsTS = new List<double>();

                                var intersections1 = Rhino.Geometry.Intersect.Intersection.CurvePlane(cpa, Rhino.Geometry.Plane.WorldXY, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);
                                if (intersections1 != null)
                                    foreach (var intersection in intersections1)
                                    {
                                        overLapsTS.Add(intersection.ParameterA);
                                    }
                                else
                                {
                                    //no self overlap
                                    var ptmid1 = cpa.PointAtLength(cpa.GetLength() / 2);
                                    if (ptmid1.Z <= 0)
                                    {
                                        allEndCurves.Add(cpa);
                                        continue;
                                    }
                                }

                                //split all valid lines

                                var psCrvs = cpa.Split(overLapsTS);

                                if (psCrvs.Length == 0)
                                {
                                    var ptmid1 = cpa.PointAtLength(cpa.GetLength() / 2);
                                    if (ptmid1.Z <= 0)
                                        allEndCurves.Add(cpa);
                                }
                                else
                                {
                                    foreach (var psCrv in psCrvs)
                                    {
                                        var ptmid1 = psCrv.PointAtLength(psCrv.GetLength() / 2);
                                        if (ptmid1.Z <= 0)
                                        {
                                            //close curve
                                            var l = new Line(psCrv.PointAtStart, psCrv.PointAtEnd);
                                            var jointcrv = Curve.JoinCurves(new List<Curve>() { psCrv, l.ToNurbsCurve() });

                                            if (jointcrv.Length == 1)
                                                allEndCurves.Add(jointcrv[0]);
                                        }
                                    }
                                }
                            }

                            foreach (var curve in allEndCurves)
                            {
                                var amp = AreaMassProperties.Compute(curve);

                                if (amp != null)
                                    output1[i] += amp.Area;
                                else
                                    RhinoApp.WriteLine("Problem computing area for SAC - " + i.ToString() + " of " + division1.ToString());
                            }
                        }

                    }
                }



                // The refined maximum is the scale here and, without immersed breps, also becomes
                // Am.
                double normMax1 = Enumerable.Max(output1);


                // create final list of sample points
                for (int i = 0; i < outputCenters1.Count; i++)
                {
                    // Heights are scaled by 0.3 of the window length, not the full span, so this
                    // curve is used only to find the peak.
                    outputAreas1.Add(new Point3d(outputCenters1[i], (output1[i] / normMax1) * 0.3 * (baseCurve1.To.X - baseCurve1.From.X), 0));
                }

                // The peak of the refined curve is found with the same top-edge line and
                // closest-point method as the coarse pass.
                Curve endC1 = Curve.CreateInterpolatedCurve(outputAreas1, 3, CurveKnotStyle.ChordSquareRoot);
                BoundingBox bbox = endC1.GetBoundingBox(true);

                var crvend1 = new Line(new Point3d(bbox.Min.X, bbox.Max.Y, 0), bbox.Max);
                var endCCu1 = crvend1.ToNurbsCurve();
                endCCu1.Translate(new Vector3d(0, 1, 0));

                Point3d endCCupt1 = new Point3d();
                Point3d endCptA1 = new Point3d();

                endC1.ClosestPoints(endCCu1, out endCptA1, out endCCupt1);

                // A vertical marker at the refined peak X, rising to 1.2 times the coarse curve's
                // height, is added to SACgeom; AmX keeps that X.
                Point3d pt1 = new Point3d(endCptA1.X, 0, 0);
                var verticalLine = new Line(pt1, new Point3d(endCptA1.X, endCbb.Max.Y * 1.2, 0));
                AmX = endCptA1.X;
                SACgeom.Add(verticalLine.ToNurbsCurve());
                #endregion

                //find maximum area

                Am = 0;
                // AmX was just assigned, so the section plane is always built here.
                Plane pAmX = default(Plane);
                if (AmX != null)
                {
                    pAmX = new Plane(new Point3d((double)AmX, 0, 0), Vector3d.XAxis);
                }

                // Am sums the section areas of all immersed breps at AmX; a failed section is only
                // reported.
                foreach (var imm in ImmersedBrep)  //for each brep
                {
                    var amcurve = Brep.CreateContourCurves(imm, pAmX);

                    if (amcurve.Length == 0 || amcurve == null)
                    {
                        Rhino.RhinoApp.WriteLine("Problem computing final Am Area - Intersection failed");
                    }


                    foreach (var amrv in amcurve)
                    {
                        var amp = AreaMassProperties.Compute(amrv);
                        if (amp != null)
                            Am += amp.Area;
                        else
                            Rhino.RhinoApp.WriteLine("Problem computing final Am Area - area prop failed");

                    }
                }

                // no immersed breps: the largest area the samples cut from the hull
                if (ImmersedBrep.Count == 0)
                    Am = normMax1;



            }



            else
            {
                // With the sectional area curve off, Am and AmX become null, which also makes Cp,
                // Cp_aft, Cp_fwd and Cm null.
                SACgeom.Clear();
                Am=null;
                AmX=null;


            }

            // Prismatic coefficient: e.g. Vol 30, Am 5 and LWL 10 give 30 / 50 = 0.6.
            if (Am != null)
                Cp = Vol / ((double)Am * LWL);
            else
                Cp = null;

            #endregion


            #region AmReference
            // section at the maximum area
            Point3d o = Point3d.Unset;
            // o stays Point3d.Unset when no section position is known; it is the origin of the
            // midship plane below.
            if (AmX != null)
                o = new Point3d((double)AmX, 0, 0);

            List<Brep> Cp_ARef_Ap = new List<Brep>();
            List<Brep> Cp_ARef_Fp = new List<Brep>();

            // remove the part forward of the section to keep the aft part
            var fwdBox = new BoundingBox();
            // The box runs from AmX forward by LWL and ±LWL in Y and Z, so subtracting it leaves
            // the immersed part aft of the section.
            if (AmX != null)
                fwdBox = new BoundingBox(new Point3d((double)AmX, -LWL, -LWL), new Point3d((double)AmX + LWL, LWL, LWL));

            var fwdCube = fwdBox.ToBrep();

            if (fwdCube != null)
            {
                for (int i = 0; i < ImmersedBrep.Count; i++)
                {
                    if (ImmersedBrep[i] != null)
                    {
                        // Boolean difference at document tolerance; a null result adds nothing for
                        // that brep.
                        var differenceBrep = Brep.CreateBooleanDifference(ImmersedBrep[i], fwdCube, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);
                        if (differenceBrep != null)
                        {
                            foreach (var part in differenceBrep)
                            {
                                Cp_ARef_Ap.Add(part);
                            }
                        }
                    }
                }
            }

            // remove the part aft of the section to keep the forward part
            var aftBox = new BoundingBox();
            // The mirror box runs from AmX - LWL to AmX, so subtracting it leaves the forward
            // part.
            if (AmX != null)
                aftBox = new BoundingBox(new Point3d((double)AmX - LWL, -LWL, -LWL), new Point3d((double)AmX, LWL, LWL));

            var aftCube = aftBox.ToBrep();

            if (aftCube != null)
            {
                for (int i = 0; i < ImmersedBrep.Count; i++)
                {
                    if (ImmersedBrep[i] != null)
                    {
                        var differenceBrep = Brep.CreateBooleanDifference(ImmersedBrep[i], aftCube, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);
                        if (differenceBrep != null)
                        {
                            foreach (var part in differenceBrep)
                            {
                                Cp_ARef_Fp.Add(part);
                            }
                        }
                    }
                }
            }

            // Cp
            VolumeAft = 0; // volume of the aft part of the immersed volume
            // Sums the volumes of the aft pieces; with no pieces it stays 0.
            for (int i = 0; i < Cp_ARef_Ap.Count; i++)
            {
                VolumeAft += Cp_ARef_Ap[i].GetVolume();
            }

            VolumeFwd = 0; // volume of the front part of the immersed volume
            for (int i = 0; i < Cp_ARef_Fp.Count; i++)
            {
                VolumeFwd += Cp_ARef_Fp[i].GetVolume();
            }

            // Each half is measured from AmX to the matching waterline end, e.g. VolumeAft 12, Am
            // 5 and distance 4 give 12 / 20 = 0.6.
            if (AmX != null && Am != null && ImmersedBrep.Count > 0)
            {
                Cp_aft = VolumeAft / ((double)Am * Math.Abs(totalBB.Min.X - (double)AmX));
                Cp_fwd = VolumeFwd / (Am * Math.Abs((double)AmX - totalBB.Max.X));
            }
            else
            {
                Cp_aft = null;
                Cp_fwd = null;
            }

            #endregion






            #region result calculation
            //also compute specifc results from the bounding Box here

            Cb = Vol / (LWL * BWL * T);

            //Cm , hydrodynamic properties
            var myplane = new Plane(o, Vector3d.YAxis, Vector3d.ZAxis);
            // myplane is spanned by Y and Z through o, so it is the transverse plane at the
            // largest section.
            var outcurves = new List<Curve>(); BoundingBox bbCM = new BoundingBox();

            foreach (Brep brep in ImmersedBrep)
            {
                Curve[] crvs;

                // Section curves of each immersed brep at that plane; a failed intersection adds
                // nothing.
                if (Rhino.Geometry.Intersect.Intersection.BrepPlane(brep, myplane, Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance, out crvs, out Point3d[] ptt))
                {
                    foreach (var crv in crvs) outcurves.Add(crv);
                }
            }

            // The union of the section curves' boxes gives the section's overall width and depth.
            for (int i = 0; i < outcurves.Count; i++)
            {
                if (i == 0) bbCM = outcurves[0].GetBoundingBox(false);
                else
                {
                    bbCM.Union(outcurves[i].GetBoundingBox(false));
                }
            }

            // Width of the largest section in Y.
            double mFrm = Math.Abs(bbCM.Min.Y - bbCM.Max.Y);

            // Depth is taken from Z = 0 down to the lowest section point, e.g. Am 4, width 3 and
            // Min.Z -1.6 give 4 / 4.8 ≈ 0.83.
            if (Am != null && ImmersedBrep.Count > 0)
                Cm = (double)Am / (mFrm * Math.Abs(bbCM.Min.Z));
            else
                Cm = null;

            //Cwp
            Cwp = WPA / (LWL * BWL); //water Plane area

                //LWLonV 1/3
                LWLonV13 = LWL / Math.Pow(Vol, 0.333333);

                //TPc
                TPc = WPA / 1000000 / 100 * (waterdensity / 1000);


            //Compute Trim Curve
            var BBoxH = GetBoundingBox();
            


            // GetCorners lists the bottom four corners first; corner 4 is (Min.X, Min.Y, Max.Z)
            // and corner 5 is (Max.X, Min.Y, Max.Z).
            var corners = BBoxH.GetCorners();
            var BBpoints = new List<Point3d>();

            // Source 0 or 1 reads brep vertices and 2 reads mesh vertices; any other value leaves
            // the list empty, so FF and FA keep their previous values.
            if (Source == 0 || Source == 1)
            {
                if (Hull != null)
                {
                    foreach (var pts in Hull.Vertices) BBpoints.Add(pts.Location);
                }
            }else if (Source == 2)
            {
                if (HullMesh != null)
                {
                    foreach(var pts in HullMesh.Vertices) BBpoints.Add(new Point3d(pts));
                }
            }

            // The target is the top corner at maximum X with its Z doubled, e.g. Max.Z 2000
            // becomes 4000.
            var targetP = corners[5];
            targetP.Z =targetP.Z*2;
            var dist = new List<Point3d>();
            var dist01 = new List<double>();
            var dist02 = new List<double>();

            //sort the points by distance to the box corner
            foreach (var Cpc in BBpoints)
            {
                // One distance list is sorted and the other keeps vertex order, so IndexOf maps
                // each sorted distance back to its vertex; equal distances map to the first one.
                dist01.Add(Cpc.DistanceTo(targetP));
                dist02.Add(Cpc.DistanceTo(targetP));
            }
            dist02.Sort();

            foreach (var indx in dist02) dist.Add(BBpoints[dist01.IndexOf(indx)]);

            // The same search is repeated for the top corner at minimum X.
            var targetP2 = corners[4];
            targetP2.Z =targetP2.Z*2;

            var dist1 = new List<Point3d>();
            var dist011 = new List<double>();
            var dist021 = new List<double>();

            //sort the points by distance to the box corner
            foreach (var Cpc in BBpoints)
            {
                dist011.Add(Cpc.DistanceTo(targetP2));
                dist021.Add(Cpc.DistanceTo(targetP2));
            }
            dist021.Sort();

            foreach (var indx in dist021) dist1.Add(BBpoints[dist011.IndexOf(indx)]);

            // The nearest vertex to each corner gives the point and height for FF and FA, set only
            // when vertices were found.
            if (dist.Count > 0)
            {
                FFpt = dist[0];
                FF = dist[0].Z;

                FApt = dist1[0];
                FA = dist1[0].Z;
            }


            Curve[] Trimcurve = new Curve[0];
            // Trim curves come only from the brep hull; mesh sources leave the array empty and
            // skip this block.
            if (Source == 0 || Source == 1) { if (Hull != null) { Trimcurve = Hull.DuplicateEdgeCurves(); } }
            if (Trimcurve.Length != 0)
            {
                var baseCurveTrim = new Line(BBoxH.Min, BBoxH.Max);
                // A transverse plane through the midpoint of the hull box diagonal.
                var crvpln = new Plane(baseCurveTrim.PointAtLength(baseCurveTrim.Length / 2), Vector3d.XAxis);
                var intpts = new List<Point3d>();
                foreach (var TC in Trimcurve)
                {
                    var intersections = Rhino.Geometry.Intersect.Intersection.CurvePlane(TC, crvpln, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);
                    // Every point where a hull edge crosses that plane becomes a candidate.
                    if (intersections != null) foreach (var intersection in intersections) intpts.Add(intersection.PointA);
                }

                var alphap = new List<double>();
                var alphap1 = new List<double>();

                foreach (var intptt in intpts)
                {
                    // A point lying exactly on the world ZX plane is given height 0 instead of its
                    // Z.
                    if (Plane.WorldZX.DistanceTo(intptt) == 0)
                    {
                        alphap.Add(0);
                        alphap1.Add(0);
                    }
                    else
                    {
                        alphap.Add(intptt.Z);
                        alphap1.Add(intptt.Z);
                    }
                }              
                // Sorted in descending order so the first entry is the highest candidate; with no
                // candidates, alphap1[0] throws.
                alphap1.Sort();
                alphap1.Reverse();
                FM = alphap1[0];
                // FMpt is found through the unsorted list, so equal heights resolve to the first
                // matching point.
                FMpt = intpts[alphap.IndexOf(FM)];
                
            }

            // Plain ratios of the main dimensions; FFonFA uses the heights found above.
            LOAonBOA = LOA / BOA;
            LWLonBWL = LWL / BWL;
            BWLonT = BWL / T;
            BWLonBOA = BWL / BOA;
            LWLonT = LWL / T;
            FFonFA = FF / FA;

            // The sum of BM_t and VCB is scaled by 1/1000 before VCG is subtracted; that lever
            // times sin(1°) times Displ gives the moment, e.g. (2500 / 1000 - 1.5) · 0.01745 ·
            // Displ.
            RMat1deg = ((BM_t + VCB) / 1000 - VCG) * Math.Sin((Math.PI / 180)) * Displ;
            #endregion
            // Marks the secondary values as computed only after every step above has run.
            IsSecondaryHP= true;
        }

    }
}
