/*
 * Draws named points in the viewports through a Rhino display conduit. The bounding-box hook
 * widens the view extents to cover every non-null item. The post-draw hook puts a black sphere at
 * each point with its name above it. Items is read on every redraw, and null items or a null list
 * are skipped.
 */
using Rhino.Display;
using Rhino.Geometry;
using System.Collections.Generic;
using System.Drawing;


namespace FenreDex.Display
{
    public class DownfloodingConduit : DisplayConduit
    {
        public class Item
        {
            public Point3d Point { get; set; }
            public string Name { get; set; }
        }

        /// <summary>
        /// This is a public mutable field, so callers can replace or edit it at any time; edits
        /// show up on the next viewport redraw.
        /// </summary>
        public List<Item> Items = new List<Item>();


        protected override void CalculateBoundingBox(CalculateBoundingBoxEventArgs e)
        {
            List<Point3d> bbox_points = new List<Point3d>();
            if (Items != null)
            {
                foreach(Item item in Items)
                {
                    if (item != null) { bbox_points.Add(item.Point); }
                }
            }
            
            // An empty point list gives an invalid box, so nothing is added to the extents when
            // there are no items.
            BoundingBox box = new BoundingBox(bbox_points);
            if (box.IsValid) { e.IncludeBoundingBox(box); }
        }

        protected override void PostDrawObjects(DrawEventArgs e)
        {
            if (Items != null)
            {
                foreach (Item item in Items)
                {
                    if (item != null)
                    {
                        // The label sits 100 model units above the point, which clears the 50-unit
                        // sphere radius, so the text does not sit inside the sphere.
                        Point3d pt = new Point3d(item.Point.X, item.Point.Y, item.Point.Z + 100);
                        e.Display.Draw2dText(item.Name, Color.Black, pt, true, 20);
                        e.Display.DrawSphere(new Sphere(item.Point, 50), Color.Black);
                    }
                }
            }
        }
    }
}
