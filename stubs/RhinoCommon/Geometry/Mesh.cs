// Stand-in for Rhino (RhinoCommon), Rhino.Geometry.Mesh (a real vertex/face mesh), MeshFace, MeshingParameters,
// VolumeMassProperties, and the Rhino.Geometry.Collections lists of a mesh. A mesh's outlines are merged with Clipper2.
// Written from the callers in src/, not from RhinoCommon's code.
using System;
using System.Collections.Generic;
using System.Linq;
using Clipper2Lib;
using Rhino.Geometry.Collections;

namespace Rhino.Geometry
{
    public struct MeshFace
    {
        public int A, B, C, D;

        public MeshFace(int a, int b, int c) { A = a; B = b; C = c; D = c; }
        public MeshFace(int a, int b, int c, int d) { A = a; B = b; C = c; D = d; }

        internal bool IsTriangle => C == D;
        internal bool IsQuad => C != D;
    }

    public class Mesh : GeometryBase
    {
        internal readonly List<Point3d> V = new List<Point3d>();
        internal readonly List<MeshFace> F = new List<MeshFace>();

        public Mesh()
        {
            Vertices = new MeshVertexList(this);
            Faces = new MeshFaceList(this);
        }

        public MeshVertexList Vertices { get; }
        public MeshFaceList Faces { get; }

        /// <summary>
        /// This only counts vertices and faces, while RhinoCommon's IsValid also checks the faces
        /// themselves, for instance for vertex indices out of range.
        /// </summary>
        public override bool IsValid => V.Count >= 3 && F.Count > 0;

        public bool IsClosed => F.Count > 0 && MeshOps.NakedEdgeCount(MeshOps.Welded(this, 0)) == 0;

        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(V);
        public override GeometryBase Duplicate() => DuplicateMesh();

        public Mesh DuplicateMesh()
        {
            var m = new Mesh();
            m.V.AddRange(V);
            m.F.AddRange(F);
            return m;
        }

        public override bool Transform(Transform xform)
        {
            for (int i = 0; i < V.Count; i++) V[i] = xform.Apply(V[i]);
            var x = xform.ApplyVector(Vector3d.XAxis); var y = xform.ApplyVector(Vector3d.YAxis); var z = xform.ApplyVector(Vector3d.ZAxis);
            if (Vector3d.Dot(Vector3d.Cross(x, y), z) < 0) Flip(); // a mirror keeps the faces facing out
            return true;
        }

        internal void Flip()
        {
            for (int i = 0; i < F.Count; i++)
            {
                var f = F[i];
                F[i] = f.IsTriangle ? new MeshFace(f.A, f.C, f.B) : new MeshFace(f.A, f.D, f.C, f.B);
            }
        }

        public void Append(Mesh other)
        {
            if (other == null) return;
            int n = V.Count;
            V.AddRange(other.V);
            foreach (var f in other.F) F.Add(new MeshFace(f.A + n, f.B + n, f.C + n, f.D + n));
        }

        // triangles as vertex index triples (quads split along A-C)
        internal IEnumerable<(int, int, int)> Triangles()
        {
            foreach (var f in F)
            {
                yield return (f.A, f.B, f.C);
                if (f.IsQuad) yield return (f.A, f.C, f.D);
            }
        }

        // the outline seen square to the plane: every face projected, all turned the same way round, merged by
        // Clipper2's union; each loop (outer or hole) comes back closed, on the plane
        public Polyline[] GetOutlines(Plane plane)
        {
            var faces = new PathsD();
            foreach (var (a, b, c) in Triangles())
            {
                var face = new PathD(new[] { V[a], V[b], V[c] }.Select(plane.ToLocal).Select(p => new PointD(p.X, p.Y)));
                if (Clipper.Area(face) < 0) face.Reverse();
                faces.Add(face);
            }
            return Clipper.Union(faces, FillRule.NonZero)
                .Select(loop => new Polyline(loop.Append(loop[0]).Select(q => plane.PointAt(q.x, q.y)))).ToArray();
        }

        /// <summary>
        /// tolerance is ignored in this stub, whereas RhinoCommon uses it when it builds and joins
        /// the section curves.
        /// </summary>
        public static Curve[] CreateContourCurves(Mesh meshToContour, Plane sectionPlane, double tolerance)
        {
            if (meshToContour == null) return new Curve[0];
            return MeshOps.Slice(meshToContour, sectionPlane).Select(p => (Curve)new NurbsCurve(p)).ToArray();
        }

