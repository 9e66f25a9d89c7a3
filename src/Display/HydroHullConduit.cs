/*
 * Shows hydrostatic results for one hull: CB, CF, CG and CG0 markers, waterline, silhouette and
 * SAC curves, a shaded hull mesh, and downflooding points. DrawObjects and DrawTransformedObject
 * fill the state. Each first clears the displayed properties and then copies only the requested
 * items from the given SFHull. The draw hooks then render whatever is non-null. Hull stays set
 * between calls and drives the bounding box. DrawTransformedObject maps items from world XY onto a
 * chosen plane. Trans, when a caller sets it, moves CB and CF only, and only at draw time.
 */
using Rhino.Display;
using Rhino.Geometry;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace FenreDex.Display
{
    public class HydroHullConduit : DisplayConduit
    {
        /// <summary>
        /// Kept after the draw methods return and used by CalculateBoundingBox. A null Hull adds no
        /// extents at all, even if curves are set.
        /// </summary>
        public SFHull Hull { get; set; }

        /// <summary>
        /// Direction of the CB arrow. DrawObjects resets it to world Z; DrawTransformedObject sets
        /// it to the target plane's normal.
        /// </summary>
        public Vector3d CBDir { get; set; } = Vector3d.ZAxis;
        public string CG0name { get; set; } = "CG0";

        /// <summary>
        /// The nullable points use null to mean "not shown", and PostDrawObjects tests each one
        /// before drawing.
        /// </summary>
        public Point3d? CG { get; set; }
        public Point3d? CG0 { get; set; }
        public Point3d? CF { get; set; }
        public Point3d? CB { get; set; }

        public Mesh hullMesh { get; set; }

        public List<Curve> DWL { get; set; }
        public List<Curve> Sil { get; set; }
        public List<Curve> SAC { get; set; }

        public List<DownfloodingPt> DFPts { get; set; }

        /// <summary>
        /// Applied at draw time to CB and CF only; CG, CG0, curves, mesh and downflooding points
        /// are drawn as stored.
        /// </summary>
        public Transform? Trans { get; set; }

        protected override void CalculateBoundingBox(CalculateBoundingBoxEventArgs e)
        {
            if (Hull == null) { return; }
            BoundingBox box = Hull.GetBoundingBox();
            // For source 0, the hull box is stretched by a factor of 2 along one horizontal axis
            // of a plane through box.Min, with height unchanged. For example, a width of 3000
            // becomes 6000 while the Min corner stays fixed.
            if (Hull.Source == 0)
            {
                box.Transform(Transform.Scale(new Plane(box.Min, Vector3d.ZAxis), 1, 2, 1));
            }
            if (SAC != null)
            {
                foreach (Curve crv in SAC)
                {
                    // GetBoundingBox(true) asks for the tight box, so the view is not padded by
                    // loose control-point extents.
                    box.Union(crv.GetBoundingBox(true));
                }
            }
            if (Sil != null)
            {
                foreach (Curve crv in Sil)
                {
                    box.Union(crv.GetBoundingBox(true));
                }
            }
            if (DWL != null)
            {
                foreach (Curve crv in DWL)
                {
                    box.Union(crv.GetBoundingBox(true));
                }
            }
            // The box can still be invalid, for example when the hull returns an empty box and no
            // curves are set.
            if (box.IsValid) { e.IncludeBoundingBox(box); }
        }

        protected override void PostDrawObjects(DrawEventArgs e)
        {
            // len is the marker arrow length and zt the vertical label offset, both in model
            // units.
            double len = 4000;
            double zt = 500;
            if (CB != null)
            {
                // Transforming a local copy leaves the stored CB unchanged, so Trans is not
                // re-applied on every redraw.
                Point3d cbpt = new Point3d(CB.Value);
                if (Trans != null) { cbpt.Transform(Trans.Value); }

                e.Display.DrawSphere(new Sphere(cbpt, 50), Color.Blue);
                e.Display.DrawArrow(new Line(cbpt, CBDir, len), Color.Blue);
                Point3d pt1b = new Point3d(cbpt);
                // The CB label goes 500 below the point while CF, CG and CG0 labels go 500 above,
                // so labels of vertically aligned points do not overlap.
                pt1b.Z-= zt;
                e.Display.Draw2dText("CB", Color.Blue, pt1b, true, 20);
            }
            if (CF != null)
            {
                Point3d cfpt = new Point3d(CF.Value);
                if (Trans != null) { cfpt.Transform(Trans.Value); }

                e.Display.DrawSphere(new Sphere(cfpt, 50), Color.Yellow);
                Point3d pt1d = new Point3d(cfpt);
                pt1d.Z += zt;
                e.Display.Draw2dText("CF", Color.Yellow, pt1d, true, 20);
            }
            if (CG != null)
            {
                e.Display.DrawSphere(new Sphere(CG.Value, 50), Color.Red);
                // CG and CG0 arrows always point down (−Z), while the CB arrow follows CBDir,
                // which is world Z or the waterplane normal.
                e.Display.DrawArrow(new Line(CG.Value, -Vector3d.ZAxis, len), Color.Red);
                Point3d pt1c = new Point3d(CG.Value);
                pt1c.Z += zt;
                e.Display.Draw2dText("CG", Color.Red, pt1c, true, 20);
            }
            if (CG0 != null)
            {
                e.Display.DrawSphere(new Sphere(CG0.Value, 50), Color.Black);
                e.Display.DrawArrow(new Line(CG0.Value, -Vector3d.ZAxis, len), Color.Black);
                Point3d pt1b = new Point3d(CG0.Value);
                pt1b.Z += zt;
                e.Display.Draw2dText(CG0name, Color.Black, pt1b, true, 20);
            }
            if (SAC != null)
            {
                foreach (Curve cn in SAC)
                {
                    e.Display.DrawCurve(cn, Color.Red, 1);
                }
            }
            if (Sil != null)
            {
                foreach (Curve cn in Sil)
                {
                    e.Display.DrawCurve(cn, Color.White, 1);
                }
            }
            if (DWL != null)
            {
                foreach (Curve cn in DWL)
                {
                    e.Display.DrawCurve(cn, Color.Yellow, 1);
                }
            }
            if (hullMesh != null)
            {
                // The mesh is drawn after the curves with transparency 0.7, so markers and curves
                // stay visible through it.
                e.Display.DrawMeshShaded(hullMesh, new DisplayMaterial(Color.White, 0.7));
            }

            if (DFPts != null)
            {
                foreach (DownfloodingPt df in DFPts)
                {
                    // A downflooding point is green only when strictly above Z = 0; a point
                    // exactly at Z = 0 or below is red.
                    Color ptClr = df.Point.Z > 0 ? Color.Green : Color.Red;

                    e.Display.DrawSphere(new Sphere(df.Point, 50), ptClr);
                    // Labels here use half the usual offset (250 above the point).
                    e.Display.Draw2dText(df.Name, ptClr, df.Point + new Vector3d (0,0, zt / 2), true, 20);
                }
            }
        }
        /// <summary>
        /// Resets the displayed items and copies only the flagged ones from hull. CG0 is never read
        /// from the hull: it keeps its caller-set value when showCG0 is true and is cleared
        /// otherwise. When hull is null the method returns after clearing, leaving the previous
        /// Hull in place, so the old extents still apply.
        /// </summary>
        public void DrawObjects(SFHull hull, bool showCB, bool showCF, bool showCG, bool showCG0, bool showDWL, bool showSil, bool showSAC, bool showDF = false)
        {
            if (showCG0 == false) { CG0 = null; }
            CBDir = Vector3d.ZAxis;
            CG = null;
            CB = null;
            CF = null;
            DWL = null;
            Sil = null;
            SAC = null;
            hullMesh = null;
            DFPts = null;

            if (hull == null) { return; }
            Hull = hull;
            if (Hull == null) { return; }


            if (showCB == true) { CB = Hull.CB; }
            if (showCG == true) { CG = Hull.CG; }
            if (showCF == true) { CF = Hull.CF; }
            if (showDWL == true) { DWL = Hull.DWL; }
            if (showSAC == true) { SAC = Hull.SACgeom; }
            if (showSil == true)
            {
                // Silhouette curves come only from the Brep edges for sources 0 and 1. The hull
                // mesh is shown whenever HullMesh exists, and both depend on the same showSil
                // flag.
                if (Hull.Source == 0 || Hull.Source == 1) // Surface
                {
                    if (Hull.Hull != null) { Sil = Hull.Hull.DuplicateEdgeCurves().ToList(); }
                }
                if (Hull.HullMesh != null) { hullMesh = Hull.HullMesh; }
            }
            if (showDF == true)
            {
                // The list is created even when the plugin has no points, so DFPts is non-null but
                // empty in that case.
                DFPts = new List<DownfloodingPt>();
                if (SFPlugin.DownfloodingPts != null)
                {
                    foreach (DownfloodingPt df in SFPlugin.DownfloodingPts)
                    {
                        // Maps each point from world XY into the hull's FoR frame; a new
                        // DownfloodingPt is added, so the plugin's stored points are not changed.
                        Transform t0 = Transform.PlaneToPlane(Plane.WorldXY, Hull.FoR);
                        Point3d pt0 = new Point3d(df.Point);
                        pt0.Transform(t0);
                        DFPts.Add(new DownfloodingPt { Point = pt0, Name = df.Name });
                    }
                }
            }
        }

        /// <summary>
        /// Shows CB, CF and DWL moved from world XY onto pln. CG0, CG, silhouette, SAC and mesh are
        /// cleared here, but DFPts is not reset, so points from an earlier DrawObjects call stay
        /// drawn.
        /// </summary>
        public void DrawTransformedObject (SFHull hull, Plane pln, bool showCB, bool showCF, bool showDWL)
        {
            // PlaneToPlane sends (x,y,z) to pln.Origin + x·XAxis + y·YAxis + z·ZAxis. For example,
            // with a level pln whose origin is (0,0,100), a CB of (10,0,−50) becomes (10,0,50).
            Transform trans = Transform.PlaneToPlane(Plane.WorldXY, pln);
            CBDir = pln.Normal;
            CG0 = null;
            CG = null;
            CB = null;
            CF = null;
            DWL = null;
            Sil = null;
            SAC = null;
            hullMesh = null;

            if (hull == null) { return; }
            Hull = hull;
            if (Hull == null) { return; }

            if (showCB == true)
            {
                Point3d CB0 = Hull.CB;
                CB0.Transform(trans);
                CB = CB0;
            }
            if (showCF == true)
            {
                Point3d CF0 = Hull.CF;
                CF0.Transform(trans);
                CF = CF0;
            }
            if (showDWL == true)
            {
                List<Curve> dwl0 = new List<Curve>();
                // Hull.DWL must be non-null when showDWL is true. Each curve is duplicated before
                // transforming, so the hull's own waterline curves are left in place.
                foreach (Curve pcn in Hull.DWL)
                {
                    Curve cn = pcn.DuplicateCurve();
                    cn.Transform(trans);
                    dwl0.Add(cn);
                }
                DWL = dwl0;
            }
        }

    }
}
