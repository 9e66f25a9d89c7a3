/*
 * Provides the Rhino hydrostatics window: it picks a Brep or Sections computation, runs it on the
 * plugin's shared hull, fills the grid and drives the hydro display conduit. Expanding Custom
 * Waterplane switches to a manual mode where input edits only mark results stale, and Run computes
 * a moved copy of the hull that can be baked or added as a load case. State lives in SFPlugin
 * statics (MyHull, _WpConduit, _HydroConduit, LoadCases) and in three flags: isProEnabled follows
 * the expander, toUpdate marks stale custom results, runManual is true only inside RunBtn_Click.
 */
using Eto.Forms;
using Eto.Drawing;
using System;
using System.Collections.Generic;
using Rhino;
using Rhino.Geometry;
using Rhino.UI;
using FenreDex.Telemetry;

namespace FenreDex.PanelUI
{
    // Values of HydrostaticUI.type: 0 Brep, 2 Sections; Nothing: no mode selected.
    public static class ModeType
    {
        public const int Brep = 0, Nothing = 1, Sections = 2;
    }

    public class hRecord
    {
        public string? Name { get; set; }
        public string? Value { get; set; }
        public string? Unit { get; set; }
    }

    public class HydrostaticUI : Form
    {
        // General
        public CheckBox runSac;
        public RadioButtonList typeRadio;
        /// <summary>
        /// Set from the radio key to ModeType.Brep or ModeType.Sections; ModeType.Nothing is never
        /// assigned here, and any other key leaves it unchanged.
        /// </summary>
        public int type { get; set; }

        //Data grid
        public SFUI_Grid grid { get; set; }

        //PreviewGlobal
        public bool isProEnabled;
        public CheckBox CBPreview;
        public CheckBox CFPreview;
        public CheckBox SACPreview;
        public CheckBox DWLPreview; // DWL
        public Expander ProExpander;
        //Custom Waterplane
        public Plane? PlanePro { get; set; }
        public Plane CustomWpl { get; set; }
        /// <summary>
        /// Moved copy from the last successful custom Run, read by Bake, Add load case and the
        /// preview; cleared when the expander opens.
        /// </summary>
        public SFHull CustomHull { get; set; }
        public DropDown SelectPlane;
        public Label cwStatus;
        public Curve? SACcurve;
        public Button bakeBtn;
        public Button runManualBtn;
        public Button addLoadCaseBtn;
        /// <summary>
        /// True only while RunBtn_Click runs, which is the sole path into the custom computation in
        /// UpdateHydrostatics.
        /// </summary>
        private bool runManual { get; set; }
        /// <summary>
        /// Stale flag for custom results: set when waterplane inputs, the radio or the expander
        /// change, cleared only by a successful custom run.
        /// </summary>
        private bool toUpdate { get; set; }