        /// <summary>
        /// meshingParameters is ignored, and the whole brep comes back as a single copy of its
        /// stored mesh, while RhinoCommon meshes the brep with those settings and returns one mesh
        /// per brep face.
        /// </summary>
        public static Mesh[] CreateFromBrep(Brep brep, MeshingParameters meshingParameters)
        {
            if (brep == null || !brep.IsValid) return null;
            return new[] { brep.M.DuplicateMesh() };
        }

        // host-side helper (tests): a closed box mesh with quads, xCount by yCount by zCount divisions
        public static Mesh CreateFromBox(BoundingBox box, int xCount, int yCount, int zCount)
        {
            if (!box.IsValid) return null;
            int[] n = { Math.Max(1, xCount), Math.Max(1, yCount), Math.Max(1, zCount) };
            var lo = box.Min; var hi = box.Max;
            double[] mn = { lo.X, lo.Y, lo.Z }, mx = { hi.X, hi.Y, hi.Z };
            var m = new Mesh();
            var index = new Dictionary<(int, int, int), int>();
            int Vert(int i, int j, int k)
            {
                if (index.TryGetValue((i, j, k), out int id)) return id;
                m.V.Add(new Point3d(mn[0] + (mx[0] - mn[0]) * i / n[0], mn[1] + (mx[1] - mn[1]) * j / n[1], mn[2] + (mx[2] - mn[2]) * k / n[2]));
                return index[(i, j, k)] = m.V.Count - 1;
            }
            // for each axis, the two sides; faces wound so normals point out
            for (int axis = 0; axis < 3; axis++)
            {
                int a1 = (axis + 1) % 3, a2 = (axis + 2) % 3;
                for (int side = 0; side < 2; side++)
                    for (int s = 0; s < n[a1]; s++)
                        for (int t = 0; t < n[a2]; t++)
                        {
                            var c = new int[4];
                            int[][] st = { new[] { s, t }, new[] { s + 1, t }, new[] { s + 1, t + 1 }, new[] { s, t + 1 } };
                            for (int q = 0; q < 4; q++)
                            {
                                var ijk = new int[3];
                                ijk[axis] = side * n[axis]; ijk[a1] = st[q][0]; ijk[a2] = st[q][1];
                                c[q] = Vert(ijk[0], ijk[1], ijk[2]);
                            }
                            m.F.Add(side == 1 ? new MeshFace(c[0], c[1], c[2], c[3]) : new MeshFace(c[0], c[3], c[2], c[1]));
                        }
            }
            return m;
        }
    }

    /// <summary>
    /// Setting these properties changes nothing in this stub, and QualityRenderMesh is just a new
    /// object with default values, whereas RhinoCommon's preset carries its own render-quality
    /// settings.
    /// </summary>
    public class MeshingParameters
    {
        public double GridAspectRatio { get; set; }
        public double MinimumEdgeLength { get; set; }
        public static MeshingParameters QualityRenderMesh => new MeshingParameters();
    }

    public class VolumeMassProperties
    {
        /// <summary>
        /// Volume is internal here, while RhinoCommon exposes it as a public property.
        /// </summary>
        internal double Volume { get; private set; }
        public Point3d Centroid { get; private set; }

        public static VolumeMassProperties Compute(Brep brep)
        {
            if (brep == null || !brep.IsSolid) return null;
            MeshOps.VolumeAndCentroid(brep.M, out double vol, out var c);
            return new VolumeMassProperties { Volume = vol, Centroid = c };
        }
    }

    // mesh algorithms shared by Mesh, Brep and Intersection
    internal static class MeshOps
    {
        public static double DefaultTolerance(Mesh m)
        {
            var b = m.GetBoundingBox(false);
            return b.IsValid ? 1e-9 * Math.Max(1, b.Diagonal.Length) : 1e-9;
        }

