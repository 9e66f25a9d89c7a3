/*
 * Runs stability on a heavily loaded box hull and checks the chart dialog and the CSV export
 * against its numbers. The chart page's script arrays are parsed from the WebView HTML, and
 * checking the boxes for reference lines, AVS and downflooding points rewrites that HTML. Saving a
 * PNG is driven by simulated navigations that carry base64 chunks. The CSV test answers the file
 * and message dialogs and compares the file, the clipboard and the shown grid.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using Eto.Forms;
using FenreDex.GraphEditor;
using FenreDex.PanelUI;
using Rhino.Geometry;
using Xunit;

namespace FenreDex.Tests;

public class ChartCsvTests
{
    // Box hull 10 x 4 x 2 m, 65 600 kg (draft 1.6 m, freeboard 0.4 m), KG 1.5 m: KB 0.8 + BM 0.833 - KG 1.5 = GM 0.1333 m.
    // The deck edge goes under between 11 and 12 deg; GZ changes sign between 22 and 23 deg.
    static SFHull RunBoxStability()
    {
        var panel = Host.StartWithBoxHull();
        // The load case is added to the list directly; CG z 500 is 1.5 m above the keel at -1000.
        SFPlugin.LoadCases.Add(new SFLoadCase { Name = "Heavy", Weight = 65600, CG = new Point3d(5000, 0, 500) });
        panel.Click("Balance && Stability");
        var ui = SFPlugin.BalStabModal;
        ui.tabs.SelectedIndex = 1;
        // Angles 0..24 give 25 values per array.
        ui.S_End.Value = 24;
        ui.Click("Run Stability");
        Assert.NotNull(ui.StabComputedHull);
        return ui.StabComputedHull;
    }

    // The numbers of the JS array that follows the marker in the page.
    static double[] JsArray(string html, string marker)
    {
        // Captures the text between the first '[' after the marker and the next ']', so "const
        // heelAngles = [0,1,2]" gives 0, 1, 2, parsed with the invariant culture.
        var m = new Regex(Regex.Escape(marker) + @"[^\[]*\[([^\]]*)\]").Match(html);
        Assert.True(m.Success, marker);
        return m.Groups[1].Value.Split(',').Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
    }

    [Fact]
    public void ResultsChartShowsGzReferenceAvsDownfloodingAndSavesPng()
    {
        var hull = RunBoxStability();
        // The deck edges sit at y ±2000 and z 1000, and the keel point at z -1000.
        SFPlugin.DownfloodingPts.Add(new DownfloodingPt { Name = "DeckPort", Point = new Point3d(5000, 2000, 1000) });
        SFPlugin.DownfloodingPts.Add(new DownfloodingPt { Name = "DeckStbd", Point = new Point3d(5000, -2000, 1000) });
        SFPlugin.DownfloodingPts.Add(new DownfloodingPt { Name = "Keel", Point = new Point3d(5000, 0, -1000) });
        GraphEditorDialog dlg = null;
        Dialog.ModalHook = w => dlg = (GraphEditorDialog)w;
        SFPlugin.BalStabModal.Click("Results Chart");
        Assert.NotNull(dlg);

        var stab = dlg.Find<TabPage>(p => p.Text == "Stability");
        var web = stab.Find<WebView>(_ => true);
        Assert.Equal(Enumerable.Range(0, 25).Select(i => (double)i), JsArray(web.Html, "const heelAngles ="));
        var gz = JsArray(web.Html, "const traceY1");
        for (int i = 0; i <= 24; i++) Assert.Equal(hull.Stability[i].GZ, gz[i], 6);
        // wall-sided box: GZ = sin(phi) (GM + BM/2 tan^2(phi)) = 25.40 mm at 10 deg
        Assert.Equal(25.40, gz[10], 1);

        stab.Find<CheckBox>(c => c.Text.StartsWith("GM_t")).Checked = true;
        var gmRef = JsArray(web.Html, "const traceGmTReference");
        Assert.Equal(25, gmRef.Length);
        // 133.33 mm × 0.1745 rad = 23.27 mm.
        Assert.Equal(133.33 * 10 * Math.PI / 180, gmRef[10], 1); // GM_t(0) * theta

        stab.Find<CheckBox>(c => c.Text.StartsWith("AVS")).Checked = true;
        // Linear interpolation of the sign change: GZ 3 at 22 and -1 at 23 give 22.75.
        double avs = 22 + hull.Stability[22].GZ / (hull.Stability[22].GZ - hull.Stability[23].GZ);
        Assert.InRange(avs, 22, 23);
        // The label rounds to one decimal and x0 keeps three.
        Assert.Contains("text:'AVS @ " + avs.ToString("0.#", CultureInfo.InvariantCulture) + "°'", web.Html);
        Assert.Contains("x0:" + avs.ToString("0.###", CultureInfo.InvariantCulture), web.Html);

        // Set before the boxes are checked, so each point's warning is recorded.
        var messages = Host.AnswerMessages();
        foreach (var name in new[] { "DeckStbd", "DeckPort", "Keel" })
            stab.Find<CheckBox>(c => c.Text == name).Checked = true;
        Assert.Contains("text:'DeckStbd @ 12°'", web.Html); // deck edge under at atan(0.4 / 2) = 11.3 deg
        Assert.Contains("text:'Keel @ 0°'", web.Html);
        Assert.DoesNotContain("DeckPort @", web.Html);
        // DeckStbd raises no warning; the other two are reported in the order they were checked.
        Assert.Equal(new[] { "'DeckPort' never goes underwater in the stability range and cannot be represented.",
            "'Keel' is already underwater at the start of the stability range.\nThe marker will be drawn at the first computed angle." }, messages);

        // Custom tab: no metric -> "No data"; Y1 back to RM -> the page holds the RM values
        var custom = dlg.Find<TabPage>(p => p.Text == "Custom");
        var customWeb = custom.Find<WebView>(_ => true);
        var y1 = custom.Find<DropDown>(_ => true);
        // Index 0 selects no metric.
        y1.SelectedIndex = 0;
        Assert.Contains("No data", customWeb.Html);
        y1.SelectedKey = "rm";
        var rm = JsArray(customWeb.Html, "const traceY1");
        for (int i = 0; i <= 24; i++) Assert.Equal(hull.Stability[i].RM, rm[i], 6);
        // 65600 × 0.025403 = 1666 kg·m, checked to the unit.
        Assert.Equal(65600 * 0.025403, rm[10], 0); // RM = displacement * GZ

        var png = Path.Combine(Path.GetTempPath(), $"sf_chart_{Guid.NewGuid():N}.png");
        FileDialog.Hook = f => { f.FileName = png; return DialogResult.Ok; };
        stab.Click("Save image…");
        // The save asks the page for a 900 × 550 image.
        Assert.Equal("window.sf_requestPng(900,550);", web.ExecutedScripts.Last());
        var bytes = new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 1, 2, 3 };
        var b64 = Convert.ToBase64String(bytes);
        Assert.True(web.SimulateNavigate("app://png-export-start"));
        // The base64 is split after six characters to check that the chunks are joined, and it is
        // escaped because it can hold '+', '/' and '='.
        web.SimulateNavigate("app://png-export-chunk?d=" + Uri.EscapeDataString(b64.Substring(0, 6)));
        web.SimulateNavigate("app://png-export-chunk?d=" + Uri.EscapeDataString(b64.Substring(6)));
        web.SimulateNavigate("app://png-export-end");
        Assert.Equal(bytes, File.ReadAllBytes(png));
        File.Delete(png);
    }

    [Fact]
    public void ExportCsvListsEveryStabilityPropertyPerHeelAngleSavesAndCopies()
    {
        RunBoxStability();
        var csv = Path.Combine(Path.GetTempPath(), $"sf_stab_{Guid.NewGuid():N}.csv");
        FileDialog.Hook = f => { f.FileName = csv; return DialogResult.Ok; };
        var messages = Host.AnswerMessages();
        ExportCsvDialog dlg = null;
        // The hook clicks both buttons inside the export dialog before it returns.
        Dialog.ModalHook = w =>
        {
            dlg = (ExportCsvDialog)w;
            w.Click("Export CSV");
            w.Click("Copy all");
        };
        SFPlugin.BalStabModal.Click("Export CSV");

        var lines = File.ReadAllLines(csv);
        // Header: an empty cell, then angles 0..180, each followed by ';'.
        Assert.Equal(";" + string.Concat(Enumerable.Range(0, 181).Select(i => i + ";")), lines[0]);
        // The first column lists the configured stability properties in order.
        Assert.Equal(SFPlugin.MySettings.DataOutput.Stability, lines.Skip(1).Select(l => l.Split(';')[0]));
        string[] Row(string name) => lines.First(l => l.StartsWith(name + ";")).Split(';');
        // settings: lengths in m, volumes in m3, mass in kg, 3 decimals; angles 25..180 not computed -> empty
        Assert.Equal("64", Row("Vol")[1]);
        Assert.Equal("65600", Row("Displ")[1]);
        // Field 11 is 10 deg; 25.40 mm becomes 0.025 m at three decimals.
        Assert.Equal("0.025", Row("GZ")[11]);
        Assert.Equal("10", Row("Heel")[11]);
        // Only the last of the three decimals is left open.
        Assert.Matches(@"^1666\.41\d$", Row("RM")[11]); // RM = 65600 kg * 0.0254 m
        Assert.All(Row("GZ").Skip(26), v => Assert.Equal("", v));
        // The name plus one field for each angle 0..180.
        Assert.Equal(182, Row("GZ").Length);
        Assert.Equal(new[] { "Export completed!" }, messages);
        Assert.Equal(string.Join(Environment.NewLine, lines), Clipboard.Instance.Text);
        var grid = dlg.Find<GridView>(_ => true); // shown: header 0..180 as columns, one row per property
        Assert.Equal(183, grid.Columns.Count);
        // The header becomes the columns, so grid row = file line - 1.
        Assert.Equal("0.025", grid.GetCellValue(lines.ToList().FindIndex(l => l.StartsWith("GZ;")) - 1, 11));
        File.Delete(csv);
    }
}