        public HydrostaticUI()
        {
            this.UseRhinoStyle();
            Title = "Hydrostatic";
            Padding = 10;
            MinimumSize = new Size(420, 600);
            // Parents the form to the active document's main window, falling back to the
            // application's main window.
            Owner = RhinoEtoApp.MainWindowForDocument(RhinoDoc.ActiveDoc) ?? RhinoEtoApp.MainWindow;

            typeRadio = new RadioButtonList { Orientation = Orientation.Horizontal };
            runSac = new CheckBox { Text = "Compute SAC", Checked = false };
            CBPreview = new CheckBox { Text = "CB", Checked = true };
            CFPreview = new CheckBox { Text = "CF", Checked = true };
            SACPreview = new CheckBox { Text = "SAC", Checked = false };
            DWLPreview = new CheckBox { Text = "DWL", Checked = true };
            grid = new SFUI_Grid { Form = 0 };

            // custom waterplane: one point and a draft, or two / three picked points with their drafts and labels
            var wp = SFPlugin._WpConduit;
            SelectPlane = new DropDown { Items = { "1 Point", "2 Points", "3 Points" }, SelectedIndex = 0 };
            var draft = new NumericStepper { DecimalPlaces = 1, Value = 0 };
            var drafts = new[] { new NumericStepper { DecimalPlaces = 1 }, new NumericStepper { DecimalPlaces = 1 }, new NumericStepper { DecimalPlaces = 1 } };
            var labels = new[] { new TextBox { Text = "Aft" }, new TextBox { Text = "Fore" }, new TextBox { Text = "Side" } };
            var picks = new[] { new Button { Text = "Pick Pt1" }, new Button { Text = "Pick Pt2" }, new Button { Text = "Pick Pt3" } };
            cwStatus = new Label { Text = "" };
            runManualBtn = new Button { Text = "Run" };
            bakeBtn = new Button { Text = "Bake", Enabled = false };
            addLoadCaseBtn = new Button { Text = "Add load case", Enabled = false };

            // Copies the four draft values and three labels into the conduit at once, marks
            // results stale, which disables Bake and Add load case and clears the grid, then
            // rebuilds PlanePro and redraws; it never runs the custom computation itself.
            EventHandler<EventArgs> customChanged = (s, e) =>
            {
                wp.draft = draft.Value;
                wp.d1 = drafts[0].Value; wp.d2 = drafts[1].Value; wp.d3 = drafts[2].Value;
                wp.t1 = labels[0].Text; wp.t2 = labels[1].Text; wp.t3 = labels[2].Text;
                toUpdate = true;
                EnableCustomBake();
                RefreshWPCustom();
            };
            for (int i = 0; i < 3; i++)
            {
                // Per-iteration copy for the closures: capturing i directly would make every
                // button see its final value 3, prompting for point 4 and storing into Pt3.
                int k = i;
                picks[k].Click += (s, e) =>
                {
                    Visible = false; // hide while picking
                    var gp = new Rhino.Input.Custom.GetPoint();
                    gp.SetCommandPrompt($"Pick waterplane point {k + 1}");
                    // Get blocks until the user picks or cancels; the form is shown again before
                    // the result is checked, so a cancel still restores it.
                    gp.Get();
                    Visible = true;
                    BringToFront();
                    // On cancel or failure the point keeps its value and nothing is marked stale.
                    if (gp.CommandResult() != Rhino.Commands.Result.Success) return;
                    if (k == 0) wp.Pt1 = gp.Point(); else if (k == 1) wp.Pt2 = gp.Point(); else wp.Pt3 = gp.Point();
                    customChanged(s, e);
                };
                drafts[k].ValueChanged += customChanged;
                labels[k].TextChanged += customChanged;
            }
            draft.ValueChanged += customChanged;
            // Switching between 1, 2 and 3 points goes through the same handler, so
            // RefreshWPCustom picks the matching DrawFrom method.
            SelectPlane.SelectedIndexChanged += customChanged;

            var custom = new DynamicLayout { Spacing = new Size(5, 5), Padding = 5 };
            custom.AddRow(new Label { Text = "Waterplane from" }, SelectPlane);
            custom.AddRow(new Label { Text = "Draft (1 point)" }, draft);
            for (int i = 0; i < 3; i++)
                custom.AddRow(picks[i], drafts[i], labels[i]);
            custom.AddRow(runManualBtn, bakeBtn, addLoadCaseBtn);
            custom.AddRow(cwStatus);
            ProExpander = new Expander { Header = new Label { Text = "Custom Waterplane" }, Content = custom, Expanded = false };

            var layout = new DynamicLayout { Spacing = new Size(5, 5) };
            layout.AddRow(typeRadio);
            layout.AddRow(runSac);
            layout.AddRow(new StackLayout { Orientation = Orientation.Horizontal, Spacing = 10, Items = { CBPreview, CFPreview, SACPreview, DWLPreview } });
            layout.AddRow(ProExpander);
            layout.AddRow(grid);
            Content = layout;

            ProExpander.ExpandedChanged += ProExpander_Expanded;
            addLoadCaseBtn.Click += AddLoadCaseBtn_Click;
            runManualBtn.Click += RunBtn_Click;
            bakeBtn.Click += BakeBtn_Click;
            typeRadio.SelectedIndexChanged += typeRadio_SelectedIndexChanged;
            runSac.CheckedChanged += runSac_CheckedChanged;
            CBPreview.CheckedChanged += CBPreview_CheckedChanged;
            CFPreview.CheckedChanged += CFPreview_CheckedChanged;
            SACPreview.CheckedChanged += SACPreview_CheckedChanged;
            DWLPreview.CheckedChanged += DWLPreview_CheckedChanged;
        }

