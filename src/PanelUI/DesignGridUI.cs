/*
 * Builds and runs a tool window with four groups, for sections, buttocks, waterlines and the DWL,
 * that compute design-grid planes on the shared SFPlugin.MyHull and show them through the plugin's
 * display lists and curvature graph. Each DGBox reads its own controls, asks the hull for planes
 * (GetSBW, or GetDesignDWL for the DWL group), hands the display colour to the plugin and lists
 * the planes in a grid where single planes can be marked for curvature or baked. The form collects
 * the enabled groups' colours into a fixed-order list for the two linesplan buttons, each of which
 * runs inside one undo record. Closing only hides the form and clears the display lists, so the
 * same instance and its settings stay alive for reuse.
 */
using Eto.Drawing;
using Eto.Forms;
using Rhino;
using Rhino.UI;
using FenreDex.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using static FenreDex.Display.CurvatureGraphConduit;

namespace FenreDex.PanelUI
{
    public partial class DesignGridUI : Form
    {
        /// <summary>
        /// Starts empty in the constructor; nothing else in this class adds to it.
        /// </summary>
        public List<GraphItem> items;
        /// <summary>
        /// One group per plane family; the first letter of each title ("S", "B", "W", "D") later
        /// picks the branch in DrawCurrentStateLocal, so titles must keep those initials.
        /// </summary>
        public DGBox boxSec;
        public DGBox boxBut;
        public DGBox boxWat;
        public DGBox boxDwl;
        TextBox layerName;

        public DesignGridUI()
        {
            items = new List<GraphItem>();

            boxSec = new DGBox("SECTIONS", "S", System.Drawing.Color.Red.ToEto());
            boxBut = new DGBox("BUTTOCKS", "B", Color.FromArgb(0, 128, 0, 255));
            boxWat = new DGBox("WATERLINES", "W", Color.FromArgb(0, 0, 255, 255));
            boxDwl = new DGBox("DWL", "D", System.Drawing.Color.Yellow.ToEto());

            // This value is replaced further down by a text that carries the hull name.
            layerName = new TextBox { Text = $"{DateTime.Now:yyyyMMdd_HHmm}" };

            Width = 500;
            Height = 500;
            Padding = 15;
            Maximizable = false;
            Minimizable = true;
            MinimumSize = new Size(500, 500);

            this.UseRhinoStyle();
            Title = "Design Grid";

            boxSec.ModalParent = this;
            boxBut.ModalParent = this;
            boxWat.ModalParent = this;

            // Ties the window to the Rhino main window of the active document, falling back to the
            // application main window when there is none.
            Owner = RhinoEtoApp.MainWindowForDocument(RhinoDoc.ActiveDoc) ?? RhinoEtoApp.MainWindow;

            DynamicLayout layout = new DynamicLayout
            {
                Spacing = new Size(10, 10)
            };

            // The groups go into a scrollable area so that expanded groups with their grids can
            // exceed the window height without squeezing the buttons below.
            Scrollable scroll = new Scrollable
            {
                Content = layout,
                Padding = 10
            };

            layout.AddRow(boxSec);
            layout.AddRow(boxBut);
            layout.AddRow(boxWat);
            layout.AddRow(boxDwl);

            // empty space after the last group
            layout.Add(null);

            // A missing hull or an empty hull name both end up with the default "My SFHull", so
            // the layer name never starts with a bare underscore in those cases.
            string hullname = "";
            if (SFPlugin.MyHull != null)
            {
                hullname = SFPlugin.MyHull.Name;
            }

            if (hullname == "")
            {
                hullname = "My SFHull";
            }

            // Gives a default layer name of the form hullname_yyyyMMdd_HHmm; the user can edit it
            // before baking.
            layerName = new TextBox { Text = $"{hullname}_{DateTime.Now:yyyyMMdd_HHmm}" };

            Button bake_plan = new Button { Text = "Generate Linesplan Sheet" };
            Button bake_plan_in_place = new Button { Text = "Generate Linesplan In Place" };

            // Both bake handlers read the colours and the layer name at click time, so the current
            // checkboxes and text are used, not those from when the form was built.
            bake_plan.Click += (s, e) =>
            {
                Telemetry.UsageLogManager.AddEvent("Bake Linesplan", null);
                if (SFPlugin.MyHull != null)
                {
                    var colors = CreateColorList();

                    // All objects created by the linesplan are grouped into one undo step.
                    uint record = RhinoDoc.ActiveDoc.BeginUndoRecord("Bake Linesplan");
                    try
                    {
                        LinesplanUtils.CreateLinesplan(SFPlugin.MyHull, colors, layerName.Text);
                    }
                    finally
                    {
                        // EndUndoRecord is only called for a valid record number; the finally
                        // block closes the record even if the linesplan call throws.
                        if (record > 0)
                        {
                            RhinoDoc.ActiveDoc.EndUndoRecord(record);
                        }
                    }
                    RhinoDoc.ActiveDoc.Views.Redraw();
                    return;
                }
                // Reached only when no hull is loaded; the form is brought back in front after the
                // warning.
                MessageBox.Show("SFHull is null.", " - Design Grid Warning", MessageBoxType.Warning);
                BringToFront();
            };

            // Same flow as the sheet button, but calls the in-place variant of the linesplan
            // builder.
            bake_plan_in_place.Click += (s, e) =>
            {
                Telemetry.UsageLogManager.AddEvent("Bake Linesplan In Place", null);
                if (SFPlugin.MyHull != null)
                {
                    var colors = CreateColorList();

                    uint record = RhinoDoc.ActiveDoc.BeginUndoRecord("Bake Linesplan");
                    try
                    {
                        LinesplanUtils.CreateLinesplanInPlace(SFPlugin.MyHull, colors, layerName.Text);
                    }
                    finally
                    {
                        if (record > 0)
                        {
                            RhinoDoc.ActiveDoc.EndUndoRecord(record);
                        }
                    }
                    RhinoDoc.ActiveDoc.Views.Redraw();
                    return;
                }
                MessageBox.Show("SFHull is null.", " - Design Grid Warning", MessageBoxType.Warning);
                BringToFront();
            };

            // The scroll area row has ScaleHeight so it takes all spare height, while the bottom
            // row with the layer name and the two buttons keeps its natural size.
            Content = new TableLayout
            {
                Spacing = new Size(8, 8),
                Rows =
                {
                    new TableRow(new Panel { Content = scroll }) { ScaleHeight = true },
                    new TableRow(
                        new Panel { Content =

                            new TableLayout
                            {
                                Spacing = new Size(8, 8),
                                Rows =
                                {
                                    new TableRow(
                                        new TableCell(
                                            new TableLayout
                                            {
                                                Rows =
                                                {
                                                    new TableRow(
                                                        new Label { Text = "Layer name: " },
                                                        new TableCell(layerName, true)
                                                    )
                                                }
                                            }
                                        )
                                    ),
                                    new TableRow(new TableCell(bake_plan_in_place)),
                                    new TableRow(new TableCell(bake_plan))
                                }
                            }

                        }
                    )
                }
            };

        }

