/*
 * Finds the floating balance of a hull at each whole heel angle over a range, which gives a
 * stability curve. RunStabilityRoutine carries one hull copy from angle to angle. At each angle it
 * heels the copy by one degree, then alternates two steps: a vertical sinking loop that moves the
 * hull until its displaced volume matches the load-case weight, and a trim rotation about Y that
 * brings the centre of gravity over the centre of buoyancy. A shared iteration budget ends the
 * run, loop detectors give up a single angle, and Esc or closing the progress window aborts
 * everything. Balanced hulls are stored per degree in the Stability array of a duplicate hull, and
 * UpdateCustomPreview redraws the hull's display curves as the search runs.
 */
using Rhino;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using FenreDex.Adv;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Rhino.NodeInCode;

namespace FenreDex
{
    public partial class SFHull
    {
        /// <summary>
        /// Heels a copy of this hull from start to target degrees in 1° steps and balances it at
        /// each angle. Weight and CG come from LoadCase, and waterdensity turns weight into the
        /// target volume. tolVol is a relative volume tolerance and tolLOA a trim tolerance as a
        /// fraction of the reference length. iMax caps the iterations summed over all angles, not
        /// per angle. mode is passed to ComputeHydroProp; 1 is refused and 2 needs hydrostatic
        /// sections. On abort outHull is null; otherwise it is a duplicate whose Stability slots
        /// hold the balanced hull for each degree.
        /// </summary>
        public void RunStabilityRoutine(SFLoadCase LoadCase, double waterdensity, int start, int target, double tolVol, double tolLOA, int iMax, int mode, bool devMode, CustomDisplay myPrev, out SFHull outHull, out List<string> outReport)
        {
            // Set by the Esc handler or by closing the progress window; each loop level checks it
            // and returns with a null hull.
            bool _escPressed = false;
            var adv = SFPlugin.StabilityBanner.PopNext();
            var Pform = new ProgressWindow(start, target, "Stability progress bar", "Computing heel angle: ", "FenreDex.Resources.progress.png", adv);
            var startProcessTime = DateTime.Now;
            var timingReport = new List<string>();
            timingReport.Add("Angle,Time(ms),Parziale(ms),Iterazioni");
            // For sources 0 and 2, a missing HullMesh is built once by meshing the Brep and
            // appending every resulting part into a single mesh; an existing mesh is reused.
            if (this.Source == 0 || this.Source == 2)
            {
                if (this.HullMesh == null)
                {
                    var meshingParameters = new MeshingParameters { MinimumEdgeLength = 1.0, GridAspectRatio = 6.0 };
                    var hullMeshParts = Mesh.CreateFromBrep(this.Hull, meshingParameters);
                    this.HullMesh = new Mesh();
                    foreach (var part in hullMeshParts)
                    {
                        this.HullMesh.Append(part);
                    }
                }
            }
            Rhino.UI.RhinoEtoApp.MainWindowForDocument(Rhino.RhinoDoc.ActiveDoc);
            // Closing the window by any route counts as an abort, so the user can cancel from the
            // window itself.
            Pform.Closing += (s, e) => { _escPressed = true; };
            Pform.Show();
            // Esc also closes the window, which fires the Closing handler above as well; the Esc
            // handler is detached on Closed so it does not outlive this run.
            EventHandler escHandler = delegate { _escPressed = true; Pform.Close(); };
            RhinoApp.EscapeKeyPressed += escHandler;
            Pform.Closed += (s, e) => { RhinoApp.EscapeKeyPressed -= escHandler; };
            // Holds the result: its 181 Stability slots, one per degree from 0 to 180, are cleared
            // so that angles that fail stay null.
            var outSFHull = this.DuplicateSFHull(true);
            Array.Clear(outSFHull.Stability, 0, 181);
            // Working hull carried from angle to angle; it takes the frame, CG and weight of the
            // load case so the hydrostatics are compared against that loading.
            var L_mostRecentHull = this.DuplicateSFHull(true);
            L_mostRecentHull.IsInBalance = this.IsInBalance;
            var L_loadCase = LoadCase;
            L_mostRecentHull.FoR = this.FoR;
            L_mostRecentHull.CG = L_loadCase.CG;
            L_mostRecentHull.Weight = L_loadCase.Weight;
            var report = new List<string>();
            var shortReport = new List<string>();
            int target_i = target;
            int start_i = start;
            var isDevMode = devMode;
            myPrev.Enabled = true; // enable custom preview
            if (devMode)
            {
                this.UpdateCustomPreview(myPrev, L_mostRecentHull, devMode);
            }
            double tolVol_i = tolVol;
            double tolDistance = tolLOA;
            int errorCount = 0;
            var mTarget = new Rhino.Geometry.Point3d(0.0, 0.0, 0.0);
            var trimHistory = new List<string>();
            var L_safePreFoRZ_history = new List<double?>();
            var trimValues = new List<double?>();
            var outGZPack = new List<double>();
            int i_tot = 0;
            int itotMax = iMax;
            report.Add("----------------- Scenario -----------------");
            report.Add("Max iterations allowed: " + itotMax.ToString());
            var BBox = L_mostRecentHull.GetBoundingBox();
            double refLength;
            if (L_mostRecentHull.IsPrimaryHP)
            {
                refLength = L_mostRecentHull.LOA;
            }
            else
            {
                refLength = BBox.Max.X - BBox.Min.X;
            }
            // The trim tolerance is relative; for example, tolLOA 0.002 on a 6000 mm reference
            // length allows 12 mm of longitudinal CG–CB offset.
            tolDistance *= refLength;
            report.Add("Tolerance distance to start: " + Math.Round(tolDistance, 2).ToString() + " mm");
            // Target displaced volume in mm³, converting with 1E09 mm³ per m³; for example, 1025
            // kg in water of density 1025 gives 1E09 mm³.
            double refVol = L_mostRecentHull.Weight / waterdensity * 1E09;
            report.Add("Volume = " + Math.Round(refVol, 2).ToString() + " mm3 = " + Math.Round(refVol / 1E09 * waterdensity, 2).ToString() + " kg");
            report.Add("Tolerance volume: " + Math.Round(tolVol_i * refVol, 2).ToString() + " mm3 = " + Math.Round(tolVol_i * refVol / 1E09 * waterdensity, 2).ToString() + " kg");
            // Mode 1 is rejected before any geometry moves: the window is closed and the report is
            // returned with a null hull.
            if (mode == 1)
            {
                var message = "Mode = 1 is under development. Please use mode = 0 from a Brep routine or mode = 2 for a Hydro Sections routine.";
                shortReport.Add(message);
                report.Add(message);
                outHull = null;
                outReport = isDevMode ? report : shortReport;
                Pform.Close();
                return;
            }
            if (mode == 2)
            {
                // Mode 2 works from hydrostatic sections, so a hull without any is rejected the
                // same way.
                if (L_mostRecentHull.HydroSections.Count == 0)
                {
                    var message = "You can not run this component with mode = 2 with any Hydrostatic section. Use the SF_AddHydroSections component to add a sections pack to your SFHull object. Operation aborted";
                    shortReport.Add(message);
                    report.Add(message);
                    outHull = null;
                    outReport = isDevMode ? report : shortReport;
                    Pform.Close();
                    return;
                }
            }
            // A non-zero start angle is applied once here about the world X axis through the frame
            // origin, so the first pass of the loop adds no heel; the absolute value of start is
            // used.
            if (start_i != 0)
            {
                var R_startAngle = Rhino.Geometry.Transform.Rotation(Math.PI / 180 * Math.Abs(start_i), Rhino.Geometry.Vector3d.XAxis, L_mostRecentHull.FoR.Origin);
                L_mostRecentHull.TransformGeo(R_startAngle, true);
                if (devMode)
                {
                    this.UpdateCustomPreview(myPrev, L_mostRecentHull, devMode);
                }
            }
            // The short report begins with a copy of the scenario lines written so far.
            foreach (var line in report)
            {
                shortReport.Add(line);
            }
            report.Add("-----------------  START FULL CYCLE -----------------");
            shortReport.Add("-----------------  START STABILITY CYCLE -----------------");
            var outHullPack = new List<SFHull>();
            var outFoRPack = new List<Plane>();
            var outCBPack = new List<Point3d>();
            var outCGPack = new List<Point3d>();
            var outMPack = new List<Point3d>();
            // Heel increment in degrees; the progress Increment call and the heelStep chosen below
            // both rely on it.
            var stepValue = 1;
            // Cap on sinking and trim iterations within one angle. It is reset at the top of each
            // angle and is only checked once the shift history holds more than five entries.
            var processCounterMax = 50;
            var processCounter = 0;
            var iTimer = DateTime.Now;
            // One pass per degree: start 0 and target 90 give 91 passes, unless the budget or an
            // abort ends the run first.
            for (int i = start_i; i <= target_i; i = i + stepValue)
            {
                // Timing row for the angle just finished, labelled i-1: total elapsed ms, ms since
                // the previous row, and the running iteration count. The first row, written before
                // any angle is balanced, shows start-up time.
                var STOP_watch = (int)(DateTime.Now - iTimer).TotalMilliseconds;
                var TOT_watch = (int)(DateTime.Now - startProcessTime).TotalMilliseconds;
                timingReport.Add((i - 1).ToString() + "," + TOT_watch.ToString() + "," + STOP_watch.ToString() + "," + i_tot.ToString());
                iTimer = DateTime.Now;
                Pform.Increment(stepValue);
                processCounter = 0;
                if (_escPressed)
                {
                    var abort = "Operation aborted by Esc button.";
                    Rhino.RhinoApp.WriteLine(abort);
                    myPrev.Clear();
                    shortReport.Add(abort);
                    report.Add(abort);
                    outHull = null;
                    outReport = isDevMode ? report : shortReport;
                    return;
                }
                // i_tot is shared by all angles. Once the budget is spent the angle loop stops,
                // and the remaining angles get no pack entries at all.
                if (i_tot < itotMax)
                {
                    report.Add("*** Starting rotation degrees: " + i.ToString());
                    shortReport.Add("Starting rotation degrees: " + i.ToString());
                    RhinoApp.Wait();
                }
                else
                {
                    report.Add("-----------------  iTotMax REACHED -----------------");
                    shortReport.Add("-----------------  iTotMax REACHED -----------------");
                    RhinoApp.WriteLine("iTotMax reached. Stability loop interrupted. ");
                    break;
                }
                // Each angle starts from a copy of the last hull, whether or not that hull
                // balanced, so the 1° heel below builds on the previous position.
                var preHull = L_mostRecentHull.DuplicateSFHull(true);
                if (Name != "")
                {
                    preHull.Name = Name + "_" + i.ToString();
                }
                else
                {
                    preHull.Name = "Swordfish Hull_" + i.ToString() + "°";
                }

                int heelStep;
                // The first angle already sits at start, so it gets no rotation; later angles add
                // one step each.
                if (i == start_i)
                {
                    heelStep = 0;
                }
                else
                {
                    heelStep = stepValue;
                }
                // Heel is applied about the hull's own frame X axis, which follows earlier trims,
                // rather than about the world X axis.
                var XTransform = Transform.Rotation(Math.PI / 180 * Math.Abs(heelStep), preHull.FoR.XAxis, preHull.FoR.Origin);
                preHull.TransformGeo(XTransform, true);
                // When a predicted frame height is returned and the last stored height is not
                // null, the hull is moved vertically so its frame origin sits at that height
                // before sinking starts.
                var preFoRZ = ComputePreFoRZ(L_safePreFoRZ_history, i);
                if (preFoRZ.HasValue)
                {
                    var lastFoRZ = L_safePreFoRZ_history.Last();
                    if (lastFoRZ != null)
                    {
                        var zShift = preFoRZ.Value - preHull.FoR.Origin.Z;
                        var verticalCorrection = Rhino.Geometry.Transform.Translation(new Rhino.Geometry.Vector3d(0, 0, zShift));
                        preHull.TransformGeo(verticalCorrection, true);
                    }
                }
                if (devMode)
                {
                    this.UpdateCustomPreview(myPrev, preHull, devMode);
                }
                // escapeLoop marks this angle as failed; zShiftHistory holds the vertical moves
                // made since the last trim, for loop detection.
                var escapeLoop = false;
                var zShiftHistory = new List<double>();
                // Alternates sinking and trimming until the trim check passes, an error flags the
                // angle, or the shared budget runs out.
                while (i_tot <= itotMax)
                {
                    if (_escPressed)
                    {
                        var abort = "Operation aborted by Esc button.";
                        Rhino.RhinoApp.WriteLine(abort);
                        myPrev.Clear();
                        shortReport.Add(abort);
                        report.Add(abort);
                        outHull = null;
                        outReport = isDevMode ? report : shortReport;
                        return;
                    }
                    // Refreshes the hydrostatic values read below, such as Vol and WPA, for the
                    // current position; a NaN volume gives up the angle without counting an error.
                    preHull.ComputeHydroProp(mode, waterdensity);
                    if (double.IsNaN(preHull.Vol))
                    {
                        RhinoApp.WriteLine("*** SWORDFISH ERROR: From hydrostatics: Error computing Hull volume.");
                        escapeLoop = true;
                        break;
                    }
                    while (i_tot <= itotMax)
                    {
                        if (_escPressed)
                        {
                            var abort = "Operation aborted by Esc button.";
                            Rhino.RhinoApp.WriteLine(abort);
                            myPrev.Clear();
                            shortReport.Add(abort);
                            report.Add(abort);
                            outHull = null;
                            outReport = isDevMode ? report : shortReport;
                            return;
                        }
                        // The tolerance is relative to the current volume. With tolVol 0.001 and
                        // Vol 1.0E09 mm³, any refVol within 1E06 mm³ passes.
                        if (Math.Abs(preHull.Vol - refVol) / preHull.Vol <= tolVol_i)
                        {
                            report.Add("Volume ok");
                            break;
                        }
                        else
                        {
                            report.Add("Volume out of tolerance");
                            if (_escPressed)
                            {
                                var abort = "Operation aborted by Esc button.";
                                Rhino.RhinoApp.WriteLine(abort);
                                myPrev.Clear();
                                shortReport.Add(abort);
                                report.Add(abort);
                                outHull = null;
                                outReport = isDevMode ? report : shortReport;
                                return;
                            }
                            double z_v_shift;
                            // Excess volume gives a positive shift, which lifts the hull by the
                            // excess spread over the waterplane area. An excess of 2E06 mm³ on a
                            // 1E06 mm² waterplane raises the hull by 2.
                            if (preHull.WPA != 0)
                            {
                                z_v_shift = (preHull.Vol - refVol) / preHull.WPA;
                            }
                            else
                            {
                                z_v_shift = 0;
                            }
                            var hullBBWsShift = preHull.GetBoundingBox();
                            // With no waterplane or no volume the linear estimate cannot be used.
                            // A hull lying wholly above or wholly below z = 0 is centred on the
                            // water plane; otherwise it is nudged up by 1.
                            if (preHull.WPA == 0 || preHull.Vol == 0)
                            {
                                if (hullBBWsShift.Min.Z > 0 || hullBBWsShift.Max.Z < 0)
                                {
                                    z_v_shift = -hullBBWsShift.Center.Z;
                                    report.Add("Hull repositioned across the waterPlane");
                                }
                                else
                                {
                                    z_v_shift = 1;
                                    report.Add("zShift forced to 1");
                                }
                            }
                            else
                            {
                                // A lift that would bring the lowest point (Min.Z) to or above the
                                // water is cut to a tenth of the current draft; for example, Min.Z
                                // −30 with a wanted lift of 50 gives 3.
                                if (z_v_shift > 0)
                                {
                                    if (z_v_shift >= -hullBBWsShift.Min.Z)
                                    {
                                        z_v_shift = (-hullBBWsShift.Min.Z) / 10;
                                        report.Add("zShift forced to 1/10");
                                    }
                                    else
                                        report.Add("zShift = " + Math.Round(z_v_shift, 2).ToString());
                                }
                                else
                                {
                                    // Likewise, a sinking move that would put the top (Max.Z) at
                                    // or below the water becomes a tenth of the height above
                                    // water; for example, Max.Z 40 with −60 wanted gives −4.
                                    if (z_v_shift < 0 && z_v_shift <= -hullBBWsShift.Max.Z)
                                    {
                                        z_v_shift = (-hullBBWsShift.Max.Z) / 10;
                                        report.Add("zShift forced to -1/10");
                                    }
                                    else
                                        report.Add("zShift = " + Math.Round(z_v_shift, 2).ToString());
                                }
                            }
                            zShiftHistory.Add(z_v_shift);
                            // Oscillation check: after more than five moves, the rounded last two,
                            // three, four or five shifts are summed. If any of these sums is zero,
                            // as with +1.25 followed by −1.25, the hull is bouncing between the
                            // same positions and the angle is given up.
                            if (zShiftHistory.Count > 5)
                            {
                                double zShift_i_1 = Math.Round(zShiftHistory[zShiftHistory.Count - 1], 2);
                                double zShift_i_2 = Math.Round(zShiftHistory[zShiftHistory.Count - 2], 2);
                                double zShift_i_3 = Math.Round(zShiftHistory[zShiftHistory.Count - 3], 2);
                                double zShift_i_4 = Math.Round(zShiftHistory[zShiftHistory.Count - 4], 2);
                                double zShift_i_5 = Math.Round(zShiftHistory[zShiftHistory.Count - 5], 2);
                                var s1 = zShift_i_1 + zShift_i_2;
                                var s2 = s1 + zShift_i_3;
                                var s3 = s2 + zShift_i_4;
                                var s4 = s3 + zShift_i_5;
                                if (s1 == 0 || s2 == 0 || s3 == 0 || s4 == 0)
                                {
                                    escapeLoop = true;
                                    errorCount += 1;  // <-- increment when escaping
                                    report.Add("*** SWORDFISH ERROR: The routine is looping. Escaping from this angle loop.");
                                    RhinoApp.WriteLine("*** SWORDFISH ERROR: The routine is looping. Escaping from this angle loop.");
                                    shortReport.Add("Result: Failed");
                                    break;
                                }
                                else if (processCounter > processCounterMax)
                                {
                                    processCounter = 0;
                                    escapeLoop = true;
                                    errorCount += 1;  // <-- increment when escaping
                                    report.Add("***SWORDFISH ERROR: The routine is going too long. Escaping from this angle.");
                                    RhinoApp.WriteLine("***SWORDFISH ERROR: The routine is going too long. Escaping from this angle.");
                                    shortReport.Add("Result: Failed");
                                    break;
                                }
                            }
                            // Ten shifts in a row of exactly 1, the value the fallback above
                            // forces, also count as looping.
                            if (zShiftHistory.Count > 10)
                            {
                                int zShift1Counter = 0;
                                for (int zcounter = zShiftHistory.Count - 1; zcounter > zShiftHistory.Count - 11; zcounter--)
                                {
                                    if (zShiftHistory[zcounter] == 1)
                                    {
                                        zShift1Counter++;
                                    }
                                }
                                if (zShift1Counter == 10)
                                {
                                    escapeLoop = true;
                                    errorCount += 1;  // <-- increment when escaping
                                    report.Add("ERROR: The routine is looping with ZShift = 1. Escaping from this angle loop.");
                                    RhinoApp.WriteLine("ERROR: The routine is looping. Escaping from this angle loop.");
                                    shortReport.Add("Result: Failed");
                                    break;
                                }
                            }
                            var verticalTransform = Rhino.Geometry.Transform.Translation(new Rhino.Geometry.Vector3d(0, 0, z_v_shift));
                            preHull.TransformGeo(verticalTransform, true);
                            if (devMode)
                            {
                                this.UpdateCustomPreview(myPrev, preHull, devMode);
                            }
                            preHull.ComputeHydroProp(mode, waterdensity);
                            report.Add("New volume = " + Math.Round(preHull.Vol, 2).ToString());
                            report.Add("End iteration #" + i_tot.ToString());
                            // Each vertical move uses one iteration from both the shared budget
                            // and the per-angle counter.
                            i_tot += 1;
                            processCounter += 1;
                        }
                    }
                    // Running out of budget inside the sinking loop ends this angle as a failure.
                    if (i_tot > itotMax) escapeLoop = true;
                    if (escapeLoop)
                    {
                        break;
                    }
                    report.Add("Starting TRIM ROUTINE");
                    if (!preHull.CB.IsValid)
                    {
                        escapeLoop = true;
                    }
                    // Trim offset is the distance from CG to the plane through CB with normal X,
                    // which is simply the gap in X between the two centres.
                    var L_cbPlane = new Rhino.Geometry.Plane(preHull.CB, Rhino.Geometry.Vector3d.XAxis);
                    mTarget.X = preHull.CB.X;
                    mTarget.Y = preHull.CB.Y;
                    // Pivot point sits above CB at height BM_l; when BM_l is zero, a point 2×LOA
                    // above CB is used instead.
                    if (preHull.BM_l != 0)
                    {
                        mTarget.Z = preHull.CB.Z + preHull.BM_l;
                    }
                    else
                    {
                        mTarget.Z = preHull.CB.Z + preHull.LOA * 2;
                    }
                    double L_distance = Math.Abs(L_cbPlane.DistanceTo(preHull.CG));
                    report.Add("Distance = " + Math.Round(L_distance, 2).ToString());
                    // The trim angle is the angle at the pivot between the directions to CB and to
                    // CG, both projected onto the XZ plane. Angles past 90° are folded back, so
                    // one correction never exceeds a quarter turn.
                    var L_cbVector = preHull.CB - mTarget;
                    var L_cgVector = preHull.CG - mTarget;
                    L_cbVector.Y = 0;
                    L_cgVector.Y = 0;
                    double L_trimAngle = Rhino.Geometry.Vector3d.VectorAngle(L_cbVector, L_cgVector);
                    var refAngle = Math.PI / 2;
                    if (L_trimAngle > refAngle)
                    {
                        L_trimAngle = Math.Abs(Math.PI - L_trimAngle);
                        report.Add("L_trimAngle inverted");
                    }
                    double signedTrimAngle;
                    // The sign depends only on which side of CB the CG lies in X; for example,
                    // CB.X 3000 and CG.X 2950 give a negative rotation.
                    if (preHull.CG.X <= preHull.CB.X)
                    {
                        signedTrimAngle = -L_trimAngle;
                    }
                    else
                    {
                        signedTrimAngle = L_trimAngle;
                    }
                    // A trim uses one iteration and clears the shift history, because the new
                    // attitude changes the volume; the loop then goes back to sinking.
                    if (L_distance > tolDistance && i_tot < itotMax)
                    {
                        report.Add("Distance out of tolerance");
                        report.Add("Starting iteration #" + i_tot.ToString() + ". Type: TRIM");
                        var rotationTransform = Rhino.Geometry.Transform.Rotation(signedTrimAngle, Rhino.Geometry.Vector3d.YAxis, mTarget);
                        trimHistory.Add("(" + i_tot.ToString() + ") " + signedTrimAngle.ToString());
                        preHull.TransformGeo(rotationTransform, true);
                        if (devMode)
                        {
                            this.UpdateCustomPreview(myPrev, preHull, devMode);
                        }
                        report.Add("Rotation angle L = " + (signedTrimAngle * 180 / Math.PI).ToString());
                        report.Add("One rotation done");
                        report.Add("End iteration #" + i_tot.ToString());
                        i_tot += 1;
                        processCounter += 1;
                        escapeLoop = false;
                        zShiftHistory.Clear();
                    }
                    else
                    {
                        // At this point the offset is within tolerance, the budget is exactly
                        // spent, or an error was flagged; only an in-tolerance offset with no flag
                        // counts as success.
                        if (L_distance > tolDistance && i_tot == itotMax)
                        {
                            report.Add("-----------------  iTotMax REACHED -----------------");
                            report.Add("operation aborted");
                            escapeLoop = true;
                            break;
                        }
                        else if (L_distance <= tolDistance && !escapeLoop)
                        {
                            report.Add("Distance ok, no rotation needed");
                            shortReport.Add("Result: Success");
                            break;
                        }
                        else if (escapeLoop == true)
                        {
                            report.Add("ERROR: The routine is looping. Escaping from this angle loop.");
                            shortReport.Add("Result: Failed");
                            break;
                        }
                    }
                }
                // The hull is moved in X and Y so its frame origin lies on the Z axis; its height
                // is kept, so the water plane stays at z = 0.
                var originTransform = Rhino.Geometry.Transform.Translation(new Rhino.Geometry.Vector3d(-preHull.FoR.OriginX, -preHull.FoR.OriginY, 0));
                preHull.TransformGeo(originTransform, true);
                // On success the hull gets fresh primary and secondary hydrostatics. Its frame
                // height joins the history read by ComputePreFoRZ, and the hull is stored in the
                // output packs and in Stability[i], so i must lie between 0 and 180.
                if (i_tot <= itotMax && !escapeLoop)
                {
                    preHull.ComputeHydroProp(mode, waterdensity);
                    preHull.ComputeSecondaryHydroProp(false, waterdensity);
                    trimValues.Add(preHull.Trim);
                    L_safePreFoRZ_history.Add(preHull.FoR.Origin.Z);
                    // The pivot is recomputed from the final CB without the 2×LOA fallback used in
                    // the trim step.
                    mTarget.X = preHull.CB.X;
                    mTarget.Y = preHull.CB.Y;
                    mTarget.Z = preHull.CB.Z + preHull.BM_l;
                    outHullPack.Add(preHull);
                    outFoRPack.Add(preHull.FoR);
                    outCBPack.Add(preHull.CB);
                    outCGPack.Add(preHull.CG);
                    outMPack.Add(mTarget);
                    outGZPack.Add(preHull.GZ);
                    L_mostRecentHull = preHull;
                    outSFHull.Stability[i] = preHull;
                    if (L_mostRecentHull.Source == 0 || L_mostRecentHull.Source == 2)
                    {
                        UpdateCustomPreview(myPrev, L_mostRecentHull, devMode);
                    }
                    RhinoDoc.ActiveDoc.Views.Redraw();
                }
                else
                {
                    // A failed angle still adds one entry per pack (null, Unset or NaN) so the
                    // packs stay aligned with the angles, and its hull still seeds the next angle.
                    outHullPack.Add(null);
                    outFoRPack.Add(Rhino.Geometry.Plane.Unset);
                    outCBPack.Add(Rhino.Geometry.Point3d.Unset);
                    outCGPack.Add(Rhino.Geometry.Point3d.Unset);
                    outMPack.Add(Rhino.Geometry.Point3d.Unset);
                    outGZPack.Add(double.NaN);
                    L_mostRecentHull = preHull;
                    if (devMode)
                    {
                        UpdateCustomPreview(myPrev, L_mostRecentHull, devMode);
                        RhinoDoc.ActiveDoc.Views.Redraw();
                    }
                }
            }
            // errorCount only grows through the three loop detectors, not through NaN volumes or
            // budget exhaustion.
            if (errorCount > 0)
            {
                string errmsg = "Something went wrong with some angle analysis. You may have null results.\nTry to set higher tolerances and run again the SF_Stability component.";
                shortReport.Add(errmsg);
                report.Add(errmsg);
            }
            // The reported iteration count is clamped to the budget; otherwise it is reduced by
            // one, but not below zero.
            if (i_tot >= itotMax)
            {
                i_tot = itotMax;
                string errmsg = "You have reached the max iterations available. You may have partial results as output.";
                shortReport.Add(errmsg);
                report.Add(errmsg);
            }
            else if (i_tot < itotMax + 1)
            {
                i_tot = Math.Max(i_tot - 1, 0);
            }
            // The timing rows go to the result hull as well as to both reports.
            outSFHull.TimingReport = timingReport;
            outHull = outSFHull;
            report.Add("----------------- End of the script -----------------");
            report.Add("Total iterations: " + i_tot.ToString() + " of " + itotMax.ToString() + " max.");
            shortReport.Add("----------------- End of the script -----------------");
            shortReport.Add("Total iterations: " + i_tot.ToString() + " of " + itotMax.ToString() + " max.");
            // The full report ends with the short report and the timing rows appended, so dev mode
            // shows both.
            report.Add("************* shortReport *************");
            report.AddRange(shortReport);
            report.Add("************* timeReport (ms) *************");
            report.AddRange(timingReport);
            shortReport.Add("************* timeReport (ms) *************");
            shortReport.AddRange(timingReport);
            outReport = isDevMode ? report : shortReport;
            // Closing the window here also detaches the Esc handler through the Closed event.
            Pform.Close();
            myPrev.Clear();
        }