        /// <summary>
        /// Reflects toUpdate in the custom controls: stale disables Bake and Add load case, shows a
        /// red warning and blanks preview and grid; fresh enables both buttons with a green status,
        /// so call it after changing toUpdate.
        /// </summary>
        public void EnableCustomBake()
        {
            if (toUpdate)
            {
                addLoadCaseBtn.Enabled = false;
                bakeBtn.Enabled = false;
                cwStatus.Text = "⚠ Run to update";
                cwStatus.TextColor = Colors.Red;
                ClearPreviewAndData();
            }
            else
            {
                addLoadCaseBtn.Enabled = true;
                bakeBtn.Enabled = true;
                cwStatus.Text = "✔ Updated";
                cwStatus.TextColor = Colors.Green;
            }
        }

        /// <summary>
        /// Rebuilds PlanePro with the DrawFrom method matching the chosen point count; with no
        /// selection (index -1) PlanePro keeps its previous value, and in custom mode the
        /// UpdateHydrostatics call computes nothing unless runManual is set.
        /// </summary>
        public void RefreshWPCustom()
        {
            if (SelectPlane.SelectedIndex == 0)
                PlanePro = SFPlugin._WpConduit.DrawFrom1pt();
            else if (SelectPlane.SelectedIndex == 1)
                PlanePro = SFPlugin._WpConduit.DrawFrom2pt();
            else if (SelectPlane.SelectedIndex == 2)
                PlanePro = SFPlugin._WpConduit.DrawFrom3pt();

            // update the display with a custom waterplane
            UpdateHydrostatics();
            RhinoDoc.ActiveDoc.Views.Redraw();
        }

        /// <summary>
        /// Passes a null hull with the current toggle states to the conduit, then empties the grid.
        /// </summary>
        public void ClearPreviewAndData()
        {
            SFPlugin._HydroConduit.DrawObjects(null, CBPreview.Checked.Value, CFPreview.Checked.Value, false, false, DWLPreview.Checked.Value, false, SACPreview.Checked.Value, false);
            grid.Hull = null;
            grid.RefreshGrid();
        }

        /// <summary>
        /// With no hull it empties the grid and logs an error; in standard mode it computes on
        /// MyHull in place; in custom mode it computes only while runManual is set, and then on a
        /// moved duplicate.
        /// </summary>
        public void UpdateHydrostatics()
        {
            if (SFPlugin.MyHull == null)
            {
                grid.Hull = SFPlugin.MyHull;
                grid.RefreshGrid();
                RhinoApp.WriteLine("*** SWORDFISH ERROR: From Hydrostatic Form, you can't calculate hydrostatic with a null SFHull.");
                return;
            }
            
            if (isProEnabled == false)
            {
                // Sections mode needs hydro sections, so they are built once when the hull has
                // none and reused afterwards.
                if (typeRadio.SelectedKey == "Sections" && SFPlugin.MyHull.HydroSections.Count == 0)
                    SFPlugin.MyHull.CreateHydroSections(1, SFPlugin.MySettings.SectionQualityNumber, SFPlugin.DynamicDisplay, null, false);

                // The mode comes from SFPlugin.HydroModal.type, not this form's type field, so the
                // radio drives it only when HydroModal is this form.
                SFPlugin.MyHull.ComputeHydroProp(SFPlugin.HydroModal.type, SFPlugin.MySettings.WaterDensity);

                SFPlugin.MyHull.ComputeSecondaryHydroProp(runSac.Checked.Value, SFPlugin.MySettings.WaterDensity);

                grid.Hull = SFPlugin.MyHull;
                grid.RefreshGrid();

                SFPlugin.HydroModal.UpdateHydroPreview();
                return;
            }

            if (runManual)
            {
                if (PlanePro != null)
                {
                    UsageLogManager.AddEvent("Run Hydro Custom Waterplane", new Dictionary<string, string>() {
                        { "type" ,SelectPlane.SelectedKey } //Logging Run Hydro Custom Waterplane 
                    });

                    // A duplicate is used so MyHull stays in model position; PlaneToPlane maps
                    // PlanePro onto world XY, e.g. a plane through (0,0,1.2) with axes parallel to
                    // world moves the copy down by 1.2.
                    SFHull tempHull = SFPlugin.MyHull.DuplicateSFHull(true);
                    var xform = Transform.PlaneToPlane(PlanePro.Value, Plane.WorldXY);

                    tempHull.TransformGeo(xform, true);
                    // If the copy has no sections they are built after the transform, in its moved
                    // position.
                    if (typeRadio.SelectedKey == "Sections" && tempHull.HydroSections.Count == 0)
                        tempHull.CreateHydroSections(1, SFPlugin.MySettings.SectionQualityNumber, SFPlugin.DynamicDisplay, null, false);

                    tempHull.ComputeHydroProp(SFPlugin.HydroModal.type, SFPlugin.MySettings.WaterDensity);

                    tempHull.ComputeSecondaryHydroProp(runSac.Checked.Value, SFPlugin.MySettings.WaterDensity);

                    grid.Hull = tempHull;
                    grid.RefreshGrid();

                    CustomHull = tempHull;

                    SFPlugin.HydroModal.UpdateHydroPreview();

                    // A successful run clears the stale flag, which re-enables Bake and Add load
                    // case.
                    toUpdate = false;
                    EnableCustomBake();
                }
                else
                {
                    // Without a plane the grid is emptied and the status turns red; toUpdate is
                    // left as it was.
                    grid.Hull = null;
                    grid.RefreshGrid();

                    cwStatus.Text = "⚠ Missing informations";
                    cwStatus.TextColor = Colors.Red;
                }
                    
            }
        }

