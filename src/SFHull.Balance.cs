/*
 * Balances a hull for a load case: it repeatedly moves a clone of the hull until the submerged
 * volume matches the load-case weight and the centre of gravity lies on the vertical through the
 * centre of buoyancy. RunBalanceRoutine alternates vertical translation steps, which fix the
 * volume, with combined pitch and roll rotations about the metacentres, which fix the alignment.
 * Both kinds of step draw on one shared iteration counter, and each step is followed by
 * ComputeHydroProp so that CB, volume, waterplane area and BM values are current.
 * CreateStabilityDisplayCurves fills a list of preview curves from either the Brep edges or the
 * hydrostatic sections. The two ComputePre helpers fit a curve through the last values of an
 * indexed series and read it off at a requested index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Collections;
using Rhino.Geometry.Intersect;
using System.Drawing;
using Rhino.DocObjects;
using Eto.Forms;
using Rhino.ApplicationSettings;
using System.Runtime.CompilerServices;
using System.Dynamic;
using Newtonsoft.Json;

namespace FenreDex
{
    public partial class SFHull
    {
        /// <summary>
        /// Clears StabilityDisplayCurves and refills it according to Source. Sources 0 and 1 with a
        /// Brep add all of its edge curves. Source 2 with a mesh adds five HydroSections and the
        /// mesh cuts made by three planes. Any other Source value, or missing geometry, leaves the
        /// list empty.
        /// </summary>
        public void CreateStabilityDisplayCurves()
        {
            StabilityDisplayCurves.Clear();

            // If Source is 0 or 1 and Hull is null, nothing is added, because the Source 2 branch
            // is an else-if and is not reached.
            if ((Source == 0) || (Source == 1))
            {
                if (Hull != null)
                {
                    Curve[] curves = Hull.DuplicateEdgeCurves();
                    foreach (Curve c in curves) { StabilityDisplayCurves.Add(c); }
                    return;
                }
            }
            else if (Source == 2)
            {
                if (HullMesh != null)
                {
                    BoundingBox b1 = GetBoundingBox();
                    // Diagonal of the bounding box; points at fractions of its length give cut
                    // positions spread across the box.
                    Line l = new Line(b1.Min, b1.Max);

                    int count = HydroSections.Count;

                    if (count > 0)
                    {
                        // Picks sections at about 5, 25, 50, 75 and 95 percent of the list,
                        // clamped to the last index. With count 10, Math.Round's to-even rounding
                        // gives 0, 2, 5, 8 and 10, and the last is clamped to 9. With count 1, all
                        // five indices are 0, so the same section is added five times.
                        int i1 = Math.Min(count - 1, (int)Math.Round((count) * 0.05));
                        int i2 = Math.Min(count - 1, (int)Math.Round((count) * 0.25));
                        int i3 = Math.Min(count - 1, (int)Math.Round((count) * 0.5));
                        int i4 = Math.Min(count - 1, (int)Math.Round((count) * 0.75));
                        int i5 = Math.Min(count - 1, (int)Math.Round((count) * 0.95));

                        StabilityDisplayCurves.Add(HydroSections[i1]);
                        StabilityDisplayCurves.Add(HydroSections[i2]);
                        StabilityDisplayCurves.Add(HydroSections[i3]);
                        StabilityDisplayCurves.Add(HydroSections[i4]);
                        StabilityDisplayCurves.Add(HydroSections[i5]);
                    }

                    List<Plane> pS = new List<Plane>();

                    // Each plane takes the Y axis as its normal, so the cuts are XZ sections at a
                    // quarter, half and three quarters of the box's Y extent.
                    pS.Add(new Plane(l.PointAtLength(l.Length * 0.25), Vector3d.YAxis));
                    pS.Add(new Plane(l.PointAtLength(l.Length * 0.5), Vector3d.YAxis));
                    pS.Add(new Plane(l.PointAtLength(l.Length * 0.75), Vector3d.YAxis));

                    foreach (Plane p in pS)
                    {
                        // MeshPlane can return null when the plane misses the mesh, so the result
                        // is checked before use.
                        Polyline[] polylines = Intersection.MeshPlane(HullMesh, p);

                        if (polylines != null && polylines.Length > 0)
                        {
                            foreach (Polyline pl in polylines)
                            {
                                StabilityDisplayCurves.Add(pl.ToNurbsCurve());
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// tolVol is a relative volume tolerance and tolLOA a fraction of LOA used as the alignment
        /// distance tolerance. iMax caps volume and rotation steps together, and mode is passed to
        /// ComputeHydroProp. newHull is the balanced clone, or null on any error, abort or failure.
        /// outReport is the full log when devMode is set and the short log otherwise.
        /// </summary>
        public void RunBalanceRoutine(SFLoadCase LoadCase, double waterdensity, double tolVol, double tolLOA, int iMax, int mode, bool devMode, out SFHull newHull, out List<string> outReport)
        {
            if ((Source == 0) || (Source == 1))
            {
                // For Brep sources, the mesh is built and stored on this instance, not on the
                // clone, before DuplicateSFHull is called.
                if (HullMesh == null)
                {
                    MeshingParameters p = new MeshingParameters();
                    p.MinimumEdgeLength = 1.0;
                    p.GridAspectRatio = 6.0;

                    Mesh[] meshes = Mesh.CreateFromBrep(Hull, p);

                    HullMesh = new Mesh();

                    foreach (Mesh m in meshes)
                    {
                        HullMesh.Append(m);
                    }
                }
            }

            // **********************************  定义  **********************************
            bool _escPressed = false;
            // ESC sets a flag that is checked at the start of every outer and inner iteration. The
            // handler is removed on every return path so it does not stay attached to the
            // application event.
            EventHandler escHandler = (s, e) => { _escPressed = true; };
            RhinoApp.EscapeKeyPressed += escHandler;

            // inputs
            SFLoadCase scenario = LoadCase;
            Plane hydroPlane = Plane.WorldXY;
            double tolVolume = tolVol;
            double tolLOA_ = tolLOA;

            List<string> report = new List<string>();
            List<string> shortReport = new List<string>();

            // clones the hull
            SFHull hull = DuplicateSFHull(true);
            // FoR is copied explicitly onto the clone; it is used at the end for the final XY
            // translation.
            hull.FoR = FoR;

            // compute the props
            hull.ComputeHydroProp(mode, waterdensity);

            // setup
            var CG = scenario.CG;
            // The load case's CG and weight overwrite the clone's own values. The unset-CG check
            // below therefore tests the load case's CG.
            var weight = scenario.Weight;
            hull.CG = CG;
            hull.Weight = weight;

            bool operationSucceeds = false;
            int iTotMax = iMax;
            bool DEV_MODE = devMode;
            Point3d posLtrim = new Point3d(0, 0, 0);
            Point3d posTtrim = new Point3d(0, 0, 0);
            double zShift = 0.0;

            List<string> zShiftList = new List<string>();
            Line Zaxis = new Line();
            List<string> distanceList = new List<string>();
            List<string> Ltrim_rotationAngleList = new List<string>();
            List<string> Ttrim_rotationAngleList = new List<string>();

            int i = 0;
            int iTot = iTotMax;

            if (mode == 1)
            {
                string e = "*** ERROR *** : Mode = 1 is under development. Please use mode = 0 from a Brep routine or mode = 2 for a Hydro Sections routine.";
                shortReport.Add(e);
                report.Add(e);

                newHull = null;
                if (DEV_MODE) { outReport = report; } else { outReport = shortReport; }
                RhinoApp.EscapeKeyPressed -= escHandler;
                return;
            }

            if ((mode == 2) && (hull.HydroSections.Count == 0))
            {
                string e = "*** ERROR *** : You can not run this component with mode = 2 with any Hydrostatic section. Use the SF_AddHydroSections component to add a sections pack to your SFHull object. Operation aborted";
                shortReport.Add(e);
                report.Add(e);

                newHull = null;

                if (DEV_MODE) { outReport = report; } else { outReport = shortReport; }
                RhinoApp.EscapeKeyPressed -= escHandler;
                return;
            }

            if (hull.CG == Point3d.Unset)
            {
                string e = "*** ERROR *** : The SFHull center of gravity is unset. Assign a CG to the shull with the SF_SetCG component before usign this component.";
                shortReport.Add(e);
                report.Add(e);

                newHull = null;

                if (DEV_MODE) { outReport = report; } else { outReport = shortReport; }
                RhinoApp.EscapeKeyPressed -= escHandler;
                return;
            }

            //********************************** START PROGRAM **********************************
            report.Add("----------------- Scenario -----------------");

            RhinoApp.WriteLine("Starting Balance routine...");
            report.Add("Max iterations allowed: " + iTot.ToString());

            // define tol distance based on LOA
            BoundingBox bbox = hull.GetBoundingBox();
            bbox.GetCorners();

            // Turns the fraction into an absolute distance; for example, 0.001 times an LOA of
            // 5000 mm gives 5 mm.
            tolLOA *= hull.LOA;
            report.Add("Tolerance distance to start: " + Math.Round(tolLOA, 2).ToString() + " mm");

            // define CG if not present

            if (hull.CG.ToString() == "0,0,0")
            {
                report.Add("CG: not specified");
            }
            else
            {
                report.Add("CG: " + hull.CG.ToString());
            }


            // Weight in kg divided by density in kg/m³ gives m³, and the factor 1e9 gives mm³. For
            // example, 1000 kg in 1025 kg/m³ gives 0.9756 m³, which is about 9.756e8 mm³.
            var targetVol = (hull.Weight / waterdensity) * 1e+9;
            // A CG exactly at the origin is treated as not given and is replaced by a point one
            // unit above CB. The alignment distance then starts at zero.
            if (hull.CG.ToString() == "0,0,0")
            {
                hull.CG.X = hull.CB.X;
                hull.CG.Y = hull.CB.Y;
                hull.CG.Z = hull.CB.Z + 1.0;
                report.Add("Self CG generated");
            }

            report.Add("Target volume = " + Math.Round(targetVol, 2).ToString() + " mm3 = " + Math.Round((targetVol / 1e+9) * waterdensity, 2).ToString() + " kg");
            report.Add("Starting volume = " + Math.Round(hull.Vol, 2).ToString() + " mm3 = " + Math.Round((hull.Vol / 1e+9) * waterdensity, 2).ToString() + " kg");
            // The reported tolerance uses the starting volume, while the loop test below divides
            // by the current volume.
            report.Add("Tolerance volume: " + Math.Round((tolVolume * hull.Vol), 2).ToString() + " mm3 = " + Math.Round((tolVolume * hull.Vol / 1e+9) * waterdensity, 2).ToString() + " kg");

            // Copies the header lines so that the short report also begins with the scenario
            // summary.
            foreach (string x in report)
            {
                shortReport.Add(x);
            }

            // If the clone still has no mesh but has a Brep, the Hull of this instance is meshed
            // with the same parameters and stored on the clone.
            if ((hull.HullMesh == null) && (hull.Hull != null))
            {
                MeshingParameters p = new MeshingParameters();
                p.MinimumEdgeLength = 1.0;
                p.GridAspectRatio = 6.0;

                Mesh[] meshes = Mesh.CreateFromBrep(Hull, p);

                hull.HullMesh = new Mesh();

                foreach (Mesh m in meshes)
                {
                    hull.HullMesh.Append(m);
                }
            }

            //********************************** MAIN LOOP **********************************
            double zSHIFT = 0.0;
            report.Add("-----------------  START FULL CYCLE -----------------");
            shortReport.Add("-----------------  START BALANCING -----------------");

            double distance;
            double Ltrim_rotationAngle;
            double Ttrim_rotationAngle;

            // Each outer pass runs the volume loop to convergence or until the budget runs out,
            // then measures alignment. It then rotates, which uses one iteration, stops at the
            // budget, or succeeds. A rotation changes the submerged volume, so the next pass
            // corrects the volume again.
            while (i <= iTot)
            {
                if (_escPressed)
                {
                    RhinoApp.WriteLine("Operation aborted by ESC button.");
                    newHull = null;
                    if (DEV_MODE) { outReport = report; } else { outReport = shortReport; }
                    RhinoApp.EscapeKeyPressed -= escHandler;
                    return;
                }

                // The volume loop shares i with the rotation steps. If it runs out (i becomes iTot
                // + 1), none of the branches below match when distance is still too large, and the
                // outer loop ends without success.
                while (i <= iTot)
                {
                    if (_escPressed)
                    {
                        RhinoApp.WriteLine("Operation aborted by ESC button.");
                        newHull = null;
                        if (DEV_MODE) { outReport = report; } else { outReport = shortReport; }
                        RhinoApp.EscapeKeyPressed -= escHandler;
                        return;
                    }

                    hull.ComputeHydroProp(mode, waterdensity);

                    report.Add("New volume = " + Math.Round(hull.Vol, 2).ToString());

                    // Relative error against the current volume. For example, a target of 9.756e8
                    // and a current volume of 1.0e9 give 0.0244, which fails a tolerance of 0.01.
                    // A zero volume makes the ratio infinite or NaN, so the test fails and the
                    // zero case is handled next.
                    if (Math.Abs(hull.Vol - targetVol) / hull.Vol <= tolVolume)
                    {
                        report.Add("Volume ok");
                        break;
                    }

                    report.Add("Volume out of tolerance");
                    report.Add("Starting iteration #" + i.ToString() + ". Type: VOLUME");

                    RhinoApp.Wait();

                    // With no waterplane area or no volume, the linear step below cannot be
                    // formed, so a fixed +1 translation along Z is used.
                    if ((hull.WPA == 0) || (hull.Vol == 0))
                    {
                        zShift = 1;
                        zSHIFT = 1;
                        report.Add("zShift forced to 1");
                    }
                    else if (Math.Abs((zShift + zSHIFT)) < (Math.Abs(zShift) * 0.1))
                    {
                        zShift /= 2;
                        zSHIFT = zShift;
                        report.Add("zShift forced to 1");
                    }
                    else
                    {
                        // Linear estimate: the excess volume divided by the waterplane area is the
                        // height change that removes it. An excess of 2.44e7 mm³ over 1.2e6 mm²
                        // gives a 20.3 mm upward shift; a deficit gives a negative, downward
                        // shift.
                        zShift = (hull.Vol - targetVol) / hull.WPA;
                        zSHIFT = zShift;
                        report.Add("zShift = " + Math.Round(zShift, 2).ToString());
                    }

                    zShiftList.Add("(" + i.ToString() + ") " + zShift.ToString());

                    // Setup for each iteration
                    Transform translation = Transform.Translation(new Vector3d(0, 0, zShift));
                    hull.TransformGeo(translation, true);

                    report.Add("End iteration #" + i.ToString());

                    i++;
                }

                // The longitudinal and transverse metacentres are found by raising CB by BM_l and
                // BM_t. These are the centres for the pitch and roll rotations.
                posLtrim.X = hull.CB.X;
                posLtrim.Y = hull.CB.Y;
                posLtrim.Z = hull.CB.Z + hull.BM_l;
                posTtrim.X = hull.CB.X;
                posTtrim.Y = hull.CB.Y;
                posTtrim.Z = hull.CB.Z + hull.BM_t;
                // The vertical line through CB is measured as an infinite line (false), so
                // distance is the horizontal offset of CG from CB.
                Zaxis = new Line(hull.CB, Vector3d.ZAxis, hull.LOA * 2.0);
                distance = Zaxis.DistanceTo(hull.CG, false);

                distanceList.Add("(" + i.ToString() + ") " + distance.ToString());

                report.Add("Distance = " + Math.Round(distance, 2).ToString());

                // These are vectors from each metacentre to CB and to CG. Zeroing Y keeps their XZ
                // projection for pitch, and zeroing X keeps their YZ projection for roll. The
                // angle between each pair is the rotation about that metacentre.
                var A1 = hull.CB - posLtrim;
                var B1 = hull.CB - posTtrim;
                var C1 = hull.CG - posLtrim;
                var D1 = hull.CG - posTtrim;

                A1.Y = 0;
                C1.Y = 0;
                B1.X = 0;
                D1.X = 0;

                var A1_C1vecAngl = Vector3d.VectorAngle(A1, C1);
                var B1_D1vecAngl = Vector3d.VectorAngle(B1, D1);

                // VectorAngle returns 0 to π, so an obtuse result is folded back; for example,
                // 170° becomes 10°, which keeps each step under 90°.
                if (A1_C1vecAngl > (Math.PI / 2))
                {
                    A1_C1vecAngl = Math.Abs(Math.PI - A1_C1vecAngl);

                    report.Add("L_trimAngle inverted");
                }
                if (B1_D1vecAngl > (Math.PI / 2))
                {
                    B1_D1vecAngl = Math.Abs((Math.PI) - B1_D1vecAngl);

                    report.Add("T_trimAngle inverted");
                }

                // The sign comes from the side CG lies on relative to CB. A CG at or below CB.X
                // gives a negative pitch. The roll uses the opposite convention: a CG at or below
                // CB.Y gives a positive angle.
                if (hull.CG.X <= hull.CB.X)
                {
                    Ltrim_rotationAngle = -A1_C1vecAngl;
                }
                else
                {
                    Ltrim_rotationAngle = A1_C1vecAngl;
                }

                if (hull.CG.Y <= hull.CB.Y)
                {
                    Ttrim_rotationAngle = B1_D1vecAngl;
                }
                else
                {
                    Ttrim_rotationAngle = -B1_D1vecAngl;
                }

                // Rotates only while out of tolerance with budget left. If i equals iTot exactly,
                // the routine stops as failed. Success only needs the distance to be within
                // tolerance.
                if ((distance > tolLOA) && (i < iTot))
                {
                    report.Add("Distance out of tolerance");
                    report.Add("Starting iteration #" + i.ToString() + ". Type: ROTATION");

                    RhinoApp.Wait();

                    // Pitch is about the Y axis through the longitudinal metacentre, and roll is
                    // about the X axis through the transverse one. Multiply(rotationL, rotationT)
                    // applies the roll first, then the pitch.
                    Transform rotationL = Transform.Rotation(Ltrim_rotationAngle, Vector3d.YAxis, posLtrim);
                    Ltrim_rotationAngleList.Add("(" + i.ToString() + ") " + Ltrim_rotationAngle.ToString());
                    Transform rotationT = Transform.Rotation(Ttrim_rotationAngle, Vector3d.XAxis, posTtrim);
                    Ttrim_rotationAngleList.Add("(" + i.ToString() + ") " + Ttrim_rotationAngle.ToString());
                    Transform rotationMulti = Transform.Multiply(rotationL, rotationT);
                    hull.TransformGeo(rotationMulti, true);

                    // Angles are logged in degrees.
                    report.Add("Rotation angle L + T = " + Ltrim_rotationAngle * 180 / Math.PI + "+" + Ttrim_rotationAngle * 180 / Math.PI);
                    report.Add("One rotation done");
                    report.Add("End iteration #" + i.ToString());

                    i++;
                }
                else if ((distance > tolLOA) && (i == iTot))
                {
                    report.Add("-----------------  iTotMax REACHED -----------------");
                    report.Add("operation aborted");
                    shortReport.Add("iTotMax REACHED. Operation aborted");

                    RhinoApp.WriteLine("iMax reached. Operation aborted");
                    break;
                }
                else if ((distance <= tolLOA) && (i <= iTot))
                {
                    report.Add("Distance ok");
                    shortReport.Add("Result: Success");

                    operationSucceeds = true;
                    break;
                }
            }

            // Adjusts the counter printed in the totals on success. For example, success found
            // with i = 3 below the cap is reported as 2 iterations.
            if ((i == 0) & operationSucceeds)
            {
                i = 0;
            }
            else if ((i == iTot + 1) & operationSucceeds)
            {
                i = iTot;
            }
            else if ((i < iTot + 1) & operationSucceeds)
            {
                i -= 1;
            }

            report.Add("----------------- End of the script -----------------");
            shortReport.Add("----------------- End of the script -----------------");
            report.Add("Total iterations: " + i.ToString() + " of " + iTot.ToString() + " max.");
            shortReport.Add("Total iterations: " + i.ToString() + " of " + iTot.ToString() + " max.");

            report.Add("************* shortReport *************");
            // The full report ends with the short report and the per-step lists of shifts, angles
            // and distances.
            report.AddRange(shortReport);

            report.Add("************* values exploded *************");
            report.Add("zShiftList");
            report.AddRange(zShiftList);

            report.Add("L_rotationAngleList");
            report.AddRange(Ltrim_rotationAngleList);
            report.Add("T_rotationAngleList");
            report.AddRange(Ttrim_rotationAngleList);
            report.Add("distanceList");
            report.AddRange(distanceList);

            RhinoApp.EscapeKeyPressed -= escHandler;
            //************ Output ************
            if (operationSucceeds)
            {
                // FoR Translation -applied only when succeeds
                Transform FoRTranslation = Transform.Translation(new Vector3d(-hull.FoR.OriginX, -hull.FoR.OriginY, 0));
                // On success only, the hull is moved in X and Y by the negated FoR origin; Z is
                // left unchanged. Hydro properties are recomputed afterwards because the geometry
                // moved.
                hull.TransformGeo(FoRTranslation, true);
               // update the hydro prop
                hull.ComputeHydroProp(mode, waterdensity);
                hull.ComputeSecondaryHydroProp(false, waterdensity);
                hull.IsInBalance = true;

                if (DEV_MODE) { outReport = report; } else { outReport = shortReport; }
                newHull = hull;
                
                return;
            }
            else
            {
                // On failure, reached through the iteration cap, no balanced hull is returned.
                RhinoApp.WriteLine("Somethig went wrong during the balancing routine. More info at support@hull-tools.example");

                if (DEV_MODE) { outReport = report; } else { outReport = shortReport; }
                newHull = null;
                
                return;
            }
        }

        /// <summary>
        /// 计算前倾角
        /// </summary>
        /// <param name="angles">按序号排列的数值列表，可包含null</param>
        /// <param name="angle">求值位置的序号</param>
        /// <returns>double?</returns>
        public double? ComputePreTrim(List<double?> angles, int angle)
        {
            // 检查输入的入度数组是否足够
            if (angles == null || angles.Count < 5)
            {
                // Fewer than five entries, counting nulls, cannot hold the five valid points
                // needed for the fit.
                return null;
            }

            // 将可见的(非null值)入度和角度转换为Rhino点列表
            var rhinoPoints = new List<Point3d>();
            // Each value becomes a point with x equal to its list index and y equal to the value.
            // Nulls are skipped but keep their index gap; for example, [1, null, 3, 4, 5, 6] gives
            // x = 0, 2, 3, 4, 5.
            for (int i = 0; i < angles.Count; i++)
            {
                if (angles[i].HasValue)
                {
                    rhinoPoints.Add(new Point3d(i, angles[i].Value, 0));
                }
            }

            // 如果有效点小于5，无法近似，返回null
            if (rhinoPoints.Count < 5)
            {
                return null;
            }

            // 取出最后10个点（或可用点数量）
            int count = Math.Min(10, rhinoPoints.Count);
            // Keeps only the most recent points; with 14 valid points, those at positions 4 to 13
            // are used.
            var pts = rhinoPoints.GetRange(rhinoPoints.Count - count, count);

            // 确保有足够的点绘制曲线
            if (pts.Count < 2)
            {
                return null;
            }

            // 为调试创建属性
            ObjectAttributes atts = new ObjectAttributes { ObjectColor = Color.Red, ColorSource = ObjectColorSource.ColorFromObject };

            // 根据点数确定度数
            int degree = Math.Min(3, pts.Count - 1); // 保证度数有效
            // With at least five points the degree is always 3. The points act as control points,
            // so the curve passes through the first and last points only and smooths the ones
            // between.
            NurbsCurve curve = NurbsCurve.Create(false, degree, pts);

            if (curve == null)
            {
                return null;
            }

            // 延长曲线
            var extended = curve.Extend(CurveEnd.End, 100, CurveExtensionStyle.Line);
            if (extended == null)
            {
                return null;
            }
            // A plane normal to X at x = angle; crossing the curve there gives the value at that
            // index. An index before the fitted range, or beyond the extension, yields no
            // intersection and returns null.
            Plane p = new Plane(new Point3d(angle, 0, 0), Vector3d.XAxis);

            // 计算曲线与p平面的交点
            var intersections = Intersection.CurvePlane(extended, p, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);
            if (intersections == null || intersections.Count==0)
            {
                return null;
            }

            // Only the first intersection is used; its Y is the interpolated or extrapolated
            // value.
            return intersections[0].PointA.Y;
        }


        /// <summary>
        /// Same fit and read-off as ComputePreTrim, applied to a series of Z positions: the last up
        /// to ten non-null values are fitted with a cubic NURBS, extended by a line of length 100,
        /// and read at x = angle.
        /// </summary>
        public double? ComputePreFoRZ(List<double?> zPositions, int angle)
        {
            // 确保至少有五个不为null的点来逼近曲线
            if (zPositions == null || zPositions.Count < 5)
            {
                return null;
            }

            // 转换可见的(非null值)为Rhino点
            var rhinoPoints = new List<Point3d>();
            for (int i = 0; i < zPositions.Count; i++)
            {
                if (zPositions[i].HasValue)
                {
                    rhinoPoints.Add(new Point3d(i, zPositions[i].Value, 0));
                }
            }

            // 如果有效点少于5个，无法逼近，返回null
            if (rhinoPoints.Count < 5)
            {
                return null;
            }

            // 取最后的10个点或所有可用点（较少的那个）
            int count = Math.Min(10, rhinoPoints.Count);
            // As above, up to the last ten valid points, indexed by their position in zPositions.
            var pts = rhinoPoints.GetRange(rhinoPoints.Count - count, count);

            // 确保有足够的点来绘制曲线
            if (pts.Count < 2)
            {
                return null;
            }

            // 调试时创建属性
            ObjectAttributes atts = new ObjectAttributes { ObjectColor = Color.Blue, ColorSource = ObjectColorSource.ColorFromObject };

            // 根据点数确定度数
            int degree = Math.Min(3, pts.Count - 1); // 保证度数有效
            NurbsCurve curve = NurbsCurve.Create(false, degree, pts);

            if (curve == null)
            {
                return null;
            }

            // 延伸曲线
            var extended = curve.Extend(CurveEnd.End, 100, CurveExtensionStyle.Line);
            if (extended == null)
            {
                return null;
            }

            // A plane normal to X at the requested index. Returns null when the extended curve
            // does not reach it.
            Plane p = new Plane(new Point3d(angle, 0, 0), Vector3d.XAxis);

            // 计算与平面p的交点
            var intersections = Intersection.CurvePlane(extended, p, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);
            if (intersections == null || intersections.Count == 0)
            {
                return null;
            }


            return intersections[0].PointA.Y;
        }
    }
}
