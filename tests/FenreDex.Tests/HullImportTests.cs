/*
 * Tests that load hull geometry through the panel in each import mode (mesh, closed polysurfaces,
 * half starboard polysurface, and half plus closed) and then check SFPlugin.MyHull: its Source
 * value, volume and bounding box, and the status texts of the home hull block. Helpers build open
 * and closed boxes by hand and capture the console, so messages written to the command line can be
 * asserted. A test that loads a second hull first queues an OK answer through Host.AnswerMessages
 * for the overwrite question. Further tests check that a hull is rebuilt on idle after its source
 * objects are replaced or deleted, that unloading asks before clearing, and that diagnostic
 * previews draw and bake.
 */
using Eto.Forms;
using FenreDex.PanelUI;
using Rhino;
using Rhino.Geometry;
using Rhino.Input.Custom;
using Xunit;

namespace FenreDex.Tests;

public class HullImportTests
{
    // The box 0..x1, y0..y1, z0..z1 without its face on y = y0, built by hand (y0 = 0: an open half hull on the XZ plane).
    static Mesh OpenBox(double x1, double y0, double y1, double z0, double z1)
    {
        var m = new Mesh();
        // Corners are added with x outermost and z innermost so the index formula below holds; for
        // example (x1, y0, z1) is 4·1 + 2·0 + 1 = 5.
        foreach (var x in new[] { 0, x1 }) foreach (var y in new[] { y0, y1 }) foreach (var z in new[] { z0, z1 }) m.Vertices.Add(x, y, z);
        // vertex (ix, iy, iz) = 4 ix + 2 iy + iz
        m.Faces.AddFace(2, 6, 7, 3); m.Faces.AddFace(0, 2, 3, 1); m.Faces.AddFace(4, 5, 7, 6);
        // Only five faces are added. The y = y0 side (vertices 0, 1, 4, 5) is left out, so the
        // mesh is open along that plane.
        m.Faces.AddFace(0, 4, 6, 2); m.Faces.AddFace(1, 3, 7, 5);
        return m;
    }

    /// <summary>
    /// Gives a 4000 × (1000 − y0) × 1000 half. With y0 = 0 its open side lies on y = 0, so
    /// mirroring gives a full width of 2000. With y0 = −500 the half already reaches across y = 0.
    /// </summary>
    static Brep HalfHull(double y0 = 0) => Brep.CreateFromMesh(OpenBox(4000, y0, 1000, -1000, 0), false);

    // A closed box brep, one quad a side.
    static Brep Closed(double x0, double x1, double y0 = -1000, double y1 = 1000) =>
        Brep.CreateFromMesh(Mesh.CreateFromBox(new BoundingBox(new Point3d(x0, y0, -1000), new Point3d(x1, y1, 0)), 1, 1, 1), false);

    /// <summary>
    /// Swaps Console.Out for a StringWriter while act runs and returns everything written. The
    /// finally block restores the previous writer even when act throws.
    /// </summary>
    static string CommandLine(Action act)
    {
        var old = System.Console.Out;
        var sw = new StringWriter();
        System.Console.SetOut(sw);
        try { act(); } finally { System.Console.SetOut(old); }
        return sw.ToString();
    }

    static HullBlock Block(SFPanel panel) => panel.HomeHullBlock;

