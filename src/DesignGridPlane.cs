/*
 * Describes one reference plane on a hull (section, buttock, waterline or design waterline) and
 * works out its label, its position and where its tag is drawn. GetPosition reads Position from
 * the coordinate of the plane origin that matches the type, and GetTag turns that position into a
 * label. ComputeTagPoint first calls ComputeBoundingBox, which enlarges the hull's box, then puts
 * the tag on an edge of that box at Position. Position should therefore be set before
 * ComputeTagPoint runs.
 */
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using System.Collections.Generic;

namespace FenreDex
{
    public class DesignGridPlane
    {
        public SFHull Hull { get; set; }
        public Point3d TagPoint { get; set; }
        public Plane Plane { get; set; }
        public List<Curve> Curves { get; set; } = new List<Curve>();
        public string Name { get; set; }
        public GridType Type { get; set; }
        public double Position { get; set; }
        /// <summary>
        /// Stays Unset until ComputeBoundingBox runs with a non-null Hull.
        /// </summary>
        public BoundingBox BBox { get; set; } = BoundingBox.Unset;

        public enum GridType
        {
            Section,
            Buttock,
            Waterline,
            DWL
        }

        public DesignGridPlane() { }

        public string GetDescription()
        {
            return "Design Grid Plane: " + Name + ", Type: " + Type.ToString() + ", Position: " + Position.ToString();
        }

        public string GetTag()
        {
            // The position is rounded to whole units. For example, 1250.4 gives "FR_+1250" and
            // -300 gives "FR_-300", because the format supplies the minus sign. Values within the
            // model tolerance of zero get no sign.
            string pos = Position.ToString("F0");
            if (Position > RhinoDoc.ActiveDoc.ModelAbsoluteTolerance)
            {
                pos = "+" + pos;
            }

            return Name + "_" + pos;
        }

        public void GetPosition()
        {
            // Sections cut across X, buttocks across Y, and waterlines and the design waterline
            // across Z, so each type reads the matching origin coordinate.
            if (Type == GridType.Section)
            {
                Position = Plane.OriginX;
            }
            else if (Type == GridType.Buttock)
            {
                Position = Plane.OriginY;
            }
            else if (Type == GridType.Waterline || Type == GridType.DWL)
            {
                Position = Plane.OriginZ;
            }
        }

        public void SetDefaultName()
        {
            if (Type == GridType.Section)
            {
                Name = "FR";
            }
            else if (Type == GridType.Buttock)
            {
                Name = "CL";
            }
            else if (Type == GridType.Waterline)
            {
                // Both waterline types default to the same name.
                Name = "DWL";
            }
            else if (Type == GridType.DWL)
            {
                Name = "DWL";
            }
        }

        public void ComputeBoundingBox()
        {
            if (Hull != null)
            {
                BoundingBox bb = Hull.GetBoundingBox();
                double lx = bb.Max.X - bb.Min.X;
                double ly = bb.Max.Y - bb.Min.Y;
                double lz = bb.Max.Z - bb.Min.Z;
                // Pads the hull box by a tenth of its extent on every side. For example, an X
                // range of 0 to 100 becomes -10 to 110.
                Point3d min = new Point3d(bb.Min.X - lx / 10, bb.Min.Y - ly / 10, bb.Min.Z - lz / 10);
                Point3d max = new Point3d(bb.Max.X + lx / 10, bb.Max.Y + ly / 10, bb.Max.Z + lz / 10);
                BBox = new BoundingBox(min, max);
            }
        }

        public void ComputeTagPoint()
        {
            ComputeBoundingBox();
            if (Type == GridType.Section)
            {
                // A section tag sits at the section's X, on the low-Y, top-Z edge of the padded
                // box.
                TagPoint = new Point3d(Position, BBox.Min.Y, BBox.Max.Z);
            }
            else if (Type == GridType.Buttock)
            {
                TagPoint = new Point3d(BBox.Max.X, Position, BBox.Min.Z);
            }
            else if (Type == GridType.Waterline || Type == GridType.DWL)
            {
                TagPoint = new Point3d(BBox.Max.X, BBox.Min.Y, Position);
            }
            else
            {
                // Only reached for a Type value outside the four named members.
                TagPoint = Plane.Origin;
            }
        }
    }
}
