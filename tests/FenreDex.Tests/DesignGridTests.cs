using Eto.Forms;
using FenreDex.PanelUI;
using Rhino;
using Rhino.Geometry;
using Xunit;

namespace FenreDex.Tests;

public class DesignGridTests
{
    /// <summary>
    /// Column 1 holds the position text, and column 3 of each row holds its DesignGridPlane.
    /// </summary>
    static string[] Positions(DesignGridUI.DGBox box) =>
        Enumerable.Range(0, ((List<object[]>)box.grid.DataStore).Count).Select(i => (string)box.grid.GetCellValue(i, 1)).ToArray();

    static DesignGridPlane Plane(DesignGridUI.DGBox box, int row) => (DesignGridPlane)((List<object[]>)box.grid.DataStore)[row][3];

    [Fact]
    public void DesignGridDrawsListsBakesAndCombs()
    {
        var panel = Host.StartWithBoxHull();
        panel.Click("Design Grid");
        var ui = SFPlugin.DesignGridModal;
        ui.boxBut.dType.SelectedIndex = 1;
        ui.boxWat.dType.SelectedIndex = 1;
        ui.boxWat.numDouble.Value = 400;
        // Read before the delayed refresh, so the list still holds the earlier spacing.
        Assert.Equal(new[] { "-0.5", "0.5" }, Positions(ui.boxWat));
        // The lists refresh about 1 s after an edit, so the wait must be longer than that before
        // the iteration runs the update.
        Thread.Sleep(1100);
        Application.Instance.RunIteration();

        // positions in metres (Settings): 10 sections by number over the 10 m box, 500 mm buttocks, 400 mm waterlines, DWL at 0
        Assert.Equal(Enumerable.Range(0, 12).Select(k => Math.Round(k * 10.0 / 11, 3).ToString()), Positions(ui.boxSec));
        Assert.Equal(new[] { "-1.5", "-1", "-0.5", "0", "0.5", "1", "1.5" }, Positions(ui.boxBut));
        // Zero is left out because the DWL is listed on its own. The next step, 1.2 m, falls
        // outside the 2 m depth.
        Assert.Equal(new[] { "-0.8", "-0.4", "0.4", "0.8" }, Positions(ui.boxWat));
        Assert.Equal(new[] { "0" }, Positions(ui.boxDwl));

        // each plane's curve is the box's cut: section 4 m x 2 m, buttock 10 m x 2 m, waterline and DWL 10 m x 4 m
        Assert.Equal(12000, Plane(ui.boxSec, 1).Curves.Single().GetLength(), 3);
        Assert.Equal(24000, Plane(ui.boxBut, 4).Curves.Single().GetLength(), 3);
        Assert.Equal(28000, Plane(ui.boxWat, 2).Curves.Single().GetLength(), 3);
        Assert.Equal(28000, Plane(ui.boxDwl, 0).Curves.Single().GetLength(), 3);
        Assert.Equal(SFPlugin.MyHull.Sections.Sum(p => p.Curves.Count), SFPlugin.DispSections.Curves.Count);
        Assert.Equal(7, SFPlugin.DispButtocks.Curves.Count);
        Assert.Equal(4, SFPlugin.DispWaterlines.Curves.Count);
        Assert.Same(Plane(ui.boxDwl, 0).Curves[0], SFPlugin.DispDWL.Curves.Single().Curve);

        // Bake: that plane's curve goes to the document
        var doc = RhinoDoc.ActiveDoc;
        int before = doc.Objects.Count();
        // The last column is the bake button. Row 1 is the station at 0.909 m.
        ui.boxSec.grid.PerformCellClick(1, ui.boxSec.grid.Columns.Count - 1);
        var baked = doc.Objects.Skip(before).Single().Geometry as Curve;
        Assert.Equal(10000.0 / 11, baked.GetBoundingBox(true).Min.X, 3);

        // Curvature: one comb, a hair at each inner sample, and the line through the tips
        doc.Views.Redraw();
        int drawn = doc.Views.LastPipeline.Drawn.Count(d => d.Method == "DrawCurve");
        // Column 2 switches on the curvature comb for that plane.
        ui.boxSec.grid.EditCell(1, 2, true);
        var comb = SFPlugin.CurvatureGraph.Items.Single();
        Assert.Equal(12000, comb.Curve.GetLength(), 3);
        Assert.Equal(48, comb.Hairs.Count); // closed curve: 50 samples, ends excluded
        Assert.Contains(comb.Hairs, h => h.Length > 1);
        doc.Views.Redraw();
        // 48 hairs plus the line through their tips make 49 more curves.
        Assert.Equal(drawn + 49, doc.Views.LastPipeline.Drawn.Count(d => d.Method == "DrawCurve"));

        ui.boxWat.numDouble.Value = 333.3; // a spacing with decimals is kept as it is
        Thread.Sleep(1100);
        Application.Instance.RunIteration();
        // 3 * 333.3 = 999.9 mm lies inside the 1 m half-depth and shows as "1".
        Assert.Equal(new[] { "-1", "-0.667", "-0.333", "0.333", "0.667", "1" }, Positions(ui.boxWat));
    }

