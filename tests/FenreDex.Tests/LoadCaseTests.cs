/*
 * Tests for the load case and downflooding point dialogs. Each test opens a dialog from a panel
 * button, drives it with clicks and grid edits inside a modal hook, and then checks what was
 * stored on SFPlugin. Open installs the hook before clicking. Row-editor dialogs are filled from a
 * queue of entries, and any other modal window goes to the test's action. TempFile aims every file
 * dialog at one temp JSON path, so Export and a later Import use the same file for the round
 * trips.
 */
using Eto.Forms;
using FenreDex.PanelUI;
using Rhino;
using Rhino.Geometry;
using Xunit;

namespace FenreDex.Tests;

public class LoadCaseTests
{
    // Plays the user: `act` runs inside the opened dialog; the row dialog takes the next entry (name, weight, x, y, z).
    static void Open(Button button, Action<Dialog> act, Queue<(string, double, double, double, double)> entries = null)
    {
        // Dialog.ModalHook is a single static hook, so each call to Open replaces the one set
        // before.
        Dialog.ModalHook = w =>
        {
            // The row editor opened by Add is modal too, so the same hook catches it while the
            // outer dialog is still open.
            if (w is EditRecordDialog e)
            {
                // Each row dialog takes one entry. A test that clicks Add must therefore pass at
                // least one entry per Add.
                var (name, weight, x, y, z) = entries.Dequeue();
                e.Find<TextBox>(_ => true).Text = name;
                // The steppers are taken in order as weight, x, y and z.
                var steppers = e.Children.OfType<NumericStepper>().ToList();
                steppers[0].Value = weight; steppers[1].Value = x; steppers[2].Value = y; steppers[3].Value = z;
                e.Click("OK");
            }
            else act((Dialog)w);
        };
        // The assertions after Open expect the dialog to have run and closed by the time
        // PerformClick returns.
        button.PerformClick();
    }

    static GridView Grid(Control d) => d.Find<GridView>(_ => true);

    static string TempFile(string content = null)
    {
        // The "N" format gives 32 hex digits without hyphens, so each call gets its own file name.
        var path = Path.Combine(Path.GetTempPath(), $"sf_lc_{Guid.NewGuid():N}.json");
        // Without content no file is written, leaving the path for Export to create. With content,
        // the file is ready for Import.
        if (content != null) File.WriteAllText(path, content);
        // The hook answers every later file dialog, save or open, with this path and OK.
        FileDialog.Hook = f => { f.FileName = path; return DialogResult.Ok; };
        return path;
    }

    /// <summary>
    /// Each draw call's geometry is turned to text, so labels can be compared as strings.
    /// </summary>
    static List<string> Drawn(string method) =>
        RhinoDoc.ActiveDoc.Views.LastPipeline.Drawn.Where(d => d.Method == method).Select(d => d.Geometry?.ToString()).ToList();

    [Fact]
    public void LoadCasesAreEditedSavedAndRoundTripThroughJson()
    {
        var panel = Host.Start();
        var button = panel.HomeHullBlock.btnLoadCase;
        var file = "";
        var drawn = new List<string>();
        Open(button, d =>
        {
            d.Click("Add");
            d.Click("Add");
            var grid = Grid(d);
            // Cells are addressed as (row, column): column 0 is Show, column 1 the name, column 2
            // the weight.
            grid.EditCell(1, 2, "2500");          // weight of B edited in the grid
            grid.SelectedRow = 0;
            // The copy is added as the third row, at index 2, and is removed again below.
            d.Click("Duplicate");                 // "A (Copy)"
            Assert.Equal("A (Copy)", grid.GetCellValue(2, 1));
            grid.SelectedRow = 2;
            d.Click("Remove");
            grid.EditCell(0, 0, true);            // Show ticked: the conduit draws the case
            grid.EditCell(1, 0, true);
            drawn = Drawn("Draw2dText");
            Assert.Equal(2, Drawn("DrawSphere").Count);
            file = TempFile();
            d.Click("Export");
            // Export writes the file before Save closes the dialog with the two remaining rows.
            d.Click("Save");
        }, new(new[] { ("A", 1000.0, 5000.0, 0.0, 200.0), ("B", 2000.0, 4000.0, 100.0, 300.0) }));

        Assert.Equal(new[] { "A - 1000 kg", "B - 2500 kg" }, drawn);
        Assert.Equal("Load Cases (2) ", button.Text);
        Assert.Equal(new[] { "A", "B" }, SFPlugin.LoadCases.Select(l => l.Name));
        Assert.Equal(2500, SFPlugin.LoadCases[1].Weight);
        Assert.Equal(new Point3d(4000, 100, 300), SFPlugin.LoadCases[1].CG);

        // Rows removed before Cancel are not kept: the two saved cases remain.
        Open(button, d => { Grid(d).SelectedRow = 0; d.Click("Remove"); d.Click("Cancel"); });
        Assert.Equal(2, SFPlugin.LoadCases.Count);

        // Both rows are removed so that the cases seen after Save can only have come from the
        // exported file.
        Open(button, d =>
        {
            var grid = Grid(d);
            grid.SelectedRow = 0; d.Click("Remove");
            grid.SelectedRow = 0; d.Click("Remove");
            d.Click("Import");
            d.Click("Save");
        });
        File.Delete(file);
        Assert.Equal(new[] { "A", "B" }, SFPlugin.LoadCases.Select(l => l.Name));
        Assert.Equal(2500, SFPlugin.LoadCases[1].Weight);
        Assert.Equal(new Point3d(5000, 0, 200), SFPlugin.LoadCases[0].CG);
    }

