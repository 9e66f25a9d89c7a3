/*
 * Turns an SFHull's grid-plane curves, Brep edges, mesh silhouettes and reference lines into
 * objects in RhinoDoc.ActiveDoc, under a parent layer with one child layer per category and one
 * sub-layer per plane tag. CreateLinesplan projects everything onto the three world planes and
 * lays the results out as flat panels: the ZX profile in a frame at the origin, the YZ body plan
 * in a frame to its right, and the XY plan in a frame above the profile. CreateLinesplanInPlace
 * bakes 3D duplicates where they already are. Both methods read the same seven-entry nullable
 * colour list, in which a null entry skips that category's geometry. Objects land on whichever
 * layer is current, so each batch switches the document's current layer first, and the parent
 * layer is made current again at the end.
 */
using Eto.Forms;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Rhino.Display;
using Rhino.UI;
using Rhino.Runtime.InteropWrappers;

namespace FenreDex
{
    /// <summary>
    /// Holds no state of its own; both methods return nothing and write all their output into the
    /// active Rhino document.
    /// </summary>
    public static class LinesplanUtils
    {

        /// <summary>
        /// Needs bakeColors to hold at least seven entries, read by position. The geometry is
        /// gathered per view first, then every view is rotated and translated into its own panel,
        /// and only then is it added to the document. The three view lists and the per-tag
        /// dictionaries share the same curve objects, so each transform step moves both. The `name`
        /// argument becomes the parent layer's name.
        /// </summary>
        public static void CreateLinesplan(SFHull hull, List<Color?> bakeColors, string name)
        {
            // The order of bakeColors differs from the category index used everywhere else: here 0
            // is DWL and 4 is edges, while in `layers` 0 is Edges and 4 is DWL. The block near the
            // layer setup maps each colour across to the right layer index.
            var dwlColor = bakeColors[0];
            var sectionsColor = bakeColors[1];
            var buttocksColor = bakeColors[2];
            var waterlineColor = bakeColors[3];
            var edgesColor = bakeColors[4];
            var silhouettesColor = bakeColors[5];
            var supportLinesColor = bakeColors[6];

            // Each outer list is one view, and its inner index is the category index of the
            // `layers` array. curvesList holds XY projections (the plan), curvesListTop holds ZX
            // projections (the profile) and curvesListFront holds YZ projections (the body plan).
            // curvesListSides collects the three frame rectangles.
            var curvesList = new List<List<Curve>>();
            var curvesListTop = new List<List<Curve>>();
            var curvesListFront = new List<List<Curve>>();
            var curvesListSides = new List<Curve>();
            // These dictionaries are keyed by plane tag and hold the very Curve objects also
            // placed in the view lists. They are moved by the view transforms without being
            // touched directly, and the per-tag sub-layers are baked from them. Categories 1 to 4
            // in the view lists are never baked as such; there they only feed the frame bounding
            // boxes.
            var curvesTextTops = new Dictionary<string, List<Curve>>();
            var curvesTextFronts = new Dictionary<string, List<Curve>>();
            var curvesTextSides = new Dictionary<string, List<Curve>>();
            // Despite the names, tagPointsTop follows the plan view (XY), tagPointsFront follows
            // the profile (ZX) and tagPointsSides follows the body plan (YZ). Each point goes
            // through exactly the same transforms as its view's curves.
            var tagPointsTop = new Dictionary<string, Point3d>();
            var tagPointsFront = new Dictionary<string, Point3d>();
            var tagPointsSides = new Dictionary<string, Point3d>();

            // Creates one slot per category in each view, so that index 6 (support lines) and
            // every lower index exist before anything is added.
            for (int i = 0; i < 7; i++)
            {
                curvesList.Add(new List<Curve>());
                curvesListTop.Add(new List<Curve>());
                curvesListFront.Add(new List<Curve>());
                curvesList.Add(new List<Curve>());
            }

            // The hull's bounding box sets the gap size, the plan frame's size and the plan view's
            // placement. The profile and body-plan frames instead use the boxes of their own
            // transformed curves.
            var boundingBox = hull.GetBoundingBox();

            // For Source 0 the box's Max.Y is replaced by -Min.Y, so the box spans from Min.Y to
            // its mirror. For example, Min.Y = -4 and Max.Y = 0.5 become -4 and 4, which sizes the
            // plan frame for both sides of the hull.
            if (hull.Source == 0)
            {
                // Flip y-axis for this type of hull as it is different in From 3dm files
                boundingBox = new BoundingBox(boundingBox.Min, new Point3d(boundingBox.Max.X, -boundingBox.Min.Y, boundingBox.Max.Z));
            }

            // The gap is one sixth of the hull length: a length of 60 gives a gap of 10 and an
            // offsetVector of (10, 10, 0). The gap is the margin inside every frame, and
            // offsetVector moves each view's minimum corner one gap inside its frame.
            var hullLength = boundingBox.Max.X - boundingBox.Min.X;
            var gapBetweenPlans = hullLength / 6;
            var offsetVector = new Vector3d(gapBetweenPlans, gapBetweenPlans, 0);

            if (supportLinesColor != null)
            {
                // The box diagonal is the starting line for all three support lines. Each pair of
                // projections below flattens it onto a single world axis.
                var XLine = new Line(boundingBox.Min, boundingBox.Max);
                Curve supportLinesTop = XLine.ToNurbsCurve();

                // Projecting onto XY sets z to 0, and projecting onto ZX then sets y to 0. What
                // remains is a line on world X from (Min.X, 0, 0) to (Max.X, 0, 0).
                supportLinesTop = Curve.ProjectToPlane(supportLinesTop, Plane.WorldXY);
                supportLinesTop = Curve.ProjectToPlane(supportLinesTop, Plane.WorldZX);
                // Curve is a reference type, so supportLinesTop2 is the same object and the scale
                // changes supportLinesTop itself. The factor is (L + gap/1.3)/L: with L = 60 and
                // gap = 10 that is about 1.128, which adds roughly 7.7 to the length around the
                // point at half the domain's maximum parameter.
                var supportLinesTop2 = supportLinesTop;
                supportLinesTop2.Transform(Transform.Scale(supportLinesTop2.PointAt(supportLinesTop2.Domain.Max / 2), (supportLinesTop.GetLength() + gapBetweenPlans / 1.3) / supportLinesTop.GetLength()));

                Curve supportLinesFront = XLine.ToNurbsCurve();
                // Projecting onto YZ and then ZX leaves a vertical line on world Z from Min.Z to
                // Max.Z at x = y = 0. It is extended in the same way as the X line.
                supportLinesFront = Curve.ProjectToPlane(supportLinesFront, Plane.WorldYZ);
                supportLinesFront = Curve.ProjectToPlane(supportLinesFront, Plane.WorldZX);
                var supportLinesFront2 = supportLinesFront;
                supportLinesFront2.Transform(Transform.Scale(supportLinesFront2.PointAt(supportLinesFront2.Domain.Max / 2), (supportLinesFront.GetLength() + gapBetweenPlans / 1.3) / supportLinesFront.GetLength()));

                Curve supportLinesSides = XLine.ToNurbsCurve();
                // Projecting onto XY and then YZ leaves a line on world Y from Min.Y to Max.Y at x
                // = z = 0, extended by the same rule.
                supportLinesSides = Curve.ProjectToPlane(supportLinesSides, Plane.WorldXY);
                supportLinesSides = Curve.ProjectToPlane(supportLinesSides, Plane.WorldYZ);
                var supportLinesSides2 = supportLinesSides;
                supportLinesSides2.Transform(Transform.Scale(supportLinesSides2.PointAt(supportLinesSides2.Domain.Max / 2), (supportLinesSides.GetLength() + gapBetweenPlans / 1.3) / supportLinesSides.GetLength()));

                // A separate copy is needed because the profile list is rotated and moved
                // differently from the plan list, and one shared object would receive both sets of
                // transforms. The copy is taken after the scale, so it is already extended.
                var verticalTopLine = supportLinesTop.DuplicateCurve();
                // The tick marks are one tenth of the hull height and centred on the world origin.
                // A height of 8 gives ticks from -0.4 to 0.4, and after the view transforms they
                // mark where the origin falls in each panel.
                var verticalLineHeight = (boundingBox.Max.Z - boundingBox.Min.Z) / 10;
                var zAxis = new Line(new Point3d(0, 0, -verticalLineHeight / 2), new Point3d(0, 0, verticalLineHeight / 2)).ToNurbsCurve();
                var yAxis = new Line(new Point3d(0, -verticalLineHeight / 2, 0), new Point3d(0, verticalLineHeight / 2, 0)).ToNurbsCurve();

                // Add at start
                curvesList[6].Add(supportLinesTop);
                // The plan gets the X line and a Y tick, and the profile gets the X line and a Z
                // tick that the rotation later turns upright. The body plan gets both the full Z
                // and Y lines plus the tick. zAxis is duplicated for the profile because the
                // original object goes to the body plan.
                curvesList[6].Add(yAxis);
                curvesListTop[6].Add(verticalTopLine);
                curvesListTop[6].Add(zAxis.DuplicateCurve());
                curvesListFront[6].Add(supportLinesFront);
                curvesListFront[6].Add(supportLinesSides);
                curvesListFront[6].Add(zAxis);
            }

            // Edges need a Brep in hull.Hull, which is read only for Source 0 or 1. For Source 2
            // this method uses hull.HullMesh instead and draws no edges.
            if ((hull.Source == 0 || hull.Source == 1) && hull.Hull != null)
            {
                if (edgesColor != null)
                {
                    // BrepEdge derives from Curve, so the edges copy straight into a List<Curve>.
                    // ProjectToPlane returns new curves, so the Brep's own edges are left unmoved
                    // while one projection per edge goes into each view at index 0.
                    var brepEdges = new List<Curve>(hull.Hull.Edges);

                    foreach (var curve in brepEdges)
                    {
                        curvesList[0].Add(Curve.ProjectToPlane(curve, Plane.WorldXY));
                        curvesListTop[0].Add(Curve.ProjectToPlane(curve, Plane.WorldZX));
                        curvesListFront[0].Add(Curve.ProjectToPlane(curve, Plane.WorldYZ));
                    }
                }
            }

            if (silhouettesColor != null)
            {
                // For Source 0 or 1 the Brep is meshed with render-quality settings and all
                // resulting pieces are appended into one mesh. A null meshing result is treated as
                // no pieces. For Source 2 the hull's own mesh is used, and any other Source leaves
                // an empty mesh, which yields no outlines.
                var brepMesh = new Mesh();
                if (hull.Source == 0 || hull.Source == 1)
                {
                    var meshingParameters = new MeshingParameters();
                    meshingParameters = MeshingParameters.QualityRenderMesh;
                    var meshArray = Mesh.CreateFromBrep(hull.Hull, meshingParameters);

                    foreach (var meshPart in meshArray ?? new Mesh[0])
                    {
                        brepMesh.Append(meshPart);
                    }
                }
                else if (hull.Source == 2)
                {
                    brepMesh = hull.HullMesh;
                }

                // Each world plane's outlines go to the view that plane belongs to: XY to the
                // plan, ZX to the profile and YZ to the body plan. A null result for a plane
                // simply adds nothing to that view.
                var outlinesTop = brepMesh.GetOutlines(Plane.WorldXY);
                var outlinesFront = brepMesh.GetOutlines(Plane.WorldZX);
                var outlinesSides = brepMesh.GetOutlines(Plane.WorldYZ);


                if (outlinesTop != null)
                {
                    foreach (var outline in outlinesTop)
                    {
                        curvesList[5].Add(outline.ToNurbsCurve());
                    }
                }

                if (outlinesFront != null)
                {
                    foreach (var outline in outlinesFront)
                    {
                        curvesListTop[5].Add(outline.ToNurbsCurve());
                    }
                }

                if (outlinesSides != null)
                {
                    foreach (var outline in outlinesSides)
                    {
                        curvesListFront[5].Add(outline.ToNurbsCurve());
                    }
                }
            }

            if (dwlColor != null)
            {
                // ComputeTagPoint runs before TagPoint is read below. DWL curves fill category 4
                // in all three views, but their tag dots are recorded only for the profile and the
                // body plan.
                foreach (var plane in hull.DesignDWL)
                {
                    // Add the test of the plan
                    plane.ComputeTagPoint();
                    var text = plane.GetTag();

                    foreach (var curve3d in plane.Curves)
                    {
                        var curve2dTop = Curve.ProjectToPlane(curve3d, Plane.WorldXY);
                        var curve2dFront = Curve.ProjectToPlane(curve3d, Plane.WorldZX);
                        var curve2dSides = Curve.ProjectToPlane(curve3d, Plane.WorldYZ);

                        curvesList[4].Add(curve2dTop);
                        curvesListTop[4].Add(curve2dFront);
                        curvesListFront[4].Add(curve2dSides);

                        // Lists are created on first sight of a tag and appended to afterwards.
                        // Planes that share a tag, even in different categories, therefore merge
                        // into one list, and every sub-layer with that tag later receives all of
                        // those curves.
                        if (!curvesTextTops.ContainsKey(text))
                        {
                            curvesTextTops[text] = new List<Curve>();
                        }
                        if (!curvesTextFronts.ContainsKey(text))
                        {
                            curvesTextFronts[text] = new List<Curve>();
                        }
                        if (!curvesTextSides.ContainsKey(text))
                        {
                            curvesTextSides[text] = new List<Curve>();
                        }

                        curvesTextTops[text].Add(curve2dTop);
                        curvesTextFronts[text].Add(curve2dFront);
                        curvesTextSides[text].Add(curve2dSides);
                    }

                    // Only the first plane seen with a tag sets its point. Categories run in the
                    // order DWL, buttocks, waterlines, sections, so an earlier category keeps its
                    // point. Zeroing one coordinate puts the point on the view plane; for example,
                    // TagPoint (12, 3, 2) becomes (12, 0, 2) for the profile.
                    if (!tagPointsFront.ContainsKey(text))
                    {
                        tagPointsFront[text] = new Point3d(plane.TagPoint.X, 0, plane.TagPoint.Z);
                    }
                    if (!tagPointsSides.ContainsKey(text))
                    {
                        tagPointsSides[text] = new Point3d(0, plane.TagPoint.Y, plane.TagPoint.Z);
                    }
                }
            }

            // Buttock curves fill category 2, and their tag dots are recorded for the plan and
            // body-plan views.
            if (buttocksColor != null)
            {
                foreach (var plane in hull.Buttocks)
                {
                    // Add the test of the plan
                    plane.ComputeTagPoint();
                    var text = plane.GetTag();

                    foreach (var curve3d in plane.Curves)
                    {
                        var curve2dTop = Curve.ProjectToPlane(curve3d, Plane.WorldXY);
                        var curve2dFront = Curve.ProjectToPlane(curve3d, Plane.WorldZX);
                        var curve2dSides = Curve.ProjectToPlane(curve3d, Plane.WorldYZ);
                        curvesList[2].Add(curve2dTop);
                        curvesListTop[2].Add(curve2dFront);
                        curvesListFront[2].Add(curve2dSides);

                        if (!curvesTextTops.ContainsKey(text))
                        {
                            curvesTextTops[text] = new List<Curve>();
                        }
                        if (!curvesTextFronts.ContainsKey(text))
                        {
                            curvesTextFronts[text] = new List<Curve>();
                        }
                        if (!curvesTextSides.ContainsKey(text))
                        {
                            curvesTextSides[text] = new List<Curve>();
                        }

                        curvesTextTops[text].Add(curve2dTop);
                        curvesTextFronts[text].Add(curve2dFront);
                        curvesTextSides[text].Add(curve2dSides);

                        // Also add the symmetrical
                        var curve3dMirror = curve3d.DuplicateCurve();
                        curve3dMirror.Transform(Transform.Mirror(new Plane(hull.FoR.Origin, hull.FoR.YAxis)));
                        var curve2dSidesMirror = Curve.ProjectToPlane(curve3dMirror, Plane.WorldYZ);

                        curvesListFront[2].Add(curve2dSidesMirror);
                        curvesTextSides[text].Add(curve2dSidesMirror);
                    }

                    if (!tagPointsTop.ContainsKey(text))
                    {
                        tagPointsTop[text] = new Point3d(plane.TagPoint.X, plane.TagPoint.Y, 0);
                    }
                    if (!tagPointsSides.ContainsKey(text))
                    {
                        tagPointsSides[text] = new Point3d(0, plane.TagPoint.Y, plane.TagPoint.Z);
                    }
                }
            }

            // Waterline curves fill category 3 and get a mirrored copy in the body plan, as
            // buttocks do. Their tag dots are recorded for the profile and the body plan.
            if (waterlineColor != null)
            {
                foreach (var plane in hull.Waterlines)
                {
                    // Add the test of the plan
                    plane.ComputeTagPoint();
                    var text = plane.GetTag();

                    foreach (var curve3d in plane.Curves)
                    {
                        var curve2dTop = Curve.ProjectToPlane(curve3d, Plane.WorldXY);
                        var curve2dFront = Curve.ProjectToPlane(curve3d, Plane.WorldZX);
                        var curve2dSides = Curve.ProjectToPlane(curve3d, Plane.WorldYZ);
                        curvesList[3].Add(curve2dTop);
                        curvesListTop[3].Add(curve2dFront);
                        curvesListFront[3].Add(curve2dSides);

                        if (!curvesTextTops.ContainsKey(text))
                        {
                            curvesTextTops[text] = new List<Curve>();
                        }
                        if (!curvesTextFronts.ContainsKey(text))
                        {
                            curvesTextFronts[text] = new List<Curve>();
                        }
                        if (!curvesTextSides.ContainsKey(text))
                        {
                            curvesTextSides[text] = new List<Curve>();
                        }

                        curvesTextTops[text].Add(curve2dTop);
                        curvesTextFronts[text].Add(curve2dFront);
                        curvesTextSides[text].Add(curve2dSides);

                        // Also add the symmetrical
                        var curve3dMirror = curve3d.DuplicateCurve();
                        curve3dMirror.Transform(Transform.Mirror(new Plane(hull.FoR.Origin, hull.FoR.YAxis)));
                        var curve2dSidesMirror = Curve.ProjectToPlane(curve3dMirror, Plane.WorldYZ);

                        curvesListFront[3].Add(curve2dSidesMirror);
                        curvesTextSides[text].Add(curve2dSidesMirror);
                    }

                    if (!tagPointsFront.ContainsKey(text))
                    {
                        tagPointsFront[text] = new Point3d(plane.TagPoint.X, 0, plane.TagPoint.Z);
                    }
                    if (!tagPointsSides.ContainsKey(text))
                    {
                        tagPointsSides[text] = new Point3d(0, plane.TagPoint.Y, plane.TagPoint.Z);
                    }
                }
            }

            // Section curves fill category 1 with no mirrored copy. Their tag dots are recorded
            // for the plan and the profile.
            if (sectionsColor != null)
            {
                foreach (var plane in hull.Sections)
                {
                    // Add the test of the plan
                    plane.ComputeTagPoint();
                    var text = plane.GetTag();

                    foreach (var curve3d in plane.Curves)
                    {
                        var curve2dTop = Curve.ProjectToPlane(curve3d, Plane.WorldXY);
                        var curve2dFront = Curve.ProjectToPlane(curve3d, Plane.WorldZX);
                        var curve2dSides = Curve.ProjectToPlane(curve3d, Plane.WorldYZ);
                        curvesList[1].Add(curve2dTop);
                        curvesListTop[1].Add(curve2dFront);
                        curvesListFront[1].Add(curve2dSides);

                        if (!curvesTextTops.ContainsKey(text))
                        {
                            curvesTextTops[text] = new List<Curve>();
                        }
                        if (!curvesTextFronts.ContainsKey(text))
                        {
                            curvesTextFronts[text] = new List<Curve>();
                        }
                        if (!curvesTextSides.ContainsKey(text))
                        {
                            curvesTextSides[text] = new List<Curve>();
                        }

                        curvesTextTops[text].Add(curve2dTop);
                        curvesTextFronts[text].Add(curve2dFront);
                        curvesTextSides[text].Add(curve2dSides);
                    }

                    if (!tagPointsTop.ContainsKey(text))
                    {
                        tagPointsTop[text] = new Point3d(plane.TagPoint.X, plane.TagPoint.Y, 0);
                    }
                    if (!tagPointsFront.ContainsKey(text))
                    {
                        tagPointsFront[text] = new Point3d(plane.TagPoint.X, 0, plane.TagPoint.Z);
                    }
                }
            }

            // We rotate the Sides curves and text
            var transformSidesRot = Transform.Rotation(Vector3d.YAxis, Vector3d.ZAxis * -1, Point3d.Origin);
            // This rotation turns world Y onto -Z about the origin, so a ZX-plane point (x, 0, z)
            // becomes (x, z, 0). For example, (10, 0, 3) becomes (10, 3, 0), which lays the
            // profile flat in XY with height along Y. Null entries are skipped through the
            // null-conditional.
            for (var i = 0; i < curvesListTop.Count; i++)
            {
                foreach (var curve in curvesListTop[i])
                {
                    curve?.Transform(transformSidesRot);
                }
            }

            // We find the X axis of the sides
            var bboxSides = BoundingBox.Empty;
            // The loop stops one short of the last index, so the extended support lines (category
            // 6) do not widen the frame. BoundingBox.Empty is invalid, so the first valid curve
            // box seeds the union, and invalid boxes are ignored.
            for (var i = 0; i < curvesListTop.Count - 1; i++)
            {
                var plan = curvesListTop[i];
                if (plan != null)
                {
                    foreach (var curve in plan)
                    {
                        if (curve != null)
                        {
                            BoundingBox tempBbox = curve.GetBoundingBox(true);
                            if (tempBbox.IsValid)
                            {
                                bboxSides = bboxSides.IsValid ? BoundingBox.Union(bboxSides, tempBbox) : tempBbox;
                            }
                        }
                    }
                }
            }

            // The profile frame starts at the world origin and is the profile's size plus two gaps
            // each way. A profile of 60 by 8 with a gap of 10 gives an 80 by 28 rectangle.
            var rectangleTop = new Rectangle3d(Plane.WorldXY, Point3d.Origin, new Point3d(bboxSides.Max.X - bboxSides.Min.X + gapBetweenPlans * 2, bboxSides.Max.Y - bboxSides.Min.Y + gapBetweenPlans * 2, 0));
            curvesListSides.Add(rectangleTop.ToNurbsCurve());

            // We position the Sides curves next to the Longitudinal ones
            var translation = new Vector3d(bboxSides.Min) * -1 + offsetVector;
            var transformTop = Transform.Translation(translation);
            for (var i = 0; i < curvesListTop.Count; i++)
            {
                foreach (var curve in curvesListTop[i])
                {
                    curve?.Transform(transformTop);
                }
            }

            // The keys are copied with ToList because values are reassigned during the loop.
            // Point3d is a struct, so each transformed point must be written back. The rotation
            // comes before the translation, matching the curves, so the dots stay on their curves.
            foreach (var key in tagPointsFront.Keys.ToList())
            {
                var point = tagPointsFront[key];
                point.Transform(transformSidesRot);
                point.Transform(transformTop);
                tagPointsFront[key] = point;
            }

            // Transform the last set of curves
            // rotate the curve
            var transformSidesRotation = Transform.Rotation(Vector3d.XAxis, Vector3d.YAxis, Point3d.Origin);
            // The first rotation turns X onto Y about Z, and the second turns Y onto -Z, so (0, y,
            // z) becomes (-y, 0, z) and then (-y, z, 0). For example, (0, 4, 3) ends at (-4, 3,
            // 0): breadth runs along -X and height along Y. The order of the two rotations
            // matters.
            for (int i = 0; i < curvesListFront.Count; i++)
            {
                foreach (var curve in curvesListFront[i])
                {
                    curve?.Transform(transformSidesRotation);
                    curve?.Transform(transformSidesRot);
                }
            }

            // Find again the extreme points of the sides
            var bboxPlan3 = BoundingBox.Empty;
            // The bounding box of the body plan after rotation is found the same way as the
            // profile's, again leaving the support lines out.
            for (var i = 0; i < curvesListFront.Count - 1; i++)
            {
                var plan = curvesListFront[i];
                if (plan != null)
                {
                    foreach (var curve in plan)
                    {
                        if (curve != null)
                        {
                            BoundingBox tempBbox = curve.GetBoundingBox(true);
                            if (tempBbox.IsValid)
                            {
                                bboxPlan3 = bboxPlan3.IsValid ? BoundingBox.Union(bboxPlan3, tempBbox) : tempBbox;
                            }
                        }
                    }
                }
            }

            // The body-plan frame is shifted right by the hull length plus two gaps. That is 80
            // for a length of 60 and a gap of 10, the same as the profile frame's width when the
            // profile spans the hull length.
            var rectangleFront = new Rectangle3d(Plane.WorldXY, Point3d.Origin, new Point3d(bboxPlan3.Max.X - bboxPlan3.Min.X + gapBetweenPlans * 2, bboxPlan3.Max.Y - bboxPlan3.Min.Y + gapBetweenPlans * 2, 0));
            rectangleFront.Transform(Transform.Translation(new Vector3d(boundingBox.Max.X - boundingBox.Min.X + gapBetweenPlans * 2, 0, 0)));
            curvesListSides.Add(rectangleFront.ToNurbsCurve());

            // The body plan's minimum corner lands one gap inside its frame. With a length of 60
            // and a gap of 10 it moves to (90, 10).
            var translation3 = new Vector3d(bboxPlan3.Min) * -1 + offsetVector;
            var transformLast = Transform.Translation(translation3 + new Vector3d(boundingBox.Max.X - boundingBox.Min.X + gapBetweenPlans * 2, 0, 0));

            for (var i = 0; i < curvesListFront.Count; i++)
            {
                foreach (var curve in curvesListFront[i])
                {
                    curve?.Transform(transformLast);
                }
            }

            // Body-plan tag points take both rotations and then the translation, in the same order
            // as the curves.
            foreach (var key in tagPointsSides.Keys.ToList())
            {
                var point = tagPointsSides[key];
                point.Transform(transformSidesRotation);
                point.Transform(transformSidesRot);
                point.Transform(transformLast);
                tagPointsSides[key] = point;
            }

            // Now do the plan to the right
            var rectangleSides = new Rectangle3d(Plane.WorldXY, Point3d.Origin, new Point3d(boundingBox.Max.X - boundingBox.Min.X + gapBetweenPlans * 2, boundingBox.Max.Y - boundingBox.Min.Y + gapBetweenPlans * 2, 0));
            rectangleSides.Transform(Transform.Translation(new Vector3d(0, bboxSides.Max.Y - bboxSides.Min.Y + gapBetweenPlans * 2, 0)));
            curvesListSides.Add(rectangleSides.ToNurbsCurve());

            // Extreme point vector
            var extremePointVector = new Vector3d(boundingBox.Min.X, boundingBox.Min.Y, 0) * -1;
            var extraVector = new Vector3d(gapBetweenPlans, bboxSides.Max.Y - bboxSides.Min.Y + gapBetweenPlans * 3, 0);
            var transformSides = Transform.Translation(extremePointVector + extraVector);
            for (var i = 0; i < curvesList.Count; i++)
            {
                foreach (var curve in curvesList[i])
                {
                    curve?.Transform(transformSides);
                }
            }

            // Plan tag points only need the same translation as the plan curves.
            foreach (var key in tagPointsTop.Keys.ToList())
            {
                var point = tagPointsTop[key];
                point.Transform(transformSides);
                tagPointsTop[key] = point;
            }

            // Now we add all the curves
            var hullName = hull.Name;
            // The layer's Id is looked up by its full path rather than taken from Add's return
            // value, so it is read from whichever top-level layer carries `name` after the Add.
            var layer = new Layer();
            layer.Default();
            layer.Color = Color.Black;
            layer.Name = name;

            RhinoDoc.ActiveDoc.Layers.Add(layer);
            var index = RhinoDoc.ActiveDoc.Layers.FindByFullPath(layer.Name, -1);
            var layerId = RhinoDoc.ActiveDoc.Layers[index].Id;

            // Positions in these arrays are the category index used by all curve lists. Each
            // default colour is kept only where the matching bakeColors entry is null.
            var layers = new string[7] { "Edges", "Sections", "Buttocks", "Waterlines", "DWL", "Silhouettes", "Support lines" };
            var layerColors = new Color[7] { Color.Blue, Color.Red, Color.Green, Color.Lime, Color.Yellow, Color.White, Color.Cyan };

            if (edgesColor != null)
            {
                layerColors[0] = edgesColor.Value;
            }
            if (sectionsColor != null)
            {
                layerColors[1] = sectionsColor.Value;
            }
            if (buttocksColor != null)
            {
                layerColors[2] = buttocksColor.Value;
            }
            if (waterlineColor != null)
            {
                layerColors[3] = waterlineColor.Value;
            }
            if (dwlColor != null)
            {
                layerColors[4] = dwlColor.Value;
            }
            if (silhouettesColor != null)
            {
                layerColors[5] = silhouettesColor.Value;
            }
            if (supportLinesColor != null)
            {
                layerColors[6] = supportLinesColor.Value;
            }

            // All seven child layers are added even for null categories, so skipped categories
            // still get an empty layer. Children are found later by the full path "parent::child".
            for (int i = 0; i < layers.Length; i++)
            {
                var nestedLayer = new Layer();
                nestedLayer.Default();
                nestedLayer.Color = layerColors[i];
                nestedLayer.Name = layers[i];
                nestedLayer.ParentLayerId = layerId;
                RhinoDoc.ActiveDoc.Layers.Add(nestedLayer);
            }

            // Add edges, silhouettes, and Supportline(s)
            foreach (var id in new int[3] { 0, 5, 6 })
            {
                // Edges, silhouettes and support lines have no tags, so they are baked straight
                // from the view lists. Objects.Add with no attributes uses the current layer,
                // which is why that layer is set first. The objects from all three views of one
                // category end up in one group.
                var indexEdge = RhinoDoc.ActiveDoc.Layers.FindByFullPath(layer.Name + "::" + layers[id], -1);
                if (indexEdge >= 0)
                {
                    RhinoDoc.ActiveDoc.Layers.SetCurrentLayerIndex(indexEdge, true);

                    var guids = new List<Guid>();
                    foreach (var curve in curvesList[id])
                    {
                        if (curve != null)
                        {
                            var guid = RhinoDoc.ActiveDoc.Objects.Add(curve);
                            if (guid != Guid.Empty)
                            {
                                guids.Add(guid);
                            }
                        }
                    }

                    foreach (var curve in curvesListTop[id])
                    {
                        if (curve != null)
                        {
                            var guid = RhinoDoc.ActiveDoc.Objects.Add(curve);
                            if (guid != Guid.Empty)
                            {
                                guids.Add(guid);
                            }
                        }
                    }

                    foreach (var curve in curvesListFront[id])
                    {
                        if (curve != null)
                        {
                            var guid = RhinoDoc.ActiveDoc.Objects.Add(curve);
                            if (guid != Guid.Empty)
                            {
                                guids.Add(guid);
                            }
                        }
                    }

                    // A group is only made when at least two objects were added, so a single
                    // object stays ungrouped.
                    if (guids.Count > 1)
                    {
                        RhinoDoc.ActiveDoc.Groups.Add(guids);
                    }
                }
            }

            // We generate a list of DesignPlane
            var gridPlans = new Dictionary<int, List<DesignGridPlane>>();
            // The keys are category indices into `layers` and `layerColors`. Only categories with
            // a colour are baked per tag. The values are the hull's own plane lists, which are
            // read here for their tags and types.
            if (sectionsColor != null) gridPlans[1] = hull.Sections;
            if (buttocksColor != null) gridPlans[2] = hull.Buttocks;
            if (waterlineColor != null) gridPlans[3] = hull.Waterlines;
            if (dwlColor != null) gridPlans[4] = hull.DesignDWL;


            // dictionary make sure they are in order
            foreach (var gridLayerItem in gridPlans)
            {
                var id = gridLayerItem.Key;
                var gridPlanList = gridLayerItem.Value;

                // Each category's child layer becomes the parent of that category's per-tag
                // sub-layers. If the lookup fails, the category is skipped.
                var indexBase = RhinoDoc.ActiveDoc.Layers.FindByFullPath(layer.Name + "::" + layers[id], -1);
                if (indexBase >= 0)
                {
                    var layerBase = RhinoDoc.ActiveDoc.Layers[indexBase];
                    var layerBaseId = layerBase.Id;

                    foreach (var gridPlan in gridPlanList)
                    {
                        // The tag is the sub-layer name. An existing sub-layer at that full path
                        // is reused, and a missing one is created in the category colour and then
                        // looked up again to get its index.
                        var text = gridPlan.GetTag();
                        var layerName = layer.Name + "::" + layers[id] + "::" + text;
                        var indexGrid = RhinoDoc.ActiveDoc.Layers.FindByFullPath(layerName, -1);

                        if (indexGrid < 0)
                        {
                            // Need to create the sub-layer
                            var nestedLayer = new Layer();
                            nestedLayer.Default();
                            nestedLayer.Color = layerColors[id];
                            nestedLayer.Name = text;
                            nestedLayer.ParentLayerId = layerBaseId;
                            RhinoDoc.ActiveDoc.Layers.Add(nestedLayer);
                            indexGrid = RhinoDoc.ActiveDoc.Layers.FindByFullPath(layerName, -1);
                        }
                        if (indexGrid >= 0)
                        {
                            RhinoDoc.ActiveDoc.Layers.SetCurrentLayerIndex(indexGrid, true);
                            var guids = new List<Guid>();

                            // Curves are pulled by tag from the three view dictionaries and are
                            // already moved into their panels. They include every category's
                            // curves stored under the same tag.
                            if (curvesTextTops.ContainsKey(text))
                            {
                                foreach (var curve in curvesTextTops[text])
                                {
                                    if (curve != null)
                                    {
                                        var guid = RhinoDoc.ActiveDoc.Objects.Add(curve);
                                        if (guid != Guid.Empty)
                                        {
                                            guids.Add(guid);
                                        }
                                    }
                                }
                            }

                            if (curvesTextFronts.ContainsKey(text))
                            {
                                foreach (var curve in curvesTextFronts[text])
                                {
                                    if (curve != null)
                                    {
                                        var guid = RhinoDoc.ActiveDoc.Objects.Add(curve);
                                        if (guid != Guid.Empty)
                                        {
                                            guids.Add(guid);
                                        }
                                    }
                                }
                            }

                            if (curvesTextSides.ContainsKey(text))
                            {
                                foreach (var curve in curvesTextSides[text])
                                {
                                    if (curve != null)
                                    {
                                        var guid = RhinoDoc.ActiveDoc.Objects.Add(curve);
                                        if (guid != Guid.Empty)
                                        {
                                            guids.Add(guid);
                                        }
                                    }
                                }
                            }

                            // Dot placement follows the views where tag points were recorded:
                            // sections in plan and profile, buttocks in plan and body plan,
                            // waterlines and DWL in profile and body plan. Any other plane type
                            // gets curves but no dots.
                            if (gridPlan.Type == DesignGridPlane.GridType.Section)
                            {
                                if (tagPointsTop.ContainsKey(text))
                                {

                                    var guid = RhinoDoc.ActiveDoc.Objects.AddTextDot(text, tagPointsTop[text]);

                                    if (guid != Guid.Empty)
                                    {
                                        guids.Add(guid);

                                    }
                                }

                                if (tagPointsFront.ContainsKey(text))
                                {

                                    var guid = RhinoDoc.ActiveDoc.Objects.AddTextDot(text, tagPointsFront[text]);

                                    if (guid != Guid.Empty)
                                    {
                                        guids.Add(guid);

                                    }
                                }
                            }
                            else if (gridPlan.Type == DesignGridPlane.GridType.Buttock)
                            {
                                if (tagPointsTop.ContainsKey(text))
                                {

                                    var guid = RhinoDoc.ActiveDoc.Objects.AddTextDot(text, tagPointsTop[text]);

                                    if (guid != Guid.Empty)
                                    {
                                        guids.Add(guid);

                                    }
                                }

                                if (tagPointsSides.ContainsKey(text))
                                {

                                    var guid = RhinoDoc.ActiveDoc.Objects.AddTextDot(text, tagPointsSides[text]);

                                    if (guid != Guid.Empty)
                                    {
                                        guids.Add(guid);

                                    }
                                }
                            }
                            else if (gridPlan.Type == DesignGridPlane.GridType.Waterline || gridPlan.Type == DesignGridPlane.GridType.DWL)
                            {
                                if (tagPointsFront.ContainsKey(text))
                                {

                                    var guid = RhinoDoc.ActiveDoc.Objects.AddTextDot(text, tagPointsFront[text]);
                                    if (guid != Guid.Empty)
                                    {
                                        guids.Add(guid);

                                    }
                                }

                                if (tagPointsSides.ContainsKey(text))
                                {

                                    var guid = RhinoDoc.ActiveDoc.Objects.AddTextDot(text, tagPointsSides[text]);
                                    if (guid != Guid.Empty)
                                    {
                                        guids.Add(guid);

                                    }
                                }
                            }

                            // The curves and dots of one tag are grouped only when at least two
                            // objects were added.
                            if (guids.Count > 1)
                            {
                                RhinoDoc.ActiveDoc.Groups.Add(guids);
                            }
                        }
                    }
                }
            }

            // Each marker is the world origin passed through one view's own chain. For the
            // profile, the rotation leaves the origin fixed, so it lands at the translation
            // vector, which is (gap - Min.X, gap - Min.Y) of the rotated profile box. All three
            // markers are named "Origin".
            if (supportLinesColor != null)
            {
                var indexSupport = RhinoDoc.ActiveDoc.Layers.FindByFullPath(layer.Name + "::" + layers[6], -1);
                if (indexSupport >= 0)
                {
                    RhinoDoc.ActiveDoc.Layers.SetCurrentLayerIndex(indexSupport, true);

                    var origin3d = new Point3d(Point3d.Origin);
                    origin3d.Transform(transformSidesRot);
                    origin3d.Transform(transformTop);
                    var origin2d = new Point3d(Point3d.Origin);
                    origin2d.Transform(transformSidesRotation);
                    origin2d.Transform(transformSidesRot);
                    origin2d.Transform(transformLast);
                    var origin2d2 = new Point3d(Point3d.Origin);
                    origin2d2.Transform(transformSides);
                    var pointsArray = new Point3d[3] { origin3d, origin2d, origin2d2 };
                    foreach (var item in pointsArray)
                    {
                        var guid = RhinoDoc.ActiveDoc.Objects.AddPoint(item);
                        if (guid != Guid.Empty)
                        {
                            var rhinoObject = RhinoDoc.ActiveDoc.Objects.FindId(guid);
                            if (rhinoObject != null)
                            {
                                rhinoObject.Attributes.Name = "Origin";
                                rhinoObject.CommitChanges();
                            }
                        }
                    }
                }
            }

            // We have to restore the current layer as we need we do not want things to go in the laslt one
            RhinoDoc.ActiveDoc.Layers.SetCurrentLayerIndex(RhinoDoc.ActiveDoc.Layers.FindByFullPath(layer.Name, -1), true);

            // The frame rectangles are added after the parent layer is made current again, so they
            // land on the parent rather than the last sub-layer. Their Ids are not kept or
            // grouped.
            foreach (var curve in curvesListSides)
            {
                if (curve != null)
                {
                    _ = RhinoDoc.ActiveDoc.Objects.Add(curve);
                }
            }
        }
        /// <summary>
        /// Bakes the hull's geometry in place without projecting or moving it, reading bakeColors
        /// in the same order. It builds the same parent, child and per-tag layer tree, uses one
        /// curve dictionary and one tag-point dictionary for all categories, and places each dot at
        /// its plane's computed TagPoint.
        /// </summary>
        public static void CreateLinesplanInPlace(SFHull hull, List<Color?> bakeColors, string name)
        {
            var dwlColor = bakeColors[0];
            var sectionsColor = bakeColors[1];
            var buttocksColor = bakeColors[2];
            var waterlineColor = bakeColors[3];
            var edgesColor = bakeColors[4];
            var silhouettesColor = bakeColors[5];
            var supportLinesColor = bakeColors[6];

            // Both dictionaries are shared by all four plane categories. Curves from planes with
            // equal tags merge, and the first tag point seen wins.
            var curves = new Dictionary<string, List<Curve>>();
            var tagPoints = new Dictionary<string, Point3d>();

            var curvesList = new List<List<Curve>>();

            for (int i = 0; i < 7; i++)
            {
                curvesList.Add(new List<Curve>());
            }


            if (edgesColor != null)
            {
                if ((hull.Source == 0 || hull.Source == 1) && hull.Hull != null)
                {
                    // Each edge is duplicated so that the objects added come from independent
                    // curves rather than the Brep's own edges. This needs a Brep for Source 0 or
                    // 1.
                    foreach (var be in hull.Hull.Edges)
                    {
                        curvesList[0].Add(be.DuplicateCurve());
                    }
                }
            }

            if (silhouettesColor != null)
            {
                var brepMesh = new Mesh();
                if (hull.Source == 0 || hull.Source == 1)
                {
                    var meshingParameters = MeshingParameters.QualityRenderMesh;
                    var meshArray = Mesh.CreateFromBrep(hull.Hull, meshingParameters);

                    foreach (var meshPart in meshArray ?? new Mesh[0])
                    {
                        brepMesh.Append(meshPart);
                    }
                }
                else if (hull.Source == 2)
                {
                    brepMesh = hull.HullMesh;
                }

                // The outlines from all three world planes go into the single silhouette slot, so
                // they are baked onto one layer and grouped together.
                var outlinesTop = brepMesh.GetOutlines(Plane.WorldXY);
                var outlinesFront = brepMesh.GetOutlines(Plane.WorldZX);
                var outlinesSides = brepMesh.GetOutlines(Plane.WorldYZ);


                if (outlinesTop != null)
                {
                    foreach (var outline in outlinesTop)
                    {
                        curvesList[5].Add(outline.ToNurbsCurve());
                    }
                }

                if (outlinesFront != null)
                {
                    foreach (var outline in outlinesFront)
                    {
                        curvesList[5].Add(outline.ToNurbsCurve());
                    }
                }

                if (outlinesSides != null)
                {
                    foreach (var outline in outlinesSides)
                    {
                        curvesList[5].Add(outline.ToNurbsCurve());
                    }
                }
            }

            if (dwlColor != null)
            {
                foreach (var plane in hull.DesignDWL)
                {
                    // Add the test of the plan
                    plane.ComputeTagPoint();
                    var text = plane.GetTag();
                    // ComputeTagPoint must run before TagPoint is stored. Curves are stored as
                    // duplicates, leaving the plane's own curves untouched.
                    if (!curves.ContainsKey(text))
                    {
                        curves[text] = new List<Curve>();
                    }
                    if (!tagPoints.ContainsKey(text))
                    {
                        tagPoints[text] = plane.TagPoint;
                    }
                    foreach (var curve3d in plane.Curves)
                    {
                        curves[text].Add(curve3d.DuplicateCurve());
                    }
                }
            }

            if (buttocksColor != null)
            {
                foreach (var plane in hull.Buttocks)
                {
                    // Add the test of the plan
                    plane.ComputeTagPoint();
                    var text = plane.GetTag();
                    if (!curves.ContainsKey(text))
                    {
                        curves[text] = new List<Curve>();
                    }
                    if (!tagPoints.ContainsKey(text))
                    {
                        tagPoints[text] = plane.TagPoint;
                    }
                    foreach (var curve3d in plane.Curves)
                    {
                        curves[text].Add(curve3d.DuplicateCurve());
                    }
                }
            }

            if (waterlineColor != null)
            {
                foreach (var plane in hull.Waterlines)
                {
                    // Add the test of the plan
                    plane.ComputeTagPoint();
                    var text = plane.GetTag();
                    if (!curves.ContainsKey(text))
                    {
                        curves[text] = new List<Curve>();
                    }
                    if (!tagPoints.ContainsKey(text))
                    {
                        tagPoints[text] = plane.TagPoint;
                    }
                    foreach (var curve3d in plane.Curves)
                    {
                        curves[text].Add(curve3d.DuplicateCurve());
                    }
                }
            }

            if (sectionsColor != null)
            {
                foreach (var plane in hull.Sections)
                {
                    // Add the test of the plan
                    plane.ComputeTagPoint();
                    var text = plane.GetTag();
                    if (!curves.ContainsKey(text))
                    {
                        curves[text] = new List<Curve>();
                    }
                    if (!tagPoints.ContainsKey(text))
                    {
                        tagPoints[text] = plane.TagPoint;
                    }
                    foreach (var curve3d in plane.Curves)
                    {
                        curves[text].Add(curve3d.DuplicateCurve());
                    }
                }
            }


            // Now we add all the curves
            var layer = new Layer();
            layer.Default();
            layer.Color = Color.Black;
            layer.Name = name;

            RhinoDoc.ActiveDoc.Layers.Add(layer);
            var index = RhinoDoc.ActiveDoc.Layers.FindByFullPath(layer.Name, -1);
            var layerId = RhinoDoc.ActiveDoc.Layers[index].Id;

            var layers = new string[7] { "Edges", "Sections", "Buttocks", "Waterlines", "DWL", "Silhouettes", "Support lines" };
            var layerColors = new Color[7] { Color.Blue, Color.Red, Color.Green, Color.Lime, Color.Yellow, Color.White, Color.Cyan };

            if (edgesColor != null)
            {
                layerColors[0] = edgesColor.Value;
            }
            if (sectionsColor != null)
            {
                layerColors[1] = sectionsColor.Value;
            }
            if (buttocksColor != null)
            {
                layerColors[2] = buttocksColor.Value;
            }
            if (waterlineColor != null)
            {
                layerColors[3] = waterlineColor.Value;
            }
            if (dwlColor != null)
            {
                layerColors[4] = dwlColor.Value;
            }
            if (silhouettesColor != null)
            {
                layerColors[5] = silhouettesColor.Value;
            }
            if (supportLinesColor != null)
            {
                layerColors[6] = supportLinesColor.Value;
            }

            for (int i = 0; i < layers.Length; i++)
            {
                var nestedLayer = new Layer();
                nestedLayer.Default();
                nestedLayer.Color = layerColors[i];
                nestedLayer.Name = layers[i];
                nestedLayer.ParentLayerId = layerId;
                RhinoDoc.ActiveDoc.Layers.Add(nestedLayer);
            }

            // Add edges, silhouettes, and Supportline(s)
            foreach (var id in new int[3] { 0, 5, 6 })
            {
                // In this method slot 6 never receives curves, so the support-lines layer gets
                // only the origin point added further down.
                var indexEdge = RhinoDoc.ActiveDoc.Layers.FindByFullPath(layer.Name + "::" + layers[id], -1);
                if (indexEdge >= 0)
                {
                    RhinoDoc.ActiveDoc.Layers.SetCurrentLayerIndex(indexEdge, true);

                    var guids = new List<Guid>();
                    foreach (var curve in curvesList[id])
                    {
                        if (curve != null)
                        {
                            var guid = RhinoDoc.ActiveDoc.Objects.Add(curve);
                            if (guid != Guid.Empty)
                            {
                                guids.Add(guid);
                            }
                        }
                    }

                    if (guids.Count > 1)
                    {
                        RhinoDoc.ActiveDoc.Groups.Add(guids);
                    }
                }
            }

            // We generate a list of DesignPlane
            var gridPlans = new Dictionary<int, List<DesignGridPlane>>();
            if (sectionsColor != null) gridPlans[1] = hull.Sections;
            if (buttocksColor != null) gridPlans[2] = hull.Buttocks;
            if (waterlineColor != null) gridPlans[3] = hull.Waterlines;
            if (dwlColor != null) gridPlans[4] = hull.DesignDWL;


            // dictionary make sure they are in order
            foreach (var gridLayerItem in gridPlans)
            {
                var id = gridLayerItem.Key;
                var gridPlanList = gridLayerItem.Value;

                var indexBase = RhinoDoc.ActiveDoc.Layers.FindByFullPath(layer.Name + "::" + layers[id], -1);
                if (indexBase >= 0)
                {
                    var layerBase = RhinoDoc.ActiveDoc.Layers[indexBase];
                    var layerBaseId = layerBase.Id;

                    foreach (var gridPlan in gridPlanList)
                    {
                        var text = gridPlan.GetTag();
                        var layerName = layer.Name + "::" + layers[id] + "::" + text;
                        var indexGrid = RhinoDoc.ActiveDoc.Layers.FindByFullPath(layerName, -1);

                        if (indexGrid < 0)
                        {
                            // Need to create the sub-layer
                            var nestedLayer = new Layer();
                            nestedLayer.Default();
                            nestedLayer.Color = layerColors[id];
                            nestedLayer.Name = text;
                            nestedLayer.ParentLayerId = layerBaseId;
                            RhinoDoc.ActiveDoc.Layers.Add(nestedLayer);
                            indexGrid = RhinoDoc.ActiveDoc.Layers.FindByFullPath(layerName, -1);
                        }
                        if (indexGrid >= 0)
                        {
                            RhinoDoc.ActiveDoc.Layers.SetCurrentLayerIndex(indexGrid, true);
                            var guids = new List<Guid>();

                            // Each tag gets its 3D curves and a single dot at the stored tag
                            // point, whatever the plane's type. The objects are grouped when there
                            // are at least two.
                            if (curves.ContainsKey(text))
                            {
                                foreach (var curve in curves[text])
                                {
                                    if (curve != null)
                                    {
                                        var guid = RhinoDoc.ActiveDoc.Objects.Add(curve);
                                        if (guid != Guid.Empty)
                                        {
                                            guids.Add(guid);
                                        }
                                    }
                                }
                            }

                            if (tagPoints.ContainsKey(text))
                            {

                                var guid = RhinoDoc.ActiveDoc.Objects.AddTextDot(text, tagPoints[text]);

                                if (guid != Guid.Empty)
                                {
                                    guids.Add(guid);

                                }
                            }

                            if (guids.Count > 1)
                            {
                                RhinoDoc.ActiveDoc.Groups.Add(guids);
                            }
                        }
                    }
                }
            }

            if (supportLinesColor != null)
            {
                var indexSupport = RhinoDoc.ActiveDoc.Layers.FindByFullPath(layer.Name + "::" + layers[6], -1);
                if (indexSupport >= 0)
                {
                    RhinoDoc.ActiveDoc.Layers.SetCurrentLayerIndex(indexSupport, true);

                    // With no view transforms in this method, one marker at the world origin is
                    // enough. It is named "Origin", and the parent layer is made current again
                    // afterwards.
                    var guid = RhinoDoc.ActiveDoc.Objects.AddPoint(Point3d.Origin);
                    if (guid != Guid.Empty)
                    {
                        var rhinoObject = RhinoDoc.ActiveDoc.Objects.FindId(guid);
                        if (rhinoObject != null)
                        {
                            rhinoObject.Attributes.Name = "Origin";
                            rhinoObject.CommitChanges();
                        }
                    }
                }
            }

            // We have to restore the current layer as we need we do not want things to go in the laslt one
            RhinoDoc.ActiveDoc.Layers.SetCurrentLayerIndex(RhinoDoc.ActiveDoc.Layers.FindByFullPath(layer.Name, -1), true);
        }
    }
}
