/*
 * Builds the plug-in's settings dialog with Eto.Forms. Every control is filled from the shared
 * SFPlugin.MySettings object when the dialog is constructed. Values are written back to that same
 * object only when Save or Save as Default is clicked. The constructor creates the controls, and
 * BuildLayout arranges them into four group boxes, including a grid whose rows are RowData objects
 * kept in the data list. SaveCurrentSettings copies the values back, maps the quality choice to a
 * section count, and rebuilds the hull's hydro sections when that choice changed. The plug-in's
 * IsDialogSettingsOpen flag is raised during construction and cleared on each way of closing.
 */
using Eto.Drawing;
using Eto.Forms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Rhino.UI;


namespace FenreDex.PanelUI
{
    /// <summary>
    /// The public control fields hold the edited values until SaveCurrentSettings copies them into
    /// SFPlugin.MySettings; nothing is written while the user is still editing.
    /// </summary>
    public class SettingsDialog : Dialog
    {

        /// <summary>
        /// Stores the section-quality index as it was when the dialog opened. SaveCurrentSettings
        /// compares the final selection against it to decide whether the cached hydro sections must
        /// be cleared and rebuilt.
        /// </summary>
        public int oldHydroSecIndex;

        public GroupBox GeneralGroup;
        public NumericStepper WaterDensity;


        public NumericStepper DecimalPlaces;

        public DropDown SectionQuality;

        public NumericStepper VolumeTol;
        public NumericStepper DistanceTol;
        public NumericStepper BalanceMaxStepper;
        public NumericStepper StabilityMaxStepper;


        /// <summary>
        /// These unit drop-downs are selected by key. Their items are added as plain strings, so
        /// the stored setting must equal the item text exactly, for example "cm2" for area.
        /// </summary>
        public DropDown length;
        public DropDown area;
        public DropDown volume;
        public DropDown mass;
        public DropDown moment;

        private readonly Button saveAsDefaultBtn;
        private readonly Button btnOk;
        private readonly Button btnCancel;
        public Control outLabel { get; set; }

        /// <summary>
        /// The grid is bound to the data list itself, so check-box edits are written straight into
        /// these RowData objects. For that reason GetCheckedValues, SetColumn and AreAllChecked
        /// read data, not the grid.
        /// </summary>
        private GridView grid;
        private List<RowData> data;

        /// <summary>
        /// Builds one labelled row: a 200 px title, the control forced to 100 px wide, and a
        /// trailing null cell that takes the spare width so the pair stays left-aligned. A
        /// non-empty description adds a second row in small italic text. An empty or null
        /// description gives only the first row, and the description label is then never placed.
        /// </summary>
        public Control CreateBlock(string title, Control control, string description)
        {
            control.Width = 100;
            Label titleL = new Label { Text = title, Width = 200 };
            Label Descr = new Label { Text = description };
            Descr.Font = new Font("Times New Roman", 8, FontStyle.Italic, FontDecoration.None);

            if (!string.IsNullOrEmpty(description))
            {
                TableLayout tl = new TableLayout();
                tl.Spacing = new Size(5, 5);
                tl.Rows.Add(new TableRow(titleL, control, null));
                tl.Rows.Add(new TableRow(Descr));
                return tl;
            }
            else
            {
                TableLayout tl = new TableLayout();
                tl.Spacing = new Size(5, 5);
                tl.Rows.Add(new TableRow(titleL, control, null));

                return tl;
            }
        }


