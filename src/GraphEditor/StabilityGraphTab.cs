/*
 * Fixes the base tab to a single locked Y axis on "gz" from the stability metric list, with the
 * GM_t, AVS and downflooding extras enabled and no second axis or list syncing.
 */
using Eto.Drawing;
using Eto.Forms;

namespace FenreDex.GraphEditor
{
    /// <summary>
    /// Graph base tab: Gz + GM_t + AVS.
    /// </summary>
    internal class StabilityGraphTab : GraphTabBase
    {
        public StabilityGraphTab(SFHull hull) : base(hull, new GraphTabOptions
        {
            Title = "Stability",
            Y1Header = "Y Axis",
            EnableY2 = false,
            EnableGmT = true,
            EnableAvs = true,
            EnableDownflooding = true,
            SyncMetricsBetweenAxes = false,
            MetricsY1 = HullMetricProvider.AvailableMetricsStability,
            InitialMetricY1 = "gz",
            LockY1 = true
        })
        {
        }
    }
}
