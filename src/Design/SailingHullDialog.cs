/*
 * Runs a non-modal Eto form that edits sailing hull parameters, rebuilds a half hull surface on
 * every input change and shows it in the Rhino viewport through a display conduit. Stepper and
 * slider change events lead to UpdateHull, which packs the inputs into SailingHullParameters, asks
 * SailingHullBuilder for the surface and design grid, and hands them to the conduit. Displacement
 * is computed separately, only when the form loads or the primary mouse button is released over an
 * input, by closing the surface into a solid and running its hydrostatics. The shared
 * _isInternalUpdate flag mutes change handlers while code writes control values, and Generate adds
 * the current surface to the document.
 */
using Eto.Drawing;
using Eto.Forms;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.UI;
using FenreDex.Display;
using System;
using System.Collections.Generic;

namespace FenreDex.Design
{
    /// <summary>
    /// Editing LOA, BOA or their ratio rewrites one of the other two, so the three stay consistent
    /// within each stepper's range and decimal places.
    /// </summary>
    public class SailingHullDialog : Form
    {
        // Inputs
        private NumericStepper _loaInput;
        private NumericStepper _boaInput;
        private NumericStepper _draftInput;
        private NumericStepper _freeboardInput;
        private NumericStepper _columnsInput;
        private NumericStepper _bkhInput;
        private NumericStepper _shInput;
        private NumericStepper _baInput;
        /// <summary>
        /// Holds LOA / BOA with two decimals, from 1 to 100; with the lock checked it drives BOA,
        /// otherwise it follows LOA and BOA.
        /// </summary>
        private NumericStepper _ratioInput;

        /// <summary>
        /// Sliders hold integer hundredths: a slider Value of 70 means 0.70, as GetSliderValue
        /// reads it back.
        /// </summary>
        private Slider _bpSlider;
        private Slider _chineSlider;
        private Slider _swpSlider;

        /// <summary>
        /// Each label shows its slider as 0.00 text; BindSlider refreshes it on user moves, and the
        /// constructor sets it directly when restoring parameters because the bound handler is
        /// skipped then.
        /// </summary>
        private Label _bpValueLabel;
        private Label _chineValueLabel;
        private Label _swpValueLabel;

        /// <summary>
        /// When checked, LOA edits keep the ratio and recompute BOA; when unchecked they keep BOA
        /// and recompute the ratio.
        /// </summary>
        private CheckBox _lockRatioCheck;

        /// <summary>
        /// Public so it can sit in the layout; it reads N/A until a displacement is first computed.
        /// </summary>
        public Label DisplacementLabel = new Label { Text = "Displacement: N/A", Width = 200, VerticalAlignment = VerticalAlignment.Center};


        private readonly Button _generateButton;
        private readonly Button _closeButton;

        /// <summary>
        /// UpdateHull sets its Surface, DesignGrid and Dwl, and OnClosing clears them and disables
        /// it.
        /// </summary>
        public DesignConduit Preview = new DesignConduit();

        // Output
        public NurbsSurface ResultSurface { get; private set; }

        /// <summary>
        /// Taken from the closed hull's hydrostatics; the label code treats it as kilograms.
        /// </summary>
        public double Displacement { get; private set; }
        /// <summary>
        /// Last set built by UpdateHull; OnClosing stores it on the plugin when it is non-null.
        /// </summary>
        public SailingHullParameters ResultParameters { get; private set; }

        /// <summary>
        /// Kept outside the scroll area under Generate; it receives items from the plugin's cached
        /// design list.
        /// </summary>
        public FenreDex.Adv.AdvRotatorPanel _advPanel = new(30, "panel_main")
        {
            Padding = 2,
            Cursor = Cursors.Pointer
        };