        /// <summary>
        /// Refreshes the layer name with the current hull name and time stamp; with no hull loaded
        /// the text is left as it is.
        /// </summary>
        public void UpdateLayerName()
        {
            if(SFPlugin.MyHull != null) 
            {
                layerName.Text = $"{SFPlugin.MyHull.Name}_{DateTime.Now:yyyyMMdd_HHmm}";
            }
        }

        /// <summary>
        /// Redraws all four groups in the order sections, buttocks, waterlines, DWL; nothing
        /// happens while the form is hidden, and without a hull only a warning is written to the
        /// command line.
        /// </summary>
        public void DrawCurrentState()
        {
            if (!this.Visible) return;

            if (SFPlugin.MyHull == null)
            {
                RhinoApp.WriteLine("*** SWORDFISH WARNING:From Design Grid: Hull is null");
                return;
            }

            boxSec.DrawCurrentStateLocal();
            boxBut.DrawCurrentStateLocal();
            boxWat.DrawCurrentStateLocal();
            boxDwl.DrawCurrentStateLocal();
            // Each group already rebuilds the graph and redraws; this last rebuild runs once more
            // after all groups have updated the hull's plane lists.
            SFPlugin.CurvatureGraph.Rebuild();
            RhinoDoc.ActiveDoc.Views.Redraw();
        }

        /// <summary>
        /// Cancels the close and hides the window instead, so the form and its control values
        /// survive; the curvature graph is switched off and all four display lists are emptied so
        /// nothing of the grid stays in the viewports.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            // prevent the window from closing
            e.Cancel = true;

