// Stand-in for Rhino (RhinoCommon), Rhino.Geometry.Plane and Rhino.Geometry.Transform (real 4x4 math).
// Written from the callers in src/, not from RhinoCommon's code.
using System;

namespace Rhino.Geometry
{
    public struct Plane
    {
        private Point3d origin;
        private Vector3d xAxis;
        private Vector3d yAxis;
        private Vector3d zAxis;

        public Plane(Plane other) { this = other; }

        public Plane(Point3d origin, Vector3d normal)
        {
            var z = normal; z.Unitize();
            var x = Math.Abs(z.Z) > 0.9 ? Vector3d.XAxis + z * -z.X : Vector3d.Cross(Vector3d.ZAxis, z);
            x.Unitize();
            this.origin = origin; xAxis = x; zAxis = z; yAxis = Vector3d.Cross(z, x);
        }

        public Plane(Point3d origin, Vector3d xDirection, Vector3d yDirection)
        {
            var x = xDirection; x.Unitize();
            var y = yDirection + x * -Vector3d.Dot(yDirection, x); y.Unitize();
            this.origin = origin; xAxis = x; yAxis = y; zAxis = Vector3d.Cross(x, y);
        }

        public Point3d Origin => origin;
        public Vector3d XAxis => xAxis;
        public Vector3d YAxis => yAxis;
        public Vector3d Normal => zAxis;
        public double OriginX => origin.X;
        public double OriginY => origin.Y;
        public double OriginZ => origin.Z;

        public static Plane WorldXY => new Plane(Point3d.Origin, Vector3d.XAxis, Vector3d.YAxis);
        public static Plane WorldYZ => new Plane(Point3d.Origin, Vector3d.YAxis, Vector3d.ZAxis);
        public static Plane WorldZX => new Plane(Point3d.Origin, Vector3d.ZAxis, Vector3d.XAxis);
        public static Plane Unset
        {
            get { var p = new Plane(); p.origin = Point3d.Unset; p.xAxis = p.yAxis = p.zAxis = Vector3d.Unset; return p; }
        }

        public double DistanceTo(Point3d p) => Vector3d.Dot(p - origin, zAxis);

        public Point3d ClosestPoint(Point3d p) => p + zAxis * -DistanceTo(p);

        public bool Translate(Vector3d delta) { origin = origin + delta; return true; }

        public bool Transform(Transform xform)
        {
            var o = xform.Apply(origin);
            var x = xform.Apply(origin + xAxis) - o;
            var y = xform.Apply(origin + yAxis) - o;
            this = new Plane(o, x, y);
            return true;
        }

        // (u, v, w) coordinates of a point in this plane's frame
        internal Point3d ToLocal(Point3d p)
        {
            var d = p - origin;
            return new Point3d(Vector3d.Dot(d, xAxis), Vector3d.Dot(d, yAxis), Vector3d.Dot(d, zAxis));
        }

        internal Point3d PointAt(double u, double v) => origin + xAxis * u + yAxis * v;

        public override string ToString() =>
            "Origin=" + origin + " XAxis=" + xAxis + ", YAxis=" + yAxis + ", ZAxis=" + zAxis;
    }

    public struct Transform
    {
        // row-major 4x4
        private double[] m;

        public Transform(Transform t) { m = (double[])t.M.Clone(); }

        private Transform(double[] values) { m = values; }

        /// <summary>
        /// A default Transform acts as the identity here, because a null array is filled with the
        /// identity on first use; in RhinoCommon a default Transform struct is all zeros.
        /// </summary>
        private double[] M => m ?? (m = IdentityArray());

        /// <summary>
        /// Copies of this struct share one array once it exists, so a write through the indexer on
        /// one copy also shows in the others; RhinoCommon's Transform holds its sixteen values in
        /// the struct itself, so its copies are independent.
        /// </summary>
        internal double this[int row, int column]
        {
            get => M[row * 4 + column];
            set => M[row * 4 + column] = value;
        }

        private static double[] IdentityArray() => new double[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 };

        internal static Transform Identity => new Transform(IdentityArray());

        public static Transform Multiply(Transform a, Transform b)
        {
            var r = new double[16];
            var am = a.M; var bm = b.M;
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                {
                    double s = 0;
                    for (int k = 0; k < 4; k++) s += am[i * 4 + k] * bm[k * 4 + j];
                    r[i * 4 + j] = s;
                }
            return new Transform(r);
        }

        private static Transform Mul(params Transform[] ts)
        {
            var r = ts[0];
            for (int i = 1; i < ts.Length; i++) r = Multiply(r, ts[i]);
            return r;
        }

        public static Transform Translation(Vector3d motion)
        {
            var t = Identity;
            t[0, 3] = motion.X; t[1, 3] = motion.Y; t[2, 3] = motion.Z;
            return t;
        }

        public static Transform Scale(Point3d anchor, double scaleFactor) =>
            Scale(new Plane(anchor, Vector3d.XAxis, Vector3d.YAxis), scaleFactor, scaleFactor, scaleFactor);

        public static Transform Scale(Plane plane, double xScaleFactor, double yScaleFactor, double zScaleFactor)
        {
            // T(origin) * F * diag(s) * F^T * T(-origin)
            var f = FrameMatrix(plane.XAxis, plane.YAxis, plane.Normal);
            var s = Identity; s[0, 0] = xScaleFactor; s[1, 1] = yScaleFactor; s[2, 2] = zScaleFactor;
            return About(plane.Origin, Mul(f, s, Transpose3(f)));
        }

