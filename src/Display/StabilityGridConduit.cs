using Rhino.Display;
using Rhino.Geometry;
using System.Collections.Generic;
using System.Drawing;

namespace FenreDex.Display
{
    // Design grid of the heeled hull in the Stability tab (StabilityDesignGrid.ComputeDesignGridQuick).
    public class StabilityGridConduit : DisplayConduit
    {
        /// <summary>
        /// Groups hold the caller's lists, not copies, so later edits to those lists change what is
        /// drawn.
        /// </summary>
        private readonly List<(List<Curve> Curves, Color Color)> groups = new List<(List<Curve>, Color)>();

        public void Clear()
        {
            groups.Clear();
        }

        public void DrawObjects(List<Curve> sections, Color sectionsColor, List<Curve> buttocks, Color buttocksColor, List<Curve> waterlines, Color waterlinesColor, List<Curve> dwl, Color dwlColor)
        {
            // Each call replaces every group; a null list leaves that group out rather than
            // keeping the old one.
            groups.Clear();
            if (sections != null) { groups.Add((sections, sectionsColor)); }
            if (buttocks != null) { groups.Add((buttocks, buttocksColor)); }
            if (waterlines != null) { groups.Add((waterlines, waterlinesColor)); }
            if (dwl != null) { groups.Add((dwl, dwlColor)); }
        }

        protected override void CalculateBoundingBox(CalculateBoundingBoxEventArgs e)
        {
            foreach (var group in groups)
            {
                foreach (Curve crv in group.Curves)
                {
                    // Null curves are skipped here and when drawing.
                    if (crv != null) { e.IncludeBoundingBox(crv.GetBoundingBox(true)); }
                }
            }
        }

        protected override void PostDrawObjects(DrawEventArgs e)
        {
            foreach (var group in groups)
            {
                foreach (Curve crv in group.Curves)
                {
                    if (crv != null) { e.Display.DrawCurve(crv, group.Color, 1); }
                }
            }
        }
    }
}
