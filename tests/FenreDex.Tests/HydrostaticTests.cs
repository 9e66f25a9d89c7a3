using Eto.Forms;
using FenreDex.PanelUI;
using Rhino;
using Rhino.Geometry;
using Xunit;

namespace FenreDex.Tests;

public class HydrostaticTests
{
    /// <summary>
    /// The grid row is found by property name. First throws if that name is not shown.
    /// </summary>
    static string Row(HydrostaticUI ui, string name) =>
        ((IEnumerable<hRecord>)ui.grid.DataStore).First(r => r.Name == name).Value;

    /// <summary>
    /// double.Parse uses the current culture.
    /// </summary>
    static double Num(HydrostaticUI ui, string name) => double.Parse(Row(ui, name));

    [Fact]
    public void UprightSectionsOnBoxGiveHandValues()
    {
        var panel = Host.StartWithBoxHull();
        panel.Click("Hydrostatic");
        var ui = SFPlugin.HydroModal;
        Assert.Equal("Sections", ui.typeRadio.SelectedKey);
        var rows = ((IEnumerable<hRecord>)ui.grid.DataStore).ToList();
        Assert.Equal(SFPlugin.MySettings.DataOutput.Hydrostatic, rows.Select(r => r.Name));
        // box 10 m x 4 m, 1 m under z = 0: V = 40 m3, WPA = 40 m2, LCB 5 m, VCB -0.5 m, BM_t = (10*4^3/12)/40
        Assert.Equal(40, Num(ui, "Vol"), 1);
        Assert.Equal("m3", rows.First(r => r.Name == "Vol").Unit);
        // The displacement is density times volume, compared to zero decimals.
        Assert.Equal(SFPlugin.MySettings.WaterDensity * 40, Num(ui, "Displ"), 0);
        Assert.Equal(40, Num(ui, "WPA"), 1);
        Assert.Equal(5, Num(ui, "LCB"), 1);
        Assert.Equal(-0.5, Num(ui, "VCB"), 1);
        Assert.Equal(1.333, Num(ui, "BM_t"), 2);
        Assert.Equal(1, Num(ui, "T"), 3);

        RhinoDoc.ActiveDoc.Views.Redraw();
        var drawn = RhinoDoc.ActiveDoc.Views.LastPipeline.Drawn;
        Assert.Contains(drawn, d => d.Method == "Draw2dText" && (string)d.Geometry == "CB");
        Assert.Contains(drawn, d => d.Method == "Draw2dText" && (string)d.Geometry == "CF");
        Assert.Contains(drawn, d => d.Method == "DrawCurve"); // DWL
        ui.CBPreview.Checked = false;
        // Unchecking redraws at once. No explicit Redraw comes before this check.
        Assert.DoesNotContain(RhinoDoc.ActiveDoc.Views.LastPipeline.Drawn, d => d.Method == "Draw2dText" && (string)d.Geometry == "CB");
    }

    [Fact]
    public void BrepModeMatchesSections()
    {
        // closed polysurfaces: the box (V 40 m3, VCB -0.5 m) and the V-prism (V 6.75 m3, VCB -0.25 m)
        foreach (var (hull, vol, vcb) in new[] { (Brep.CreateFromBox(new BoundingBox(new Point3d(0, -2000, -1000), new Point3d(10000, 2000, 1000))), 40, -0.5), (Host.VPrism(), 6.75, -0.25) })
        {
            var panel = Host.Start();
            panel.LoadHull("Closed Polysurfaces", hull);
            panel.Click("Hydrostatic");
            var ui = SFPlugin.HydroModal;
            var names = new[] { "Vol", "Displ", "WPA", "LCB", "VCB", "BM_t", "BM_l", "T" };
            var sections = names.Select(n => Num(ui, n)).ToList();
            ui.runSac.Checked = true; // SAC on sections: no immersed brep, the hull is cut; both hulls are prisms: Cp 1
            Assert.Equal(1, Num(ui, "Cp"), 2);
            Assert.Equal(new[] { "null", "null", "null" }, new[] { "Cm", "Cp_aft", "Cp_fwd" }.Select(n => Row(ui, n))); // they need the immersed brep
            ui.runSac.Checked = false;
            ui.typeRadio.SelectedKey = "Brep";
            // The "Brep" key maps to type 0.
            Assert.Equal(0, ui.type);
            for (int i = 0; i < names.Length; i++)
                Assert.Equal(sections[i], Num(ui, names[i]), Math.Abs(sections[i]) * 0.01 + 1e-6);
            Assert.Equal(vol, Num(ui, "Vol"), 2);
            Assert.Equal(vcb, Num(ui, "VCB"), 2);
        }
    }