        public static Transform Rotation(double angleRadians, Point3d rotationCenter) =>
            Rotation(angleRadians, Vector3d.ZAxis, rotationCenter);

        public static Transform Rotation(double angleRadians, Vector3d rotationAxis, Point3d rotationCenter)
        {
            var a = rotationAxis; a.Unitize();
            double c = Math.Cos(angleRadians), s = Math.Sin(angleRadians), t = 1 - c;
            double x = a.X, y = a.Y, z = a.Z;
            var r = new Transform(new double[]
            {
                t * x * x + c,     t * x * y - s * z, t * x * z + s * y, 0,
                t * x * y + s * z, t * y * y + c,     t * y * z - s * x, 0,
                t * x * z - s * y, t * y * z + s * x, t * z * z + c,     0,
                0, 0, 0, 1
            });
            return About(rotationCenter, r);
        }

        public static Transform Rotation(Vector3d startDirection, Vector3d endDirection, Point3d rotationCenter)
        {
            var a = startDirection; a.Unitize();
            var b = endDirection; b.Unitize();
            var axis = Vector3d.Cross(a, b);
            double angle = Vector3d.VectorAngle(a, b);
            if (axis.Length < 1e-12)
            {
                if (Vector3d.Dot(a, b) > 0) return Identity;
                axis = Math.Abs(a.X) < 0.9 ? Vector3d.Cross(a, Vector3d.XAxis) : Vector3d.Cross(a, Vector3d.YAxis);
                angle = Math.PI;
            }
            return Rotation(angle, axis, rotationCenter);
        }

        public static Transform Mirror(Plane mirrorPlane)
        {
            var n = mirrorPlane.Normal;
            var r = Identity;
            r[0, 0] = 1 - 2 * n.X * n.X; r[0, 1] = -2 * n.X * n.Y; r[0, 2] = -2 * n.X * n.Z;
            r[1, 0] = -2 * n.Y * n.X; r[1, 1] = 1 - 2 * n.Y * n.Y; r[1, 2] = -2 * n.Y * n.Z;
            r[2, 0] = -2 * n.Z * n.X; r[2, 1] = -2 * n.Z * n.Y; r[2, 2] = 1 - 2 * n.Z * n.Z;
            return About(mirrorPlane.Origin, r);
        }

        public static Transform PlaneToPlane(Plane plane0, Plane plane1)
        {
            // world -> plane0 coordinates -> same coordinates in plane1
            var f0 = FrameMatrix(plane0.XAxis, plane0.YAxis, plane0.Normal);
            var f1 = FrameMatrix(plane1.XAxis, plane1.YAxis, plane1.Normal);
            return Mul(Translation(new Vector3d(plane1.Origin)), f1, Transpose3(f0), Translation(-new Vector3d(plane0.Origin)));
        }

        public static Transform ProjectAlong(Plane plane, Vector3d direction)
        {
            // p' = p - d * (n.(p - o)) / (n.d)
            var n = plane.Normal;
            double nd = Vector3d.Dot(n, direction);
            if (Math.Abs(nd) < 1e-300) return Identity;
            var r = Identity;
            double[] dv = { direction.X, direction.Y, direction.Z };
            double[] nv = { n.X, n.Y, n.Z };
            double no = Vector3d.Dot(n, new Vector3d(plane.Origin));
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++) r[i, j] -= dv[i] * nv[j] / nd;
                r[i, 3] = dv[i] * no / nd;
            }
            return r;
        }

        internal Point3d Apply(Point3d p)
        {
            var a = M;
            double x = a[0] * p.X + a[1] * p.Y + a[2] * p.Z + a[3];
            double y = a[4] * p.X + a[5] * p.Y + a[6] * p.Z + a[7];
            double z = a[8] * p.X + a[9] * p.Y + a[10] * p.Z + a[11];
            double w = a[12] * p.X + a[13] * p.Y + a[14] * p.Z + a[15];
            if (w != 1 && w != 0) { x /= w; y /= w; z /= w; }
            return new Point3d(x, y, z);
        }

        internal Vector3d ApplyVector(Vector3d v)
        {
            var a = M;
            return new Vector3d(a[0] * v.X + a[1] * v.Y + a[2] * v.Z, a[4] * v.X + a[5] * v.Y + a[6] * v.Z, a[8] * v.X + a[9] * v.Y + a[10] * v.Z);
        }

        private static Transform FrameMatrix(Vector3d x, Vector3d y, Vector3d z) => new Transform(new double[]
        {
            x.X, y.X, z.X, 0,
            x.Y, y.Y, z.Y, 0,
            x.Z, y.Z, z.Z, 0,
            0, 0, 0, 1
        });

        private static Transform Transpose3(Transform t)
        {
            var r = Identity;
            for (int i = 0; i < 3; i++) for (int j = 0; j < 3; j++) r[i, j] = t[j, i];
            return r;
        }

        private static Transform About(Point3d center, Transform linear) =>
            Mul(Translation(new Vector3d(center)), linear, Translation(-new Vector3d(center)));
    }
}
