/*
 * Builds a two-pane tab with the chart on the left and a scrollable settings column on the right,
 * and a GraphTabOptions instance decides which controls appear. Most control changes lead to
 * RefreshChart. RefreshChart pulls values for the selected Y1 and Y2 metrics from
 * HullMetricProvider and trims every series and the angle axis to the last finite sample. It then
 * adds the optional GM_t line, AVS angle and downflooding markers and hands the resulting
 * GraphConfig to the chart panel. The _isInitializing flag mutes series-panel events while the
 * constructor wires things up, and _isSyncingMetricLists stops the two axis dropdowns from
 * rebuilding each other in a loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;

namespace FenreDex.GraphEditor
{
    /// <summary>
    /// Configurable graph tab base:
    /// - Y1 and optional Y2 metric/style controls
    /// - optional Others group (GM_t + AVS)
    /// - optional Downflooding panel
    /// </summary>
    internal abstract class GraphTabBase : Panel
    {
        private readonly ChartWebPanel _chartPanel;
        private readonly SeriesConfigPanel _panelY1;
        private readonly SeriesConfigPanel _panelY2;

        private readonly CheckBox      _gmTCheck;
        private readonly ColorPicker   _gmTColorPicker;
        private readonly StackLayout   _gmTRow;

        private readonly CheckBox      _avsCheck;
        private readonly ColorPicker   _avsColorPicker;

        private readonly Panel         _othersPanel;
        private readonly Button        _btnRefresh;

        private readonly DownfloodingAnglesPanel _downfloodingPanel;
        private readonly SFHull        _hull;
        private readonly GraphTabOptions _options;

        /// <summary>
        /// Angle axis from 0 to 180 shared by every refresh; RefreshChart never writes into it and
        /// only builds truncated copies.
        /// </summary>
        private readonly double[] _heelAngles;
        /// <summary>
        /// Set while one dropdown is rebuilt, so the selection change this causes cannot start a
        /// sync in the reverse direction.
        /// </summary>
        private bool _isSyncingMetricLists;
        /// <summary>
        /// True for the whole constructor so the series-panel handlers return early; the
        /// constructor then runs one visibility update and one refresh itself.
        /// </summary>
        private bool _isInitializing;
        /// <summary>
        /// Keeps the "AVS not displayable" box from reappearing on every refresh; it is cleared
        /// once AVS is displayable again or switched off.
        /// </summary>
        private bool _avsVisibilityWarningShown;

        protected GraphTabBase(SFHull hull, GraphTabOptions options)
        {
            _hull = hull ?? throw new ArgumentNullException(nameof(hull));
            _options = options ?? throw new ArgumentNullException(nameof(options));

            // 181 points over 0..180 give a step of 180 / 180 = 1, so the array holds 0, 1, 2 …
            // 180.
            _heelAngles = BuildHeelAngles(0, 180, 181);
            _isInitializing = true;

            _chartPanel = new ChartWebPanel { MinimumSize = new Size(400, 300) };

            _panelY1 = new SeriesConfigPanel(_options.Y1Header, _options.Y1Color, _options.MetricsY1);

            // Preselects a Y1 metric only when one is named; otherwise the panel keeps whatever it
            // starts with.
            if (!string.IsNullOrWhiteSpace(_options.InitialMetricY1))
            {
                _panelY1.SetConfig(new SeriesConfig { MetricKey = _options.InitialMetricY1, LineColor = _options.Y1Color });
            }

            // Only the metric dropdown is disabled, fixing the Y1 metric.
            if (_options.LockY1)
                _panelY1.MetricDropDown.Enabled = false;

            // Stays null when EnableY2 is false, and later uses check for null.
            _panelY2 = null;
            if (_options.EnableY2)
                _panelY2 = new SeriesConfigPanel(_options.Y2Header, _options.Y2Color, _options.MetricsY2);

            _gmTCheck = new CheckBox { Text = "GM_t - Transverse Metacentric Height", Checked = false };
            _gmTCheck.CheckedChanged += (s, e) => RefreshChart();

            _gmTColorPicker = new ColorPicker
            {
                Value = Colors.ForestGreen,
                Width = 32
            };
            // A colour change only redraws while the GM_t line is switched on.
            _gmTColorPicker.ValueChanged += (s, e) =>
            {
                if (_gmTCheck.Checked == true) RefreshChart();
            };

            // The row is built even when the Others group is not, so UpdateGmTVisibility can
            // always toggle it.
            _gmTRow = new StackLayout
            {
                Orientation = Orientation.Horizontal,
                Spacing = 4,
                VerticalContentAlignment = VerticalAlignment.Center,
                Visible = _options.EnableGmT,
                Items =
                {
                    new StackLayoutItem(_gmTCheck, expand: true),
                    _gmTColorPicker
                }
            };

            _avsCheck = new CheckBox { Text = "AVS - Angle of Vanishing Stability", Checked = false };
            _avsCheck.CheckedChanged += (s, e) => RefreshChart();

            _avsColorPicker = new ColorPicker
            {
                Value = Colors.Crimson,
                Width = 32
            };
            _avsColorPicker.ValueChanged += (s, e) =>
            {
                if (_avsCheck.Checked == true) RefreshChart();
            };

            // The group is created only when it would hold at least one row; otherwise
            // _othersPanel stays null and is skipped in the layout and visibility code.
            if (_options.EnableOthersPanel && (_options.EnableGmT || _options.EnableAvs))
            {
                var othersLayout = new DynamicLayout { Spacing = new Size(0, 4) };
                var groupFont = new Font("Arial", 11, FontStyle.Bold, FontDecoration.None)
                              ?? new Font(SystemFont.Bold, 12, FontDecoration.None);

                othersLayout.AddRow(new Label
                {
                    Text = "Other metrics",
                    Font = groupFont,
                    TextColor = SystemColors.ControlText
                });

                if (_options.EnableGmT)
                    othersLayout.AddRow(_gmTRow);

                if (_options.EnableAvs)
                {
                    var avsRow = new StackLayout
                    {
                        Orientation = Orientation.Horizontal,
                        Spacing = 4,
                        VerticalContentAlignment = VerticalAlignment.Center,
                        Items =
                        {
                            new StackLayoutItem(_avsCheck, expand: true),
                            _avsColorPicker
                        }
                    };
                    othersLayout.AddRow(avsRow);
                }

                _othersPanel = new Panel { Content = othersLayout };
            }

            // These handlers are attached after SetConfig above, and _isInitializing still
            // suppresses anything the sync below raises.
            _panelY1.ConfigChanged += OnConfigChanged;
            _panelY1.MetricDropDown.SelectedIndexChanged += OnMetricDropDownChanged;

            if (_panelY2 != null)
            {
                _panelY2.ConfigChanged += OnConfigChanged;
                _panelY2.MetricDropDown.SelectedIndexChanged += OnMetricDropDownChanged;

                // Removes Y1's current metric from Y2's list so both axes cannot show the same
                // metric.
                if (_options.SyncMetricsBetweenAxes)
                {
                    SyncMetricLists(_panelY1, _panelY2);
                }
            }

            _btnRefresh = new Button { Text = "Update" };
            _btnRefresh.Click += (s, e) => RefreshChart();

            var div1 = new Panel { BackgroundColor = SystemColors.ControlBackground, Height = 1 };
            var div2 = new Panel { BackgroundColor = SystemColors.ControlBackground, Height = 1 };

            // Marker edits trigger a full refresh, while activating a point runs the separate
            // flooding check in OnDownfloodingPointActivated.
            if (_options.EnableDownflooding)
            {
                _downfloodingPanel = new DownfloodingAnglesPanel();
                _downfloodingPanel.MarkersChanged += (s, e) => RefreshChart();
                _downfloodingPanel.PointActivated += OnDownfloodingPointActivated;
            }

            var innerLayout = new DynamicLayout { Padding = new Padding(8), Spacing = new Size(0, 8) };

            innerLayout.AddRow(_panelY1);
            innerLayout.AddRow(div1);
            if (_panelY2 != null)
                innerLayout.AddRow(_panelY2);
            if (_othersPanel != null)
                innerLayout.AddRow(_othersPanel);
            innerLayout.AddRow(div2);

            if (_downfloodingPanel != null)
            {
                innerLayout.AddRow(_downfloodingPanel);
                innerLayout.AddRow(new Label
                {
                    Text = "Note: downflooding points can also be set afterwards\n" +
                           "without re-running the simulation.",
                    TextColor = Colors.Gray,
                    Font = new Font("Segoe UI", 9)
                });
            }

            // A null row takes up the leftover height so the controls stay packed at the top.
            innerLayout.AddRow(null);

            var scrollable = new Scrollable { Content = innerLayout, Border = BorderType.None };

            var btnSaveImage = new Button { Text = "Save image…" };
            btnSaveImage.Click += (s, e) => SavePng(900, 550);

            // Fixed-width column whose first row scales with height, keeping the save button
            // pinned below the scrolling controls.
            var rightLayout = new TableLayout { Width = 240, Spacing = new Size(0, 0) };
            rightLayout.Rows.Add(new TableRow(new TableCell(scrollable)) { ScaleHeight = true });
            rightLayout.Rows.Add(new TableRow(new TableCell(new Panel
            {
                Padding = new Padding(8, 4, 8, 8),
                Content = btnSaveImage
            })));

            var mainSplitter = new Splitter
            {
                Orientation = Orientation.Horizontal,
                Position = 620,
                Panel1 = _chartPanel,
                Panel2 = rightLayout,
                Panel1MinimumSize = 300,
                Panel2MinimumSize = 220
            };

            Content = mainSplitter;
            // Clearing the flag first lets these two calls run once against the final control
            // state.
            _isInitializing = false;
            UpdateGmTVisibility();
            RefreshChart();
        }

        public void SavePng(int width, int height) => _chartPanel.SavePng(width, height);
        public void SaveHtml() => _chartPanel.SaveHtml();

        /// <summary>
        /// Any series setting change re-checks whether a "gz" series exists and then redraws.
        /// </summary>
        private void OnConfigChanged(object sender, EventArgs e)
        {
            if (_isInitializing) return;
            UpdateGmTVisibility();
            RefreshChart();
        }

        /// <summary>
        /// Only re-syncs the lists and GM_t visibility; it does not call RefreshChart. A Y1 change
        /// rebuilds Y2's list without Y1's pick, and a Y2 change does the reverse.
        /// </summary>
        private void OnMetricDropDownChanged(object sender, EventArgs e)
        {
            if (_isInitializing) return;

            if (_options.SyncMetricsBetweenAxes && _panelY2 != null)
            {
                if (ReferenceEquals(sender, _panelY1.MetricDropDown))
                    SyncMetricLists(_panelY1, _panelY2);
                else if (ReferenceEquals(sender, _panelY2.MetricDropDown))
                    SyncMetricLists(_panelY2, _panelY1);
            }

            UpdateGmTVisibility();
        }

        /// <summary>
        /// GM_t is offered only while one axis shows "gz"; if the box was checked, clearing it
        /// raises CheckedChanged, which redraws without the line.
        /// </summary>
        private void UpdateGmTVisibility()
        {
            if (!_options.EnableGmT || _gmTCheck == null) return;

            bool hasGz = !string.IsNullOrEmpty(GetGmTReferenceAxis(_panelY1.GetConfig(), _panelY2?.GetConfig()));
            _gmTRow.Visible = hasGz;
            // The Others group stays visible while AVS is enabled even when the GM_t row is
            // hidden.
            if (_othersPanel != null)
                _othersPanel.Visible = hasGz || _options.EnableAvs;

            if (!hasGz)
                _gmTCheck.Checked = false;
        }

        /// <summary>
        /// Rebuilds the target list as "— None —" (key "") plus every option whose key differs from
        /// the source's selection, then restores the target's earlier choice or falls back to None.
        /// Example: both panels had "gz"; "gz" is dropped from the target, the search fails and the
        /// target resets to index 0.
        /// </summary>
        private void SyncMetricLists(SeriesConfigPanel sourcePanel, SeriesConfigPanel targetPanel)
        {
            // Reselecting in the target can raise SelectedIndexChanged, which would call back with
            // the panels swapped; the flag stops that re-entry.
            if (_isSyncingMetricLists || sourcePanel == null || targetPanel == null)
                return;

            _isSyncingMetricLists = true;
            try
            {
                // Both keys are read before Items.Clear, which would lose the target's selection.
                string sourceKey = GetSelectedMetricKey(sourcePanel);
                string targetKey = GetSelectedMetricKey(targetPanel);

                // Option maps hold display text as key and metric key as value.
                var options = GetMetricOptions(targetPanel);
                targetPanel.MetricDropDown.Items.Clear();
                targetPanel.MetricDropDown.Items.Add(new ListItem { Text = "— None —", Key = "" });

                foreach (var kvp in options)
                {
                    if (kvp.Value == sourceKey) continue;
                    targetPanel.MetricDropDown.Items.Add(new ListItem { Text = kvp.Key, Key = kvp.Value });
                }

                SelectMetricIfAvailable(targetPanel, targetKey);
            }
            finally
            {
                // Runs even when a dropdown call throws, so later syncs are not blocked
                // permanently.
                _isSyncingMetricLists = false;
            }
        }

        /// <summary>
        /// A null metric map in the options falls back to the full metric list for that axis.
        /// </summary>
        private IDictionary<string, string> GetMetricOptions(SeriesConfigPanel panel)
        {
            if (ReferenceEquals(panel, _panelY1))
                return _options.MetricsY1 ?? HullMetricProvider.AvailableMetricsFull;
            return _options.MetricsY2 ?? HullMetricProvider.AvailableMetricsFull;
        }

        /// <summary>
        /// Reports only the two problem outcomes of CheckPoint; any other result passes silently,
        /// and drawing is left to RefreshChart.
        /// </summary>
        private void OnDownfloodingPointActivated(object sender, (DownfloodingPt pt, Color color) e)
        {
            var result = DownfloodingCalculator.CheckPoint(_hull, e.pt);
            if (result == FloodResult.AlreadyUnderwater)
            {
                MessageBox.Show(
                    $"'{e.pt.Name}' is already underwater at the start of the stability range.\n" +
                    "The marker will be drawn at the first computed angle.",
                    "Downflooding Angle",
                    MessageBoxButtons.OK, MessageBoxType.Warning);
            }
            else if (result == FloodResult.NeverFloods)
            {
                MessageBox.Show(
                    $"'{e.pt.Name}' never goes underwater in the stability range and cannot be represented.",
                    "Downflooding Angle",
                    MessageBoxButtons.OK, MessageBoxType.Information);
            }
        }

        private void RefreshChart()
        {
            var cfgY1 = _panelY1.GetConfig();
            var cfgY2 = _panelY2?.GetConfig();
            var angles = _heelAngles;

            // With no series on either axis the chart is cleared and no overlays are computed.
            if (cfgY1 == null && cfgY2 == null)
            {
                _chartPanel.Reload(null, null);
                return;
            }

            // FillSeriesData writes Data and extends AxisLabel on the configs just returned by
            // GetConfig.
            if (cfgY1 != null) FillSeriesData(cfgY1);
            if (cfgY2 != null) FillSeriesData(cfgY2);

            // Trailing NaN or infinite samples are cut from the angles and both series together,
            // keyed on the longer valid run. Example: Y1 valid to index 90 and Y2 to 120, so every
            // array keeps 121 points and Y1's indexes 91..120 stay NaN.
            int lastValidIdx = FindLastValidIndex(cfgY1?.Data, cfgY2?.Data);
            if (lastValidIdx >= 0)
            {
                angles = TruncateArray(_heelAngles, lastValidIdx + 1);
                if (cfgY1 != null) cfgY1.Data = TruncateArray(cfgY1.Data, lastValidIdx + 1);
                if (cfgY2 != null) cfgY2.Data = TruncateArray(cfgY2.Data, lastValidIdx + 1);
            }
            else
            {
                // If both axes have no finite value, everything becomes empty rather than a full
                // angle axis with no data.
                angles = new double[0];
                if (cfgY1 != null) cfgY1.Data = new double[0];
                if (cfgY2 != null) cfgY2.Data = new double[0];
            }

            SeriesConfig gmtRef = null;
            string gmtReferenceAxis = GetGmTReferenceAxis(cfgY1, cfgY2);
            // The line is sized to the truncated angle count so it matches the plotted series; a
            // provider exception just omits it.
            if (_options.EnableGmT && _gmTCheck.Checked == true && !string.IsNullOrEmpty(gmtReferenceAxis))
            {
                try
                {
                    gmtRef = new SeriesConfig
                    {
                        MetricKey = "gmt",
                        AxisLabel = "GM_t - Transverse Metacentric Height",
                        LineColor = _gmTColorPicker.Value,
                        Style = LineStyle.Dashed,
                        Data = HullMetricProvider.GetGmTReferenceData(_hull, angles.Length)
                    };
                }
                catch { gmtRef = null; }
            }

            double? avsAngle = null;
            if (_options.EnableAvs && _avsCheck.Checked == true)
            {
                // AVS is searched over the full angle range and checked against the plotted range
                // below.
                try { avsAngle = HullMetricProvider.FindAvsAngleFromGz(_hull, _heelAngles); }
                catch { avsAngle = null; }
            }

            if (_options.EnableAvs && _avsCheck.Checked == true)
            {
                // maxAngle is the last plotted angle, or 180 when nothing is plotted; an AVS of
                // 150 with angles trimmed to 0..120 is rejected.
                var maxAngle = angles != null && angles.Length > 0
                    ? angles[angles.Length - 1]
                    : 180.0;

                if (avsAngle == null
                    || double.IsNaN(avsAngle.Value)
                    || double.IsInfinity(avsAngle.Value)
                    || avsAngle.Value < 0
                    || avsAngle.Value > maxAngle)
                {
                    avsAngle = null;
                    // Shown once per run of failed refreshes, not on each one.
                    if (!_avsVisibilityWarningShown)
                    {
                        MessageBox.Show(
                            "AVS cannot be displayed with the current chart range/series data.\n" +
                            "Try changing selected metrics or extending available data range.",
                            "AVS not displayable",
                            MessageBoxButtons.OK,
                            MessageBoxType.Warning);
                        _avsVisibilityWarningShown = true;
                    }
                }
                else
                {
                    _avsVisibilityWarningShown = false;
                }
            }
            else
            {
                _avsVisibilityWarningShown = false;
            }

            List<DownfloodingMarker> markers = null;
            if (_downfloodingPanel != null)
            {
                // Markers are computed only when at least one point is active; the calculator's
                // two out values are discarded.
                var activeItems = _downfloodingPanel.GetActiveItems().ToList();
                if (activeItems.Count > 0)
                    markers = DownfloodingCalculator.Compute(_hull, activeItems, out _, out _);
            }

            // An empty marker list is passed as null, and Title falls back to "Custom".
            var graphConfig = new GraphConfig
            {
                Title              = _options.Title ?? "Custom",
                Y1                 = cfgY1,
                Y2                 = cfgY2,
                GmTReference       = gmtRef,
                GmTReferenceAxis   = gmtReferenceAxis,
                AvsAngle           = avsAngle,
                AvsColor           = _avsColorPicker.Value,
                DownfloodingMarkers = markers is { Count: > 0 } ? markers : null
            };

            // Passes the possibly truncated angles so the x values match every series length.
            _chartPanel.Reload(graphConfig, angles);
        }

        /// <summary>
        /// Null samples become NaN so RefreshChart's trimming can find the valid run; any provider
        /// exception leaves the series empty instead of failing the refresh.
        /// </summary>
        private void FillSeriesData(SeriesConfig cfg)
        {
            try
            {
                HullMetricProvider.GetValues(
                    cfg.MetricKey,
                    _hull,
                    out double?[] values,
                    out string unit);

                cfg.Data = ToDoubleArray(values);
                // The unit goes after the existing label, so label L with unit U becomes "L [U]".
                if (!string.IsNullOrWhiteSpace(unit))
                    cfg.AxisLabel += $" [{unit}]";
            }
            catch
            {
                cfg.Data = new double[0];
            }
        }

        /// <summary>
        /// Y1 takes precedence when both axes show "gz" (compared case-insensitively). The returned
        /// "y" or "y2" goes to the chart as GmTReferenceAxis, and null means no GM_t.
        /// </summary>
        private static string GetGmTReferenceAxis(SeriesConfig cfgY1, SeriesConfig cfgY2)
        {
            if (cfgY1 != null && string.Equals(cfgY1.MetricKey, "gz", StringComparison.OrdinalIgnoreCase))
                return "y";
            if (cfgY2 != null && string.Equals(cfgY2.MetricKey, "gz", StringComparison.OrdinalIgnoreCase))
                return "y2";
            return null;
        }

        private static double[] BuildHeelAngles(double from, double to, int count)
        {
            var arr  = new double[count];
            // Needs count of at least 2 to split the span into count - 1 equal gaps.
            var step = (to - from) / (count - 1);
            for (int i = 0; i < count; i++)
                arr[i] = from + i * step;
            return arr;
        }

        private static double[] ToDoubleArray(double?[] src)
        {
            if (src == null) return new double[0];
            var arr = new double[src.Length];
            for (int i = 0; i < src.Length; i++)
                arr[i] = src[i].HasValue ? src[i].Value : double.NaN;
            return arr;
        }

        private static int FindLastValidIndex(double[] first, double[] second)
        {
            return Math.Max(LastValidIndex(first), LastValidIndex(second));
        }

        /// <summary>
        /// Scans from the end for the first finite value; gives -1 for null, empty, or all
        /// NaN/infinite data.
        /// </summary>
        private static int LastValidIndex(double[] data)
        {
            if (data == null || data.Length == 0)
                return -1;

            for (int i = data.Length - 1; i >= 0; i--)
            {
                double v = data[i];
                if (!double.IsNaN(v) && !double.IsInfinity(v))
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// Returns the source itself, not a copy, when it is already short enough; a length of 0 or
        /// less gives a new empty array.
        /// </summary>
        private static double[] TruncateArray(double[] source, int length)
        {
            if (source == null || length <= 0)
                return new double[0];

            if (length >= source.Length)
                return source;

            double[] result = new double[length];
            Array.Copy(source, result, length);
            return result;
        }

        /// <summary>
        /// An empty string means nothing is selected or the "— None —" entry is.
        /// </summary>
        private static string GetSelectedMetricKey(SeriesConfigPanel panel)
        {
            var selected = panel?.MetricDropDown?.SelectedValue as ListItem;
            return selected != null
                ? (selected.Key ?? string.Empty)
                : string.Empty;
        }

        /// <summary>
        /// Resets to index 0 first, so a blank key or one no longer listed leaves the dropdown on
        /// "— None —".
        /// </summary>
        private static void SelectMetricIfAvailable(SeriesConfigPanel panel, string metricKey)
        {
            if (panel?.MetricDropDown == null) return;

            panel.MetricDropDown.SelectedIndex = 0;
            if (string.IsNullOrWhiteSpace(metricKey)) return;

            for (int i = 0; i < panel.MetricDropDown.Items.Count; i++)
            {
                var item = panel.MetricDropDown.Items[i] as ListItem;
                if (item != null && item.Key == metricKey)
                {
                    panel.MetricDropDown.SelectedIndex = i;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Read once by the GraphTabBase constructor. The defaults give both axes, GM_t, AVS,
    /// downflooding and axis sync, with Y1 starting on "gz".
    /// </summary>
    internal class GraphTabOptions
    {
        public string Title { get; set; }

        public bool EnableY2 { get; set; } = true;
        public bool EnableGmT { get; set; } = true;
        public bool EnableAvs { get; set; } = true;
        public bool EnableOthersPanel { get; set; } = true;
        public bool EnableDownflooding { get; set; } = true;

        public bool SyncMetricsBetweenAxes { get; set; } = true;
        public bool LockY1 { get; set; } = false;

        public string Y1Header { get; set; } = "Y Axis 1";
        public string Y2Header { get; set; } = "Y Axis 2";

        /// <summary>
        /// Display text to metric key; null falls back to HullMetricProvider.AvailableMetricsFull
        /// when lists are synced.
        /// </summary>
        public IDictionary<string, string> MetricsY1 { get; set; }
        public IDictionary<string, string> MetricsY2 { get; set; }

        public string InitialMetricY1 { get; set; } = "gz";

        public Color Y1Color { get; set; } = Colors.DodgerBlue;
        public Color Y2Color { get; set; } = Colors.Red;
    }
}