    [Fact]
    public void SidesOfClosedHullsAreTheirHalves()
    {
        foreach (var (mode, hull) in new (string, GeometryBase)[] { ("Mesh", Host.VPrismMesh()), ("Closed Polysurfaces", Host.VPrism()) })
        {
            var panel = Host.Start();
            panel.LoadHull(mode, hull);
            panel.Click("Design Grid");
            var ui = SFPlugin.DesignGridModal;
            var boxes = new[] { ui.boxSec, ui.boxWat, ui.boxDwl };
            // Sections and waterlines use row 5, and the DWL box uses row 0.
            var full = boxes.Select(b => Plane(b, b == ui.boxDwl ? 0 : 5).Curves.Max(c => c.GetLength())).ToArray(); // the full DWL has a spur too
            foreach (var (side, sign) in new[] { ("Starboard", -1), ("Port", 1) })
            {
                // each curve is the side's half of the full one: y <= 0 (starboard) or y >= 0 (port)
                foreach (var b in boxes) b.dropdown.SelectedKey = side;
                // The buttocks box is not in boxes, so it is switched on its own.
                ui.boxBut.dropdown.SelectedKey = side; // the side's buttocks run the whole length
                Assert.All(SFPlugin.MyHull.Buttocks.SelectMany(p => p.Curves), c => Assert.Equal(12000, c.GetBoundingBox(true).Diagonal.X, 3));
                Assert.All(SFPlugin.MyHull.Buttocks, p => Assert.True(p.Position * sign >= 0));
                for (int k = 0; k < 3; k++)
                {
                    var half = Plane(boxes[k], k == 2 ? 0 : 5).Curves.Single();
                    var box = half.GetBoundingBox(true);
                    Assert.Equal(full[k] / 2, half.GetLength(), 3);
                    // The half ends on y = 0, and its centre lies on the chosen side.
                    Assert.Equal((0, sign), (Math.Round(sign < 0 ? box.Max.Y : box.Min.Y, 6), Math.Sign(box.Center.Y)));
                }
                var sec = Plane(ui.boxSec, 5);
                var c = sec.Curves.Single(); // from the centreplane at the deck to the keel
                // The V prism's deck is at z = 750 and its keel at -750.
                Assert.True(c.PointAtStart.DistanceTo(new Point3d(sec.Plane.Origin.X, 0, 750)) < 1e-6 && c.PointAtEnd.DistanceTo(new Point3d(sec.Plane.Origin.X, 0, -750)) < 1e-6);
                Assert.Contains(SFPlugin.DispSections.Curves, d => d.Curve == c);
                ui.boxSec.grid.PerformCellClick(5, ui.boxSec.grid.Columns.Count - 1); // Bake
                Assert.Equal(c.GetLength(), ((Curve)RhinoDoc.ActiveDoc.Objects.Last().Geometry).GetLength(), 6);
            }
            // split: port on the aft planes and starboard forward of midship, the other way round inverted
            foreach (var (split, aft) in new[] { ("Split at Midship", 1), ("Split Inverse", -1) })
            {
                ui.boxSec.dropdown.SelectedKey = split;
                // Row 1 is aft and row 10 is forward of midship, so their sides are opposite.
                Assert.Equal((aft, -aft), (Math.Sign(Plane(ui.boxSec, 1).Curves.Single().GetBoundingBox(true).Center.Y), Math.Sign(Plane(ui.boxSec, 10).Curves.Single().GetBoundingBox(true).Center.Y)));
            }
        }
    }