        // copy with coincident vertices merged (within tol; 0 = the default) and degenerate faces dropped
        public static Mesh Welded(Mesh m, double tol)
        {
            if (tol <= 0) tol = DefaultTolerance(m);
            var r = new Mesh();
            var map = new int[m.V.Count];
            var cells = new Dictionary<(long, long, long), List<int>>();
            for (int i = 0; i < m.V.Count; i++)
            {
                var p = m.V[i];
                long cx = (long)Math.Floor(p.X / tol), cy = (long)Math.Floor(p.Y / tol), cz = (long)Math.Floor(p.Z / tol);
                int found = -1;
                for (long dx = -1; dx <= 1 && found < 0; dx++)
                    for (long dy = -1; dy <= 1 && found < 0; dy++)
                        for (long dz = -1; dz <= 1 && found < 0; dz++)
                            if (cells.TryGetValue((cx + dx, cy + dy, cz + dz), out var list))
                                foreach (int k in list) if (r.V[k].DistanceTo(p) <= tol) { found = k; break; }
                if (found < 0)
                {
                    r.V.Add(p);
                    found = r.V.Count - 1;
                    if (!cells.TryGetValue((cx, cy, cz), out var l)) cells[(cx, cy, cz)] = l = new List<int>();
                    l.Add(found);
                }
                map[i] = found;
            }
            foreach (var (a, b, c) in m.Triangles())
            {
                int x = map[a], y = map[b], z = map[c];
                if (x != y && y != z && z != x) r.F.Add(new MeshFace(x, y, z));
            }
            return r;
        }

        public static Dictionary<(int, int), List<int>> EdgeFaces(Mesh m)
        {
            var d = new Dictionary<(int, int), List<int>>();
            for (int fi = 0; fi < m.F.Count; fi++)
            {
                var f = m.F[fi];
                int[] c = f.IsTriangle ? new[] { f.A, f.B, f.C } : new[] { f.A, f.B, f.C, f.D };
                for (int k = 0; k < c.Length; k++)
                {
                    int a = c[k], b = c[(k + 1) % c.Length];
                    var key = a < b ? (a, b) : (b, a);
                    if (!d.TryGetValue(key, out var l)) d[key] = l = new List<int>();
                    l.Add(fi);
                }
            }
            return d;
        }

        // drops pairs of faces on the same vertices (a face met from both sides)
        public static void CancelDoubleFaces(Mesh w)
        {
            var count = new Dictionary<(int, int, int), int>();
            (int, int, int) Key(MeshFace f) { var s = new[] { f.A, f.B, f.C }; Array.Sort(s); return (s[0], s[1], s[2]); }
            foreach (var f in w.F) count[Key(f)] = count.TryGetValue(Key(f), out int c) ? c + 1 : 1;
            var kept = w.F.Where(f => count[Key(f)] % 2 == 1).GroupBy(Key).Select(g => g.First()).ToList();
            w.F.Clear(); w.F.AddRange(kept);
        }

        public static int NakedEdgeCount(Mesh welded) => EdgeFaces(welded).Count(e => e.Value.Count != 2);

        public static bool IsSolid(Mesh m, bool weld = true)
        {
            var w = weld ? Welded(m, 0) : m;
            return w.F.Count >= 4 && EdgeFaces(w).All(e => e.Value.Count == 2);
        }

        // makes every connected part's faces agree in winding with their neighbours
        public static void UnifyOrientation(Mesh m)
        {
            var ef = EdgeFaces(m);
            var done = new bool[m.F.Count];
            for (int s = 0; s < m.F.Count; s++)
            {
                if (done[s]) continue;
                done[s] = true;
                var queue = new Queue<int>();
                queue.Enqueue(s);
                while (queue.Count > 0)
                {
                    int fi = queue.Dequeue();
                    var f = m.F[fi];
                    int[] c = { f.A, f.B, f.C };
                    for (int k = 0; k < 3; k++)
                    {
                        int a = c[k], b = c[(k + 1) % 3];
                        foreach (int g in ef[a < b ? (a, b) : (b, a)])
                        {
                            if (done[g] || g == fi) continue;
                            done[g] = true;
                            var h = m.F[g];
                            // a consistent neighbour runs the shared edge the other way (b -> a)
                            bool same = (h.A == a && h.B == b) || (h.B == a && h.C == b) || (h.C == a && h.A == b);
                            if (same) m.F[g] = new MeshFace(h.A, h.C, h.B);
                            queue.Enqueue(g);
                        }
                    }
                }
            }
        }

        public static void VolumeAndCentroid(Mesh m, out double volume, out Point3d centroid)
        {
            var box = m.GetBoundingBox(false);
            var r = box.IsValid ? box.Center : Point3d.Origin;
            double v = 0; var c = new Vector3d();
            foreach (var (ia, ib, ic) in m.Triangles())
            {
                var a = m.V[ia] - r; var b = m.V[ib] - r; var d = m.V[ic] - r;
                double vi = Vector3d.Dot(a, Vector3d.Cross(b, d)) / 6;
                v += vi;
                c = c + (a + b + d) * (vi / 4);
            }
            volume = Math.Abs(v);
            centroid = v != 0 ? r + c * (1 / v) : Point3d.Unset;
        }

