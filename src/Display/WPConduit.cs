/*
 * Builds and previews a custom waterplane. A plane is derived from a draft at the origin, or from
 * two or three points each raised by its own draft. That plane is cut against an enlarged box
 * around SFPlugin.MyHull to give a planar surface, drawn in cyan. Each DrawXYPlane/DrawFrom*
 * method resets waterplane and Pln, sets currentMode, requests a redraw, and returns the plane, or
 * null on failure. PostDrawObjects uses currentMode to choose which reference markers, draft
 * arrows and labels to draw, plus the plane's X and Y axes. Callers set draft, Pt1–Pt3, d1–d3 and
 * t1–t3 before the matching method.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Rhino.UI;
using Rhino.Input.Custom;

namespace FenreDex.Display
{
    public class WPConduit : DisplayConduit
    {
        public Brep waterplane { get; set; }

        public Plane? Pln { get; set; }
        public Point3d? Pt1 { get; set; }
        public Point3d? Pt2 { get; set; }
        public Point3d? Pt3 { get; set; }

        public double  draft { get; set; }
        public double? d1 { get; set; }
        public double? d2 { get; set; }
        public double? d3 { get; set; }

        public string t1 { get; set; }
        public string t2 { get; set; }
        public string t3 { get; set; }
        /// <summary>
        /// Selects the markers: 1 shows the origin with a draft arrow and label t1, 2 shows Pt1 and
        /// Pt2, and 3 shows all three points. Null or any other value shows none.
        /// </summary>
        public int? currentMode { get; set; }

        protected override void CalculateBoundingBox(CalculateBoundingBoxEventArgs e)
        {
            List<Point3d> bbox_points = new List<Point3d>();
            // Only the points that are set are added; the waterplane surface then widens the box
            // if present.
            if (Pt1.HasValue) { bbox_points.Add(Pt1.Value); }
            if (Pt2.HasValue) { bbox_points.Add(Pt2.Value); }
            if (Pt3.HasValue) { bbox_points.Add(Pt3.Value); }
            BoundingBox box = new BoundingBox(bbox_points);
            if (waterplane != null) { box.Union(waterplane.GetBoundingBox(true)); }

            if (box.IsValid) { e.IncludeBoundingBox(box); }
        }
        protected override void PostDrawObjects(DrawEventArgs e)
        {
            bool showXY = false;
            bool showPt1 = false;
            bool showPt2 = false;
            bool showPt3 = false;
            if (currentMode == 1) { showXY = true; }
            else if (currentMode == 2) { showPt1 = true; showPt2 = true; }
            else if (currentMode == 3) { showPt1 = true; showPt2 = true; showPt3 = true; }

            double zt = 500;

            if (showXY)
            {
                e.Display.DrawSphere(new Sphere(Point3d.Origin, 50), Color.Black);
                // In mode 1 the arrow runs up from the world origin by draft, matching the plane
                // height DrawFrom1pt builds.
                Line ln1 = new Line(Point3d.Origin, Vector3d.ZAxis, draft);
                e.Display.DrawArrow(ln1, Color.Black);
                Point3d pt1a = Point3d.Origin;
                pt1a.Z += zt;
                e.Display.Draw2dText(t1, Color.Black, pt1a, true, 20);
            }


            if (showPt1)
            {
                if (Pt1 != null && d1 != null) // TWL aft
                {
                    e.Display.DrawSphere(new Sphere(Pt1.Value, 50), Color.Black);
                    // Each arrow's length is that point's draft, so its tip is the raised point
                    // the plane passes through.
                    Line ln1 = new Line(Pt1.Value, Vector3d.ZAxis, d1.Value);
                    e.Display.DrawArrow(ln1, Color.Black);
                    Point3d pt1a = new Point3d(Pt1.Value);
                    pt1a.Z += zt;
                    e.Display.Draw2dText(t1, Color.Black, pt1a, true, 20);
                }
            }

            if (showPt2)
            {
                if (Pt2 != null && d2 != null) // TWL fore
                {
                    e.Display.DrawSphere(new Sphere(Pt2.Value, 50), Color.Black);
                    Line ln2 = new Line(Pt2.Value, Vector3d.ZAxis, d2.Value);
                    e.Display.DrawArrow(ln2, Color.Black);
                    Point3d pt1b = new Point3d(Pt2.Value);
                    pt1b.Z += zt;
                    e.Display.Draw2dText(t2, Color.Black, pt1b, true, 20);
                }
            }

            if (showPt3)
            {
                if (Pt3 != null && d3 != null) // TWL port/stbd
                {
                    e.Display.DrawSphere(new Sphere(Pt3.Value, 50), Color.Black);
                    Line ln3 = new Line(Pt3.Value, Vector3d.ZAxis, d3.Value);
                    e.Display.DrawArrow(ln3, Color.Black);
                    Point3d pt1c = new Point3d(Pt3.Value);
                    pt1c.Z += zt;
                    e.Display.Draw2dText(t3, Color.Black, pt1c, true, 20);
                }
            }

            // Waterplane
            if (waterplane != null) { e.Display.DrawBrepShaded(waterplane, new DisplayMaterial(Color.Cyan, 0.7)); }

            // Plane
            if (Pln != null)
            {
                Plane p = Pln.Value;
                // Draws 2000-unit axis arrows, red for X and dark green for Y, showing the plane's
                // orientation after re-anchoring.
                e.Display.DrawArrow(new Line(p.Origin, p.XAxis * 2000), Color.Red);
                e.Display.DrawArrow(new Line(p.Origin, p.YAxis * 2000), Color.DarkGreen);
            }
        }

        /// <summary>
        /// Uses world XY at Z = 0 and sets currentMode to null, so no markers appear. Pln is set
        /// before the cut, so its axes still show even when the method returns null.
        /// </summary>
        public Plane? DrawXYPlane()
        {
            waterplane = null;
            currentMode = null;
            Pln = Plane.WorldXY;
            Plane wlp = Rhino.Geometry.Plane.WorldXY;
            Curve cn = GetProjectedCurve(wlp);
            if (cn == null) { return null; }
            double tol = Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            Brep[] wl = Brep.CreatePlanarBreps(cn, tol);
            if (wl == null) { return null; }
            // Only a single planar Brep is accepted. With any other count the waterplane stays
            // null, but the plane is still returned.
            if (wl.Length == 1) { waterplane = wl[0]; }
            Rhino.RhinoDoc.ActiveDoc.Views.Redraw();
            return wlp;
        }

        public Plane? DrawFrom1pt()
        {
            waterplane = null;
            Pln = null;
            currentMode = 1;

            // The plane sits at Z = draft. Rebuilding it from the closest point with world X and Y
            // axes pins its origin at (0,0,draft), e.g. (0,0,1500) for a draft of 1500, and aligns
            // its axes with the world.
            Point3d p0 = Point3d.Origin;
            p0.Z += draft;
            Plane tempPlane = new Plane(p0, Vector3d.ZAxis);
            Point3d newPt = tempPlane.ClosestPoint(Point3d.Origin);
            tempPlane = new Plane(newPt, Vector3d.XAxis, Vector3d.YAxis);
            Pln = tempPlane;

            Curve cn = GetProjectedCurve(tempPlane);
            if (cn == null) { return null; }
            double tol = Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            Brep[] wl = Brep.CreatePlanarBreps(cn, tol);
            if (wl == null) { return null; }
            if (wl.Length == 1) { waterplane = wl[0]; }
            Rhino.RhinoDoc.ActiveDoc.Views.Redraw();
            return tempPlane;
        }

        public Plane? DrawFrom2pt()
        {
            waterplane = null;
            Pln = null;
            currentMode = 2;
            // On missing input it returns null after clearing waterplane and Pln, with currentMode
            // already 2. The labels t1 and t2 are required too, though they are only drawn.
            if (Pt1 == null || t1 == null || d1 == null || Pt2 == null || t2 == null || d2 == null) { return null; }

            // Each point is raised by its own draft. For example, Pt1 (−5000,0,0) with d1 1200
            // gives (−5000,0,1200), and Pt2 (5000,0,0) with d2 1000 gives (5000,0,1000), so V0 =
            // (−10000,0,200).
            Point3d p0A = new Point3d(Pt1.Value + new Point3d(0, 0, d1.Value));
            Point3d p0B = new Point3d(Pt2.Value + new Point3d(0, 0, d2.Value));
            Vector3d V0 = new Vector3d(p0A - p0B);
            // The plane contains V0 and world Y, so it slopes only in X–Z (trim) and stays level
            // across Y.
            Plane pln0 = new Plane(p0A ,V0, Vector3d.YAxis);

            // The plane is re-anchored at the point nearest the world origin. Its X axis points
            // toward the projection of (1000,0,0), so X runs toward +X whatever the order of Pt1
            // and Pt2.
            Point3d newP1 = pln0.ClosestPoint(Point3d.Origin);
            Point3d newP2 = pln0.ClosestPoint(new Point3d(1000, 0, 0));
            pln0 = new Plane(newP1, newP2-newP1, Vector3d.YAxis);
            Pln = pln0;

            Curve cn = GetProjectedCurve(pln0);
            if (cn == null) { return null; }
            double tol = Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            Brep[] wl = Brep.CreatePlanarBreps(cn, tol);
            if (wl == null) { return null; }
            if (wl.Length == 1) { waterplane = wl[0]; }
            Rhino.RhinoDoc.ActiveDoc.Views.Redraw();
            return pln0;
        }
        public Plane? DrawFrom3pt()
        {
            waterplane = null;
            Pln = null;
            currentMode = 3;
            if (Pt1 == null || t1 == null || d1 == null || Pt2 == null || t2 == null || d2 == null || Pt3 == null || t3 == null || d3 == null) { return null; }

            Point3d p0A = new Point3d(Pt1.Value + new Point3d(0, 0, d1.Value));
            Point3d p0B = new Point3d(Pt2.Value + new Point3d(0, 0, d2.Value));
            Point3d p0C = new Point3d(Pt3.Value + new Point3d(0, 0, d3.Value));
            Vector3d V0 = new Vector3d(p0A - p0B);
            Vector3d V1 = new Vector3d(p0C - p0B);
            // The plane passes through all three raised points, using the two edge vectors from
            // p0B, so it can slope in both X and Y.
            Plane pln0 = new Plane(p0B, V0, V1);

            // Re-anchoring with projections of +X and +Y gives axes that follow the world
            // directions. The Plane constructor squares the Y direction against X, so a
            // non-perpendicular newP3 − newP1 is still accepted.
            Point3d newP1 = pln0.ClosestPoint(Point3d.Origin);
            Point3d newP2 = pln0.ClosestPoint(new Point3d(1000, 0, 0));
            Point3d newP3 = pln0.ClosestPoint(new Point3d(0, 1000, 0));

            pln0 = new Plane(newP1, newP2 - newP1, newP3 - newP1);
            Pln = pln0;
            
            Curve cn = GetProjectedCurve(pln0);
            if (cn == null) { return null; }
            double tol = Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            Brep[] wl = Brep.CreatePlanarBreps(cn, tol);
            if (wl == null) { return null; }
            if (wl.Length == 1) { waterplane = wl[0]; }
            Rhino.RhinoDoc.ActiveDoc.Views.Redraw();
            return pln0;
        }

        /// <summary>
        /// Intersects pln with the hull's bounding box, scaled 1.1 in X and Y and 100 in Z about
        /// its centre. The tall box means a mildly sloped plane cuts only the side faces, leaving
        /// one closed outline. For example, a 3000-high box becomes 300000 high, far beyond the
        /// rise of any modest trim. Returns null when there is no hull or no single closed curve.
        /// </summary>
        public Curve GetProjectedCurve(Plane pln)
        {
            if (SFPlugin.MyHull == null) { return null; }

            double tol = Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;

            BoundingBox bbox = SFPlugin.MyHull.GetBoundingBox();
            Brep bbMesh = bbox.ToBrep();
            bbMesh.Transform(Transform.Scale(new Rhino.Geometry.Plane (bbox.Center, Vector3d.XAxis, Vector3d.YAxis), 1.1, 1.1, 100));

            if (Rhino.Geometry.Intersect.Intersection.BrepPlane(bbMesh, pln, tol, out Curve[] crv, out Point3d[] pt))
            {
                // The intersection segments must join into exactly one closed curve; otherwise the
                // "[0]" message is printed and null returned. No intersection at all gives the
                // other message.
                Curve[] cn = Curve.JoinCurves(crv);
                if (cn.Length == 1)
                {
                    if (cn[0].IsClosed) { return cn[0]; }
                }
                RhinoApp.WriteLine($"*** Swordfish Error: Cannot generate custom waterplane [0]");
                return null;
            }
            else { RhinoApp.WriteLine($"*** Swordfish Error: Cannot generate custom waterplane"); return null; }
        }
    }
}