    [Fact]
    public void MeshModeJoinsMeshesAndWarnsOnOpenOne()
    {
        // Two boxes, 0..4000 and 5000..6000 in x, are loaded as meshes with a gap between them.
        var panel = Host.Start();
        panel.LoadHull("Mesh", Host.Box(0, -1000, -1000, 4000, 1000, 0), Host.Box(5000, -1000, -1000, 6000, 1000, 0));
        var hull = SFPlugin.MyHull;
        // Mesh mode is expected to give Source 2, no Hull brep, and both boxes joined into
        // HullMesh.
        Assert.Equal(2, hull.Source);
        Assert.Null(hull.Hull);
        // The unit box is built only to learn how many faces one box mesh has; the joined mesh
        // should hold exactly twice that.
        Assert.Equal(2 * Host.Box(0, 0, 0, 1, 1, 1).Faces.Count, hull.HullMesh.Faces.Count);
        // The bounds run from 0 to 6000 in x, covering both boxes and the gap between them.
        Assert.Equal(new BoundingBox(new Point3d(0, -1000, -1000), new Point3d(6000, 1000, 0)), hull.HullMesh.GetBoundingBox(true));
        Assert.Equal("✓ One joined closed mesh", Block(panel).resMesh.Text);

        // The next load replaces the current hull, so its confirmation question is answered OK in
        // advance.
        Host.AnswerMessages(DialogResult.Ok);
        panel.LoadHull("Mesh", OpenBox(4000, 0, 1000, -1000, 0));
        Assert.Equal("⚠ Not Closed!", Block(panel).resMesh.Text);
        Assert.Equal("Diagnostic: ⚠ 1 Warnings ", Block(panel).HeaderText.Text);
    }

    [Fact]
    public void ClosedPolysurfacesUnionIntoOneSolid()
    {
        var panel = Host.Start();
        // The two boxes touch at x = 4000, so the union becomes one solid.
        panel.LoadHull("Closed Polysurfaces", Closed(0, 4000), Closed(4000, 6000));
        var hull = SFPlugin.MyHull;
        Assert.Equal(1, hull.Source);
        Assert.True(hull.Hull.IsSolid);
        // The shared face is not counted twice: 6000 × 2000 × 1000 = 1.2e10.
        Assert.Equal(6000 * 2000 * 1000.0, hull.Hull.GetVolume(), 1e-3);
        Assert.Equal("✓ Ok!", Block(panel).resFH.Text);
        Assert.Equal("Diagnostic: ✓ SFHull is valid ", Block(panel).HeaderText.Text);
    }

    [Fact]
    public void HalfHullIsMirroredAndClosed_AcrossXZFails()
    {
        var panel = Host.Start();
        panel.LoadHull("Half Stb Polysurface", HalfHull());
        var hull = SFPlugin.MyHull;
        // The half hull mode is expected to give Source 0, keep the open half in HalfHull, and put
        // the mirrored solid in Hull.
        Assert.Equal(0, hull.Source);
        Assert.False(hull.HalfHull.IsSolid);
        Assert.True(hull.Hull.IsSolid);
        // Mirroring doubles the half's 1000 width: 4000 × 2000 × 1000 = 8e9.
        Assert.Equal(4000 * 2000 * 1000.0, hull.Hull.GetVolume(), 1e-3);
        // The mirrored side reaches y = −1000, the reflection of the half's y = 1000 edge.
        Assert.Equal(-1000, hull.Hull.GetBoundingBox(true).Min.Y, 1e-9);
        Assert.Equal("✓ Auto-Generated!", Block(panel).resFH.Text);

        Host.AnswerMessages(DialogResult.Ok);
        // This half spans y = −500..1000, so it crosses the XZ plane. The load is expected to
        // print a message and mark auto-generation as failed with one error.
        var output = CommandLine(() => panel.LoadHull("Half Stb Polysurface", HalfHull(-500)));
        Assert.Contains("positioned across the XZ plane", output);
        Assert.Equal("✗ Auto-Generation Failed!", Block(panel).resFH.Text);
        Assert.Equal("Diagnostic: ✗ 1 Errors ", Block(panel).HeaderText.Text);
    }

