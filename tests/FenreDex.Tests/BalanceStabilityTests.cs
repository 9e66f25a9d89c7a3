/*
 * Drives the Balance && Stability window through its buttons and modal dialogs, on box, V-prism
 * and polysurface hulls, and checks the results against closed-form hydrostatics. Each test starts
 * a fresh host and panel, adds a 30000 kg load case through the load-case dialog, runs a routine,
 * and then reads the result hulls, the output grids, the report and the baked or drawn geometry.
 * Settings such as the iteration budgets are changed on the shared settings object between runs
 * and are read by the next run.
 */
using Eto.Forms;
using FenreDex.PanelUI;
using Rhino;
using Rhino.Geometry;
using Xunit;

namespace FenreDex.Tests;

public class BalanceStabilityTests
{
    // On the panel's 10 x 4 x 2 m box hull (41000 kg at its 1 m float): opens Balance && Stability and adds through its
    // "+" (the load-case dialog) "LC30": 30000 kg, CG (cgX, 0, 0).
    private static BalStabUI OpenWithLoadCase(SFPanel panel, double cgX = 5000)
    {
        panel.Click("Balance && Stability");
        var ui = SFPlugin.BalStabModal;
        // The hook answers nested modals: the "+" button opens the load-case dialog, whose "Add"
        // opens the record dialog; the hook fills in the name, the weight (first stepper) and the
        // CG X (second stepper) and confirms, and then saves the outer dialog.
        Dialog.ModalHook = w =>
        {
            if (w is EditRecordDialog r)
            {
                r.Find<TextBox>(_ => true).Text = "LC30";
                var steppers = r.Children.OfType<NumericStepper>().ToList();
                steppers[0].Value = 30000;
                steppers[1].Value = cgX;
                r.Click("OK");
            }
            else if (w is LoadCaseDialog d) { d.Click("Add"); d.Click("Save"); }
        };
        ui.B_LoadCaseBtn.PerformClick();
        // Cleared after the click so later modals are not answered with this load case.
        Dialog.ModalHook = null;
        return ui;
    }

    private static string GridValue(GroupBox output, string name)
    {
        var grid = output.Find<SFUI_Grid>(_ => true);
        var rows = grid.DataStore.Cast<object>().ToList();
        // Rows are matched by reflecting their Name property, and column 1 holds the value as
        // text.
        int i = rows.FindIndex(r => (string)r.GetType().GetProperty("Name")!.GetValue(r)! == name);
        return (string)grid.GetCellValue(i, 1);
    }

    [Fact]
    public void BalanceSinksTheBoxToTheLoadCaseAndBakes()
    {
        var panel = Host.StartWithBoxHull();
        var ui = OpenWithLoadCase(panel, 5500);
        Assert.True(ui.runBtn1.Enabled);
        ui.Click("Run Balance");

        var hull = ui.BalancedHull;
        double rho = SFPlugin.MySettings.WaterDensity;
        // box: T = W / (rho L B); CG 500 mm forward of the upright CB trims it by tan = 500 / GM_l (KG 1000 mm)
        double t = 30000 / rho / (10 * 4) * 1000, gml = t / 2 + 10000.0 * 10000 / (12 * t) - 1000;
        Assert.True(hull.IsInBalance);
        // The allowed error is twice VolumeTolerance percent of 30000 kg, so a tolerance of 1
        // allows ±600 kg.
        Assert.Equal(30000, hull.Vol * rho / 1e9, 30000 * SFPlugin.MySettings.VolumeTolerance / 100 * 2);
        // A bow-down trim is negative, in degrees, within 0.05.
        Assert.Equal(-Math.Atan(500 / gml) * 180 / Math.PI, hull.Trim, 0.05); // bow down
        Assert.Equal(hull.CG.X, hull.CB.X, 1.0);
        Assert.Equal(30000, double.Parse(GridValue(ui.Output1, "Displ")), 30000 * 1e-3);

        string report = null;
        // Captures the text of the modal opened by Report.
        Dialog.ModalHook = w => report = w.Find<TextArea>(_ => true).Text;
        ui.Output1.Click("Report");
        Assert.Contains("Result: Success", report);

        var doc = RhinoDoc.ActiveDoc;
        ui.Output1.Click("Bake to Rhino");
        // The bake puts its objects in the newest group.
        var names = doc.Groups.GroupMembers(doc.Groups.Count - 1).Select(o => o.Attributes.Name).ToList();
        foreach (var n in new[] { "CG", "CB", "CF", "DWL", "Hull" })
            Assert.Contains(n, names);

        // a V hull with its centre of buoyancy under the CG, and a budget of one iteration that ends before the
        // volume is reached: no balanced hull
        var texts = Host.AnswerMessages();
        var vHull = Host.VPrismMesh();
        // Scaling about x = 6500 maps x 0 to -6500 and x 12000 to 17500: 24 m long with its centre
        // at 5500, under the load case's CG.
        vHull.Transform(Transform.Scale(new Point3d(6500, 0, 0), 2)); // 24 x 6 x 3 m, centre at x = 5500
        panel.LoadHull("Mesh", vHull);
        panel.Click("Balance && Stability");
        // Set after the window opens and before the run, so the balance reads a budget of one
        // iteration.
        SFPlugin.MySettings.BalanceMaxI = 1;
        ui.Click("Run Balance");
        Assert.Null(ui.BalancedHull);
        Assert.Contains("Balance routine did not converge. Hull result is null.", texts);
    }

