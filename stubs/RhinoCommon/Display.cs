// Stand-in for Rhino (RhinoCommon): namespace Rhino.Display. Written from the callers in src/ and the
// host's needs (tests, example), not from RhinoCommon's code. Nothing is drawn: the pipeline records
// each draw call, custom displays keep what was added.
using System;
using System.Collections.Generic;
using System.Drawing;
using Rhino.Geometry;

namespace Rhino.Display
{
    public enum PointStyle { Simple = 0, ControlPoint = 1, ActivePoint = 2, X = 3, RoundSimple = 4 }

    public class DisplayMaterial
    {
        public DisplayMaterial() { }
        public DisplayMaterial(Color diffuse, double transparency) { Diffuse = diffuse; Transparency = transparency; }
        public Color Diffuse { get; set; }
        public double Transparency { get; set; }
    }

    public class Text3d : IDisposable
    {
        public Text3d(string text, Plane plane, double height) { Text = text; TextPlane = plane; Height = height; }
        public string Text { get; set; }
        public Plane TextPlane { get; set; }
        public double Height { get; set; }
        /// <summary>
        /// Empty in this stub, whereas RhinoCommon's Text3d releases the native text object it
        /// wraps.
        /// </summary>
        public void Dispose() { }
    }

    public class RhinoViewport
    {
        /// <summary>
        /// Always returns true and changes nothing in this stub, unlike RhinoCommon, which zooms
        /// the viewport to the selected objects and reports whether it could.
        /// </summary>
        public bool ZoomExtentsSelected() => true;
    }

    public class RhinoView
    {
        public RhinoViewport ActiveViewport { get; } = new RhinoViewport();
    }

    /// <summary>Records every draw call in <see cref="Drawn"/>: (method name, first geometry argument).</summary>
    public class DisplayPipeline
    {
        public List<(string Method, object Geometry)> Drawn { get; } = new List<(string Method, object Geometry)>();
        /// <summary>Exceptions thrown by conduits while drawing into this pipeline (Rhino reports and goes on).</summary>
        public List<Exception> Errors { get; } = new List<Exception>();

        void Rec(string method, object geometry) => Drawn.Add((method, geometry));

        public void Draw2dText(string text, Color color, Point3d worldPosition, bool middleJustified, int height) => Rec("Draw2dText", text);
        public void DrawArrow(Line line, Color color) => Rec("DrawArrow", line);
        public void DrawArrows(IEnumerable<Line> lines, Color color) => Rec("DrawArrows", lines);
        public void DrawBrepShaded(Brep brep, DisplayMaterial material) => Rec("DrawBrepShaded", brep);
        public void DrawBrepWires(Brep brep, Color color) => Rec("DrawBrepWires", brep);
        public void DrawBrepWires(Brep brep, Color color, int wireDensity) => Rec("DrawBrepWires", brep);
        public void DrawCurve(Curve curve, Color color, int thickness) => Rec("DrawCurve", curve);
        public void DrawMeshShaded(Mesh mesh, DisplayMaterial material) => Rec("DrawMeshShaded", mesh);
        public void DrawSphere(Sphere sphere, Color color) => Rec("DrawSphere", sphere);
        public void DrawSphere(Sphere sphere, Color color, int thickness) => Rec("DrawSphere", sphere);
    }

    public class DrawEventArgs : EventArgs
    {
        public DrawEventArgs(DisplayPipeline display, RhinoViewport viewport, RhinoDoc doc)
        {
            Display = display; Viewport = viewport; RhinoDoc = doc;
        }
        public DisplayPipeline Display { get; }
        public RhinoViewport Viewport { get; }
        public RhinoDoc RhinoDoc { get; }
    }

    public class CalculateBoundingBoxEventArgs : DrawEventArgs
    {
        public CalculateBoundingBoxEventArgs(DisplayPipeline display, RhinoViewport viewport, RhinoDoc doc)
            : base(display, viewport, doc) { }

