/*
 * Rebuilds an alignment's horizontal geometry from a table of intersection points and replaces its
 * drawn centreline with the result. ReplaceAlignmentPlane checks the point count and hands the
 * table to ReplacePMX. ReplacePMX scales each point to master units, chains tangent lines,
 * clothoid spirals and circular arcs at the inner points, and strokes the chain into points. It
 * converts those points with BELLEROUtil.GetUORPoint, deletes the alignment's active 3D linear
 * entity and adds a line string in the alignment's model.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Bentley.CifNET.Formatting;
using Bentley.CifNET.GeometryModel.SDK;
using Bentley.CifNET.LinearGeometry;
using Bentley.DgnPlatformNET.Elements;
using Bentley.GeometryNET;
using Zenmenex.Kernel;

namespace general
{
    public class ReplaceAlignmentTool
    {
        private static ReplaceAlignmentTool sInstance = null;
        /// <summary>
        /// Lazily creates one shared instance on first access and returns it on every later call.
        /// </summary>
        public static ReplaceAlignmentTool Instance
        {
            get
            {
                if (sInstance == null)
                {
                    sInstance = new ReplaceAlignmentTool();
                }
                return sInstance;
            }
        }

        internal ReplaceAlignmentTool() { }

        /// <summary>
        /// With fewer than two points it shows a message and returns without touching mainAl; the
        /// boolean result of ReplacePMX is not passed on.
        /// </summary>
        public void ReplaceAlignmentPlane(List<PMX> PMXs, Alignment mainAl)
        {
            if(PMXs.Count() < 2)
            {
                MessageBox.Show("曲线表中交点坐标太少（至少应有两个交点）！");
                return;
            }
            else
            {
                ReplacePMX(PMXs, mainAl);
            }            
        }
        bool ReplacePMX(List<PMX> pmxs, Alignment mainAl)
        {
            // Factor that turns metres into master units; for example, if master units are
            // millimetres, GetMasterUnitsToMeters gives 0.001 and the factor is 1000.
            double metersToMaster = 1.0 / FormatSettingsConstants.GetMasterUnitsToMeters();
            int pmxCount = pmxs.Count();
            if (pmxCount < 2)
            {
                return false;
            }
            List<DPoint3d> zds = new List<DPoint3d>();
            for (int i = 0; i < pmxCount; i++)
            {
                PMX row = pmxs[i];
                // Easting becomes X and northing Y, with elevation set to zero, so the geometry is
                // planar.
                DPoint3d point = new DPoint3d(row.CoordinateE * metersToMaster, row.CoordinateN * metersToMaster, 0);
                zds.Add(point);
            }

            List<LinearElement> linearElements = new List<LinearElement>();
            // Start of the next tangent line: the first intersection point at first, then the end
            // of each finished curve.
            DPoint3d lastPoint = zds[0];
            // With three or more points, i = 0 adds nothing, so curves are built only at inner
            // points. The radius and spiral values of the first and last rows are never read.
            for (int i = 0; i < pmxCount - 1; i++)
            {
                // Two points give a single straight line with no curve.
                if (zds.Count == 2 && i == 0)
                {
                    Line line1 = Line.Create1(zds[0], zds[1]);
                    linearElements.Add(line1);
                }
                else
                {
                    if (i >= 1)
                    {
                        DVector3d preVector = new DVector3d(zds[i - 1], zds[i]);
                        preVector.TryNormalize(out preVector);

                        DVector3d newVector = new DVector3d(zds[i], zds[i + 1]);
                        newVector.TryNormalize(out newVector);

                        double prevLegLength = zds[i - 1].Distance(zds[i]);
                        // The sign of the deflection decides the hand. Positive means a
                        // counterclockwise turn, as the Hand choice below shows.
                        Angle deflectionAngle = DVector3d.AngleXYBetween(newVector, preVector);
                        double r = 0;
                        double l01 = 0;
                        double l02 = 0;

                        PMX pmxtemp = pmxs[i];
                        r = pmxtemp.CurveRadius * metersToMaster;
                        l01 = pmxtemp.PreTransitionCurve * metersToMaster;
                        l02 = pmxtemp.SufTransitionCurve * metersToMaster;

                        // With both spiral lengths zero, p, k and angleTheta are all zero. For
                        // example, r = 300 and a 90° deflection give t = 300·tan 45° = 300, with a
                        // plain arc between the tangents.
                        if (l01 == 0 && l02 == 0)//如果两个缓和曲线之一为零，竟然C3D中心线会出错
                        {
                            double p = System.Math.Pow(l01, 2) / 24 / r - System.Math.Pow(l01, 4) / (2688 * System.Math.Pow(r, 3));
                            double k = l01 / 2 - System.Math.Pow(l01, 3) / (240 * System.Math.Pow(r, 2));

                            double angleTheta = l01 / (2 * r);
                            double t = (r + p) * System.Math.Tan(System.Math.Abs(deflectionAngle.Radians / 2)) + k;
                            // Tangent point on the incoming leg, t short of zds[i]; for example, a
                            // leg of 500 and t = 300 put it 200 from zds[i - 1].
                            DPoint3d JXE = DPoint3d.Add(zds[i - 1], preVector, (prevLegLength - t));
                            // Curve end on the outgoing leg, t past zds[i]. It becomes lastPoint,
                            // so the next tangent line starts here.
                            DPoint3d JYD = DPoint3d.Add(zds[i], newVector, t);

                            Hand hand = deflectionAngle.Radians > 0 ? Hand.CounterClockwise : Hand.Clockwise;
                            Line line1 = Line.Create1(lastPoint, JXE);
                            // Tangent direction turned a quarter turn toward the side of the turn:
                            // left for a counterclockwise turn, right for a clockwise one.
                            double direc = deflectionAngle.Radians > 0 ? line1.Direction + System.Math.PI / 2 : line1.Direction - System.Math.PI / 2;
                            // With angleTheta zero, this is simply the absolute deflection.
                            double arcSweep = deflectionAngle.Radians > 0 ? deflectionAngle.Radians - 2 * angleTheta : System.Math.Abs(deflectionAngle.Radians + 2 * angleTheta);

                            CircularArc cir1 = CircularArc.Create12(line1.EndPoint.Coordinates, r, direc , arcSweep , hand);

                            linearElements.Add(line1);
                            linearElements.Add(cir1);

                            
                            lastPoint = JYD;
                            //for 最后两个交点间距
                            if (i == pmxCount -2)
                            {
                                line1 = Line.Create1(lastPoint, zds[pmxCount - 1]);
                                linearElements.Add(line1);
                            }
                        }
                        else
                        {
                            // p is the inward shift of the circle and k the tangent offset, from
                            // l01 for the entry and from l02 (p2, k2) for the exit. For example,
                            // l01=60 and r=300 give p≈0.4998 and k≈29.99.
                            double p = System.Math.Pow(l01, 2) / 24 / r - System.Math.Pow(l01, 4) / (2688 * System.Math.Pow(r, 3));
                            double k = l01 / 2 - System.Math.Pow(l01, 3) / (240 * System.Math.Pow(r, 2));
                            double p2 = System.Math.Pow(l02, 2) / 24 / r - System.Math.Pow(l02, 4) / (2688 * System.Math.Pow(r, 3));
                            double k2 = l02 / 2 - System.Math.Pow(l02, 3) / (240 * System.Math.Pow(r, 2));

                            // angleTheta is the angle the entry spiral turns through, angleTheta2
                            // the exit's. For example, 60/(2·300)=0.1 rad.
                            double angleTheta = l01 / (2 * r);
                            double angleTheta2 = l02 / (2 * r);
                            // Unequal shifts move the circle along the legs, lengthening one tangent
                            // and shortening the other.
                            double dp = p == p2 ? 0 : (p - p2) / System.Math.Sin(System.Math.Abs(deflectionAngle.Radians));
                            double t = (r + p) * System.Math.Tan(System.Math.Abs(deflectionAngle.Radians / 2)) + k - dp;
                            double t2 = (r + p2) * System.Math.Tan(System.Math.Abs(deflectionAngle.Radians / 2)) + k2 + dp;
                            DPoint3d JXE = DPoint3d.Add(zds[i - 1], preVector, (prevLegLength - t));
                            DPoint3d JYD = DPoint3d.Add(zds[i], newVector, t2);

                            Hand hand = deflectionAngle.Radians > 0 ? Hand.CounterClockwise : Hand.Clockwise;
                            // The spiral radius carries a sign opposite to the deflection, so a
                            // counterclockwise turn uses -r.
                            double signedRadius = deflectionAngle.Radians > 0 ? -r : r;
                            Line line1 = Line.Create1(lastPoint, JXE);
                            // Entry spiral runs from infinite radius (0) to signedRadius over l01,
                            // starting in the incoming tangent's direction at JXE.
                            Spiral spiral1 = new Spiral(JXE, 0, signedRadius, l01, line1.Direction, SpiralType.Clothoid, hand);


                            // Spiral end tangent (start direction plus its sweep), turned a
                            // quarter turn toward the side of the turn.
                            double direc = deflectionAngle.Radians > 0 ? spiral1.Direction + spiral1.SweepAngle + System.Math.PI / 2 : spiral1.Direction + spiral1.SweepAngle - System.Math.PI / 2;
                            // The circular arc sweeps the deflection minus the two spiral angles.
                            double arcSweep = deflectionAngle.Radians > 0 ? deflectionAngle.Radians - angleTheta - angleTheta2 : System.Math.Abs(deflectionAngle.Radians + angleTheta + angleTheta2);

                            CircularArc cir1 = CircularArc.Create12(spiral1.EndPoint.Coordinates, r, direc, arcSweep, hand );

                            // The exit spiral starts where the arc ends, in the arc's end
                            // direction, and runs from radius signedRadius back to zero.
                            Spiral spiral2 = new Spiral(cir1.EndPoint.Coordinates, signedRadius, 0, l02, cir1.StartDirection + cir1.SweepAngle, SpiralType.Clothoid, hand);

                            // Elements are added in travel order: tangent, entry spiral, arc, exit
                            // spiral. LinearComplex.Create1 needs this order to chain them end to
                            // end.
                            linearElements.Add(line1);
                            linearElements.Add(spiral1);
                            linearElements.Add(cir1);
                            linearElements.Add(spiral2);
                            lastPoint = JYD;
                            if (i == pmxCount - 2)
                            {
                                line1 = Line.Create1(lastPoint, zds[pmxCount - 1]);
                                linearElements.Add(line1);
                            }
                        }
                    }
                }
            }

            // Joins the elements into one complex with a gap tolerance of 0.001 and takes its
            // curve vector for stroking.
            CurveVector curve = LinearComplex.Create1(linearElements.ToArray(), false,false,0.001).GetCurveVector();

            List<DPoint3d> meterPoints = new List<DPoint3d>();
            FacetOptions options = new FacetOptions();
            // Stroking uses a chord tolerance of 0.0001 in the geometry's units, so arcs and
            // spirals become dense polylines.
            options.ChordTolerance = 0.0001;
            foreach (var item in curve.Stroke(options))
            {
                List<DPoint3d> strokePoints = new List<DPoint3d>();

                // Points of each stroked piece are appended in order. Where two pieces touch, the
                // shared end point can appear twice.
                item.TryGetLineString(strokePoints);
                meterPoints.AddRange(strokePoints);
            }

            List<DPoint3d> uorPoints = new List<DPoint3d>();
            foreach (var item in meterPoints)
            {
                // Each stroked point is converted with BELLEROUtil.GetUORPoint before it is
                // written to the model.
                uorPoints.Add(BELLEROUtil.GetUORPoint(item));
            }
            if (mainAl != null)
            {
                if (mainAl.ActiveLinearEntity3d != null)
                {
                    // The old centreline is deleted only once the new geometry is built, so a
                    // failure on the way keeps it.
                    mainAl.ActiveLinearEntity3d.Element.DeleteFromModel();
                }
            }
            // The new centreline is a plain line string, not a linear alignment entity. It is
            // added to the same model as mainAl's element.
            new LineStringElement(mainAl.Element.DgnModel, null, uorPoints.ToArray()).AddToModel();

            return true;
        }

    }
}