        /// <summary>
        /// Controls are created and wired first, the layout is built, and any previous parameters
        /// are restored with handlers muted; the hull itself is first built at LoadComplete.
        /// </summary>
        public SailingHullDialog(SailingHullParameters lastParameters = null)
        {
            Title = "Hull Design LITE";
            Resizable = true;
            Padding = 12;
            MinimumSize = new Size(430, 400);

            // Parents the form to the active document's main window, falling back to the main
            // Rhino window when that lookup yields null.
            Owner = RhinoEtoApp.MainWindowForDocument(RhinoDoc.ActiveDoc) ?? RhinoEtoApp.MainWindow;

            this.UseRhinoStyle();

            // The default LOA of 18000 over a ratio of 4.0 gives the default BOA of 4500, so the
            // three start consistent.
            _loaInput = CreateNumeric(1, 1000000, 100, 18000);
            _boaInput = CreateNumeric(1, 1000000, 100, 4500);
            _ratioInput = CreateNumeric(1, 100, 0.1, 4.0, 2);
            _draftInput = CreateNumeric(10, 100000, 50, 300);
            _freeboardInput = CreateNumeric(10, 100000, 50, 1220);
            // Integer stepper from 3 to 50; UpdateHull casts its value to int.
            _columnsInput = CreateNumeric(3, 50, 1, 7, 0);
            _bkhInput = CreateNumeric(-10000, 10000, 50, 0, 2);
            _shInput = CreateNumeric(-1000, 2000, 10, 50, 2);
            _baInput = CreateNumeric(-60, 60, 1, 0, 0);

            // Slider ranges are 0.50 to 0.80 for BOA position and 0.00 to 1.00 for chine and stern
            // width.
            _bpSlider = CreateSlider(0.5, 0.8, 0.7);
            _chineSlider = CreateSlider(0, 1, 0.9);
            _swpSlider = CreateSlider(0, 1, 0.85);

            _bpValueLabel = CreateValueLabel(GetSliderValue(_bpSlider));
            _chineValueLabel = CreateValueLabel(GetSliderValue(_chineSlider));
            _swpValueLabel = CreateValueLabel(GetSliderValue(_swpSlider));

            _lockRatioCheck = new CheckBox { Checked = true, Text = "🔗" };

            _generateButton = new Button { Text = "Generate", Height = 30, Width = 350};
            _generateButton.Click += OnGenerateClicked;

            _closeButton = new Button { Text = "Close", Height = 30};
            _closeButton.Click += (s, e) => this.Close();

            // Enabled early so the preview appears as soon as UpdateHull first fills the surface
            // at LoadComplete.
            Preview.Enabled = true;

            // LOA, BOA and ratio each get their own commit handler because each rewrites a
            // different partner; the other inputs only rebuild the hull.
            BindNumeric(_loaInput, OnLOACommit);
            BindNumeric(_boaInput, OnBOACommit);
            BindNumeric(_ratioInput, OnRatioCommit);
            BindNumeric(_draftInput, TriggerUpdateFromInputs);
            BindNumeric(_freeboardInput, TriggerUpdateFromInputs);
            BindNumeric(_columnsInput, TriggerUpdateFromInputs);
            BindNumeric(_bkhInput, TriggerUpdateFromInputs);
            BindNumeric(_shInput, TriggerUpdateFromInputs);
            BindNumeric(_baInput, TriggerUpdateFromInputs);

            BindSlider(_bpSlider, _bpValueLabel, TriggerUpdateFromInputs);
            BindSlider(_chineSlider, _chineValueLabel, TriggerUpdateFromInputs);
            BindSlider(_swpSlider, _swpValueLabel, TriggerUpdateFromInputs);
            // Toggling reapplies the LOA commit; for example, unchecking with LOA 18000 and BOA
            // 4500 sets the ratio to 4.00.
            _lockRatioCheck.CheckedChanged += (s, e) =>
            {
                if (_isInternalUpdate) return;

                OnLOACommit();
            };
            BuildLayout();

            // The flag is raised so that writing each control does not fire the BindNumeric and
            // BindSlider handlers, which would rebuild the hull once per field before the form is
            // shown.
            if(lastParameters != null)
            {
                _isInternalUpdate = true;
                try
                {
                    _loaInput.Value = lastParameters.LOA;
                    _boaInput.Value = lastParameters.BOA;
                    // The ratio is derived, not stored: LOA 38800 and BOA 13700 give about 2.83,
                    // and a zero BOA falls back to 1.0.
                    _ratioInput.Value = lastParameters.BOA > 0.0 ? lastParameters.LOA / lastParameters.BOA : 1.0;
                    _draftInput.Value = lastParameters.D;
                    _freeboardInput.Value = lastParameters.F;
                    _columnsInput.Value = lastParameters.Columns;
                    _bkhInput.Value = lastParameters.BKH;
                    _shInput.Value = lastParameters.SH;
                    _baInput.Value = lastParameters.Ba;

                    // Parameters store fractions while sliders store hundredths, so 0.6 becomes
                    // 60; rounding keeps a product such as 57.999... from truncating to 57.
                    _bpSlider.Value = (int)Math.Round(lastParameters.Bp * 100);
                    _bpValueLabel.Text = lastParameters.Bp.ToString("0.00");

                    // The chine slider shows 1 - C, so a stored C of 0.3 appears as 0.70 at slider
                    // position 70.
                    double chineUiValue = 1.0 - lastParameters.C;
                    _chineSlider.Value = (int)Math.Round(chineUiValue * 100);
                    _chineValueLabel.Text = chineUiValue.ToString("0.00");

                    _swpSlider.Value = (int)Math.Round(lastParameters.SWp * 100);
                    _swpValueLabel.Text = lastParameters.SWp.ToString("0.00");
                }
                finally
                {
                    _isInternalUpdate = false;
                }
            }

            // ResultSurface is null until UpdateHull runs, so displacement must be computed after
            // it.
            LoadComplete += (s, e) => 
            { 
                UpdateHull(this, EventArgs.Empty);
                CloseHullAndComputeDisplacement();
            };


            // A primary-button release over any of these controls recomputes displacement, so it
            // is refreshed when a click or drag ends rather than on every value change.
            var numericControls = new[]
            {
                _loaInput, _boaInput, _ratioInput, _draftInput, _freeboardInput,
                _columnsInput, _bkhInput, _shInput, _baInput
            };

            var sliderControls = new[]
            {
                _bpSlider, _chineSlider, _swpSlider
            };

            foreach (var ns in numericControls)
            {
                ns.MouseUp += OnAnyMouseReleased;
            }

            foreach (var s in sliderControls)
            {
                s.MouseUp += OnAnyMouseReleased;
            }
        }

