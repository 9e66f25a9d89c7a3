/*
 * Lets the user edit the plugin's downflooding points in a modal Eto dialog, working on a separate
 * list of DfRecord rows bound to a grid. Points can be picked in the Rhino viewport, re-picked,
 * duplicated, removed, typed in as coordinates, or loaded from and saved to JSON. After each edit,
 * a DownfloodingConduit overlay is rebuilt from the rows whose Show box is ticked. Only Save
 * writes the rows back into SFPlugin.DownfloodingPts, replacing its contents. Closing the dialog
 * either way clears and disables the overlay.
 */
using Eto.Drawing;
using Eto.Forms;
using Newtonsoft.Json;
using Rhino;
using Rhino.Commands;
using Rhino.Input.Custom;
using Rhino.UI;
using FenreDex.Display;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;

namespace FenreDex.PanelUI
{
    /// <summary>
    /// Holds the working copy of the points; SFPlugin.DownfloodingPts stays untouched until Save is
    /// clicked.
    /// </summary>
    public class DownfloodingPtsDialog : Dialog
    {
        // -----------------------------
        // UI state
        // -----------------------------
        private int _showColIndex = -1;
        private readonly GridView grid = new GridView();
        /// <summary>
        /// Backing list for the grid; DoImport replaces this reference, so code reaches the current
        /// list through this field rather than a cached copy.
        /// </summary>
        private List<DfRecord> rows = new List<DfRecord>();
        /// <summary>
        /// Viewport overlay owned by this dialog, enabled in the constructor and disabled again in
        /// OnClosing.
        /// </summary>
        private readonly DownfloodingConduit _conduit = new DownfloodingConduit();

        private readonly Button btnAdd = new Button { Text = "Add", ToolTip = "Pick a Downflooding Point in viewport" };
        private readonly Button btnRepick = new Button { Text = "Reset", ToolTip = "Re-pick coordinates of selected point in viewport" };
        private readonly Button btnDuplicate = new Button { Text = "Duplicate", ToolTip = "Duplicate selected Downflooding Point" };
        private readonly Button btnRemove = new Button { Text = "Remove", ToolTip = "Remove selected Downflooding Point" };
        private readonly Button btnImport = new Button { Text = "Import", ToolTip = "Import Downflooding Points from JSON file" };
        private readonly Button btnExport = new Button { Text = "Export", ToolTip = "Export Downflooding Points to JSON file" };

        private readonly Button btnOk = new Button { Text = "Save" };
        private readonly Button btnCancel = new Button { Text = "Cancel" };

        // -----------------------------
        // Constructor
        // -----------------------------
        public DownfloodingPtsDialog(Button button)
        {
            Title = "Downflooding Points";
            MinimumSize = new Size(600, 350);
            Padding = 10;
            // Parents the dialog to the active document's main window, falling back to the
            // application main window when that lookup returns null.
            Owner = RhinoEtoApp.MainWindowForDocument(RhinoDoc.ActiveDoc) ?? RhinoEtoApp.MainWindow;
            this.UseRhinoStyle();

            // With these set, Enter triggers Save and Escape triggers Cancel.
            DefaultButton = btnOk;
            AbortButton = btnCancel;

            BuildGrid();
            BuildLayout();

            // Wire events
            grid.CellEdited += (s, e) => { ShowPts(); };
            // Re-drawing the overlay after each cell edit makes ticking Show or typing a
            // coordinate show up in the viewport.
            btnAdd.Click += (s, e) => { DoAdd(); };
            btnRepick.Click += (s, e) => { DoRepick(); };
            btnDuplicate.Click += (s, e) => { DoDuplicateSelected(); };
            btnRemove.Click += (s, e) => { DoRemoveSelected(); };
            btnImport.Click += (s, e) => { DoImport(); };
            btnExport.Click += (s, e) => { DoExport(); };

            // Save clears the shared list and re-adds every row in grid order, so points removed
            // in the dialog disappear from the plugin and an empty grid leaves the list empty.
            btnOk.Click += (s, e) =>
            {
                // Push UI back to shared list
                SFPlugin.DownfloodingPts.Clear();
                foreach (DfRecord r in grid.DataStore)
                {
                    var pt = new Rhino.Geometry.Point3d(r.X, r.Y, r.Z);
                    SFPlugin.DownfloodingPts.Add(new DownfloodingPt
                    {
                        Name = r.Name,
                        Point = pt
                    });
                }

                // Update owner button label if provided
                if (button != null)
                    button.Text = $"Downflooding Pts ({grid.DataStore.Count()})";

                // Close runs OnClosing, which removes the overlay.
                Close();
            };

            btnCancel.Click += (s, e) => { Close(); };

            grid.SelectionChanged += (s, e) => UpdateButtons();

            // Seed from shared list
            foreach (var d in SFPlugin.DownfloodingPts)
                rows.Add(new DfRecord { Name = d.Name, X = d.Point.X, Y = d.Point.Y, Z = d.Point.Z });

            // Populate grid with row records only
            grid.DataStore = rows;
            // Nothing is selected yet, so Reset, Duplicate and Remove start disabled.
            UpdateButtons();

            // Viewport overlay
            _conduit.Items.Clear();
            _conduit.Enabled = true;
        }

