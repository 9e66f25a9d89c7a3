using System;
using System.Collections.Generic;
using Eto.Drawing;
using Eto.Forms;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.UI;
using FenreDex.Telemetry;
using System.ComponentModel;
using FenreDex.Utils;
using Rhino.UI.Controls;
using Rhino.Runtime;
using FenreDex.GraphEditor;


namespace FenreDex.PanelUI
{
    /// <summary>
    /// Keeps every control of both tabs as a field so that layout building, result building and the
    /// event handlers, which run at different times, all reach the same instances; B_ controls
    /// belong to the balance tab and S_ controls to the stability tab.
    /// </summary>
    public class BalStabUI : Form
    {
        /// <summary>
        /// Shared by all three PanelDG rows through their Parent reference, so stepper changes from
        /// any row pass through this one debouncer before the design grid is recomputed.
        /// </summary>
        StepperDebouncer debouncer = new StepperDebouncer(1);
        /// <summary>
        /// Last balance result; it is also set to null when a run returns no hull, so later balance
        /// redraws pass null instead of an older result.
        /// </summary>
        public SFHull BalancedHull;
        /// <summary>
        /// Full result of the last stability run; BuildOutput2 reads its Stability collection at
        /// the slider angle to pick StabTempHull. Null when the routine returned nothing.
        /// </summary>
        public SFHull StabComputedHull; // hull computed until current stepper heel value
        /// <summary>
        /// Drives the stability preview, the design grid and the stability bake, and BakeAll
        /// compares it by reference to decide whether design-grid curves are baked.
        /// </summary>
        public SFHull StabTempHull; // hull computed until current stepper heel value
        /// <summary>
        /// Curves from the last UpdateStabilityDesignGrid call; a family is set to null when its
        /// row checkbox is cleared, and the preview and BakeAll skip null families.
        /// </summary>
        public List<Curve> DGSections { get; set; }
        public List<Curve> DGButtocks { get; set; }
        public List<Curve> DGWaterlines { get; set; }
        /// <summary>
        /// Drawn and baked in yellow whenever not null; no checkbox clears it, and BakeAll bakes it
        /// without requiring the baked hull to be StabTempHull.
        /// </summary>
        public List<Curve> DGDWL { get; set; }
        /// <summary>
        /// Reentrancy guards for the dropdown handlers, which set SelectedIndex themselves and so
        /// raise SelectedIndexChanged again; while the flag is set the nested call returns at once.
        /// </summary>
        private bool _isFixingLoadCases1Index;
        private bool _isFixingLoadCases2Index;
        public TabControl tabs;
        private TabPage tab1;
        private TabPage tab2;
        private DropDown LoadCases1;
        private DropDown LoadCases2;
        /// <summary>
        /// Load cases matching each dropdown's selection, kept in step by the SelectedIndexChanged
        /// handlers; they feed the CG0 marker and the Load case label of the outputs, and become
        /// null when the plugin has no load cases.
        /// </summary>
        private SFLoadCase Lc1;
        private SFLoadCase Lc2;

        public GroupBox Input1;
        public GroupBox Output1;
        public CheckBox B_checkCG0;
        public Button B_LoadCaseBtn;
        public CheckBox B_checkCB;
        public CheckBox B_checkDWL;
        public CheckBox B_checkCG;
        public CheckBox B_checkCF;
        public CheckBox B_checkHull;
        public CheckBox B_checkDF;
        public CheckBox S_checkCG0;
        public Button S_LoadCaseBtn;
        public CheckBox S_checkCB;
        public CheckBox S_checkDWL;
        public CheckBox S_checkCG;
        public CheckBox S_checkCF;
        public CheckBox S_checkHull;
        public CheckBox S_checkDF;

        public NumericStepper S_Start;
        public NumericStepper S_End;

        public GroupBox Input2;
        public GroupBox Output2;

        public Label HullName1;
        public Label HullName2;

        public RadioButtonList typeRadio1;
        public RadioButtonList typeRadio2;
        public Button runBtn1;
        public Button runBtn2;

        public Expander ProExpander1;
        public DropDown CmpSections;
        public Button AddCmpBtn;
        public Button CreateCmpBtn;
        public Button ClearCmpBtn;

        public PanelDG SecExpander;
        public PanelDG ButExpander;
        public PanelDG WtlExpander;

        /// <summary>
        /// One design-grid row: a checkbox that switches a curve family on, a color used for
        /// drawing and baking it, and a stepper for its value. The three parts are public so
        /// BalStabUI can attach handlers and read their values.
        /// </summary>
        public class PanelDG : Panel
        {
            /// <summary>
            /// Must be set before the stepper changes, because the stepper handler dereferences it;
            /// BuildLayout assigns it for all three rows.
            /// </summary>
            public BalStabUI Parent { get; set; }
            /// <summary>
            /// Defaults to 1000 within 100 to 10000 in steps of 100; the constructor overrides
            /// Value and BuildLayout lowers the waterline row's minimum to 50.
            /// </summary>
            public NumericStepper Stepper = new NumericStepper { Value = 1000, Width = 50, MinValue = 100, MaxValue = 10000, Increment = 100 };
            public CheckBox CheckBox = new CheckBox { Checked = false };
            public ColorPicker ColorSelector = new ColorPicker { Value = Eto.Drawing.Colors.White, Width = 40 };

            /// <summary>
            /// header is shown as a label above the row; the text "DWL" leaves the stepper out, so
            /// such a row offers only the toggle and the color.
            /// </summary>
            public PanelDG(string header, Color color, int value, bool enabled)
            {
                ColorSelector.Value = color;
                Stepper.Value = value;
                CheckBox.Checked = enabled;
                // Create a stacklayout for the row:
                var row = new StackLayout
                {
                    Orientation = Orientation.Horizontal,
                    Spacing = 3,
                    VerticalContentAlignment = VerticalAlignment.Center
                };
                row.Items.Add(CheckBox);
                row.Items.Add(ColorSelector);
                if (header != "DWL")
                    row.Items.Add(Stepper);

                // Create a DynamicLayout for the entire content:
                var DGLayout = new DynamicLayout
                {
                    Spacing = new Size(0, 2) // Set the spacing between rows
                };
                DGLayout.AddRow(new Label { Text = header });
                DGLayout.AddRow(row);
                // Set the content of the panel:
                Content = DGLayout;
                // Values under the minimum are ignored, and the grid is recomputed only while this
                // row is ticked. The checks run inside the debounced action, so they use the
                // values at the time the action runs.
                Stepper.ValueChanged += (s, e) =>
                        {
                            Parent.debouncer.Execute(() =>
                            {
                                if (Stepper.Value < Stepper.MinValue)
                                    return;
                                if (CheckBox.Checked == true)
                                    Parent.UpdateStabilityDesignGrid();
                            });
                        };
            }
        }

