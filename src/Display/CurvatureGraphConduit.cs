using FenreDex.PanelUI;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.UI;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace FenreDex.Display
{
    // Curvature combs of the design-grid curves whose row has its "Curvature" box ticked.
    public class CurvatureGraphConduit : DisplayConduit
    {
        // One comb: the curve, its hairs and the line through the hair tips.
        public class GraphItem
        {
            public Curve Curve { get; set; }
            public List<Line> Hairs { get; set; } = new List<Line>();
            public List<Point3d> Tips { get; set; } = new List<Point3d>();
            public Color Color { get; set; }
        }

        public List<GraphItem> Items { get; } = new List<GraphItem>();

        /// <summary>
        /// Cleared on every call. Without an open design grid dialog, nothing is drawn.
        /// </summary>
        public void Rebuild()
        {
            Items.Clear();
            var ui = SFPlugin.DesignGridModal;
            if (ui == null) { return; }

            foreach (var box in new[] { ui.boxSec, ui.boxBut, ui.boxWat, ui.boxDwl })
            {
                // Boxes that are unticked, or whose grid does not hold a list of object arrays,
                // are skipped.
                if (box == null || box.enable?.Checked != true || !(box.grid?.DataStore is List<object[]> rows)) { continue; }
                foreach (var row in rows)
                {
                    // Each row holds the Curvature tick at index 2 and the plane at index 3.
                    // Shorter or differently typed rows are skipped.
                    if (row.Length < 4 || !(row[2] is bool ticked) || !ticked || !(row[3] is DesignGridPlane plane)) { continue; }
                    foreach (var crv in plane.Curves)
                    {
                        if (crv != null)
                        {
                            Items.Add(Comb(crv, box.hairScale.Value, (int)box.hairDensity.Value, (int)box.sampleDensity.Value, box.DispColor.Value.ToSystemDrawing()));
                        }
                    }
                }
            }
        }

        // Samples the curve, takes the curvature of the circle through each three consecutive samples,
        // and draws every hair (one per hairDensity samples) towards the centre, scaled by hairScale.
        private static GraphItem Comb(Curve crv, double hairScale, int hairDensity, int sampleDensity, Color color)
        {
            var item = new GraphItem { Curve = crv, Color = color };
            // At least 2 segments, i.e. 3 points, so the loop below can produce a hair. For
            // example, 40 gives 41 points.
            var t = crv.DivideByCount(Math.Max(2, sampleDensity), true);
            if (t == null) { return item; }
            var pts = new List<Point3d>();
            foreach (var ti in t) { pts.Add(crv.PointAt(ti)); }

            // Hairs fall on samples 1, 1+stride, and so on. The two end samples never get one,
            // because each hair needs a neighbour on both sides.
            int stride = Math.Max(1, hairDensity);
            for (int i = 1; i < pts.Count - 1; i += stride)
            {
                Point3d a = pts[i - 1], b = pts[i], c = pts[i + 1];
                // circumcentre of a, b, c
                double ux = a.X - b.X, uy = a.Y - b.Y, uz = a.Z - b.Z;
                double vx = c.X - b.X, vy = c.Y - b.Y, vz = c.Z - b.Z;
                double nx = uy * vz - uz * vy, ny = uz * vx - ux * vz, nz = ux * vy - uy * vx;
                // Near-collinear samples have no finite circle, so the hair collapses to zero
                // length at b.
                double n2 = nx * nx + ny * ny + nz * nz;
                Point3d tip = b;
                if (n2 > 1e-12)
                {
                    double u2 = ux * ux + uy * uy + uz * uz, v2 = vx * vx + vy * vy + vz * vz;
                    // (u2 * (v x n) + v2 * (n x u)) / (2 n2) is the centre relative to b
                    double cx = (u2 * (vy * nz - vz * ny) + v2 * (ny * uz - nz * uy)) / (2 * n2);
                    double cy = (u2 * (vz * nx - vx * nz) + v2 * (nz * ux - nx * uz)) / (2 * n2);
                    double cz = (u2 * (vx * ny - vy * nx) + v2 * (nx * uy - ny * ux)) / (2 * n2);
                    double r2 = cx * cx + cy * cy + cz * cz;
                    // hair along -normal with length hairScale * curvature (1/r): k * (centre dir) = centre / r^2
                    tip = new Point3d(b.X - hairScale * cx / r2, b.Y - hairScale * cy / r2, b.Z - hairScale * cz / r2);
                }
                item.Hairs.Add(new Line(b, tip));
                item.Tips.Add(tip);
            }
            return item;
        }

        /// <summary>
        /// Hairs are added to the box so view clipping does not cut them. The tip line lies within
        /// their extent.
        /// </summary>
        protected override void CalculateBoundingBox(CalculateBoundingBoxEventArgs e)
        {
            foreach (var item in Items)
            {
                foreach (var hair in item.Hairs) { e.IncludeBoundingBox(hair.ToNurbsCurve().GetBoundingBox(true)); }
            }
        }

        protected override void PostDrawObjects(DrawEventArgs e)
        {
            foreach (var item in Items)
            {
                foreach (var hair in item.Hairs) { e.Display.DrawCurve(hair.ToNurbsCurve(), item.Color, 1); }
                // A degree-1 curve through the tips needs at least two points.
                if (item.Tips.Count > 1) { e.Display.DrawCurve(Curve.CreateControlPointCurve(item.Tips, 1), item.Color, 1); }
            }
        }
    }
}
