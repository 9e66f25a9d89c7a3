// Stand-in for Rhino (RhinoCommon), Rhino.Geometry shapes: BoundingBox, Line, Sphere, Arc, Rectangle3d, Polyline, and enums.
// Written from the callers in src/, not from RhinoCommon's code.
using System;
using System.Collections.Generic;

namespace Rhino.Geometry
{
    public struct BoundingBox
    {
        private Point3d min;
        private Point3d max;
        private bool valid;

        public BoundingBox(Point3d min, Point3d max)
        {
            this.min = min; this.max = max;
            valid = min.IsValid && max.IsValid && min.X <= max.X && min.Y <= max.Y && min.Z <= max.Z;
        }

        public BoundingBox(IEnumerable<Point3d> points)
        {
            min = max = Point3d.Unset; valid = false;
            foreach (var p in points) Add(p);
        }

        /// <summary>
        /// Both give the same invalid box with zeroed fields. In RhinoCommon, Empty has Min (1,0,0)
        /// and Max (-1,0,0), and Unset has Point3d.Unset corners. Center of either is the origin
        /// here.
        /// </summary>
        public static BoundingBox Empty => new BoundingBox();
        public static BoundingBox Unset => new BoundingBox();

        public bool IsValid => valid;
        /// <summary>
        /// For an invalid box, Min and Max give Point3d.Unset in this stub, while RhinoCommon
        /// returns the stored corners.
        /// </summary>
        public Point3d Min => valid ? min : Point3d.Unset;
        public Point3d Max => valid ? max : Point3d.Unset;
        public Point3d Center => new Point3d((min.X + max.X) / 2, (min.Y + max.Y) / 2, (min.Z + max.Z) / 2);
        public Vector3d Diagonal => valid ? max - min : new Vector3d();
        public double Area
        {
            get
            {
                if (!valid) return 0;
                var d = max - min;
                return 2 * (d.X * d.Y + d.Y * d.Z + d.Z * d.X);
            }
        }

        internal void Add(Point3d p)
        {
            if (!p.IsValid) return;
            if (!valid) { min = max = p; valid = true; return; }
            min = new Point3d(Math.Min(min.X, p.X), Math.Min(min.Y, p.Y), Math.Min(min.Z, p.Z));
            max = new Point3d(Math.Max(max.X, p.X), Math.Max(max.Y, p.Y), Math.Max(max.Z, p.Z));
        }

        public Point3d[] GetCorners()
        {
            if (!valid) return null;
            return new[]
            {
                new Point3d(min.X, min.Y, min.Z), new Point3d(max.X, min.Y, min.Z),
                new Point3d(max.X, max.Y, min.Z), new Point3d(min.X, max.Y, min.Z),
                new Point3d(min.X, min.Y, max.Z), new Point3d(max.X, min.Y, max.Z),
                new Point3d(max.X, max.Y, max.Z), new Point3d(min.X, max.Y, max.Z),
            };
        }

        public bool Transform(Transform xform)
        {
            if (!valid) return false;
            var corners = GetCorners();
            this = new BoundingBox();
            foreach (var c in corners) Add(xform.Apply(c));
            return true;
        }

        public void Union(BoundingBox other)
        {
            if (!other.valid) return;
            if (!valid) { this = other; return; }
            Add(other.min); Add(other.max);
        }

        public static BoundingBox Union(BoundingBox a, BoundingBox b) { var r = a; r.Union(b); return r; }

        public Brep ToBrep() => valid ? Brep.FromMesh(Mesh.CreateFromBox(this, 1, 1, 1)) : null;

        public override string ToString() => Min + " - " + Max;
    }

    public struct Line
    {
        public Point3d From;
        public Point3d To;

        public Line(Point3d from, Point3d to) { From = from; To = to; }
        public Line(Point3d start, Vector3d span) { From = start; To = start + span; }
        public Line(Point3d start, Vector3d direction, double length)
        {
            var d = direction; d.Unitize();
            From = start; To = start + d * length;
        }

        public double Length => From.DistanceTo(To);

        public Point3d PointAt(double t) => From + (To - From) * t;

        public Point3d PointAtLength(double distance)
        {
            double l = Length;
            return l > 0 ? PointAt(distance / l) : From;
        }