    [Fact]
    public void StabilityComputesGzOverHeelAndShowsEachAngle()
    {
        // the same box as a closed polysurface: the quick design grid cuts breps
        var panel = Host.Start();
        panel.LoadHull("Closed Polysurfaces", Brep.CreateFromBox(new BoundingBox(new Point3d(0, -2000, -1000), new Point3d(10000, 2000, 1000))));
        var ui = OpenWithLoadCase(panel);
        ui.tabs.SelectedIndex = 1;
        // Heel runs from 0 to 30 deg and Stability is indexed by whole degrees.
        ui.S_End.Value = 30;
        int esc = RhinoApp.HostEscapeHandlerCount;
        ui.Click("Run Stability");
        Assert.Equal(esc, RhinoApp.HostEscapeHandlerCount); // the ended run no longer listens to Esc

        var res = ui.StabComputedHull;
        for (int a = 0; a <= 30; a++) Assert.NotNull(res.Stability[a]);
        // wall-sided box: GZ = sin(phi) (GM + BM/2 tan^2(phi)), T = 731.7, KB = T/2, BM = B^2/12T, KG = 1000 mm
        double t = 30000 / SFPlugin.MySettings.WaterDensity / 40 * 1000, bm = 4000.0 * 4000 / (12 * t), gm = t / 2 + bm - 1000;
        double Gz(double deg) { double p = deg * Math.PI / 180; return Math.Sin(p) * (gm + bm / 2 * Math.Pow(Math.Tan(p), 2)); }
        Assert.Equal(0, res.Stability[0].GZ, 5.0);
        Assert.Equal(Gz(10), res.Stability[10].GZ, Gz(10) * 0.01);
        Assert.Equal(Gz(20), res.Stability[20].GZ, Gz(20) * 0.01);
        // GZ still rises at 30 deg because the tan² term grows.
        Assert.True(res.Stability[30].GZ > res.Stability[20].GZ);

        var slider = ui.Output2.Find<Slider>(_ => true);
        slider.Value = 20;
        Assert.Same(res.Stability[20], ui.StabTempHull);
        // The grid shows GZ in metres and the result holds millimetres.
        Assert.Equal(res.Stability[20].GZ / 1000, double.Parse(GridValue(ui.Output2, "GZ")), 0.01); // m

        // Each checked expander draws that design-grid family cut from the heeled hull.
        ui.SecExpander.CheckBox.Checked = true;
        ui.ButExpander.CheckBox.Checked = true;
        ui.WtlExpander.CheckBox.Checked = true;
        var doc = RhinoDoc.ActiveDoc;
        doc.Views.Redraw();
        var drawn = doc.Views.LastPipeline.Drawn.Select(d => d.Geometry).ToList();
        Assert.Contains(res.Stability[20].HullMesh, drawn);
        foreach (var dg in new[] { ui.DGSections, ui.DGButtocks, ui.DGWaterlines })
            Assert.Contains(dg[0], drawn);

        ui.Output2.Click("Bake to Rhino");
        var baked = doc.Groups.GroupMembers(doc.Groups.Count - 1).First(o => o.Attributes.Name == "Hull");
        double heel = 20 * Math.PI / 180; // heeled 4 m x 2 m section: height 2000 cos + 4000 sin
        // At 20 deg: 1879 + 1368 = 3247 mm.
        Assert.Equal(2000 * Math.Cos(heel) + 4000 * Math.Sin(heel), ((Brep)baked.Geometry).GetBoundingBox(true).Diagonal.Z, 5.0);

        // the box as a mesh, with an iteration budget that ends before 30 deg: the quick grid cuts the mesh,
        // and baking an angle left without a result adds nothing
        Host.AnswerMessages();
        panel.LoadHull("Mesh", Host.Box(0, -2000, -1000, 10000, 2000, 1000));
        panel.Click("Balance && Stability");
        // Ten iterations end before 30 deg, so that angle keeps a null result.
        SFPlugin.MySettings.StabilityMaxI = 10;
        ui.Click("Run Stability");
        res = ui.StabComputedHull;
        Assert.Null(res.Stability[30]);
        slider = ui.Output2.Find<Slider>(_ => true);
        slider.Value = 1;
        Assert.Same(res.Stability[1], ui.StabTempHull);
        foreach (var dg in new[] { ui.DGSections, ui.DGButtocks, ui.DGWaterlines })
            Assert.NotEmpty(dg);
        slider.Value = 30;
        int count = doc.Objects.Count;
        ui.Output2.Click("Bake to Rhino");
        // Baking at 30 deg, which has no result, leaves the document's object count unchanged.
        Assert.Equal(count, doc.Objects.Count);
    }

