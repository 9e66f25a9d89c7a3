// Stand-in for Rhino (RhinoCommon), Rhino.Geometry.Brep, Surface, NurbsSurface, Extrusion, BrepEdge, BrepVertex, Silhouette,
// and the Rhino.Geometry.Collections lists of a brep and a surface. A brep or surface holds a triangle mesh underneath.
// The boolean difference is real for a closed brep and a box that one face plane cuts (clip and cap); other cases: null.
// A NurbsSurface also keeps its control grid: CreateFromPoints and Rebuild give the clamped uniform B-spline it controls,
// CreateNetworkSurface a surface through its profile curves (Hull Design).
// Written from the callers in src/, not from RhinoCommon's code.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry.Collections;

namespace Rhino.Geometry
{
    public class Brep : GeometryBase
    {
        internal Mesh M = new Mesh();

        public Brep() { }

        // a brep over a copy of the mesh: coincident vertices welded, faces wound alike
        internal static Brep FromMesh(Mesh mesh, double tol = 0)
        {
            var m = MeshOps.Welded(mesh, tol);
            MeshOps.UnifyOrientation(m);
            if (MeshOps.IsSolid(m, false) && SignedVolume(m) < 0) m.Flip();
            return new Brep { M = m };
        }

        private static double SignedVolume(Mesh m)
        {
            double v = 0;
            foreach (var (a, b, c) in m.Triangles()) v += Vector3d.Dot(new Vector3d(m.V[a]), Vector3d.Cross(new Vector3d(m.V[b]), new Vector3d(m.V[c]))) / 6;
            return v;
        }

        // host-side helpers (tests): a brep over a mesh (open or closed), and a box
        public static Brep CreateFromMesh(Mesh mesh, bool trimmedTriangles) => mesh == null || mesh.F.Count == 0 ? null : FromMesh(mesh);
        public static Brep CreateFromBox(BoundingBox box) => box.ToBrep();

        /// <summary>
        /// Any brep whose mesh has at least one face counts as valid here, whereas RhinoCommon's
        /// IsValid checks the brep's topology and geometry.
        /// </summary>
        public override bool IsValid => M.F.Count > 0;
        public bool IsSolid => M.F.Count > 0 && MeshOps.IsSolid(M, false);

        public BrepEdgeList Edges => new BrepEdgeList(MeshOps.EdgeChains(M, false, false).Select(p => new BrepEdge(p)));
        /// <summary>
        /// This yields one BrepVertex for every vertex of the underlying mesh, so a face sampled
        /// from a NurbsSurface adds its whole sample grid. In RhinoCommon, brep vertices are only
        /// the topological corners where edges meet.
        /// </summary>
        public BrepVertexList Vertices => new BrepVertexList(M.V.Select(p => new BrepVertex(p)));

        public override BoundingBox GetBoundingBox(bool accurate) => M.GetBoundingBox(accurate);
        public override GeometryBase Duplicate() => DuplicateBrep();
        public Brep DuplicateBrep() => new Brep { M = M.DuplicateMesh() };
        public override bool Transform(Transform xform) => M.Transform(xform);

        public Curve[] DuplicateEdgeCurves() => DuplicateEdgeCurves(false);
        public Curve[] DuplicateEdgeCurves(bool nakedOnly) =>
            MeshOps.EdgeChains(M, nakedOnly, false).Select(p => (Curve)new NurbsCurve(p)).ToArray();

        public double GetArea() => MeshOps.Area(M);

        public double GetVolume()
        {
            if (!IsSolid) return 0;
            MeshOps.VolumeAndCentroid(M, out double v, out _);
            return v;
        }

        public static Curve[] CreateContourCurves(Brep brepToContour, Plane sectionPlane)
        {
            if (brepToContour == null) return new Curve[0];
            return MeshOps.Slice(brepToContour.M, sectionPlane, false).Select(p => (Curve)new NurbsCurve(p)).ToArray();
        }

