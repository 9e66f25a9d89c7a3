/*
 * Builds design-grid reference planes for the hull: the design waterline, and families of
 * sections, buttocks or waterlines, each carrying the hull curves cut or projected at that plane.
 * Both methods read the shared Source field to pick the geometry. 0 uses HalfHull and mirrors it
 * across the ZX plane for the other side, 1 uses the Brep Hull, and 2 uses HullMesh. A side string
 * selects one half (Starboard is negative Y, Port positive Y) or both; for a single side of a
 * whole hull, a line is projected onto the surface instead of contouring the full body.
 * GetBoundingBox supplies the extents that place plane origins and size those lines, and the
 * active document's absolute tolerance drives projection, mesh contouring and grouping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Geometry;

namespace FenreDex
{
    public partial class SFHull
    {
        #region DesignGrid
        /// <summary>
        /// Returns a list holding exactly one DWL plane at Z = 0. Its Curves stay empty when Source
        /// matches no branch, when the matching geometry is null, or when side is not recognised.
        /// Only the Source 0 branch logs a warning for an unknown side.
        /// </summary>
        public List<DesignGridPlane> GetDesignDWL(string side)
        {
            List<DesignGridPlane> dwl = new List<DesignGridPlane>();
            DesignGridPlane newPlane = new DesignGridPlane { Type = DesignGridPlane.GridType.DWL, Name = "DWL", Curves = new List<Curve>(), Plane = Plane.WorldXY, Hull=this };
            BoundingBox b = GetBoundingBox();
            // Read from the active document. The same value decides below whether a curve end
            // counts as lying on the centreline, and it is passed to the projection and mesh
            // contour calls.
            double tol = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            if(Source == 0 && HalfHull != null)
            {
                Curve[] tempCrv = Brep.CreateContourCurves(HalfHull, newPlane.Plane);
                List<Curve> contourC = tempCrv.ToList();
                List<Curve> bufferList = new List<Curve>();
                foreach (Curve c in tempCrv)
                {
                    // Any curve end further than tolerance from Y = 0 gets a straight segment back
                    // to (X, 0, 0), so the joined outline reaches the centreline. For example, an
                    // end at (12, -3.5, 0) gains a segment to (12, 0, 0). Ends already on the
                    // centreline get nothing.
                    if (Math.Abs(c.PointAtStart.Y) > RhinoDoc.ActiveDoc.ModelAbsoluteTolerance)
                    {
                        Line myL = new Line(c.PointAtStart, new Point3d(c.PointAtStart.X, 0, 0));
                        bufferList.Add(myL.ToNurbsCurve());
                    }
                    if (Math.Abs(c.PointAtEnd.Y) > RhinoDoc.ActiveDoc.ModelAbsoluteTolerance)
                    {
                        Line myL = new Line(c.PointAtEnd, new Point3d(c.PointAtEnd.X, 0, 0));
                        bufferList.Add(myL.ToNurbsCurve());
                    }
                    bufferList.Add(c);
                }
                // Joins the contour pieces and their centreline segments wherever their ends meet,
                // so each side comes back as as few curves as possible.
                Curve[] joinedCurve = Curve.JoinCurves(bufferList);
                // Side strings are compared exactly, so any other spelling or case falls through
                // to the warning.
                if(side == "Full")
                {
                    foreach (Curve c in joinedCurve)
                    {
                        Curve myC = c.DuplicateCurve();
                        // Mirroring across the world ZX plane flips the sign of Y, so the
                        // duplicate is the same waterline on the opposite side; both the original
                        // and the copy are kept.
                        myC.Transform(new Transform(Transform.Mirror(Plane.WorldZX)));
                        newPlane.Curves.Add(c);
                        newPlane.Curves.Add(myC);
                    }
                }
                else if (side == "Starboard")
                {
                    foreach (Curve c in joinedCurve)
                    {
                        newPlane.Curves.Add(c);
                    }
                }
                else if (side == "Port")
                {
                    foreach (Curve c in joinedCurve)
                    {
                        // Here the joined curves themselves are mirrored in place, so only the
                        // mirrored side is returned.
                        c.Transform(new Transform(Transform.Mirror(Plane.WorldZX)));
                        newPlane.Curves.Add(c);
                    }
                }
                else
                {
                    RhinoApp.WriteLine("*** SWORDFISH WARNING: from Design Grid: DWL side unknown");
                }
            }
            else if(Source == 1 && Hull != null)
            {
                // Full contours the whole Brep, while a single side projects a line lying in the Z
                // = 0 plane onto the hull, picking up only the half the line crosses.
                Brep h = Hull;
                Line l = new Line();
                Vector3d v = new Vector3d();
                Point3d p = new Point3d();
                if (side == "Full")
                {
                    // On a whole body most contours reach across the centreline, so the centreline
                    // segments matter only for pieces whose ends stop short of Y = 0.
                    Curve[] tempCrv = Brep.CreateContourCurves(h, newPlane.Plane);
                    List<Curve> contourC = tempCrv.ToList();
                    List<Curve> bufferList = new List<Curve>();
                    foreach (Curve c in tempCrv)
                    {
                        if (Math.Abs(c.PointAtStart.Y) > RhinoDoc.ActiveDoc.ModelAbsoluteTolerance)
                        {
                            Line myL = new Line(c.PointAtStart, new Point3d(c.PointAtStart.X, 0, 0));
                            bufferList.Add(myL.ToNurbsCurve());
                        }
                        if (Math.Abs(c.PointAtEnd.Y) > RhinoDoc.ActiveDoc.ModelAbsoluteTolerance)
                        {
                            Line myL = new Line(c.PointAtEnd, new Point3d(c.PointAtEnd.X, 0, 0));
                            bufferList.Add(myL.ToNurbsCurve());
                        }
                        bufferList.Add(c);
                    }
                    Curve[] joinedCurve = Curve.JoinCurves(bufferList);
                    foreach (Curve c in joinedCurve)
                    {
                        newPlane.Curves.Add(c);
                    }
                }
                else if (side == "Starboard" || side == "Port")
                {
                    if (side == "Starboard")
                    {
                        // The line starts on the centreline at the minimum-X end of the box and
                        // runs outward by the box diagonal length: toward -Y for Starboard and +Y
                        // for Port.
                        p = new Point3d(b.Min.X, 0, 0);
                        l = new Line(p, -Vector3d.YAxis, b.Diagonal.Length);
                        v = Vector3d.XAxis;
                    }
                    else if (side == "Port")
                    {
                        p = new Point3d(b.Min.X, 0, 0);
                        l = new Line(p, Vector3d.YAxis, b.Diagonal.Length);
                        v = Vector3d.XAxis;
                    }
                    // Projecting along +X sweeps the line through the Z = 0 plane over the chosen
                    // half, so the result is the hull's waterline on that side only. It then gets
                    // the same centreline segments and join as the contours.
                    Curve[] bufferCurve = Curve.ProjectToBrep(l.ToNurbsCurve(), h, v, tol);
                    List<Curve> contourC = bufferCurve.ToList();
                    List<Curve> bufferList = new List<Curve>();
                    foreach (Curve c in bufferCurve)
                    {
                        if (Math.Abs(c.PointAtStart.Y) > RhinoDoc.ActiveDoc.ModelAbsoluteTolerance)
                        {
                            Line myL = new Line(c.PointAtStart, new Point3d(c.PointAtStart.X, 0, 0));
                            bufferList.Add(myL.ToNurbsCurve());
                        }
                        if (Math.Abs(c.PointAtEnd.Y) > RhinoDoc.ActiveDoc.ModelAbsoluteTolerance)
                        {
                            Line myL = new Line(c.PointAtEnd, new Point3d(c.PointAtEnd.X, 0, 0));
                            bufferList.Add(myL.ToNurbsCurve());
                        }
                        bufferList.Add(c);
                    }
                    Curve[] joinedCurve = Curve.JoinCurves(bufferList);
                    foreach (Curve c in joinedCurve)
                    {
                        newPlane.Curves.Add(c);
                    }
                }
            }
            else if(Source == 2 && HullMesh != null)
            {
                Mesh m = HullMesh;
                Line l = new Line();
                Vector3d v = new Vector3d();
                Point3d p = new Point3d();
                if (side == "Full")
                {
                    // Follows the Brep branch step for step, using the mesh contour and projection
                    // calls, which take the tolerance explicitly.
                    Curve[] tempCrv = Mesh.CreateContourCurves(m, newPlane.Plane, tol);
                    List<Curve> contourC = tempCrv.ToList();
                    List<Curve> bufferList = new List<Curve>();
                    foreach (Curve c in tempCrv)
                    {
                        if (Math.Abs(c.PointAtStart.Y) > RhinoDoc.ActiveDoc.ModelAbsoluteTolerance)
                        {
                            Line myL = new Line(c.PointAtStart, new Point3d(c.PointAtStart.X, 0, 0));
                            bufferList.Add(myL.ToNurbsCurve());
                        }
                        if (Math.Abs(c.PointAtEnd.Y) > RhinoDoc.ActiveDoc.ModelAbsoluteTolerance)
                        {
                            Line myL = new Line(c.PointAtEnd, new Point3d(c.PointAtEnd.X, 0, 0));
                            bufferList.Add(myL.ToNurbsCurve());
                        }
                        bufferList.Add(c);
                    }
                    Curve[] joinedCurve = Curve.JoinCurves(bufferList);
                    foreach (Curve c in joinedCurve)
                    {
                        newPlane.Curves.Add(c);
                    }
                }
                else if (side == "Starboard" || side == "Port")
                {
                    if (side == "Starboard")
                    {
                        p = new Point3d(b.Min.X, 0, 0);
                        l = new Line(p, -Vector3d.YAxis, b.Diagonal.Length);
                        v = Vector3d.XAxis;
                    }
                    else if (side == "Port")
                    {
                        p = new Point3d(b.Min.X, 0, 0);
                        l = new Line(p, Vector3d.YAxis, b.Diagonal.Length);
                        v = Vector3d.XAxis;
                    }
                    Curve[] bufferCurve = Curve.ProjectToMesh(l.ToNurbsCurve(), m, v, tol);
                    List<Curve> contourC = bufferCurve.ToList();
                    List<Curve> bufferList = new List<Curve>();
                    foreach (Curve c in bufferCurve)
                    {
                        if (Math.Abs(c.PointAtStart.Y) > RhinoDoc.ActiveDoc.ModelAbsoluteTolerance)
                        {
                            Line myL = new Line(c.PointAtStart, new Point3d(c.PointAtStart.X, 0, 0));
                            bufferList.Add(myL.ToNurbsCurve());
                        }
                        if (Math.Abs(c.PointAtEnd.Y) > RhinoDoc.ActiveDoc.ModelAbsoluteTolerance)
                        {
                            Line myL = new Line(c.PointAtEnd, new Point3d(c.PointAtEnd.X, 0, 0));
                            bufferList.Add(myL.ToNurbsCurve());
                        }
                        bufferList.Add(c);
                    }
                    Curve[] joinedCurve = Curve.JoinCurves(bufferList);
                    foreach (Curve c in joinedCurve)
                    {
                        newPlane.Curves.Add(c);
                    }
                }
            }
            // The single plane is added even when it gathered no curves.
            dwl.Add(newPlane);
            return dwl;
        }
        /// <summary>
        /// Builds a family of grid planes. what selects sections ("S", normal X), buttocks ("B",
        /// normal Y) or waterlines ("W", normal Z). type 0 places (int)units + 1 planes evenly
        /// along the bounding-box diagonal, and type 1 places them every units of model length from
        /// the origin. side is Full, Starboard, Port, Split at Midship or Split Inverse; in the two
        /// split modes the list index decides which side each plane shows.
        /// </summary>
        public List<DesignGridPlane> GetSBW (string what, int type, double units, string side)
        {
            List<DesignGridPlane> design = new List<DesignGridPlane>();
            List<Plane> planeList = new List<Plane>();
            BoundingBox b = GetBoundingBox();
            // The reference line runs from the box's maximum corner to its minimum corner, so in
            // count mode the first plane sits at the largest coordinates and the last at the
            // smallest.
            Line l = new Line(b.Max, b.Min);
            Curve refC = l.ToNurbsCurve();
            Vector3d lookup = new Vector3d();
            if (what == "S")
            {
                lookup = Vector3d.XAxis;
            }
            else if (what == "B")
            {
                lookup = Vector3d.YAxis;
            }
            else if (what == "W")
            {
                lookup = Vector3d.ZAxis;
            }
            Vector3d lookDirection = new Vector3d();
            // Direction of the line drawn across the body for single-side output. Sections and
            // waterlines run it along -Y (Starboard); buttocks run it along -X.
            if (what == "S")
            {
                lookDirection = -Vector3d.YAxis;
            }
            else if (what == "B")
            {
                lookDirection = -Vector3d.XAxis;
            }
            else if (what == "W")
            {
                lookDirection = -Vector3d.YAxis;
            }
            Vector3d projectVector = new Vector3d();
            // Direction in which that line is projected onto the hull, chosen so that its sweep
            // stays inside the grid plane: -Z for sections, +Z for buttocks, +X for waterlines.
            if (what == "S")
            {
                projectVector = -Vector3d.ZAxis;
            }
            else if (what == "B")
            {
                projectVector = Vector3d.ZAxis;
            }
            else if (what == "W")
            {
                projectVector = Vector3d.XAxis;
            }
            if (type == 0) // NUM
            {
                if (refC != null)
                {
                    // DivideByCount with ends included gives units + 1 parameters. For example, a
                    // box from X 0 to 10 with units 5 gives planes through diagonal points at X
                    // 10, 8, 6, 4, 2 and 0. A null result adds no planes.
                    double[] parameters = refC.DivideByCount((int)units, true);
                    if (parameters != null)
                    {
                        foreach (double t in parameters)
                        {
                            planeList.Add(new Plane(refC.PointAt(t), lookup));
                        }
                    }
                }
            }
            else if (type == 1) // spc
            {
                if (what == "S")
                {
                    // Spacing mode puts planes on whole multiples of units from the world origin.
                    // The first loop covers positive X below Max.X; the second starts at 0 and
                    // steps down while above Min.X. For example, Min.X -3, Max.X 10 and units 4
                    // give 4, 8, then 0, sorted to 8, 4, 0. When Min.X is 0 or more, no plane is
                    // made at 0.
                    for (double i = units; i < b.Max.X; i += units)
                    {
                        planeList.Add(new Plane(new Point3d(i, 0, 0), lookup));
                    }
                    for (double i = 0; i > b.Min.X; i -= units)
                    {
                        planeList.Add(new Plane(new Point3d(i, 0, 0), lookup));
                    }
                    planeList = planeList.OrderByDescending(p => p.OriginX).ToList(); // bow first, as by number, for the split sides
                }
                else if (what == "B")
                {
                    // Same pattern across Y. The order is left as built because the buttocks are
                    // regrouped and sorted after the loop.
                    for (double i = units; i < b.Max.Y; i += units)
                    {
                        planeList.Add(new Plane(new Point3d(0, i, 0), lookup));
                    }
                    for (double i = 0; i > b.Min.Y; i -= units)
                    {
                        planeList.Add(new Plane(new Point3d(0, i, 0), lookup));
                    }
                }
                else if (what == "W")
                {
                    for (double i = units; i < b.Max.Z; i += units)
                    {
                        planeList.Add(new Plane(new Point3d(0, 0, i), lookup));
                    }
                    // Waterlines below start at -units, so this mode never makes a plane at Z = 0.
                    for (double i = -units; i > b.Min.Z; i -= units)
                    {
                        planeList.Add(new Plane(new Point3d(0, 0, i), lookup));
                    }
                }
            }
            double tol = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            // The index i is also used by the split sides, which compare it with planeList.Count /
            // 2 using integer division; with 7 planes the middle value is 3.
            for (int i = 0; i < planeList.Count; i++)
            {
                DesignGridPlane newPlane = new DesignGridPlane { Plane = planeList[i], Hull = this};
                if (what == "S")
                {
                    newPlane.Type=DesignGridPlane.GridType.Section;
                }
                else if (what == "B")
                {
                    newPlane.Type=DesignGridPlane.GridType.Buttock;
                }
                else if (what == "W")
                {
                    newPlane.Type=DesignGridPlane.GridType.Waterline;
                }
                // Position and default name are set here from the plane alone, before any curves
                // are added.
                newPlane.GetPosition();
                newPlane.SetDefaultName();

                // Vector3d is a struct, so Reverse below changes only this plane's copy and never
                // lookDirection, which later iterations reuse.
                var projectionDirection = new Vector3d(lookDirection);
                // Create a list to store the projected curves
                List<Curve> projectedCurves = new List<Curve>();

                Point3d po = newPlane.Plane.Origin;
                if (what == "S")
                {
                    // Section lines start on the centreline at the top of the box and run
                    // sideways; Port flips them to +Y. With 7 planes, Split at Midship reverses
                    // indices 4 to 6 and Split Inverse reverses 0 to 3. Index 3 therefore keeps -Y
                    // under the first and gets +Y under the second.
                    po.Y = 0;
                    po.Z = b.Max.Z;
                    if (side == "Port")
                    {
                        projectionDirection.Reverse();
                    }
                    else if (side == "Split at Midship" && i > planeList.Count / 2)
                    {
                        projectionDirection.Reverse();
                    }
                    else if (side == "Split Inverse" && i <= planeList.Count / 2)
                    {
                        projectionDirection.Reverse();
                    }
                }
                else if (what == "B")
                {
                    // With Brep or mesh sources, a buttock on the other side from the one
                    // requested is skipped and never enters design. Starboard keeps Y <= 0, Port
                    // keeps Y >= 0, and a buttock at Y = 0 is kept for both. Source 0 has no such
                    // filter.
                    if (Source == 1 && side == "Starboard" && po.Y > 0 || Source == 1 && side == "Port" && po.Y < 0 || Source == 2 && side == "Starboard" && po.Y > 0 || Source == 2 && side == "Port" && po.Y < 0)
                    {
                        continue;
                    }
                    // Buttock lines start at the maximum-X, minimum-Z corner, at the plane's own
                    // Y, and run along -X.
                    po.X = b.Max.X;
                    po.Z = b.Min.Z;
                }


                else if (what == "W")
                {
                    // Waterline lines start at the minimum-X end on the centreline, at the plane's
                    // height. Only Port reverses them, so the split sides use -Y for waterlines.
                    po.X = b.Min.X;
                    po.Y = 0;
                    if (side == "Port")
                    {
                        projectionDirection.Reverse();
                    }
                }
                // Line from a point and a vector: it ends at po plus the direction scaled by the
                // box diagonal length.
                var line = new Line(po, projectionDirection * b.Diagonal.Length);

                if (Source == 0 && HalfHull != null)
                {
                    // HalfHull is contoured for every side; the side decides only whether curves
                    // are kept, duplicated as mirrored copies, or mirrored in place. Unlike the
                    // DWL, no centreline segments are added.
                    Curve[] tempCrv = Brep.CreateContourCurves(HalfHull, newPlane.Plane);
                    List<Curve> contourC = tempCrv.ToList();
                    Curve[] joinedCurve = Curve.JoinCurves(tempCrv);
                    if (side == "Full")
                    {
                        foreach (Curve c in joinedCurve)
                        {
                            Curve myC = c.DuplicateCurve();
                            myC.Transform(new Transform(Transform.Mirror(Plane.WorldZX)));
                            newPlane.Curves.Add(c);
                            newPlane.Curves.Add(myC);
                        }
                    }
                    else if (side == "Starboard")
                    {
                        foreach (Curve c in joinedCurve)
                        {
                            newPlane.Curves.Add(c);
                        }
                    }
                    else if (side == "Port")
                    {
                        foreach (Curve c in joinedCurve)
                        {
                            c.Transform(new Transform(Transform.Mirror(Plane.WorldZX)));
                            newPlane.Curves.Add(c);
                        }
                    }
                    else if (side == "Split at Midship")
                    {
                        // Indices up to Count / 2 keep unmirrored curves and the rest are
                        // mirrored; with 7 planes, 0 to 3 are unmirrored and 4 to 6 mirrored.
                        if (i <= planeList.Count / 2)
                        {
                            foreach (Curve c in joinedCurve)
                            {
                                newPlane.Curves.Add(c);
                            }
                        }
                        else
                        {
                            foreach (Curve c in joinedCurve)
                            {
                                c.Transform(new Transform(Transform.Mirror(Plane.WorldZX)));
                                newPlane.Curves.Add(c);
                            }
                        }
                    }
                    else if (side == "Split Inverse")
                    {
                        // Indices from Count / 2 upward keep unmirrored curves and the lower ones
                        // are mirrored; with 7 planes, 0 to 2 are mirrored and 3 to 6 are not.
                        if (i >= planeList.Count / 2)
                        {
                            foreach (Curve c in joinedCurve)
                            {
                                newPlane.Curves.Add(c);
                            }
                        }
                        else
                        {
                            foreach (Curve c in joinedCurve)
                            {
                                c.Transform(new Transform(Transform.Mirror(Plane.WorldZX)));
                                newPlane.Curves.Add(c);
                            }
                        }
                    }
                }
                else if (Source == 1 && Hull != null)
                {
                    Brep h = Hull;
                    // Full cuts the whole Brep with the plane. Any other side string, including
                    // the split ones, projects the prepared line, so only the half the line
                    // crosses yields curves.
                    if (side == "Full")
                    {
                        Curve[] tempCrv = Brep.CreateContourCurves(h, newPlane.Plane);
                        List<Curve> contourC = tempCrv.ToList();
                        Curve[] joinedCurve = Curve.JoinCurves(tempCrv);
                        foreach (Curve c in joinedCurve)
                        {
                            newPlane.Curves.Add(c);
                        }
                    }
                    else
                    {
                        Curve[] bufferCurve = Curve.ProjectToBrep(line.ToNurbsCurve(), h, projectVector, tol);
                        List<Curve> contourC = bufferCurve.ToList();
                        Curve[] joinedCurve = Curve.JoinCurves(bufferCurve);
                        foreach (Curve c in joinedCurve)
                        {
                            newPlane.Curves.Add(c);
                        }
                    }
                }
                else if (Source == 2 && HullMesh != null)
                {
                    Mesh m = HullMesh;
                    if (side == "Full")
                    {
                        // Mesh counterpart of the Brep step: Full contours the whole mesh with the
                        // tolerance, and other sides project the same line onto the mesh.
                        Curve[] tempCrv = Mesh.CreateContourCurves(m, newPlane.Plane, tol);
                        List<Curve> contourC = tempCrv.ToList();
                        Curve[] joinedCurve = Curve.JoinCurves(tempCrv);
                        foreach (Curve c in joinedCurve)
                        {
                            newPlane.Curves.Add(c);
                        }
                    }
                    else
                    {
                        Curve[] bufferCurve = Curve.ProjectToMesh(line.ToNurbsCurve(), m, projectVector, tol);
                        List<Curve> contourC = bufferCurve.ToList();
                        Curve[] joinedCurve = Curve.JoinCurves(bufferCurve);
                        foreach (Curve c in joinedCurve)
                        {
                            newPlane.Curves.Add(c);
                        }
                    }
                }
                // Every plane that reaches here is added, including one left without curves
                // because its Source geometry is null or the side string matched nothing.
                design.Add(newPlane);
            }
            // Buttocks are rebuilt from their curves, grouped by the Y of each curve's start
            // point. Planes that got no curves disappear, and mirrored copies made under Full form
            // their own planes. For example, a curve at Y -0.5 and its mirrored copy at 0.5 end up
            // on two separate planes.
            if (what == "B")
            {
                double myTol = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
                List<Curve> buffer = new List<Curve>();
                List<Plane> buttockPlanes;

                // Loop through each design grid plane
                foreach (DesignGridPlane d in design)
                {
                    // Add the curves from the design grid plane to the buffer
                    foreach (Curve c in d.Curves)
                    {
                        if (c != null)
                        {
                            buffer.Add(c);
                        }
                    }
                }

                // The original planes are dropped here; only their curves, kept in buffer, carry
                // over.
                design.Clear();
                buttockPlanes = new List<Plane>();
                foreach (Curve c in buffer)
                {
                    bool exists = false;
                    foreach (Plane p in buttockPlanes)
                    {
                        // Two curves share a plane when their start Y values differ by less than
                        // the document tolerance. The first curve seen for a Y value fixes that
                        // plane's origin.
                        if (Math.Abs(p.Origin.Y - c.PointAtStart.Y) < myTol)
                        {
                            exists = true;
                            break;
                        }
                    }
                    if (!exists)
                    {
                        buttockPlanes.Add(new Plane(new Point3d(0, c.PointAtStart.Y, 0), Vector3d.YAxis));
                    }
                }
                // Sorted by Y, so the returned buttocks run from the most negative offset to the
                // most positive.
                buttockPlanes = buttockPlanes.OrderBy(p => p.Origin.Y).ToList();
                foreach (Plane p in buttockPlanes)
                {
                    // Each rebuilt plane takes every buffered curve whose start Y is within
                    // tolerance of its origin, and only then gets its position and name.
                    DesignGridPlane newPlane = new DesignGridPlane { Type = DesignGridPlane.GridType.Buttock, Plane = p, Curves = new List<Curve>(), Hull=this };
                    foreach (Curve c in buffer)
                    {
                        if (c != null)
                        {
                            if (Math.Abs(c.PointAtStart.Y - p.Origin.Y) < myTol)
                            {
                                newPlane.Curves.Add(c);
                            }
                        }
                    }
                    newPlane.GetPosition();
                    newPlane.SetDefaultName();
                    design.Add(newPlane);
                }
            }
            else if (what == "S" || what == "W")
            {
                // Sections and waterlines are returned ordered by Position. The descending-X order
                // used for the split test affects only which side each plane shows, not the order
                // of the result.
                design = design.OrderBy(d => d.Position).ToList();
            }
            return design;
        }
        #endregion


    }


}