        private void OnAnyMouseReleased(object sender, MouseEventArgs e)
        {
            if (e.Buttons != MouseButtons.Primary) 
                return;

            CloseHullAndComputeDisplacement();
        }

        /// <summary>
        /// Closes a Brep of the current surface into a solid through GetClosedHull and stores its
        /// displacement at the plugin's water density; with no surface, or a hull that cannot be
        /// closed, the previous Displacement and label stay unchanged.
        /// </summary>
        private void CloseHullAndComputeDisplacement()
        {
            if (ResultSurface == null) return;

            SFHull tmpHull = GetClosedHull(ResultSurface.ToBrep());
            if (tmpHull == null) return;
            tmpHull.ComputeHydroProp(0, SFPlugin.MySettings.WaterDensity);
            Displacement = tmpHull.Displ;
            UpdateDisplacementLabel();
        }

        /// <summary>
        /// Formats Displacement in the plugin's mass unit: kg as is with two decimals, t divided by
        /// 1000 and q by 100 with three, so 4500 shows as 4.500 t or 45.000 q. Any other unit
        /// string puts an error text in the label instead.
        /// </summary>
        private void UpdateDisplacementLabel()
        {
            string mass = "";
            string massUnit = "";
            double tmpMass = Displacement;
            if (SFPlugin.MySettings.Mass == "kg")
            {
                mass = $"{tmpMass:F2}";
                massUnit = "kg";
            }
            else if (SFPlugin.MySettings.Mass == "t")
            {
                mass = $"{tmpMass / 1000.0:F3}";
                massUnit = "t";
            }
            else if (SFPlugin.MySettings.Mass == "q")
            {
                mass = $"{tmpMass / 100.0:F3}";
                massUnit = "q";
            }
            else
            {
                DisplacementLabel.Text = "Displacement: Cannot determine unit";
                return;
            }

            DisplacementLabel.Text = $"Displacement: {mass} {massUnit}";
        }

