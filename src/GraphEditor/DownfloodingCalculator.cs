/*
 * Finds, for each downflooding point, the first heel angle at which the point reaches Z = 0 or
 * goes below it, by scanning the hull's stability entries. CheckPoint sorts a single point into
 * one of three results. Compute turns point/color pairs into chart markers and lists by name the
 * points that never flood and those already submerged at the first available angle.
 */
using System.Collections.Generic;

using Eto.Drawing;
using Rhino.Geometry;

namespace FenreDex.GraphEditor
{
    public enum FloodResult { Floods, NeverFloods, AlreadyUnderwater }

    internal static class DownfloodingCalculator
    {
        public static FloodResult CheckPoint(SFHull hull, DownfloodingPt pt)
        {
            var angle = FindFloodingAngle(hull, pt, out bool alreadyUnderwater);
            // Order matters: an already-underwater point also has an angle, so the missing-angle
            // case must be tested first.
            if (!angle.HasValue)          return FloodResult.NeverFloods;
            if (alreadyUnderwater)        return FloodResult.AlreadyUnderwater;
            return FloodResult.Floods;
        }

        /// Calcola i DownfloodingMarker per le combinazioni punto×colore attive.
        /// I nomi dei punti che non affondano mai vengono inseriti in neverFloodedNames.
        public static List<DownfloodingMarker> Compute(
            SFHull hull, IEnumerable<(DownfloodingPt pt, Color color)> items,
            out List<string> neverFloodedNames,
            out List<string> alreadyUnderwaterNames)
        {
            neverFloodedNames      = new List<string>();
            alreadyUnderwaterNames = new List<string>();
            var result = new List<DownfloodingMarker>();
            if (hull == null || items == null) return result;

            // Each pair is handled on its own, so the same point listed twice gives two markers.
            foreach (var (pt, color) in items)
            {
                var angle = FindFloodingAngle(hull, pt, out bool alreadyUnderwater);
                if (angle.HasValue)
                {
                    result.Add(new DownfloodingMarker
                    {
                        Name       = pt.Name,
                        HeelAngle  = angle.Value,
                        Color      = color,
                    });
                    // An already-submerged point still gets a marker at its first angle, besides
                    // being named in this list.
                    if (alreadyUnderwater)
                        alreadyUnderwaterNames.Add(pt.Name);
                }
                else
                    neverFloodedNames.Add(pt.Name);
            }
            return result;
        }

        private static double? FindFloodingAngle(SFHull hull, DownfloodingPt pt, out bool alreadyUnderwater)
        {
            alreadyUnderwater = false;
            int firstAngle = -1;
            // The index i, from 0 to 180, is the angle returned; null entries are skipped.
            // Example: with entry 0 present and Z first at or below 0 at 37, the result is 37 with
            // alreadyUnderwater false. With Stability[0] null and the point submerged at 1, the
            // result is 1 with alreadyUnderwater true.
            for (int i = 0; i <= 180; i++)
            {
                var h = hull.Stability[i];
                if (h == null) continue;
                if (firstAngle < 0) firstAngle = i;

                // Moves the point by the transform that takes WorldXY onto this entry's FoR plane;
                // a resulting Z at or below zero counts as submerged.
                var xf  = Transform.PlaneToPlane(Plane.WorldXY, h.FoR);
                var p   = new Point3d(pt.Point);
                p.Transform(xf);

                if (p.Z <= 0)
                {
                    alreadyUnderwater = (i == firstAngle);
                    return i;
                }
            }
            // Reached when no entry is non-null, or when the point stays above Z = 0 at every
            // entry.
            return null;
        }
    }
}