        public static Brep[] CreateBooleanDifference(Brep firstBrep, Brep secondBrep, double tolerance) =>
            CreateBooleanDifference(firstBrep, secondBrep, tolerance, false);

        // a closed brep minus a box: wholly outside, a copy; wholly inside, none; one face plane through it, the part outside
        // that plane, clipped and capped, one solid per piece; anything else: null
        public static Brep[] CreateBooleanDifference(Brep firstBrep, Brep secondBrep, double tolerance, bool manifoldOnly)
        {
            // manifoldOnly is never read, so both overloads give the same result, unlike
            // RhinoCommon, which takes the flag into account.
            if (firstBrep == null || secondBrep == null || !firstBrep.IsSolid || !secondBrep.IsSolid) return null;
            BoundingBox box = secondBrep.GetBoundingBox(false), a = firstBrep.GetBoundingBox(false);
            var size = box.Max - box.Min;
            double boxVolume = size.X * size.Y * size.Z;
            if (Math.Abs(secondBrep.GetVolume() - boxVolume) > 1e-6 * boxVolume) return null; // not a box
            double[] lo = { box.Min.X, box.Min.Y, box.Min.Z }, hi = { box.Max.X, box.Max.Y, box.Max.Z };
            double[] alo = { a.Min.X, a.Min.Y, a.Min.Z }, ahi = { a.Max.X, a.Max.Y, a.Max.Z };
            var cuts = new List<Plane>();
            for (int k = 0; k < 3; k++)
            {
                if (ahi[k] <= lo[k] + tolerance || alo[k] >= hi[k] - tolerance) return new[] { firstBrep.DuplicateBrep() };
                var n = new Vector3d(k == 0 ? 1 : 0, k == 1 ? 1 : 0, k == 2 ? 1 : 0);
                if (alo[k] < lo[k] - tolerance) cuts.Add(new Plane(box.Min, -n));
                if (ahi[k] > hi[k] + tolerance) cuts.Add(new Plane(box.Max, n));
            }
            if (cuts.Count == 0) return new Brep[0];
            if (cuts.Count > 1) return null;

            // keep what lies on the plane or outside it (the plane's normal points out of the box)
            var m = MeshOps.Welded(firstBrep.M, 0);
            var plane = cuts[0];
            var d = m.V.Select(p => plane.DistanceTo(p)).ToArray();
            var r = new Mesh();
            r.V.AddRange(m.V);
            var onEdge = new Dictionary<(int, int), int>();
            int Cross(int i, int j)
            {
                // the same point as MeshOps.Slice computes on that edge
                var k = i < j ? (i, j) : (j, i);
                if (!onEdge.TryGetValue(k, out int id))
                {
                    double t = d[k.Item1] / (d[k.Item1] - d[k.Item2]);
                    r.V.Add(m.V[k.Item1] + (m.V[k.Item2] - m.V[k.Item1]) * t);
                    onEdge[k] = id = r.V.Count - 1;
                }
                return id;
            }
            foreach (var (i0, i1, i2) in m.Triangles())
            {
                int[] t = { i0, i1, i2 };
                var poly = new List<int>();
                for (int k = 0; k < 3; k++)
                {
                    int i = t[k], j = t[(k + 1) % 3];
                    if (d[i] >= 0) poly.Add(i);
                    if ((d[i] >= 0) != (d[j] >= 0) && d[d[i] >= 0 ? i : j] != 0) poly.Add(Cross(i, j));
                }
                for (int k = 1; k + 1 < poly.Count; k++) r.F.Add(new MeshFace(poly[0], poly[k], poly[k + 1]));
            }
            // each cut loop capped by a fan from its centroid
            foreach (var loop in MeshOps.Slice(m, plane, false).Where(l => l.Count >= 4 && l[0] == l[l.Count - 1]))
            {
                var c = new Point3d(loop.Skip(1).Average(p => p.X), loop.Skip(1).Average(p => p.Y), loop.Skip(1).Average(p => p.Z));
                int n0 = r.V.Count;
                r.V.Add(c);
                r.V.AddRange(loop);
                for (int k = 0; k + 1 < loop.Count; k++) r.F.Add(new MeshFace(n0, n0 + 1 + k, n0 + 2 + k));
            }
            var w = MeshOps.Welded(r, 0);
            if (w.F.Count == 0) return new Brep[0];
            return Components(w).Select(x => FromMesh(x)).ToArray();
        }

