// Stand-in for Rhino (RhinoCommon): namespace Rhino.DocObjects.Tables. Written from the callers in
// src/ and the host's needs (tests, example), not from RhinoCommon's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rhino.Display;
using Rhino.Geometry;

namespace Rhino.DocObjects.Tables
{
    /// <summary>The document's objects (deleted ones are left out of every query).</summary>
    public class ObjectTable : IEnumerable<RhinoObject>
    {
        readonly RhinoDoc _doc;
        readonly List<RhinoObject> _objects = new List<RhinoObject>();

        internal ObjectTable(RhinoDoc doc) { _doc = doc; }

        public int Count => _objects.Count;

        public IEnumerator<RhinoObject> GetEnumerator() => _objects.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        RhinoObject AddObject(GeometryBase geometry, ObjectAttributes attributes)
        {
            var attrs = attributes?.Duplicate() ?? new ObjectAttributes();
            if (attrs.LayerIndex < 0) attrs.LayerIndex = _doc.Layers.CurrentLayerIndex;
            var obj = new RhinoObject(_doc, Guid.NewGuid(), geometry == null ? null : geometry.Duplicate() ?? geometry, attrs);
            _objects.Add(obj);
            return obj;
        }

        public Guid Add(GeometryBase geometry) => Add(geometry, null);
        public Guid Add(GeometryBase geometry, ObjectAttributes attributes)
        {
            if (geometry == null) return Guid.Empty;
            return AddObject(geometry, attributes).Id;
        }
        public Guid AddBrep(Brep brep) => Add(brep, null);
        public Guid AddBrep(Brep brep, ObjectAttributes attributes) => Add(brep, attributes);
        public Guid AddCurve(Curve curve) => Add(curve, null);
        public Guid AddCurve(Curve curve, ObjectAttributes attributes) => Add(curve, attributes);
        public Guid AddMesh(Mesh mesh) => Add(mesh, null);
        public Guid AddMesh(Mesh mesh, ObjectAttributes attributes) => Add(mesh, attributes);

        public Guid AddPoint(Point3d point) => AddPoint(point, null);
        /// <summary>
        /// The new object has no geometry here, only a stored location; in Rhino the added object
        /// is a point object whose geometry is a Point.
        /// </summary>
        public Guid AddPoint(Point3d point, ObjectAttributes attributes)
        {
            var obj = AddObject(null, attributes);
            obj.PointLocation = point;
            return obj.Id;
        }

        /// <summary>
        /// The dot is held as text plus a location on an object with no geometry; in Rhino the
        /// added object carries TextDot geometry.
        /// </summary>
        public Guid AddTextDot(string text, Point3d location)
        {
            var obj = AddObject(null, null);
            obj.PointLocation = location;
            obj.DotText = text ?? "";
            return obj.Id;
        }

        /// <summary>
        /// The object keeps only the definition index and transform, with no geometry; in Rhino the
        /// added object is an InstanceObject that refers to the definition.
        /// </summary>
        public Guid AddInstanceObject(int instanceDefinitionIndex, Transform instanceXform)
        {
            if (instanceDefinitionIndex < 0 || instanceDefinitionIndex >= _doc.InstanceDefinitions.Count) return Guid.Empty;
            var obj = AddObject(null, null);
            obj.InstanceDefinitionIndex = instanceDefinitionIndex;
            obj.InstanceXform = instanceXform;
            return obj.Id;
        }

        public RhinoObject FindId(Guid id) => _objects.FirstOrDefault(o => o.Id == id);

        public bool Select(Guid objectId) => Select(objectId, true);
        public bool Select(Guid objectId, bool select)
        {
            var obj = FindId(objectId);
            if (obj == null) return false;
            obj.Select(select);
            return true;
        }

        public int UnselectAll()
        {
            int n = 0;
            foreach (var o in _objects) if (o.IsSelected(false) != 0) { o.Select(false); n++; }
            return n;
        }