        /// <summary>
        /// Reads every starting value from SFPlugin.MySettings, so that object must exist before
        /// the dialog is created. All controls are created before BuildLayout places these same
        /// instances, and the click handlers are attached afterwards.
        /// </summary>
        public SettingsDialog()
        {
            this.oldHydroSecIndex = SFPlugin.MySettings.SectionQualityIndex;

            GeneralGroup = new GroupBox { Width = 200 };
            this.WaterDensity = new NumericStepper
            {
                MinValue = 800,
                MaxValue = 1300,
                Value = SFPlugin.MySettings.WaterDensity,
                DecimalPlaces = 1,
                Increment = 1
            };
            this.DecimalPlaces = new NumericStepper
            {
                MinValue = 0,
                MaxValue = 5,
                Value = SFPlugin.MySettings.DecimalPlaces,
                DecimalPlaces = 0,
                Increment = 1
            };
            // The item order defines the index saved as SectionQualityIndex, which
            // SaveCurrentSettings maps to 50, 100, 200 or 400 sections. Reordering these items
            // would change what stored indices mean.
            this.SectionQuality = new DropDown
            {
                Items = { "Fast", "Low", "Medium", "High" },
                SelectedIndex = SFPlugin.MySettings.SectionQualityIndex,
            };

            // Both tolerances allow up to five decimals within 0.0001 to 1, and step by 0.01 per
            // click.
            this.VolumeTol = new NumericStepper
            {
                MinValue = 0.0001,
                MaxValue = 1,
                Value = SFPlugin.MySettings.VolumeTolerance,
                Increment = 0.01,
                MaximumDecimalPlaces = 5
            };
            this.DistanceTol = new NumericStepper
            {
                MinValue = 0.0001,
                MaxValue = 1,
                Value = SFPlugin.MySettings.DistanceTolerance,
                Increment = 0.01,
                MaximumDecimalPlaces = 5
            };

            // The iteration limits show no decimals and are cast to int on save. The range is 1 to
            // 1000 for balance and 1 to 10000 for stability.
            this.BalanceMaxStepper = new NumericStepper
            {
                MinValue = 1,
                MaxValue = 1000,
                Value = SFPlugin.MySettings.BalanceMaxI,
                DecimalPlaces = 0,
                Increment = 10
            };
            this.StabilityMaxStepper = new NumericStepper
            {
                MinValue = 1,
                MaxValue = 10000,
                Value = SFPlugin.MySettings.StabilityMaxI,
                DecimalPlaces = 0,
                Increment = 10
            };


            this.length = new DropDown
            {
                Items = { "m", "cm", "mm" },
                SelectedKey = SFPlugin.MySettings.Length,
                Width = 100

            };
            this.area = new DropDown
            {
                Items = { "m2", "cm2", "mm2" },
                SelectedKey = SFPlugin.MySettings.Area,
                Width = 100

            };

            this.volume = new DropDown
            {
                Items = { "m3", "cm3", "mm3" },
                SelectedKey = SFPlugin.MySettings.Volume,
                Width = 100
            };

            this.mass = new DropDown
            {
                Items = { "kg", "q", "t" },
                SelectedKey = SFPlugin.MySettings.Mass,
                Width = 100
            };

            this.moment = new DropDown
            {
                Items = { "kg*m", "t*m" },
                SelectedKey = SFPlugin.MySettings.Moment,
                Width = 100
            };



            saveAsDefaultBtn = new Button { Text = "Save as Default" };

            btnOk = new Button { Text = "Save" };
            btnCancel = new Button { Text = "Cancel" };

            // The flag is raised as soon as the dialog object exists, before it is shown. Each
            // button handler and OnClosing lower it again.
            SFPlugin.Instance.IsDialogSettingsOpen = true;

            Title = "Settings";
            MinimumSize = new Size(600, 500);
            Padding = 10;

            this.UseRhinoStyle();

            // Assign the OK and Cancel buttons
            DefaultButton = btnOk;
            AbortButton = btnCancel;

            // Ensure we create the dialog as a child window of Rhino
            Owner = RhinoEtoApp.MainWindowForDocument(Rhino.RhinoDoc.ActiveDoc) ?? RhinoEtoApp.MainWindow;

            // Must run after every control field is assigned, because it places these instances
            // and reads DataOutput to fill the grid.
            BuildLayout();


            // Save only updates the in-memory settings object. Nothing is written to disk on this
            // path.
            btnOk.Click += (s, e) =>
            {
                SaveCurrentSettings();
                SFPlugin.Instance.IsDialogSettingsOpen = false;
                Close();
            };
            btnCancel.Click += (s, e) =>
            {
                SFPlugin.Instance.IsDialogSettingsOpen = false;
                Close();
            };

            // Applies the current values first and then serialises the updated MySettings to
            // settings.json. Reversing these two steps would persist the previous values. A
            // confirmation box is shown before the dialog closes.
            this.saveAsDefaultBtn.Click += (s, e) =>
            {
                this.SaveCurrentSettings();
                SFPlugin.Instance.IsDialogSettingsOpen = false;
                RoamingStorage.SaveJson<SFSettings>("Swordfish", "rhino", "settings.json", SFPlugin.MySettings, true);
                MessageBox.Show("Settings saved as default", MessageBoxType.Information);
                Close();
            };
        }