        /// <summary>
        /// For Source 0 or 1 it offers Brep and Sections with Sections chosen and SAC allowed; any
        /// other source offers Sections only and turns SAC off, and with no hull it shows an error
        /// instead.
        /// </summary>
        public void UpdateFormLayout()
        {
            if (SFPlugin.MyHull == null)
            {
                MessageBox.Show("You can't use this module with a null SFHull", MessageBoxType.Error);
                this.BringToFront();
                return;
            }

            // if my hull is not source semi (brep, sections)
            if (SFPlugin.MyHull.Source == 0 || SFPlugin.MyHull.Source == 1)
            {
                typeRadio.Items.Clear();
                typeRadio.Items.Add("Brep");
                typeRadio.Items.Add("Sections");
                typeRadio.SelectedKey = "Sections";

                runSac.Enabled = true;
                SACPreview.Enabled = true;
                runSac.Checked = false;
                SACPreview.Checked = false;

            }
            else
            {
                runSac.Checked = false;
                SACPreview.Checked = false;
                runSac.Enabled = false;
                SACPreview.Enabled = false;
                typeRadio.Items.Clear();
                typeRadio.Items.Add("Sections");
                typeRadio.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Same radio items as UpdateFormLayout but silent; with no hull both options are offered
        /// with Sections (index 1) selected, and SAC controls are not touched.
        /// </summary>
        public void RefreshTypeRadio()
        {
            typeRadio.Items.Clear();
            if (SFPlugin.MyHull == null)
            {
                typeRadio.Items.Add("Brep");
                typeRadio.Items.Add("Sections");
                typeRadio.SelectedIndex = 1;
            }
            else if (SFPlugin.MyHull.Source == 0 || SFPlugin.MyHull.Source == 1)
            {
                typeRadio.Items.Add("Brep");
                typeRadio.Items.Add("Sections");
                typeRadio.SelectedIndex = 1;
            }
            else
            {
                typeRadio.Items.Add("Sections");
                typeRadio.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Custom mode with a result draws CustomHull back at PlanePro; custom mode without one
        /// draws no hull; standard mode draws MyHull, and the SAC toggle reaches only the
        /// DrawObjects calls.
        /// </summary>
        public void UpdateHydroPreview()
        {
            if (isProEnabled && CustomHull != null && PlanePro != null)
            {
                SFPlugin._HydroConduit.DrawTransformedObject(CustomHull, PlanePro.Value, CBPreview.Checked.Value, CFPreview.Checked.Value, DWLPreview.Checked.Value);
            }
            else if (isProEnabled)
            {
                SFPlugin._HydroConduit.DrawObjects(null, CBPreview.Checked.Value, CFPreview.Checked.Value, false, false, DWLPreview.Checked.Value, false, SACPreview.Checked.Value, false);
                
            }
            else if (!isProEnabled)
            {
                SFPlugin._HydroConduit.DrawObjects(SFPlugin.MyHull, CBPreview.Checked.Value, CFPreview.Checked.Value, false, false, DWLPreview.Checked.Value, false, SACPreview.Checked.Value, false);
            }
            
                
            RhinoDoc.ActiveDoc.Views.Redraw();
        }

        #region Events
        /// <summary>
        /// Closing is cancelled and the form only hidden, so the same instance and its inputs
        /// survive to be shown again; collapsing the expander can raise ProExpander_Expanded and
        /// leave custom mode.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
            this.Visible = false;
            SFPlugin.IsHydroUIOpen = false;
            SFPlugin._HydroConduit.Enabled = false;
            SFPlugin._WpConduit.Enabled = false;
            ProExpander.Expanded = false;

            RhinoDoc.ActiveDoc.Views.Redraw();
            base.OnClosing(e);
        }

        /// <summary>
        /// Opening turns SAC off, so custom runs pass false for it, drops any old CustomHull and
        /// shows the waterplane; closing marks results stale, clears them and recomputes standard
        /// hydrostatics on MyHull.
        /// </summary>
        private void ProExpander_Expanded(object s, EventArgs e)
        {
            isProEnabled = ProExpander.Expanded;

            if (ProExpander.Expanded)
            {
                Title = "Hydrostatic - Custom Waterplane";
                runSac.Checked = false;
                runSac.Enabled = false;
                SACPreview.Checked = false;
                SACPreview.Enabled = false;
                CustomHull = null;
                SFPlugin._WpConduit.Enabled = true;
            }
            else
            {
                toUpdate = true;
                EnableCustomBake();
                ClearPreviewAndData();
                Title = "Hydrostatic";
                runSac.Enabled = true;
                SACPreview.Enabled = true;
                SFPlugin._WpConduit.Enabled = false;

                UpdateHydrostatics();
            }

            // Runs in both directions so plane and preview match the new mode; in custom mode
            // nothing is recomputed until Run.
            RefreshWPCustom();
            UpdateHydroPreview();
        }
        private void AddLoadCaseBtn_Click(object s, EventArgs e)
        {
            if (CustomHull == null)
                return;

            RhinoDoc.ActiveDoc.Views.Redraw();

            string loadCaseName = "Custom Waterplane";
            // CB lies in the copy's moved frame; mapping world XY back to PlanePro undoes the
            // run's transform, so the CG sits at the buoyancy centre in model position, with the
            // displacement as weight.
            Point3d cg = CustomHull.CB;
            cg.Transform(Transform.PlaneToPlane(Plane.WorldXY, PlanePro.Value));

            SFLoadCase loadCase = new()
            {
                Name = loadCaseName,
                Weight = CustomHull.Displ,
                CG = cg
            };

            // Each click appends another case with the same name; nothing checks for an existing
            // one.
            SFPlugin.LoadCases.Add(loadCase);

            // The displacement is rounded to three decimals with a kg suffix, e.g. 1234.56789
            // shows as 1234.568kg.
            MessageBox.Show(this,
                "Added Load Case:\n- Name: Custom Water Plane\n- Weight: " + Math.Round(CustomHull.Displ, 3).ToString() + "kg\n",
                MessageBoxType.Information
            );
        }

        /// <summary>
        /// The flag is raised only around these two calls, so the custom branch of
        /// UpdateHydrostatics runs on this button and not on each input edit.
        /// </summary>
        private void RunBtn_Click(object s, EventArgs e)
        {
            runManual = true;
            UpdateHydrostatics();
            UpdateHydroPreview();
            runManual = false;
        }
        private void BakeBtn_Click(object s, EventArgs e)
        {
            if (CustomHull == null)
                return;
            var groupIdx = RhinoDoc.ActiveDoc.Groups.Add("Custom Waterplane");
            List<Guid> objs = new();
            var att = new Rhino.DocObjects.ObjectAttributes();
            string nameHull = CustomHull.Name;
            // An unnamed hull gives the object name My hull_Custom Waterplane.
            if (String.IsNullOrEmpty(nameHull))
                nameHull = "My hull";
            att.Name = nameHull + "_Custom Waterplane";

            // MyHull.Source picks the geometry: 0 the half hull, 1 the full hull, 2 the mesh;
            // other sources or missing geometry add no hull object, and the copy stays in its
            // moved frame, unlike the load case CG.
            if (SFPlugin.MyHull.Source == 0 && CustomHull.HalfHull != null)
            {
                var hullId = RhinoDoc.ActiveDoc.Objects.Add(CustomHull.HalfHull, att);
                objs.Add(hullId);
            }
            else if (SFPlugin.MyHull.Source == 1 && CustomHull.Hull != null)
            {
                var hullId = RhinoDoc.ActiveDoc.Objects.Add(CustomHull.Hull, att);
                objs.Add(hullId);
            }
            else if (SFPlugin.MyHull.Source == 2 && CustomHull.HullMesh != null)
            {
                var hullId = RhinoDoc.ActiveDoc.Objects.Add(CustomHull.HullMesh, att);
                objs.Add(hullId);
            }

            RhinoDoc.ActiveDoc.Groups.AddToGroup(groupIdx, objs);

            // CB and CF are added in separate try blocks, so a failure on one still lets the other
            // be baked; exceptions are dropped.
            try
            {
                var attCB = new Rhino.DocObjects.ObjectAttributes();
                attCB.Name = "CB_Custom Waterplane";
                var cbId = RhinoDoc.ActiveDoc.Objects.AddPoint(CustomHull.CB, attCB);
                RhinoDoc.ActiveDoc.Groups.AddToGroup(groupIdx, cbId);
            }
            catch { }

            try
            {
                var attCF = new Rhino.DocObjects.ObjectAttributes();
                attCF.Name = "CF_Custom Waterplane";
                var cfId = RhinoDoc.ActiveDoc.Objects.AddPoint(CustomHull.CF, attCF);
                RhinoDoc.ActiveDoc.Groups.AddToGroup(groupIdx, cfId);
            }
            catch { }

            RhinoDoc.ActiveDoc.Views.Redraw();
        }
        private void typeRadio_SelectedIndexChanged(object s, EventArgs e)
        {
            if (SFPlugin.MyHull == null)
                return;
            // The list is empty between Items.Clear and the re-adds in UpdateFormLayout and
            // RefreshTypeRadio; returning avoids computing on a half-built radio.
            if (typeRadio.Items.Count == 0)
                return;

            if (typeRadio.SelectedKey == "Brep")
                type = ModeType.Brep;
            else if (typeRadio.SelectedKey == "Sections")
                type = ModeType.Sections;

            if (SFPlugin.MyHull != null)
                UpdateHydrostatics();

            // In custom mode the recompute above does nothing without Run, so the old custom
            // result is marked stale instead.
            if (isProEnabled)
            {
                toUpdate = true;
                EnableCustomBake();
            }

            UpdateHydroPreview();
        }
        private void runSac_CheckedChanged(object s, EventArgs e)
        {
            // Ticking SAC also ticks and enables the SAC preview, unticking clears and disables
            // it; SAC values are recomputed only when the hull has Hull geometry.
            if (runSac.Checked.Value == true)
            {
                SACPreview.Enabled = true;
                SACPreview.Checked = true;

                if (SFPlugin.MyHull != null)
                {
                    if (SFPlugin.MyHull.Hull != null)
                    {
                        SFPlugin.MyHull.ComputeSecondaryHydroProp(true, SFPlugin.MySettings.WaterDensity);
                        UpdateHydroPreview();
                    }
                }



            }
            else
            {
                SACPreview.Enabled = false;
                SACPreview.Checked = false;
                if (SFPlugin.MyHull != null)
                {
                    if (SFPlugin.MyHull.Hull != null)
                    {
                        SFPlugin.MyHull.ComputeSecondaryHydroProp(false, SFPlugin.MySettings.WaterDensity);
                        UpdateHydroPreview();
                    }
                }
            }

            // runManual is true only inside RunBtn_Click, so this marks results stale only when
            // the toggle changes during a run.
            if (runManual)
            {
                toUpdate = true;
                EnableCustomBake();
            }

            grid.Hull = SFPlugin.MyHull;
            grid.RefreshGrid();
        }
        /// <summary>
        /// The preview toggles only redraw; each draw reads the checkboxes' current state.
        /// </summary>
        private void CBPreview_CheckedChanged(object s, EventArgs e)
        {
            UpdateHydroPreview();
        }
        private void CFPreview_CheckedChanged(object s, EventArgs e)
        {
            UpdateHydroPreview();
        }
        private void SACPreview_CheckedChanged(object s, EventArgs e)
        {
            UpdateHydroPreview();
        }
        private void DWLPreview_CheckedChanged(object s, EventArgs e)
        {
            UpdateHydroPreview();
        }
        #endregion
    }
}