        // the merge of solids that do not overlap (shared faces cancel); overlapping solids: null
        public static Brep[] CreateBooleanUnion(IEnumerable<Brep> breps, double tolerance)
        {
            if (breps == null) return null;
            var list = breps.Where(b => b != null && b.IsValid).ToList();
            if (list.Count == 0) return null;
            if (list.Count == 1) return new[] { list[0].DuplicateBrep() };
            double tol = tolerance > 0 ? tolerance : 1e-6;
            for (int i = 0; i < list.Count; i++)
                for (int j = i + 1; j < list.Count; j++)
                {
                    if (!BoxesOverlap(list[i].GetBoundingBox(false), list[j].GetBoundingBox(false), tol)) continue;
                    if (!list[i].IsSolid || !list[j].IsSolid) return null;
                    if (AnyStrictlyInside(list[i].M, list[j].M, tol) || AnyStrictlyInside(list[j].M, list[i].M, tol)) return null;
                }
            var all = new Mesh();
            foreach (var b in list) all.Append(b.M);
            var w = MeshOps.Welded(all, tol);
            MeshOps.CancelDoubleFaces(w); // faces met from both sides are inside the union
            return Components(w).Select(m => FromMesh(m)).ToArray();
        }

        private static bool BoxesOverlap(BoundingBox a, BoundingBox b, double tol) =>
            a.Min.X < b.Max.X - tol && b.Min.X < a.Max.X - tol &&
            a.Min.Y < b.Max.Y - tol && b.Min.Y < a.Max.Y - tol &&
            a.Min.Z < b.Max.Z - tol && b.Min.Z < a.Max.Z - tol;

        private static bool AnyStrictlyInside(Mesh a, Mesh b, double tol)
        {
            var box = b.GetBoundingBox(false);
            foreach (var p in a.V)
            {
                if (p.X <= box.Min.X || p.Y <= box.Min.Y || p.Z <= box.Min.Z || p.X >= box.Max.X || p.Y >= box.Max.Y || p.Z >= box.Max.Z) continue;
                if (Inside(b, p, new Vector3d(0.5773, 0.5774, 0.5772), tol) && Inside(b, p, new Vector3d(-0.4083, 0.8165, -0.4081), tol)) return true;
            }
            return false;
        }

        // ray parity; a point on the surface is not inside
        private static bool Inside(Mesh m, Point3d p, Vector3d dir, double tol)
        {
            int hits = 0;
            foreach (var (ia, ib, ic) in m.Triangles())
            {
                var a = m.V[ia]; var e1 = m.V[ib] - a; var e2 = m.V[ic] - a;
                var h = Vector3d.Cross(dir, e2);
                double det = Vector3d.Dot(e1, h);
                if (Math.Abs(det) < 1e-300) continue;
                var s = p - a;
                double u = Vector3d.Dot(s, h) / det;
                if (u < 0 || u > 1) continue;
                var q = Vector3d.Cross(s, e1);
                double v = Vector3d.Dot(dir, q) / det;
                if (v < 0 || u + v > 1) continue;
                double t = Vector3d.Dot(e2, q) / det;
                if (Math.Abs(t) <= tol) return false;
                if (t > 0) hits++;
            }
            return hits % 2 == 1;
        }

