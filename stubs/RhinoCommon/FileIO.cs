// Stand-in for Rhino (RhinoCommon): namespace Rhino.FileIO. Written from the callers in src/, not from
// RhinoCommon's code. No .3dm file is read here: File3dm.Read answers null.
using System;
using System.Collections;
using System.Collections.Generic;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Rhino.FileIO
{
    public class File3dmObject
    {
        public GeometryBase Geometry { get; set; }
        public ObjectAttributes Attributes { get; set; }
    }

    public class File3dmObjectTable : IEnumerable<File3dmObject>
    {
        readonly List<File3dmObject> _objects = new List<File3dmObject>();
        public int Count => _objects.Count;
        public IEnumerator<File3dmObject> GetEnumerator() => _objects.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class File3dmLayerTable
    {
        /// <summary>
        /// Never filled here, so FindIndex always gives null, unlike a RhinoCommon file that was
        /// read.
        /// </summary>
        readonly List<Layer> _layers = new List<Layer>();
        /// <summary>The layer at that index; null when there is none.</summary>
        public Layer FindIndex(int index) => index >= 0 && index < _layers.Count ? _layers[index] : null;
    }

    public class File3dm : IDisposable
    {
        public File3dmObjectTable Objects { get; } = new File3dmObjectTable();
        public File3dmLayerTable AllLayers { get; } = new File3dmLayerTable();

        /// <summary>Plain: null.</summary>
        public static File3dm Read(string path) => null;

        public void Dispose() { }
    }
}
