/*
 * Draws the current hull in the viewport as a half-transparent red shaded surface, a white sphere
 * at each control point, white grid curves and thicker yellow waterline curves. Callers set
 * Surface, DesignGrid and Dwl, and nothing is drawn, not even the curves, while Surface is null.
 */
using Rhino;
using Rhino.Display;
using Rhino.Geometry;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace FenreDex.Display
{
    public class DesignConduit : DisplayConduit
    {
        public NurbsSurface Surface { get; set; }

        public List<Curve> DesignGrid { get; set; } = new List<Curve>();

        public List<Curve> Dwl { get; set; } = new List<Curve>();

        protected override void CalculateBoundingBox(CalculateBoundingBoxEventArgs e)
        {
            var bbox = new BoundingBox();
            if (Surface != null)
            {
                bbox = Surface.GetBoundingBox(false);
            }

            // Doubles the box about its centre so the viewport bounds leave room around the
            // surface; the box is added only if valid.
            bbox.Transform(Transform.Scale(bbox.Center, 2.0));

            if (bbox.IsValid)
            {
                e.IncludeBoundingBox(bbox);
            }
        }

        protected override void PostDrawObjects(DrawEventArgs e)
        {
            if (Surface is not null)
            {
                var bbox = Surface.GetBoundingBox(true);

                var diagonal = bbox.Diagonal.X;
                // The sphere radius is 0.2% of the surface's X extent; e.g. a 5000-unit hull gives
                // radius 10.
                var scaleSphere = ((diagonal / 1000) * 2);

                var material = new DisplayMaterial(Color.Red, 0.5);
                e.Display.DrawBrepShaded(Surface.ToBrep(), material);


                var points = Surface.Points.ToList();
                foreach (var controlPoint in points)
                {
                    var point = new Point3d(controlPoint.X, controlPoint.Y, controlPoint.Z);

                    e.Display.DrawSphere(new Sphere(point, scaleSphere), Color.White, 1);
                }

                foreach (var curve in DesignGrid)
                {
                    e.Display.DrawCurve(curve, Color.White, 1);
                }

                foreach (var curve in Dwl)
                {
                    e.Display.DrawCurve(curve, Color.Yellow, 2);
                }
            }
        }
    }
}
