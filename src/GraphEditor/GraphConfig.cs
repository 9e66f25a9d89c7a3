using Eto.Drawing;
using System.Collections.Generic;

namespace FenreDex.GraphEditor
{
    /// <summary>Chart configuration; drives the build of the Plotly HTML.</summary>
    public class GraphConfig
    {
        public string Title { get; set; }

        /// <summary>Series on the left Y axis.</summary>
        public SeriesConfig Y1 { get; set; }

        /// <summary>Optional series on the secondary (right) Y axis.</summary>
        public SeriesConfig Y2 { get; set; }

        /// <summary>GmT (metacentric height) reference series.</summary>
        public SeriesConfig GmTReference { get; set; }

        /// <summary>Y axis, left or right, on which the GmT reference line is drawn.</summary>
        public string GmTReferenceAxis { get; set; }   // "Y1" or "Y2"

        /// <summary>AVS marker: null = hidden.</summary>
        public double? AvsAngle { get; set; }

        /// <summary>Color of the AVS marker (default magenta).</summary>
        public Color AvsColor { get; set; } = Colors.Magenta;

        /// <summary>
        /// Downflooding points: list of points with name, angle and color.
        /// null or empty = no marker visible.
        /// </summary>
        public List<DownfloodingMarker> DownfloodingMarkers { get; set; }
    }

    /// <summary>
    /// One downflooding point drawn on the chart. GraphConfig holds a list of these, so several can
    /// be marked at once.
    /// </summary>
    public class DownfloodingMarker
    {
        public string Name { get; set; }
        public double HeelAngle { get; set; }
        /// <summary>
        /// Used when a marker is created without setting a color.
        /// </summary>
        public Color Color { get; set; } = Colors.OrangeRed;
    }
}