        // faces grouped by shared vertices
        private static List<Mesh> Components(Mesh m)
        {
            var parent = Enumerable.Range(0, m.V.Count).ToArray();
            int Find(int x) { while (parent[x] != x) x = parent[x] = parent[parent[x]]; return x; }
            foreach (var f in m.F) { parent[Find(f.B)] = Find(f.A); parent[Find(f.C)] = Find(f.A); parent[Find(f.D)] = Find(f.A); }
            var groups = new Dictionary<int, Mesh>();
            var order = new List<int>();
            foreach (var f in m.F)
            {
                int r = Find(f.A);
                if (!groups.TryGetValue(r, out var g)) { groups[r] = g = new Mesh(); g.V.AddRange(m.V); order.Add(r); }
                g.F.Add(f);
            }
            return order.Select(r => Compact(groups[r])).ToList();
        }

        private static Mesh Compact(Mesh m)
        {
            var map = new Dictionary<int, int>();
            var r = new Mesh();
            int Id(int i) { if (!map.TryGetValue(i, out int k)) { r.V.Add(m.V[i]); map[i] = k = r.V.Count - 1; } return k; }
            foreach (var f in m.F) r.F.Add(new MeshFace(Id(f.A), Id(f.B), Id(f.C), Id(f.D)));
            return r;
        }

        public static Brep[] JoinBreps(IEnumerable<Brep> brepsToJoin, double tolerance)
        {
            if (brepsToJoin == null) return null;
            var all = new Mesh();
            foreach (var b in brepsToJoin) if (b != null) all.Append(b.M);
            if (all.F.Count == 0) return null;
            var w = MeshOps.Welded(all, tolerance);
            MeshOps.CancelDoubleFaces(w);
            return Components(w).Select(m => FromMesh(m)).ToArray();
        }

        // a ruled strip between consecutive curves (resampled to equal point counts when they differ)
        public static Brep[] CreateFromLoft(IEnumerable<Curve> curves, Point3d start, Point3d end, LoftType loftType, bool closed)
        {
            // start, end and loftType are never read, so every loft has the same shape whatever
            // loftType asks for. RhinoCommon shapes the loft by its type and uses start and end,
            // when they are set, as point ends of the loft.
            var cs = curves?.Where(c => c != null).ToList();
            if (cs == null || cs.Count < 2) return new Brep[0];
            int n = cs.Max(c => c.Points.Count);
            var rows = cs.Select(c => c.Points.Count == n ? new List<Point3d>(c.Points) : Resample(c, n)).ToList();
            if (closed) rows.Add(rows[0]);
            var m = new Mesh();
            foreach (var r in rows) m.V.AddRange(r);
            for (int k = 0; k + 1 < rows.Count; k++)
                for (int i = 0; i + 1 < n; i++)
                {
                    int a = k * n + i, b = k * n + i + 1, c = (k + 1) * n + i + 1, d = (k + 1) * n + i;
                    m.F.Add(new MeshFace(a, b, c));
                    m.F.Add(new MeshFace(a, c, d));
                }
            var w = MeshOps.Welded(m, 0);
            if (w.F.Count == 0) return new Brep[0];
            return new[] { FromMesh(w) };
        }

        private static List<Point3d> Resample(Curve c, int n)
        {
            var len = c.GetLength();
            var r = new List<Point3d>();
            for (int i = 0; i < n; i++) r.Add(c.PointAtLength(len * i / (n - 1)));
            return r;
        }

        public static Brep[] CreatePlanarBreps(Curve inputLoop, double tolerance) => CreatePlanarBreps(new[] { inputLoop }, tolerance);

        public static Brep[] CreatePlanarBreps(IEnumerable<Curve> inputLoops, double tolerance)
        {
            // tolerance is never read in this stub, unlike RhinoCommon, which uses it to decide
            // whether the loops are planar and closed.
            if (inputLoops == null) return null;
            var result = new List<Brep>();
            foreach (var c in Curve.JoinCurves(inputLoops.Where(x => x != null)))
            {
                if (!c.IsClosed || !c.IsPlanar() || !c.TryGetPlane(out var plane)) continue;
                var m = Triangulate(c.Points, plane);
                if (m != null && m.F.Count > 0) result.Add(FromMesh(m));
            }
            return result.Count > 0 ? result.ToArray() : null;
        }