            // hide it instead
            this.Visible = false;
            SFPlugin.CurvatureGraph.Enabled = false;
            SFPlugin.IsDesignGridOpen = false;
            SFPlugin.DispButtocks.Clear();
            SFPlugin.DispWaterlines.Clear();
            SFPlugin.DispSections.Clear();
            SFPlugin.DispDWL.Clear();
            RhinoDoc.ActiveDoc.Views.Redraw();
            // The base handler is called with Cancel already set to true, so the window still
            // stays open but hidden.
            base.OnClosing(e);
        }

        /// <summary>
        /// Always returns seven entries in fixed order: DWL, sections, buttocks, waterlines, then
        /// cyan, white and black; a disabled group gives null at its position, so consumers must
        /// read the list by index and expect nulls in the first four slots.
        /// </summary>
        public List<System.Drawing.Color?> CreateColorList()
        {
            List<System.Drawing.Color?> colors = new List<System.Drawing.Color?>();

            if (boxDwl.enable.Checked.Value) colors.Add(boxDwl.DispColor.Value.ToSystemDrawing());
            else colors.Add(null);
            if (boxSec.enable.Checked.Value) colors.Add(boxSec.DispColor.Value.ToSystemDrawing());
            else colors.Add(null);
            if (boxBut.enable.Checked.Value) colors.Add(boxBut.DispColor.Value.ToSystemDrawing());
            else colors.Add(null);
            if (boxWat.enable.Checked.Value) colors.Add(boxWat.DispColor.Value.ToSystemDrawing());
            else colors.Add(null);
            colors.Add(System.Drawing.Color.Cyan);
            colors.Add(System.Drawing.Color.White);
            colors.Add(System.Drawing.Color.Black);

            return colors;
        }

        public partial class DGBox : GroupBox
        {
            /// <summary>
            /// The one-letter code passed in ("S", "B", "W" or "D"); UpdateGrid uses it to choose
            /// the axis label, while DrawCurrentStateLocal uses the first letter of the title
            /// instead.
            /// </summary>
            public string What { get; set; }
            public DesignGridUI ModalParent { get; set; }
            public NumericStepper hairScale, sampleDensity;
            public NumericStepper hairDensity { get; set; }
            /// <summary>
            /// Delays redraws caused by the distance stepper; the other steppers redraw at once.
            /// </summary>
            private StepperDebouncer debouncer;
            public DynamicLayout layout;
            public CheckBox enable;
            public ColorPicker DispColor;
            public NumericStepper numInt, numDouble;
            public RadioButtonList dType;
            public StackLayout valueHost;
            public DropDown dropdown;
            public Expander exp;
            public GridView grid;

            public DGBox(string title, string what, Color color)
            {
                Text = title;
                What = what;
                Padding = 5;

                enable = new CheckBox { Text = "Enable", Checked = true };
                DispColor = new ColorPicker { Value = color };
                // Index 0 means by number and index 1 by distance; the index is passed unchanged
                // to GetSBW.
                dType = new RadioButtonList { Orientation = Orientation.Horizontal, Items = { "By Number", "By Distance" }, SelectedIndex = 0 };
                // Count mode: at least 1, default 10.
                numInt = new NumericStepper { DecimalPlaces = 0, MinValue = 1, Increment = 1, Value = 10 };
                // Distance mode: steps of 100 with a default of 500 and a minimum of 1.
                numDouble = new NumericStepper { DecimalPlaces = 1, MinValue = 1, Increment = 100, Value = 500 };
                // Holds exactly one of the two steppers at a time; TypeChanged swaps them.
                valueHost = new StackLayout { Items = { numInt } };
                dropdown = new DropDown { Items = { "Full", "Starboard", "Port", "Split at Midship", "Split Inverse" }, SelectedIndex = 0 };
                grid = new GridView { Height = 150 };
                hairScale = new NumericStepper { DecimalPlaces = 0, MinValue = 0, Increment = 1000, Value = 10000 };
                hairDensity = new NumericStepper { DecimalPlaces = 0, MinValue = 1, Increment = 1, Value = 1 };
                // At least 3 samples, default 50.
                sampleDensity = new NumericStepper { DecimalPlaces = 0, MinValue = 3, Increment = 10, Value = 50 };
                debouncer = new StepperDebouncer(1);

                var curvature = new DynamicLayout { Spacing = new Size(5, 5) };
                curvature.AddRow(new Label { Text = "Scale" }, hairScale);
                curvature.AddRow(new Label { Text = "Hair every" }, hairDensity);
                curvature.AddRow(new Label { Text = "Samples" }, sampleDensity);
                curvature.AddRow(grid);
                exp = new Expander { Header = new Label { Text = "Planes and curvature" }, Content = curvature };

                layout = new DynamicLayout { Spacing = new Size(5, 5) };
                layout.AddRow(enable, DispColor, dropdown);
                // The DWL group gets no count or distance row, since GetDesignDWL only takes the
                // side option.
                if (what != "D")
                    layout.AddRow(dType, valueHost);
                layout.AddRow(exp);
                Content = layout;

                hairScale.ValueChanged += DGBox_hairScale_ValueChanged;
                hairDensity.ValueChanged += DGBox_hairDensity_ValueChanged;
                sampleDensity.ValueChanged += DGBox_sampleDensity_ValueChanged;
                dType.SelectedValueChanged += DGBox_dType_SelectedValueChanged;
                numInt.ValueChanged += Numbers_ValueChanged;
                numDouble.ValueChanged += SliderDebouncer_ValueChanged;
                // Changing the side option and changing the count share one handler and both
                // redraw at once.
                dropdown.SelectedIndexChanged += Numbers_ValueChanged;
                enable.CheckedChanged += DGBox_enable_CheckedChanged;
                grid.CellEdited += GraphItems_Checked;
                // Expanding or collapsing the curvature section also recomputes and redraws the
                // group.
                exp.ExpandedChanged += GraphItems_CheckedChanged;
            }