        public static double Area(Mesh m)
        {
            double s = 0;
            foreach (var (a, b, c) in m.Triangles()) s += Vector3d.Cross(m.V[b] - m.V[a], m.V[c] - m.V[a]).Length / 2;
            return s;
        }

        // the plane's cut through the triangles, joined into polylines (closed loops end at their start)
        public static List<List<Point3d>> Slice(Mesh mesh, Plane plane, bool weld = true)
        {
            var m = weld ? Welded(mesh, 0) : mesh;
            var d = m.V.Select(p => plane.DistanceTo(p)).ToArray();
            // a vertex on the plane counts as above it; points are keyed by the vertex or the edge they lie on
            bool Above(int i) => d[i] >= 0;
            var pointOf = new Dictionary<(int, int), Point3d>();
            (int, int) Key(int a, int b)
            {
                // a below, b above
                if (d[b] == 0) { pointOf[(b, b)] = m.V[b]; return (b, b); }
                var k = a < b ? (a, b) : (b, a);
                if (!pointOf.ContainsKey(k))
                {
                    int lo = k.Item1, hi = k.Item2;
                    double t = d[lo] / (d[lo] - d[hi]);
                    pointOf[k] = m.V[lo] + (m.V[hi] - m.V[lo]) * t;
                }
                return k;
            }
            var segs = new Dictionary<((int, int), (int, int)), int>();
            foreach (var (a, b, c) in m.Triangles())
            {
                int[] t = { a, b, c };
                int nAbove = t.Count(Above);
                if (nAbove == 0 || nAbove == 3) continue;
                // the odd vertex out and the other two
                int odd = -1;
                for (int k = 0; k < 3; k++) if (Above(t[k]) == (nAbove == 1)) odd = k;
                int o = t[odd], p = t[(odd + 1) % 3], q = t[(odd + 2) % 3];
                var k1 = nAbove == 1 ? Key(p, o) : Key(o, p);
                var k2 = nAbove == 1 ? Key(q, o) : Key(o, q);
                if (k1 == k2) continue;
                var sk = k1.CompareTo(k2) < 0 ? (k1, k2) : (k2, k1);
                segs[sk] = segs.TryGetValue(sk, out int cnt) ? cnt + 1 : 1;
            }
            // a segment cut twice is where the surface only touches the plane
            var adj = new Dictionary<(int, int), List<(int, int)>>();
            foreach (var s in segs.Where(s => s.Value == 1).Select(s => s.Key))
            {
                if (!adj.TryGetValue(s.Item1, out var l1)) adj[s.Item1] = l1 = new List<(int, int)>();
                if (!adj.TryGetValue(s.Item2, out var l2)) adj[s.Item2] = l2 = new List<(int, int)>();
                l1.Add(s.Item2); l2.Add(s.Item1);
            }
            var usedSeg = new HashSet<((int, int), (int, int))>();
            bool Use((int, int) x, (int, int) y) => usedSeg.Add(x.CompareTo(y) < 0 ? (x, y) : (y, x));
            var result = new List<List<Point3d>>();
            // open chains first (start at an end), then loops
            var starts = adj.Keys.Where(k => adj[k].Count == 1).Concat(adj.Keys.OrderBy(k => k)).ToList();
            foreach (var s0 in starts)
            {
                while (true)
                {
                    var next0 = adj[s0].FirstOrDefault(n => !usedSeg.Contains(s0.CompareTo(n) < 0 ? (s0, n) : (n, s0)));
                    if (!adj[s0].Any(n => !usedSeg.Contains(s0.CompareTo(n) < 0 ? (s0, n) : (n, s0)))) break;
                    var chain = new List<(int, int)> { s0 };
                    var cur = s0; var next = next0;
                    while (true)
                    {
                        Use(cur, next);
                        chain.Add(next);
                        cur = next;
                        if (cur == s0) break;
                        var c2 = cur;
                        var cand = adj[cur].Where(n => !usedSeg.Contains(c2.CompareTo(n) < 0 ? (c2, n) : (n, c2))).ToList();
                        if (cand.Count == 0) break;
                        next = cand[0];
                    }
                    var pts = chain.Select(k => pointOf[k]).ToList();
                    result.Add(pts);
                }
            }
            return Curve.JoinPointLists(result, 1e3 * DefaultTolerance(m));
        }

