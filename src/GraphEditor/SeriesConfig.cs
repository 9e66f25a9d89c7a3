using Eto.Drawing;

namespace FenreDex.GraphEditor
{
    /// <summary>
    /// Describes one metric curve to draw on the graph.
    /// </summary>
    public class SeriesConfig
    {
        /// <summary>Internal metric key, e.g. "rm", "gz", "gmt", "trim".</summary>
        public string MetricKey { get; set; }
        /// <summary>Line colour in the user's graph style.</summary>
        public Color LineColor { get; set; } = Colors.DodgerBlue;
        /// <summary>Visual style for this series.</summary>
        public LineStyle Style { get; set; }
        /// <summary>Optional user-defined axis label. If null, uses metric key.</summary>
        public string AxisLabel { get; set; }
        /// <summary>
        /// Data points for this series (indexed by analysis step).
        /// May contain NaN entries where a value is unavailable.
        /// </summary>
        public double[] Data { get; set; }
    }

    /// <summary>Visual style of a series: Solid (alias Line), Dashed, MarkersAndLine.</summary>
    public enum LineStyle { Solid = 0, Line = Solid, Dashed = 1, MarkersAndLine = 2 }
}