            /// <summary>
            /// Recomputes this group's planes on the hull, pushes them to the plugin's display list
            /// in the chosen colour and refreshes the grid; a hidden group or a missing hull skips
            /// the work, and a disabled group only empties its display list.
            /// </summary>
            public void DrawCurrentStateLocal()
            {
                if (!Visible) return;

                if (SFPlugin.MyHull == null)
                {
                    RhinoApp.WriteLine("*** SWORDFISH WARNING:From Design Grid: Hull is null");
                    return;
                }

                double num;
                // In count mode the stepper value is used; in distance mode the distance is passed
                // as it is, e.g. 500 stays 500.
                if (dType.SelectedIndex == 0)
                {
                    num = numInt.Value;
                }
                else
                {
                    num = numDouble.Value;
                }

                string type = Text.Substring(0, 1);
                // Count mode asks for one more than shown, e.g. 10 becomes 11 before GetSBW is
                // called; the DWL branch does not use num at all.
                if (dType.SelectedIndex == 0) num++; //number of requested sections

                if (type == "S")
                {
                    if (enable.Checked.Value)
                    {
                        // The hull's plane list is replaced first, because UpdateSections and
                        // UpdateGrid both work from the new list.
                        SFPlugin.MyHull.Sections = SFPlugin.MyHull.GetSBW(type, dType.SelectedIndex, num, dropdown.SelectedKey);
                        SFPlugin.Instance.UpdateSections(DispColor.Value.ToSystemDrawing());
                        UpdateGrid(SFPlugin.MyHull.Sections);

                    }
                    else
                    {
                        SFPlugin.DispSections.Clear();
                        RhinoDoc.ActiveDoc.Views.Redraw();
                    }
                }
                else if (type == "B")
                {
                    if (enable.Checked.Value)
                    {
                        SFPlugin.MyHull.Buttocks = SFPlugin.MyHull.GetSBW(type, dType.SelectedIndex, num, dropdown.SelectedKey);
                        SFPlugin.Instance.UpdateButtocks(DispColor.Value.ToSystemDrawing());
                        UpdateGrid(SFPlugin.MyHull.Buttocks);
                    }
                    else
                    {
                        SFPlugin.DispButtocks.Clear();
                        RhinoDoc.ActiveDoc.Views.Redraw();
                    }
                }
                else if (type == "W")
                {
                    if (enable.Checked.Value)
                    {
                        SFPlugin.MyHull.Waterlines = SFPlugin.MyHull.GetSBW(type, dType.SelectedIndex, num, dropdown.SelectedKey);
                        SFPlugin.Instance.UpdateWaterlines(DispColor.Value.ToSystemDrawing());
                        UpdateGrid(SFPlugin.MyHull.Waterlines);
                    }
                    else
                    {
                        SFPlugin.DispWaterlines.Clear();
                        RhinoDoc.ActiveDoc.Views.Redraw();
                    }

                }
                else if (type == "D")
                {
                    if (enable.Checked.Value)
                    {
                        // The DWL takes only the side option, so dType and the steppers have no
                        // effect on this group.
                        SFPlugin.MyHull.DesignDWL = SFPlugin.MyHull.GetDesignDWL(dropdown.SelectedKey);
                        SFPlugin.Instance.UpdateDWL(DispColor.Value.ToSystemDrawing());
                        UpdateGrid(SFPlugin.MyHull.DesignDWL);
                    }
                    else
                    {
                        SFPlugin.DispDWL.Clear();
                        RhinoDoc.ActiveDoc.Views.Redraw();
                    }
                }
                // Rebuilt after the hull lists change so the curvature graph follows the new
                // planes.
                SFPlugin.CurvatureGraph.Rebuild();
                RhinoDoc.ActiveDoc.Views.Redraw();

            }