        /// <summary>
        /// Alternative vertical-shift estimate from a volume difference, the current height and the
        /// waterplane area. It starts from diff / wpa and returns 0 when wpa is effectively zero.
        /// If the previous difference had the opposite sign, it instead takes the secant root of
        /// the previous and current (z, diff) pairs, subtracts currentZ and scales by 0.7. Example:
        /// previous (z 0, diff 10) and current (z 2, diff −6) give root 1.25, so the shift is (1.25
        /// − 2) × 0.7 = −0.525.
        /// </summary>
        private double ComputeHybridZShiftSimple(double currentDiff, double currentZ, double wpa, double? prevDiff, double? prevZ, BoundingBox bbox, List<string> report = null)
        {
            const double epsilon = RhinoMath.ZeroTolerance;
            double z_v_shift = 0;
            if (Math.Abs(wpa) > epsilon)
            {
                z_v_shift = currentDiff / wpa;
            }
            else
            {
                return 0.0;
            }
            if (prevDiff.HasValue && prevZ.HasValue && Math.Sign(prevDiff.Value) != Math.Sign(currentDiff))
            {
                double prevDiffValue = prevDiff.Value;
                double prevZValue = prevZ.Value;
                double currentDiffValue = currentDiff;
                double currentZValue = currentZ;
                // The secant is skipped when the two differences are nearly equal, which avoids
                // dividing by a near-zero gap; the plain estimate is kept.
                if (Math.Abs(currentDiffValue - prevDiffValue) > epsilon)
                {
                    var damping = 0.7;
                    z_v_shift = (prevZValue - prevDiffValue * (currentZValue - prevZValue) / (currentDiffValue - prevDiffValue) - currentZ) * damping;
                    report?.Add("zShift from hybrid convergence");
                }
            }
            // Same clamps as the main loop: moves that would lift the hull clear of the water or
            // sink it fully are cut to a tenth of the draft or freeboard, and return early with
            // their own report line.
            if (z_v_shift > 0)
            {
                if (z_v_shift >= -bbox.Min.Z)
                {
                    z_v_shift = (-bbox.Min.Z) / 10;
                    report?.Add("zShift forced to 1/10");
                    return z_v_shift;
                }
            }
            else
            {
                if (z_v_shift < 0 && z_v_shift <= -bbox.Max.Z)
                {
                    z_v_shift = (-bbox.Max.Z) / 10;
                    report?.Add("zShift forced to -1/10");
                    return z_v_shift;
                }
            }
            report?.Add("zShift = " + Math.Round(z_v_shift, 2).ToString());
            return z_v_shift;
        }

        /// <summary>
        /// Replaces the preview with the given hull's StabilityDisplayCurves, drawn in opaque
        /// black, and forces a viewport redraw so the change shows while the loops run.
        /// </summary>
        public void UpdateCustomPreview(CustomDisplay myPrev, SFHull hull, bool devMode)
        {
            myPrev.Clear();
            foreach (var curve in hull.StabilityDisplayCurves)
                {
                    myPrev.AddCurve(curve, Color.FromArgb(255, 0, 0, 0));
                }
            RhinoDoc.ActiveDoc.Views.Redraw();
        }
    }
}