    [Fact]
    public void LinesplanSheetAndInPlace()
    {
        var panel = Host.StartWithBoxHull();
        panel.Click("Design Grid");
        var ui = SFPlugin.DesignGridModal;
        var doc = RhinoDoc.ActiveDoc;
        // Only the buttock layers are expected to stay empty.
        ui.boxBut.enable.Checked = false; // a disabled group is left out
        var layerBox = ui.Find<TextBox>(t => true);
        // The sheet draws each plane in two views, the in-place run in one.
        foreach (var (button, name, views) in new[] { ("Generate Linesplan Sheet", "Sheet", 2), ("Generate Linesplan In Place", "InPlace", 1) })
        {
            layerBox.Text = name;
            int objects = doc.Objects.Count(), groups = doc.Groups.Count;
            ui.Click(button);
            foreach (var sub in new[] { "Edges", "Sections", "Buttocks", "Waterlines", "DWL", "Silhouettes", "Support lines" })
                Assert.True(doc.Layers.FindByFullPath(name + "::" + sub, -1) > 0, sub);
            Assert.Equal(System.Drawing.Color.Red.ToArgb(), doc.Layers[doc.Layers.FindByFullPath(name + "::Sections", -1)].Color.ToArgb());
            Assert.Equal(name, doc.Layers[doc.Layers.CurrentLayerIndex].Name);
            var added = doc.Objects.Skip(objects).ToList();
            Assert.DoesNotContain(added, o => doc.Layers.FullPath(doc.Layers[o.Attributes.LayerIndex]).StartsWith(name + "::Buttocks"));
            // one dot per view and plane, with the plane's tag: 12 sections and 12 waterlines by number, the DWL
            Assert.Equal(views * 25, added.Count(o => o.DotText != null));
            // FR_+909 is the section at 909 mm (10000 / 11).
            Assert.Equal(views, added.Count(o => o.DotText == "FR_+909"));
            Assert.Equal(views, added.Count(o => o.DotText == "DWL_0"));
            var fr = doc.Layers.FindByFullPath(name + "::Sections::FR_+909", -1);
            Assert.Contains(added, o => o.Attributes.LayerIndex == fr && o.Geometry is Curve);
            Assert.True(doc.Groups.Count > groups);
            // the box's outlines in plan, profile and body plan: 10 x 4, 10 x 2 and 4 x 2 m
            var silhouettes = doc.Layers.FindByFullPath(name + "::Silhouettes", -1);
            // Areas in mm2: 4 x 2 m = 8e6, 10 x 2 m = 20e6, 10 x 4 m = 40e6.
            Assert.Equal(new[] { 8e6, 20e6, 40e6 }, added.Where(o => o.Attributes.LayerIndex == silhouettes)
                .Select(o => Math.Round(AreaMassProperties.Compute((Curve)o.Geometry).Area)).OrderBy(a => a));
        }
        // in place the section stays where it is
        var inPlace = doc.Objects.Where(o => o.Attributes.LayerIndex == doc.Layers.FindByFullPath("InPlace::Sections::FR_+909", -1) && o.Geometry is Curve).Single();
        Assert.Equal(10000.0 / 11, ((Curve)inPlace.Geometry).GetBoundingBox(true).Center.X, 3);

        var empty = Host.Start();
        var shown = Host.AnswerMessages();
        empty.Click("Design Grid");
        SFPlugin.DesignGridModal.Click("Generate Linesplan Sheet");
        Assert.Equal(new[] { "SFHull is null." }, shown);

        // a half hull that was not closed (a closed box given as a half): drawn from its half, without the closed hull
        var half = Host.Start();
        half.LoadHull("Half Stb Polysurface", Brep.CreateFromBox(new BoundingBox(new Point3d(0, -2000, -1000), new Point3d(10000, 0, 1000))));
        // A half that was not closed leaves the closed hull null.
        Assert.Null(SFPlugin.MyHull.Hull);
        half.Click("Design Grid");
        SFPlugin.DesignGridModal.Find<TextBox>(t => true).Text = "Half";
        SFPlugin.DesignGridModal.Click("Generate Linesplan In Place");
        var sections = RhinoDoc.ActiveDoc.Layers.FindByFullPath("Half::Sections::FR_+909", -1);
        Assert.Contains(RhinoDoc.ActiveDoc.Objects, o => o.Attributes.LayerIndex == sections && o.Geometry is Curve);
    }

