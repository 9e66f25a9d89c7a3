/*
 * Builds a parametric half hull as a NURBS surface from two fixed reference cross-section
 * profiles, and cuts section curves from a surface. BuildHalfHull scales and places the profiles
 * as bow, maximum-beam and stern sections. It joins their top points into one curve and their
 * bottom points into another, and lofts all five curves into a network surface. It then rebuilds
 * that surface to a 7-by-Columns control net and pulls part of the net inward to form a chine.
 * ComputeDesignGrid slices a surface with evenly spaced station, buttock and waterline planes, and
 * cuts the Z = 0 waterline on both sides.
 */
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Rhino;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FenreDex.Design
{
    /// <summary>
    /// Safe static builder for half-hull NurbsSurface from reference profile fractions.
    /// </summary>
    public static class SailingHullBuilder
    {
        public static NurbsSurface BuildHalfHull(double LOA, double BOA, double Bp, double D, double SWp, double BKH, double SH, double C, double F, double Ba, int Columns)
        {
            // Exactly 0 or 1 is nudged inward. SWp scales the stern section's width, and values
            // strictly outside 0..1 still reach ValidateInputs and throw.
            if (SWp == 1.0)
                SWp = 0.999;
            if (SWp == 0.0)
                SWp = 0.001;

            ValidateInputs(Bp, SWp, C);

            double scaleFactor = 100.0;

            // These reference control points lie in the X = 0 plane, with the first point at the
            // top and the last at the origin. Only their ratios matter, because every coordinate
            // is rescaled from the first point below.
            List<Point3d> prof1 = new List<Point3d>()
            { new Point3d(0.0, -532.593969, 3777.991078),
              new Point3d(0.0, -532.593969, 3147.123519),
              new Point3d(0.0,-532.593969,2087.266021),
              new Point3d(0.0,-498.947699,943.292848),
              new Point3d(0.0,-255.819024,0.0),
              new Point3d(0.0,0.0,0.0) };

            List<Point3d> prof2 = new List<Point3d>()
            { new Point3d(0.0, -3833.014699, 3124.599490),
              new Point3d(0.0,-3828.79041,2328.251423),
              new Point3d(0.0,-3410.016883,1176.376788),
              new Point3d(0.0,-2614.31206,519.249771),
              new Point3d(0.0,-1500.225826,-4.337012),
              new Point3d(0.0,0.0,0.0) };

            Point3d ref1 = new Point3d(prof1[0]);

            // Maps prof1[0] to Y = -BOA/25 and Z = F while the origin point stays put; e.g. BOA 4
            // and F 2 put it at (0, -0.16, 2).
            for (int i = 0; i < prof1.Count; i++)
                prof1[i] = new Point3d(prof1[i].X, prof1[i].Y * (BOA / 25.0 / Math.Abs(ref1.Y)), prof1[i].Z * F / ref1.Z);

            ref1 = new Point3d(prof1[0]);

            for (int i = 0; i < prof1.Count; i++)
            {
                Point3d pt = new Point3d(prof1[i]);
                // Scales Z about the top point by (F - BKH)/F, so the top stays at F and the
                // bottom point moves from Z 0 to Z BKH; e.g. F 10 and BKH 2 give factor 0.8 and a
                // bottom at 10 - 10 × 0.8 = 2.
                pt.Transform(Transform.Scale(new Plane(ref1, Vector3d.ZAxis), 1.0, 1.0, ((-BKH) + ref1.Z) / ref1.Z));
                prof1[i] = pt;
            }

            // Rotating the YZ plane by Ba degrees about Y, then projecting along X, gives each
            // point an X offset proportional to its height, which rakes the bow section.
            Plane pln = new Plane(Plane.WorldYZ);
            pln.Transform(Transform.Rotation(Ba * (Math.PI / 180.0), Vector3d.YAxis, pln.Origin));

            for (int i = 0; i < prof1.Count; i++)
            {
                Point3d pt = new Point3d(prof1[i]);
                pt.Transform(Transform.ProjectAlong(pln, Vector3d.XAxis));
                prof1[i] = pt;
            }

            for (int i = 0; i < prof1.Count; i++)
            {
                Point3d pt = new Point3d(prof1[i]);
                pt.Transform(Transform.Translation(new Vector3d((-(LOA / scaleFactor)), 0, 0)));
                prof1[i] = pt;
            }

            Point3d ref2 = new Point3d(prof2[0]);

            for (int i = 0; i < prof2.Count; i++)
            {
                Point3d pt = new Point3d(prof2[i]);
                // Maps prof2[0] to Y = -SWp × BOA/2 and Z = F about the world origin, so SWp sets
                // the stern half-width as a fraction of the half beam.
                pt.Transform(Transform.Scale(Plane.WorldXY, 1, BOA / 2.0 / -ref2.Y * SWp, F / ref2.Z));
                prof2[i] = pt;
            }

            ref2 = new Point3d(prof2[0]);
            Plane pln2 = new Plane(ref2, Vector3d.ZAxis);
            Point3d pt2r = ref2;
            pt2r.Y = 0;

            for (int i = 0; i < prof2.Count; i++)
            {
                Point3d pt = new Point3d(prof2[i]);
                // This is the ratio of F to the distance from Z = F down to Z = -SH, and it is the
                // same on every pass. For example, F 10 and SH 5 give 10/15, which compresses each
                // point toward Z = F to two thirds of its distance.
                double dist1 = pt2r.DistanceTo(Point3d.Origin) / pt2r.DistanceTo(new Point3d(0, 0, (-SH)));
                pt.Transform(Transform.Scale(pln2, 1, 1, dist1));
                prof2[i] = pt;
            }

            // Control-point curves start at their first point, so crv1 and crv2 run from the top
            // down to a bottom on Y = 0.
            var crv1 = Curve.CreateControlPointCurve(prof1, 3);
            var crv2 = Curve.CreateControlPointCurve(prof2, 3);

            // Only crv2 moves; the prof2 list stays where it was, and crv3 below is built from
            // that list.
            crv2.Translate(new Vector3d((-Bp * LOA), 0, 0));

            BoundingBox bBox = crv2.GetBoundingBox(true);
            double halfBeam = BOA / 2;
            // Stretches the maximum-beam section in Y so its bounding-box width equals BOA/2,
            // whatever SWp did to it.
            double sca = halfBeam / bBox.Diagonal.Y;
            crv2.Transform(Transform.Scale(Plane.WorldXY, 1, sca, 1));

            ref2 = new Point3d(prof2[0]);
            ref2.Y = 0;
            pln2 = new Plane(ref2, Vector3d.ZAxis);
            pt2r = new Point3d(prof2[prof2.Count - 1]);
            pt2r.Y = 0;
            // Uses the unmoved prof2 points: ref2 is (0,0,F) and pt2r is the bottom at F(1 -
            // dist1). Scaling by (F + D)/(F·dist1) about Z = F therefore lands crv2's bottom at Z
            // = -D when F + D ≥ 0.
            double auxv2 = ref2.DistanceTo(new Point3d(ref2.X, ref2.Y, (-D))) / ref2.DistanceTo(pt2r);
            crv2.Transform(Transform.Scale(pln2, 1, 1, auxv2));

            // The stern section keeps the SWp width and the SH-based depth, skips the beam stretch
            // and the D scaling, and sits at X = -LOA.
            var crv3 = Curve.CreateControlPointCurve(prof2, 3);
            crv3.Translate(Vector3d.XAxis * (-LOA));

            // Passes through the three section bottoms, giving the Y = 0 curve that closes the
            // network on the lower side.
            var crvSide = Curve.CreateInterpolatedCurve(new List<Point3d>() { crv1.PointAtEnd, crv2.PointAtEnd, crv3.PointAtEnd }, 3, CurveKnotStyle.Chord);

            // Both arcs start at crv2's top with opposite X tangents, so once joined they form one
            // tangent-continuous curve through the tops of all three sections. prof1[0] equals
            // crv1's start because the list was transformed in place.
            Arc a1 = new Arc(crv2.PointAtStart, Vector3d.XAxis * 0.5, prof1[0]);
            Arc a3 = new Arc(crv2.PointAtStart, Vector3d.XAxis * -1.0, crv3.PointAtStart);
            var joinedCurves = Curve.JoinCurves(new List<Curve>() { a1.ToNurbsCurve(), a3.ToNurbsCurve() });
            if (joinedCurves.Length != 1)
            {
                throw new InvalidOperationException("Problem joining curves.");
            }
        
            Curve cTran = joinedCurves[0];

            List<Curve> crvs1 = new List<Curve>();

            crvs1.Add(crv1);
            crvs1.Add(crv2);
            crvs1.Add(crv3);

            List<Curve> crvs2 = new List<Curve>() { cTran, crvSide };

            // Falls back to 0.01 when no document is open; the same value is passed as the edge,
            // interior and angle tolerance.
            double tolerance = Rhino.RhinoDoc.ActiveDoc?.ModelAbsoluteTolerance ?? 0.01;
            // The three sections form one curve direction and the top and bottom curves the other.
            // Any nonzero error code is treated as failure, even when a surface is returned.
            var nsrf1 = NurbsSurface.CreateNetworkSurface(crvs1, 2, 2, crvs2, 2, 2, tolerance, tolerance, tolerance, out int rc);
            
            if (nsrf1 == null || rc != 0)
            {
                throw new InvalidOperationException($"Problem creating network surface. Error code: {rc}");
            }
            
            // Produces a degree-3 net with 7 points in U and Columns in V, so every U column read
            // below has the indices 1 to 3 that the chine step needs.
            nsrf1 = nsrf1.Rebuild(3, 3, 7, Columns);
            if (nsrf1 == null)
            {
                throw new InvalidOperationException("Surface rebuild failed.");
            }

            int cntU = nsrf1.Points.CountU;
            int cntV = nsrf1.Points.CountV;

            List<Point3d> pts = new List<Point3d>();
            for (int u = 0; u < cntU; u++)
            {
                for (int v = 0; v < cntV; v++)
                {
                    nsrf1.Points.GetPoint(u, v, out Point3d item);
                    pts.Add(item);
                }
            }

            // spts[u] collects the cntV points of one U index; xs then transposes it, so xs[v]
            // holds the cntU points sharing one V index.
            List<List<Point3d>> spts = new List<List<Point3d>>();

            int cc = -1;
            for (int i = 0; i < pts.Count; i++)
            {
                if (i % cntV == 0)
                {
                    spts.Add(new List<Point3d>());
                    cc++;
                }

                spts[cc].Add(pts[i]);
            }

            var xs = new List<List<Point3d>>();

            for (int i = 0; i < cntV; i++)
            {
                xs.Add(new List<Point3d>());
            }

            foreach (var xx in spts)
            {
                for (int j = 0; j < xx.Count; j++)
                {
                    xs[j].Add(xx[j]);
                }
            }

            // For each V index, moves points 1 and 3 toward point 2 by factor cr. Because ax is
            // the list held in xs, the edits persist.
            for (int i = 0; i < xs.Count; i++)
            {
                var ax = xs[i];
                var pAxr = ax[2];
                // cr runs linearly from C at the stern X (-LOA) to 1 at X = 0; e.g. LOA 10, C 0.4
                // and X -5 give 0.4 + 0.5 × 0.6 = 0.7. A smaller C tightens the bend near the
                // stern, and points at X = 0 stay put.
                double cr = Remap(pAxr.X, crv3.PointAtStart.X, 0.0, C, 1);

                Vector3d per1 = ax[1] - ax[2];
                ax[1] = ax[2] + per1 * cr;

                Vector3d per2 = ax[3] - ax[2];
                ax[3] = ax[2] + per2 * cr;
            }

            var final = new List<Point3d>();

            // Re-flattens in the same U-major, V-minor order the net was read in, so the new
            // surface keeps the rebuilt grid's layout with the edited points as its control
            // points.
            for (int i = 0; i < cntU; i++)
            {
                foreach (var x in xs)
                {
                    final.Add(x[i]);
                }
            }

            var nsrf = NurbsSurface.CreateFromPoints(final, cntU, cntV, 3, 3);
            
            if (nsrf == null)
            {
                throw new InvalidOperationException("Final surface creation failed.");
            }

            return nsrf;
        }

        /// <summary>
        /// Unpacks a parameter object into the positional overload, rejecting null before any field
        /// is read.
        /// </summary>
        public static NurbsSurface BuildHalfHull(SailingHullParameters p)
        {
            if (p is null) throw new ArgumentNullException(nameof(p));
            return BuildHalfHull(p.LOA, p.BOA, p.Bp, p.D, p.SWp, p.BKH, p.SH, p.C, p.F, p.Ba, p.Columns);
        }

        /// <summary>
        /// Validate that the fractional input parameters lie between 0 and 1.
        /// </summary>
        private static void ValidateInputs(double bp, double sWp, double chine)
        {
            // All three bounds are inclusive, so 0 and 1 pass.
            if (bp < 0.0 || bp > 1.0)
                throw new System.ArgumentOutOfRangeException(nameof(bp), "Bp (BOA position) must be a value between 0 and 1.");
            
            if (sWp < 0.0 || sWp > 1.0)
                throw new System.ArgumentOutOfRangeException(nameof(sWp), "SWp (Stern Width Percentage) must be a value between 0 and 1.");
            
            if (chine < 0.0 || chine > 1.0)
                throw new System.ArgumentOutOfRangeException(nameof(chine), "C (Chine) must be a value between 0 and 1.");
        }

        /// <summary>
        /// Re-maps a value from one range to another.
        /// </summary>
        private static double Remap(double v, double sourceMin, double sourceMax, double targetMin, double targetMax)
        {
            // Linear and not clamped, so values outside the source range extrapolate past the
            // target range; e.g. Remap(5, 0, 10, 0, 1) = 0.5.
            return targetMin + (v - sourceMin) * (targetMax - targetMin) / (sourceMax - sourceMin);
        }

        /// <summary>
        /// Computes design planes (stations, WLs, BLs) intersect Curves and exposes DWL curves.
        /// Returns lists of curves suitable for visualization.
        /// </summary>
        public static void ComputeDesignGrid(Surface surface,
                                             out List<Curve> designGrid,
                                             out List<Curve> dwl)
        {
            var intersectedCurves = new List<Curve>();     
            var dwlCurves = new List<Curve>();

            var boundingBox = surface.GetBoundingBox(true);

            var planes = new List<Plane>();
            // Planes are placed along the bounding-box diagonal, so each family spans the box
            // along its own normal.
            var line = new Line(boundingBox.Min, boundingBox.Max);
            var centerLine = line.ToNurbsCurve();

            // With ends included this yields 11 parameters, giving 11 X-normal stations from the
            // box's minimum X to its maximum X.
            foreach (var t in centerLine.DivideByCount(10, true))
            {
                var point = centerLine.PointAt(t);
                var plane = new Plane(point, Vector3d.XAxis);
                planes.Add(plane);
            }

            // Six points give six Y-normal buttock planes and six Z-normal waterline planes.
            foreach (var t in centerLine.DivideByCount(5, true))
            {
                var point = centerLine.PointAt(t);

                var plane = new Plane(point, Vector3d.YAxis);
                planes.Add(plane);

                var plane2 = new Plane(point, Vector3d.ZAxis);
                planes.Add(plane2);
            }

            var brep = surface.ToBrep();

            foreach (var plane in planes)
            {
                // A plane that misses or fails returns false and adds nothing.
                if (Intersection.BrepPlane(brep, plane, Rhino.RhinoDoc.ActiveDoc?.ModelAbsoluteTolerance ?? 0.01, out Curve[] curves, out Point3d[] points))
                {
                    foreach (Curve curve in curves)
                    {
                        intersectedCurves.Add(curve);
                    }
                }
            }

            // Each Z = 0 curve is returned together with its mirror across the Y = 0 plane, so
            // both sides show; the grid curves are not mirrored.
            if (Intersection.BrepPlane(brep, Plane.WorldXY, Rhino.RhinoDoc.ActiveDoc?.ModelAbsoluteTolerance ?? 0.01, out Curve[] dwlCurvesArray, out Point3d[] dwlPointsArray))
            {
                foreach (var dwlCurve in dwlCurvesArray)
                {
                    var mirroredDwl = dwlCurve.DuplicateCurve();
                    mirroredDwl.Transform(Transform.Mirror(Plane.WorldZX));
                    dwlCurves.Add(dwlCurve);
                    dwlCurves.Add(mirroredDwl);
                }
            }

            designGrid = intersectedCurves;
            dwl = dwlCurves;
        }
    }
}