        /// <summary>
        /// Same formatting with an editing suffix: UpdateHull calls this because it does not
        /// recompute displacement, so the shown value belongs to the previous hull until the next
        /// mouse release.
        /// </summary>
        private void UpdateDisplacementLabelEdit()
        {
            string mass = "";
            string massUnit = "";
            double tmpMass = Displacement;
            if (SFPlugin.MySettings.Mass == "kg")
            {
                mass = $"{tmpMass:F2}";
                massUnit = "kg";
            }
            else if (SFPlugin.MySettings.Mass == "t")
            {
                mass = $"{tmpMass / 1000.0:F3}";
                massUnit = "t";
            }
            else if (SFPlugin.MySettings.Mass == "q")
            {
                mass = $"{tmpMass / 100.0:F3}";
                massUnit = "q";
            }
            else
            {
                DisplacementLabel.Text = "Displacement: Cannot determine unit (editing...)";
                return;
            }

            DisplacementLabel.Text = $"Displacement: {mass} {massUnit} (editing...)";
        }

        /// <summary>
        /// Builds three grouped field sections inside a scroll area, with Generate and the panel
        /// pinned below it.
        /// </summary>
        private void BuildLayout()
        {
            Label FieldLabel(string text)
            {
                return new Label
                {
                    Text = text,
                    Width = 130,
                    VerticalAlignment = VerticalAlignment.Center
                };
            }

            // These widths override the 110 set by CreateNumeric.
            _loaInput.Width = 180;
            _boaInput.Width = 180;
            _ratioInput.Width = 180;
            _draftInput.Width = 180;
            _freeboardInput.Width = 180;
            _columnsInput.Width = 180;
            _bkhInput.Width = 180;
            _shInput.Width = 180;
            _baInput.Width = 180;

            _bpSlider.Width = 180;
            _chineSlider.Width = 180;
            _swpSlider.Width = 180;

            var layout = new DynamicLayout
            {
                Spacing = new Size(6, 6),
                Padding = new Padding(4)
            };

            var dimGroup = new DynamicLayout
            {
                Spacing = new Size(6, 6),
                Padding = new Padding(6)
            };
            dimGroup.AddRow(FieldLabel("LOA"), _loaInput, null);
            dimGroup.AddRow(FieldLabel("BOA"), _boaInput, null);
            dimGroup.AddRow(FieldLabel("LOA / BOA"), _ratioInput, _lockRatioCheck);
            dimGroup.AddRow(FieldLabel("Draft"), _draftInput , null);
            dimGroup.AddRow(FieldLabel("Freeboard"),  _freeboardInput , null);


            var shapeGroup = new DynamicLayout
            {
                Spacing = new Size(6, 6),
                Padding = new Padding(6)
            };
            shapeGroup.AddRow(FieldLabel("BOA Position"), _bpSlider, _bpValueLabel);
            shapeGroup.AddRow(FieldLabel("Chine"), _chineSlider, _chineValueLabel);
            shapeGroup.AddRow(FieldLabel("Stern Width % BOA"), _swpSlider, _swpValueLabel);

            var advGroup = new DynamicLayout
            {
                Spacing = new Size(6, 6),
                Padding = new Padding(6)
            };
            advGroup.AddRow(FieldLabel("Bow Knuckle Height"), _bkhInput, null);
            advGroup.AddRow(FieldLabel("Stern Height"), _shInput, null);
            advGroup.AddRow(FieldLabel("Bow Angle"), _baInput, null);
            advGroup.AddRow(FieldLabel("Columns"), _columnsInput, null);

            layout.AddRow(new GroupBox { Text = "MAIN DIMENSIONS", Content = dimGroup });
            layout.AddRow(new GroupBox { Text = "SHAPE", Content = shapeGroup });
            layout.AddRow(new GroupBox { Text = "DETAILS", Content = advGroup });

            layout.AddRow(DisplacementLabel);
            layout.AddRow();


            // --- Content scrollabile per tutto tranne Adv ---
            var content = new Scrollable
            {
                Content = layout,
                Border = BorderType.None
            };

            // --- TableLayout finale ---
            var root = new TableLayout
            {
                Spacing = new Size(5, 10),
                Rows =
                {
                    new TableRow(content) { ScaleHeight = true  },   // scrollabile
                    new TableRow(_generateButton),        // bottone Generate
                    new TableRow(_advPanel)               // Adv sempre fisso sotto
                }
            };


            // Subscribing lets the panel refresh while the dialog is open; the empty catch keeps a
            // failure here from stopping Content from being set below.
            try
            {
                // se cambiano in futuro nello stesso run della dialog
                SFPlugin.AdsCacheUpdated += OnAdsCacheUpdated;


                TryApplyCachedDesignAds();
            }
            catch  { }
            Content = root;
        }