        /// <summary>
        /// Runs for both Save and Cancel, since both call Close; the redraw removes markers left on
        /// screen.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            _conduit.Items.Clear();
            _conduit.Enabled = false;
            RhinoDoc.ActiveDoc?.Views.Redraw();
            base.OnClosing(e);
        }

        // -----------------------------
        // Helpers
        // -----------------------------
        private void RefreshGrid()
        {
            // Setting DataStore to null first and then back to the list makes the grid re-read
            // rows after in-place changes to the list.
            grid.DataStore = null;
            grid.DataStore = rows;
            // Clearing the selection also disables the selection-dependent buttons through
            // UpdateButtons.
            grid.UnselectAll();
            UpdateButtons();
        }

        private bool PickPoint(string prompt, out Rhino.Geometry.Point3d result)
        {
            result = Rhino.Geometry.Point3d.Unset;

            // The modal dialog is hidden so the user can click in the viewport while GetPoint
            // waits.
            Visible = false; // hide while picking
            var gp = new GetPoint();
            gp.SetCommandPrompt(prompt);
            gp.Get();
            Visible = true; // restore
            BringToFront();

            // When the pick is cancelled or fails, the method returns false and result stays
            // Point3d.Unset.
            if (gp.CommandResult() != Result.Success)
                return false;

            result = gp.Point();
            return true;
        }

        private void BuildGrid()
        {
            grid.AllowMultipleSelection = false;
            grid.ShowHeader = true;
            grid.Height = 250;

            grid.Columns.Clear();

            // Checkbox column
            var showCol = new GridColumn
            {
                HeaderText = "Show",
                Editable = true,
                Width = 60,
                DataCell = new CheckBoxCell { Binding = Binding.Delegate<DfRecord, bool?>(r => r.Show, (r, v) => r.Show = v == true) }
            };
            grid.Columns.Add(showCol);
            _showColIndex = grid.Columns.IndexOf(showCol);

            // Name
            grid.Columns.Add(new GridColumn
            {
                HeaderText = "Name",
                DataCell = new TextBoxCell { Binding = Binding.Delegate<DfRecord, string>(r => r.Name ?? string.Empty, (r, v) => r.Name = (v?.Trim() ?? string.Empty)) },
                Editable = true,
                Width = 200
            });

            // X, Y, Z (culture-tolerant display/parse, but don't clobber on parse failure)
            grid.Columns.Add(new GridColumn
            {
                HeaderText = "X [mm]",
                DataCell = new TextBoxCell { Binding = Binding.Delegate<DfRecord, string>(r => ToStr(r.X), (r, v) => r.X = ToDouble(v, r.X)) },
                Editable = true,
                Width = 110
            });
            grid.Columns.Add(new GridColumn
            {
                HeaderText = "Y [mm]",
                DataCell = new TextBoxCell { Binding = Binding.Delegate<DfRecord, string>(r => ToStr(r.Y), (r, v) => r.Y = ToDouble(v, r.Y)) },
                Editable = true,
                Width = 110
            });
            grid.Columns.Add(new GridColumn
            {
                HeaderText = "Z [mm]",
                DataCell = new TextBoxCell { Binding = Binding.Delegate<DfRecord, string>(r => ToStr(r.Z), (r, v) => r.Z = ToDouble(v, r.Z)) },
                Editable = true,
                Width = 110
            });
        }