    [Fact]
    public void HalfPlusClosedMakesOneMixedHull()
    {
        var panel = Host.Start();
        var doc = RhinoDoc.ActiveDoc;
        // Both objects go into the active document so that the two scripted selections can return
        // their ids.
        var half = doc.Objects.Add(HalfHull());
        // The side box spans y = 1000..2000, against the mirrored hull's edge. The union is then
        // 3000 wide: 4000 × 3000 × 1000 = 1.2e10.
        var side = doc.Objects.Add(Closed(0, 4000, 1000, 2000));
        // The selection queue answers the picks in order: first the half hull, then the closed
        // polysurfaces.
        GetObject.SelectionQueue.Enqueue(new[] { half });
        GetObject.SelectionQueue.Enqueue(new[] { side });
        Block(panel).importMode.SelectedKey = "Half Stb + Closed Polysurfaces";
        panel.Click("Load Geometries");
        var hull = SFPlugin.MyHull;
        Assert.True(hull.IsMixedTracking);
        Assert.Equal(1, hull.Source);
        Assert.True(hull.Hull.IsSolid);
        Assert.Equal(4000 * 3000 * 1000.0, hull.Hull.GetVolume(), 1e-3);
        Assert.Equal("✓ Ok!", Block(panel).resFH.Text);

        // the second selection cancelled: the loaded hull stays
        Host.AnswerMessages(DialogResult.Ok);
        GetObject.SelectionQueue.Enqueue(new[] { half });
        // An empty id array answers the second pick as a cancel. The hull loaded before must
        // remain the same instance.
        GetObject.SelectionQueue.Enqueue(new Guid[0]);
        var output = CommandLine(() => panel.Click("Load Geometries"));
        Assert.Contains("No closed polysurfaces selected", output);
        Assert.Same(hull, SFPlugin.MyHull);
    }

    [Fact]
    public void ReplacedOrDeletedSourcesRebuildTheHullOnIdle()
    {
        var panel = Host.Start();
        panel.LoadHull("Closed Polysurfaces", Closed(0, 4000), Closed(4000, 6000));
        var doc = RhinoDoc.ActiveDoc;
        // After loading, the source objects are expected to be selected, which is how their ids
        // are found here.
        var ids = doc.Objects.GetSelectedObjects(false, false).Select(o => o.Id).ToArray();

        // The second box grows to 4000..8000.
        doc.Objects.Replace(ids[1], Closed(4000, 8000));
        // Straight after the replace, the old volume of 1.2e10 remains.
        Assert.Equal(1.2e10, SFPlugin.MyHull.Hull.GetVolume(), 1e-3);
        // Only after idle processing does the hull cover 0..8000, giving 1.6e10.
        RhinoApp.Wait();
        Assert.Equal(1.6e10, SFPlugin.MyHull.Hull.GetVolume(), 1e-3);

        // Only the 4000..8000 box remains: 4000 × 2000 × 1000 = 8e9.
        doc.Objects.Delete(ids[0], true);
        RhinoApp.Wait();
        Assert.Equal(8e9, SFPlugin.MyHull.Hull.GetVolume(), 1e-3);

        // With no source objects left, the hull itself is expected to be cleared.
        doc.Objects.Delete(ids[1], true);
        RhinoApp.Wait();
        Assert.Null(SFPlugin.MyHull);

        // a mesh hull drops a deleted mesh too
        panel.LoadHull("Mesh", Host.Box(0, -1000, -1000, 4000, 1000, 0), Host.Box(5000, -1000, -1000, 6000, 1000, 0));
        // Deleting one of the two source meshes should leave a joined mesh with one box's worth of
        // faces.
        doc.Objects.Delete(doc.Objects.GetSelectedObjects(false, false).First().Id, true);
        RhinoApp.Wait();
        Assert.Equal(Host.Box(0, 0, 0, 1, 1, 1).Faces.Count, SFPlugin.MyHull.HullMesh.Faces.Count);
    }

    [Fact]
    public void UnloadAsksThenClearsHullAndClosesWindows()
    {
        // The design grid window is opened first so the test can see whether unloading closes it.
        var panel = Host.StartWithBoxHull();
        panel.Click("Design Grid");
        var hull = SFPlugin.MyHull;

        // With Cancel as the answer, exactly one question is asked and both the hull and the
        // window stay.
        var asked = Host.AnswerMessages(DialogResult.Cancel);
        panel.Click("Unload");
        Assert.Single(asked);
        Assert.Same(hull, SFPlugin.MyHull);
        Assert.True(SFPlugin.IsDesignGridOpen);

        // With OK, the hull is cleared, the design grid is closed and hidden, and the header
        // reports a null hull.
        Host.AnswerMessages(DialogResult.Ok);
        panel.Click("Unload");
        Assert.Null(SFPlugin.MyHull);
        Assert.False(SFPlugin.IsDesignGridOpen);
        Assert.False(SFPlugin.DesignGridModal.Visible);
        Assert.Equal("Diagnostic: SFHull is null", Block(panel).HeaderText.Text);
    }