        /// <summary>
        /// Copies every control back into SFPlugin.MySettings. Stepper values are doubles, so
        /// DecimalPlaces and the two iteration limits pass through an int cast; their steppers
        /// already show no decimals.
        /// </summary>
        private void SaveCurrentSettings()
        {
            SFPlugin.MySettings.WaterDensity = WaterDensity.Value;
            SFPlugin.MySettings.DecimalPlaces = (int)DecimalPlaces.Value;


            SFPlugin.MySettings.VolumeTolerance = VolumeTol.Value;
            SFPlugin.MySettings.DistanceTolerance = DistanceTol.Value;

            SFPlugin.MySettings.SectionQualityIndex = SectionQuality.SelectedIndex;

            SFPlugin.MySettings.BalanceMaxI = (int)BalanceMaxStepper.Value;
            SFPlugin.MySettings.StabilityMaxI = (int)StabilityMaxStepper.Value;

            // Maps the selected index to a section count: 0 gives 50, 1 gives 100, 2 gives 200,
            // and any other index gives 400. For example, choosing "Medium" (index 2) stores 200.
            var sec = SectionQuality.SelectedIndex == 0
                ? 50
                : (SectionQuality.SelectedIndex == 1 ? 100 : (SectionQuality.SelectedIndex == 2 ? 200 : 400));

            SFPlugin.MySettings.SectionQualityNumber = sec;



            // Runs only when a hull exists. A changed quality always clears the cached hydro
            // sections. They are rebuilt with the new count, and the hydrostatics refreshed, only
            // when the hull geometry exists, the hydro UI is open and its modal's type is not
            // Nothing. Otherwise the list is left empty.
            if (SFPlugin.MyHull != null)
            {
                if (oldHydroSecIndex != SectionQuality.SelectedIndex)
                    SFPlugin.MyHull.HydroSections.Clear();
                if (SFPlugin.MyHull.Hull != null && SFPlugin.IsHydroUIOpen && SFPlugin.HydroModal.type != ModeType.Nothing)
                {
                    if (oldHydroSecIndex != SectionQuality.SelectedIndex)
                    {
                        SFPlugin.MyHull.CreateHydroSections(1, sec, SFPlugin.DynamicDisplay);
                        SFPlugin.HydroModal.UpdateHydrostatics();
                    }
                }
            }
            // Each output list is replaced by a new list built from the grid rows in row order. A
            // property listed in the old settings but without a row is therefore dropped.
            var r = this.GetCheckedValues();

            SFPlugin.MySettings.DataOutput.Hydrostatic = r.hydro;
            SFPlugin.MySettings.DataOutput.Balance = r.balance;
            SFPlugin.MySettings.DataOutput.Stability = r.stab;


            // Unit choices are stored as their item text.
            SFPlugin.MySettings.Length = length.SelectedKey;
            SFPlugin.MySettings.Area = area.SelectedKey;
            SFPlugin.MySettings.Volume = volume.SelectedKey;
            SFPlugin.MySettings.Mass = mass.SelectedKey;
            SFPlugin.MySettings.Moment = moment.SelectedKey;

        }