        /// <summary>
        /// Runs for LOA edits and lock toggles. With the lock on, BOA = LOA / ratio (LOA 20000 at
        /// ratio 4.0 gives BOA 5000); with it off, ratio = LOA / BOA. A non-positive ratio is
        /// treated as 1.0.
        /// </summary>
        private void OnLOACommit()
        {
            if (_isInternalUpdate) return;

            try
            {
                // Raising the flag before writing the partner stepper stops its ValueChanged from
                // running OnBOACommit or OnRatioCommit and rebuilding a second time.
                _isInternalUpdate = true;

                double loa = _loaInput.Value;
                double boa = _boaInput.Value;
                double ratio = _ratioInput.Value;

                if (ratio <= 0) ratio = 1.0;

                if (_lockRatioCheck.Checked == true)
                {
                    boa = loa / ratio;
                    _boaInput.Value = boa;
                }
                else
                {
                    if(boa > 0)
                    {
                        ratio = loa / boa;
                        _ratioInput.Value = ratio;
                    }

                }
            }
            finally
            {
                _isInternalUpdate = false;
            }

            // The rebuild runs after the flag is cleared, since UpdateHull returns at once while
            // it is set.
            UpdateHull(this, EventArgs.Empty);
        }
        /// <summary>
        /// BOA edits recompute the ratio whatever the lock state: LOA 18000 and BOA 5000 give 3.60.
        /// </summary>
        private void OnBOACommit()
        {
            if (_isInternalUpdate) return;

            try
            {
                _isInternalUpdate = true;

                double loa = _loaInput.Value;
                double boa = _boaInput.Value;
                double ratio = _ratioInput.Value;

                if (boa <= 0) boa = 1.0;
                ratio = loa / boa;
                _ratioInput.Value = ratio;
            }
            finally
            {
                _isInternalUpdate = false;
            }

            UpdateHull(this, EventArgs.Empty);
        }
        /// <summary>
        /// Ratio edits recompute BOA from LOA: LOA 18000 at ratio 3.0 gives BOA 6000.
        /// </summary>
        private void OnRatioCommit()
        {
            if (_isInternalUpdate) return;

            try
            {
                _isInternalUpdate = true;

                double loa = _loaInput.Value;
                double ratio = _ratioInput.Value;

                if (ratio <= 0) ratio = 1.0;
                _boaInput.Value = loa / ratio;

            }
            finally
            {
                _isInternalUpdate = false;
            }

            UpdateHull(this, EventArgs.Empty);
        }

        /// <summary>
        /// Reentrancy guard read by every change handler and by UpdateHull; it is reset in finally
        /// blocks so that a throwing write cannot leave all inputs muted.
        /// </summary>
        private bool _isInternalUpdate = false;