        /// <summary>
        /// Refills the dropdowns, hull labels and run buttons from the plugin's shared state.
        /// Selecting index 0 raises SelectedIndexChanged, whose handlers set Lc1 and Lc2 and redraw
        /// the previews, so BuildLayout must have wired them before the first call.
        /// </summary>
        public void UpdateInput()
        {
            // Update the items
            LoadCases1.Items.Clear();
            LoadCases2.Items.Clear();
            if (SFPlugin.LoadCases != null && SFPlugin.LoadCases.Count > 0)
            {
                // Both dropdowns list the same load cases in the same order, so a dropdown index
                // is also an index into SFPlugin.LoadCases, which the run handlers rely on.
                foreach (var lc in SFPlugin.LoadCases)
                    LoadCases1.Items.Add(lc.Name);
                foreach (var lc in SFPlugin.LoadCases)
                    LoadCases2.Items.Add(lc.Name);
                LoadCases1.SelectedIndex = 0;
                LoadCases2.SelectedIndex = 0;
            }
            // With no hull loaded the labels keep their previous text.
            if (SFPlugin.MyHull != null)
            {
                HullName1.Text = SFPlugin.MyHull.Name;
                HullName2.Text = SFPlugin.MyHull.Name;
            }
            UpdateRunButtons();

            // Clears the CG0 marker of the tab that is not showing, the same as the tab
            // SelectedIndexChanged handler does on a switch.
            if (tabs.SelectedIndex == 0)
            {
                SFPlugin._StabilityConduit.CG0 = null;
                SFPlugin._StabilityConduit.CG0name = null;
            }
            else if (tabs.SelectedIndex == 1)
            {
                SFPlugin._BalanceConduit.CG0 = null;
                SFPlugin._BalanceConduit.CG0name = null;
            }
        }

        /// <summary>
        /// Running needs at least one load case, because the run handlers index SFPlugin.LoadCases
        /// with the dropdown selection. The two branches cover every case, so both buttons always
        /// end up enabled or disabled together.
        /// </summary>
        public void UpdateRunButtons()
        {
            if (SFPlugin.LoadCases != null && SFPlugin.LoadCases.Count > 0)
            {
                runBtn1.Enabled = true;
                runBtn2.Enabled = true;
            }
            else if (SFPlugin.LoadCases == null || SFPlugin.LoadCases.Count == 0)
            {
                runBtn1.Enabled = false;
                runBtn2.Enabled = false;
            }
        }

