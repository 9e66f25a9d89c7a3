// Stand-in for Rhino (RhinoCommon), Rhino.Geometry.GeometryBase, Curve, NurbsCurve, AreaMassProperties.
// Curves are polylines underneath (a list of points); the parameter is the arc length.
// ProjectToBrep / ProjectToMesh: of a straight curve along a direction across it (the cut by the plane through
// both, kept over the curve); any other curve gives none.
// Written from the callers in src/, not from RhinoCommon's code.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    public abstract class GeometryBase
    {
        public virtual bool IsValid => true;
        public abstract BoundingBox GetBoundingBox(bool accurate);
        public abstract GeometryBase Duplicate();
        public abstract bool Transform(Transform xform);
        public bool Translate(Vector3d translationVector) => Transform(Geometry.Transform.Translation(translationVector));
    }

    public class Curve : GeometryBase
    {
        internal List<Point3d> Points;

        internal Curve(IEnumerable<Point3d> points)
        {
            Points = new List<Point3d>();
            foreach (var p in points)
                if (Points.Count == 0 || Points[Points.Count - 1] != p) Points.Add(p);
            if (Points.Count == 1) Points.Add(Points[0]);
        }

        public override bool IsValid => Points.Count >= 2 && GetLength() > 0;

        /// <summary>
        /// Unlike this stub, RhinoCommon gives here the curve's own parameter range, which in
        /// general does not run from 0 to the length, so values got from Domain, PointAt,
        /// DivideByCount or Split differ from RhinoCommon's for the same curve.
        /// </summary>
        public Interval Domain => new Interval(0, GetLength());
        public Point3d PointAtStart => Points.Count > 0 ? Points[0] : Point3d.Unset;
        public Point3d PointAtEnd => Points.Count > 0 ? Points[Points.Count - 1] : Point3d.Unset;

        internal double Tolerance => 1e-9 + 1e-9 * GetBoundingBox(false).Diagonal.Length;

        public bool IsClosed => Points.Count >= 4 && Points[0].DistanceTo(Points[Points.Count - 1]) <= Tolerance;

        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(Points);
        public override GeometryBase Duplicate() => DuplicateCurve();
        public Curve DuplicateCurve() => new NurbsCurve(Points);

        public override bool Transform(Transform xform)
        {
            for (int i = 0; i < Points.Count; i++) Points[i] = xform.Apply(Points[i]);
            return true;
        }

        public double GetLength()
        {
            double l = 0;
            for (int i = 1; i < Points.Count; i++) l += Points[i - 1].DistanceTo(Points[i]);
            return l;
        }

        public Point3d PointAt(double t) => PointAtLength(t);

        public Point3d PointAtLength(double length)
        {
            if (Points.Count == 0) return Point3d.Unset;
            if (length <= 0) return Points[0];
            double acc = 0;
            for (int i = 1; i < Points.Count; i++)
            {
                double s = Points[i - 1].DistanceTo(Points[i]);
                if (acc + s >= length && s > 0)
                    return Points[i - 1] + (Points[i] - Points[i - 1]) * ((length - acc) / s);
                acc += s;
            }
            return Points[Points.Count - 1];
        }

        // points of the polyline between two arc-length parameters (t0 < t1)
        internal List<Point3d> SubPoints(double t0, double t1)
        {
            var r = new List<Point3d> { PointAtLength(t0) };
            double acc = 0;
            for (int i = 1; i < Points.Count; i++)
            {
                acc += Points[i - 1].DistanceTo(Points[i]);
                if (acc > t0 && acc < t1 && i < Points.Count - 1) r.Add(Points[i]);
            }
            r.Add(PointAtLength(t1));
            return r;
        }

        public Curve[] Split(IEnumerable<double> t)
        {
            double len = GetLength();
            double eps = 1e-9 * Math.Max(1, len);
            var ts = t.Where(x => x > eps && x < len - eps).OrderBy(x => x).ToList();
            for (int i = ts.Count - 1; i > 0; i--) if (ts[i] - ts[i - 1] <= eps) ts.RemoveAt(i);
            if (ts.Count == 0) return new Curve[0];
            var result = new List<Curve>();
            if (IsClosed && !t.Any(x => Math.Abs(x) <= eps || Math.Abs(x - len) <= eps)) // a parameter at the seam splits there too
            {
                for (int i = 0; i + 1 < ts.Count; i++) result.Add(new NurbsCurve(SubPoints(ts[i], ts[i + 1])));
                var last = SubPoints(ts[ts.Count - 1], len);
                last.AddRange(SubPoints(0, ts[0]).Skip(1));
                result.Add(new NurbsCurve(last));
            }
            else
            {
                double prev = 0;
                foreach (var x in ts) { result.Add(new NurbsCurve(SubPoints(prev, x))); prev = x; }
                result.Add(new NurbsCurve(SubPoints(prev, len)));
            }
            return result.ToArray();
        }

        public bool ClosestPoints(Curve otherCurve, out Point3d pointOnThisCurve, out Point3d pointOnOtherCurve)
        {
            pointOnThisCurve = Point3d.Unset; pointOnOtherCurve = Point3d.Unset;
            if (otherCurve == null || Points.Count < 2 || otherCurve.Points.Count < 2) return false;
            double best = double.MaxValue;
            for (int i = 1; i < Points.Count; i++)
                for (int j = 1; j < otherCurve.Points.Count; j++)
                {
                    SegmentClosest(Points[i - 1], Points[i], otherCurve.Points[j - 1], otherCurve.Points[j], out var a, out var b);
                    double d = a.DistanceTo(b);
                    if (d < best) { best = d; pointOnThisCurve = a; pointOnOtherCurve = b; }
                }
            return true;
        }

        internal static void SegmentClosest(Point3d p0, Point3d p1, Point3d q0, Point3d q1, out Point3d a, out Point3d b)
        {
            var d1 = p1 - p0; var d2 = q1 - q0; var r = p0 - q0;
            double aa = Vector3d.Dot(d1, d1), ee = Vector3d.Dot(d2, d2), ff = Vector3d.Dot(d2, r);
            double s, t;
            if (aa <= 1e-300 && ee <= 1e-300) { a = p0; b = q0; return; }
            if (aa <= 1e-300) { s = 0; t = Clamp(ff / ee); }
            else
            {
                double c = Vector3d.Dot(d1, r);
                if (ee <= 1e-300) { t = 0; s = Clamp(-c / aa); }
                else
                {
                    double bb = Vector3d.Dot(d1, d2), den = aa * ee - bb * bb;
                    s = den > 1e-300 ? Clamp((bb * ff - c * ee) / den) : 0;
                    t = (bb * s + ff) / ee;
                    if (t < 0) { t = 0; s = Clamp(-c / aa); }
                    else if (t > 1) { t = 1; s = Clamp((bb - c) / aa); }
                }
            }
            a = p0 + d1 * s; b = q0 + d2 * t;
        }

        private static double Clamp(double x) => x < 0 ? 0 : x > 1 ? 1 : x;

        public bool IsInPlane(Plane testPlane, double tolerance) => Points.All(p => Math.Abs(testPlane.DistanceTo(p)) <= tolerance);

        // best plane through the points: Newell normal of the polygon, else any plane through a line
        internal bool TryGetPlane(out Plane plane)
        {
            plane = Plane.Unset;
            if (Points.Count < 2) return false;
            var n = new Vector3d();
            var c = new Point3d();
            for (int i = 0; i < Points.Count; i++)
            {
                var p = Points[i]; var q = Points[(i + 1) % Points.Count];
                n.X += (p.Y - q.Y) * (p.Z + q.Z);
                n.Y += (p.Z - q.Z) * (p.X + q.X);
                n.Z += (p.X - q.X) * (p.Y + q.Y);
                c = c + p;
            }
            c = c / Points.Count;
            if (n.Length <= 1e-12 * Math.Max(1, Math.Pow(GetBoundingBox(false).Diagonal.Length, 2))) return false;
            plane = new Plane(c, n);
            return true;
        }

        public bool IsPlanar()
        {
            double tol = 1e-6 * Math.Max(1, GetBoundingBox(false).Diagonal.Length);
            if (!TryGetPlane(out var pl)) return true; // a line (or a point) lies in a plane
            return IsInPlane(pl, tol);
        }

        public bool SetEndPoint(Point3d point)
        {
            if (Points.Count < 2) return false;
            Points[Points.Count - 1] = point;
            return true;
        }

        public bool MakeClosed(double tolerance)
        {
            if (IsClosed) return true;
            if (Points.Count < 3 || PointAtStart.DistanceTo(PointAtEnd) > tolerance) return false;
            Points[Points.Count - 1] = Points[0];
            return IsClosed;
        }

        public double[] DivideByCount(int segmentCount, bool includeEnds) => DivideByCount(segmentCount, includeEnds, out _);

        public double[] DivideByCount(int segmentCount, bool includeEnds, out Point3d[] points)
        {
            points = null;
            if (segmentCount < 1 || Points.Count < 2) return null;
            double len = GetLength();
            var ts = new List<double>();
            int last = IsClosed ? segmentCount - 1 : segmentCount;
            for (int i = 0; i <= last; i++)
            {
                if (!includeEnds && (i == 0 || i == segmentCount)) continue;
                ts.Add(len * i / segmentCount);
            }
            points = ts.Select(PointAtLength).ToArray();
            return ts.ToArray();
        }

        /// <summary>
        /// The degree is ignored and the given points become the polyline's vertices, so the curve
        /// passes through every one of them; in RhinoCommon they are control points of a curve of
        /// that degree, which in general passes through the two end points only.
        /// </summary>
        public static Curve CreateControlPointCurve(IEnumerable<Point3d> points, int degree)
        {
            var c = new NurbsCurve(points);
            return c.Points.Count >= 2 ? c : null;
        }

        /// <summary>
        /// Degree and knot style are ignored and the result is the polyline through the points,
        /// where RhinoCommon fits a smooth curve of that degree through them.
        /// </summary>
        public static Curve CreateInterpolatedCurve(IEnumerable<Point3d> points, int degree, CurveKnotStyle knots)
        {
            var c = new NurbsCurve(points);
            return c.Points.Count >= 2 ? c : null;
        }

        public static Curve[] JoinCurves(IEnumerable<Curve> inputCurves)
        {
            var pieces = inputCurves.Where(c => c != null && c.Points.Count >= 2).Select(c => new List<Point3d>(c.Points)).ToList();
            var box = new BoundingBox();
            foreach (var p in pieces) box.Union(new BoundingBox(p));
            double tol = box.IsValid ? 1e-6 * Math.Max(1, box.Diagonal.Length) : 1e-6;
            return JoinPointLists(pieces, tol).Select(p => (Curve)new NurbsCurve(p)).ToArray();
        }

        internal static List<List<Point3d>> JoinPointLists(List<List<Point3d>> pieces, double tol)
        {
            var used = new bool[pieces.Count];
            var result = new List<List<Point3d>>();
            for (int i = 0; i < pieces.Count; i++)
            {
                if (used[i]) continue;
                used[i] = true;
                var chain = new List<Point3d>(pieces[i]);
                bool grown = true;
                while (grown && !(chain.Count >= 3 && chain[0].DistanceTo(chain[chain.Count - 1]) <= tol))
                {
                    grown = false;
                    for (int j = 0; j < pieces.Count && !grown; j++)
                    {
                        if (used[j]) continue;
                        var p = pieces[j];
                        var end = chain[chain.Count - 1];
                        var start = chain[0];
                        if (end.DistanceTo(p[0]) <= tol) { chain.AddRange(p.Skip(1)); }
                        else if (end.DistanceTo(p[p.Count - 1]) <= tol) { var r = new List<Point3d>(p); r.Reverse(); chain.AddRange(r.Skip(1)); }
                        else if (start.DistanceTo(p[p.Count - 1]) <= tol) { chain.InsertRange(0, p.Take(p.Count - 1)); }
                        else if (start.DistanceTo(p[0]) <= tol) { var r = new List<Point3d>(p); r.Reverse(); chain.InsertRange(0, r.Take(r.Count - 1)); }
                        else continue;
                        used[j] = true; grown = true;
                    }
                }
                if (chain.Count >= 4 && chain[0].DistanceTo(chain[chain.Count - 1]) <= tol) chain[chain.Count - 1] = chain[0];
                result.Add(chain);
            }
            return result;
        }

        public static Curve[] ProjectToBrep(Curve curve, Brep brep, Vector3d direction, double tolerance) => ProjectToMesh(curve, brep?.M, direction, tolerance);

        // a straight curve along a direction across it: the mesh's cut by the plane through both, kept over the curve
        public static Curve[] ProjectToMesh(Curve curve, Mesh mesh, Vector3d direction, double tolerance)
        {
            // The tolerance argument is never read here; the join tolerance comes from the mesh's
            // size instead, unlike RhinoCommon, which projects within the tolerance it is given.
            if (curve == null || mesh == null || !curve.IsValid) return new Curve[0];
            var a = curve.PointAtStart; var u = curve.PointAtEnd - a; double len = u.Length;
            var n = Vector3d.Cross(u, direction);
            if (curve.GetLength() - len > curve.Tolerance || n.Length <= 1e-9 * len * direction.Length) return new Curve[0];
            u.Unitize();
            var segs = new List<List<Point3d>>();
            foreach (var pl in MeshOps.Slice(mesh, new Plane(a, n)))
                for (int i = 1; i < pl.Count; i++)
                {
                    // the part of each segment between the planes square to the curve at its ends
                    var d = pl[i] - pl[i - 1];
                    double s0 = Vector3d.Dot(pl[i - 1] - a, u), ds = Vector3d.Dot(d, u), t0 = 0, t1 = 1;
                    if (ds != 0) { t0 = Math.Max(0, Math.Min(-s0 / ds, (len - s0) / ds)); t1 = Math.Min(1, Math.Max(-s0 / ds, (len - s0) / ds)); }
                    else if (s0 < 0 || s0 > len) continue;
                    if (t1 > t0) segs.Add(new List<Point3d> { pl[i - 1] + d * t0, pl[i - 1] + d * t1 });
                }
            // joined, each starting at its end nearer the curve's start
            return JoinPointLists(segs, 1e3 * MeshOps.DefaultTolerance(mesh))
                .Select(p => (Curve)new NurbsCurve(p[0].DistanceTo(a) > p[p.Count - 1].DistanceTo(a) ? Enumerable.Reverse(p) : p)).ToArray();
        }

        public static Curve ProjectToPlane(Curve curve, Plane plane)
        {
            if (curve == null) return null;
            return new NurbsCurve(curve.Points.Select(plane.ClosestPoint));
        }
    }

    public class NurbsCurve : Curve
    {
        internal NurbsCurve(IEnumerable<Point3d> points) : base(points) { }

        public static NurbsCurve Create(bool periodic, int degree, IEnumerable<Point3d> points)
        {
            var pts = points.ToList();
            if (pts.Count < 2) return null;
            if (periodic && pts[0] != pts[pts.Count - 1]) pts.Add(pts[0]);
            return new NurbsCurve(pts);
        }

        /// <summary>
        /// Only CurveEnd.End moves a point, by pushing the last vertex along the final segment's
        /// direction; CurveEnd.Start or Both gives an unchanged copy and the style is ignored,
        /// whereas RhinoCommon extends the start for Start and both ends for Both.
        /// </summary>
        public Curve Extend(CurveEnd side, double length, CurveExtensionStyle style)
        {
            if (Points.Count < 2 || IsClosed) return null;
            var pts = new List<Point3d>(Points);
            if (side == CurveEnd.End)
            {
                var d = pts[pts.Count - 1] - pts[pts.Count - 2]; d.Unitize();
                pts[pts.Count - 1] = pts[pts.Count - 1] + d * length;
            }
            return new NurbsCurve(pts);
        }
    }

    public class AreaMassProperties
    {
        public double Area { get; private set; }
        public Point3d Centroid { get; private set; }
        public Vector3d CentroidCoordinatesMomentsOfInertia { get; private set; }

        public static AreaMassProperties Compute(Curve closedPlanarCurve)
        {
            var c = closedPlanarCurve;
            if (c == null || !c.IsClosed || !c.IsPlanar() || !c.TryGetPlane(out var plane)) return null;
            var pts = c.Points.Select(plane.ToLocal).ToList();
            double a = 0, cx = 0, cy = 0, sxx = 0, syy = 0, sxy = 0;
            for (int i = 0; i + 1 < pts.Count; i++)
            {
                double x0 = pts[i].X, y0 = pts[i].Y, x1 = pts[i + 1].X, y1 = pts[i + 1].Y;
                double cr = x0 * y1 - x1 * y0;
                a += cr;
                cx += (x0 + x1) * cr;
                cy += (y0 + y1) * cr;
                sxx += (x0 * x0 + x0 * x1 + x1 * x1) * cr;
                syy += (y0 * y0 + y0 * y1 + y1 * y1) * cr;
                sxy += (x0 * y1 + 2 * x0 * y0 + 2 * x1 * y1 + x1 * y0) * cr;
            }
            a /= 2;
            if (Math.Abs(a) <= 1e-14 * Math.Max(1, Math.Pow(c.GetBoundingBox(false).Diagonal.Length, 2))) return null;
            cx /= 6 * a; cy /= 6 * a;
            // second moments about the centroid, in the plane's frame (the signs cancel with a's)
            double iuu = sxx / 12 / a * Math.Abs(a) - Math.Abs(a) * cx * cx;
            double ivv = syy / 12 / a * Math.Abs(a) - Math.Abs(a) * cy * cy;
            double iuv = sxy / 24 / a * Math.Abs(a) - Math.Abs(a) * cx * cy;
            // world second-moment tensor M = sum of iuu*u u^T + ivv*v v^T + iuv*(u v^T + v u^T)
            var u = plane.XAxis; var v = plane.YAxis;
            double[] uu = { u.X, u.Y, u.Z }, vv = { v.X, v.Y, v.Z };
            var m = new double[3, 3];
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    m[i, j] = iuu * uu[i] * uu[j] + ivv * vv[i] * vv[j] + iuv * (uu[i] * vv[j] + vv[i] * uu[j]);
            return new AreaMassProperties
            {
                Area = Math.Abs(a),
                Centroid = plane.PointAt(cx, cy),
                CentroidCoordinatesMomentsOfInertia = new Vector3d(m[1, 1] + m[2, 2], m[0, 0] + m[2, 2], m[0, 0] + m[1, 1]),
            };
        }
    }
}