         /// <summary>
         /// Clears and disables the conduit before redrawing so the preview disappears with the
         /// form, then resets the plugin's open-dialog state and detaches from the static event so
         /// it stops calling into this closed form.
         /// </summary>
         protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // 1) spegni subito la preview e ridisegna
            Preview.Surface = null;
            Preview.DesignGrid = null;
            Preview.Dwl = null;
            Preview.Enabled = false;
            RhinoDoc.ActiveDoc?.Views.Redraw();

            // 2) marca che la dialog non è più aperta
            SFPlugin.IsDesignHullOpen = false;
            SFPlugin.DesignHullModal = null;
            SFPlugin.AdsCacheUpdated -= OnAdsCacheUpdated;

            // Kept for later use; the constructor accepts such a set as lastParameters to restore
            // the inputs.
            if (ResultParameters != null)
            {
                SFPlugin.LastDesignParams = ResultParameters;
            }
            base.OnClosing(e);
        }


        /// <summary>
        /// A null or empty cache leaves the panel's current items untouched.
        /// </summary>
        private void TryApplyCachedDesignAds()
        {
            var ads = SFPlugin.CachedAdsDesign;
            if (ads == null || ads.Count == 0) return;

            _advPanel.SetItems(ads);
        }

        private void OnAdsCacheUpdated()
        {
            TryApplyCachedDesignAds();
        }



        // --- Helpers UI ---

        private void BindNumeric(NumericStepper control, Action onChange)
        {
            // Every stepper handler is wrapped in the reentrancy check, so writes made under the
            // flag never reach onChange.
            control.ValueChanged += (s, e) => 
            { 
                if (_isInternalUpdate) return;
                onChange(); 
            };
        }

        private void BindSlider(Slider slider, Label valueLabel, Action onChange)
        {
            // The label is updated before onChange so it matches the value being built; under the
            // flag both steps are skipped.
            slider.ValueChanged += (s, e) =>
            {
                if (_isInternalUpdate) return;
                valueLabel.Text = GetSliderValue(slider).ToString("0.00");
                onChange();
            };
        }

        /// <summary>
        /// The default of 0 decimal places makes the stepper hold whole numbers.
        /// </summary>
        private NumericStepper CreateNumeric(double min, double max, double step, double value, int decimalPlaces = 0)
        {
            return new NumericStepper
            {
                MinValue = min,
                MaxValue = max,
                Increment = step,
                DecimalPlaces = decimalPlaces,
                Value = value,
                Width = 110
            };
        }

        /// <summary>
        /// Eto sliders hold integers, so the bounds and the value are scaled by 100; the cast
        /// truncates.
        /// </summary>
        private Slider CreateSlider(double min, double max, double value)
        {
            return new Slider
            {
                MinValue = (int)(min * 100),
                MaxValue = (int)(max * 100),
                Value = (int)(value * 100),
                Width = 180,
                TickFrequency = 100
            };
        }

        private Label CreateValueLabel(double value)
        {
            return new Label
            {
                Text = value.ToString("0.00"),
                Width = 30,
                TextAlignment = TextAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center
            };
        }

        /// <summary>
        /// Reverses the scaling in CreateSlider: position 85 reads as 0.85.
        /// </summary>
        private double GetSliderValue(Slider slider)
        {
            return slider.Value / 100.0;
        }

        /// <summary>
        /// Checks the flag like BindNumeric, so direct calls are also muted during internal
        /// updates.
        /// </summary>
        private void TriggerUpdateFromInputs()
        {
            if (_isInternalUpdate) return;
            UpdateHull(this, EventArgs.Empty);
        }

