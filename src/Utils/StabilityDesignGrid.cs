/*
 * Slices a hull with evenly spaced planes at whole-number offsets from the origin, limited to the
 * hull's bounding box. Sections are cut across X, waterlines across Z and buttocks across Y.
 * Source values 0 and 1 cut the Brep in hull.Hull, and value 2 contours hull.HullMesh; any other
 * value returns three empty lists. A null spacing leaves that family of curves empty.
 */
using Rhino;
using Rhino.Geometry;
using System.Collections.Generic;
using System.Linq;

namespace FenreDex.Utils
{
    /// <summary>
    /// Class holding non-essential methods for generation of the Design Grid and
    /// updating of design surfaces.
    /// </summary>
    public class StabilityDesignGrid
    {
        /// <summary>
        /// Spacings are expected to be positive whole numbers in model units. The plane lists are
        /// sorted by offset, so each output list runs in order from the most negative plane to the
        /// most positive.
        /// </summary>
        public static void ComputeDesignGridQuick(
        SFHull hull,
        int? secDist,
        int? watDist,
        int? butDist,
        out List<Curve> sections,
        out List<Curve> waterlines,
        out List<Curve> buttocks)
        {
            var secs = new List<Curve>();
            var wats = new List<Curve>();
            var buts = new List<Curve>();

            var secPlanes = new List<Plane>();
            var watPlanes = new List<Plane>();
            var butPlanes = new List<Plane>();

            // obter BoundingBox correto para MarienHull / MeshHull / Brep
            BoundingBox bbox = default;

            if (hull.Source == 0 || hull.Source == 1) // MarienHull / MeshHull
            {
                if (hull.Hull != null)
                    bbox = hull.Hull.GetBoundingBox(true);
            }
            else if (hull.Source == 2) // Mesh
            {
                if (hull.HullMesh != null)
                    bbox = hull.HullMesh.GetBoundingBox(true);
            }

            // ---------- Planos das secções ----------
            if (secDist != null)
            {
                // For example, with secDist 500 and the box spanning X −1200 to 8300, planes go at
                // 0, 500, … 8000 (17 planes) and then −500 and −1000.
                for (int i = 0; i <= bbox.Max.X; i += secDist.Value)
                {
                    var pl = new Plane(new Point3d(i, 0, 0), Vector3d.XAxis);
                    secPlanes.Add(pl);
                }
                // Zero is skipped because the positive pass has already added the plane at the
                // origin.
                for (int i = 0; i >= bbox.Min.X; i -= secDist.Value)
                {
                    if (i != 0)
                        secPlanes.Add(new Plane(new Point3d(i, 0, 0), Vector3d.XAxis));
                }
            }

            // ---------- Planos das waterlines ----------
            if (watDist != null)
            {
                // At most three waterlines above Z = 0 are produced. For example, with a spacing
                // of 200 and a Max.Z of 1500, only 200, 400 and 600 are kept. Z = 0 itself is
                // excluded in both passes.
                int maxWater = 3;   // máximo de WL positivas
                int addedPos = 0;

                for (int i = 0; i <= bbox.Max.Z; i += watDist.Value)
                {
                    if (i != 0)
                    {
                        if (addedPos >= maxWater)
                            break;

                        watPlanes.Add(new Plane(new Point3d(0, 0, i), Vector3d.ZAxis));
                        addedPos++;
                    }
                }

                // negativos (WL negative allowed)
                for (int i = 0; i >= bbox.Min.Z; i -= watDist.Value)
                {
                    if (i != 0)
                        watPlanes.Add(new Plane(new Point3d(0, 0, i), Vector3d.ZAxis));
                }
            }

            // ---------- Planos das buttocks ----------
            if (butDist != null)
            {
                // Unlike waterlines, buttocks include the Y = 0 centreline plane.
                for (int i = 0; i <= bbox.Max.Y; i += butDist.Value)
                {
                    butPlanes.Add(new Plane(new Point3d(0, i, 0), Vector3d.YAxis));
                }
                for (int i = 0; i >= bbox.Min.Y; i -= butDist.Value)
                {
                    if (i != 0)
                        butPlanes.Add(new Plane(new Point3d(0, i, 0), Vector3d.YAxis));
                }
            }

            // Sorting is needed because the negative passes append planes from zero outwards.
            secPlanes = secPlanes.OrderBy(p => p.Origin.X).ToList();
            watPlanes = watPlanes.OrderBy(p => p.Origin.Z).ToList();
            butPlanes = butPlanes.OrderBy(p => p.Origin.Y).ToList();


            // Needs an open document for its absolute tolerance.
            double tol = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;

            // ---------- INTERSEÇÕES ----------
            if (hull.Source == 0 || hull.Source == 1)   // MarienHull ou MeshHull
            {
                // SEÇÕES
                foreach (var bp in secPlanes)
                {
                    // Planes that miss the Brep or fail to intersect add nothing; the intersection
                    // points are not used.
                    if (Rhino.Geometry.Intersect.Intersection.BrepPlane(hull.Hull, bp, tol, out var cr, out var pts))
                        secs.AddRange(cr);
                }

                // WATERLINES
                foreach (var bp in watPlanes)
                {
                    if (Rhino.Geometry.Intersect.Intersection.BrepPlane(hull.Hull, bp, tol, out var cr, out var pts))
                        wats.AddRange(cr);
                }

                // BUTTOCKS
                foreach (var bp in butPlanes)
                {
                    if (Rhino.Geometry.Intersect.Intersection.BrepPlane(hull.Hull, bp, tol, out var cr, out var pts))
                        buts.AddRange(cr);
                }
            }
            else if (hull.Source == 2)   // Mesh
            {
                // Each plane adds the mesh contour polylines it produces, and a miss adds none.
                foreach (var bp in secPlanes)
                    secs.AddRange(Mesh.CreateContourCurves(hull.HullMesh, bp, tol));
                foreach (var bp in watPlanes)
                    wats.AddRange(Mesh.CreateContourCurves(hull.HullMesh, bp, tol));
                foreach (var bp in butPlanes)
                    buts.AddRange(Mesh.CreateContourCurves(hull.HullMesh, bp, tol));
            }

            sections = secs;
            buttocks = buts;
            waterlines = wats;
        }
    }
}
