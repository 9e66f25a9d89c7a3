/*
 * Lists the plugin's downflooding points, one row each with a checkbox and a color picker, and
 * reports which ones are switched on. Rebuild recreates every row from SFPlugin.DownfloodingPts.
 * The row handlers raise PointActivated and MarkersChanged so a host can redraw, and
 * GetActiveItems reads the checked rows together with their current colors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;

using Rhino.Geometry;

namespace FenreDex.GraphEditor
{
    // Grasshopper-style panel: list of downflooding points, each with a checkbox and a color
    internal class DownfloodingAnglesPanel : Panel
    {
        /// <summary>
        /// Raised on every check or uncheck, and on color changes of checked rows only.
        /// </summary>
        public event EventHandler MarkersChanged;
        /// <summary>
        /// Raised only when a row becomes checked, carrying the color picked at that moment.
        /// </summary>
        public event EventHandler<(DownfloodingPt pt, Color color)> PointActivated;

        private readonly List<(DownfloodingPt pt, CheckBox chk, ColorPicker colorPicker)> _items = new();

        public DownfloodingAnglesPanel()
        {
            Rebuild();
        }

        /// <summary>
        /// Deferred query: checked state and colors are read when the result is enumerated, not
        /// when this is called.
        /// </summary>
        public IEnumerable<(DownfloodingPt pt, Color color)> GetActiveItems()
            => _items.Where(x => x.chk.Checked == true)
                     .Select(x => (x.pt, x.colorPicker.Value));

        public void Rebuild()
        {
            // New controls replace the old ones, so after a rebuild every point starts unchecked
            // with OrangeRed as its color.
            _items.Clear();
            var points = SFPlugin.DownfloodingPts;

            var layout = new DynamicLayout { Spacing = new Size(0, 4) };
            var headerFont = new Font("Arial", 11f, FontStyle.Bold);
            layout.AddRow(new Label
            {
                Text = "Downflooding Points",
                Font = headerFont,
                TextColor = SystemColors.ControlText
            });

            if (points == null || points.Count == 0)
            {
                layout.AddRow(new Label
                {
                    Text = "No downflooding points defined.",
                    TextColor = SystemColors.DisabledText
                });
            }
            else
            {
                foreach (var pt in points)
                {
                    var cb = new CheckBox { Text = pt.Name, ThreeState = false };
                    var picker = new ColorPicker { Value = Colors.OrangeRed, Width = 32 };

                    // The lambda captures this row's cb, picker and pt, so each handler reports
                    // its own point.
                    cb.CheckedChanged += (s, e) =>
                    {
                        if (cb.Checked == true)
                            PointActivated?.Invoke(this, (pt, picker.Value));
                        MarkersChanged?.Invoke(this, EventArgs.Empty);
                    };

                    picker.ValueChanged += (s, e) =>
                    {
                        if (cb.Checked == true)
                            MarkersChanged?.Invoke(this, EventArgs.Empty);
                    };

                    _items.Add((pt, cb, picker));

                    var row = new StackLayout
                    {
                        Orientation = Orientation.Horizontal,
                        Spacing = 4,
                        VerticalContentAlignment = VerticalAlignment.Center,
                        Items = { new StackLayoutItem(cb, expand: true), picker }
                    };
                    layout.AddRow(row);
                }
            }

            // The trailing empty row takes up spare height so the rows stay at the top.
            layout.AddRow(null);
            Content = layout;
        }
    }
}