        /// <summary>
        /// Reads all inputs, stores the parameter set on the plugin, rebuilds the half hull surface
        /// with its design grid and Dwl, and pushes them to the conduit before redrawing. If
        /// building throws, the error text is shown and the conduit keeps the geometry it last
        /// received.
        /// </summary>
        private void UpdateHull(object sender, EventArgs e)
        {
            if (_isInternalUpdate) return;
            try
            {
                double loa = _loaInput.Value;
                double boa = _boaInput.Value;
                double bp = GetSliderValue(_bpSlider);
                double draft = _draftInput.Value;
                double swp = GetSliderValue(_swpSlider);
                double bkh = _bkhInput.Value;
                double sh = _shInput.Value;
                double chine = GetSliderValue(_chineSlider);  // Chine = 1 - C
                double freeboard = _freeboardInput.Value;
                double ba = _baInput.Value;
                int columns = (int)_columnsInput.Value;

                ResultParameters = new SailingHullParameters
                {
                    LOA = loa,
                    BOA = boa,
                    Bp = bp,
                    D = draft,
                    SWp = swp,
                    BKH = bkh,
                    SH = sh,
                    C = 1.0 - chine,              //  Chine → inverted;
                    F = freeboard,
                    Ba = ba,
                    Columns = columns
                };


                SFPlugin.LastDesignParams = ResultParameters;

                ResultSurface = SailingHullBuilder.BuildHalfHull(ResultParameters);
                SailingHullBuilder.ComputeDesignGrid(ResultSurface, out var designGrid, out var Dwl);
                Preview.DesignGrid = designGrid;
                Preview.Dwl = Dwl;

                Preview.Surface = ResultSurface;
                UpdateDisplacementLabelEdit();
                RhinoDoc.ActiveDoc?.Views.Redraw();
            }
            catch (Exception ex)
            {
                RhinoDoc.ActiveDoc?.Views.Redraw();
                MessageBox.Show(this, ex.Message, "Errore", MessageBoxButtons.OK, MessageBoxType.Error);
            }
        }


        /// <summary>
        /// Adds a Brep of the current surface to the active document inside one undo record, so a
        /// single undo removes it; any exception is reported in a message box and the record is
        /// still closed.
        /// </summary>
        private void OnGenerateClicked(object sender, EventArgs e)
        {
            uint undoRecord = RhinoDoc.ActiveDoc.BeginUndoRecord("Generate Sailing Hull");
            try
            {
                RhinoDoc.ActiveDoc.Objects.AddBrep(ResultSurface.ToBrep());
                MessageBox.Show(this, "Sailing hull generated successfully!", "Success", MessageBoxButtons.OK);
            }
            catch
            {
                MessageBox.Show(this, "An error occurred while generating the sailing hull.", "Error", MessageBoxButtons.OK, MessageBoxType.Error);
            }
            finally
            {
                if (undoRecord > 0) RhinoDoc.ActiveDoc.EndUndoRecord(undoRecord);
            }

            RhinoDoc.ActiveDoc.Views.Redraw();
        }

        /// <summary>
        /// Pressing H closes the form and marks the key handled; every other key goes to the base
        /// handling.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Keys.H)
            {
                this.Close();
                e.Handled = true;
            }
            else
            {
                base.OnKeyDown(e); // passa gli altri tasti al comportamento normale
            }
        }


        /// <summary>
        /// Wraps the surface Brep as the half hull of a new SFHull and asks it to close the hull.
        /// The result is accepted only when the first message is empty, exactly one Brep comes back
        /// and it is solid; otherwise the second message is written to the command line and null is
        /// returned.
        /// </summary>
        private SFHull GetClosedHull(Brep brep)
        {
            SFHull hull = new()
            {
                Source = 0,
                Name = "SFHull",
                HalfHull = brep
            };
            List<Brep> breps = new() { brep };
            Brep[] joinedBreps = Brep.JoinBreps(breps, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);   //to rebuild explicit edges
            List<Brep> resultBreps = new();
            hull.CloseHull(joinedBreps[0], out resultBreps, out string mess, out string mess2);
            if (mess == "" && resultBreps.Count == 1)
            {
                if (resultBreps[0].IsSolid)
                {
                    hull.Hull = resultBreps[0];
                    return hull;
                }
                else
                {
                    RhinoApp.WriteLine(mess2);
                }
            }
            else
            {
                RhinoApp.WriteLine(mess2);
            }

            return null;

        }
    }
}
