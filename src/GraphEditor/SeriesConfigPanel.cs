/*
 * Edits one chart series, made of a metric choice, a line color and a line style. GetConfig turns
 * these into a SeriesConfig and SetConfig loads one back into the controls. A change to any of the
 * three controls raises ConfigChanged so the owner can rebuild the chart. The first drop-down
 * entry has an empty key and means no series, which GetConfig reports as null.
 */
using System;
using System.Collections.Generic;
using Eto.Drawing;
using Eto.Forms;
using Rhino.UI;

namespace FenreDex.GraphEditor
{
    /// <summary>Panel for editing the series of one Y axis (Y1 or Y2).</summary>
    internal class SeriesConfigPanel : Panel
    {
        public DropDown MetricDropDown { get; }
        public ColorPicker ColorSelector { get; }
        public RadioButtonList StyleSelector { get; }

        public event EventHandler ConfigChanged;

        public SeriesConfigPanel(string header, Color defaultColor, IDictionary<string, string> metricOptions = null)
        {
            MetricDropDown = new DropDown { Width = 180 };
            // Placeholder at index 0; its empty Key is what GetConfig and SetConfig treat as no
            // series.
            MetricDropDown.Items.Add(new ListItem { Text = "— None —", Key = "" });
            // Dictionary keys become the visible text and values the stored keys; without
            // metricOptions the full metric list from HullMetricProvider is used.
            foreach (var kvp in metricOptions ?? HullMetricProvider.AvailableMetricsFull)
                MetricDropDown.Items.Add(new ListItem { Text = kvp.Key, Key = kvp.Value });
            MetricDropDown.SelectedIndex = 0;

            ColorSelector = new ColorPicker
            {
                Value = defaultColor,
                Width = 40
            };

            // Item order matters: indexes 0, 1 and 2 map to Solid, Dashed and MarkersAndLine in
            // IndexToStyle and StyleToIndex.
            StyleSelector = new RadioButtonList
            {
                Orientation = Orientation.Horizontal,
                Spacing = new Size(6, 0),
                Items = { "Line", "Dashed", "Marker + Line" }
            };
            StyleSelector.SelectedIndex = 0;

            MetricDropDown.SelectedIndexChanged += (s, e) => OnConfigChanged();
            ColorSelector.ValueChanged += (s, e) => OnConfigChanged();
            StyleSelector.SelectedIndexChanged += (s, e) => OnConfigChanged();

            var layout = new DynamicLayout { Spacing = new Size(0, 4) };
            var headerFont = new Font("Arial", 11f, FontStyle.Bold);
            layout.AddRow(new Label
            {
                Text = header,
                Font = headerFont,
                TextColor = SystemColors.ControlText
            });
            layout.AddRow(new Label { Text = "Metric:" });
            layout.AddRow(MetricDropDown);
            layout.AddRow(new StackLayout
            {
                Orientation = Orientation.Horizontal,
                Spacing = 6,
                VerticalContentAlignment = VerticalAlignment.Center,
                Items =
                {
                    new Label { Text = "Color:" },
                    ColorSelector
                }
            });
            layout.AddRow(new Label { Text = "Style:" });
            layout.AddRow(StyleSelector);

            Content = layout;
        }

        public SeriesConfig GetConfig()
        {
            // AxisLabel is taken from the drop-down text, so the axis carries the name the user
            // sees.
            var item = MetricDropDown.SelectedValue as ListItem;
            if (item == null || string.IsNullOrEmpty(item.Key)) return null;
            return new SeriesConfig
            {
                MetricKey = item.Key,
                AxisLabel = item.Text,
                LineColor = ColorSelector.Value,
                Style = IndexToStyle(StyleSelector.SelectedIndex)
            };
        }

        /// <summary>
        /// A null config resets metric and style but keeps the current color. A MetricKey with no
        /// matching item leaves the earlier drop-down selection in place, while color and style are
        /// still applied.
        /// </summary>
        public void SetConfig(SeriesConfig config)
        {
            if (config == null)
            {
                MetricDropDown.SelectedIndex = 0;
                StyleSelector.SelectedIndex = 0;
                return;
            }

            for (int i = 0; i < MetricDropDown.Items.Count; i++)
            {
                if (MetricDropDown.Items[i] is ListItem li && li.Key == config.MetricKey)
                {
                    MetricDropDown.SelectedIndex = i;
                    break;
                }
            }
            ColorSelector.Value = config.LineColor;
            StyleSelector.SelectedIndex = StyleToIndex(config.Style);
        }

        private void OnConfigChanged()
        {
            ConfigChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Any index other than 1 and 2, including -1 for no selection, falls back to Solid.
        /// </summary>
        private static LineStyle IndexToStyle(int index)
        {
            switch (index)
            {
                case 1: return LineStyle.Dashed;
                case 2: return LineStyle.MarkersAndLine;
                default: return LineStyle.Solid;
            }
        }

        /// <summary>
        /// Every style other than Dashed and MarkersAndLine maps to index 0, the Line entry.
        /// </summary>
        private static int StyleToIndex(LineStyle style)
        {
            switch (style)
            {
                case LineStyle.Dashed: return 1;
                case LineStyle.MarkersAndLine: return 2;
                default: return 0;
            }
        }
    }
}