        private void BuildLayout()
        {

            #region Settings
            // All four group boxes share SFPlugin.BaseWindowColor and 5 px padding.
            var grpSettings = new GroupBox
            {
                Padding = 5,
                Text = "General",
                BackgroundColor = SFPlugin.BaseWindowColor
            };
            DynamicLayout dlSettings = new DynamicLayout { Padding = 5, Spacing = new Size(3, 3) };

            dlSettings.AddRow(CreateBlock("Water density [kg/m3]: ", WaterDensity, ""));


            grpSettings.Content = dlSettings;
            #endregion

            #region Quality
            var grpQuality = new GroupBox
            {
                Padding = 5,
                Text = "Quality",
                BackgroundColor = SFPlugin.BaseWindowColor
            };
            // Between blocks, 10 px empty panels add vertical gaps. The final AddRow(null) adds an
            // empty last row below the iteration limits.
            DynamicLayout dlQuality = new DynamicLayout { Padding = 5, Spacing = new Size(10, 3) };
            dlQuality.AddRow(CreateBlock("HydroSections quality", SectionQuality, "Fast = 50, Low = 100, Medium = 200, High = 400"));

            dlQuality.AddRow(new Eto.Forms.Panel(){ Height = 10 });
            dlQuality.AddRow(CreateBlock("Volume tolerance %", VolumeTol, "Default: 0.01. This means accuracy within 1 mm per 10 m"));

            dlQuality.AddRow(new Eto.Forms.Panel(){ Height = 10 });
            dlQuality.AddRow(CreateBlock("Distance tolerance % ", DistanceTol, "Default: 0.01. This means accuracy within 0.1 kg per tonne"));

            dlQuality.AddRow(new Eto.Forms.Panel(){ Height = 10 });

            dlQuality.AddRow(CreateBlock("Balance max iterations", BalanceMaxStepper, ""));

            dlQuality.AddRow(new Eto.Forms.Panel(){ Height = 10 });

            dlQuality.AddRow(CreateBlock("Stability max iterations", StabilityMaxStepper, ""));

            dlQuality.AddRow(null);
            grpQuality.Content = dlQuality;

            #endregion

            var grpUnitTable = new GroupBox
            {
                Padding = 5,
                Text = "Units",
                BackgroundColor = SFPlugin.BaseWindowColor
            };
            var dlUnitTable = new DynamicLayout { Padding = 5, Spacing = new Size(10, 3) };


            // Each unit row ends with a null cell so the label and drop-down pairs stay packed to
            // the left. The 5 px panel row separates the two lines.
            var tableUnits = new TableLayout
            {
                Spacing = new Size(5, 5),
                Rows =
                    {
                        new TableRow
                        {
                            Cells =
                            {
                                new Label { Text = "Length:", Width = 50 },
                                length,
                                new Label { Text = "Area:", Width = 50 },
                                area,
                                new Label { Text = "Volume:", Width = 50 },
                                volume,
                                null
                            }
                        },
                        new TableRow(new Panel{Height = 5}),

                        new TableRow
                        {
                            Cells =
                            {
                                new Label { Text = "Mass: ", Width = 50 },
                                mass,
                                new Label { Text = "Moment: ", Width = 50 },
                                moment,
                                new Label { Text = "Decimals: ", Width = 50 },
                                DecimalPlaces,
                                null
                            }
                        }
                    }
            };


            dlUnitTable.AddRow(tableUnits);

            dlUnitTable.AddRow(null);
            grpUnitTable.Content = dlUnitTable;

            var grpData = new GroupBox
            {
                Padding = 5,
                Text = "Data output",
                BackgroundColor = SFPlugin.BaseWindowColor
            };

            // Grid rows come from DataOutput.Default with duplicates removed, keeping the first
            // occurrence's order. For example, Default ["A","B","A"] gives rows A and B. A null
            // Default gives an empty grid.
            List<string> allProperties = SFPlugin.MySettings.DataOutput.Default?.Distinct().ToList() ?? new List<string>();


            data = new List<RowData>();

            foreach (string prop in allProperties)
            {
                // A column starts checked only when its list is non-null and contains the property
                // name. Otherwise it starts as false, never null.
                data.Add(new RowData
                {
                    Property = prop,
                    Hydrostatic = SFPlugin.MySettings.DataOutput.Hydrostatic != null && SFPlugin.MySettings.DataOutput.Hydrostatic.Contains(prop),
                    Balance = SFPlugin.MySettings.DataOutput.Balance != null && SFPlugin.MySettings.DataOutput.Balance.Contains(prop),
                    Stability = SFPlugin.MySettings.DataOutput.Stability != null && SFPlugin.MySettings.DataOutput.Stability.Contains(prop)
                });
            }

            this.grid = new GridView
            {
                DataStore = data,
                ShowHeader = true,
                Height = 150
            };


            // The property name column is read-only. Only the three check columns can be edited.
            this.grid.Columns.Add(new GridColumn
            {
                HeaderText = "Property",
                DataCell = new TextBoxCell { Binding = Binding.Property<RowData, string>(r => r.Property) },
                Editable = false,
                Width = 150
            });

            // Each lambda both picks the RowData property shown in the column and lets the binding
            // write the user's click back into it.
            this.grid.Columns.Add(this.CreateCheckColumn("Hydrostatic", r => r.Hydrostatic));
            this.grid.Columns.Add(this.CreateCheckColumn("Balance", r => r.Balance));
            this.grid.Columns.Add(this.CreateCheckColumn("Stability", r => r.Stability));


            // The toggle buttons are created after data is filled, because each one reads the rows
            // once to choose its starting label.
            var btnHydro = this.CreateToggleButtonForColumn("Hydrostatic");
            var btnBalance = this.CreateToggleButtonForColumn("Balance");
            var btnStability = this.CreateToggleButtonForColumn("Stability");

            // The empty 150 px panel matches the Property column's width, so the three buttons sit
            // beside the check columns.
            var table = new TableLayout
            {
                Spacing = new Size(5, 5),
                Rows =
                    {
                        new TableRow
                        {
                            Cells =
                            {
                                new Panel { Width = 150,},
                                new StackLayout
                                {
                                    Orientation = Orientation.Horizontal,
                                    Spacing = 30,
                                    Items = { btnHydro, btnBalance, btnStability }
                                }
                            }
                        },
                    }
            };

            grpData.Content = new TableLayout
            {
                Padding = 5,
                Spacing = new Size(5, 5),
                Rows =
                    {
                        new TableRow(grid),
                        new TableRow(table)
                    }
            };


            var saveRow = new StackLayout
            {
                Orientation = Orientation.Horizontal,
                Spacing = 6,
                Items = { saveAsDefaultBtn, btnOk, btnCancel }
            };

            // The leading null cell takes the free width, pushing the button row to the right
            // edge.
            TableLayout dlBtn = new TableLayout { Padding = new Padding(0, 6, 0, 0) };
            dlBtn.Rows.Add(new TableRow { Cells = { null, saveRow } });


            // Stacks the four groups vertically, with the button row last.
            Content = new TableLayout
            {
                Spacing = new Size(10, 5),
                Rows =
                {
                    new TableRow(grpSettings),
                    new TableRow(grpQuality),
                    new TableRow(grpUnitTable),
                    new TableRow(grpData),
                    dlBtn
                }
            };
        }

