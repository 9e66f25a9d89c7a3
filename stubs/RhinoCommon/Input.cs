// Stand-in for Rhino (RhinoCommon): namespaces Rhino.Input and Rhino.Input.Custom. Written from the
// callers in src/ and the host's needs (tests, example), not from RhinoCommon's code.
using System.Collections.Generic;
using System.Linq;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Rhino.Input
{
    public enum GetResult { NoResult = 0, Cancel = 1, Nothing = 2, Option = 3, Number = 4, Undo = 7, Miss = 8, Point = 9, Object = 22, String = 23 }
}

namespace Rhino.Input.Custom
{
    /// <summary>Answers with the active document's selected objects that pass <see cref="GeometryFilter"/> (Rhino's preselection); none: Cancel.</summary>
    public class GetObject
    {
        /// <summary>Host-side: the selections the user will make, in order (each replaces the document's selection before a get); empty: the current selection.</summary>
        public static Queue<System.Guid[]> SelectionQueue { get; } = new Queue<System.Guid[]>();

        ObjRef[] _objects = new ObjRef[0];
        Result _result = Result.Cancel;

        public string CommandPrompt { get; private set; }
        public ObjectType GeometryFilter { get; set; } = ObjectType.AnyObject;
        public bool SubObjectSelect { get; set; } = true;

        public void SetCommandPrompt(string prompt) => CommandPrompt = prompt;
        public void EnablePreSelect(bool enable, bool ignoreUnacceptablePreselectedObjects) { }

        public GetResult Get() => GetMultiple(1, 1);

        /// <summary>maximumNumber 0: no upper limit.</summary>
        public GetResult GetMultiple(int minimumNumber, int maximumNumber)
        {
            var doc = RhinoDoc.ActiveDoc;
            if (doc != null && SelectionQueue.Count > 0) { doc.Objects.UnselectAll(); foreach (var id in SelectionQueue.Dequeue()) doc.Objects.Select(id); }
            var picked = doc == null ? new List<RhinoObject>()
                : doc.Objects.GetSelectedObjects(false, false).Where(o => o.PassesFilter(GeometryFilter)).ToList();
            if (maximumNumber > 0 && picked.Count > maximumNumber) picked = picked.Take(maximumNumber).ToList();
            if (picked.Count == 0 || picked.Count < minimumNumber)
            {
                _objects = new ObjRef[0];
                _result = Result.Cancel;
                return GetResult.Cancel;
            }
            _objects = picked.Select(o => new ObjRef(o)).ToArray();
            _result = Result.Success;
            return GetResult.Object;
        }

        public int ObjectCount => _objects.Length;
        public ObjRef Object(int index) => _objects[index];
        public ObjRef[] Objects() => _objects.ToArray();
        public Result CommandResult() => _result;
    }

    /// <summary>Takes the next point from the host's <see cref="Queue"/>; empty: Cancel.</summary>
    public class GetPoint
    {
        /// <summary>Host-side: the points the user will pick, in order.</summary>
        public static Queue<Point3d> Queue { get; } = new Queue<Point3d>();

        Point3d _point = Point3d.Unset;
        Result _result = Result.Cancel;

        public string CommandPrompt { get; private set; }
        public void SetCommandPrompt(string prompt) => CommandPrompt = prompt;

        public GetResult Get()
        {
            if (Queue.Count == 0) { _result = Result.Cancel; return GetResult.Cancel; }
            _point = Queue.Dequeue();
            _result = Result.Success;
            return GetResult.Point;
        }

        public Point3d Point() => _point;
        public Result CommandResult() => _result;
    }
}