    [Fact]
    public void DiagnosticPreviewDrawsAndBakesTheHullParts()
    {
        var panel = Host.Start();
        panel.LoadHull("Half Stb Polysurface", HalfHull());
        var b = Block(panel);
        var doc = RhinoDoc.ActiveDoc;
        var hull = SFPlugin.MyHull;
        // The expander and all three preview boxes are switched on before the redraw.
        b.expander.Expanded = true;
        b.prevHH.Checked = true;
        b.prevFH.Checked = true;
        b.prevHS.Checked = true;
        Assert.Equal("✓ 100 Sections", b.resHS.Text);
        doc.Views.Redraw();
        // LastPipeline.Drawn records each draw call as a method name paired with its geometry.
        var drawn = doc.Views.LastPipeline.Drawn;
        Assert.Contains(("DrawBrepShaded", (object)hull.HalfHull), drawn);
        Assert.Contains(("DrawBrepShaded", (object)hull.Hull), drawn);
        Assert.Equal(100, drawn.Count(d => d.Method == "DrawCurve"));

        int before = doc.Objects.Count();
        // Baking the half hull, the full hull and the sections adds 1 + 1 + 100 = 102 objects. The
        // 100 sections go into a group named HydroSections.
        foreach (var bake in new[] { b.btnHH, b.btnFH, b.btnHS }) bake.PerformClick();
        Assert.Equal(before + 102, doc.Objects.Count());
        Assert.Equal("HydroSections", doc.Groups.GroupName(0));
        Assert.Equal(100, doc.Groups.GroupMembers(0).Length);

        // another document active: the sections go to it
        var other = new RhinoDoc();
        // With another document active, baking is expected to target that document, and its
        // sections form its own group.
        RhinoDoc.ActiveDoc = other;
        b.btnHS.PerformClick();
        Assert.Equal(100, other.Objects.Count());
        Assert.Equal(100, other.Groups.GroupMembers(0).Length);
        // The original document is made active again so the rest of the test acts on it.
        RhinoDoc.ActiveDoc = doc;

        // Loading the mesh replaces the current hull, so the overwrite question is answered OK.
        Host.AnswerMessages(DialogResult.Ok);
        panel.LoadHull("Mesh", Host.Box(0, -1000, -1000, 4000, 1000, 0));
        b.prevMesh.Checked = true;
        doc.Views.Redraw();
        Assert.Contains(("DrawMeshShaded", (object)SFPlugin.MyHull.HullMesh), doc.Views.LastPipeline.Drawn);
        before = doc.Objects.Count();
        b.btnMesh.PerformClick();
        Assert.Equal(before + 1, doc.Objects.Count());
        Assert.IsType<Mesh>(doc.Objects.Last().Geometry);

        // Collapsing the expander is expected to stop the preview drawing even though the preview
        // box is still checked.
        b.expander.Expanded = false;
        doc.Views.Redraw();
        Assert.DoesNotContain(doc.Views.LastPipeline.Drawn, d => d.Method == "DrawMeshShaded");
    }

    [Fact]
    public void NothingSelectedOrOverwriteCancelledLeavesHull()
    {
        var panel = Host.Start();
        // Calling LoadHull with no geometry is expected to print a message and leave the hull
        // null.
        var output = CommandLine(() => panel.LoadHull("Mesh"));
        Assert.Contains("No object selected", output);
        Assert.Null(SFPlugin.MyHull);

        panel.LoadHull("Mesh", Host.Box(0, -1000, -1000, 4000, 1000, 0));
        var hull = SFPlugin.MyHull;
        var asked = Host.AnswerMessages(DialogResult.Cancel);
        // The second load asks to overwrite. Cancel keeps the first hull instance.
        panel.LoadHull("Mesh", Host.Box(0, -1000, -1000, 8000, 1000, 0));
        Assert.Contains("overwrite", Assert.Single(asked));
        Assert.Same(hull, SFPlugin.MyHull);
    }
}