        /// <summary>
        /// Creates all controls, sizes the window and gives it an owner, builds the layout, fills
        /// the inputs and wires the run buttons. BuildLayout must come before UpdateInput:
        /// UpdateInput sets dropdown selections and reads tabs.SelectedIndex, which need the
        /// handlers and tab pages that BuildLayout adds.
        /// </summary>
        public BalStabUI()
        {
            tabs = new TabControl();
            tab1 = new TabPage { Padding = 5, Text = "Balance" };
            tab2 = new TabPage { Padding = 5, Text = "Stability" };
            LoadCases1 = new DropDown()
            {
                Width = 200
            };
            LoadCases2 = new DropDown()
            {
                Width = 200
            };
            // Placeholders until a dropdown selection replaces them with an entry of
            // SFPlugin.LoadCases, or with null when there are none.
            Lc1 = new SFLoadCase();
            Lc2 = new SFLoadCase();

            // CREATE INPUT GROUPBOX FOR BALANCE
            Input1 = new GroupBox
            {
                Padding = 10,
                Text = "Input",
            };
            Output1 = new GroupBox
            {
                Padding = 10,
                Text = "Output",
            };
            B_checkCG0 = new CheckBox
            {
                Text = "Show CG0",
                Checked = true
            };
            B_LoadCaseBtn = new Button
            {
                Text = "+",
                Width = 20
            };
            B_checkCB = new CheckBox
            {
                Text = "Show CB",
                Checked = true
            };
            B_checkDWL = new CheckBox
            {
                Text = "Show DWL",
                Checked = true
            };
            B_checkCG = new CheckBox
            {
                Text = "Show CG",
                Checked = true
            };
            B_checkCF = new CheckBox
            {
                Text = "Show CF",
                Checked = true
            };
            B_checkHull = new CheckBox
            {
                Text = "Show Hull",
                Checked = true
            };
            // Unlike the other preview options, DF points start switched off, on both tabs.
            B_checkDF = new CheckBox
            {
                Text = "Show DF points",
                Checked = false
            };

            // CREATE INPUT GROUPBOX FOR STABILITY
            S_checkCG0 = new CheckBox
            {
                Text = "Show CG0",
                Checked = true
            };
            S_LoadCaseBtn = new Button
            {
                Text = "+",
                Width = 20
            };
            S_checkCB = new CheckBox
            {
                Text = "Show CB",
                Checked = true
            };
            S_checkDWL = new CheckBox
            {
                Text = "Show DWL",
                Checked = true
            };
            S_checkCG = new CheckBox
            {
                Text = "Show CG",
                Checked = true
            };
            S_checkCF = new CheckBox
            {
                Text = "Show CF",
                Checked = true
            };
            S_checkHull = new CheckBox
            {
                Text = "Show Hull",
                Checked = true
            };
            S_checkDF = new CheckBox
            {
                Text = "Show DF points",
                Checked = false
            };
            // Heel range for the stability sweep, in whole degrees from 0 to 180 with 0 to 90 as
            // the default; the values are cast to int for the routine and later become the result
            // slider's range.
            S_Start = new NumericStepper
            {
                Width = 50,
                MinValue = 0,
                MaxValue = 180,
                Value = 0,
                DecimalPlaces = 0,
                Increment = 1
            };
            S_End = new NumericStepper
            {
                Width = 50,
                MinValue = 0,
                MaxValue = 180,
                Value = 90,
                DecimalPlaces = 0,
                Increment = 1
            };

            Input2 = new GroupBox
            {
                Padding = 10,
                Text = "Input",
            };
            Output2 = new GroupBox
            {
                Padding = 10,
                Text = "Output",
            };

            HullName1 = new Label();
            HullName2 = new Label();

            // In the run handlers index 0 means Brep mode and index 1 Sections mode; Sections is
            // the default because it can run without a Brep by building hydro sections when
            // needed.
            typeRadio1 = new RadioButtonList();
            typeRadio1.Items.Add("Brep");
            typeRadio1.Items.Add("Sections");
            typeRadio1.SelectedIndex = 1;
            typeRadio1.Spacing = new Size(3, 3);
            typeRadio1.Orientation = Orientation.Horizontal;

            typeRadio2 = new RadioButtonList();
            typeRadio2.Items.Add("Brep");
            typeRadio2.Items.Add("Sections");
            typeRadio2.SelectedIndex = 1;
            typeRadio2.Spacing = new Size(3, 3);
            typeRadio2.Orientation = Orientation.Horizontal;

            runBtn1 = new Button
            {
                Text = "Run Balance"
            };
            runBtn2 = new Button
            {
                Text = "Run Stability"
            };

            ProExpander1 = new Expander
            {
                Expanded = false,
                Header = "Damaged compartments"
            };
            CmpSections = new DropDown();
            CmpSections.Items.Add("Low - 10 sections");
            CmpSections.Items.Add("Medium - 20 sections");
            CmpSections.Items.Add("High - 50 sections");

            AddCmpBtn = new Button
            {
                Text = "Add compartments"
            };
            CreateCmpBtn = new Button
            {
                Text = "Create compartments"
            };
            ClearCmpBtn = new Button
            {
                Text = "Clear list"
            };

            // Initial values: 1000 for sections and buttocks and 200 for waterlines, in the
            // millimetres named by the headers, with every row switched off so that no grid is
            // computed until a box is ticked.
            SecExpander = new PanelDG("Sections [mm]", Colors.Red, 1000, false);
            ButExpander = new PanelDG("Buttocks [mm]", Colors.Green, 1000, false);
            WtlExpander = new PanelDG("Waterlines [mm]", Colors.Blue, 200, false);

            MinimumSize = new Size(530, 600);
            Width = 550;
            Height = 600;
            Padding = 15;
            Maximizable = false;
            Minimizable = true;
            Title = "Balance and Stability";
            // The window is owned by the main window of the active document when one is found, and
            // otherwise by Rhino's main window.
            var mainWindow = RhinoEtoApp.MainWindowForDocument(RhinoDoc.ActiveDoc);
            Owner = mainWindow ?? RhinoEtoApp.MainWindow;
            this.UseRhinoStyle();
            Owner = mainWindow ?? RhinoEtoApp.MainWindow;

            this.BuildLayout();
            this.UpdateInput();
            UpdateRunButtons();

            // Captured once and handed to hydro-section creation and to the stability routines as
            // their display argument.
            CustomDisplay tempDisplay = SFPlugin.DynamicDisplay;
            // Runs the balance: checks that a hull exists, redraws the balance preview with no
            // hull, picks the mode from typeRadio1, computes hydrostatics, runs the balance
            // routine and rebuilds Output1 from the result.
            runBtn1.Click += (s, e) =>
            {
                UsageLogManager.AddEvent("Run Balance");
                if (SFPlugin.MyHull == null)
                {
                    MessageBox.Show(this, "No valid hull detected.", MessageBoxType.Error);
                    return;
                }
                this.UpdateBalancePreview(null);

                bool RunCond = false;
                int mode = ModeType.Brep;

                // Brep mode runs only when the hull has a Brep; otherwise RunCond stays false and
                // the cannot-run message is shown. Sections mode always runs and builds hydro
                // sections only on a run that finds none.
                if (typeRadio1.SelectedIndex == 0)
                {
                    if (SFPlugin.MyHull.Hull != null)
                    {
                        RunCond = true;
                        mode = ModeType.Brep; // is TrueHull
                    }
                }
                else if (typeRadio1.SelectedIndex == 1)
                {
                    mode = ModeType.Sections; // 2 = is sections
                    RunCond = true;
                    if (SFPlugin.MyHull.HydroSections.Count == 0)
                        SFPlugin.MyHull.CreateHydroSections(1, SFPlugin.MySettings.SectionQualityNumber, tempDisplay);
                }

                if (RunCond == true)
                {
                    // Relies on a valid selection: the button is enabled only while load cases
                    // exist, and the dropdown handler turns a negative selection into 0.
                    SFLoadCase lc = SFPlugin.LoadCases[LoadCases1.SelectedIndex];
                    // Both tolerances are divided by 100 before they reach the routine, so the
                    // settings hold them on a scale 100 times larger than the routine uses.
                    double vt = SFPlugin.MySettings.VolumeTolerance / 100;
                    double dist = SFPlugin.MySettings.DistanceTolerance / 100;
                    double waterDensity = SFPlugin.MySettings.WaterDensity;

                    // Primary and then secondary hydrostatic properties are computed for the
                    // chosen mode at the configured water density before balancing starts.
                    SFPlugin.MyHull.ComputeHydroProp(mode, SFPlugin.MySettings.WaterDensity);
                    SFPlugin.MyHull.ComputeSecondaryHydroProp(false, SFPlugin.MySettings.WaterDensity);

                    int maxIter = SFPlugin.MySettings.BalanceMaxI;

                    SFHull balHull;

                    List<string> report;

                    // Returns the balanced hull and the report lines that the Report button shows
                    // later; a null hull is treated below as non-convergence.
                    SFPlugin.MyHull.RunBalanceRoutine(lc, waterDensity, vt, dist, maxIter, mode, false, out balHull, out report);

                    BalancedHull = balHull;
                    if (balHull == null)
                    {
                        MessageBox.Show(this, "Balance routine did not converge. Hull result is null.", MessageBoxType.Warning);
                        return;
                    }
                    this.BuildOutput1(balHull, report);

                    // If CG0 was ticked, unticking it raises CheckedChanged, which redraws the
                    // balance preview from BalancedHull without the load case's CG0 flag.
                    B_checkCG0.Checked = false;

                    return;
                }
                else
                {
                    MessageBox.Show(this, "Swordfish cannot run this simulation.", MessageBoxType.Error);
                    return;
                }
            };
            // Same flow as the balance button, for the stability sweep between S_Start and S_End.
            // Before running it redraws the stability preview with no hull and refreshes the
            // design grid from the current StabTempHull.
            runBtn2.Click += (s, e) =>
            {
                UsageLogManager.AddEvent("Run Stability");
                if (SFPlugin.MyHull == null)
                {
                    MessageBox.Show(this, "No valid hull detected.", MessageBoxType.Error);
                    return;
                }
                this.UpdateStabilityPreview(null);
                this.UpdateStabilityDesignGrid();
                RhinoDoc.ActiveDoc.Views.Redraw();

                bool RunCond = false;
                int mode = ModeType.Brep;

                if (typeRadio2.SelectedIndex == 0)
                {
                    if (SFPlugin.MyHull.Hull != null)
                    {
                        RunCond = true;
                        mode = ModeType.Brep; // is TrueHull
                    }
                }
                else if (typeRadio2.SelectedIndex == 1)
                {
                    mode = ModeType.Sections; // 2 = is sections
                    RunCond = true;
                    if (SFPlugin.MyHull.HydroSections.Count == 0)
                        SFPlugin.MyHull.CreateHydroSections(1, SFPlugin.MySettings.SectionQualityNumber, tempDisplay);
                }

                if (RunCond == true)
                {
                    SFLoadCase lc = SFPlugin.LoadCases[LoadCases2.SelectedIndex];
                    double vt = SFPlugin.MySettings.VolumeTolerance / 100;
                    double dist = SFPlugin.MySettings.DistanceTolerance / 100;
                    double waterDensity = SFPlugin.MySettings.WaterDensity;

                    SFPlugin.MyHull.ComputeHydroProp(mode, SFPlugin.MySettings.WaterDensity);
                    SFPlugin.MyHull.ComputeSecondaryHydroProp(false, SFPlugin.MySettings.WaterDensity);

                    // The stability sweep uses its own iteration limit setting, separate from
                    // BalanceMaxI.
                    int maxIter = SFPlugin.MySettings.StabilityMaxI;

                    SFHull stabHull = null;
                    List<string> report = new List<string>();

                    // CurrentStabilityMode chooses between two routine versions that take the same
                    // arguments; any other value shows an error and leaves stabHull null, so
                    // BuildOutput2 shows its no-data layout.
                    if (SFPlugin.CurrentStabilityMode == SFPlugin.StabilityMode.New)
                        SFPlugin.MyHull.RunStabilityRoutine(lc, waterDensity, (int)S_Start.Value, (int)S_End.Value, vt, dist, maxIter, mode, false, tempDisplay, out stabHull, out report);
                    else if (SFPlugin.CurrentStabilityMode == SFPlugin.StabilityMode.Legacy)
                        SFPlugin.MyHull.RunStabilityRoutine_Old(lc, waterDensity, (int)S_Start.Value, (int)S_End.Value, vt, dist, maxIter, mode, false, tempDisplay, out stabHull, out report);
                    else
                        MessageBox.Show(this, " ERROR 34305: Invalid stability mode selected.", MessageBoxType.Error);

                    // The plugin's stability report is replaced only when the result has a timing
                    // report; otherwise its previous value is kept.
                    if (stabHull != null && stabHull.TimingReport != null)
                        SFPlugin.StabilityReport = stabHull.TimingReport;

                    // BuildOutput2 then sets StabTempHull from this result at the slider's start
                    // angle; with a null result StabTempHull keeps its previous value.
                    StabComputedHull = stabHull;
                    this.BuildOutput2(stabHull, report);

                    S_checkCG0.Checked = false;

                    return;
                }
                else
                {
                    MessageBox.Show(this, "Swordfish cannot run this simulation.", MessageBoxType.Error);
                    return;
                }
            };
        }



