using Rhino.Display;
using Rhino.Geometry;
using System.Collections.Generic;
using System.Drawing;

namespace FenreDex.Display
{
    // Diagnostic preview of SFPlugin.MyHull: half hull, solid, mesh and hydro sections.
    public class SFDisplay : DisplayConduit
    {
        public Brep HalfHull { get; set; }
        public Brep SolidHull { get; set; }
        public Mesh HullMesh { get; set; }
        public List<Curve> HydroSections { get; set; }

        /// <summary>
        /// Each flag chooses whether that part is copied from MyHull; a false flag or a missing
        /// hull clears it. A later replacement of MyHull is not drawn until this runs again.
        /// </summary>
        public void ComputeGeometries(bool halfHull, bool solidHull, bool mesh, bool hydroSections)
        {
            var hull = SFPlugin.MyHull;
            HalfHull = halfHull ? hull?.HalfHull : null;
            SolidHull = solidHull ? hull?.Hull : null;
            HullMesh = mesh ? hull?.HullMesh : null;
            HydroSections = hydroSections ? hull?.HydroSections : null;
        }

        protected override void CalculateBoundingBox(CalculateBoundingBoxEventArgs e)
        {
            // The box always covers the whole hull, not only the parts switched on, so toggling
            // parts never changes the extents.
            if (SFPlugin.MyHull == null) { return; }
            BoundingBox box = SFPlugin.MyHull.GetBoundingBox();
            if (box.IsValid) { e.IncludeBoundingBox(box); }
        }

        protected override void PostDrawObjects(DrawEventArgs e)
        {
            if (HalfHull != null)
            {
                e.Display.DrawBrepShaded(HalfHull, new DisplayMaterial(Color.Orange, 0.5));
                e.Display.DrawBrepWires(HalfHull, Color.Orange);
            }
            if (SolidHull != null)
            {
                e.Display.DrawBrepShaded(SolidHull, new DisplayMaterial(Color.Cyan, 0.5));
                e.Display.DrawBrepWires(SolidHull, Color.Cyan);
            }
            if (HullMesh != null)
            {
                e.Display.DrawMeshShaded(HullMesh, new DisplayMaterial(Color.White, 0.5));
            }
            if (HydroSections != null)
            {
                foreach (Curve crv in HydroSections)
                {
                    e.Display.DrawCurve(crv, Color.Magenta, 1);
                }
            }
        }
    }
}