        /// <summary>
        /// Both flags are ignored, so every selected object is returned; Rhino leaves out selected
        /// lights and grips when these are false.
        /// </summary>
        public IEnumerable<RhinoObject> GetSelectedObjects(bool includeLights, bool includeGrips)
            => _objects.Where(o => o.IsSelected(false) != 0).ToList();

        /// <summary>Replaces the geometry of an object; the new object keeps the id, attributes and selection. Raises RhinoDoc.ReplaceRhinoObject, then DeleteRhinoObject for the old object, as Rhino does.</summary>
        public bool Replace(Guid objectId, GeometryBase geometry)
        {
            int i = _objects.FindIndex(o => o.Id == objectId);
            if (i < 0 || geometry == null) return false;
            var old = _objects[i];
            var obj = new RhinoObject(_doc, old.Id, geometry.Duplicate() ?? geometry, old.Attributes.Duplicate());
            obj.Select(old.IsSelected(false) != 0);
            _objects[i] = obj;
            old.IsDeleted = true;
            old.Select(false);
            _doc.OnReplaceRhinoObject(new RhinoReplaceObjectEventArgs(_doc, old, obj));
            _doc.OnDeleteRhinoObject(new RhinoObjectEventArgs(old));
            return true;
        }
        public bool Replace(ObjRef objref, GeometryBase geometry) => objref != null && Replace(objref.ObjectId, geometry);

        /// <summary>Removes an object; raises RhinoDoc.DeleteRhinoObject.</summary>
        public bool Delete(Guid objectId, bool quiet)
        {
            var obj = FindId(objectId);
            if (obj == null) return false;
            _objects.Remove(obj);
            obj.Select(false);
            obj.IsDeleted = true;
            _doc.OnDeleteRhinoObject(new RhinoObjectEventArgs(obj));
            return true;
        }
        public bool Delete(ObjRef objref, bool quiet) => objref != null && Delete(objref.ObjectId, quiet);
    }

    public class LayerTable : IEnumerable<Layer>
    {
        readonly RhinoDoc _doc;
        readonly List<Layer> _layers = new List<Layer>();

        internal LayerTable(RhinoDoc doc)
        {
            _doc = doc;
            Add(new Layer { Name = "Default" });
        }

        public int Count => _layers.Count;
        public Layer this[int index] => _layers[index];
        /// <summary>The layer at that index; null when there is none.</summary>
        public Layer FindIndex(int index) => index >= 0 && index < _layers.Count ? _layers[index] : null;
        public int CurrentLayerIndex { get; private set; }

        public IEnumerator<Layer> GetEnumerator() => _layers.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>Parent names and the layer's name joined by "::".</summary>
        public string FullPath(Layer layer)
        {
            var parent = layer.ParentLayerId == Guid.Empty ? null : _layers.FirstOrDefault(l => l.Id == layer.ParentLayerId);
            return parent == null ? layer.Name : FullPath(parent) + "::" + layer.Name;
        }

        /// <summary>Adds the layer (its index and id are set); -1 when the name is empty or already used under the same parent.</summary>
        public int Add(Layer layer)
        {
            if (layer == null || string.IsNullOrEmpty(layer.Name)) return -1;
            if (_layers.Any(l => l.ParentLayerId == layer.ParentLayerId && string.Equals(l.Name, layer.Name, StringComparison.OrdinalIgnoreCase))) return -1;
            if (layer.Id == Guid.Empty) layer.Id = Guid.NewGuid();
            layer.Index = _layers.Count;
            _layers.Add(layer);
            return layer.Index;
        }

        public int FindByFullPath(string fullPath, int notFoundReturnValue)
        {
            var layer = _layers.FirstOrDefault(l => string.Equals(FullPath(l), fullPath, StringComparison.OrdinalIgnoreCase));
            return layer?.Index ?? notFoundReturnValue;
        }