        /// <summary>
        /// Builds the content of both tabs and wires the dropdown, checkbox, tab and design-grid
        /// handlers. It is meant to run once: a second call would add the tab pages and attach
        /// every handler again.
        /// </summary>
        public void BuildLayout()
        {
            // ① Balance

            Input1.Content = new TableLayout
            {
                Rows =
                {
                    {
                        new TableLayout {
                            Padding = new Padding(5),
                            Spacing = new Size(10, 5),
                            Rows = {
                                new StackLayout
                                {
                                    // Each input row starts with a label 75 wide, so the controls
                                    // line up across rows.
                                    Items = { new Label { Text = "Hull name:", Width=75 }, HullName1 },
                                    Orientation = Orientation.Horizontal,
                                    Spacing = 10,
                                },
                                new StackLayout {
                                    Items = { new Label { Text = "Mode:", Width=75 }, typeRadio1 },
                                    Spacing = 10,
                                    Orientation = Orientation.Horizontal
                                },
                                new StackLayout
                                {
                                    Items = { new Label { Text = "Load Case:", Width=75 }, LoadCases1, B_LoadCaseBtn, B_checkCG0},
                                    Orientation = Orientation.Horizontal,
                                    Spacing = 10,
                                },
                            }
                        }
                    },
                    new TableRow(new TableCell(runBtn1)),
                }
            };

            ProExpander1.Content = new StackLayout
            {
                Orientation = Orientation.Horizontal,
                Spacing = 10,
                Items =
                {
                    AddCmpBtn,
                    ClearCmpBtn,
                    CmpSections
                }
            };

            // Main content area
            var content = new DynamicLayout();

            content.AddRow(Input1);

            content.AddRow(Output1);

            // Output1 content is replaced after each run; the scroll area keeps it reachable when
            // it is taller than the tab.
            var scrollable = new Scrollable
            {
                Content = content,
                Padding = 0,
                Border = BorderType.None
            };

            tab1.Content = scrollable;

            // Keeps Lc1 in step with the dropdown and redraws the balance preview, so the CG0
            // marker follows the chosen load case. Out-of-range indexes fall back to 0; for
            // example a selection of -1 with three load cases uses load case 0.
            LoadCases1.SelectedIndexChanged += (s, e) =>
            {
                if (_isFixingLoadCases1Index)
                    return;
                try
                {
                    _isFixingLoadCases1Index = true;
                    // Setting SelectedIndex here raises this handler again; the flag makes that
                    // inner call return, and this outer call then continues with the corrected
                    // index.
                    if (LoadCases1.SelectedIndex < 0 && LoadCases1.Items.Count > 0)
                        LoadCases1.SelectedIndex = 0;
                }
                finally
                {
                    _isFixingLoadCases1Index = false;
                }

                // With no load cases Lc1 becomes null, and UpdateBalancePreview then stops
                // updating the CG0 marker.
                if (SFPlugin.LoadCases == null || SFPlugin.LoadCases.Count == 0)
                {
                    Lc1 = null;
                    this.UpdateBalancePreview(BalancedHull);
                    return;
                }
                int idx = LoadCases1.SelectedIndex;
                if (idx < 0) idx = 0;
                if (idx >= SFPlugin.LoadCases.Count) idx = 0;
                Lc1 = SFPlugin.LoadCases[idx];

                this.UpdateBalancePreview(BalancedHull);
            };
            B_checkCG0.CheckedChanged += (s, e) => { this.UpdateBalancePreview(BalancedHull); };
            // Opens the load-case editor semi-modally over the active document's main window; the
            // dropdowns are refilled only when UpdateInput runs.
            B_LoadCaseBtn.Click += (s, e) =>
            {
                var LoadCaseUI = new LoadCaseDialog(null);
                var mainWindow = RhinoEtoApp.MainWindowForDocument(RhinoDoc.ActiveDoc);
                LoadCaseUI.ShowSemiModal(RhinoDoc.ActiveDoc, mainWindow);
            };

            // ② Stability    
            Input2.Content = new TableLayout
            {
                Rows =
                {
                    new TableRow
                    {
                        Cells =
                        {
                            new TableLayout {
                                Padding = new Padding(5),
                                Spacing = new Size(10, 5),
                                Rows =
                                {
                                    new StackLayout
                                    {
                                        Items = { new Label { Text = "Hull name:", Width = 75 }, HullName2 },
                                        Orientation = Orientation.Horizontal,
                                        Spacing = 10
                                    },
                                    new StackLayout
                                    {
                                        Items = { new Label { Text = "Mode:", Width = 75 }, typeRadio2 },
                                        Orientation = Orientation.Horizontal,
                                        Spacing = 10
                                    },
                                    new StackLayout
                                    {
                                        Items = { new Label { Text = "Load Case:", Width = 75 }, LoadCases2, S_LoadCaseBtn, S_checkCG0},
                                        Orientation = Orientation.Horizontal,
                                        Spacing = 10
                                    },
                                    new StackLayout
                                    {
                                        Items = {
                                            new Label { Text = "Angles:", Width = 75 },
                                            new Label { Text = "Start:", Width = 30 },
                                            S_Start,
                                            new Label {Text = "End:", Width = 30 },
                                            S_End
                                        },
                                        Orientation = Orientation.Horizontal,
                                        Spacing = 10
                                    },
                                },
                            }
                        }
                    },
                    new TableRow(new TableCell(runBtn2)),
                }
            };

            // Main content area
            var content2 = new DynamicLayout();
            content2.AddRow(Input2);
            content2.AddRow(Output2);
            var scrollable2 = new Scrollable
            {
                Content = content2,
                Padding = 0,
                Border = BorderType.None
            };

            tab2.Content = scrollable2;

            // Same selection logic as for LoadCases1, here setting Lc2 and redrawing the stability
            // preview from StabTempHull, the hull at the slider angle, instead of the full result.
            LoadCases2.SelectedIndexChanged += (s, e) =>
            {
                if (_isFixingLoadCases2Index)
                    return;
                try
                {
                    _isFixingLoadCases2Index = true;
                    if (LoadCases2.SelectedIndex < 0 && LoadCases2.Items.Count > 0)
                        LoadCases2.SelectedIndex = 0;
                }
                finally
                {
                    _isFixingLoadCases2Index = false;
                }

                if (SFPlugin.LoadCases == null || SFPlugin.LoadCases.Count == 0)
                {
                    Lc2 = null;
                    this.UpdateStabilityPreview(StabTempHull);
                    return;
                }
                int idx = LoadCases2.SelectedIndex;
                if (idx < 0) idx = 0;
                if (idx >= SFPlugin.LoadCases.Count) idx = 0;
                Lc2 = SFPlugin.LoadCases[idx];

                this.UpdateStabilityPreview(StabTempHull);
            };
            S_checkCG0.CheckedChanged += (s, e) => { this.UpdateStabilityPreview(StabTempHull); };
            S_LoadCaseBtn.Click += (s, e) =>
            {
                var LoadCaseUI = new LoadCaseDialog(null);
                var mainWindow = RhinoEtoApp.MainWindowForDocument(RhinoDoc.ActiveDoc);
                LoadCaseUI.ShowSemiModal(RhinoDoc.ActiveDoc, mainWindow);
            };

            // ③ Creation (tabs)
            tabs.Pages.Add(tab1);
            tabs.Pages.Add(tab2);
            // Only one tab's result is drawn at a time: switching to Balance clears the stability
            // drawing and its CG0 marker and then redraws BalancedHull, and switching to Stability
            // does the reverse with StabTempHull. The design-grid conduit is not touched.
            tabs.SelectedIndexChanged += (s, e) =>
            {
                if (tabs.SelectedIndex == 0)
                {
                    this.UpdateStabilityPreview(null);

                    SFPlugin._StabilityConduit.CG0 = null;
                    SFPlugin._StabilityConduit.CG0name = null;
                    this.UpdateBalancePreview(BalancedHull);
                }
                else if (tabs.SelectedIndex == 1)
                {
                    this.UpdateBalancePreview(null);

                    SFPlugin._BalanceConduit.CG0 = null;
                    SFPlugin._BalanceConduit.CG0name = null;
                    this.UpdateStabilityPreview(StabTempHull);
                }
            };

            // ④ SET CONTENT
            Content = tabs;

            // The balance checkboxes
            B_checkCB.CheckedChanged += (s, e) => { this.UpdateBalancePreview(BalancedHull); };
            // Every preview checkbox redraws from the stored result, so toggling an item never
            // reruns a routine.
            B_checkDWL.CheckedChanged += (s, e) => { this.UpdateBalancePreview(BalancedHull); };
            B_checkCG.CheckedChanged += (s, e) => { this.UpdateBalancePreview(BalancedHull); };
            B_checkCF.CheckedChanged += (s, e) => { this.UpdateBalancePreview(BalancedHull); };
            B_checkHull.CheckedChanged += (s, e) => { this.UpdateBalancePreview(BalancedHull); };
            B_checkDF.CheckedChanged += (s, e) => { this.UpdateBalancePreview(BalancedHull); };

            // The stability checkboxes
            S_checkCB.CheckedChanged += (s, e) => { this.UpdateStabilityPreview(StabTempHull); };
            // The stability checkboxes redraw StabTempHull, the hull at the slider angle, not the
            // full sweep result.
            S_checkDWL.CheckedChanged += (s, e) => { this.UpdateStabilityPreview(StabTempHull); };
            S_checkCG.CheckedChanged += (s, e) => { this.UpdateStabilityPreview(StabTempHull); };
            S_checkCF.CheckedChanged += (s, e) => { this.UpdateStabilityPreview(StabTempHull); };
            S_checkHull.CheckedChanged += (s, e) => { this.UpdateStabilityPreview(StabTempHull); };
            S_checkDF.CheckedChanged += (s, e) => { this.UpdateStabilityPreview(StabTempHull); };

            // Parent has to be set before any row event fires, since the PanelDG stepper handler
            // reaches the debouncer and UpdateStabilityDesignGrid through it.
            SecExpander.Parent = this;
            ButExpander.Parent = this;
            WtlExpander.Parent = this;
            // Waterlines allow a smaller value than the other rows, down to 50 instead of 100.
            WtlExpander.Stepper.MinValue = 50;
            // Ticking a row recomputes the whole grid; unticking drops only that row's curves and
            // redraws, so the other rows keep their curves without a recompute.
            SecExpander.CheckBox.CheckedChanged += (s, e) =>
            {
                if (SecExpander.CheckBox.Checked == true)
                    UpdateStabilityDesignGrid();
                else
                {
                    DGSections = null;
                    UpdateStabilityDesignGridPreview();
                }
            };
            // A color change only redraws with the new color; the curves are not recomputed.
            SecExpander.ColorSelector.ValueChanged += (s, e) =>
            {
                if (SecExpander.CheckBox.Checked == true)
                    UpdateStabilityDesignGridPreview();
            };
            ButExpander.CheckBox.CheckedChanged += (s, e) =>
            {
                if (ButExpander.CheckBox.Checked == true)
                    UpdateStabilityDesignGrid();
                else
                {
                    DGButtocks = null;
                    UpdateStabilityDesignGridPreview();
                }
            };
            ButExpander.ColorSelector.ValueChanged += (s, e) =>
                {
                    if (ButExpander.CheckBox.Checked == true)
                        UpdateStabilityDesignGridPreview();
                };
            WtlExpander.CheckBox.CheckedChanged += (s, e) =>
            {
                if (WtlExpander.CheckBox.Checked == true)
                    UpdateStabilityDesignGrid();
                else
                {
                    DGWaterlines = null;
                    UpdateStabilityDesignGridPreview();
                }
            };
            // Waterline stepper changes also recompute here at once, in addition to the debounced
            // handler wired in PanelDG; the sections and buttocks steppers use only the debounced
            // one.
            WtlExpander.Stepper.ValueChanged += (s, e) =>
            {
                if (WtlExpander.CheckBox.Checked == true)
                    UpdateStabilityDesignGrid();
            };
            WtlExpander.ColorSelector.ValueChanged += (s, e) =>
            {
                if (WtlExpander.CheckBox.Checked == true)
                    UpdateStabilityDesignGridPreview();
            };
        }
        /// <summary>
        /// Replaces Output1 with a failure message or with the result view: hull and load-case
        /// labels, a result grid, preview toggles, and Report and Bake buttons. It then draws the
        /// hull. The handlers made here capture this call's hull and report, so they act on this
        /// result until the next run rebuilds the group.
        /// </summary>
        public void BuildOutput1(SFHull hull, List<string> report)
        {
            if (hull == null)
            {
                var failedLayout = new DynamicLayout
                {
                    Padding = 20,
                    Spacing = new Size(10, 8)
                };
                failedLayout.AddRow(new StackLayout
                {
                    HorizontalContentAlignment = HorizontalAlignment.Center,
                    Items =
                    {
                        new Label
                        {
                            Text = "Balance failed: no result available."
                        }
                    }
                });
                Output1.Content = failedLayout;
                return;
            }
            var HullName = new Label { Text = $"SFHull name:       {hull.Name}" };
            // Lc1 holds the load case selected when the output is built, which is the one the run
            // just used.
            var LoadName = new Label { Text = $"Load case:         {Lc1.Name}" };

            // Form is 1 here and 2 in BuildOutput2; the same grid type serves both tabs.
            var grid = new SFUI_Grid
            {
                Hull = hull,
                Form = 1
            };

            var reportButton = new Button { Text = "Report" };
            reportButton.Click += (s, e) =>
            {
                // A null report is treated as empty, and an empty one shows a placeholder text
                // instead of a blank area.
                var lines = report ?? new List<string>();
                var content = lines.Count > 0 ? string.Join(Environment.NewLine, lines) : "(Empty content)";

                var dlg = new Dialog
                {
                    Title = "Report",
                    ClientSize = new Size(800, 600)
                };
                dlg.UseRhinoStyle();

                var textArea = new TextArea
                {
                    Text = content,
                    ReadOnly = true,
                    Wrap = false,
                    Size = new Size(780, 520)
                };

                var copyBtn = new Button { Text = "Copy all" };
                copyBtn.Click += (_, __) =>
                {
                    try
                    {
                        // The clipboard object is disposed right after the text is set; any
                        // failure is shown in a message box owned by the report dialog instead of
                        // being thrown.
                        using (var cb = new Clipboard())
                        {
                            cb.Text = textArea.Text ?? string.Empty;
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(dlg, "Error copying to clipboard:\n" + ex.Message, MessageBoxType.Error);
                    }
                };

                var closeBtn = new Button { Text = "Close" };
                closeBtn.Click += (_, __) => dlg.Close();

                var layout = new DynamicLayout
                {
                    Padding = 10,
                    Spacing = new Size(8, 8)
                };
                layout.AddRow(textArea);
                // In a DynamicLayout a null row takes the spare height, which pushes the buttons
                // to the bottom; the leading null in the next row moves them to the right.
                layout.AddRow(null);
                layout.AddRow(null, copyBtn, closeBtn);

                dlg.Content = layout;
                // Enter and Escape both close the dialog through the Close button.
                dlg.DefaultButton = closeBtn;
                dlg.AbortButton = closeBtn;
                dlg.ShowModal(RhinoEtoApp.MainWindow);
            };

            var bakeButton = new Button { Text = "Bake to Rhino" };
            bakeButton.Click += (s, e) =>
            {
                var doc = RhinoDoc.ActiveDoc;
                if (doc == null) return;

                // The whole bake sits in one undo record, so a single undo removes everything it
                // added; the record is ended in finally even when BakeAll throws, and only when
                // BeginUndoRecord returned a nonzero serial.
                uint undo = doc.BeginUndoRecord("Bake Balance");
                try
                {
                    BakeAll(hull);
                }
                finally
                {
                    if (undo > 0) doc.EndUndoRecord(undo);
                }
            };

            // The shared B_check boxes move into this new group on each build, so their checked
            // states and handlers carry over from one run to the next.
            var GroupPlot = new GroupBox
            {
                Content = new StackLayout
                {
                    Orientation = Orientation.Vertical,
                    Items =
                    {
                        B_checkHull,
                        B_checkCB,
                        B_checkDWL,
                        B_checkCG,
                        B_checkCF,
                        B_checkDF
                    },
                    Spacing = 5
                },
                Text = "Preview",
                Padding = 3
            };

            var GroupExport = new GroupBox
            {
                Content = new StackLayout
                {
                    Orientation = Orientation.Vertical,
                    Items =
                    {
                        reportButton,
                        bakeButton
                    },
                    Spacing = 5
                },
                Text = "Export",
                Padding = 3
            };

            var layout = new StackLayout
            {
                Orientation = Orientation.Vertical,
                Items =
                {
                    GroupPlot,
                    GroupExport
                },
                Spacing = 5
            };

            Output1.Content = new TableLayout
            {
                Spacing = new Size(10, 10),
                Rows =
                {
                    new TableRow(new StackLayout
                    {
                        Items = {HullName, LoadName},
                        Spacing = 3
                    }),
                    new TableRow(
                        new TableLayout
                        {
                            Spacing=new Size(10,5),
                            Rows={
                                new TableRow(
                                    grid,
                                    layout
                                )
                            }
                            })
                        }
                    };
            grid.Hull = hull;
            grid.RefreshGrid();

            // Draws the new result at once with the current checkbox states.
            UpdateBalancePreview(hull);
        }
        
        /// <summary>
        /// Builds the stability result view: labels, a heel-angle slider over the run's range, the
        /// result grid, preview toggles, export actions and the design-grid rows. The slider picks
        /// StabTempHull from hull.Stability, and each slider move refreshes the preview, the design
        /// grid and the table for that angle.
        /// </summary>
        public void BuildOutput2(SFHull hull, List<string> report)
        {
            if (hull == null)
            {
                var noDataLayout = new DynamicLayout
                {
                    Padding = 20,
                    Spacing = new Size(10, 8)
                };
                noDataLayout.AddRow(new StackLayout
                {
                    HorizontalContentAlignment = HorizontalAlignment.Center,
                    Items =
                    {
                        new Label
                        {
                            Text = "No data"
                        }
                    }
                });
                Output2.Content = noDataLayout;
                return;
            }
            var HullName = new Label { Text = $"SFHull name:       {hull.Name}" };
            var LoadName = new Label { Text = $"Load case:         {Lc2.Name}" };


            // The slider spans the start and end angles set before the run, one tick per degree;
            // for example Start 0 and End 90 give 91 positions, and each value goes straight into
            // the hull.Stability indexer.
            var sliderHulls = new Slider
            {
                MinValue = (int)S_Start.Value,
                Value = (int)S_Start.Value,
                MaxValue = (int)S_End.Value,
                TickFrequency = 1,
                SnapToTick = true
            };
            var grid = new SFUI_Grid
            {
                Hull = hull,
                Form = 2
            };
            var heelLabel = new Label
            {
                Text = $"Heel angle: {sliderHulls.MinValue}",
                Width = 100
            };
            // Picks the hull at the start angle, so the preview and the table show a result before
            // the slider is moved.
            if (hull != null)
                StabTempHull = hull.Stability[sliderHulls.Value];
            // The label always follows the slider. When the entry for the new angle is null, the
            // stability preview is redrawn with no hull and the table gets a null hull; otherwise
            // the preview and the design grid move to that angle.
            sliderHulls.ValueChanged += (s, e) =>
            {
                heelLabel.Text = $"Heel angle: {sliderHulls.Value}";
                if (hull != null)
                    StabTempHull = hull.Stability[sliderHulls.Value];
                if (StabTempHull == null)
                {
                    UpdateStabilityPreview(null);
                }
                else
                {
                    StabTempHull = hull.Stability[sliderHulls.Value];
                    UpdateStabilityPreview(StabTempHull);
                    UpdateStabilityDesignGrid();
                }
                grid.Hull = StabTempHull;
                grid.RefreshGrid();
            };

            var reportButton = new Button { Text = "Report" };
            reportButton.Click += (s, e) =>
            {
                var lines = report ?? new List<string>();
                var content = lines.Count > 0 ? string.Join(Environment.NewLine, lines) : "(Empty content)";

                var dlg = new Dialog
                {
                    Title = "Report",
                    ClientSize = new Size(800, 600)
                };
                dlg.UseRhinoStyle();

                var textArea = new TextArea
                {
                    Text = content,
                    ReadOnly = true,
                    Wrap = false,
                    Size = new Size(780, 520)
                };

                var copyBtn = new Button { Text = "Copy all" };
                copyBtn.Click += (_, __) =>
                {
                    try
                    {
                        using (var cb = new Clipboard())
                        {
                            cb.Text = textArea.Text ?? string.Empty;
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(dlg, "Error copying to clipboard:\n" + ex.Message, MessageBoxType.Error);
                    }
                };

                var closeBtn = new Button { Text = "Close" };
                closeBtn.Click += (_, __) => dlg.Close();

                var layout = new DynamicLayout
                {
                    Padding = 10,
                    Spacing = new Size(8, 8)
                };
                layout.AddRow(textArea);
                layout.AddRow(null);
                layout.AddRow(null, copyBtn, closeBtn);

                dlg.Content = layout;
                dlg.DefaultButton = closeBtn;
                dlg.AbortButton = closeBtn;
                dlg.ShowModal(RhinoEtoApp.MainWindow);
            };

            // The chart dialog receives the full sweep result, not the hull at the slider angle.
            var showChartButton = new Button { Text = "Results Chart" };
            showChartButton.Click += (_, __) =>
            {
                var dlg = new GraphEditorDialog(hull);
                dlg.ShowModal(RhinoEtoApp.MainWindow);
            };

            // Exports with the user's unit and decimal settings and with angles in degrees; the
            // lines go to a semi-modal export dialog that is given ";" as its separator.
            var exportCsvButton = new Button { Text = "Export CSV" };
            exportCsvButton.Click += (s, e) =>
            {
                // Stops with a message when the settings or their data-output section are missing,
                // since the export reads both.
                if (SFPlugin.MySettings?.DataOutput == null)
                {
                    MessageBox.Show(this, "Settings not available.", MessageBoxType.Error);
                    return;
                }

                var rows = new List<List<object>>();
                var csvList = new List<string>();

                hull.ExportCSVData(
                    SFPlugin.MySettings.DataOutput.Stability,
                    SFPlugin.MySettings.WaterDensity,
                    true,
                    SFPlugin.MySettings.Length,
                    SFPlugin.MySettings.Area,
                    SFPlugin.MySettings.Volume,
                    "deg",
                    SFPlugin.MySettings.Moment,
                    SFPlugin.MySettings.Mass,
                    SFPlugin.MySettings.DecimalPlaces,
                    false,
                    out rows,
                    out csvList);

                // InvokeOnUiThread puts the dialog on Rhino's UI thread.
                Rhino.RhinoApp.InvokeOnUiThread(new Action(() =>
                {
                    var ExCsvUI = new ExportCsvDialog(csvList, ";");
                    ExCsvUI.ShowSemiModal(RhinoDoc.ActiveDoc, RhinoEtoApp.MainWindow);
                }));
            };

            var bakeButton = new Button { Text = "Bake to Rhino" };
            // Bakes the hull at the slider angle. For Source 0 or 1 it calls BakeAll only when
            // StabTempHull has a Brep; for Source 2 it adds only the mesh, without points,
            // waterline or grid curves. The branch follows the full result's Source, not
            // StabTempHull's.
            bakeButton.Click += (s, e) =>
            {
                var doc = RhinoDoc.ActiveDoc;
                if (doc == null) return;

                uint undo = doc.BeginUndoRecord("Bake Stability");
                try
                {
                    if (hull.Source == 0 || hull.Source == 1)
                    {
                        if (StabTempHull?.Hull != null) BakeAll(StabTempHull);
                    }
                    else if (hull.Source == 2 && StabTempHull?.HullMesh != null)
                    {
                        doc.Objects.AddMesh(StabTempHull.HullMesh);
                    }
                    doc.Views.Redraw();
                }
                finally
                {
                    if (undo > 0) doc.EndUndoRecord(undo);
                }
            };


            var GroupPlot = new GroupBox
            {
                Content = new StackLayout
                {
                    Orientation = Orientation.Vertical,
                    Items =
                    {
                        S_checkHull,
                        S_checkCB,
                        S_checkDWL,
                        S_checkCG,
                        S_checkCF,
                        S_checkDF
                    },
                    Spacing = 5
                },
                Text = "Preview",
                Padding = 3
            };

            var GroupExport = new GroupBox
            {
                Content = new StackLayout
                {
                    Orientation = Orientation.Vertical,
                    Items =
                    {
                        reportButton,
                        showChartButton,
                        exportCsvButton,
                        bakeButton
                    },
                    Spacing = 5
                },
                Text = "Export",
                Padding = 3
            };
            // Design-grid rows appear only in the stability output, since they are computed from
            // StabTempHull.
            var DesignGridGroup = new GroupBox
            {
                Text = "Design Grid",
                Content = new StackLayout
                {
                    Orientation = Orientation.Vertical,
                    Items =
                    {
                        SecExpander,
                        ButExpander,
                        WtlExpander
                    },
                    Spacing = 5
                },
                Padding = 3
            };

            var layout = new StackLayout
            {
                Orientation = Orientation.Vertical,
                Items =
                {
                    GroupPlot,
                    GroupExport,
                    DesignGridGroup
                },
                Spacing = 5
            };
            Output2.Content = new TableLayout
            {
                Spacing = new Size(10, 10),
                Rows =
                {
                    new TableRow(new StackLayout
                    {
                        Items = { HullName, LoadName },
                        Spacing = 3
                    }),
                    new TableRow(
                        new TableLayout
                        {
                            Spacing=new Size(10,5),
                            Rows = {
                                new TableRow(heelLabel, new TableCell(sliderHulls, true))
                                }
                        }
                    ),
                    new TableRow(
                        new TableLayout
                        {
                            Spacing=new Size(10,5),
                            Rows={
                                new TableRow(grid, layout)
                            }
                        }
                    )
                }
            };
            
            // The table and the preview start on the hull at the start angle, not on the full
            // result.
            grid.Hull = StabTempHull;
            grid.RefreshGrid();
            UpdateStabilityPreview(StabTempHull);
        }



        /// <summary>
        /// Adds the result's points, waterline curves and hull geometry to the active document,
        /// plus the design-grid curves when the hull is the current stability hull. Everything goes
        /// into one new group so it can be selected and moved together. Invalid or unset points and
        /// null or invalid curves are skipped.
        /// </summary>
        public void BakeAll(SFHull sfhull)
        {
            var doc = RhinoDoc.ActiveDoc;
            var groupId = doc.Groups.Add();

            // Each point gets its own name and object color: CG red, CB blue and CF yellow.
            if (sfhull.CG.IsValid && sfhull.CG != Point3d.Unset)
            {
                var attribs = new Rhino.DocObjects.ObjectAttributes { Name = "CG" };
                attribs.ColorSource = Rhino.DocObjects.ObjectColorSource.ColorFromObject;
                attribs.ObjectColor = System.Drawing.Color.Red;
                attribs.AddToGroup(groupId);
                doc.Objects.AddPoint(sfhull.CG, attribs);
            }
            if (sfhull.CB.IsValid && sfhull.CB != Point3d.Unset)
            {
                var attribs = new Rhino.DocObjects.ObjectAttributes { Name = "CB" };
                attribs.ColorSource = Rhino.DocObjects.ObjectColorSource.ColorFromObject;
                attribs.ObjectColor = System.Drawing.Color.Blue;
                attribs.AddToGroup(groupId);
                doc.Objects.AddPoint(sfhull.CB, attribs);
            }
            if (sfhull.CF.IsValid && sfhull.CF != Point3d.Unset)
            {
                var attribs = new Rhino.DocObjects.ObjectAttributes { Name = "CF" };
                attribs.ColorSource = Rhino.DocObjects.ObjectColorSource.ColorFromObject;
                attribs.ObjectColor = System.Drawing.Color.Yellow;
                attribs.AddToGroup(groupId);
                doc.Objects.AddPoint(sfhull.CF, attribs);
            }
            // One attribute set is shared by every waterline curve, so all of them carry the name
            // DWL and the group.
            var attribDWL = new Rhino.DocObjects.ObjectAttributes
            {
                Name = "DWL",
                ObjectColor = System.Drawing.Color.Yellow,
                ColorSource = Rhino.DocObjects.ObjectColorSource.ColorFromObject
            };
            attribDWL.AddToGroup(groupId);
            foreach (var crv in sfhull.DWL)
            {
                if (crv != null && crv.IsValid)
                {
                    doc.Objects.AddCurve(crv, attribDWL);
                }
            }
            var attribHull = new Rhino.DocObjects.ObjectAttributes();
            attribHull.AddToGroup(groupId);
            attribHull.Name = "Hull";
            // Source 0 and 1 bake the Brep and Source 2 the mesh; any other Source value adds no
            // hull geometry.
            if (sfhull.Source == 0 || sfhull.Source == 1)
            {
                if (sfhull.Hull != null)
                {
                    doc.Objects.AddBrep(sfhull.Hull, attribHull);
                }
            }
            else if (sfhull.Source == 2)
            {
                if (sfhull.HullMesh != null)
                {
                    doc.Objects.AddMesh(sfhull.HullMesh, attribHull);
                }
            }

            // Design-grid curves belong to StabTempHull, so they are baked only when the hull
            // passed in is that same object; a balance bake of BalancedHull skips them. Colors
            // come from each row's current color picker.
            if (DGSections != null && sfhull == StabTempHull)
            {
                var attribDG = new Rhino.DocObjects.ObjectAttributes();
                attribDG.Name = "DG_Sections";
                attribDG.ColorSource = Rhino.DocObjects.ObjectColorSource.ColorFromObject;
                attribDG.ObjectColor = SecExpander.ColorSelector.Value.ToSystemDrawing();
                attribDG.AddToGroup(groupId);
                foreach (var crv in DGSections)
                {
                    if (crv != null && crv.IsValid)
                    {
                        doc.Objects.AddCurve(crv, attribDG);
                    }
                }
            }
            if (DGButtocks != null && sfhull == StabTempHull)
            {
                var attribDG = new Rhino.DocObjects.ObjectAttributes();
                attribDG.Name = "DG_Buttocks";
                attribDG.ColorSource = Rhino.DocObjects.ObjectColorSource.ColorFromObject;
                attribDG.ObjectColor = ButExpander.ColorSelector.Value.ToSystemDrawing();
                attribDG.AddToGroup(groupId);
                foreach (var crv in DGButtocks)
                {
                    if (crv != null && crv.IsValid)
                    {
                        doc.Objects.AddCurve(crv, attribDG);
                    }
                }
            }
            if (DGWaterlines != null && sfhull == StabTempHull)
            {
                var attribDG = new Rhino.DocObjects.ObjectAttributes();
                attribDG.Name = "DG_Waterlines";
                attribDG.ColorSource = Rhino.DocObjects.ObjectColorSource.ColorFromObject;
                attribDG.ObjectColor = WtlExpander.ColorSelector.Value.ToSystemDrawing();
                attribDG.AddToGroup(groupId);
                foreach (var crv in DGWaterlines)
                {
                    if (crv != null && crv.IsValid)
                    {
                        doc.Objects.AddCurve(crv, attribDG);
                    }
                }
            }
            // DGDWL is baked whenever it is set, whichever hull was passed in.
            if (DGDWL != null)
            {
                var attribDG = new Rhino.DocObjects.ObjectAttributes();
                attribDG.Name = "DG_DWL";
                attribDG.ColorSource = Rhino.DocObjects.ObjectColorSource.ColorFromObject;
                attribDG.ObjectColor = Eto.Drawing.Colors.Yellow.ToSystemDrawing();
                attribDG.AddToGroup(groupId);
                foreach (var crv in DGDWL)
                {
                    if (crv != null && crv.IsValid)
                    {
                        doc.Objects.AddCurve(crv, attribDG);
                    }
                }
            }
            doc.Views.Redraw();
        }

        /// <summary>
        /// Pushes the hull and the checkbox states to the balance conduit and redraws. The CG0
        /// marker is updated only when a load case is selected and Show CG0 is ticked; otherwise
        /// the conduit keeps its last marker values and only the CG0 flag changes. A null hull is
        /// passed straight through.
        /// </summary>
        public void UpdateBalancePreview(SFHull hull)
        {
            if (Lc1 != null)
            {
                if ((bool)B_checkCG0.Checked)
                {
                    SFPlugin._BalanceConduit.CG0name = "CG0_" + Lc1.Name;
                    SFPlugin._BalanceConduit.CG0 = Lc1.CG;
                }
            }
            // The seventh flag is always false from this window; the casts take each checkbox
            // value as true or false.
            SFPlugin._BalanceConduit.DrawObjects(hull, (bool)B_checkCB.Checked, (bool)B_checkCF.Checked, (bool)B_checkCG.Checked,
                (bool)B_checkCG0.Checked, (bool)B_checkDWL.Checked, (bool)B_checkHull.Checked, false, (bool)B_checkDF.Checked);
            RhinoDoc.ActiveDoc.Views.Redraw();
        }

        /// <summary>
        /// Same as UpdateBalancePreview for the stability conduit, using Lc2 and the S_ checkboxes.
        /// </summary>
        public void UpdateStabilityPreview(SFHull hull)
        {
            if (Lc2 != null)
            {
                if ((bool)S_checkCG0.Checked)
                {
                    SFPlugin._StabilityConduit.CG0name = "CG0_" + Lc2.Name;
                    SFPlugin._StabilityConduit.CG0 = Lc2.CG;
                }
            }
            SFPlugin._StabilityConduit.DrawObjects(hull, (bool)S_checkCB.Checked, (bool)S_checkCF.Checked, (bool)S_checkCG.Checked,
                (bool)S_checkCG0.Checked, (bool)S_checkDWL.Checked, (bool)S_checkHull.Checked, false, (bool)S_checkDF.Checked);
            RhinoDoc.ActiveDoc.Views.Redraw();
        }

        /// <summary>
        /// Recomputes the design-grid curves for StabTempHull from the ticked rows and draws them,
        /// leaving everything unchanged when no row is ticked or no heel hull is chosen. An
        /// unticked row passes null; for example, with only waterlines ticked at 200 the call gets
        /// null, 200 and null for sections, waterlines and buttocks.
        /// </summary>
        public void UpdateStabilityDesignGrid()
        {
            if (SecExpander.CheckBox.Checked == false && ButExpander.CheckBox.Checked == false && WtlExpander.CheckBox.Checked == false)
                return;

            if (StabTempHull == null)
                return;

            int? NumberSections = null;
            int? NumberWaterlines = null;
            int? NumberButtocks = null;

            if (SecExpander.CheckBox.Checked == true)
                NumberSections = (int)SecExpander.Stepper.Value;
            if (ButExpander.CheckBox.Checked == true)
                NumberButtocks = (int)ButExpander.Stepper.Value;
            if (WtlExpander.CheckBox.Checked == true)
                NumberWaterlines = (int)WtlExpander.Stepper.Value;

            List<Curve> curvesSection = null;
            List<Curve> curvesButtocks = null;
            List<Curve> curvesWaterlines = null;
            // quick grid
            StabilityDesignGrid.ComputeDesignGridQuick(StabTempHull,
                NumberSections,
                NumberWaterlines,
                NumberButtocks,
                out curvesSection,
                out curvesWaterlines,
                out curvesButtocks);
            // All three lists are replaced from the outputs, including the outputs for unticked
            // rows.
            DGSections = curvesSection;
            DGButtocks = curvesButtocks;
            DGWaterlines = curvesWaterlines;
            UpdateStabilityDesignGridPreview();
        }

        /// <summary>
        /// Sends the four curve lists and their row colors to the grid conduit and redraws. When
        /// all four lists are null the conduit is cleared first, and DrawObjects is still called
        /// with the nulls.
        /// </summary>
        public void UpdateStabilityDesignGridPreview()
        {
            if (DGSections == null && DGButtocks == null && DGWaterlines == null && DGDWL == null)
                SFPlugin._StabilityGridConduit.Clear();
            SFPlugin._StabilityGridConduit.DrawObjects(DGSections, SecExpander.ColorSelector.Value.ToSystemDrawing(),
                                                            DGButtocks, ButExpander.ColorSelector.Value.ToSystemDrawing(),
                                                            DGWaterlines, WtlExpander.ColorSelector.Value.ToSystemDrawing(),
                                                            DGDWL, Eto.Drawing.Colors.Yellow.ToSystemDrawing());
            RhinoDoc.ActiveDoc.Views.Redraw();
        }


        /// <summary>
        /// Cancels the close and hides the window instead, so the same instance, its controls and
        /// its handlers come back when it is shown again. The balance and stability conduits are
        /// switched off and the grid conduit is cleared and switched off, so nothing from this
        /// window stays drawn, and IsBalStabOpen records that the window is no longer showing.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            e.Cancel = true;
            Visible = false;
            SFPlugin.IsBalStabOpen = false;
            SFPlugin._BalanceConduit.Enabled = false;
            SFPlugin._StabilityConduit.Enabled = false;
            SFPlugin._StabilityGridConduit.Clear();
            SFPlugin._StabilityGridConduit.Enabled = false;
            RhinoDoc.ActiveDoc?.Views.Redraw();
            // Cancel is already true here, so the base handlers also see the close as cancelled.
            base.OnClosing(e);
        }
    }
}