            /// <summary>
            /// Fills the grid with one row per plane: [0] 1-based id, [1] position, [2] curvature
            /// checkbox, [3] the DesignGridPlane itself; the columns are created on the first call
            /// only.
            /// </summary>
            public void UpdateGrid(List<DesignGridPlane> dgpList)
            {
                List<double> planes = new List<double>();
                List<Rhino.Geometry.Curve> curves = new List<Rhino.Geometry.Curve>();
                string colName = "";

                // Sections are labelled X, buttocks Y, waterlines and DWL Z; every known code
                // copies each plane's Position into planes in list order.
                if (What == "S")
                {
                    colName = "X";
                    foreach (var item in dgpList)
                    {
                        planes.Add(item.Position);
                    }
                }
                else if (What == "B")
                {
                    colName = "Y";
                    foreach (var item in dgpList)
                    {
                        planes.Add(item.Position);
                    }
                }
                else if (What == "W")
                {
                    colName = "Z";
                    foreach (var item in dgpList)
                    {
                        planes.Add(item.Position);
                    }
                }
                else if (What == "D")
                {
                    colName = "Z";

                    foreach (var item in dgpList)
                    {
                        planes.Add(item.Position);
                    }
                }
                else
                {
                    planes.Add(0);
                }

                foreach (var item in dgpList)
                {
                    if (item.Curves.Count > 0)
                    {
                        curves.Add(item.Curves[0]);
                    }
                    else
                    {
                        curves.Add(null);
                    }
                }

                // Adds the unit setting to the header, e.g. "X [mm]".
                colName += $" [{SFPlugin.MySettings.Length}]";

                // The columns and the click handler are added only once; later calls only change
                // the header text, so handlers are not attached again.
                if (grid.Columns.Count == 0) // UI doesn't have cols, build it.
                {
                    grid.ShowHeader = true;
                    grid.AllowMultipleSelection = false;
                    // Read-only row number column taken from row[0]; its setter does nothing.
                    grid.Columns.Add(new GridColumn
                    {
                        HeaderText = "#",
                        Width = 20,
                        Editable = false,
                        DataCell = new TextBoxCell { Binding = new DelegateBinding<object, string>(r => ((object[])r)[0].ToString(), (r, v) => { }) }
                    });

                    grid.Columns.Add(new GridColumn
                    {
                        HeaderText = colName,
                        Editable = false,
                        DataCell = new TextBoxCell
                        {
                            Binding = new DelegateBinding<object, string>(
                                r =>
                                {
                                    object val = ((object[])r)[1];
                                    if (val is double d)
                                    {
                                        // Positions are divided by SFPlugin.UnitConversionDouble
                                        // and scaled for the chosen unit, then rounded to three
                                        // decimals, e.g. with a factor of 1 a value of 1.23456
                                        // shows as 1234.56 in mm, 123.456 in cm and 1.235 in m;
                                        // any other unit string shows the raw value.
                                        if (SFPlugin.MySettings.Length == "mm") return Math.Round(d / SFPlugin.UnitConversionDouble * 1000, 3).ToString();
                                        else if (SFPlugin.MySettings.Length == "cm") return Math.Round(d / SFPlugin.UnitConversionDouble * 100, 3).ToString();
                                        else if (SFPlugin.MySettings.Length == "m") return Math.Round(d / SFPlugin.UnitConversionDouble, 3).ToString();
                                    }
                                    return val?.ToString() ?? string.Empty;
                                },
                                (r, v) => { }
                            )
                        }
                    });

                    // The only editable column; its checkbox state lives in row[2].
                    grid.Columns.Add(new GridColumn
                    {
                        HeaderText = "Curvature",
                        Editable = true,
                        DataCell = new CheckBoxCell
                        {
                            Binding = new DelegateBinding<object, bool?>(
                                r => (bool?)((object[])r)[2],
                                (r, v) =>
                                {
                                    var row = (object[])r;
                                    // A cleared checkbox (null) is stored as false.
                                    row[2] = v ?? false;

                                    // The list is compared by reference, so the graph is only
                                    // rebuilt for a row that belongs to the list currently bound
                                    // to the grid.
                                    if (((List<object[]>)grid.DataStore).IndexOf(row) >= 0)
                                    {
                                        SFPlugin.CurvatureGraph.Rebuild();
                                    }
                                }
                            )
                        }
                    });

                    // Draws a button look in each cell of the last column; the clicks are handled
                    // in CellClick below.
                    var bakeCellPaint = new DrawableCell();

                    bakeCellPaint.Paint += (sender, e) =>
                    {
                        var g = e.Graphics;
                        var rect = e.ClipRectangle;

                        // Add padding/margin
                        int hPad = 6, vPad = 1;
                        // Insets the cell by 6 horizontally and 1 vertically, clamped at zero,
                        // e.g. a 70 by 20 cell gives a 58 by 18 button.
                        var paintRect = new Rectangle((int)rect.X + hPad, (int)rect.Y + vPad, Math.Max(0, (int)rect.Width - hPad * 2), Math.Max(0, (int)rect.Height - vPad * 2));

                        // Clear the cell background first (transparent fill)
                        g.FillRectangle(Colors.Transparent, rect);

                        // Draw button border and fill
                        Color fillColor = Colors.White;
                        Color borderColor = Colors.Gray;

                        // Selected rows get a grey button so the selection stays visible in this
                        // column.
                        if (e.IsSelected)
                        {
                            fillColor = Colors.LightGrey;
                            borderColor = Colors.DarkGray;
                        }
                        g.FillRectangle(fillColor, paintRect);
                        g.DrawRectangle(borderColor, paintRect);

                        // Draw text
                        string text = "Bake";
                        var font = SystemFonts.Default();
                        var textSize = g.MeasureString(font, text);
                        // Centres the text by splitting the free space evenly, e.g. a 58-wide
                        // button and 30-wide text start 14 units in.
                        float textX = paintRect.X + (paintRect.Width - textSize.Width) / 2;
                        float textY = paintRect.Y + (paintRect.Height - textSize.Height) / 2;
                        g.DrawText(font, Colors.Black, textX, textY, text);
                    };

                    grid.Columns.Add(new GridColumn
                    {
                        HeaderText = "Bake",
                        Width = 70,
                        Editable = false, // don't let them type here
                        DataCell = bakeCellPaint
                    });



                    // Only clicks in the last column act; the row must lie inside the bound list
                    // and carry a DesignGridPlane in slot [3].
                    grid.CellClick += (s, e) =>
                    {
                        // the bake column is last:
                        var lastIndex = grid.Columns.Count - 1;
                        if (e.Column != lastIndex) return;

                        // pull the original DataStore list
                        if (!(grid.DataStore is List<object[]> store)) return;
                        if (e.Row < 0 || e.Row >= store.Count) return;

                        // get the row back (same array set earlier)
                        var row = store[e.Row];
                        // [3] is the DesignGridPlane added at the end
                        var plane = (row.Length > 3) ? row[3] as DesignGridPlane : null;
                        if (plane == null) return;

                        // add the plane's curves to the document
                        foreach (var curve in plane.Curves)
                        {
                            // Each non-null curve of the plane is added to the active document as
                            // is; these additions happen outside any undo record opened by this
                            // class.
                            if (curve != null)
                                RhinoDoc.ActiveDoc.Objects.AddCurve(curve);
                        }
                        RhinoDoc.ActiveDoc.Views.Redraw();
                    };


                }
                else
                {
                    // The header is reset on each call so a changed unit setting shows up.
                    grid.Columns[1].HeaderText = colName;
                }

                // Collects ids of rows whose curvature box is ticked, so the ticks survive the
                // rebuild; they follow the row number, not the plane, e.g. a tick on row 3 stays
                // on row 3 even after the positions change.
                var checkedLookup = new HashSet<int>();
                if (grid.DataStore is List<object[]> oldList && oldList.Count > 0)
                {
                    foreach (var row in oldList)
                    {
                        if (row != null && row.Length >= 3 && row[2] is bool && (bool)row[2])
                        {
                            checkedLookup.Add((int)row[0]);
                        }
                    }
                }

                // Build new list and set DataStore
                var newList = new List<object[]>();
                // A null list gives zero rows and an empty grid.
                int count = dgpList?.Count ?? 0;
                for (int i = 0; i < count; i++)
                {
                    int id = i + 1;
                    bool isChecked = checkedLookup.Contains(id);
                    // The plane object goes into slot [3] so the bake click can reach its curves.
                    newList.Add(new object[] { id, planes[i], isChecked, dgpList[i] });
                }

                // A new list is bound on every call, so rows from earlier lists no longer trigger
                // the curvature setter's rebuild.
                grid.DataStore = newList;
            }