        public double DistanceTo(Point3d p, bool limitToFiniteSegment)
        {
            var d = To - From;
            double dd = Vector3d.Dot(d, d);
            double t = dd > 0 ? Vector3d.Dot(p - From, d) / dd : 0;
            if (limitToFiniteSegment) t = Math.Max(0, Math.Min(1, t));
            return PointAt(t).DistanceTo(p);
        }

        public bool Transform(Transform xform) { From = xform.Apply(From); To = xform.Apply(To); return true; }

        public NurbsCurve ToNurbsCurve() => new NurbsCurve(new[] { From, To });
    }

    public struct Sphere
    {
        public Point3d Center;
        public double Radius;

        public Sphere(Point3d center, double radius) { Center = center; Radius = radius; }
    }

    public struct Arc
    {
        private Point3d center;
        private Vector3d startDir;
        private Vector3d planeY;
        private double radius;
        private double angle;

        public Arc(Point3d pointA, Vector3d tangentA, Point3d pointB)
        {
            // circle through A and B, tangent to tangentA at A
            var t = tangentA; t.Unitize();
            var chord = pointB - pointA;
            var n = Vector3d.Cross(t, chord);
            if (n.Length < 1e-12 * Math.Max(1, chord.Length))
            {
                center = Point3d.Unset; startDir = chord; planeY = new Vector3d(); radius = 0; angle = 0;
                return;
            }
            n.Unitize();
            var toCenter = Vector3d.Cross(n, t);            // unit, perpendicular to t, in the arc's plane
            double r = Vector3d.Dot(chord, chord) / (2 * Vector3d.Dot(chord, toCenter));
            var c = pointA + toCenter * r;
            radius = Math.Abs(r);
            center = c;
            startDir = (pointA - c) * (1 / radius);
            planeY = t;                                      // direction of travel at A
            var eb = (pointB - c) * (1 / radius);
            angle = Math.Atan2(Vector3d.Dot(eb, planeY), Vector3d.Dot(eb, startDir));
            if (angle < 0) angle += 2 * Math.PI;
        }

        internal bool IsValid => center.IsValid && radius > 0;

        internal Point3d PointAtAngle(double a) => center + startDir * (radius * Math.Cos(a)) + planeY * (radius * Math.Sin(a));

        public NurbsCurve ToNurbsCurve()
        {
            if (!IsValid) return null;
            // RhinoCommon gives an exact rational arc. This stub samples points at most π/64
            // apart, with at least 8 segments, so a half circle (angle π) gets 64 segments through
            // 65 points.
            int n = Math.Max(8, (int)Math.Ceiling(angle / (Math.PI / 64)));
            var pts = new List<Point3d>();
            for (int i = 0; i <= n; i++) pts.Add(PointAtAngle(angle * i / n));
            return new NurbsCurve(pts);
        }
    }

    public struct Rectangle3d
    {
        private Point3d c0, c1, c2, c3;

        public Rectangle3d(Plane plane, Point3d cornerA, Point3d cornerB)
        {
            var a = plane.ToLocal(cornerA);
            var b = plane.ToLocal(cornerB);
            c0 = plane.PointAt(a.X, a.Y); c1 = plane.PointAt(b.X, a.Y);
            c2 = plane.PointAt(b.X, b.Y); c3 = plane.PointAt(a.X, b.Y);
        }

        public bool Transform(Transform xform)
        {
            c0 = xform.Apply(c0); c1 = xform.Apply(c1); c2 = xform.Apply(c2); c3 = xform.Apply(c3);
            return true;
        }

        public NurbsCurve ToNurbsCurve() => new NurbsCurve(new[] { c0, c1, c2, c3, c0 });
    }

    public class Polyline : List<Point3d>
    {
        internal Polyline(IEnumerable<Point3d> points) : base(points) { }

        public NurbsCurve ToNurbsCurve() => Count >= 2 ? new NurbsCurve(this) : null;
    }

    /// <summary>
    /// Only these members are declared. RhinoCommon's enums have more; for example, CurveEnd also
    /// has None, Start and Both.
    /// </summary>
    public enum CurveKnotStyle { Chord = 1, ChordSquareRoot = 2 }
    public enum CurveEnd { End = 2 }
    public enum CurveExtensionStyle { Line = 0 }
    public enum LoftType { Normal = 0 }
    public enum SilhouetteType { Boundary = 16 }
}
