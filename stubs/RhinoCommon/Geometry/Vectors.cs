// Stand-in for Rhino (RhinoCommon), Rhino.Geometry value types: Point3d, Point3f, Vector3d, Interval, ControlPoint.
// Written from the callers in src/, not from RhinoCommon's code.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Rhino.Geometry
{
    public struct Point3d : IEquatable<Point3d>
    {
        public double X;
        public double Y;
        public double Z;

        public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public Point3d(Point3d p) { X = p.X; Y = p.Y; Z = p.Z; }
        public Point3d(Point3f p) { X = p.X; Y = p.Y; Z = p.Z; }

        public static Point3d Origin => new Point3d(0, 0, 0);
        public static Point3d Unset => new Point3d(GeoMath.UnsetValue, GeoMath.UnsetValue, GeoMath.UnsetValue);

        public bool IsValid => GeoMath.IsValid(X) && GeoMath.IsValid(Y) && GeoMath.IsValid(Z);

        public double DistanceTo(Point3d other) => (this - other).Length;

        public void Transform(Transform xform) { this = xform.Apply(this); }

        public static Point3d[] SortAndCullPointList(IEnumerable<Point3d> points, double minimumDistance)
        {
            var list = new List<Point3d>(points);
            list.Sort((a, b) => a.X != b.X ? a.X.CompareTo(b.X) : a.Y != b.Y ? a.Y.CompareTo(b.Y) : a.Z.CompareTo(b.Z));
            var result = new List<Point3d>();
            foreach (var p in list)
            {
                bool near = false;
                foreach (var q in result) if (p.DistanceTo(q) <= minimumDistance) { near = true; break; }
                if (!near) result.Add(p);
            }
            return result.ToArray();
        }

        public static Point3d operator +(Point3d a, Point3d b) => new Point3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Point3d operator +(Point3d a, Vector3d b) => new Point3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Point3d operator /(Point3d a, double t) => new Point3d(a.X / t, a.Y / t, a.Z / t);
        public static bool operator ==(Point3d a, Point3d b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        public static bool operator !=(Point3d a, Point3d b) => !(a == b);

        public bool Equals(Point3d other) => this == other;
        public override bool Equals(object obj) => obj is Point3d p && this == p;
        public override int GetHashCode() => HashCode.Combine(X, Y, Z);
        public override string ToString() => GeoMath.Format(X) + "," + GeoMath.Format(Y) + "," + GeoMath.Format(Z);
    }

    public struct Point3f
    {
        public float X;
        public float Y;
        public float Z;

        internal Point3f(float x, float y, float z) { X = x; Y = y; Z = z; }

        public override string ToString() => GeoMath.Format(X) + "," + GeoMath.Format(Y) + "," + GeoMath.Format(Z);
    }

    public struct Vector3d : IEquatable<Vector3d>
    {
        public double X;
        public double Y;
        public double Z;

        public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public Vector3d(Point3d p) { X = p.X; Y = p.Y; Z = p.Z; }
        public Vector3d(Vector3d v) { X = v.X; Y = v.Y; Z = v.Z; }

        public static Vector3d XAxis => new Vector3d(1, 0, 0);
        public static Vector3d YAxis => new Vector3d(0, 1, 0);
        public static Vector3d ZAxis => new Vector3d(0, 0, 1);
        public static Vector3d Unset => new Vector3d(GeoMath.UnsetValue, GeoMath.UnsetValue, GeoMath.UnsetValue);

        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);

        public bool Reverse() { X = -X; Y = -Y; Z = -Z; return true; }

        internal bool Unitize()
        {
            double l = Length;
            if (l <= 0 || double.IsNaN(l)) return false;
            X /= l; Y /= l; Z /= l;
            return true;
        }

        public static double VectorAngle(Vector3d a, Vector3d b)
        {
            double la = a.Length, lb = b.Length;
            if (la <= 0 || lb <= 0) return GeoMath.UnsetValue;
            double c = Dot(a, b) / (la * lb);
            return Math.Acos(Math.Max(-1.0, Math.Min(1.0, c)));
        }

        internal static double Dot(Vector3d a, Vector3d b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        internal static Vector3d Cross(Vector3d a, Vector3d b) => new Vector3d(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);

        public static Vector3d operator +(Vector3d a, Vector3d b) => new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3d operator -(Vector3d a) => new Vector3d(-a.X, -a.Y, -a.Z);
        public static Vector3d operator *(Vector3d a, double t) => new Vector3d(a.X * t, a.Y * t, a.Z * t);
        public static bool operator ==(Vector3d a, Vector3d b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        public static bool operator !=(Vector3d a, Vector3d b) => !(a == b);

        public bool Equals(Vector3d other) => this == other;
        public override bool Equals(object obj) => obj is Vector3d v && this == v;
        public override int GetHashCode() => HashCode.Combine(X, Y, Z);
        public override string ToString() => GeoMath.Format(X) + "," + GeoMath.Format(Y) + "," + GeoMath.Format(Z);
    }

    public struct Interval
    {
        private readonly double t0;
        private readonly double t1;

        internal Interval(double t0, double t1) { this.t0 = t0; this.t1 = t1; }

        public double Max => Math.Max(t0, t1);
    }

    public struct ControlPoint
    {
        public double X;
        public double Y;
        public double Z;

        internal ControlPoint(Point3d p) { X = p.X; Y = p.Y; Z = p.Z; }
    }

    internal static class GeoMath
    {
        public const double UnsetValue = -1.23432101234321e+308;
        public static bool IsValid(double x) => x != UnsetValue && !double.IsNaN(x) && !double.IsInfinity(x);
        public static string Format(double x) => x == 0 ? "0" : x.ToString("R", CultureInfo.InvariantCulture);
        public static string Format(float x) => x == 0 ? "0" : x.ToString("R", CultureInfo.InvariantCulture);
    }
}
