using Eto.Forms;
using FenreDex;
using FenreDex.PanelUI;
using Rhino;
using Rhino.Geometry;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace FenreDex.Tests;

// Plays Rhino and the user: tests begin behind the version check, as Rhino would have gone on.
public static class Host
{
    /// <summary>
    /// Each test starts here. Hooks, queues, conduits, events, the document and the window
    /// references are static, so they are reset. Tests run one at a time for the same reason.
    /// </summary>
    public static SFPanel Start(UnitSystem units = UnitSystem.Millimeters)
    {
        Dialog.ModalHook = null;
        MessageBox.Hook = null;
        FileDialog.Hook = null;
        Rhino.Input.Custom.GetPoint.Queue.Clear();
        Rhino.Input.Custom.GetObject.SelectionQueue.Clear();
        Rhino.Display.DisplayConduit.HostDisableAll();
        RhinoDoc.HostClearEvents();
        RhinoApp.HostClearEvents();
        RhinoDoc.ActiveDoc = new RhinoDoc { ModelUnitSystem = units };
        SFPlugin.HydroModal = null;
        SFPlugin.BalStabModal = null;
        SFPlugin.DesignGridModal = null;
        SFPlugin.DesignHullModal = null;
        new SFPlugin();
        return new SFPanel();
    }

    /// <summary>
    /// Looks only at Children and throws when nothing matches.
    /// </summary>
    public static T Find<T>(this Control root, Func<T, bool> match) where T : Control =>
        root.Children.OfType<T>().First(match);

    public static Button Button(this Control root, string text) => root.Find<Button>(b => b.Text == text);

    public static void Click(this Control root, string text) => root.Button(text).PerformClick();

    // A closed box mesh from (x0,y0,z0) to (x1,y1,z1).
    public static Mesh Box(double x0, double y0, double z0, double x1, double y1, double z1) =>
        Mesh.CreateFromBox(new BoundingBox(new Point3d(x0, y0, z0), new Point3d(x1, y1, z1)), 4, 2, 2);

    // A closed V-bottom prism, 12 m x 3 m x 1.5 m, keel 0.75 m under z = 0, as a closed polysurface (or its mesh).
    public static Brep VPrism() => Brep.CreateFromMesh(VPrismMesh(), true);

    public static Mesh VPrismMesh()
    {
        // Vertices 0-2 lie at x = 0 and 3-5 at x = 12000, each as keel, +y deck edge, -y deck
        // edge. There are two triangular ends and three quads.
        var m = new Mesh();
        foreach (var x in new[] { 0.0, 12000 })
        {
            m.Vertices.Add(x, 0, -750);
            m.Vertices.Add(x, 1500, 750);
            m.Vertices.Add(x, -1500, 750);
        }
        m.Faces.AddFace(0, 2, 1);
        m.Faces.AddFace(3, 4, 5);
        m.Faces.AddFace(0, 1, 4, 3);
        m.Faces.AddFace(1, 2, 5, 4);
        m.Faces.AddFace(2, 0, 3, 5);
        return m;
    }

    // Puts the geometry in the document, selects it, picks the import mode and clicks "Load Geometries".
    public static void LoadHull(this SFPanel panel, string mode, params GeometryBase[] geometry)
    {
        var doc = RhinoDoc.ActiveDoc;
        // Unselected first, so that only the given geometry is loaded.
        doc.Objects.UnselectAll();
        foreach (var g in geometry)
            doc.Objects.Select(doc.Objects.Add(g));
        panel.HomeHullBlock.importMode.SelectedKey = mode;
        panel.Click("Load Geometries");
    }

    // A 10 m x 4 m x 2 m box hull (mm), loaded as a closed mesh, floating with 1 m under z = 0.
    public static SFPanel StartWithBoxHull()
    {
        var panel = Start();
        panel.LoadHull("Mesh", Box(0, -2000, -1000, 10000, 2000, 1000));
        return panel;
    }

    // Answers every message box with the given result and records its text.
    public static List<string> AnswerMessages(DialogResult answer = DialogResult.Ok)
    {
        var texts = new List<string>();
        // Replaces any earlier hook. The list fills as messages are shown.
        MessageBox.Hook = (text, caption, buttons) => { texts.Add(text); return answer; };
        return texts;
    }
}
