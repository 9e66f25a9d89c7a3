
namespace FenreDex.GraphEditor
{
    /// <summary>
    /// Custom graph tab: both axes are user-configurable from the global metric catalogue,
    /// plus GM_t reference and AVS optional toggles/line overlays.
    /// No "Others" metrics and no downflooding panel.
    /// </summary>
    internal class CustomGraphTab : GraphTabBase
    {
        /// <summary>
        /// Both axes offer the full metric catalogue; Y1 starts on "rm". The Others panel and
        /// downflooding are switched off.
        /// </summary>
        public CustomGraphTab(SFHull hull) : base(hull, new GraphTabOptions
        {
            Title = "Custom",
            Y1Header = "Y Axis 1",
            Y2Header = "Y Axis 2",
            EnableY2 = true,
            EnableGmT = true,
            EnableAvs = true,
            EnableOthersPanel = false,
            EnableDownflooding = false,
            SyncMetricsBetweenAxes = true,
            MetricsY1 = HullMetricProvider.AvailableMetricsFull,
            MetricsY2 = HullMetricProvider.AvailableMetricsFull,
            InitialMetricY1 = "rm"
        })
        {
        }
    }
}
