using Eto.Forms;
using FenreDex.PanelUI;
using Rhino;
using Rhino.Geometry;
using Xunit;

namespace FenreDex.Tests;

public class DesignGridTests
{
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
        Assert.Equal(new[] { "-0.5", "0.5" }, Positions(ui.boxWat));
        Thread.Sleep(1100);
        Application.Instance.RunIteration();

        // positions in metres (Settings): 10 sections by number over the 10 m box, 500 mm buttocks, 400 mm waterlines, DWL at 0
        Assert.Equal(Enumerable.Range(0, 12).Select(k => Math.Round(k * 10.0 / 11, 3).ToString()), Positions(ui.boxSec));
        Assert.Equal(new[] { "-1.5", "-1", "-0.5", "0", "0.5", "1", "1.5" }, Positions(ui.boxBut));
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
        ui.boxSec.grid.PerformCellClick(1, ui.boxSec.grid.Columns.Count - 1);
        var baked = doc.Objects.Skip(before).Single().Geometry as Curve;
        Assert.Equal(10000.0 / 11, baked.GetBoundingBox(true).Min.X, 3);

        // Curvature: one comb, a hair at each inner sample, and the line through the tips
        doc.Views.Redraw();
        int drawn = doc.Views.LastPipeline.Drawn.Count(d => d.Method == "DrawCurve");
        ui.boxSec.grid.EditCell(1, 2, true);
        var comb = SFPlugin.CurvatureGraph.Items.Single();
        Assert.Equal(12000, comb.Curve.GetLength(), 3);
        Assert.Equal(48, comb.Hairs.Count); // closed curve: 50 samples, ends excluded
        Assert.Contains(comb.Hairs, h => h.Length > 1);
        doc.Views.Redraw();
        Assert.Equal(drawn + 49, doc.Views.LastPipeline.Drawn.Count(d => d.Method == "DrawCurve"));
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
            var full = boxes.Select(b => Plane(b, b == ui.boxDwl ? 0 : 5).Curves.Max(c => c.GetLength())).ToArray(); // the full DWL has a spur too
            foreach (var (side, sign) in new[] { ("Starboard", -1), ("Port", 1) })
            {
                // each curve is the side's half of the full one: y <= 0 (starboard) or y >= 0 (port)
                foreach (var b in boxes) b.dropdown.SelectedKey = side;
                for (int k = 0; k < 3; k++)
                {
                    var half = Plane(boxes[k], k == 2 ? 0 : 5).Curves.Single();
                    var box = half.GetBoundingBox(true);
                    Assert.Equal(full[k] / 2, half.GetLength(), 3);
                    Assert.Equal((0, sign), (Math.Round(sign < 0 ? box.Max.Y : box.Min.Y, 6), Math.Sign(box.Center.Y)));
                }
                var sec = Plane(ui.boxSec, 5);
                var c = sec.Curves.Single(); // from the centreplane at the deck to the keel
                Assert.True(c.PointAtStart.DistanceTo(new Point3d(sec.Plane.Origin.X, 0, 750)) < 1e-6 && c.PointAtEnd.DistanceTo(new Point3d(sec.Plane.Origin.X, 0, -750)) < 1e-6);
                Assert.Contains(SFPlugin.DispSections.Curves, d => d.Curve == c);
                ui.boxSec.grid.PerformCellClick(5, ui.boxSec.grid.Columns.Count - 1); // Bake
                Assert.Equal(c.GetLength(), ((Curve)RhinoDoc.ActiveDoc.Objects.Last().Geometry).GetLength(), 6);
            }
            // split: port on the aft planes and starboard forward of midship, the other way round inverted
            foreach (var (split, aft) in new[] { ("Split at Midship", 1), ("Split Inverse", -1) })
            {
                ui.boxSec.dropdown.SelectedKey = split;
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
        ui.boxBut.enable.Checked = false; // a disabled group is left out
        var layerBox = ui.Find<TextBox>(t => true);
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
            Assert.Equal(views, added.Count(o => o.DotText == "FR_+909"));
            Assert.Equal(views, added.Count(o => o.DotText == "DWL_0"));
            var fr = doc.Layers.FindByFullPath(name + "::Sections::FR_+909", -1);
            Assert.Contains(added, o => o.Attributes.LayerIndex == fr && o.Geometry is Curve);
            Assert.True(doc.Groups.Count > groups);
        }
        // in place the section stays where it is
        var inPlace = doc.Objects.Where(o => o.Attributes.LayerIndex == doc.Layers.FindByFullPath("InPlace::Sections::FR_+909", -1) && o.Geometry is Curve).Single();
        Assert.Equal(10000.0 / 11, ((Curve)inPlace.Geometry).GetBoundingBox(true).Center.X, 3);

        var empty = Host.Start();
        var shown = Host.AnswerMessages();
        empty.Click("Design Grid");
        SFPlugin.DesignGridModal.Click("Generate Linesplan Sheet");
        Assert.Equal(new[] { "SFHull is null." }, shown);
    }

    [Fact]
    public void HullDesignKeepsItsParametersAndShowsTheBuilderError()
    {
        var panel = Host.Start();
        var shown = Host.AnswerMessages();
        SFPlugin.LastDesignParams = null;
        panel.Click("Hull Design");
        var dlg = SFPlugin.DesignHullModal;
        var steppers = dlg.Children.OfType<NumericStepper>().ToList(); // LOA, BOA, LOA/BOA, Draft, Freeboard, ...
        Assert.Equal(new double[] { 18000, 4500, 4, 300, 1220, 0, 50, 0, 7 }, steppers.Select(n => n.Value));
        // the network surface is a CAD kernel's work: the builder's error is shown at each rebuild
        Assert.Equal(new[] { "Problem creating network surface. Error code: 1" }, shown);

        steppers[0].Value = 12000; // LOA with the ratio locked: BOA = 12000 / 4
        dlg.Children.OfType<Slider>().ElementAt(1).Value = 50; // Chine 0.5
        Assert.Equal(3, shown.Count);
        dlg.Close();
        Assert.Null(SFPlugin.DesignHullModal);
        var kept = SFPlugin.LastDesignParams;
        Assert.Equal((12000.0, 3000.0, 0.5, 0.7, 0.85, 7), (kept.LOA, kept.BOA, kept.C, kept.Bp, kept.SWp, kept.Columns));

        panel.Click("Hull Design");
        Assert.Equal(new double[] { 12000, 3000, 4 }, SFPlugin.DesignHullModal.Children.OfType<NumericStepper>().Take(3).Select(n => n.Value));
        Assert.Equal(50, SFPlugin.DesignHullModal.Children.OfType<Slider>().ElementAt(1).Value);
    }
}