        private void BuildLayout()
        {
            // Side button bar
            var leftBar = new StackLayout
            {
                Orientation = Orientation.Vertical,
                Spacing = 6,
                Width = 140,   // reserve space
                Items =
        {
            btnAdd,
            btnRepick,
            btnDuplicate,
            btnRemove,
            null            // flex spacer so buttons stay at top
        }
            };

            // Main split: grid | button bar
            var split = new TableLayout();
            split.Spacing = new Size(8, 8);
            split.Rows.Add(new TableRow(
                new TableCell(grid),
                new TableCell(leftBar)      // sized to content (no scale)
            ));

            var bottomLeft = new StackLayout
            {
                Orientation = Orientation.Horizontal,
                Spacing = 6,
                Items = { btnExport, btnImport }
            };
            var bottomRight = new StackLayout
            {
                Orientation = Orientation.Horizontal,
                Spacing = 6,
                Items = { btnOk, btnCancel }
            };

            // Make the first cell expand so import/export sits left and ok/cancel sits right
            var bottomBar = new TableLayout();
            bottomBar.Padding = new Padding(0, 6, 0, 0);
            bottomBar.Rows.Add(new TableRow(
                new TableCell(bottomLeft, true),   // expands, left-aligned
                new TableCell(bottomRight)         // shrink-to-fit, right-aligned
            ));

            // Root (vertical) layout: split expands, bottom bar fixed at bottom
            var root = new TableLayout
            {
                Rows =
        {
            // row 1: main content (grid + button bar)
            new TableRow(new TableCell(split)) { ScaleHeight = true },

            // row 2: bottom bar (4 buttons)
            new TableRow(bottomBar)
        }
            };

            Content = root;
        }

        private void UpdateButtons()
        {
            // The grid allows only single selection, so this checks whether exactly one row is
            // selected.
            bool anySelected = grid.SelectedItem is DfRecord;
            btnRepick.Enabled = anySelected;
            btnRemove.Enabled = anySelected;
            btnDuplicate.Enabled = anySelected;
        }

        // -----------------------------
        // Actions
        // -----------------------------
        private void DoAdd()
        {
            // The name comes from the row count before the pick; with three rows, the new point is
            // called "DF-4".
            string name = $"DF-{rows.Count + 1}";

            if (!PickPoint("Pick downflooding point in viewport", out var position))
                return;

            rows.Add(new DfRecord
            {
                Name = name,
                X = position.X,
                Y = position.Y,
                Z = position.Z,
                Show = true
            });

            // The new row is added before the refresh so the grid shows it.
            RefreshGrid();
            ShowPts();
        }

        private void DoRepick()
        {
            if (grid.SelectedItem is not DfRecord r) return;
            if (!PickPoint($"Re-pick position for '{r.Name}'", out var position)) return;

            r.X = position.X; r.Y = position.Y; r.Z = position.Z;
            RefreshGrid();
            ShowPts();
        }

