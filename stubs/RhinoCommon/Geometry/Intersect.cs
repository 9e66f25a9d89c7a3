// Stand-in for Rhino (RhinoCommon), Rhino.Geometry.Intersect: curve/brep/mesh against a plane.
// Written from the callers in src/, not from RhinoCommon's code.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry.Intersect
{
    public static class Intersection
    {
        // crossings of the curve's segments with the plane; null when there are none
        public static CurveIntersections CurvePlane(Curve curve, Plane plane, double tolerance)
        {
            if (curve == null || curve.Points.Count < 2) return null;
            var pts = curve.Points;
            var events = new List<IntersectionEvent>();
            double acc = 0;
            void AddEvent(Point3d p, double t)
            {
                if (events.Count > 0 && Math.Abs(events[events.Count - 1].ParameterA - t) <= tolerance) return;
                if (curve.IsClosed && events.Count > 0 && Math.Abs(curve.GetLength() - t) <= tolerance && events[0].ParameterA <= tolerance) return;
                events.Add(new IntersectionEvent(p, t));
            }
            for (int i = 1; i < pts.Count; i++)
            {
                var a = pts[i - 1]; var b = pts[i];
                double s = a.DistanceTo(b);
                double da = plane.DistanceTo(a), db = plane.DistanceTo(b);
                if (Math.Abs(da) <= tolerance) AddEvent(a, acc);
                if (Math.Abs(da) > tolerance && Math.Abs(db) > tolerance && (da < 0) != (db < 0))
                {
                    double f = da / (da - db);
                    AddEvent(a + (b - a) * f, acc + s * f);
                }
                if (i == pts.Count - 1 && Math.Abs(db) <= tolerance) AddEvent(b, acc + s);
                acc += s;
            }
            return events.Count > 0 ? new CurveIntersections(events) : null;
        }

        public static Polyline[] MeshPlane(Mesh mesh, Plane plane)
        {
            if (mesh == null) return null;
            var r = MeshOps.Slice(mesh, plane).Select(p => new Polyline(p)).ToArray();
            return r.Length > 0 ? r : null;
        }

        /// <summary>
        /// tolerance is ignored and intersectionPoints is always empty in this stub, whereas
        /// RhinoCommon uses the tolerance and can report isolated points.
        /// </summary>
        public static bool BrepPlane(Brep brep, Plane plane, double tolerance, out Curve[] intersectionCurves, out Point3d[] intersectionPoints)
        {
            intersectionPoints = new Point3d[0];
            if (brep == null) { intersectionCurves = null; return false; }
            intersectionCurves = Brep.CreateContourCurves(brep, plane);
            return true;
        }
    }

    public class IntersectionEvent
    {
        internal IntersectionEvent(Point3d point, double parameter) { PointA = point; ParameterA = parameter; }

        public Point3d PointA { get; }
        public double ParameterA { get; }
    }

    public class CurveIntersections : IEnumerable<IntersectionEvent>
    {
        private readonly List<IntersectionEvent> events;
        internal CurveIntersections(List<IntersectionEvent> events) { this.events = events; }

        public int Count => events.Count;
        public IntersectionEvent this[int index] => events[index];

        public IEnumerator<IntersectionEvent> GetEnumerator() => events.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