            /// <summary>
            /// Chooses the stepper by the displayed radio text, then recomputes the group with the
            /// newly shown mode.
            /// </summary>
            public void TypeChanged()
            {
                if (dType.SelectedValue.ToString() == "By Number")
                {
                    valueHost.Items.Clear();
                    valueHost.Items.Add(numInt);
                }
                else if (dType.SelectedValue.ToString() == "By Distance")
                {
                    valueHost.Items.Clear();
                    valueHost.Items.Add(numDouble);
                }
                DrawCurrentStateLocal();
            }

            /// <summary>
            /// These three handlers only recompute and redraw; the stepper values are not read in
            /// this class.
            /// </summary>
            private void DGBox_hairScale_ValueChanged(object s, EventArgs e)
            {
                DrawCurrentStateLocal();
            }
            private void DGBox_hairDensity_ValueChanged(object s, EventArgs e)
            {
                DrawCurrentStateLocal();
            }
            private void DGBox_sampleDensity_ValueChanged(object s, EventArgs e)
            {
                DrawCurrentStateLocal();
            }

            private void DGBox_dType_SelectedValueChanged(object s, EventArgs e)
            {
                TypeChanged();
            }

            private void Numbers_ValueChanged(object o, EventArgs e)
            {
                DrawCurrentStateLocal();
            }

