/*
 * Holds a tree node that wraps one FilterItem with its child nodes and shows the item's name as
 * its text. ActiveFilterChip is an Eto panel with a label beside a close button. Clicking the
 * button raises RemoveClicked with the chip as sender, so one shared handler can tell which chip
 * to drop.
 */
using Eto.Drawing;
using Eto.Forms;
using Newtonsoft.Json;
using FenreDex.Library;
using System;
using System.Collections.Generic;
using System.Net.Http;


namespace FenreDex.Library
{
    public class FilterNode
    {
        public FilterItem Item { get; set; }
        public List<FilterNode> Children { get; set; } = new();

        /// <summary>
        /// Throws if Item is null, since the name is read straight off it.
        /// </summary>
        public override string ToString() => Item.Name;
    }

    // ===============================
    // UI: ActiveFilterChip
    // ===============================
    public class ActiveFilterChip : Panel
    {
        public event EventHandler RemoveClicked;

        public ActiveFilterChip(string text)
        {
            BackgroundColor = Color.FromArgb(235, 235, 235, 255);
            Padding = new Padding(10, 6, 6, 6);

            var lbl = new Label { Text = text ?? "", VerticalAlignment = VerticalAlignment.Center };
            var btn = new Button { Text = "×", Width = 26, Height = 26 };
            btn.Click += (s, e) => RemoveClicked?.Invoke(this, EventArgs.Empty);

            Content = new TableLayout
            {
                Spacing = new Size(6, 0),
                Rows =
            {
                new TableRow(new TableCell(lbl, true), new TableCell(btn, false))
            }
            };
        }

        private void Btn_Click(object s, EventArgs e) => RemoveClicked?.Invoke(this, EventArgs.Empty);
    }
}