    [Fact]
    public void BrepModeBalancesAndHeelsLikeSections()
    {
        var panel = Host.Start();
        panel.LoadHull("Closed Polysurfaces", Brep.CreateFromBox(new BoundingBox(new Point3d(0, -2000, -1000), new Point3d(10000, 2000, 1000))));
        var ui = OpenWithLoadCase(panel, 5500);
        ui.tabs.SelectedIndex = 1;
        ui.S_End.Value = 30;
        var runs = new List<(SFHull Balanced, SFHull Heeled)>();
        foreach (var mode in new[] { "Sections", "Brep" })
        {
            // Both tabs use the same mode, and runs[0] (Sections) is the reference for Brep.
            ui.typeRadio1.SelectedKey = ui.typeRadio2.SelectedKey = mode;
            ui.Click("Run Balance");
            ui.Click("Run Stability");
            runs.Add((ui.BalancedHull, ui.StabComputedHull));
        }
        var (hull, heeled) = runs[1];
        Assert.True(hull.IsInBalance);
        Assert.Equal(30000, hull.Vol * SFPlugin.MySettings.WaterDensity / 1e9, 30000 * SFPlugin.MySettings.VolumeTolerance / 100 * 2);
        Assert.Equal(runs[0].Balanced.Trim, hull.Trim, 0.05);
        foreach (int a in new[] { 10, 20 })
            Assert.Equal(runs[0].Heeled.Stability[a].GZ, heeled.Stability[a].GZ, Math.Abs(runs[0].Heeled.Stability[a].GZ) * 0.02);
    }

    [Fact]
    public void InputChecks()
    {
        var panel = Host.Start();
        var texts = Host.AnswerMessages();
        panel.Click("Balance && Stability");
        var ui = SFPlugin.BalStabModal;
        // Both run buttons stay disabled until a load case exists.
        Assert.False(ui.runBtn1.Enabled);
        Assert.False(ui.runBtn2.Enabled);

        OpenWithLoadCase(panel);
        ui.Click("Run Balance");
        Assert.Contains("No valid hull detected.", texts);

        panel.LoadHull("Mesh", Host.Box(0, -2000, -1000, 10000, 2000, 1000));
        // The first balance mode is refused for a mesh hull.
        ui.typeRadio1.SelectedIndex = 0;
        ui.Click("Run Balance");
        Assert.Contains("Swordfish cannot run this simulation.", texts);
    }
}