    [Fact]
    public void AddDWLcTakesDisplacementAndCBAtCurrentFloat()
    {
        var panel = Host.StartWithBoxHull();
        Open(panel.HomeHullBlock.btnLoadCase, d => { d.Click("Add DWLc"); d.Click("Save"); });
        // 10 m x 4 m x 1 m under water: 40 m³ x 1025 kg/m³; CB at half draft amidships
        var lc = Assert.Single(SFPlugin.LoadCases);
        Assert.Equal("DWLc - Load Case", lc.Name);
        Assert.Equal(41000, lc.Weight, 0);
        // All values are in mm: x is half of the 10000 length, y is the centreline, and z is half
        // the 1000 draft below z = 0.
        Assert.Equal(5000, lc.CG.X, 0);
        Assert.Equal(0, lc.CG.Y, 0);
        Assert.Equal(-500, lc.CG.Z, 0);
    }

    [Fact]
    public void InputChecks()
    {
        var panel = Host.Start();
        var texts = Host.AnswerMessages();
        var rows = 0;
        var file = "";
        Open(panel.HomeHullBlock.btnLoadCase, d =>
        {
            // Two Adds take one entry each: the empty name is refused with a message, and "A"
            // gives the only row.
            d.Click("Add");                       // empty name: refused
            d.Click("Add");
            d.Click("Add DWLc");                  // no hull
            // Malformed JSON is written so that Import fails and reports an error.
            file = TempFile("{ not json");
            d.Click("Import");
            rows = Grid(d).DataStore.Count();
        }, new(new[] { ("", 1.0, 0.0, 0.0, 0.0), ("A", 1.0, 0.0, 0.0, 0.0) }));
        File.Delete(file);
        Assert.Equal(1, rows);
        // Three messages are expected, in order: the name check, the missing hull, and the import
        // failure.
        Assert.Equal(3, texts.Count);
        Assert.Equal("Name is required.", texts[0]);
        Assert.Equal("No valid hull detected.", texts[1]);
        Assert.StartsWith("Import failed:", texts[2]);
    }

    [Fact]
    public void DownfloodingPointsArePickedSavedAndRoundTripThroughJson()
    {
        var panel = Host.Start();
        var button = panel.HomeHullBlock.btnDownflooding;
        // Point picks are answered from this queue in order, one point per Add or Reset.
        var queue = Rhino.Input.Custom.GetPoint.Queue;
        var file = "";
        Open(button, d =>
        {
            queue.Enqueue(new Point3d(1000, 500, 800));
            queue.Enqueue(new Point3d(3000, -500, 900));
            d.Click("Add");
            d.Click("Add");
            Assert.Equal(new[] { "DF-1", "DF-2" }, Drawn("Draw2dText"));
            var grid = Grid(d);
            grid.SelectedRow = 0;
            queue.Enqueue(new Point3d(1500, 600, 700));
            // Reset re-picks the selected row's point, so DF-1 moves to (1500, 600, 700).
            d.Click("Reset");
            grid.SelectedRow = 1;
            d.Click("Duplicate");
            Assert.Equal("DF-2 (Copy)", grid.GetCellValue(2, 1));
            grid.SelectedRow = 2;
            d.Click("Remove");
            file = TempFile();
            d.Click("Export");
            d.Click("Save");
        });
        Assert.Equal("Downflooding Pts (2)", button.Text);
        Assert.Equal(new[] { "DF-1", "DF-2" }, SFPlugin.DownfloodingPts.Select(p => p.Name));
        Assert.Equal(new Point3d(1500, 600, 700), SFPlugin.DownfloodingPts[0].Point);

        // The list is emptied so the later check shows the points came back from the file.
        SFPlugin.DownfloodingPts.Clear();
        Open(button, d => { d.Click("Import"); d.Click("Save"); });
        File.Delete(file);
        Assert.Equal(new[] { "DF-1", "DF-2" }, SFPlugin.DownfloodingPts.Select(p => p.Name));
        Assert.Equal(new Point3d(3000, -500, 900), SFPlugin.DownfloodingPts[1].Point);
    }
}
