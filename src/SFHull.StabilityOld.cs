/*
 * Runs a heel-angle stability sweep on a copy of the hull. For each whole degree from start to
 * target, it rotates the working hull, then alternates two steps until both converge. One step is
 * a vertical sinkage loop that makes the submerged volume match the load case weight. The other is
 * a trim rotation that brings the centre of gravity over the centre of buoyancy. Each converged
 * pose is stored in the returned hull's Stability array at its degree index and becomes the start
 * pose for the next angle. A single iteration counter is shared across all angles and caps the
 * total work. Reports and a progress window track the run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Rhino;
using Rhino.Geometry;
using Rhino.Collections;
using Rhino.Commands;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using FenreDex.Adv;

namespace FenreDex
{
    //the Stability model class computes the stability of the SFHull object.
    //it runs the iteration of the SFLoadCase object until the target equilibrium is reached.

    public partial class SFHull
    {
        //compute all the stability properties.
        //this routine need a Load Case to make sense.
        public void RunStabilityRoutine_Old(SFLoadCase LoadCase, double waterdensity, int start, int target, double tolVol, double tolLOA, int iMax, int mode, bool devMode, CustomDisplay myPrev, out SFHull outHull, out List<string> outReport)
        {
            // Shared abort flag. It is set by the Esc key or by closing the progress window, and
            // it is polled at every loop level so the run can return early with a null hull.
            bool _escPressed = false;

            // The banner item is only passed through to the progress window, which counts from
            // start to target.
            Adv_Main.AdvItem item = SFPlugin.StabilityBanner.PopNext();
            var Pform = new ProgressWindow(start, target, "Stability progress bar", "Computing heel angle: ", "FenreDex.Resources.progress.png", item);
            var mainwin = Rhino.UI.RhinoEtoApp.MainWindowForDocument(RhinoDoc.ActiveDoc);
            // Closing the window by any means counts as an abort, including the window's own
            // closes at the end of the run.
            Pform.Closing += (s, e) => { _escPressed = true;};
            Pform.Show();
            
            // The Esc handler sets the flag and closes the window, so both abort paths end the
            // same way.
            EventHandler escHandler = (s, e) =>
            {
                _escPressed = true;
                Pform.Close();
            };
            RhinoApp.EscapeKeyPressed += escHandler;
            // Detaching the Esc handler when the window closes keeps a finished or aborted run
            // from reacting to later Esc presses.
            Pform.Closed += (s, e) => { RhinoApp.EscapeKeyPressed -= escHandler; };

            CreateStabilityDisplayCurves();

            // outSFHull is the container handed back to the caller. Only its Stability slots and
            // TimingReport are written here; the heeled poses live in separate duplicates.
            SFHull outSFHull = this.DuplicateSFHull(true);

            Array.Clear(outSFHull.Stability, 0, 181);


            // Working hull that carries the last pose from one angle to the next. Its CG and
            // Weight come from the load case, not from the hull itself.
            SFHull outSFHull_TimeCheck = this.DuplicateSFHull(true);

            outSFHull_TimeCheck.IsInBalance = this.IsInBalance;
            SFLoadCase myLoadCase = LoadCase;
        
            DateTime startTime = DateTime.Now;
            // CSV-style timing log with one row per angle: total elapsed ms, ms spent on the
            // previous angle, and the running iteration count.
            List<string> timingReport = new List<string> { "Angle,Time(ms),Parziale(ms),Iterazioni" };

            outSFHull_TimeCheck.FoR = this.FoR;

            outSFHull_TimeCheck.CG = myLoadCase.CG;
            outSFHull_TimeCheck.Weight = myLoadCase.Weight;

            List<string> iterationsReport = new List<string>();
            List<string> shortReport = new List<string>();
            Plane WorldXY = Plane.WorldXY;
            
        

            int iRotationMax = target;
            int iRotationStart = start;

            myPrev.Enabled = true;

            

            
            // The stability display curves are drawn in black on the preview before any iteration
            // begins.
            foreach(Curve c in StabilityDisplayCurves)
            {
                myPrev.AddCurve(c, System.Drawing.Color.FromArgb(255, 0, 0, 0));
            }
            

            double iTolVolPrc = tolVol;
            double iTolLOA = tolLOA;
            double ttPrc = 0.01;
            double TEST = Math.Abs(ttPrc);
            // Despite its name, iTolVol ends up holding the target displaced volume in mm3, not a
            // tolerance.
            double iTolVol = 0.0;
            // Counts angles abandoned because of looping or timeout. Any non-zero count adds a
            // warning to both reports.
            int iErrors = 0;
            double zShift = 0;
            Point3d mTarget = new Point3d(0,0,0);


            List<string> trimAngles = new List<string>();


            // iTot is one iteration counter shared by every angle. Both sinkage steps and trim
            // rotations advance it, and it is never reset between angles. A long run at early
            // angles can therefore leave none for later ones.
            int iTot = 0;
            int iTotMax = iMax;

            iterationsReport.Add("----------------- Scenario -----------------");
            iterationsReport.Add("Max iterations allowed: " + iTotMax.ToString());
            BoundingBox bbox = outSFHull_TimeCheck.GetBoundingBox();
            
            Point3d bboxCenter = bbox.Center;
            var bboxCorners = bbox.GetCorners();

            double hullLength;
            // When the hull is marked primary, its LOA is the length. Otherwise the X extent of
            // the bounding box is used.
            if (outSFHull_TimeCheck.IsPrimaryHP)
            {
                hullLength = outSFHull_TimeCheck.LOA;
            }
            else
            {
                hullLength = bbox.Max.X - bbox.Min.X;
            }

            // Example: a tolLOA of 0.001 on a 10000 mm hull gives a 10 mm limit on the
            // longitudinal offset between CG and CB.
            iTolLOA = iTolLOA * hullLength;

            iterationsReport.Add("Tolerance distance to start: " + Math.Round(iTolLOA, 2).ToString() + " mm");

            // Weight divided by density gives m3, and 1e9 converts that to mm3. For example, 1000
            // / 1025 gives 0.9756 m3, or about 975,609,756 mm3.
            iTolVol = (outSFHull_TimeCheck.Weight / waterdensity) * 1000000000;
            iterationsReport.Add("Volume = " + Math.Round(iTolVol, 2).ToString() + " mm3 = " + Math.Round(iTolVol / 1000000000 * waterdensity,2) + " kg");
            iterationsReport.Add("Tolerance volume: " + Math.Round(iTolVolPrc * iTolVol, 2).ToString() + " mm3 = " + Math.Round(iTolVolPrc * iTolVol / 1000000000 * waterdensity, 2) + " kg");


            // Mode 1 returns at once with a null hull and only a message in the report.
            if (mode == 1)
            {
                string message = "Mode = 1 is under development. Please use mode = 0 from a Brep routine or mode = 2 for a Hydro Sections routine.";
                iterationsReport.Add(message);
                shortReport.Add(message);
                outHull = null;
                if (devMode == true)
                {
                    outReport = iterationsReport;
                }
                else
                {
                    outReport = shortReport;
                }

                Pform.Close();
                myPrev.Clear();
                return;
            }

            // Mode 2 needs hydrostatic sections on the hull. Without them it aborts the same way
            // as mode 1.
            if (mode == 2 && outSFHull_TimeCheck.HydroSections.Count == 0)
            {
                string message = "You can not run this component with mode = 2 with any Hydrostatic section. Use the SF_AddHydroSections component to add a sections pack to your SFHull object. Operation aborted";
                iterationsReport.Add(message);
                shortReport.Add(message);
                outHull = null;
                if (devMode == true)
                {
                    outReport = iterationsReport;
                }
                else
                {
                    outReport = shortReport;
                }

                Pform.Close();
                myPrev.Clear();
                return;
            }

            // A mesh is built only when the hull has a Brep but no mesh. The mesh comes from the
            // Brep, with a 1 mm minimum edge length and an aspect ratio of 6, and all resulting
            // meshes are joined into one.
            if (outSFHull_TimeCheck.HullMesh == null && outSFHull_TimeCheck.Hull != null)
            {
                MeshingParameters mPar = new MeshingParameters();
                mPar.MinimumEdgeLength = 1;
                mPar.GridAspectRatio = 6;
                var outMesh = Mesh.CreateFromBrep(Hull, mPar);

                outSFHull_TimeCheck.HullMesh = new Mesh();
                foreach (var m in outMesh)
                {
                    outSFHull_TimeCheck.HullMesh.Append(m);
                }
            }

            // The start angle is applied once here, as a rotation about the world X axis through
            // the frame origin. Because the angle is taken as an absolute value, a negative start
            // rotates the same way as a positive one.
            if (iRotationStart != 0)
            {
                Transform R = Transform.Rotation((Math.PI / 180 * Math.Abs(iRotationStart)), Vector3d.XAxis, outSFHull_TimeCheck.FoR.Origin);
                outSFHull_TimeCheck.TransformGeo(R, true);
                if (devMode == true && outSFHull_TimeCheck.Hull != null) { UpdateCustomPreview(myPrev, outSFHull_TimeCheck, devMode); }
            }

            // The short report gets a copy of the scenario header lines before the cycle-start
            // markers are added.
            foreach (string s in iterationsReport)
            {
                shortReport.Add(s);
            }
            iterationsReport.Add("-----------------  START FULL CYCLE -----------------");
            shortReport.Add("-----------------  START STABILITY CYCLE -----------------");

            //this list store the data required to create the plot.
            List<SFHull> outHulls = new List<SFHull>();
            List<Plane> outPlanes = new List<Plane>();
            List<Point3d> CBs = new List<Point3d>();
            List<Point3d> CGs = new List<Point3d>();
            List<Point3d> mTargets = new List<Point3d>();
            List<double> gZs = new List<double>();
            // The heel step is fixed at 1 degree, so the loop makes target - start + 1 passes at
            // most.
            int iRotationStep = 1;
            // This caps the iterations spent on one angle. It is checked only after more than five
            // sinkage steps have been recorded.
            int waitingTimeMax = 50;
            int iTimeout = 0;
            DateTime timeStart = DateTime.Now;

            for (int i = iRotationStart; i <= iRotationMax; i += iRotationStep)
            {
                int partial = (int)(DateTime.Now - timeStart).TotalMilliseconds;
                int iTotalTime = (int)(DateTime.Now - startTime).TotalMilliseconds;
                // Writes the timing row for the angle that just finished, labelled i - 1 because
                // the step is one degree.
                timingReport.Add((i - 1).ToString() + "," + iTotalTime.ToString() + "," + partial.ToString() + "," + iTot.ToString());
                timeStart = DateTime.Now;
                Pform.Increment(iRotationStep);
                iTimeout = 0;

                if (_escPressed)
                {
                    string outputMessage = "Operation aborted by Esc button.";
                    RhinoApp.WriteLine(outputMessage);
                    myPrev.Clear();
                    

                    iterationsReport.Add(outputMessage);
                    shortReport.Add(outputMessage);
                    outHull = null;

                    if (devMode == true)
                    {
                        outReport = iterationsReport;
                    }
                    else
                    {
                        outReport = shortReport;
                    }

                    return;
                }

                // When the shared budget is already spent at the start of an angle, the whole
                // sweep stops, and later angles keep their null slots.
                if (iTot < iTotMax)
                {
                    iterationsReport.Add("*** Starting rotation degrees: " + i.ToString());
                    shortReport.Add("Starting rotation degrees: " + i.ToString());
                    // Lets the application process pending UI events, so the progress window and
                    // the Esc key stay responsive during the sweep.
                    RhinoApp.Wait();
                }
                else
                {
                    shortReport.Add("-----------------  iTotMax REACHED -----------------");
                    iterationsReport.Add("-----------------  iTotMax REACHED -----------------");
                    RhinoApp.WriteLine("iTotMax reached. Stability loop interrupted. ");
                    break;
                }


                // Each angle works on its own duplicate of the previous pose. The duplicate that
                // gets stored is therefore not changed by later angles.
                SFHull outDesign = outSFHull_TimeCheck.DuplicateSFHull(true);

                if (Name != "")
                {
                    outDesign.Name = Name + "_" + i.ToString();
                }
                else
                {
                    outDesign.Name = "Swordfish Hull_" + i.ToString() + "°";
                }


                int rotationStepper;
                if (i == iRotationStart)
                {
                    rotationStepper = 0;
                }
                else
                {
                    rotationStepper = iRotationStep;
                }

                Transform R1 = Transform.Rotation((Math.PI / 180 * Math.Abs(rotationStepper)), outDesign.FoR.XAxis, outDesign.FoR.Origin);
                outDesign.TransformGeo(R1, true);
                if (devMode == true) { UpdateCustomPreview(myPrev, outDesign, devMode); }

                bool error = false;

                List<double> zShifts_local = new List<double>();

                // Outer loop: sink until the volume matches, then trim once, and repeat until the
                // CG offset is within tolerance, an error is flagged, or the budget runs out.
                while (iTot <= iTotMax)
                {
                    if (_escPressed)
                    {
                        string outputMessage = "Operation aborted by Esc button.";
                        RhinoApp.WriteLine(outputMessage);
                        myPrev.Clear();

                        iterationsReport.Add(outputMessage);
                        shortReport.Add(outputMessage);
                        outHull = null;

                        if (devMode == true)
                        {
                            outReport = iterationsReport;
                        }
                        else
                        {
                            outReport = shortReport;
                        }

                        return;
                    }

                    //Stability anaylisis
                    outDesign.ComputeHydroProp(mode, waterdensity);

                    // A NaN volume means the hydrostatics failed. The angle is marked as an error
                    // and skipped.
                    if (double.IsNaN(outDesign.Vol))
                    {
                        RhinoApp.WriteLine("*** SWORDFISH EROOR: From hydrostatics: Error computing Hull volume.");
                        error = true;
                        break;
                    }

                    // Inner sinkage loop: it translates the hull vertically until the volume is
                    // within the relative tolerance.
                    while (iTot <= iTotMax)
                    {
                        if (_escPressed)
                        {
                            string outputMessage = "Operation aborted by Esc button.";
                            RhinoApp.WriteLine(outputMessage);
                            myPrev.Clear();

                            iterationsReport.Add(outputMessage);
                            shortReport.Add(outputMessage);
                            outHull = null;

                            if (devMode == true)
                            {
                                outReport = iterationsReport;
                            }
                            else
                            {
                                outReport = shortReport;
                            }

                            return;
                        }

                        //first: check the volume go toward the correct value. 
                        if (Math.Abs(outDesign.Vol - iTolVol) / outDesign.Vol <= iTolVolPrc)
                        {
                            iterationsReport.Add("Volume ok");
                            break;
                        }

                        iterationsReport.Add("Volume out of tolerance");

                        if (_escPressed)
                        {
                            string outputMessage = "Operation aborted by Esc button.";
                            RhinoApp.WriteLine(outputMessage);
                            myPrev.Clear();

                            iterationsReport.Add(outputMessage);
                            shortReport.Add(outputMessage);
                            outHull = null;

                            if (devMode == true)
                            {
                                outReport = iterationsReport;
                            }
                            else
                            {
                                outReport = shortReport;
                            }

                            return;
                        }





                        //Method 2: the volume method - Trim and Vol iterations are separated
                        //iTolVol is the volume target in mm3
                        //it is important to CHECK the min and max Z of the hull before proceeding.
                        if (outDesign.WPA != 0)
                        {
                            // Sinkage estimate from volume error divided by waterplane area. For
                            // example, 2e6 mm3 of excess volume over 1e6 mm2 gives +2 mm, and the
                            // positive Z shift lifts the hull.
                            zShift = (outDesign.Vol - iTolVol) / outDesign.WPA;
                        }
                        else
                        {
                            zShift = 0;
                        }

                        BoundingBox bb = outDesign.GetBoundingBox();

                        // With no waterplane or no volume, the estimate is useless. A hull
                        // entirely above or below Z = 0 is moved so that its box centre sits at Z
                        // = 0. Otherwise a fixed 1 mm shift is applied.
                        if (outDesign.WPA == 0 || outDesign.Vol == 0)
                        {
                            if (bb.Min.Z > 0 || bb.Max.Z < 0)
                            {
                                zShift = bb.Center.Z * -1;
                                iterationsReport.Add("Hull repositioned across the waterPlane");
                            }
                            else
                            {
                                zShift = 1;

                                iterationsReport.Add("zShift forced to 1");
                            }
                        }
                        else
                        {
                            // This clamps a shift that would carry the whole hull past the
                            // waterplane. For example, with bb.Min.Z of -200 and a requested +250,
                            // the shift is cut to +20.
                            if (zShift > 0 && zShift >= -bb.Min.Z)
                            {
                                zShift = -bb.Min.Z / 10;

                                iterationsReport.Add("zShift forced to 1/10");
                            }
                            else if (zShift < 0 && zShift <= -bb.Max.Z)
                            {
                                zShift = -bb.Max.Z / 10;

                                iterationsReport.Add("zShift forced to -1/10");
                            }
                            else
                            {

                                iterationsReport.Add("zShift = " + Math.Round(zShift, 2));
                            }
                        }

                        zShifts_local.Add(zShift);

                        // Oscillation check on the last two to five rounded shifts. If any run of
                        // them sums to zero, as in +3, -3, the hull is bouncing between poses and
                        // the angle is abandoned.
                        if (zShifts_local.Count > 5)
                        {
                            double zShift1 = Math.Round(zShifts_local[zShifts_local.Count - 1], 2);
                            double zShift2 = Math.Round(zShifts_local[zShifts_local.Count - 2], 2);
                            double zShift3 = Math.Round(zShifts_local[zShifts_local.Count - 3], 2);
                            double zShift4 = Math.Round(zShifts_local[zShifts_local.Count - 4], 2);
                            double zShift5 = Math.Round(zShifts_local[zShifts_local.Count - 5], 2);
                            if (zShift1 + zShift2 == 0 || zShift1 + zShift2 + zShift3 == 0 || zShift1 + zShift2 + zShift3 + zShift4 == 0 || zShift1 + zShift2 + zShift3 + zShift4 + zShift5 == 0)
                            {
                                error = true;
                                iErrors++;
                                iterationsReport.Add("*** SWORDFISH ERROR: The routine is looping. Escaping from this angle loop.");
                                RhinoApp.WriteLine("*** SWORDFISH ERROR: The routine is looping. Escaping from this angle loop.");
                                shortReport.Add("Result: Failed");
                                break;
                            }


                            if (iTimeout > waitingTimeMax)
                            {
                                iTimeout = 0;
                                error = true;
                                iErrors++;
                                iterationsReport.Add("***SWORDFISH ERROR: The routine is going too long. Escaping from this angle.");
                                RhinoApp.WriteLine("***SWORDFISH ERROR: The routine is going too long. Escaping from this angle.");
                                shortReport.Add("Result: Failed");
                                break;
                            }
                        }

                        if (zShifts_local.Count > 10)
                        {
                            int forced = 0;
                            for (int j = zShifts_local.Count - 1; j > (zShifts_local.Count - 1 - 10); j--)
                            {
                                if (zShifts_local[j] == 1)
                                {
                                    forced++;
                                }
                            }

                            if (forced == 10)
                            {
                                error = true;
                                iErrors++;
                                iterationsReport.Add("ERROR: The routine is looping with ZShift = 1. Escaping from this angle loop.");
                                RhinoApp.WriteLine("ERROR: The routine is looping. Escaping from this angle loop.");
                                shortReport.Add("Result: Failed");
                                break;
                            }
                        }

                        Vector3d zShiftVector = new Vector3d(0, 0, zShift);

                        outDesign.TransformGeo(Transform.Translation(zShiftVector), true);
                        if (devMode == true) { UpdateCustomPreview(myPrev, outDesign, devMode); }

                        //update records for next test
                        outDesign.ComputeHydroProp(mode, waterdensity);

                        iterationsReport.Add("New volume = " + Math.Round(outDesign.Vol, 2));

                        iterationsReport.Add("End iteration #" + iTot.ToString());
                        iTot++;
                        iTimeout++;
                    }

                    // Running out of budget inside the sinkage loop counts as a failure for this
                    // angle.
                    if (iTot > iTotMax) error = true;
                    if (error == true) break;

                    iterationsReport.Add("Starting TRIM ROUTINE");
                    //...and finally check if the hull is inclined correctly according to the desired achor point

                    if (outDesign.CB.IsValid == false)
                    {
                        error = true;
                    }

                    // The plane goes through CB with its normal along X. The distance from CG to
                    // it is therefore the longitudinal offset |CG.X - CB.X|.
                    Plane flotationPlane = new Plane(outDesign.CB, Vector3d.XAxis); //returns the local Flotation Plane
                    mTarget.X = outDesign.CB.X;
                    mTarget.Y = outDesign.CB.Y;

                    // The pivot is placed above CB by BM_l. If BM_l is zero, a height of twice LOA
                    // is used so the pivot stays well above the hull.
                    if (outDesign.BM_l != 0)
                    {
                        mTarget.Z = outDesign.CB.Z + outDesign.BM_l;
                    }
                    else
                    {
                        mTarget.Z = outDesign.CB.Z + outDesign.LOA * 2;
                    }

                    double distance = Math.Abs(flotationPlane.DistanceTo(outDesign.CG));
                    iterationsReport.Add("Distance = " + Math.Round(distance, 2));


                    // Both vectors run from the pivot and have their Y component dropped, so the
                    // angle between them is the trim error seen in the XZ plane.
                    Vector3d cbVector1 = outDesign.CB - mTarget;
                    Vector3d cgVector1 = outDesign.CG - mTarget;
                    cbVector1.Y = 0; //flatten angles to ZX
                    cgVector1.Y = 0; //flatten angles to ZX
                    double angle = Vector3d.VectorAngle(cbVector1, cgVector1);   //angle is Always positive

                    double rightAngle = Math.PI / 2;

                    //forcing angles from -180 and 180 in both directions and inverting the angles when they are over 90 deg. 
                    if (angle > rightAngle)
                    {
                        angle = Math.Abs(Math.PI - angle);
                        iterationsReport.Add("L_trimAngle inverted");
                    }

                    double angleD;

                    // The sign comes from which side of CB the CG lies along X. It sets the
                    // direction of the rotation about the Y axis through the pivot.
                    if (outDesign.CG.X <= outDesign.CB.X)
                    {
                        angleD = -angle;
                    }
                    else
                    {
                        angleD = angle;
                    }

                    // Trim rotations spend the shared budget too. After a rotation, the shift
                    // history is cleared, so the oscillation checks only compare shifts made since
                    // the latest trim.
                    if (distance > iTolLOA && iTot < iTotMax)
                    {
                        iterationsReport.Add("Distance out of tolerance");
                        iterationsReport.Add("Starting iteration #" + iTot.ToString() + ". Type: TRIM");
                        Transform xform = Transform.Rotation(angleD, Vector3d.YAxis, mTarget);
                        trimAngles.Add("(" + iTot.ToString() + ") " + angleD.ToString());

                        outDesign.TransformGeo(xform, true);
                        if (devMode == true) { UpdateCustomPreview(myPrev, outDesign, devMode); }

                        iterationsReport.Add("Rotation angle L = " + angleD * 180 / Math.PI);
                        iterationsReport.Add("One rotation done");

                        iterationsReport.Add("End iteration #" + iTot.ToString());
                        iTot++;
                        iTimeout++;
                        error = false;

                        zShifts_local.Clear();

                    }
                    else if (distance > iTolLOA && iTot == iTotMax)
                    {
                        iterationsReport.Add("-----------------  iTotMax REACHED -----------------");
                        iterationsReport.Add("operation aborted");
                        error = true;
                        break;
                    }
                    else if (distance <= iTolLOA && error == false)
                    {
                        iterationsReport.Add("Distance ok, no rotation needed");
                        shortReport.Add("Result: Success");
                        break;
                    }
                    else if (error == true)
                    {
                        iterationsReport.Add("ERROR: The routine is looping. Escaping from this angle loop.");
                        shortReport.Add("Result: Failed");
                        break;
                    }
                }


                //this check is to run well also if the iTotMax is not reached.
                if (iTot <= iTotMax && error == false)
                {
                    Transform xformCG = Transform.Translation(new Vector3d(-outDesign.FoR.OriginX, -outDesign.FoR.OriginY, 0));

                    outDesign.TransformGeo(xformCG, true);
                    if (devMode == true) { UpdateCustomPreview(myPrev, outDesign, devMode); }

                    outDesign.ComputeHydroProp(mode, waterdensity);
                    //ovverride FoR center
                    outDesign.ComputeSecondaryHydroProp(false, waterdensity);

                    mTarget.X = outDesign.CB.X;
                    mTarget.Y = outDesign.CB.Y;
                    mTarget.Z = outDesign.CB.Z + outDesign.BM_l;


                    outHulls.Add(outDesign);
                    outPlanes.Add(outDesign.FoR);

                    CBs.Add(outDesign.CB);
                    CGs.Add(outDesign.CG);
                    mTargets.Add(mTarget);
                    gZs.Add(outDesign.GZ);

                    // The converged pose becomes the start for the next degree, so each angle
                    // builds on the previous one.
                    outSFHull_TimeCheck = outDesign;

                    // The stored slot is indexed by the heel degree itself, not by the loop count.
                    outSFHull.Stability[i] = outDesign;

                    UpdateCustomPreview(myPrev, outSFHull_TimeCheck, false);
                    RhinoDoc.ActiveDoc.Views.Redraw();

                }
                else
                {
                    outHulls.Add(null);
                    outPlanes.Add(Plane.Unset);
                    CBs.Add(Point3d.Unset);
                    CGs.Add(Point3d.Unset);
                    mTargets.Add(Point3d.Unset);
                    gZs.Add(double.NaN);

                    // A failed pose is still carried forward, so the next angle starts from
                    // wherever this one stopped.
                    outSFHull_TimeCheck = outDesign;
                }
            }
        

            if (iErrors > 0)
            {
                string outputMessage = "Something went wrong with some angle analysis. You may have null results.\nTry to set higher tolerances and run again the SF_Stability component.";
                iterationsReport.Add(outputMessage);
                shortReport.Add(outputMessage);
            }

            // The reported total is clamped to the budget when it was reached. Otherwise it is
            // reduced by one, and never taken below zero.
            if (iTot >= iTotMax)
            {
                iTot = iTotMax;
                string outputMessage = "You have reached the max iterations available. You may have partial results as output.";

                iterationsReport.Add(outputMessage);
                shortReport.Add(outputMessage);
            }
            else if (iTot < iTotMax + 1)
            {
                iTot = Math.Max(iTot - 1, 0);
            }

            // Only the timing log and the Stability slots are attached to the returned hull. The
            // plot lists built during the sweep are not returned.
            outSFHull.TimingReport = timingReport;


            outHull = outSFHull;


            iterationsReport.Add("----------------- End of the script -----------------");
            iterationsReport.Add("Total iterations: " + iTot.ToString() + " of " + iTotMax.ToString() + " max.");
            shortReport.Add("----------------- End of the script -----------------");
            shortReport.Add("Total iterations: " + iTot.ToString() + " of " + iTotMax.ToString() + " max.");

            iterationsReport.Add("************* shortReport *************");
            // The detailed report ends with copies of the short report and the timing log, so a
            // single dev-mode output carries all three.
            iterationsReport.AddRange(shortReport);
            iterationsReport.Add("************* timeReport (ms) *************");
            iterationsReport.AddRange(timingReport);


            if (devMode == true)
            {
                outReport = iterationsReport;
            }
            else
            {
                outReport = shortReport;
            }

            // Closing the window also fires the Closing handler, which sets the abort flag. This
            // has no effect here, since the run has already finished.
            Pform.Close();
            myPrev.Clear();

            return;
        }

    }

}
