// Stand-in for Rhino (RhinoCommon): namespace Rhino.DocObjects. Written from the callers in src/ and
// the host's needs (tests, example), not from RhinoCommon's code.
using System;
using System.Collections.Generic;
using System.Drawing;
using Rhino.Geometry;

namespace Rhino.DocObjects
{
    [Flags]
    public enum ObjectType : uint
    {
        None = 0,
        Point = 1,
        Curve = 4,
        Surface = 8,
        Brep = 0x10,
        Mesh = 0x20,
        InstanceReference = 0x1000,
        TextDot = 0x2000,
        PolysrfFilter = 0x200000,
        Extrusion = 0x40000000,
        AnyObject = 0xFFFFFFFF
    }

    public enum ObjectColorSource { ColorFromLayer = 0, ColorFromObject = 1, ColorFromMaterial = 2, ColorFromParent = 3 }

    public class ModelComponent
    {
        public Guid Id { get; set; }
        public int Index { get; set; } = -1;
    }

    public class ObjectAttributes
    {
        List<int> _groups = new List<int>();

        public string Name { get; set; }
        public Color ObjectColor { get; set; } = Color.Black;
        public ObjectColorSource ColorSource { get; set; } = ObjectColorSource.ColorFromLayer;
        public int LayerIndex { get; set; } = -1;
        public int MaterialIndex { get; set; } = -1;

        public void AddToGroup(int groupIndex) { if (!_groups.Contains(groupIndex)) _groups.Add(groupIndex); }
        public int[] GetGroupList() => _groups.ToArray();

        public ObjectAttributes Duplicate()
        {
            var a = (ObjectAttributes)MemberwiseClone();
            a._groups = new List<int>(_groups);
            return a;
        }
    }

    public class Layer : ModelComponent
    {
        public Layer() { Default(); }
        public string Name { get; set; }
        public Color Color { get; set; }
        public Guid ParentLayerId { get; set; }

        /// <summary>Back to the default layer settings (no name, black, no parent).</summary>
        public void Default()
        {
            Name = null;
            Color = Color.Black;
            ParentLayerId = Guid.Empty;
        }
    }

    public class InstanceDefinition : ModelComponent
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public Point3d BasePoint { get; set; }
        public List<GeometryBase> Geometry { get; } = new List<GeometryBase>();
        public List<ObjectAttributes> Attributes { get; } = new List<ObjectAttributes>();
    }

    /// <summary>An object of a document: id, attributes and geometry.</summary>
    public class RhinoObject : ModelComponent
    {
        internal RhinoObject(RhinoDoc doc, Guid id, GeometryBase geometry, ObjectAttributes attributes)
        {
            Document = doc;
            Id = id;
            Geometry = geometry;
            Attributes = attributes ?? new ObjectAttributes();
        }

        public RhinoDoc Document { get; }
        public GeometryBase Geometry { get; internal set; }
        public ObjectAttributes Attributes { get; set; }
        public bool IsDeleted { get; internal set; }
        /// <summary>Where the object is, for a point object (its geometry may then be null); text for a text dot.</summary>
        public Point3d? PointLocation { get; internal set; }
        public string DotText { get; internal set; }
        /// <summary>For an instance object.</summary>
        public int InstanceDefinitionIndex { get; internal set; } = -1;
        public Transform? InstanceXform { get; internal set; }

        bool _selected;
        /// <summary>
        /// checkSubObjects is ignored here, whereas in RhinoCommon it decides whether a selected
        /// subobject counts.
        /// </summary>
        public int IsSelected(bool checkSubObjects) => _selected ? 2 : 0;
        public int Select(bool on) { _selected = on && !IsDeleted; return _selected ? 1 : 0; }
        /// <summary>
        /// Nothing is written back here and true always comes back; in Rhino this commits the
        /// object's changes to the document.
        /// </summary>
        public bool CommitChanges() => true;

        public ObjectType ObjectType
        {
            get
            {
                if (Geometry is Brep) return ObjectType.Brep;
                if (Geometry is Extrusion) return ObjectType.Extrusion;
                if (Geometry is Mesh) return ObjectType.Mesh;
                if (Geometry is Curve) return ObjectType.Curve;
                if (Geometry is Surface) return ObjectType.Surface;
                if (InstanceDefinitionIndex >= 0) return ObjectType.InstanceReference;
                if (DotText != null) return ObjectType.TextDot;
                if (PointLocation.HasValue) return ObjectType.Point;
                return ObjectType.None;
            }
        }

        /// <summary>Rhino's geometry filter test (polysurface filter takes breps and extrusions).</summary>
        internal bool PassesFilter(ObjectType filter)
        {
            if (filter == ObjectType.None || filter == ObjectType.AnyObject) return true;
            var t = ObjectType;
            if ((filter & t) != 0) return true;
            if ((t == ObjectType.Brep || t == ObjectType.Extrusion)
                && (filter & (ObjectType.PolysrfFilter | ObjectType.Surface | ObjectType.Brep)) != 0) return true;
            return false;
        }
    }

    public class ObjRef
    {
        readonly RhinoObject _obj;
        public ObjRef(RhinoObject obj) { _obj = obj; }
        public ObjRef(RhinoDoc doc, Guid id) { _obj = doc?.Objects.FindId(id); ObjectId = id; }

        public Guid ObjectId { get => _obj?.Id ?? _id; private set => _id = value; }
        Guid _id;

        public RhinoObject Object() => _obj;
        public GeometryBase Geometry() => _obj?.Geometry;
        public Brep Brep() => _obj?.Geometry as Brep;
        public Mesh Mesh() => _obj?.Geometry as Mesh;
        public Curve Curve() => _obj?.Geometry as Curve;
    }

    public class RhinoObjectEventArgs : EventArgs
    {
        public RhinoObjectEventArgs(RhinoObject obj) { TheObject = obj; }
        public RhinoObject TheObject { get; }
        public Guid ObjectId => TheObject.Id;
    }

    public class RhinoReplaceObjectEventArgs : EventArgs
    {
        public RhinoReplaceObjectEventArgs(RhinoDoc doc, RhinoObject oldObject, RhinoObject newObject)
        {
            Document = doc; OldRhinoObject = oldObject; NewRhinoObject = newObject;
        }
        public RhinoDoc Document { get; }
        public RhinoObject OldRhinoObject { get; }
        public RhinoObject NewRhinoObject { get; }
        public Guid ObjectId => OldRhinoObject.Id;
    }
}