        // ear clipping of a closed planar loop, in the plane's frame
        private static Mesh Triangulate(List<Point3d> loop, Plane plane)
        {
            var pts = new List<Point3d>(loop);
            if (pts.Count > 1 && pts[0].DistanceTo(pts[pts.Count - 1]) <= 1e-12 * (1 + pts[0].DistanceTo(Point3d.Origin))) pts.RemoveAt(pts.Count - 1);
            if (pts.Count < 3) return null;
            var uv = pts.Select(plane.ToLocal).ToList();
            double area = 0;
            for (int i = 0; i < uv.Count; i++) { var p = uv[i]; var q = uv[(i + 1) % uv.Count]; area += p.X * q.Y - q.X * p.Y; }
            var idx = Enumerable.Range(0, pts.Count).ToList();
            if (area < 0) idx.Reverse();
            var m = new Mesh();
            m.V.AddRange(pts);
            double Cross(int a, int b, int c) => (uv[b].X - uv[a].X) * (uv[c].Y - uv[a].Y) - (uv[b].Y - uv[a].Y) * (uv[c].X - uv[a].X);
            bool InTri(int p, int a, int b, int c) => Cross(a, b, p) >= 0 && Cross(b, c, p) >= 0 && Cross(c, a, p) >= 0;
            int guard = 0;
            while (idx.Count > 3 && guard++ < 100000)
            {
                bool clipped = false;
                for (int i = 0; i < idx.Count && !clipped; i++)
                {
                    int a = idx[(i + idx.Count - 1) % idx.Count], b = idx[i], c = idx[(i + 1) % idx.Count];
                    double cr = Cross(a, b, c);
                    if (cr < 0) continue;
                    if (cr == 0) { idx.RemoveAt(i); clipped = true; break; } // collinear: drop the vertex
                    bool ear = true;
                    foreach (int p in idx)
                    {
                        if (p == a || p == b || p == c) continue;
                        if (uv[p].X == uv[a].X && uv[p].Y == uv[a].Y || uv[p].X == uv[c].X && uv[p].Y == uv[c].Y) continue;
                        if (InTri(p, a, b, c)) { ear = false; break; }
                    }
                    if (!ear) continue;
                    m.F.Add(new MeshFace(a, b, c));
                    idx.RemoveAt(i);
                    clipped = true;
                }
                if (!clipped)
                {
                    // not simple: clip the first convex corner anyway
                    int a = idx[idx.Count - 1], b = idx[0], c = idx[1];
                    m.F.Add(new MeshFace(a, b, c));
                    idx.RemoveAt(0);
                }
            }
            if (idx.Count == 3 && Cross(idx[0], idx[1], idx[2]) != 0) m.F.Add(new MeshFace(idx[0], idx[1], idx[2]));
            return m;
        }
    }

    public class Surface : GeometryBase
    {
        internal Mesh M = new Mesh();

        internal Surface() { }

        public override bool IsValid => M.F.Count > 0;
        public override BoundingBox GetBoundingBox(bool accurate) => M.GetBoundingBox(accurate);
        public override GeometryBase Duplicate() { var s = (Surface)MemberwiseClone(); s.M = M.DuplicateMesh(); return s; }
        public override bool Transform(Transform xform) => M.Transform(xform);

        public Brep ToBrep() => M.F.Count > 0 ? Brep.FromMesh(M) : null;
    }

    public class NurbsSurface : Surface
    {
        private Point3d[,] grid = new Point3d[0, 0];
        private int du = 1, dv = 1;

        internal NurbsSurface() { }

        public NurbsSurfacePointList Points => new NurbsSurfacePointList(grid);