        /// <summary>
        /// Binding.Property turns the expression into a two-way binding. The bool? type matches
        /// both RowData and CheckBoxCell.
        /// </summary>
        private GridColumn CreateCheckColumn(string title, Expression<Func<RowData, bool?>> prop)
        {
            return new GridColumn
            {
                HeaderText = title,
                DataCell = new CheckBoxCell
                {
                    Binding = Binding.Property(prop)
                },
                Editable = true,
                Width = 100
            };
        }

        /// <summary>
        /// Only rows whose value is exactly true are collected; false and null are treated alike.
        /// The dictionary's keys match the column names used elsewhere in this class.
        /// </summary>
        private (List<string> hydro, List<string> balance, List<string> stab) GetCheckedValues()
        {
            var dict = new Dictionary<string, List<string>>
                {
                    { "Hydrostatic", new List<string>() },
                    { "Balance", new List<string>() },
                    { "Stability", new List<string>() }
                };

            foreach (var row in data)
            {
                if (row.Hydrostatic == true) dict["Hydrostatic"].Add(row.Property);
                if (row.Balance == true) dict["Balance"].Add(row.Property);
                if (row.Stability == true) dict["Stability"].Add(row.Property);
            }

            return (dict["Hydrostatic"], dict["Balance"], dict["Stability"]);
        }

        /// <summary>
        /// Sets the column on every row. An unrecognised column name changes no row but still
        /// rebinds. RowData raises no change notifications, so the DataStore is cleared and set
        /// again to make the grid re-read the rows.
        /// </summary>
        private void SetColumn(string column, bool value)
        {
            foreach (var row in this.data)
            {
                switch (column)
                {
                    case "Hydrostatic":
                        row.Hydrostatic = value;
                        break;
                    case "Balance":
                        row.Balance = value;
                        break;
                    case "Stability":
                        row.Stability = value;
                        break;
                }
            }

            this.grid.DataStore = null;
            this.grid.DataStore = this.data;
        }
        /// <summary>
        /// Only an explicit false counts as unchecked, so a null value still passes. An empty data
        /// list returns true. For example, rows true and null give true.
        /// </summary>
        private bool AreAllChecked(string column)
        {
            foreach (var row in this.data)
            {
                switch (column)
                {
                    case "Hydrostatic":
                        if (row.Hydrostatic == false) return false;
                        break;
                    case "Balance":
                        if (row.Balance == false) return false;
                        break;
                    case "Stability":
                        if (row.Stability == false) return false;
                        break;
                }
            }
            return true;
        }
        /// <summary>
        /// Each button keeps its own nextSetAll in the closure. It starts true unless the column is
        /// already fully checked. Each click applies that value to the whole column and then flips
        /// it, so the label always names the next action. Later edits to single check boxes do not
        /// change it.
        /// </summary>
        private Button CreateToggleButtonForColumn(string column)
        {
            var btn = new Button();
            bool nextSetAll = !this.AreAllChecked(column);

            void UpdateText()
            {
                btn.Text = nextSetAll ? "Check all" : "Check none";
            }

            UpdateText();

            btn.Click += (s, e) =>
            {
                this.SetColumn(column, nextSetAll);
                nextSetAll = !nextSetAll;
                UpdateText();
            };

            return btn;
        }


        /// <summary>
        /// Covers closes that bypass the button handlers, such as the window's close box, so the
        /// open flag is always cleared.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            SFPlugin.Instance.IsDialogSettingsOpen = false;
            base.OnClosing(e);
        }


        /// <summary>
        /// One grid row per output property. The three flags are bool? because the check-box cell
        /// bindings use nullable booleans.
        /// </summary>
        public class RowData
        {
            public string Property { get; set; }

            public bool? Hydrostatic { get; set; }
            public bool? Balance { get; set; }
            public bool? Stability { get; set; }
        }
    }




}