    [Fact]
    public void HullDesignDrawsGeneratesAndKeepsItsHull()
    {
        var panel = Host.Start();
        var shown = Host.AnswerMessages();
        // Cleared so that the window opens on its defaults.
        SFPlugin.LastDesignParams = null;
        panel.Click("Hull Design");
        var dlg = SFPlugin.DesignHullModal;
        var doc = RhinoDoc.ActiveDoc;
        double Mass() => double.Parse(SFPlugin.DesignHullModal.DisplacementLabel.Text.Split(' ')[1]); // "Displacement: 1234.56 kg"
        // Steppers come first, then sliders, in the order of Children.
        double[] Values() => SFPlugin.DesignHullModal.Children.OfType<NumericStepper>().Select(n => n.Value)
            .Concat(SFPlugin.DesignHullModal.Children.OfType<Slider>().Select(s => (double)s.Value)).ToArray();
        Assert.Equal(new double[] { 18000, 4500, 4, 300, 1220, 0, 50, 0, 7, 70, 90, 85 }, Values()); // LOA, BOA, ratio, ...; sliders x 100
        Assert.Empty(shown);
        doc.Views.Redraw();
        var drawn = doc.Views.LastPipeline.Drawn;
        Assert.Single(drawn, d => d.Method == "DrawBrepShaded");
        // 7 control points on each of 7 profiles give 49 spheres.
        Assert.Equal(7 * 7, drawn.Count(d => d.Method == "DrawSphere")); // control points: 7 along each profile, 7 columns
        Assert.True(drawn.Count(d => d.Method == "DrawCurve") > 10); // preview grid and DWL
        double mass = Mass();
        Assert.True(mass > 0);
        var box = dlg.ResultSurface.GetBoundingBox(true);

        dlg.Click("Generate");
        Assert.Equal(new[] { "Sailing hull generated successfully!" }, shown);
        var half = (Brep)doc.Objects.Single().Geometry;
        // The generated half has the same extent as the preview surface.
        Assert.Equal(box, half.GetBoundingBox(true));

        dlg.Children.OfType<NumericStepper>().First().Value = 12000; // LOA, ratio locked
        var small = dlg.ResultSurface.GetBoundingBox(true);
        // LOA 18000 to 12000 is 2/3. With the ratio locked, the beam follows.
        Assert.Equal(2.0 / 3, small.Diagonal.X / box.Diagonal.X, 3);
        Assert.Equal(2.0 / 3, small.Diagonal.Y / box.Diagonal.Y, 3);
        var sliders = dlg.Children.OfType<Slider>().ToList();
        (sliders[0].Value, sliders[1].Value, sliders[2].Value) = (57, 43, 58);
        var values = Values();
        dlg.Close();
        panel.Click("Hull Design");
        // Reopening restores the last values.
        Assert.Equal(values, Values());
        Assert.True(Mass() < mass);

        // the Hydrostatic window (Sections) on the closed hull made from the generated half
        SFPlugin.DesignHullModal.Close();
        panel.LoadHull("Half Stb Polysurface", half);
        panel.Click("Hydrostatic");
        var displ = double.Parse(((IEnumerable<hRecord>)SFPlugin.HydroModal.grid.DataStore).First(r => r.Name == "Displ").Value);
        // The displacement agrees with the Hydrostatic window within 1%.
        Assert.Equal(1, mass / displ, 2);
    }
}