        public Layer FindName(string layerName) => _layers.FirstOrDefault(l => string.Equals(l.Name, layerName, StringComparison.OrdinalIgnoreCase));

        public bool SetCurrentLayerIndex(int layerIndex, bool quiet)
        {
            if (layerIndex < 0 || layerIndex >= _layers.Count) return false;
            CurrentLayerIndex = layerIndex;
            return true;
        }
    }

    public class GroupTable
    {
        readonly RhinoDoc _doc;
        readonly List<string> _groups = new List<string>();

        internal GroupTable(RhinoDoc doc) { _doc = doc; }

        public int Count => _groups.Count;

        public int Add() => Add(null, null);
        public int Add(string groupName) => Add(groupName, null);
        public int Add(IEnumerable<Guid> objectIds) => Add(null, objectIds);
        public int Add(string groupName, IEnumerable<Guid> objectIds)
        {
            int index = _groups.Count;
            _groups.Add(groupName ?? "Group" + index.ToString("00"));
            if (objectIds != null) AddToGroup(index, objectIds);
            return index;
        }

        public bool AddToGroup(int groupIndex, Guid objectId)
        {
            if (groupIndex < 0 || groupIndex >= _groups.Count) return false;
            var obj = _doc.Objects.FindId(objectId);
            if (obj == null) return false;
            obj.Attributes.AddToGroup(groupIndex);
            return true;
        }

        public bool AddToGroup(int groupIndex, IEnumerable<Guid> objectIds)
        {
            bool ok = objectIds != null;
            if (objectIds != null) foreach (var id in objectIds) ok &= AddToGroup(groupIndex, id);
            return ok;
        }

        public string GroupName(int groupIndex) => _groups[groupIndex];

        /// <summary>The objects whose attributes list the group.</summary>
        public RhinoObject[] GroupMembers(int groupIndex)
            => _doc.Objects.Where(o => o.Attributes.GetGroupList().Contains(groupIndex)).ToArray();
    }

    public class InstanceDefinitionTable
    {
        readonly RhinoDoc _doc;
        readonly List<InstanceDefinition> _defs = new List<InstanceDefinition>();

        internal InstanceDefinitionTable(RhinoDoc doc) { _doc = doc; }

        public int Count => _defs.Count;
        public InstanceDefinition this[int index] => _defs[index];

        /// <summary>-1 when the name is empty or already used.</summary>
        public int Add(string name, string description, Point3d basePoint, IEnumerable<GeometryBase> geometry, IEnumerable<ObjectAttributes> attributes)
        {
            if (string.IsNullOrEmpty(name) || Find(name, true) != null) return -1;
            var def = new InstanceDefinition { Name = name, Description = description, BasePoint = basePoint, Id = Guid.NewGuid(), Index = _defs.Count };
            if (geometry != null) def.Geometry.AddRange(geometry);
            if (attributes != null) def.Attributes.AddRange(attributes);
            _defs.Add(def);
            return def.Index;
        }

        public InstanceDefinition Find(string instanceDefinitionName, bool ignoreDeletedInstanceDefinitions)
            => _defs.FirstOrDefault(d => string.Equals(d.Name, instanceDefinitionName, StringComparison.OrdinalIgnoreCase));
    }

    public class ViewTable
    {
        readonly RhinoDoc _doc;

        internal ViewTable(RhinoDoc doc) { _doc = doc; }

        public RhinoView ActiveView { get; } = new RhinoView();

        /// <summary>The pipeline of the last Redraw (null before the first).</summary>
        public DisplayPipeline LastPipeline { get; private set; }

        /// <summary>Runs every enabled DisplayConduit (bounding box, pre/post draw, foreground) against a new pipeline.</summary>
        public void Redraw()
        {
            var pipeline = new DisplayPipeline();
            DisplayConduit.DrawAll(pipeline, ActiveView.ActiveViewport, _doc);
            LastPipeline = pipeline;
        }
    }
}