            /// <summary>
            /// Typing or stepping through distances would otherwise recompute the hull planes on
            /// each change; the debouncer takes the redraw instead.
            /// </summary>
            private void SliderDebouncer_ValueChanged(object s, EventArgs e)
            {
                debouncer.Execute(() =>
                {
                    DrawCurrentStateLocal();
                });
            }

            /// <summary>
            /// Greys out the colour, mode, both steppers and side option when disabled; the
            /// curvature controls stay usable.
            /// </summary>
            private void DGBox_enable_CheckedChanged(object s, EventArgs e)
            {
                DispColor.Enabled = enable.Checked.Value;
                dType.Enabled = enable.Checked.Value;
                numInt.Enabled = enable.Checked.Value;
                numDouble.Enabled = enable.Checked.Value;
                dropdown.Enabled = enable.Checked.Value;

                // When disabled, the display list is chosen by the exact title, so a group with
                // another title clears nothing; when enabled, the group is computed and drawn
                // again.
                if (enable.Checked.Value == false)
                {
                    if (Text == "SECTIONS")
                    {
                        SFPlugin.DispSections.Clear();
                    }
                    else if (Text == "BUTTOCKS")
                    {
                        SFPlugin.DispButtocks.Clear();
                    }
                    else if (Text == "WATERLINES")
                    {
                        SFPlugin.DispWaterlines.Clear();
                    }
                    else if (Text == "DWL")
                    {
                        SFPlugin.DispDWL.Clear();
                    }
                    RhinoDoc.ActiveDoc.Views.Redraw();
                }
                else
                {
                    DrawCurrentStateLocal();
                }
            }

            /// <summary>
            /// Editing a grid cell recomputes the whole group, and with it the grid rows.
            /// </summary>
            private void GraphItems_Checked(object s, EventArgs e)
            {
                DrawCurrentStateLocal();
            }

            private void GraphItems_CheckedChanged(object s, EventArgs e)
            {
                DrawCurrentStateLocal();
            }
        }
    }
}