        /// <summary>Union of the boxes included so far (not valid when none).</summary>
        public BoundingBox BoundingBox { get; private set; } = BoundingBox.Empty;

        public void IncludeBoundingBox(BoundingBox box)
        {
            if (!box.IsValid) return;
            if (!BoundingBox.IsValid) { BoundingBox = box; return; }
            var b = BoundingBox;
            b.Union(box);
            BoundingBox = b;
        }
    }

    /// <summary>Setting <see cref="Enabled"/> registers / unregisters the conduit; ViewTable.Redraw runs the enabled ones.</summary>
    public class DisplayConduit
    {
        static readonly List<DisplayConduit> s_enabled = new List<DisplayConduit>();

        protected DisplayConduit() { }

        /// <summary>Host-side: disable every conduit (a fresh Rhino session for the next test).</summary>
        public static void HostDisableAll() => s_enabled.Clear();

        public bool Enabled
        {
            get => s_enabled.Contains(this);
            set
            {
                if (value) { if (!s_enabled.Contains(this)) s_enabled.Add(this); }
                else s_enabled.Remove(this);
            }
        }

        protected virtual void CalculateBoundingBox(CalculateBoundingBoxEventArgs e) { }
        protected virtual void PreDrawObjects(DrawEventArgs e) { }
        protected virtual void PostDrawObjects(DrawEventArgs e) { }
        protected virtual void DrawForeground(DrawEventArgs e) { }

        /// <summary>One redraw of every enabled conduit into <paramref name="pipeline"/>.</summary>
        internal static void DrawAll(DisplayPipeline pipeline, RhinoViewport viewport, RhinoDoc doc)
        {
            var conduits = s_enabled.ToArray();
            var bbox = new CalculateBoundingBoxEventArgs(pipeline, viewport, doc);
            var draw = new DrawEventArgs(pipeline, viewport, doc);
            foreach (var c in conduits) Guard(pipeline, () => c.CalculateBoundingBox(bbox));
            foreach (var c in conduits) Guard(pipeline, () => c.PreDrawObjects(draw));
            foreach (var c in conduits) Guard(pipeline, () => c.PostDrawObjects(draw));
            foreach (var c in conduits) Guard(pipeline, () => c.DrawForeground(draw));
        }

        static void Guard(DisplayPipeline pipeline, Action a)
        {
            try { a(); }
            catch (Exception ex)
            {
                pipeline.Errors.Add(ex);
                Console.WriteLine("Display conduit exception: " + ex);
            }
        }
    }

    /// <summary>Keeps what was added to it in public lists.</summary>
    public class CustomDisplay : IDisposable
    {
        public CustomDisplay(bool enable) { Enabled = enable; }

        public bool Enabled { get; set; }
        public bool IsDisposed { get; private set; }

        public List<(Curve Curve, Color Color)> Curves { get; } = new List<(Curve Curve, Color Color)>();
        public List<(Point3d Point, Color Color, PointStyle Style, int Radius)> Points { get; } = new List<(Point3d Point, Color Color, PointStyle Style, int Radius)>();
        public List<(Text3d Text, Color Color)> Texts { get; } = new List<(Text3d Text, Color Color)>();
        public List<(Point3d Anchor, Vector3d Span, Color Color, bool DrawAnchor)> Vectors { get; } = new List<(Point3d Anchor, Vector3d Span, Color Color, bool DrawAnchor)>();

        public void AddCurve(Curve curve, Color color) => Curves.Add((curve, color));
        public void AddPoint(Point3d point, Color color, PointStyle style, int radius) => Points.Add((point, color, style, radius));
        public void AddText(Text3d text, Color color) => Texts.Add((text, color));
        public void AddVector(Point3d anchor, Vector3d span, Color color, bool drawAnchor) => Vectors.Add((anchor, span, color, drawAnchor));

        public void Clear()
        {
            Curves.Clear(); Points.Clear(); Texts.Clear(); Vectors.Clear();
        }

        public void Dispose()
        {
            Clear();
            Enabled = false;
            IsDisposed = true;
        }
    }
}