        /// <summary>
        /// Duplicates the currently selected downflooding point in the grid.
        /// </summary>
        private void DoDuplicateSelected()
        {
            // The copy keeps the coordinates and appends " (Copy)" to the name, but Show is not
            // set, so it takes DfRecord's default; the overlay is not rebuilt here.
            if (grid.SelectedItem is not DfRecord r)
                return;

            // Create a copy of the selected record
            rows.Add(new DfRecord
            {
                Name = r.Name + " (Copy)",
                X = r.X,
                Y = r.Y,
                Z = r.Z
            });

            RefreshGrid();
        }

        private void DoRemoveSelected()
        {
            if (grid.SelectedItem is not DfRecord r) return;
            // Removes the selected record instance from the list, then rebuilds the overlay
            // without it.
            rows.Remove(r);
            RefreshGrid();
            ShowPts();
        }

        private void DoImport()
        {
            var dlg = new OpenFileDialog
            {
                Title = "Import Downflooding Points"
            };

            dlg.Filters.Add(new FileFilter("JSON", ".json"));

            if (dlg.ShowDialog(this) != DialogResult.Ok)
                return;

            try
            {
                // Read JSON
                string json = File.ReadAllText(dlg.FileName);
                // A file whose JSON is the literal null yields an empty list instead of null.
                var imported = JsonConvert.DeserializeObject<List<DfRecord>>(json)
                               ?? new List<DfRecord>();

                // Reset into editable rows and refresh the grid
                rows = new List<DfRecord>(imported);
                grid.DataStore = rows;
                ShowPts();

                RhinoApp.WriteLine($"Imported {rows.Count} Downflooding Points from {Path.GetFileName(dlg.FileName)}");
            }
            catch (Exception ex)
            {
                // File errors and JSON errors both end up here and are shown without changing the
                // dialog's data.
                MessageBox.Show(this, "Import failed:\n" + ex.Message, MessageBoxType.Error);
            }
        }

        private void DoExport()
        {
            // The suggested file name uses the hull name, or "Hull name" when none is loaded,
            // followed by a timestamp in yyyyMMdd_HHmm form.
            string modelName = SFPlugin.MyHull is not null
                ? SFPlugin.MyHull.Name
                : "Hull name";

            var dlg = new SaveFileDialog
            {
                Title = "Export Downflooding Points",
                FileName = $"DownfloodingPts_{modelName}_{DateTime.Now:yyyyMMdd_HHmm}.json"
            };

            dlg.Filters.Add(new FileFilter("JSON", ".json"));

            if (dlg.ShowDialog(this) != DialogResult.Ok)
                return;

            try
            {
                // Export the DfRecord rows
                string json = JsonConvert.SerializeObject(rows, Formatting.Indented);
                File.WriteAllText(dlg.FileName, json);

                RhinoApp.WriteLine($"Exported {rows.Count} Downflooding Points to {Path.GetFileName(dlg.FileName)}");
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "Export failed:\n" + ex.Message, MessageBoxType.Error);
            }
        }

        // -----------------------------
        // Viewport drawing
        // -----------------------------
        private void ShowPts()
        {
            // Rebuilds the overlay from scratch each time, so rows that were unticked or removed
            // drop out.
            _conduit.Items.Clear();
            foreach (var r in rows.Where(r => r.Show))
            {
                _conduit.Items.Add(new DownfloodingConduit.Item { Name = r.Name, Point = new Rhino.Geometry.Point3d(r.X, r.Y, r.Z) });
            }
            // The redraw is skipped when there is no active document.
            RhinoDoc.ActiveDoc?.Views.Redraw();
        }

        // -----------------------------
        // Culture-tolerant helpers (avoid clobbering on exceptions)
        // -----------------------------
        internal static string ToStr(double d) => d.ToString("0.###", CultureInfo.CurrentCulture);
        internal static double ToDouble(string? s, double fallback)
        {
            // NumberStyles.Float accepts a sign, an exponent and surrounding whitespace but not
            // thousands separators, so in an English culture "1,000" fails and the fallback is
            // returned.
            return double.TryParse(s, NumberStyles.Float, CultureInfo.CurrentCulture, out var v) ? v : fallback;
        }
    }
}