        // polylines along naked edges (nakedOnly) or along naked and creased edges, split where they branch or kink
        public static List<List<Point3d>> EdgeChains(Mesh mesh, bool nakedOnly, bool weld = true)
        {
            var m = weld ? Welded(mesh, 0) : mesh;
            var ef = EdgeFaces(m);
            var normals = m.F.Select(f => Vector3d.Cross(m.V[f.B] - m.V[f.A], m.V[f.C] - m.V[f.A])).ToList();
            var edges = new List<(int, int)>();
            foreach (var e in ef.OrderBy(e => e.Key))
            {
                bool keep = e.Value.Count != 2;
                if (!keep && !nakedOnly)
                {
                    double ang = Vector3d.VectorAngle(normals[e.Value[0]], normals[e.Value[1]]);
                    keep = ang > Math.PI / 6 && ang != GeoMath.UnsetValue;
                }
                if (keep) edges.Add(e.Key);
            }
            var adj = new Dictionary<int, List<int>>();
            foreach (var (a, b) in edges)
            {
                if (!adj.TryGetValue(a, out var la)) adj[a] = la = new List<int>();
                if (!adj.TryGetValue(b, out var lb)) adj[b] = lb = new List<int>();
                la.Add(b); lb.Add(a);
            }
            // a vertex breaks a chain if it is not a simple pass-through or the chain kinks there
            bool Break(int v)
            {
                if (adj[v].Count != 2) return true;
                var d1 = m.V[v] - m.V[adj[v][0]]; var d2 = m.V[adj[v][1]] - m.V[v];
                return Vector3d.VectorAngle(d1, d2) > Math.PI / 6;
            }
            var used = new HashSet<(int, int)>();
            bool Take(int a, int b) => used.Add(a < b ? (a, b) : (b, a));
            bool Free(int a, int b) => !used.Contains(a < b ? (a, b) : (b, a));
            var result = new List<List<Point3d>>();
            var order = adj.Keys.Where(Break).OrderBy(v => v).Concat(adj.Keys.OrderBy(v => v)).ToList();
            foreach (int s in order)
            {
                foreach (int n0 in adj[s].OrderBy(x => x).ToList())
                {
                    if (!Free(s, n0)) continue;
                    var chain = new List<int> { s };
                    int cur = s, next = n0;
                    while (true)
                    {
                        Take(cur, next);
                        chain.Add(next);
                        cur = next;
                        if (cur == s || Break(cur)) break;
                        int c2 = cur;
                        var cand = adj[cur].Where(x => Free(c2, x)).OrderBy(x => x).ToList();
                        if (cand.Count == 0) break;
                        next = cand[0];
                    }
                    result.Add(chain.Select(i => m.V[i]).ToList());
                }
            }
            return result;
        }
    }
}

namespace Rhino.Geometry.Collections
{
    public class MeshVertexList : IEnumerable<Point3f>
    {
        private readonly Mesh mesh;
        internal MeshVertexList(Mesh mesh) { this.mesh = mesh; }

        public int Count => mesh.V.Count;
        /// <summary>
        /// The indexer is read-only in this stub, unlike RhinoCommon, whose vertex list also lets a
        /// vertex be set by index.
        /// </summary>
        public Point3f this[int index] => ToF(mesh.V[index]);

        // host-side helpers (tests build meshes)
        public int Add(double x, double y, double z) { mesh.V.Add(new Point3d(x, y, z)); return mesh.V.Count - 1; }
        public int Add(Point3d vertex) => Add(vertex.X, vertex.Y, vertex.Z);

        private static Point3f ToF(Point3d p) => new Point3f((float)p.X, (float)p.Y, (float)p.Z);

        public IEnumerator<Point3f> GetEnumerator() { foreach (var p in mesh.V) yield return ToF(p); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class MeshFaceList : IEnumerable<MeshFace>
    {
        private readonly Mesh mesh;
        internal MeshFaceList(Mesh mesh) { this.mesh = mesh; }

        public int Count => mesh.F.Count;
        /// <summary>
        /// The indexer is read-only in this stub, unlike RhinoCommon, whose face list also lets a
        /// face be replaced by index.
        /// </summary>
        public MeshFace this[int index] => mesh.F[index];

        // host-side helpers (tests build meshes)
        public int AddFace(int vertex1, int vertex2, int vertex3) { mesh.F.Add(new MeshFace(vertex1, vertex2, vertex3)); return mesh.F.Count - 1; }
        public int AddFace(int vertex1, int vertex2, int vertex3, int vertex4) { mesh.F.Add(new MeshFace(vertex1, vertex2, vertex3, vertex4)); return mesh.F.Count - 1; }

        public IEnumerator<MeshFace> GetEnumerator() => mesh.F.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
