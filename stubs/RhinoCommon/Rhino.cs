// Stand-in for Rhino (RhinoCommon): namespace Rhino. Written from the callers in src/ and the host's
// needs (tests, example), not from RhinoCommon's code.
using System;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;

namespace Rhino
{
    public enum UnitSystem
    {
        None = 0, Microns = 1, Millimeters = 2, Centimeters = 3, Meters = 4, Kilometers = 5,
        Inches = 8, Feet = 9, Miles = 10
    }

    public class DocumentEventArgs : EventArgs
    {
        public DocumentEventArgs(RhinoDoc document) { Document = document; }
        public RhinoDoc Document { get; }
    }

    public class DocumentOpenEventArgs : DocumentEventArgs
    {
        public DocumentOpenEventArgs(RhinoDoc document) : base(document) { }
    }

    /// <summary>A document. The host (test, example) creates one and sets <see cref="ActiveDoc"/>.</summary>
    public class RhinoDoc : IDisposable
    {
        uint _undoSerial;

        public RhinoDoc()
        {
            Objects = new ObjectTable(this);
            Layers = new LayerTable(this);
            Groups = new GroupTable(this);
            InstanceDefinitions = new InstanceDefinitionTable(this);
            Views = new ViewTable(this);
        }

        /// <summary>Set by the host.</summary>
        public static RhinoDoc ActiveDoc { get; set; }

        public UnitSystem ModelUnitSystem { get; set; } = UnitSystem.Millimeters;

        public double ModelAbsoluteTolerance { get; set; } = 0.001;

        public ObjectTable Objects { get; }
        public LayerTable Layers { get; }
        public GroupTable Groups { get; }
        public InstanceDefinitionTable InstanceDefinitions { get; }
        public ViewTable Views { get; }

        public static event EventHandler<DocumentEventArgs> NewDocument;
        public static event EventHandler<DocumentOpenEventArgs> EndOpenDocument;
        public static event EventHandler<DocumentEventArgs> DocumentPropertiesChanged;
        public static event EventHandler<RhinoObjectEventArgs> DeleteRhinoObject;
        public static event EventHandler<RhinoReplaceObjectEventArgs> ReplaceRhinoObject;

        /// <summary>Host-side: drop every handler of the static document events (a fresh Rhino session for the next test).</summary>
        public static void HostClearEvents()
        {
            NewDocument = null; EndOpenDocument = null; DocumentPropertiesChanged = null;
            DeleteRhinoObject = null; ReplaceRhinoObject = null;
        }

        internal void OnDeleteRhinoObject(RhinoObjectEventArgs e) => DeleteRhinoObject?.Invoke(this, e);
        internal void OnReplaceRhinoObject(RhinoReplaceObjectEventArgs e) => ReplaceRhinoObject?.Invoke(this, e);

        public uint BeginUndoRecord(string description) => ++_undoSerial;
        public bool EndUndoRecord(uint undoRecordSerialNumber) => undoRecordSerialNumber != 0 && undoRecordSerialNumber <= _undoSerial;

        /// <summary>Plain: no file reading here.</summary>
        public static RhinoDoc CreateHeadless(string file3dmTemplatePath) => null;
        /// <summary>Plain: no file reading here.</summary>
        public bool Import(string filePath) => false;

        /// <summary>
        /// This body is empty, so disposing frees nothing. In RhinoCommon, disposing a headless
        /// document closes it.
        /// </summary>
        public void Dispose() { }
    }

    public static class RhinoMath
    {
        public const double ZeroTolerance = 2.3283064365386963e-10;
    }

    public static class RhinoApp
    {
        /// <summary>Rhino 8.19.</summary>
        public static Version Version { get; set; } = new Version(8, 19, 25132, 1001);

        public static event EventHandler EscapeKeyPressed;
        public static event EventHandler Idle;

        /// <summary>
        /// These write to the console. RhinoCommon writes them to Rhino's command history instead.
        /// </summary>
        public static void WriteLine(string message) => Console.WriteLine(message);
        public static void WriteLine(string format, object arg0) => Console.WriteLine(format, arg0);
        public static void WriteLine(string format, object arg0, object arg1) => Console.WriteLine(format, arg0, arg1);
        public static void WriteLine(string format, params object[] args) => Console.WriteLine(format, args);

        /// <summary>Pumps: raises <see cref="Idle"/>.</summary>
        public static void Wait() => Idle?.Invoke(null, EventArgs.Empty);

        /// <summary>Runs the method at once (the caller is the UI thread here).</summary>
        public static void InvokeOnUiThread(Delegate method, params object[] args) => method.DynamicInvoke(args);

        /// <summary>Host-side: drop every handler of Idle and EscapeKeyPressed.</summary>
        public static void HostClearEvents() { Idle = null; EscapeKeyPressed = null; }

        /// <summary>Host-side: how many handlers EscapeKeyPressed holds.</summary>
        public static int HostEscapeHandlerCount => EscapeKeyPressed?.GetInvocationList().Length ?? 0;
    }
}
