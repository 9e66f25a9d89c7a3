/*
 * Computes the hydrostatics of the hull floating at the world XY plane, which serves as the
 * waterline. It copies the hull Brep or mesh, maps it from the FoR plane to world XY, and cuts it
 * with Z = 0 to get the design waterline, waterplane area, centre of flotation and the two
 * waterplane inertias. For type 0, the immersed volume, centroid and wetted area come from a
 * Boolean cut. For type 2 they come from a sum over HydroSections. The results then feed BM, the
 * FoR-mapped centres, displacement, heel, trim, GZ, righting moment and the GT estimate, all
 * stored on shared fields of the class.
 */
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using System;
using System.Collections.Generic;
namespace FenreDex
{
    public partial class SFHull
    {
        /// <summary>
        /// Resets ImmersedBrep, DWL, Vol, WPA and both BM values, then overwrites them. CB is only
        /// reassigned when type is 0 or 2, so other types leave the previous CB in place. When no
        /// source geometry is available it returns early, and IsPrimaryHP is then left unchanged.
        /// </summary>
        public void ComputeHydroProp(int type, double waterdensity)
        {

            //type mean if we want just the DWL, the BM, or the volume underwater + centroid  

            double tol = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;

            ImmersedBrep.Clear();
            DWL.Clear();

            Plane WL = Plane.WorldXY;

            // Transverse inertia of the waterplane about the longitudinal axis through CF. With Ix
            // below, it stays 0 unless a waterline is found.
            double Iy = 0.0; //BM_t
            double Ix = 0.0; //BM_l

            Vol = 0.0;
            WPA = 0.0;
            BM_l = 0.0;
            BM_t = 0.0;
            Vector3d V = new Vector3d();

            // Maps the FoR plane onto world XY. The same transform is applied to the source copy
            // here and to CB and CF near the end.
            Transform tr = new Transform(Transform.PlaneToPlane(FoR, Plane.WorldXY));

            GeometryBase sourceGeometry = null;
            // Sources 0 and 1 read the Brep hull and source 2 reads the mesh. Working on a
            // duplicate leaves Hull and HullMesh themselves unmoved by the transform.
            if (Source == 0 || Source == 1)
            {
                if (Hull != null)
                {
                    sourceGeometry = Hull.DuplicateBrep();
                }
                else
                {
                    RhinoApp.WriteLine("*** SWORDFISH ERROR: From Hydrostatics: Hull is null");
                }

            }
            else if (Source == 2)
            {
                if (HullMesh != null)
                {
                    sourceGeometry = HullMesh.DuplicateMesh();
                }
                else
                {
                    RhinoApp.WriteLine("*** SWORDFISH ERROR: From Hydrostatics: HullMesh is null");
                }

            }

            if (sourceGeometry == null)
                return;

            sourceGeometry.Transform(tr);

            BoundingBox bbs = sourceGeometry.GetBoundingBox(true);
            // Overall length and beam are the X and Y extents of the mapped copy's bounding box.
            LOA = Math.Abs(bbs.Min.X - bbs.Max.X);
            BOA = Math.Abs(bbs.Min.Y - bbs.Max.Y);

            BoundingBox bb = this.GetBoundingBox();
            // Draft is the depth of the lowest bounding-box point below Z = 0. For example, Min.Z
            // = -2000 gives T = 2000.
            T = -bb.Min.Z;

            // Builds a cutter box that covers everything above the waterline. The box is lifted by
            // -Min.Z so its bottom sits at Z = 0, then scaled threefold about a centre on Z = 0.
            // With Min.Z = -2000 and Max.Z = 3000, the box first spans 0..5000 and then 0..15000,
            // three times wider in X and Y.
            Vector3d ori = new Vector3d(0.0, 0.0, bb.Min.Z);
            Brep bp = bb.ToBrep();
            bp.Translate(-ori);
            Point3d bpc = new Point3d(bb.Center.X, bb.Center.Y, 0.0);
            bp.Transform(new Transform(Transform.Scale(bpc, 3.0)));

            // isValid records that a waterline was found, which gates every volume step. isImm
            // records that the Boolean cut succeeded.
            bool isValid = false;
            bool isImm = false;

            if (Source == 0 || Source == 1)
            {
                Rhino.Geometry.Curve[] wlCurves;
                Point3d[] wlPoints;

                if (Intersection.BrepPlane(Hull, WL, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance, out wlCurves, out wlPoints))
                {
                    if (wlCurves.Length > 0)
                    {
                        isValid = true;
                        // Intersection pieces are joined into as few loops as possible, and each
                        // joined loop is kept in DWL.
                        Curve[] cc = Curve.JoinCurves(wlCurves);
                        foreach (Curve c in cc)
                        {
                            DWL.Add(c);
                        }

                        if (cc.Length >= 1)
                        {
                            List<double> WPAA = new List<double>();
                            List<Vector3d> Moi = new List<Vector3d>();
                            List<Point3d> CenterMoi = new List<Point3d>();

                            for (int i = 0; i < cc.Length; i++)
                            {
                                // An open loop is forced closed by moving its end onto its start,
                                // and is flattened onto world XY, so the area computation gets a
                                // planar closed curve.
                                if (!cc[i].IsClosed)
                                {
                                    cc[i].SetEndPoint(cc[i].PointAtStart);
                                }
                                cc[i] = Curve.ProjectToPlane(cc[i], Plane.WorldXY);
                                AreaMassProperties amp = null;
                                if (cc[i] != null)
                                {
                                    amp = AreaMassProperties.Compute(cc[i]);
                                }

                                // A failed area computation adds a zero-area entry with Unset
                                // centroid and moments. The three lists therefore stay
                                // index-aligned, and the zero area keeps the entry out of the CF
                                // sum.
                                if (amp == null)
                                {
                                    WPAA.Add(0.0);
                                    CenterMoi.Add(Point3d.Unset);
                                    V = Vector3d.Unset;
                                    Moi.Add(V);
                                }
                                else
                                {
                                    WPAA.Add(amp.Area);
                                    Moi.Add(amp.CentroidCoordinatesMomentsOfInertia);
                                    CenterMoi.Add(amp.Centroid);
                                }
                            }

                            WPA = 0.0;

                            // CF is the area-weighted mean of the loop centroids. For example,
                            // loops of areas 2 and 6 with centroid X of 100 and 300 give CF.X =
                            // (200 + 1800) / 8 = 250.
                            CF = new Point3d(0.0, 0.0, 0.0);
                            for (int i = 0; i < WPAA.Count; i++)
                            {
                                if (WPAA[i] != 0)
                                {
                                    WPA += WPAA[i];
                                    CF.X += CenterMoi[i].X * WPAA[i];
                                    CF.Y += CenterMoi[i].Y * WPAA[i];
                                    CF.Z += CenterMoi[i].Z * WPAA[i];
                                }
                            }
                            CF.X /= WPA;
                            CF.Y /= WPA;
                            CF.Z /= WPA;

                            Iy = 0.0;   //BM_t
                            Ix = 0.0;   //BM_l

                            for (int i = 0; i < Moi.Count; i++)
                            {
                                // Unset entries are skipped. Each valid loop adds its own
                                // centroidal moment plus area times the squared offset, so both
                                // totals are taken about axes through the combined CF.
                                if (Moi[i] != Vector3d.Unset)
                                {
                                    Plane PCenterXZ = new Plane(Plane.WorldZX);
                                    PCenterXZ.Translate(new Vector3d(CF));
                                    Plane PCenterYZ = new Plane(Plane.WorldYZ);
                                    PCenterYZ.Translate(new Vector3d(CF));

                                    // lx is the Y offset from the XZ plane through CF and feeds
                                    // Iy. ly is the X offset from the YZ plane through CF and
                                    // feeds Ix.
                                    double lx = PCenterXZ.DistanceTo(CenterMoi[i]);
                                    double ly = PCenterYZ.DistanceTo(CenterMoi[i]);

                                    Iy += Moi[i].X + WPAA[i] * lx * lx;
                                    Ix += Moi[i].Y + WPAA[i] * ly * ly;
                                }
                            }
                        }
                    }
                }
            }
            if (Source == 2)
            {
                // The mesh branch repeats the Brep steps on the section polylines. The polylines
                // are first turned into NURBS curves so they can be joined and measured.
                Polyline[] plCrv = Intersection.MeshPlane(HullMesh, WL);
                if (plCrv != null)
                {
                    if (plCrv.Length > 0)
                    {
                        List<Curve> wlCurves = new List<Curve>();
                        foreach (Polyline c in plCrv)
                        {
                            wlCurves.Add(c.ToNurbsCurve());
                        }
                        isValid = true;
                        Curve[] cc = Curve.JoinCurves(wlCurves);
                        foreach (Curve c in cc)
                        {
                            DWL.Add(c);
                        }

                        if (cc.Length >= 1)
                        {
                            List<double> WPAA = new List<double>();
                            List<Vector3d> Moi = new List<Vector3d>();
                            List<Point3d> CenterMoi = new List<Point3d>();

                            for (int i = 0; i < cc.Length; i++)
                            {
                                if (!cc[i].IsClosed)
                                {
                                    cc[i].SetEndPoint(cc[i].PointAtStart);
                                }
                                cc[i] = Curve.ProjectToPlane(cc[i], Plane.WorldXY);
                                AreaMassProperties amp = AreaMassProperties.Compute(cc[i]);
                                // Unlike the Brep branch, failures here add zero area, an origin
                                // centroid and zero moments. Such entries add nothing to any sum,
                                // so the inertia loop below needs no check.
                                if (amp == null)
                                {
                                    WPAA.Add(0.0);
                                    CenterMoi.Add(Point3d.Origin);
                                    V = new Vector3d(0.0, 0.0, 0.0);
                                    Moi.Add(V);
                                }
                                else
                                {
                                    WPAA.Add(amp.Area);
                                    Moi.Add(amp.CentroidCoordinatesMomentsOfInertia);
                                    CenterMoi.Add(amp.Centroid);
                                }

                            }

                            WPA = 0.0;

                            CF = new Point3d(0.0, 0.0, 0.0);
                            for (int i = 0; i < WPAA.Count; i++)
                            {
                                if (WPAA[i] != 0)
                                {
                                    WPA += WPAA[i];
                                    CF.X += CenterMoi[i].X * WPAA[i];
                                    CF.Y += CenterMoi[i].Y * WPAA[i];
                                    CF.Z += CenterMoi[i].Z * WPAA[i];
                                }
                            }
                            CF.X /= WPA;
                            CF.Y /= WPA;
                            CF.Z /= WPA;

                            Iy = 0.0;   //BM_t
                            Ix = 0.0;   //BM_l

                            for (int i = 0; i < Moi.Count; i++)
                            {

                                Plane PCenterXZ = new Plane(Plane.WorldZX);
                                PCenterXZ.Translate(new Vector3d(CF));
                                Plane PCenterYZ = new Plane(Plane.WorldYZ);
                                PCenterYZ.Translate(new Vector3d(CF));

                                double lx = PCenterXZ.DistanceTo(CenterMoi[i]);
                                double ly = PCenterYZ.DistanceTo(CenterMoi[i]);

                                Iy += Moi[i].X + WPAA[i] * lx * lx;  //BM_t
                                Ix += Moi[i].Y + WPAA[i] * ly * ly; //BM_l
                            }
                        }
                    }
                }
            }

            if (isValid && type == 0)
            {
                // Subtracting the above-water box from the hull leaves the immersed part. If the
                // cut fails, it is retried at 5 and then 20 times the model tolerance. If all
                // three fail, the immersed values are zeroed and isImm turns false.
                Brep[] out_Brep = Brep.CreateBooleanDifference(Hull, bp, tol, false);
                isImm = true;
                if (out_Brep == null)
                {
                    out_Brep = Brep.CreateBooleanDifference(Hull, bp, tol * 5, false);
                    if (out_Brep == null)
                    {
                        out_Brep = Brep.CreateBooleanDifference(Hull, bp, tol * 20, false);
                        if (out_Brep == null)
                        {
                            Vol = 0.0;
                            CB = Point3d.Origin;
                            BM_l = 0.0;
                            BM_t = 0.0;
                            isImm = false;
                        }
                    }
                }


                //if we are no in a Special Condition where BDiff did not work
                if(isImm)
                {
                    List<Point3d> Cb = new List<Point3d>();
                    // This local Vol list shadows the Vol field, which is why the total is written
                    // through this.Vol.
                    List<double> Vol = new List<double>();
                    List<double> Warea = new List<double>();
                    for (int i = 0; i < out_Brep.Length; i++)
                    {
                        ImmersedBrep.Add(out_Brep[i]);
                        double vol = out_Brep[i].GetVolume();
                        double warea = out_Brep[i].GetArea();
                        Vol.Add(vol);
                        Warea.Add(warea);
                        VolumeMassProperties m = VolumeMassProperties.Compute(out_Brep[i]);
                        Cb.Add(m.Centroid);
                    }

                    this.Vol = 0.0;
                    for (int i = 0; i < Vol.Count; i++)
                    {
                        this.Vol += Vol[i];
                    }

                    // The summed surface of the immersed pieces includes the flat cut face at the
                    // waterline, so WPA is subtracted. When WPA is 0, WSA stays 0. For example, a
                    // total area of 9.5e6 with WPA 2.0e6 gives WSA = 7.5e6.
                    WSA = 0.0;
                    if(WPA != 0.0)
                    {
                        for (int i = 0; i < Warea.Count; i++)
                        {
                            WSA += Warea[i];
                        }
                        WSA -= WPA;
                    }
                    

                    // CB is the volume-weighted mean of the piece centroids, divided by the total
                    // in this.Vol.
                    CB = new Point3d(0.0, 0.0, 0.0);
                    for (int i = 0; i < Cb.Count; i++)
                    {
                        CB.X += Cb[i].X * Vol[i];
                        CB.Y += Cb[i].Y * Vol[i];
                        CB.Z += Cb[i].Z * Vol[i];
                    }
                    CB.X /= this.Vol;
                    CB.Y /= this.Vol;
                    CB.Z /= this.Vol;
                }
            }

            // Type 2 integrates over the HydroSections spaced by step instead of cutting the
            // solid. Each section is split where it crosses Z = 0. Every piece whose middle point
            // lies at or below Z = 0 is then closed with a straight chord along the waterline.
            if (isValid && type == 2)
            {

                List<Curve> Lines = new List<Curve>();
                List<Line> closingLines = new List<Line>();

                WSA = 0.0;
                foreach (Curve c in HydroSections)
                {
                    if (c != null)
                    {
                        List<double> intPrm = new List<double>();

                        // When the plane test returns null, a section whose middle point is at or
                        // below Z = 0 is taken whole as immersed, without a chord.
                        CurveIntersections cIntersect = Intersection.CurvePlane(c, Plane.WorldXY, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);
                        if (cIntersect != null)
                        {
                            foreach (IntersectionEvent intersectionEvent in cIntersect)
                            {
                                intPrm.Add(intersectionEvent.ParameterA);
                            }
                        }
                        else
                        {
                            Point3d mid = c.PointAtLength(c.GetLength() / 2);
                            if (mid.Z <= 0)
                            {
                                Lines.Add(c);
                                continue;
                            }
                        }

                        Curve[] splittedCurve = c.Split(intPrm);
                        if (splittedCurve.Length > 0)
                        {
                            foreach (Curve sc in splittedCurve)
                            {
                                Point3d mid = sc.PointAtLength(sc.GetLength() / 2);
                                if (mid.Z <= 0)
                                {
                                    Line l = new Line(sc.PointAtStart, sc.PointAtEnd);
                                    // A piece is kept only when it and its chord join into a
                                    // single curve. The chord is stored separately so its length
                                    // can later be removed from the wetted area.
                                    Curve[] joinedCurve = Curve.JoinCurves(new List<Curve>() { sc, l.ToNurbsCurve() });
                                    if (joinedCurve.Length == 1)
                                    {
                                        Lines.Add(joinedCurve[0]);
                                        closingLines.Add(l);
                                    }
                                }
                            }
                        }
                        else
                        {
                            Point3d mid = c.PointAtLength(c.GetLength() / 2);
                            if (mid.Z <= 0)
                            {
                                Lines.Add(c);
                            }
                        }
                    }
                }

                List<double> Area = new List<double>();
                List<Point3d> Center = new List<Point3d>();
                double Volume = 0.0; //Volume
                Point3d Coordinates = new Point3d(0.0, 0.0, 0.0);   //Centroid Coordinate
                // A girth below this length that has no computable area still adds to WSA but not
                // to the volume.
                double small_d = 10;

                for (int i = 0; i < Lines.Count; i++)
                {
                    Curve l = Lines[i];

                    // Each immersed section goes through one path, tried in this order. First, a
                    // section that is already closed is used as it is. Second, an open section is
                    // closed with MakeClosed at 10 times the tolerance. Third, it is joined with a
                    // chord between its ends. Last, it is treated as open and handled with
                    // SolveAreaNull.
                    bool isClosed = l.IsClosed;
                    bool isPlanar = l.IsPlanar();
                    if (isClosed)
                    {
                        AreaMassProperties am = AreaMassProperties.Compute(l);
                        if (am == null)
                        {
                            // Wetted area grows by girth times station spacing. When the area
                            // cannot be computed and the girth is at least small_d, SolveAreaNull
                            // is called with half the spacing to supply the area and centroid.
                            WSA += l.GetLength() * step;
                            if (l.GetLength() >= small_d)
                            {
                                double area = 0.0;
                                Point3d cent = Point3d.Unset;
                                SolveAreaNull(l, step / 2, out area, out cent);
                                Area.Add(area);
                                Center.Add(cent);
                                // The first and last sections in Lines also add their own area,
                                // which closes the two ends of the wetted surface.
                                if (i == 0 || i == Lines.Count - 1)
                                {
                                    WSA += area;
                                }

                            }
                        }
                        else
                        {
                            Area.Add(am.Area);
                            Center.Add(am.Centroid);
                            WSA += l.GetLength() * step;
                            if (i == 0 || i == Lines.Count - 1)
                            {
                                WSA += am.Area;
                            }
                        }
                    }
                    if (!isClosed)
                    {
                        // MakeClosed changes l in place. When it succeeds, l is closed, so the
                        // chord step and the open fallback below are skipped.
                        l.MakeClosed(RhinoDoc.ActiveDoc.ModelAbsoluteTolerance * 10);
                        isClosed = l.IsClosed;
                        if (isClosed)
                        {

                            AreaMassProperties am = AreaMassProperties.Compute(l);
                            if (am == null)
                            {
                                WSA += l.GetLength() * step;
                                if (l.GetLength() >= small_d)
                                {
                                    double area = 0.0;
                                    Point3d cent = Point3d.Unset;
                                    SolveAreaNull(l, step / 2, out area, out cent);
                                    Area.Add(area);
                                    Center.Add(cent);
                                    if (i == 0 || i == Lines.Count - 1)
                                    {
                                        WSA += area;
                                    }
                                }
                            }
                            else
                            {
                                Area.Add(am.Area);
                                Center.Add(am.Centroid);
                                WSA += l.GetLength() * step;
                                if (i == 0 || i == Lines.Count - 1)
                                {
                                    WSA += am.Area;
                                }
                            }
                        }

                    }

                    if (!l.IsClosed)
                    {
                        List<Curve> closeCurves = new List<Curve>() { l };
                        Line straightLine = new Line(l.PointAtStart, l.PointAtEnd);
                        closeCurves.Add(straightLine.ToNurbsCurve());
                        Curve[] x = Curve.JoinCurves(closeCurves);
                        if (x.Length == 1)
                        {
                            if (x[0].IsClosed)
                            {
                                isClosed = true;
                                // The area is taken from the joined curve x[0], while girth and
                                // SolveAreaNull still use the open curve l.
                                AreaMassProperties am = AreaMassProperties.Compute(x[0]);
                                if (am == null)
                                {
                                    WSA += l.GetLength() * step;

                                    if (l.GetLength() >= small_d)
                                    {
                                        double area = 0.0;
                                        Point3d cent = Point3d.Unset;
                                        SolveAreaNull(l, step / 2, out area, out cent);
                                        Area.Add(area);
                                        Center.Add(cent);
                                        if (i == 0 || i == Lines.Count - 1)
                                        {
                                            WSA += area;
                                        }
                                    }
                                }
                                else
                                {
                                    Area.Add(am.Area);
                                    Center.Add(am.Centroid);
                                    WSA += l.GetLength() * step;
                                    if (i == 0 || i == Lines.Count - 1)
                                    {
                                        WSA += am.Area;
                                    }
                                }
                            }
                        }
                    }

                    if (!isClosed)
                    {
                        WSA += l.GetLength() * step;
                        if (l.GetLength() >= small_d)
                        {
                            double area = 0.0;
                            Point3d cent = Point3d.Unset;
                            SolveAreaNull(l, step / 2, out area, out cent);
                            Area.Add(area);
                            Center.Add(cent);
                            if (i == 0 || i == Lines.Count - 1)
                            {
                                WSA += area;
                            }
                        }
                    }
                }

                // Volume first holds the sum of section areas, and CB.X, CB.Y and CB.Z are the
                // area-weighted centroid. For example, sections of area 1e6 and 3e6 with centroid
                // X of 0 and 4000 give CB.X = 3000.
                for (int i = 0; i < Area.Count; i++)
                {
                    double meanArea = Area[i];
                    Volume += meanArea;
                    Coordinates.X += Center[i].X * meanArea;
                    Coordinates.Y += Center[i].Y * meanArea;
                    Coordinates.Z += Center[i].Z * meanArea;
                }

                Coordinates.X /= Volume;
                Coordinates.Y /= Volume;
                Coordinates.Z /= Volume;

                CB.X = Coordinates.X;
                CB.Y = Coordinates.Y;
                CB.Z = Coordinates.Z;

                // The summed area times the station spacing gives the volume. For example, 4e6
                // times step 500 gives 2e9.
                Vol = Volume * step;

                // The chords were counted inside the girths, so their length times step is taken
                // back out. For example, a girth of 3000 that includes a chord of 1000, at step
                // 500, leaves 1.0e6 of wetted area.
                foreach(Line ln in closingLines)
                {
                    WSA -= ln.Length * step;
                }

                
            }

            // BM is inertia divided by volume. For types other than 0 and 2, Vol stays 0, so both
            // BM values stay 0.
            if (Vol != 0)
            {
                BM_l = Ix / Vol;
                BM_t = Iy / Vol;
            }

            //Perform Transformation between the given FoR and the WorldXY; it allows we all transformations
            //But the heel, drift and BM are "locked" in the way

            Point3d CBp = new Point3d(CB.X, CB.Y, CB.Z);
            Point3d CFp = new Point3d(CF.X, CF.Y, CF.Z);

            // LCB, TCB, VCB and LCF are read from the mapped points. GM_t uses CB.Z before
            // mapping.
            CBp.Transform(tr);
            CFp.Transform(tr);

            LCB = CBp.X;
            LCF = CFp.X;
            VCB = CBp.Z;
            TCB = CBp.Y;
            GM_t = CB.Z + BM_t - CG.Z;

            // Density times volume, divided by 10^9, the number of cubic millimetres in a cubic
            // metre. For example, Vol = 2e9 at density 1025 gives 2050.
            Displ = waterdensity * Vol / 1000000000;

            ZShift = FoR.OriginZ;
            // VectorAngle returns an unsigned angle, here converted to degrees. Trim takes a sign
            // from whether a point 1000 along the FoR X axis lies below Z = 0, while Heel stays
            // unsigned.
            Heel = Vector3d.VectorAngle(FoR.YAxis, Plane.WorldXY.YAxis) * 180 / Math.PI;
            Trim = Vector3d.VectorAngle(FoR.XAxis, Plane.WorldXY.XAxis) * 180 / Math.PI;
            Point3d CheckPt = new Point3d(0.0, 0.0, 0.0);
            CheckPt.Transform(Transform.Translation(FoR.XAxis * 1000));
            if (CheckPt.Z < 0)
            {
                Trim *= -1;
            }

            //RM
            Line gZline = new Line(CG, Vector3d.ZAxis);

            // GZ is the horizontal distance from CB to the vertical line through CG. It is
            // positive when CB.Y is at or below CG.Y and negative otherwise.
            double minDist = gZline.DistanceTo(CB, false);
            if (CB.Y <= CG.Y)
            {
                GZ = minDist;
            }
            else
            {
                GZ = -minDist;
            }

            // GZ is divided by 1000 before it is multiplied by displacement. For example, GZ = 150
            // with Displ = 2050 gives RM = 307.5.
            RM = (GZ / 1000) * Displ;

            

            //GT
            if(Hull != null && Hull.IsSolid)
            {
                // The closed hull volume is divided by 10^9 here. For example, 100 gives a
                // coefficient of 0.2 + 0.02 * 2 = 0.24 and GT = 24. A missing or non-solid hull
                // sets GT to null.
                double displTonnes = Hull.GetVolume() / 1000000000;
                double gtCoeff = 0.2 + 0.02 * Math.Log10(displTonnes); //Wang (2004) published the equation Cb = 0.2 + 0.02 * Log10(DISPLACEMENT IN TONNES),
                GT = gtCoeff * displTonnes;
            }
            else
            {
                GT = null;
            }
            

            IsPrimaryHP = true; //After an hydrostatic computation we set to true. This is for optimization purpose to avoid multiple hydrostatic computations

        }


    }
}