    [Fact]
    public void CustomWaterplaneRunBakeAndAddLoadCase()
    {
        var panel = Host.StartWithBoxHull();
        panel.Click("Hydrostatic");
        var ui = SFPlugin.HydroModal;
        ui.ProExpander.Expanded = true;
        var steppers = ui.ProExpander.Children.OfType<NumericStepper>().ToList(); // draft, d1, d2, d3
        steppers[0].Value = 500; // waterplane 0.5 m higher: 1.5 m draft
        Assert.Equal("⚠ Run to update", ui.cwStatus.Text);
        Assert.False(ui.bakeBtn.Enabled);
        ui.Click("Run");
        Assert.Equal("✔ Updated", ui.cwStatus.Text);
        Assert.True(ui.bakeBtn.Enabled && ui.addLoadCaseBtn.Enabled);
        // 10 m * 4 m * 1.5 m = 60 m3.
        Assert.Equal(60, Num(ui, "Vol"), 1);
        // The CB is 0.75 m under a waterplane at z = 0.5 m, which puts it at z = -0.25 m.
        Assert.Equal(-0.25, Num(ui, "VCB"), 1); // CB 0.75 m under the new waterplane, in the hull's frame

        var doc = RhinoDoc.ActiveDoc;
        ui.Click("Bake");
        int g = Enumerable.Range(0, doc.Groups.Count).Single(i => doc.Groups.GroupName(i) == "Custom Waterplane");
        var members = doc.Groups.GroupMembers(g);
        Assert.Equal(new[] { "My hull_Custom Waterplane", "CB_Custom Waterplane", "CF_Custom Waterplane" }, members.Select(o => o.Attributes.Name));
        // The baked hull is lowered by the 500 mm rise, so its bottom goes from -1000 to -1500.
        Assert.Equal(-1500, members[0].Geometry.GetBoundingBox(true).Min.Z, 3); // the hull moved under the custom waterplane
        // That is the CB at -250 mm lowered by the same 500 mm.
        Assert.Equal(-750, members[1].PointLocation.Value.Z, 0);

        var messages = Host.AnswerMessages();
        ui.Click("Add load case");
        var lc = SFPlugin.LoadCases.Last();
        Assert.Equal("Custom Waterplane", lc.Name);
        // Weight is density * 60 m3.
        Assert.Equal(SFPlugin.MySettings.WaterDensity * 60, lc.Weight, 0);
        Assert.True(lc.CG.DistanceTo(new Point3d(5000, 0, -250)) < 1); // the CB on the hull as it stands
        Assert.Single(messages);

        // two points with drafts: aft 1 m, fore 1.5 m under the waterplane: a trimmed plane
        ui.SelectPlane.SelectedIndex = 1;
        Rhino.Input.Custom.GetPoint.Queue.Enqueue(new Point3d(0, 0, 0));
        Rhino.Input.Custom.GetPoint.Queue.Enqueue(new Point3d(10000, 0, 0));
        ui.Click("Pick Pt1");
        ui.Click("Pick Pt2");
        steppers[1].Value = 0;
        // Drafts of 1 m aft and 1.5 m fore average 1.25 m: 10 * 4 * 1.25 = 50 m3. The deeper bow
        // pushes the LCB forward of 5 m.
        steppers[2].Value = 500;
        // Changing the input disables "Add load case" until the next Run.
        Assert.False(ui.addLoadCaseBtn.Enabled);
        ui.Click("Run");
        Assert.Equal("✔ Updated", ui.cwStatus.Text);
        Assert.NotEqual(0, ui.PlanePro.Value.Normal.X, 3); // trimmed
        Assert.Equal(50, Num(ui, "Vol"), 0);
        Assert.True(Num(ui, "LCB") > 5);
    }

    [Fact]
    public void InputChecks()
    {
        var panel = Host.Start();
        var messages = Host.AnswerMessages();
        panel.Click("Hydrostatic");
        Assert.Contains("You can't use this module with a null SFHull", messages);

        // a closed box loaded as a half hull is not closed again: no hull to compute on, nothing computed
        panel = Host.Start();
        // A closed box taken as a half hull gives no closed hull, so Vol shows 0.
        panel.LoadHull("Half Stb Polysurface", Brep.CreateFromBox(new BoundingBox(new Point3d(0, -2000, -1000), new Point3d(10000, 2000, 1000))));
        Assert.Null(SFPlugin.MyHull.Hull);
        panel.Click("Hydrostatic");
        Assert.Equal(0, Num(SFPlugin.HydroModal, "Vol"));

        // a hull clear of the water: no volume, no metacentre above it
        panel = Host.Start();
        // The box sits at z 100..1100, wholly above z = 0.
        panel.LoadHull("Mesh", Host.Box(0, -2000, 100, 10000, 2000, 1100));
        panel.Click("Hydrostatic");
        Assert.Equal((0.0, 0.0), (Num(SFPlugin.HydroModal, "BM_t"), Num(SFPlugin.HydroModal, "BM_l")));

        panel = Host.StartWithBoxHull();
        panel.Click("Hydrostatic");
        var ui = SFPlugin.HydroModal;
        ui.ProExpander.Expanded = true;
        ui.SelectPlane.SelectedIndex = 1; // two points, none picked
        ui.Click("Run");
        Assert.Equal("⚠ Missing informations", ui.cwStatus.Text);
        // A cleared grid shows the text "null" in every row.
        Assert.Equal("null", Row(ui, "Vol")); // grid cleared
    }
}