        // the surface a grid of control points gives: a clamped uniform B-spline (degree 1: through the points);
        // the mesh underneath samples it
        private static NurbsSurface FromGrid(Point3d[,] g, int uDegree, int vDegree)
        {
            int nu = g.GetLength(0), nv = g.GetLength(1);
            if (nu < 2 || nv < 2 || uDegree < 1 || vDegree < 1) return null;
            var s = new NurbsSurface { grid = g, du = Math.Min(uDegree, nu - 1), dv = Math.Min(vDegree, nv - 1) };
            int su = Math.Max(nu, 33), sv = Math.Max(nv, 33);
            for (int i = 0; i < su; i++)
                for (int j = 0; j < sv; j++)
                {
                    s.M.V.Add(s.PointAt((double)i / (su - 1), (double)j / (sv - 1)));
                    if (i > 0 && j > 0) s.M.F.Add(new MeshFace((i - 1) * sv + j - 1, i * sv + j - 1, i * sv + j, (i - 1) * sv + j));
                }
            return s;
        }

        private Point3d PointAt(double u, double v)
        {
            var bu = Basis(grid.GetLength(0), du, u); var bv = Basis(grid.GetLength(1), dv, v);
            var q = new Vector3d();
            for (int i = 0; i < bu.Length; i++)
                for (int j = 0; j < bv.Length; j++)
                    if (bu[i] * bv[j] != 0) q = q + new Vector3d(grid[i, j]) * (bu[i] * bv[j]);
            return new Point3d(q.X, q.Y, q.Z);
        }

        // the n clamped uniform B-spline basis functions of degree p at t in [0, 1] (Cox-de Boor)
        private static double[] Basis(int n, int p, double t)
        {
            var k = Enumerable.Range(0, n + p + 1).Select(i => Math.Clamp((i - p) / (double)(n - p), 0, 1)).ToArray();
            var b = Enumerable.Range(0, n + p).Select(i => k[i] <= t && (t < k[i + 1] || t >= 1 && k[i] < 1 && k[i + 1] >= 1) ? 1.0 : 0).ToArray();
            for (int d = 1; d <= p; d++)
                for (int i = 0; i + d < n + p; i++)
                    b[i] = (k[i + d] > k[i] ? (t - k[i]) / (k[i + d] - k[i]) * b[i] : 0)
                         + (k[i + d + 1] > k[i + 1] ? (k[i + d + 1] - t) / (k[i + d + 1] - k[i + 1]) * b[i + 1] : 0);
            return b.Take(n).ToArray();
        }

        // control points sampled on this surface at uniform parameters
        public NurbsSurface Rebuild(int uDegree, int vDegree, int uPointCount, int vPointCount)
        {
            if (uPointCount < 2 || vPointCount < 2) return null;
            var g = new Point3d[uPointCount, vPointCount];
            for (int i = 0; i < uPointCount; i++)
                for (int j = 0; j < vPointCount; j++) g[i, j] = PointAt((double)i / (uPointCount - 1), (double)j / (vPointCount - 1));
            return FromGrid(g, uDegree, vDegree);
        }

        // points u-major: points[u * vCount + v]
        public static NurbsSurface CreateFromPoints(IEnumerable<Point3d> points, int uCount, int vCount, int uDegree, int vDegree)
        {
            var pts = points?.ToList();
            if (pts == null || uCount < 2 || vCount < 2 || pts.Count != uCount * vCount) return null;
            var g = new Point3d[uCount, vCount];
            for (int i = 0; i < uCount; i++)
                for (int j = 0; j < vCount; j++) g[i, j] = pts[i * vCount + j];
            return FromGrid(g, uDegree, vDegree);
        }

        // through the u curves (profiles), each sampled by arc length along u; along v, in x, from one profile to the next
        // ordered by x: level at the inner profiles (as a sheer at the largest section), a parabola towards the end ones;
        // the v curves are not used
        public static NurbsSurface CreateNetworkSurface(IEnumerable<Curve> uCurves, int uContinuityStart, int uContinuityEnd,
            IEnumerable<Curve> vCurves, int vContinuityStart, int vContinuityEnd,
            double edgeTolerance, double interiorTolerance, double angleTolerance, out int error)
        {
            // The continuity and tolerance arguments are never read, unlike RhinoCommon, which
            // fits the surface to them. error stays 1 for every null return and becomes 0 only on
            // success.
            error = 1;
            var cs = uCurves?.Where(c => c != null && c.IsValid).OrderBy(c => c.PointAtStart.X + c.PointAtEnd.X).ToList();
            if (cs == null || cs.Count < 2) return null;
            const int nu = 25, nv = 33;
            var g = new Point3d[nu, nv];
            for (int i = 0; i < nu; i++)
            {
                var p = cs.Select(c => c.PointAtLength(c.GetLength() * i / (nu - 1))).ToList();
                for (int k = 1; k < p.Count; k++) if (p[k].X - p[k - 1].X <= 1e-9) return null;
                for (int j = 0; j < nv; j++)
                {
                    double x = p[0].X + (p[p.Count - 1].X - p[0].X) * j / (nv - 1);
                    int k = 0;
                    while (k + 2 < p.Count && x > p[k + 1].X) k++;
                    double t = (x - p[k].X) / (p[k + 1].X - p[k].X);
                    bool a = k > 0, b = k + 2 < p.Count;
                    g[i, j] = p[k] + (p[k + 1] - p[k]) * (a && b ? t * t * (3 - 2 * t) : a ? t * t : b ? t * (2 - t) : t);
                }
            }
            error = 0;
            return FromGrid(g, 1, 1);
        }

        public override bool Transform(Transform xform)
        {
            for (int i = 0; i < grid.GetLength(0); i++)
                for (int j = 0; j < grid.GetLength(1); j++) grid[i, j] = xform.Apply(grid[i, j]);
            return base.Transform(xform);
        }
    }

    public class Extrusion : Surface
    {
        internal Extrusion() { }
    }

    public class BrepEdge : Curve
    {
        internal BrepEdge(IEnumerable<Point3d> points) : base(points) { }
    }

    public class BrepVertex
    {
        internal BrepVertex(Point3d location) { Location = location; }
        public Point3d Location { get; }
    }

    public class Silhouette
    {
        public Curve Curve { get; private set; }

        /// <summary>
        /// Always returns an empty array whatever the geometry, unlike RhinoCommon, which computes
        /// the silhouette curves of the geometry as seen along the camera direction.
        /// </summary>
        public static Silhouette[] Compute(GeometryBase geometry, SilhouetteType silhouetteType, Vector3d parallelCameraDirection,
            double tolerance, double angleToleranceRadians) => new Silhouette[0];
    }
}

namespace Rhino.Geometry.Collections
{
    /// <summary>
    /// This list can only be enumerated, unlike RhinoCommon's BrepEdgeList, which also offers Count
    /// and an index.
    /// </summary>
    public class BrepEdgeList : IEnumerable<BrepEdge>
    {
        private readonly List<BrepEdge> edges;
        internal BrepEdgeList(IEnumerable<BrepEdge> edges) { this.edges = edges.ToList(); }

        public IEnumerator<BrepEdge> GetEnumerator() => edges.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class BrepVertexList : IEnumerable<BrepVertex>
    {
        private readonly List<BrepVertex> vertices;
        internal BrepVertexList(IEnumerable<BrepVertex> vertices) { this.vertices = vertices.ToList(); }

        public IEnumerator<BrepVertex> GetEnumerator() => vertices.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class NurbsSurfacePointList : IEnumerable<ControlPoint>
    {
        private readonly Point3d[,] grid;
        internal NurbsSurfacePointList(Point3d[,] grid) { this.grid = grid; }

        public int CountU => grid.GetLength(0);
        public int CountV => grid.GetLength(1);

        public bool GetPoint(int u, int v, out Point3d point)
        {
            point = Point3d.Unset;
            if (u < 0 || v < 0 || u >= CountU || v >= CountV) return false;
            point = grid[u, v];
            return true;
        }

        public IEnumerator<ControlPoint> GetEnumerator()
        {
            for (int i = 0; i < CountU; i++)
                for (int j = 0; j < CountV; j++) yield return new ControlPoint(grid[i, j]);
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
