/*
 * Static helpers for road and subgrade design on a DGN drawing. They find terrain models (DTMs)
 * and alignments in the active model and its reference attachments, convert between UORs and
 * metres, and sample line strings at alignment stations. They also order side alignments by
 * lateral offset from a centreline, read EC parameter objects off elements, build simple solids,
 * and derive ditch slopes and drainage directions. The three static lists are shared state filled
 * by Scan. GetReferencesElementNet, GetReferencesNet and GetDTMElement each reset only their own
 * list before calling ScanDTM on a model and its attachments, so calls that overlap in time see
 * each other's results. Station work projects points onto an alignment's LinearGeometry with
 * ProjectPointOnPerpendicular and reads elevations with ProfileGeometry.GetYAtX, with coordinates
 * in metres after GetMeterPoint.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Bentley.CifNET.GeometryModel.SDK;
using Bentley.CifNET.LinearGeometry;
using Bentley.CifNET.SDK;
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.Elements;
using Bentley.DgnPlatformNET.DgnEC;
using Bentley.GeometryNET;
using Bentley.Interop.MicroStationDGN;
using Bentley.MstnPlatformNET;
using Bentley.TerrainModelNET.Element;
using Bentley.Windowing;
using ZenmenexData;
using Zenmenex.Kernel.EC;
using Bentley.TerrainModelNET;
using Bentley.ECObjects.Instance;
using Bentley.ECObjects.Schema;
using Bentley.ECObjects;
using Zenmenex.Kernel.Geometry;
using Bentley.MstnPlatformNET.InteropServices;
using System.Windows;
using Element = Bentley.DgnPlatformNET.Elements.Element;
using LineElement = Bentley.DgnPlatformNET.Elements.LineElement;
using ShapeElement = Bentley.DgnPlatformNET.Elements.ShapeElement;
using SharedCellElement = Bentley.DgnPlatformNET.Elements.SharedCellElement;
using SharedCellDefinitionElement = Bentley.DgnPlatformNET.Elements.SharedCellDefinitionElement;

namespace Zenmenex.Kernel
{
    public partial class BELLEROUtil
    {
        /// <summary>
        /// Every element handed to Scan lands here. Only GetReferencesElementNet swaps in a fresh
        /// list and returns that instance, so a list already returned to a caller keeps growing if
        /// Scan runs again before the next reset.
        /// </summary>
        private static List<Element> eles = new List<Element>();
        /// <summary>
        /// DTM objects taken from each DTMElement that Scan sees. GetReferencesNet is the only
        /// method that resets this list, so other scans leave stale and repeated entries here
        /// between its calls.
        /// </summary>
        private static List<DTM> terrainDTMs = new List<DTM>();
        /// <summary>
        /// DTMElements that Scan sees. Only GetDTMElement(DgnModel) resets this list, and the point
        /// searches GetDTMElementForPoint, GetModelDTM and GetDTMElement(DPoint3d) all go through
        /// that method.
        /// </summary>
        private static List<DTMElement> dtmElements = new List<DTMElement>();

        /// <summary>
        /// 获取点所在的dtm.
        /// </summary>
        /// <param name="model">dgnmodel.</param>
        /// <param name="pt">点.</param>
        /// <returns>返回dtm.</returns>
        public static DTMElement GetDTMElementForPoint(DgnModel model, DPoint3d pt)
        {
            // The candidates are rebuilt on every call from GeometryHelper.DgnModel3d and its
            // attachments, so each lookup pays for a full scan.
            var allDTM = GetDTMElement(GeometryHelper.DgnModel3d);
            DTMElement resultDTM = null;
            // IntersectVector writes the hit into this variable. The same variable is reused for
            // each candidate DTM.
            DPoint3d resultPt = new DPoint3d();  // 获取到穿过图素的点
            foreach (var dtm in allDTM)
            {
                // The vector runs from pt to a point 10 units straight above it, so only the
                // vertical direction through pt matters for the test.
                if (dtm.GetDTM().IntersectVector(ref resultPt, pt, DPoint3d.Add(pt, DVector3d.UnitZ, 10)))
                {
                    // A hit whose Z is exactly 0 counts as no hit, so a terrain surface lying at
                    // elevation zero under the point is passed over.
                    if (resultPt.Z != 0)
                    {
                        // The first DTM in scan order that passes wins: the model's own elements
                        // come before those of its attachments.
                        resultDTM = dtm;
                        break;
                    }
                }
            }

            // Null when no candidate is hit by the vertical probe.
            return resultDTM;
        }

        /// <summary>
        /// 获取点所在的dtm
        /// </summary>
        public static DTMElement GetModelDTM(DPoint3d pt)
        {
            // Same search as GetDTMElementForPoint, with the model always taken from
            // GeometryHelper.DgnModel3d and no model argument.
            var allDTM = GetDTMElement(GeometryHelper.DgnModel3d);
            DTMElement resultDTM = null;
            DPoint3d resultPt = new DPoint3d();  // 获取到穿过图素的点
            foreach (var dtm in allDTM)
            {
                // Vertical probe through pt; IntersectVector fills resultPt when the terrain is
                // met.
                if (dtm.GetDTM().IntersectVector(ref resultPt, pt, DPoint3d.Add(pt, DVector3d.UnitZ, 10)))
                {
                    if (resultPt.Z != 0)
                    {
                        resultDTM = dtm;
                        break;
                    }
                }
            }

            // Null when no terrain lies on the vertical through the point or every hit has Z equal
            // to 0.
            return resultDTM;
        }

        /// <summary>
        /// 扫描参考模型。
        /// </summary>
        /// <param name="element">Element</param>
        /// <param name="modelRef">DgnModelRef.</param>
        /// <returns>返回扫描状态.</returns>
        private static StatusInt Scan(Element element, DgnModelRef modelRef)
        {
            // Every element is recorded, whatever its type, before the DTM test.
            eles.Add(element);
            // Each DTMElement adds one entry to dtmElements and one to terrainDTMs. The two lists
            // are reset by different methods, though, so their indexes need not line up.
            if (element is DTMElement)
            {
                var temp = element as DTMElement;
                dtmElements.Add(temp);
                terrainDTMs.Add(temp.GetDTM());
            }

            // Always Success; no element is rejected by this method.
            return StatusInt.Success;
        }

        /// <summary>
        /// 获取模型中的参考模型.
        /// </summary>
        /// <param name="model">dgnmodel.</param>
        /// <returns>返回图形参考集合.</returns>
        public static List<Element> GetReferencesElementNet(DgnModel model)
        {
            // Only eles is reset here; dtmElements and terrainDTMs keep growing across calls until
            // their own entry point resets them.
            eles = new List<Element>();
            // The model itself is scanned first, then each direct attachment, so the returned list
            // holds the model's elements ahead of the attachments' elements.
            ScanDTM(model);
            // Only the direct attachments of this model are walked here.
            var dgnAttachments = model.GetDgnAttachments();
            foreach (var attachment in dgnAttachments)
            {
                ScanDTM(attachment);
            }

            // Returns the list created above. The field keeps pointing at it, so later Scan calls
            // still append to it until the next reset.
            return eles;
        }

        /// <summary>
        /// 获取模型中所有的DTM.
        /// </summary>
        public static List<DTM> GetReferencesNet(DgnModel model)
        {
            // Only terrainDTMs is reset; dtmElements and eles keep whatever earlier scans left in
            // them.
            terrainDTMs = new List<DTM>();
            ScanDTM(model);
            var dgnAttachments = model.GetDgnAttachments();
            foreach (var attachment in dgnAttachments)
            {
                ScanDTM(attachment);
            }

            // Holds one DTM for each DTMElement found in the model and its attachments, in scan
            // order.
            return terrainDTMs;
        }

        /// <summary>
        /// 获取DTMelement.
        /// </summary>
        /// <param name="model">dgnmodel.</param>
        /// <returns>返回DTM集合.</returns>
        public static List<DTMElement> GetDTMElement(DgnModel model)
        {
            // Only dtmElements is reset here, which is why every point search in this class
            // rebuilds its candidates fresh.
            dtmElements = new List<DTMElement>();
            ScanDTM(model);
            var dgnAttachments = model.GetDgnAttachments();
            foreach (var attachment in dgnAttachments)
            {
                ScanDTM(attachment);
            }

            // The live static list is returned, so callers should treat it as read-only and copy
            // it if they keep it.
            return dtmElements;
        }

        /// <summary>
        /// transform the solid by scale factor.
        /// </summary>
        /// <param name="solid">the element to be transformed.</param>
        /// <param name="scaleFactor">the scale factor.</param>
        public static void TransScaleElement(Element solid, double scaleFactor)
        {
            // A null element is ignored without error.
            if (solid == null)
            {
                return;
            }

            // The scale is uniform about the global origin, so positions scale as well as sizes:
            // with factor 3, a point at (2,0,0) moves to (6,0,0).
            var transMatrix = new TransformInfo(DTransform3d.FromUniformScaleAndFixedPoint(DPoint3d.Zero, scaleFactor));
            solid.ApplyTransform(transMatrix);
        }

        /// <summary>
        /// 坐标转换，将米转为工程制
        /// </summary>
        public static void TransformMeterToMaster(Element solid)
        {
            if (solid == null)
            {
                return;
            }

            // UorPerMeter is read from the active model at each call, so the result depends on
            // which model is active.
            DgnModelRef activeModel = Session.Instance.GetActiveDgnModel();
            DgnModelInfo modinfo = activeModel.GetModelInfo();

            // For example, with 10000 UOR per metre, a vertex at 1.5 m becomes 15000 UOR.
            var scaleFactor = modinfo.UorPerMeter;

            // Scaling about the origin maps metre coordinates straight to UOR coordinates with no
            // extra translation.
            var transMatrix = new TransformInfo(DTransform3d.FromUniformScaleAndFixedPoint(DPoint3d.Zero, scaleFactor));
            solid.ApplyTransform(transMatrix);
        }

        /// <summary>
        /// 坐标转换，将工程制转为米
        /// </summary>
        public static void TransformMasterToMeter(Element solid)
        {
            // A null element is ignored, as in TransformMeterToMaster.
            if (solid == null)
            {
                return;
            }

            DgnModelRef activeModel = Session.Instance.GetActiveDgnModel();
            DgnModelInfo modinfo = activeModel.GetModelInfo();

            var scaleFactor1 = modinfo.UorPerMeter;
            // Reciprocal of UorPerMeter, so this undoes TransformMeterToMaster: with 10000 UOR per
            // metre, 15000 becomes 1.5.
            var scaleFactor = 1 / scaleFactor1;

            // Uniform scaling about the origin, as in the metre-to-UOR direction.
            var transMatrix = new TransformInfo(DTransform3d.FromUniformScaleAndFixedPoint(DPoint3d.Zero, scaleFactor));
            solid.ApplyTransform(transMatrix);
        }

        /// <summary>
        /// 移动指定图元
        /// </summary>
        /// <param name="pt0">起点</param>
        /// <param name="p0">终点</param>
        public static void TransformPointToPoint(Element solid, DPoint3d pt0, DPoint3d p0)
        {
            // Pure translation by the vector from pt0 to p0, so the element moves by p0 - pt0.
            // solid must not be null.
            var transMatrix = new TransformInfo(DTransform3d.FromTranslation(new DVector3d(pt0, p0)));
            solid.ApplyTransform(transMatrix);
        }

        /// <param name="startstation">起始桩号，相对原点的长度，到原点为0</param>
        /// <param name="endstation">终止桩号，</param>
        public List<DPoint3d> GetMutLinesPtsBackup(Alignment m_aligment, LineStringElement lineString, double startstation, double endstation)
        {
            // Read straight from the element (not stroked); the two ends below are in UOR.
            CurveVector curveVec = lineString.GetCurveVector();
            curveVec.GetStartEnd(out var startpt, out var endpt);
            // Both ends are converted to metres so they can be projected on the alignment, whose
            // geometry these methods treat in metres.
            DPoint3d startMeter = GetMeterPoint(startpt);
            DPoint3d endMeter = GetMeterPoint(endpt);
            // s1 and s2 are the alignment stations of the line string's two ends.
            double s1 = m_aligment.LinearGeometry.ProjectPointOnPerpendicular(startMeter).DistanceAlong;
            double s2 = m_aligment.LinearGeometry.ProjectPointOnPerpendicular(endMeter).DistanceAlong;

            // Stations are moved to be measured from the end nearer the alignment start. For
            // example, with s1 = 120, s2 = 80 and a requested 100 to 110, the range becomes 20 to
            // 30 along the line.
            double min = s1 < s2 ? s1 : s2;
            startstation -= min;
            endstation -= min;

            // Swapping keeps GetPartialByDistances fed with an ascending range.
            if (startstation > endstation)
            {
                var temp = startstation;
                startstation = endstation;
                endstation = temp;
            }

            var wayPts = new List<DPoint3d>();
            // Vertices of each primitive are gathered in metres in element order.
            foreach (CurvePrimitive curve in curveVec)
            {
                List<DPoint3d> vertices = new List<DPoint3d>();
                curve.TryGetLineString(vertices);
                foreach (var v in vertices)
                {
                    wayPts.Add(GetMeterPoint(v));
                }
            }

            // Reverse so the first point is the end with the lower station, matching the shift
            // applied above.
            if (s1 > s2)
            {
                wayPts.Reverse();
            }

            LineString3d line = new LineString3d(wayPts.ToArray());

            LinearElement lineB = null;

            // Distances are measured along the line string's own length. They equal station
            // differences only where the line runs parallel to the alignment.
            lineB = line.GetPartialByDistances(startstation, endstation);

            List<DPoint3d> wayPtss = null;
            try
            {
                // If the partial result is not a LineString3d, the cast yields null and reading
                // Vertices throws. The catch then returns null.
                wayPtss = new List<DPoint3d>((lineB as LineString3d).Vertices);
            }
            catch
            {
                return null;
            }

            return wayPtss;
        }

        public static DPoint3d GetLine3dPt2(Alignment m_aligment, LineStringElement lineString, double startstation)
        {
            // Centreline point at the station, at zero offset.
            DPoint3d secpt0 = m_aligment.LinearGeometry.GetPointAtDistanceOffset(startstation, 0).Coordinates;

            // Foot of the perpendicular from that centreline point onto the line string, with the
            // line's points in metres and in ascending station order.
            return LineStringElementToLineString3d(m_aligment, lineString).ProjectPointOnPerpendicular(secpt0).Coordinates;
        }

        /// <summary>
        /// 分割内道集合.
        /// </summary>
        /// <param name="secDCXpts">路基边坡点集合.</param>
        /// <param name="dcxEachNums">每段分割的段数.</param>
        /// <returns>路基边坡点二维集合.</returns>
        public static List<List<DPoint3d>> GetInnerList(List<DPoint3d> secDCXpts, List<int> dcxEachNums)
        {
            // Splits one flat point list back into consecutive groups whose sizes are given in
            // order by dcxEachNums.
            var innerList = new List<List<DPoint3d>>();
            // Null points give an empty result. dcxEachNums itself must not be null.
            if (secDCXpts == null)
            {
                return innerList;
            }

            // Points are buffered until the buffer reaches the size of the current group.
            var singlePts = new List<DPoint3d>();
            int groupIndex = 0;
            for (int i = 0; i < secDCXpts.Count; i++)
            {
                singlePts.Add(secDCXpts[i]);
                // Example: 7 points with sizes [3,2] give [p0,p1,p2] and [p3,p4]. p5 and p6 are
                // dropped, because no size is left and a trailing partial group is never added.
                if (groupIndex < dcxEachNums.Count && singlePts.Count == dcxEachNums[groupIndex])
                {
                    groupIndex++;
                    innerList.Add(singlePts);
                    singlePts = new List<DPoint3d>();
                }
            }

            return innerList;
        }

        /// <summary>
        /// 获取一个线上两点之间的点.
        /// </summary>
        /// <param name="m_aligment">道路中心线.</param>
        /// <param name="lineString">线元素.</param>
        /// <param name="startstation">开始桩号.</param>
        /// <param name="endstation">结束桩号.</param>
        /// <returns>点集合.</returns>
        public static List<DPoint3d> GetMutLinesPts(Alignment m_aligment, LineStringElement lineString, double startstation, double endstation)
        {
            // Points are in metres. With an alignment they are ordered by ascending station;
            // without one they keep the element's stroked order.
            List<DPoint3d> wayPts = LineStringElementToListPts(m_aligment, lineString);

            LineString3d line = new LineString3d(wayPts.ToArray());
            // Without an alignment, startstation and endstation are used directly as distances
            // along the line string.
            if (m_aligment != null)
            {
                // Each station is turned into a distance along the line string by taking the
                // centreline point at that station and projecting it onto the line.
                DPoint3d startPt = m_aligment.LinearGeometry.GetPointAtDistanceOffset(startstation, 0).Coordinates;
                DPoint3d endPt = m_aligment.LinearGeometry.GetPointAtDistanceOffset(endstation, 0).Coordinates;
                startstation = line.ProjectPointOnPerpendicular(startPt).DistanceAlong;
                // Example: centreline points at stations 100 and 140 project to 12.3 and 52.8
                // along the line, and that range is cut out below.
                endstation = line.ProjectPointOnPerpendicular(endPt).DistanceAlong;
                // A swap keeps the range ascending when the line's direction opposes the
                // alignment's.
                if (startstation > endstation)
                {
                    var temp = startstation;
                    startstation = endstation;
                    endstation = temp;
                }
                else if (startstation == endstation)
                {
                    // Then the whole line is returned, ordered so the first point has the lower
                    // station. A single-point line instead falls through to a zero-length cut.
                    if (wayPts.Count > 1)
                    {
                        startstation = m_aligment.LinearGeometry.ProjectPointOnPerpendicular(wayPts[0]).DistanceAlong;
                        endstation = m_aligment.LinearGeometry.ProjectPointOnPerpendicular(wayPts.Last()).DistanceAlong;

                        if (startstation > endstation)
                        {
                            wayPts.Reverse();
                        }

                        // Early exit with every vertex; no partial cut is made.
                        return wayPts;
                    }
                }
            }

            LinearElement lineB;
            // Cuts the sub-line between the two distances along the line string.
            lineB = line.GetPartialByDistances(startstation, endstation);

            List<DPoint3d> wayPtss = new List<DPoint3d>();
            try
            {
                // If the cut is not a LineString3d, the exception is caught and an empty list is
                // returned. GetMutLinesPtsBackup returns null in that case.
                wayPtss = new List<DPoint3d>((lineB as LineString3d).Vertices);
            }
            catch
            {
                return wayPtss;
            }

            return wayPtss;
        }

        /// <summary>
        /// Shaft获取轴线上的点.
        /// </summary>
        /// <param name="m_aligment">道路中心线.</param>
        /// <param name="lineString">轴线元素.</param>
        /// <param name="startstation">当前桩号.</param>
        /// <returns>返回当前桩号的点.</returns>
        public static DPoint3d GetLine3dPt(Alignment m_aligment, LineStringElement lineString, double startstation)
        {
            // With no alignment the station is read as a distance in metres along the line string
            // itself.
            if (m_aligment == null)
            {
                return GetLine3dPt(lineString, startstation, 0);
            }

            // Centreline point and tangent at the station. The tangent serves as the normal of the
            // cross-section plane through that point.
            LinearPoint linePt = m_aligment.LinearGeometry.GetPointAtDistanceOffset(startstation, 0);
            DPoint3d secpt0 = linePt.Coordinates;
            DVector3d vecU = linePt.TangentVector;
            // Points are in metres and sorted by ascending alignment station.
            List<DPoint3d> pts = LineStringElementToListPts(m_aligment, lineString);

            // 先排除端点之外的点
            double s11 = m_aligment.LinearGeometry.ProjectPointOnPerpendicular(pts[0]).DistanceAlong;
            // s11 and s22 are the stations of the line's first and last points. They are used to
            // return an end point for stations at or beyond the line's ends.
            double s22 = m_aligment.LinearGeometry.ProjectPointOnPerpendicular(pts[pts.Count - 1]).DistanceAlong;

            // Stations within 0.01 of an end, or past it, snap to that end. For example, with s11
            // = 100 and s22 = 250, station 99 returns pts[0] and station 250 returns the last
            // point.
            if (s11 < s22)
            {
                if (startstation <= s11 + 0.01)
                {
                    return pts[0];
                }
                else if (startstation >= s22 - 0.01)
                {
                    return pts[pts.Count - 1];
                }
            }
            else
            {
                // Same snapping when the first point has the higher station.
                if (startstation <= s22 + 0.01)
                {
                    return pts[pts.Count - 1];
                }
                else if (startstation >= s11 - 0.01)
                {
                    return pts[0];
                }
            }

            DPoint3d resultPt = new DPoint3d();
            // Otherwise the first segment, in vertex order, that the cross-section plane cuts
            // gives the result.
            for (int i = 0; i < pts.Count - 1; i++)
            {
                if (BasicAlgorithm.CalculateIntersectionPointWithSegmentAndPlane(pts[i], pts[i + 1], secpt0, vecU, ref resultPt))
                {
                    double dis1 = pts[i].Distance(resultPt);
                    double dis2 = pts[i + 1].Distance(resultPt);
                    double dis0 = pts[i + 1].Distance(pts[i]);
                    // Keeps only crossings on the segment itself: dis1 + dis2 equals dis0 there,
                    // within 1 m. A crossing 3 m past the end of a 10 m segment gives 13 + 3 - 10
                    // = 6 and is rejected.
                    if (Math.Abs(dis1 + dis2 - dis0) < 1)
                    {
                        break;
                    }
                }
            }

            // If no segment passes the test the loop ends without a break, and resultPt is
            // returned as last written.
            return resultPt;
        }

        /// <summary>
        /// Asphalt,NoAlignment,不考虑桩号
        /// </summary>
        /// <param name="startstation">当前桩号</param>
        /// <param name="offset">offset</param>
        public static DPoint3d GetLine3dPt(LineStringElement lineString, double startstation, double offset = 0)
        {
            // Ignores alignments: the result is the point at a given distance along the line
            // string.
            List<DPoint3d> wayPts = new List<DPoint3d>();

            CurveVector curveVec = CurvePathQuery.ElementToCurveVector(lineString);
            FacetOptions options = new FacetOptions();
            // Curved primitives are stroked into line strings with a chord tolerance of 100 in the
            // element's own units.
            options.ChordTolerance = 100;
            foreach (CurvePrimitive curve in curveVec.Stroke(options))
            {
                List<DPoint3d> vertices = new List<DPoint3d>();
                curve.TryGetLineString(vertices);
                wayPts.AddRange(vertices);
            }

            LineString3d line = new LineString3d(wayPts.ToArray());
            // Vertices stay in UOR here, so the distance is scaled into UOR before measuring along
            // the line.
            double uorPerMeter = UorPerMeter();

            // The distance is converted to UOR, but offset is passed unscaled and so is read in
            // UOR. Example: with 10000 UOR per metre, station 12.5 is measured as 125000 along the
            // line, then the point is turned back into metres.
            return GetMeterPoint(line.GetPointAtDistanceOffset(startstation * uorPerMeter, offset).Coordinates);
        }

        /// <summary>
        /// 获取某桩右侧 \左侧 线的点.
        /// </summary>
        /// <param name="al">道路中心线.</param>
        /// <param name="lineString">元素.</param>
        /// <param name="nextLineString">下一个元素.</param>
        /// <param name="startstation">设计桩号.</param>
        /// <returns>返回坐标点.</returns>
        public static DPoint3d GetLine3dPt(Alignment al, LineStringElement lineString, LineStringElement nextLineString, double startstation)
        {
            // Without an alignment the overload that picks the nearest crossing is used instead.
            if (al == null)
            {
                return GetLine3dPt(lineString, nextLineString, startstation);
            }

            // reArray is false, so the current line keeps its element order. startstation is
            // therefore a distance from its first vertex, not an alignment station.
            LineString3d currentLine3d = LineStringElementToLineString3d(al, lineString, false);

            // Point and tangent on the current line at that distance; the tangent is the normal of
            // the cutting plane.
            LinearPoint linePt = currentLine3d.GetPointAtDistanceOffset(startstation, 0);
            DPoint3d secpt0 = linePt.Coordinates;
            DVector3d vecU = linePt.TangentVector;
            // The other line's points are in metres and sorted by station along the alignment.
            List<DPoint3d> pts = LineStringElementToListPts(al, nextLineString);

            // 先排除端点之外的点
            double s11 = currentLine3d.ProjectPointOnPerpendicular(pts[0]).DistanceAlong;
            // s11 and s22 are projections onto the current line, so they are distances along it
            // and can be compared with startstation.
            double s22 = currentLine3d.ProjectPointOnPerpendicular(pts[pts.Count - 1]).DistanceAlong;

            // Snapping to the other line's end points works as in the alignment overload, with a
            // 0.01 margin.
            if (s11 < s22)
            {
                if (startstation <= s11 + 0.01)
                {
                    return pts[0];
                }
                else if (startstation >= s22 - 0.01)
                {
                    return pts[pts.Count - 1];
                }
            }
            else
            {
                if (startstation <= s22 + 0.01)
                {
                    return pts[pts.Count - 1];
                }
                else if (startstation >= s11 - 0.01)
                {
                    return pts[0];
                }
            }

            DPoint3d resultPt = new DPoint3d();
            // Takes the first crossing in vertex order of the other line, not the nearest one.
            for (int i = 0; i < pts.Count - 1; i++)
            {
                if (BasicAlgorithm.CalculateIntersectionPointWithSegmentAndPlane(pts[i], pts[i + 1], secpt0, vecU, ref resultPt))
                {
                    double dis1 = pts[i].Distance(resultPt);
                    double dis2 = pts[i + 1].Distance(resultPt);
                    double dis0 = pts[i + 1].Distance(pts[i]);
                    if (Math.Abs(dis1 + dis2 - dis0) < 1)
                    {
                        break;
                    }
                }
            }

            return resultPt;
        }

        /// <summary>
        /// 获取一条线上某桩右侧/左侧 偏移地面线最近的点
        /// </summary>
        /// <param name="lineString">界桩线或平台线</param>
        /// <param name="nextLineString">地面线</param>
        /// <param name="startstation">桩号</param>
        public static DPoint3d GetLine3dPt(LineStringElement lineString, LineStringElement nextLineString, double startstation)
        {
            // With a null alignment the helper strokes the element and converts to metres in
            // element order, so startstation is metres along this line.
            LineString3d currentLine3d = LineStringElementToLineString3d(null, lineString, false);

            LinearPoint linePt = currentLine3d.GetPointAtDistanceOffset(startstation, 0);
            DPoint3d secpt0 = linePt.Coordinates;
            DVector3d vecU = linePt.TangentVector;
            // The second line is also stroked and in metres, kept in element order.
            List<DPoint3d> pts = LineStringElementToListPts(null, nextLineString);

            // 多个交点，要找到最近地面线上的点。
            DPoint3d resultPt = new DPoint3d();
            // Keyed by distance; a hit at the same distance as an earlier one (a vertex shared by
            // two segments) replaces it.
            Dictionary<double, DPoint3d> disPts = new Dictionary<double, DPoint3d>();
            // Every crossing that lies within a segment is recorded by its distance from the point
            // on the first line.
            for (int i = 0; i < pts.Count - 1; i++)
            {
                if (BasicAlgorithm.CalculateIntersectionPointWithSegmentAndPlane(pts[i], pts[i + 1], secpt0, vecU, ref resultPt))
                {
                    double dis1 = pts[i].Distance(resultPt);
                    double dis2 = pts[i + 1].Distance(resultPt);
                    double dis0 = pts[i + 1].Distance(pts[i]);
                    if (Math.Abs(dis1 + dis2 - dis0) < 1)
                    {
                        double dispt = secpt0.Distance(resultPt);
                        disPts[dispt] = resultPt;
                    }
                }
            }

            // With no recorded crossing, resultPt is returned as last written.
            if (disPts.Count == 0)
            {
                return resultPt;
            }

            // Sorting by key puts the crossing nearest to secpt0 first.
            disPts = disPts.OrderBy(o => o.Key).ToDictionary(o => o.Key, p => p.Value);

            // The nearest crossing is returned.
            return disPts.Values.ToList()[0];
        }

        /// <summary>
        /// 把LineStringElement转换为2维的pt集合.
        /// </summary>
        /// <param name="lineString">LineStringElement.</param>
        /// <returns>返回pt集合.</returns>
        public static List<DPoint3d> LineStringElementToListPts(Element lineString)
        {
            // Stroked vertices gathered in element order, still in UOR.
            List<DPoint3d> wayPts = new List<DPoint3d>();
            CurveVector curveVec = CurvePathQuery.ElementToCurveVector(lineString); // 元素NativePtr转托管
            FacetOptions options = new FacetOptions();
            // Same chord tolerance of 100 element units as the other stroking helpers here.
            options.ChordTolerance = 100;
            foreach (CurvePrimitive curve in curveVec.Stroke(options))
            {
                List<DPoint3d> vertices = new List<DPoint3d>();
                curve.TryGetLineString(vertices);
                wayPts.AddRange(vertices);
            }

            // Every vertex is divided by UorPerMeter, so the list is in metres.
            List<DPoint3d> meterPts = new List<DPoint3d>();
            foreach (DPoint3d pt in wayPts)
            {
                meterPts.Add(GetMeterPoint(pt));
            }

            return meterPts;
        }

        /// <param name="reArray">是否重新排列点(基于里程)</param>
        public static List<DPoint3d> LineStringElementToListPts(Alignment m_aligment, LineStringElement lineString, bool reArray = true)
        {
            // Without an alignment the stroked overload is used and reArray has no effect.
            if (m_aligment == null)
            {
                return LineStringElementToListPts(lineString);
            }

            // The curve vector is read without stroking, and vertices are taken from each
            // primitive with TryGetLineString.
            CurveVector curveVec = lineString.GetCurveVector();
            curveVec.GetStartEnd(out var startpt, out var endpt);

            // The two ends in metres, used only to decide the point order.
            var pt1 = GetMeterPoint(startpt);
            var pt2 = GetMeterPoint(endpt);

            if (m_aligment == null)
            {
                return null;
            }

            ////获取起点和终点的投影点，确定线上点的排序
            double s1 = m_aligment.LinearGeometry.ProjectPointOnPerpendicular(pt1).DistanceAlong;
            // s1 and s2 are the stations of the start and end vertices on the alignment.
            double s2 = m_aligment.LinearGeometry.ProjectPointOnPerpendicular(pt2).DistanceAlong;

            List<DPoint3d> wayPts = new List<DPoint3d>();
            foreach (CurvePrimitive curve in curveVec)
            {
                List<DPoint3d> vertices = new List<DPoint3d>();
                curve.TryGetLineString(vertices);
                foreach (var v in vertices)
                {
                    wayPts.Add(GetMeterPoint(v));
                }
            }

            // When reArray is true the list is reversed where needed so the first point has the
            // smaller station. For example, s1 = 300 and s2 = 120 reverses the list so it starts
            // at the 120 end.
            if (reArray)
            {
                if (s1 > s2)
                {
                    wayPts.Reverse();
                }
            }

            // Points are in metres in every case.
            return wayPts;
        }

        /// <param name="reArray">是否重新排列点(基于里程)</param>
        public static LineString3d LineStringElementToLineString3d(Alignment m_aligment, LineStringElement lineString, bool reArray = true)
        {
            // A thin wrapper: builds a LineString3d over the metre points, with the same ordering
            // rules.
            var lister = LineStringElementToListPts(m_aligment, lineString, reArray);
            LineString3d line = new LineString3d(lister.ToArray());
            return line;
        }

        /// <summary>
        /// 获取当前dgnmodel下的所有线路.
        /// </summary>
        /// <param name="model">dgnmodel.</param>
        /// <returns>返回线路集合.</returns>
        public static List<Alignment> GetAllAlignmentInDefaultModel(DgnModelRef model)
        {
            // Alignments found in the given model only; attachments are not searched here.
            List<Alignment> als = new List<Alignment>();

            // A null model gives an empty list rather than an error.
            if (model == null)
            {
                return als;
            }

            // The consensus connection gives access to the civil geometric model stored in this
            // DGN model.
            ConsensusConnection cs = new ConsensusConnection(model);
            if (cs == null)
            {
                return als;
            }

            // A model with no active geometric model yields an empty list.
            GeometricModel m = cs.GetActiveGeometricModel();
            if (m == null)
            {
                return als;
            }

            // The alignments are counted once and then read by index with ElementAt.
            var count = m.Alignments.Count();

            for (int n = 0; n < count; n++)
            {
                Alignment al = m.Alignments.ElementAt(n);
                // An alignment is kept only when it is a final element and has an active vertical
                // profile.
                if (al.IsFinalElement)
                {
                    if (al.ActiveProfile != null)
                    {
                        als.Add(al);
                    }
                }
            }

            return als;
        }

        /// <summary>
        /// 获取当前dgnmodel下的所有线路.
        /// </summary>
        /// <returns>返回线路集合.</returns>
        public static List<Alignment> GetAllAlignmentInDefaultModel()
        {
            List<Alignment> als = new List<Alignment>();
            // Alignments of the active model come first in the result.
            als = GetAllAlignmentInDefaultModel(Session.Instance.GetActiveDgnModelRef()); 

            // 获取参考文件的线路
            DgnModelRef dgnModelRef = Session.Instance.GetActiveDgnModelRef();
            var dgnAttachments = dgnModelRef.GetDgnAttachments();
            // Then each attachment's model is searched. If GetDgnModel returns null, the overload
            // returns an empty list for it.
            foreach (var attachment in dgnAttachments)
            {
                List<Alignment> al0 = GetAllAlignmentInDefaultModel(attachment.GetDgnModel());
                als.AddRange(al0);
            }

            return als;
        }

        /// <summary>
        /// 获取当前dgnmodel下的所有dtmelement.
        /// </summary>
        /// <returns>返回dtmelement集合.</returns>
        public static List<DTMElement> GetDTMElementInDefaultModel()
        {
            List<DTMElement> dtm = new List<DTMElement>();
            // Terrain comes from the active model's geometric model only; that model must have
            // one, as m is used without a null check.
            DgnModel pDoc = Session.Instance.GetActiveDgnModel();
            ConsensusConnection cs = new ConsensusConnection(pDoc);
            GeometricModel m = cs.GetActiveGeometricModel();

            // Each terrain surface's DTM is wrapped in a new DTMElement built for the active model
            // with no template. Nothing here adds those elements to the file.
            foreach (TerrainSurface ter in m.TerrainSurfaces)
            {
                DTM t1 = ter.DTM;
                DTMElement t = new DTMElement(pDoc, null, t1);
                dtm.Add(t);
            }

            return dtm;
        }

        /// <summary>
        /// 获取当前dgnFile下线路.
        /// </summary>
        /// <returns>返回线路集合.</returns>
        public static List<Alignment> GetAllAlignment()
        {
            List<Alignment> als = new List<Alignment>();
            // Only the active file's models are listed, and each is loaded as a root model by its
            // id.
            DgnFile dgnFile = Session.Instance.GetActiveDgnFile();
            var modellist = dgnFile.GetModelIndexCollection();
            foreach (var item in modellist)
            {
                var stauts = new StatusInt();
                var model = dgnFile.LoadRootModelById(out stauts, (ModelId)item.Id);
                // Only the first model named exactly "Default" is used.
                if (model.ModelName == "Default")
                {
                    GeometricModel m = new ConsensusConnection(model).GetActiveGeometricModel();
                    // A Default model with no geometric model ends the search with an empty list.
                    if (m == null)
                    {
                        break;
                    }

                    var count = m.Alignments.Count();

                    for (int n = 0; n < count; n++)
                    {
                        Alignment al = m.Alignments.ElementAt(n);
                        // Only final elements are kept here, and unlike
                        // GetAllAlignmentInDefaultModel no active profile is required.
                        if (al.IsFinalElement)
                        {
                            als.Add(al);
                        }
                    }

                    // Stops after the Default model, so no other model is read.
                    break;
                }
            }

            return als;
        }

        /// <summary>
        /// 按偏移量，排序线路.
        /// </summary>
        /// <param name="als">排序前线路列表.</param>
        /// <param name="m_alignment">道路中心线路.</param>
        /// <param name="cenPt">该点.</param>
        /// <returns>排序后的线路列表.</returns>
        public static List<Alignment> SortAlignment(List<Alignment> als, Alignment m_alignment, DPoint3d cenPt)
        {
            // Station of cenPt on the centreline; the cross-section is built there.
            LinearPoint mainLinerPt = m_alignment.LinearGeometry.ProjectPointOnPerpendicular(cenPt);
            // Points at offsets +300 and -300 at that station give a 600-unit section line across
            // the centreline.
            LinearPoint AfterPt = m_alignment.LinearGeometry.GetPointAtDistanceOffset(mainLinerPt.DistanceAlong, 300);

            DPoint3d perPtz = AfterPt.Coordinates;
            // z0 is the centreline profile height at the station. Both ends take it, so the
            // section line is level.
            double z0 = m_alignment.ActiveProfile.ProfileGeometry.GetYAtX(AfterPt.DistanceAlong);
            perPtz.Z = z0;

            DPoint3d BeforePt = m_alignment.LinearGeometry.GetPointAtDistanceOffset(mainLinerPt.DistanceAlong, -300).Coordinates;
            BeforePt.Z = z0;
            List<Alignment> alsSorted = new List<Alignment>();
            // An alignment is kept only if the section line crosses it exactly once, since
            // Getjx_ps fails on zero or several crossings.
            foreach (var al in als)
            {
                DPoint3d jx = new DPoint3d();
                var bi = Getjx_ps(BeforePt, perPtz, al.LinearGeometry, out jx);
                if (bi == true)
                {
                    alsSorted.Add(al);
                }
            }

            // Only the new filtered list is sorted and returned; the caller's list is left as it
            // was.
            als = alsSorted;

            // Sorts by the centreline offset of the foot of the perpendicular from cenPt onto each
            // alignment, from most negative to most positive.
            als.Sort((left, right) =>
            {
                DPoint3d cenPtLeft = left.LinearGeometry.ProjectPointOnPerpendicular(cenPt).Coordinates;
                LinearPoint mainPtLeft = m_alignment.LinearGeometry.ProjectPointOnPerpendicular(cenPtLeft);
                var offsetLeft = mainPtLeft.Offset;

                DPoint3d cenPtRight = right.LinearGeometry.ProjectPointOnPerpendicular(cenPt).Coordinates;
                LinearPoint mainPtRight = m_alignment.LinearGeometry.ProjectPointOnPerpendicular(cenPtRight);
                var offsetRight = mainPtRight.Offset;

                // Equal offsets compare as 0, and List.Sort is not stable, so tied alignments may
                // come out in either order.
                if (offsetLeft > offsetRight)
                {
                    return 1;
                }
                else if (offsetLeft == offsetRight)
                {
                    return 0;
                }
                else
                {
                    return -1;
                }
            });

            return als;
        }

        /// <summary>
        /// 获取线路相对道路中心线的偏移量和高程.
        /// </summary>
        /// <param name="al">线路.</param>
        /// <param name="m_alignment">道路中心线路.</param>
        /// <param name="cenPt">该点.</param>
        /// <param name="offset">点的横向偏移量.</param>
        /// <param name="elevation">点的高程.</param>
        public static void GetAlignOffsetElevation(Alignment al, Alignment m_alignment, DPoint3d cenPt, out double offset, out double elevation)
        {
            // Both outputs stay 0 when al has no profile or the section line does not cross al
            // exactly once.
            offset = 0;
            elevation = 0;

            // The section line is built as in SortAlignment: level at the centreline profile
            // height, 300 each side.
            LinearPoint mainLinerPt = m_alignment.LinearGeometry.ProjectPointOnPerpendicular(cenPt);
            LinearPoint AfterPt = m_alignment.LinearGeometry.GetPointAtDistanceOffset(mainLinerPt.DistanceAlong, 300);

            DPoint3d perPtz = AfterPt.Coordinates;
            double z0 = m_alignment.ActiveProfile.ProfileGeometry.GetYAtX(AfterPt.DistanceAlong);
            perPtz.Z = z0;

            DPoint3d BeforePt = m_alignment.LinearGeometry.GetPointAtDistanceOffset(mainLinerPt.DistanceAlong, -300).Coordinates;
            BeforePt.Z = z0;

            DPoint3d jx = new DPoint3d();
            // A profile is needed to read the elevation, so alignments without one return zeros.
            if (al.ActiveProfile == null)
            {
                return;
            }

            // jx is the single plan crossing of the section line with al.
            var bi = Getjx_ps(BeforePt, perPtz, al.LinearGeometry, out jx);
            if (bi)
            {
                // The crossing's station on al gives its elevation from al's profile.
                LinearPoint Ay = al.LinearGeometry.ProjectPointOnPerpendicular(jx);
                jx.Z = al.ActiveProfile.ProfileGeometry.GetYAtX(Ay.DistanceAlong);
                // Projecting the crossing on the centreline supplies the side, used for the sign.
                LinearPoint left = m_alignment.LinearGeometry.ProjectPointOnPerpendicular(jx);

                // The offset magnitude is the plan distance from cenPt; its sign is negative
                // where the centreline offset is positive.
                offset = Math.Round(jx.DistanceXY(cenPt), 4);
                // Example: a crossing 7.5 m from cenPt in plan, on the side where the centreline
                // offset is +7.5, gives offset -7.5.
                if (left.Offset > 0)
                {
                    offset = -offset;
                }

                // Elevation is rounded to 4 decimals, like the offset.
                elevation = Math.Round(jx.Z, 4);
            }
        }

        /// <summary>
        /// 按偏移量 排序 b线路，.
        /// </summary>
        /// <param name="als">b线路列表.</param>
        /// <param name="m_alignment">当前线路.</param>
        /// <param name="cenPt">点.</param>
        /// <param name="offsetTests">偏移量集合.</param>
        /// <returns>返回线路集合.</returns>
        public static List<Alignment> SortAlignment(List<Alignment> als, Alignment m_alignment, DPoint3d cenPt, out List<double> offsetTests)
        {
            // Same level 600-unit section line as SortAlignment, built at cenPt's centreline
            // station.
            LinearPoint mainLinerPt = m_alignment.LinearGeometry.ProjectPointOnPerpendicular(cenPt);
            LinearPoint AfterPt = m_alignment.LinearGeometry.GetPointAtDistanceOffset(mainLinerPt.DistanceAlong, 300);

            DPoint3d perPtz = AfterPt.Coordinates;
            double z0 = m_alignment.ActiveProfile.ProfileGeometry.GetYAtX(AfterPt.DistanceAlong);
            perPtz.Z = z0;

            DPoint3d BeforePt = m_alignment.LinearGeometry.GetPointAtDistanceOffset(mainLinerPt.DistanceAlong, -300).Coordinates;
            BeforePt.Z = z0;
            Dictionary<Alignment, double> dicOffset = new Dictionary<Alignment, double>();

            foreach (var al in als)
            {
                DPoint3d jx = new DPoint3d();
                // Alignments without an active profile are skipped, as their elevation cannot be
                // read.
                if (al.ActiveProfile == null)
                {
                    continue;
                }

                // Only alignments crossed exactly once by the section line get an offset.
                var bi = Getjx_ps(BeforePt, perPtz, al.LinearGeometry, out jx);
                if (bi)
                {
                    var Ax = al.LinearGeometry.ProjectPointOnPerpendicular(jx);
                    // Z is set from al's own profile at the crossing's station on al.
                    jx.Z = al.ActiveProfile.ProfileGeometry.GetYAtX(Ax.DistanceAlong);
                    // The stored value is the centreline offset negated and rounded to 6 decimals.
                    double offset = Math.Round(-m_alignment.LinearGeometry.ProjectPointOnPerpendicular(jx).Offset, 6);
                    // Dictionary.Add throws if the same alignment appears twice in als.
                    dicOffset.Add(al, offset);
                }
            }

            // Descending value order, so the largest negated offset comes first. Centreline
            // offsets -5 and +3 give values 5 and -3, in that order.
            var result = from pair in dicOffset
                         orderby pair.Value descending
                         select pair;
            // offsetTests runs parallel to the returned alignments, index by index.
            offsetTests = new List<double>();
            List<Alignment> alignments = new List<Alignment>();
            foreach (var g in result)
            {
                alignments.Add(g.Key);
                offsetTests.Add(g.Value);
            }

            return alignments;
        }

        /// <summary>
        /// 按偏移量 排序 b线路，.
        /// </summary>
        /// <param name="als">b线路列表.</param>
        /// <param name="m_alignment">当前线路.</param>
        /// <param name="cenPt">点.</param>
        /// <param name="offsetTests">偏移量集合.</param>
        /// <returns>返回线路集合.</returns>
        public static List<Alignment> SortPlaneAlignment(List<Alignment> als, Alignment m_alignment, DPoint3d cenPt, out List<double> offsetTests)
        {
            // Plan-only variant: no profile heights are applied to the section ends, and the
            // alignments need no profile.
            LinearPoint mainLinerPt = m_alignment.LinearGeometry.ProjectPointOnPerpendicular(cenPt);
            DPoint3d AfterPt = m_alignment.LinearGeometry.GetPointAtDistanceOffset(mainLinerPt.DistanceAlong, 300).Coordinates;

            DPoint3d BeforePt = m_alignment.LinearGeometry.GetPointAtDistanceOffset(mainLinerPt.DistanceAlong, -300).Coordinates;
            Dictionary<Alignment, double> dicOffset = new Dictionary<Alignment, double>();

            foreach (var al in als)
            {
                DPoint3d jx = new DPoint3d();
                // Crossing is tested in plan between the two ends at offsets -300 and +300.
                var bi = Getjx_ps(BeforePt, AfterPt, al.LinearGeometry, out jx);
                if (bi)
                {
                    // Same negated centreline offset as the profile-aware overload, rounded to 6
                    // decimals.
                    double offset = Math.Round(-m_alignment.LinearGeometry.ProjectPointOnPerpendicular(jx).Offset, 6);
                    dicOffset.Add(al, offset);
                }
            }

            // Descending by value, with offsetTests parallel to the returned alignments.
            var result = from pair in dicOffset
                         orderby pair.Value descending
                         select pair;
            offsetTests = new List<double>();
            List<Alignment> alignments = new List<Alignment>();
            foreach (var g in result)
            {
                alignments.Add(g.Key);
                offsetTests.Add(g.Value);
            }

            return alignments;
        }

        /// <summary>
        /// 按偏移量 排序 b线路，.
        /// </summary>
        /// <param name="als">b线路列表.</param>
        /// <param name="m_alignment">当前线路.</param>
        /// <param name="cenPt">点.</param>
        /// <returns>返回线路集合.</returns>
        public static Dictionary<Alignment, double> SortPlaneAlignment(List<Alignment> als, Alignment m_alignment, DPoint3d cenPt)
        {
            // Same plan section line as the list-returning SortPlaneAlignment.
            LinearPoint mainLinerPt = m_alignment.LinearGeometry.ProjectPointOnPerpendicular(cenPt);
            DPoint3d AfterPt = m_alignment.LinearGeometry.GetPointAtDistanceOffset(mainLinerPt.DistanceAlong, 300).Coordinates;
            DPoint3d BeforePt = m_alignment.LinearGeometry.GetPointAtDistanceOffset(mainLinerPt.DistanceAlong, -300).Coordinates;
            Dictionary<Alignment, double> dicOffset = new Dictionary<Alignment, double>();

            foreach (var al in als)
            {
                DPoint3d jx = new DPoint3d();
                // Alignments the section line misses, or crosses more than once, are left out of
                // the result.
                var bi = Getjx_ps(BeforePt, AfterPt, al.LinearGeometry, out jx);
                if (bi)
                {
                    // Value stored is the negated centreline offset, rounded to 6 decimals.
                    double offset = Math.Round(-m_alignment.LinearGeometry.ProjectPointOnPerpendicular(jx).Offset, 6);
                    dicOffset.Add(al, offset);
                }
            }

            // Ascending by value, the opposite order to the two overloads that return lists.
            var result = dicOffset.OrderBy(p => p.Value).ToDictionary(p => p.Key, o => o.Value);

            return result;
        }

        /// <summary>
        /// 获取线路上投点.
        /// </summary>
        /// <param name="als">线路集合.</param>
        /// <param name="cenPt">点.</param>
        /// <param name="pts">点集合.</param>
        /// <param name="offsets">横向偏移量集合.</param>
        public static List<Alignment> GetAlignmentPts(List<Alignment> als, DPoint3d cenPt, out List<DPoint3d> pts, out List<double> offsets)
        {
            // The three lists run in parallel: each kept alignment has one point and one offset.
            offsets = new List<double>();
            pts = new List<DPoint3d>();
            List<Alignment> keptAlignments = new List<Alignment>();
            foreach (var al in als)
            {
                LinearPoint mainLinerPt = al.LinearGeometry.ProjectPointOnPerpendicular(cenPt);
                // cenPt is projected onto each alignment itself; chain is the station of that
                // foot. Example: on a 500-long alignment, chains 0.3 and 499.6 are skipped.
                double chain = mainLinerPt.DistanceAlong;

                // 过滤掉超出线路外的点
                if (chain < 0.5 || chain > al.LinearGeometry.Length - 0.5)
                {
                    continue;
                }

                DPoint3d ptpoint = mainLinerPt.Coordinates;
                // Only alignments with a profile are kept, because the foot's Z comes from that
                // profile.
                if (al.ActiveProfile != null)
                {
                    ptpoint.Z = al.ActiveProfile.ProfileGeometry.GetYAtX(mainLinerPt.DistanceAlong);
                    pts.Add(ptpoint);
                    // The offset is cenPt's offset from that alignment, not negated, rounded to 2
                    // decimals.
                    offsets.Add(Math.Round(mainLinerPt.Offset, 2));
                    keptAlignments.Add(al);
                }
            }

            return keptAlignments;
        }

        /// <summary>
        /// 获取线路上投点.
        /// </summary>
        /// <param name="als">线路集合.</param>
        /// <param name="m_alignment">当前线路.</param>
        /// <param name="cenPt">点.</param>
        /// <param name="pts">点集合.</param>
        /// <param name="offsets">横向偏移量集合.</param>
        public static List<Alignment> GetAlignmentPts(Alignment m_alignment, List<Alignment> als, DPoint3d cenPt, out List<DPoint3d> pts, out List<double> offsets)
        {
            // Cross-section line as in SortAlignment: level at the centreline profile height, 300
            // each side.
            LinearPoint mainLinerPt = m_alignment.LinearGeometry.ProjectPointOnPerpendicular(cenPt);
            LinearPoint AfterPt = m_alignment.LinearGeometry.GetPointAtDistanceOffset(mainLinerPt.DistanceAlong, 300);

            DPoint3d perPtz = AfterPt.Coordinates;
            double z0 = m_alignment.ActiveProfile.ProfileGeometry.GetYAtX(AfterPt.DistanceAlong);
            perPtz.Z = z0;

            DPoint3d BeforePt = m_alignment.LinearGeometry.GetPointAtDistanceOffset(mainLinerPt.DistanceAlong, -300).Coordinates;
            BeforePt.Z = z0;
            offsets = new List<double>();
            pts = new List<DPoint3d>();
            List<Alignment> keptAlignments = new List<Alignment>();
            foreach (var al in als)
            {
                if (al.ActiveProfile != null)
                {
                    // Every alignment with a profile is kept; when the section line misses it, the
                    // foot of the perpendicular from cenPt is used instead, so pts and offsets
                    // stay aligned with keptAlignments.
                    keptAlignments.Add(al);

                    // jxpoint0 is the crossing with the section line, or the fallback foot point
                    // when there is none.
                    DPoint3d jxpoint0;
                    LinearPoint Ay;
                    // Exactly one crossing is needed; otherwise the fallback below is used.
                    var bi = Getjx_ps(BeforePt, perPtz, al.LinearGeometry, out jxpoint0);
                    if (bi)
                    {
                        Ay = al.LinearGeometry.ProjectPointOnPerpendicular(jxpoint0);
                    }
                    else
                    {
                        // Fallback: foot of the perpendicular from cenPt on al, with its station.
                        Ay = al.LinearGeometry.ProjectPointOnPerpendicular(cenPt);
                        jxpoint0 = Ay.Coordinates;
                    }

                    // Elevation from al's profile at the chosen station.
                    jxpoint0.Z = al.ActiveProfile.ProfileGeometry.GetYAtX(Ay.DistanceAlong);

                    pts.Add(jxpoint0);
                    var left = m_alignment.LinearGeometry.ProjectPointOnPerpendicular(jxpoint0);
                    // The offset is the negated centreline offset of the point, rounded to 2
                    // decimals, matching the sign convention of SortAlignment with offsetTests.
                    offsets.Add(Math.Round(-left.Offset, 2));
                }
            }

            return keptAlignments;
        }

        /// <summary>
        /// 根据param的元素ID，获取线路.
        /// </summary>
        /// <param name="railParam">基本参数.</param>
        /// <returns>返回线路.</returns>
        public static Alignment GetAlignment(SubgradeBaseEntity railParam)
        {
            // JointLineID names a joint-line element in the 3D model; the alignment id is stored
            // on that element's JointLineParam.
            ulong joinLineId = (ulong)railParam.JointLineID;
            ElementId elementId = new ElementId(ref joinLineId);

            // The joint line is searched only in GeometryHelper.DgnModel3d, not in attachments.
            Element e = GeometryHelper.DgnModel3d.FindElementById(elementId);
            if (e == null)
            {
                return null;
            }

            // A joint line without a JointLineParam EC object gives null.
            JointLineParam jointLineParam = ECClassHandler.GetMainInfoObject<JointLineParam>(e);
            if (jointLineParam == null)
            {
                return null;
            }

            // The stored alignment id is resolved through the usual search order.
            return GetAlignmentFromID(jointLineParam.AlignmentID);
        }

        /// <summary>
        /// 根据线路ID, 获取线路.
        /// </summary>
        /// <param name="model">输入model.</param>
        /// <param name="AlignmentID">传入线路ID.</param>
        /// <returns>返回线路.</returns>
        private static Alignment GetAlignmentFromModel(DgnModel model, int AlignmentID)
        {
            if (model == null)
            {
                return null;
            }

            // The connection reads the geometric model stored in the given DGN model.
            ConsensusConnection cs = new ConsensusConnection(model);
            if (cs == null)
            {
                return null;
            }

            // No geometric model means no alignment can be found.
            GeometricModel m = cs.GetActiveGeometricModel();
            if (m == null)
            {
                return null;
            }

            // No alignment with the id gives null.
            return m.Alignments.FirstOrDefault(a => (long)a.ActiveLinearEntity3d.Element.ElementId == AlignmentID);
        }

        /// <summary>
        /// 根据线路ID, 获取线路.
        /// </summary>
        /// <param name="AlignmentID">传入线路ID.</param>
        /// <returns>返回线路.</returns>
        public static Alignment GetAlignmentFromID(int AlignmentID)
        {
            // An id of 0 means no alignment has been set, so no search is made.
            if (AlignmentID == 0)
            {
                return null;
            }

            // First search: element id in the 3D model and attachments, then the profiled
            // alignments.
            Alignment al = GetAlignmentFromID2(AlignmentID);
            if (al != null)
            {
                return al;
            }

            // Second search: each attachment's geometric model, matched on the alignment's active
            // linear entity id.
            if (al == null)
            {
                DgnModelRef dgnModelRef = Session.Instance.GetActiveDgnModelRef();
                var dgnAttachments = dgnModelRef.GetDgnAttachments();
                foreach (var attachment in dgnAttachments)
                {
                    var attachedModel = attachment.GetDgnModel();
                    if (attachedModel != null)
                    {
                        al = GetAlignmentFromModel(attachedModel, AlignmentID);
                        if (al != null)
                        {
                            return al;
                        }
                    }
                }
            }

            // Null when neither search finds the alignment.
            return al;
        }

        /// <summary>
        /// 根据线路ID, 获取线路.
        /// </summary>
        /// <param name="AlignmentID">传入线路ID.</param>
        /// <returns>返回线路.</returns>
        private static Alignment GetAlignmentFromID2(int AlignmentID)
        {
            // The consensus connection is opened on the 2D model, or on the active model when
            // GeometryHelper has no 2D model.
            DgnModel dgnModel = GeometryHelper.DgnModel2d;
            if (dgnModel == null)
            {
                dgnModel = Session.Instance.GetActiveDgnModel(); //获取当前活动的DgnModel
            }

            ConsensusConnection cs = new ConsensusConnection(dgnModel);
            // The int id is widened to ulong to build an ElementId.
            ulong alignmentID = (ulong)AlignmentID;
            ElementId elementId = new ElementId(ref alignmentID);

            // The element is looked up in the 3D model first, then in each loaded attachment of
            // the active model ref.
            var horiAlignment = GeometryHelper.DgnModel3d.FindElementById(elementId);
            if (horiAlignment == null)
            {
                DgnModelRef dgnModelRef = Session.Instance.GetActiveDgnModelRef();
                var dgnAttachments = dgnModelRef.GetDgnAttachments();
                foreach (var attachment in dgnAttachments)
                {
                    var attachedModel = attachment.GetDgnModel();
                    if (attachedModel != null)
                    {
                        horiAlignment = attachedModel.FindElementById(elementId);
                        if (horiAlignment != null)
                        {
                            break;
                        }
                    }
                }

                // If the element is not found anywhere, the final, profiled alignments are
                // searched by the id of their active linear entity.
                if (horiAlignment == null)
                {
                    // Null when no alignment in the active file or its attachments has this id.
                    var firstAlign = GetAllAlignmentInDefaultModel().FirstOrDefault(m => (long)m.ActiveLinearEntity3d.Element.ElementId == AlignmentID);
                    if (firstAlign != null)
                    {
                        return firstAlign;
                    }
                }
            }

            // The found element is turned into a linear entity through the connection opened
            // above.
            LinearEntity3d linear = LinearEntity3d.CreateFromElement(cs, horiAlignment);
            if (linear == null)
            {
                // If no linear entity can be built, the same fallback search by id is tried.
                var firstAlign = GetAllAlignmentInDefaultModel().FirstOrDefault(m => (long)m.ActiveLinearEntity3d.Element.ElementId == AlignmentID);
                if (firstAlign != null)
                {
                    return firstAlign;
                }
            }

            if (linear == null)
            {
                return null;
            }

            // The alignment that owns the linear entity.
            return linear.Alignment;
        }

        /// <summary>
        /// 从dgn文件中获取路线.
        /// </summary>
        /// <returns>线路.</returns>
        public static Alignment GetAlignmentFromDgn()
        {
            // The first final alignment of the active model ref is preferred.
            ConsensusConnection cs = new ConsensusConnection(Session.Instance.GetActiveDgnModelRef());
            if (cs != null)
            {
                // 当前userCurrent打开的文件参考线是否能用
                GeometricModel m = cs.GetActiveGeometricModel();
                if (m != null)
                {
                    var count = m.Alignments.Count();
                    for (int i = 0; i < count; i++)
                    {
                        Alignment al = m.Alignments.ElementAt(i);
                        if (al.IsFinalElement)
                        {
                            return al;
                        }
                    }
                }
            }

            // 从参照文件中找
            var model2d = GeometryHelper.DgnModel2d;
            // Then attachments of GeometryHelper.DgnModel2d are searched, not those of the active
            // model ref.
            var dgnAttachments = model2d.GetDgnAttachments();
            foreach (var attachment in dgnAttachments)
            {
                // Each attachment is opened as its own consensus connection; the first final
                // alignment found wins.
                cs = new ConsensusConnection(attachment);
                if (cs != null)
                {
                    GeometricModel m = cs.GetActiveGeometricModel();
                    if (m != null)
                    {
                        var count = m.Alignments.Count();
                        for (int i = 0; i < count; i++)
                        {
                            Alignment al = m.Alignments.ElementAt(i);
                            if (al.IsFinalElement)
                            {
                                return al;
                            }
                        }
                    }
                }
            }

            // Null when no final alignment exists in any place searched.
            return null;
        }

        /// <summary>
        /// 根据线路，获取元素ID
        /// </summary>
        public static int GetAlignmentID(Alignment al)
        {
            // An alignment with no active linear entity reports 0, the same value
            // GetAlignmentFromID takes as "none".
            if (al.ActiveLinearEntity3d == null)
            {
                return 0;
            }

            // The element id is narrowed to int; in an unchecked context only its low 32 bits are
            // kept.
            return (int)(long)al.ActiveLinearEntity3d.Element.ElementId;
        }

        /// <summary>
        /// DTM与指定线段及无高度限制线段左侧是否存在交点.
        /// </summary>
        /// <param name="resultPt">交点.</param>
        /// <param name="pt">起点坐标.</param>
        /// <param name="pt1">终点坐标.</param>
        /// <param name="dtm">dtm地形.</param>
        /// <param name="tolerance">地形误差.</param>
        /// <returns>返回是否存在交点.</returns>
        public static bool DtmIntersectOnLine(out DPoint3d resultPt, DPoint3d pt, DPoint3d pt1, DTM dtm, double tolerance = 1.0)
        {
            // resultPt is always assigned, even when the method returns false.
            resultPt = new DPoint3d();
            if (dtm == null)
            {
                return false;
            }

            // Hits are tested against the pt to pt1 segment with a tolerance of tolerance metres on
            // the length sum.
            if (dtm.IntersectVector(ref resultPt, pt, pt1))
            {
                // These distances are in the units of pt and pt1. The tolerance is scaled by
                // UorPerMeter, so the points are expected in UOR.
                double dis = pt.Distance(pt1);
                double dis1 = pt.Distance(resultPt);
                double dis2 = pt1.Distance(resultPt);

                // 默认1米
                if (Math.Abs(dis1 + dis2 - dis) < tolerance * UorPerMeter())
                {
                    // Example: with tolerance 1 and 10000 UOR per metre, a hit is accepted when it
                    // lies off the segment by less than 10000 UOR of extra path.
                    return true;
                }

                return false;
            }

            return false;
        }

        /// <summary>
        /// 获取dtm.
        /// </summary>
        /// <returns>返回dtm.</returns>
        public static DTM GetDTMFromDgn()
        {
            // The first non-null DTM among the active model's terrain surfaces is returned.
            ConsensusConnection cs = new ConsensusConnection(Session.Instance.GetActiveDgnModelRef());
            if (cs != null)
            {
                // 当前userCurrent打开的文件参考线是否能用
                GeometricModel m = cs.GetActiveGeometricModel();
                if (m != null)
                {
                    foreach (TerrainSurface ter in m.TerrainSurfaces)
                    {
                        if (ter.DTM != null)
                        {
                            return ter.DTM;
                        }
                    }
                }
            }

            // 从参照文件中找
            var dgnAttachments = Session.Instance.GetActiveDgnModelRef().GetDgnAttachments();
            // Then the attachments of the active model ref are searched in order; the first
            // non-null DTM wins.
            foreach (var attachment in dgnAttachments)
            {
                cs = new ConsensusConnection(attachment.GetDgnModel());
                if (cs != null)
                {
                    GeometricModel m = cs.GetActiveGeometricModel();
                    if (m != null)
                    {
                        foreach (TerrainSurface ter in m.TerrainSurfaces)
                        {
                            if (ter.DTM != null)
                            {
                                return ter.DTM;
                            }
                        }
                    }
                }
            }

            // Null when no terrain is found anywhere.
            return null;
        }

        /// <summary>
        /// 获取dtmID.
        /// </summary>
        /// <param name="dtmEle">Dtmelement.</param>
        /// <returns>返回dtmID.</returns>
        public static int GetDTMID(DTMElement dtmEle)
        {
            if (dtmEle == null)
            {
                return 0;
            }

            // Narrowed to int in the same way as GetAlignmentID.
            return (int)(long)dtmEle.ElementId;
        }

        /// <summary>
        /// 根据dtmID, 获取dtm.
        /// </summary>
        /// <param name="dtmID">传入测定ID.</param>
        /// <returns>返回DTM.</returns>
        public static DTMElement GetDTMFromID(int dtmID)
        {
            // The int id is widened to ulong for the ElementId.
            ulong dtmIdTemp = (ulong)dtmID;
            ElementId elementId = new ElementId(ref dtmIdTemp);

            // Lookup order: the 3D model, then each loaded attachment of the active model ref.
            var ele = GeometryHelper.DgnModel3d.FindElementById(elementId);
            if (ele == null)
            {
                DgnModelRef dgnModelRef = Session.Instance.GetActiveDgnModelRef();
                var dgnAttachments = dgnModelRef.GetDgnAttachments();
                foreach (var attachment in dgnAttachments)
                {
                    var attachedModel = attachment.GetDgnModel();
                    if (attachedModel != null)
                    {
                        ele = attachedModel.FindElementById(elementId);
                        if (ele != null)
                        {
                            break;
                        }
                    }
                }

                if (ele == null)
                {
                    return null;
                }
            }

            // An element that exists but is not a DTMElement gives null.
            if (!(ele is DTMElement))
            {
                return null;
            }

            return ele as DTMElement;
        }

        /// <summary>
        /// 获取次级SubgradeBaseEntity.
        /// </summary>
        /// <param name="subgradeName">子线名称.</param>
        /// <param name="el">element.</param>
        public static SubgradeBaseEntity GetSecBasicParam(RoadSubgradName subgradeName, Element el)
        {
            // Maps each part type to the EC parameter class stored on its element, and reads that
            // object from el.
            switch (subgradeName)
            {
                case RoadSubgradName.SlopeDrainDitch:
                    return ECClassHandler.GetMainInfoObject<SlopeDrainDitchParameter>(el);
                case RoadSubgradName.StationSideDitch:
                    return ECClassHandler.GetMainInfoObject<StationSideDitchParameter>(el);
                case RoadSubgradName.StationDrainageDitch:
                    return ECClassHandler.GetMainInfoObject<StationDrainageDitchParameter>(el);
                case RoadSubgradName.StationMidDitch:
                    return ECClassHandler.GetMainInfoObject<StationMidDitchParameter>(el);
                case RoadSubgradName.StationPlatform:
                    return ECClassHandler.GetMainInfoObject<StationPlatformParam>(el);
                case RoadSubgradName.StationBedSurface:
                    return ECClassHandler.GetMainInfoObject<StationBedSurfaceParameter>(el);
                case RoadSubgradName.LoadBase:
                    return ECClassHandler.GetMainInfoObject<BedSurfaceParameter>(el);
                case RoadSubgradName.DrainageDitch:
                    return ECClassHandler.GetMainInfoObject<DrainageDitchParameter>(el);
                case RoadSubgradName.SideDitch:
                    return ECClassHandler.GetMainInfoObject<SiderDitchParamter>(el);
                case RoadSubgradName.BalanceJoistRetainWall:
                    return ECClassHandler.GetMainInfoObject<BalanceJoistRetainWallParameter>(el);
                case RoadSubgradName.BalanceWeightRetainWall:
                    return ECClassHandler.GetMainInfoObject<BalanceWeightRetainWallParameter>(el);
                case RoadSubgradName.CuttingPileBoardWall:
                    return ECClassHandler.GetMainInfoObject<CuttingPileBoardWallParameter>(el);
                case RoadSubgradName.CuttingTPileBoardWall:
                    return ECClassHandler.GetMainInfoObject<CuttingTPileBoardWallParamter>(el);
                case RoadSubgradName.CompositeFoundation:
                    return ECClassHandler.GetMainInfoObject<CompositeFoundationParamter>(el);
                case RoadSubgradName.GravityCuttingRetainWall:
                    return ECClassHandler.GetMainInfoObject<GravityCuttingRetainWallParameter>(el);
                case RoadSubgradName.GravityShoulderRetainingWall:
                    return ECClassHandler.GetMainInfoObject<GravityShoulderRetainingWallParamter>(el);
                case RoadSubgradName.PileCuttingRetainingWall:
                    return ECClassHandler.GetMainInfoObject<PileCuttingRetainingWallParamter>(el);
                case RoadSubgradName.PileSoilNailingWall:
                    return ECClassHandler.GetMainInfoObject<PileSoilNailingWallParamter>(el);
                case RoadSubgradName.ProtectionWall:
                    return ECClassHandler.GetMainInfoObject<ProtectionWallParamter>(el);
                case RoadSubgradName.ShouderPileBoardWall:
                    return ECClassHandler.GetMainInfoObject<ShouderPileBoardWallParamter>(el);
                case RoadSubgradName.ShoulderCutting:
                    return ECClassHandler.GetMainInfoObject<ShoulderCuttingParamter>(el);
                case RoadSubgradName.ShoulderTPileBoardWall:
                    return ECClassHandler.GetMainInfoObject<ShoulderTPileBoardWallParamter>(el);
                case RoadSubgradName.TuDingQiang:
                    return ECClassHandler.GetMainInfoObject<TuDingQiangParamter>(el);
                case RoadSubgradName.BankArchCutWaterSlope:
                    return ECClassHandler.GetMainInfoObject<BankArchCutWaterSlopeParameter>(el);
                case RoadSubgradName.EnbankmentHumanWaterInterceptFramework:
                    return ECClassHandler.GetMainInfoObject<EnbankmentHumanWaterInterceptFrameworkParamter>(el);
                case RoadSubgradName.BankHollowBrickSlope:
                    return ECClassHandler.GetMainInfoObject<BankHollowBrickSlopeParamter>(el);
                case RoadSubgradName.FoundationEmbankmentStone:
                    return ECClassHandler.GetMainInfoObject<FoundationEmbankmentStoneParamter>(el);
                case RoadSubgradName.CuttingSlopePlatform:
                    return ECClassHandler.GetMainInfoObject<CuttingSlopePlatformParamter>(el);
                case RoadSubgradName.EmbankmentSlopePlateform:
                    return ECClassHandler.GetMainInfoObject<EmbankmentSlopePlateformParamter>(el);
                case RoadSubgradName.CuttingSlope:
                    return ECClassHandler.GetMainInfoObject<CuttingSlopeParamter>(el);
                case RoadSubgradName.EmbankmentSlope:
                    return ECClassHandler.GetMainInfoObject<EmbankmentSlopeParamter>(el);
                case RoadSubgradName.CornerGuardWall:
                    return ECClassHandler.GetMainInfoObject<CornerGuardWallParameter>(el);
                case RoadSubgradName.SquareSlope:
                    return ECClassHandler.GetMainInfoObject<SquareSlopeParameter>(el);
                case RoadSubgradName.FrameBeam:
                    return ECClassHandler.GetMainInfoObject<FrameBeamParameter>(el);
                case RoadSubgradName.BlindDitch:
                    return ECClassHandler.GetMainInfoObject<BlindDitchParameter>(el);
                case RoadSubgradName.Geogrid:
                    return ECClassHandler.GetMainInfoObject<GeogridParameter>(el);
                // Ground and MeshSlpoe are both read as GroundCutAndFillParamter.
                case RoadSubgradName.Ground:
                case RoadSubgradName.MeshSlpoe:
                    return ECClassHandler.GetMainInfoObject<GroundCutAndFillParamter>(el);
                // AntiScour and Asphalt are read as the base SubgradeBaseEntity.
                case RoadSubgradName.AntiScour:
                case RoadSubgradName.Asphalt:
                    return ECClassHandler.GetMainInfoObject<SubgradeBaseEntity>(el);
                case RoadSubgradName.Platform:
                    return ECClassHandler.GetMainInfoObject<PlatformParameter>(el);
                case RoadSubgradName.GravityJoistRetainWall:
                    return ECClassHandler.GetMainInfoObject<GravityJoistRetainWallParameter>(el);
                // Types not listed, including the -1 "no type" value from GetEnum, give null.
                default:
                    return null;
            }
        }

        /// <summary>
        /// 获取一张图下指定图层名称的元素集合.此方法不能获取到cell元素里面子线的图层。适合图层全为子线的情况。Creec工程专用.
        /// </summary>
        /// <param name="levelName">图层名称.</param>
        /// <param name="model">DgnModel.</param>
        /// <returns>返回元素集合.</returns>
        public static List<Element> GetAllElementsFromLayerNameByCSharp(string levelName, DgnModel model)
        {
            // Only the model's own elements are walked; attachments are not searched.
            ModelElementsEnumerator enume = model.GetElements().GetEnumerator();
            Element el = null;
            List<Element> elesAll = new List<Element>();
            // The level is resolved by name through LevelUtil.
            Level myLevelObject = LevelUtil.GetOrCreateLevel(levelName);
            while (enume.MoveNext())
            {
                el = enume.Current;
                // A cell is kept, as its header element, when any direct child is on the level.
                // The break adds it once.
                if (el is CellHeaderElement)
                {
                    List<Element> listT = GetChildrenFromCell(el as CellHeaderElement);
                    for (int i = 0; i < listT.Count; i++)
                    {
                        if (listT[i].LevelId == (LevelId)myLevelObject.ID)
                        {
                            elesAll.Add(el);
                            break;
                        }
                    }
                }
                else
                {
                    // Any other element is kept when its own level matches.
                    if (el.LevelId == (LevelId)myLevelObject.ID)
                    {
                        elesAll.Add(el);
                    }
                }
            }

            return elesAll;
        }

        /// <summary>
        /// 获取指定图层名称并且在指定model下的线元素.可获取模型下cell里面子线的元素.源方法.
        /// </summary>
        /// <param name="levelName">图层名.</param>
        /// <returns>返回元素集合.</returns>
        public static List<Element> GetAllElementsFromLayerName(string levelName)
        {
            // 获取工程制单位的分级级别.
            Level myLevelObject = LevelUtil.GetOrCreateLevel(levelName);
            // COM scan criteria limited to this single level.
            ElementScanCriteria scanCriteria = new ElementScanCriteriaClass();
            scanCriteria.ExcludeAllLevels();
            scanCriteria.IncludeLevel(myLevelObject);
            // The active design file is read through the COM application object.
            var design = GeneralUtil.ComApp.ActiveDesignFile;

            List<Element> allEles = new List<Element>();

            // Every model of the design file is scanned.
            foreach (var item in design.Models)
            {
                ModelReference modelRef = item as ModelReference;
                var elementInModel = modelRef.Scan(scanCriteria).BuildArrayFromContents();
                foreach (Bentley.Interop.MicroStationDGN.Element comElement in elementInModel)
                {
                    // Each COM element id is narrowed to int and resolved in
                    // GeometryHelper.DgnModel3d. Ids with no element there are dropped.
                    Element element = getElementFromID((int)comElement.ID);
                    if (element != null)
                    {
                        allEles.Add(element);
                    }
                }
            }

            return allEles;
        }

        /// <summary>
        /// 获取指定图层名称并且在指定model下的线元素.可获取模型下cell里面子线的元素.
        /// </summary>
        /// <param name="levelName">图层名.</param>
        /// <param name="model">DgnModel.</param>
        /// <returns>返回元素集合.</returns>
        public static List<Element> GetAllElementsFromLayerName(string levelName, DgnModel model)
        {
            // 获取工程制单位的分级级别.
            Level myLevelObject = LevelUtil.GetOrCreateLevel(levelName);
            // Same level-limited scan as the one-argument overload.
            ElementScanCriteria scanCriteria = new ElementScanCriteriaClass();
            scanCriteria.ExcludeAllLevels();
            scanCriteria.IncludeLevel(myLevelObject);
            var design = GeneralUtil.ComApp.ActiveDesignFile;

            List<Element> allEles = new List<Element>();

            foreach (var item in design.Models)
            {
                ModelReference modelRef = item as ModelReference;
                var elementInModel = modelRef.Scan(scanCriteria).BuildArrayFromContents();
                foreach (Bentley.Interop.MicroStationDGN.Element comElement in elementInModel)
                {
                    // Here each id is resolved in the given model instead of the 3D model.
                    Element element = getElementFromID((int)comElement.ID, model);
                    if (element != null)
                    {
                        allEles.Add(element);
                    }
                }
            }

            return allEles;
        }

        /// <summary>
        /// 获取在指定图层的子线.
        /// </summary>
        /// <param name="projectName">子线类型.</param>
        /// <param name="levelName">图层名.</param>
        /// <returns>元素集合.</returns>
        public static List<Element> GetAllElementsFromLayer(RoadSubgradName projectName, string levelName = "subgrade")
        {
            List<Element> elements = new List<Element>();
            // Elements on the level are filtered by their part type.
            foreach (var element in GetAllElementsFromLayerName(levelName))
            {
                string typeName;
                RoadSubgradName pName;
                // Only elements whose part type resolves to projectName are kept; cells with
                // unknown names report success with no type (-1).
                bool bo = BELLEROUtil.GetEnum(element, out pName, out typeName);
                // Kept only when GetEnum succeeds and the resolved type equals projectName.
                if (bo && pName == projectName)
                {
                    elements.Add(element);
                }
            }

            return elements;
        }

        /// <summary>
        /// 获取在指定范围内和图层和指定子线的子线。
        /// </summary>
        /// <param name="projectName">子线类型.</param>
        /// <param name="stations">传入桩号集合.</param>
        /// <param name="levelName">图层名.</param>
        /// <returns>元素集合.</returns>
        public static List<Element> GetAllElementsBetweenStations(RoadSubgradName projectName, List<double> stations, string levelName = "subgrade")
        {
            List<Element> elements = new List<Element>();
            foreach (var element in GetAllElementsFromLayer(projectName, levelName))
            {
                // An element whose parameters cannot be read is skipped.
                SubgradeBaseEntity railP = GetRailParamFromElement(element);
                // Elements with no stations also cannot be placed in a range and are skipped.
                if (railP == null || railP.Stations.Count == 0)
                {
                    continue;
                }

                // Kept only when the element's whole station span lies inside the range from the
                // first to the last of stations, which must be sorted and non-empty. With stations
                // [100, 300], spans 120–280 are kept and 90–200 are dropped.
                if (stations.First() <= railP.Stations.First() && stations.Last() >= railP.Stations.Last())
                {
                    elements.Add(element);
                }
            }

            return elements;
        }

        /// <summary>
        /// 根据子线获取它的基本数据SubgradeBaseEntity.
        /// </summary>
        /// <param name="ele">子线.</param>
        public static SubgradeBaseEntity GetRailParamFromElement(Element ele)
        {
            string nodeName = string.Empty;
            RoadSubgradName subgradeName;
            // GetEnum may succeed with the -1 type; GetSecBasicParam then returns null.
            if (GetEnum(ele, out subgradeName, out nodeName))
            {
                return GetSecBasicParam(subgradeName, ele);
            }

            return null;
        }

        /// <summary>
        /// 获取剪枝后的道路路段.
        /// </summary>
        /// <param name="stations">输入全部的道路路段.</param>
        /// <param name="secStations">剪枝规则.</param>
        /// <param name="minDis">最小步长.</param>
        /// <returns>返回剪枝啊的道路路段.</returns>
        public static List<double> GetSelectRoadStations(List<double> stations, List<double> secStations, int minDis = 5)
        {
            // Empty input is returned as the same list.
            if (stations.Count == 0)
            {
                return stations;
            }

            // Sorts the caller's list in place.
            stations.Sort();
            List<double> inrangeStation = new List<double>();
            // Keeps section stations that lie between the first and last station, with a tolerance
            // of 1e-5.
            foreach (var sec in secStations)
            {
                if ((sec >= stations[0] - 0.00001) && (sec <= stations[stations.Count - 1] + 0.00001))
                {
                    inrangeStation.Add(sec);
                }
            }

            if (inrangeStation.Count > 0)
            {
                // The first station is prepended when the nearest kept section station is more
                // than 0.1 away.
                if (Math.Abs(inrangeStation[0] - stations[0]) > 0.1)
                {
                    inrangeStation.Insert(0, stations[0]);
                }

                // Likewise the last station is appended when it is more than 0.1 beyond the last
                // kept one.
                if (Math.Abs(inrangeStation.Last() - stations.Last()) > 0.1)
                {
                    inrangeStation.Add(stations.Last());
                }
            }
            else
            {
                // With no section station in range, only the two end stations remain.
                inrangeStation.Insert(0, stations[0]);
                inrangeStation.Add(stations.Last());
            }

            // From here stations refers to the new list; the caller's list has only been sorted.
            stations = inrangeStation;
            stations.Sort();

            // More than two stations are returned as they are, with no extra points.
            if (stations.Count > 2)
            {
                return stations;
            }

            // With two stations (or fewer), points are added every minDis. Example: [100, 117]
            // with minDis 5 gives 100, 105, 110, 115, 117.
            var newSecStations = new List<double>();
            for (int i = 0; i < stations.Count; i++)
            {
                if (i == stations.Count - 1)
                {
                    newSecStations.Add(stations[i]);
                }
                else
                {
                    // 中桩
                    newSecStations.Add(stations[i]);
                    // A gap shorter than minDis gets no extra points. j is an int, so steps are
                    // whole multiples of minDis from stations[i].
                    double d = stations[i + 1] - stations[i];
                    if (d >= minDis)
                    {
                        for (int j = minDis; j < d; j = j + minDis)
                        {
                            newSecStations.Add(stations[i] + j);
                        }
                    }
                }
            }

            // Sorting keeps the result ascending for callers.
            newSecStations.Sort();

            return newSecStations;
        }

        /// <summary>
        /// 获取一个断面路段对于的SubGradeSecParam.
        /// </summary>
        /// <param name="secEle">传入的断面Element.</param>
        /// <param name="generalElement">名称组的Element.</param>
        /// <returns>注意generalElement 不能进行删除.</returns>
        public static SubGradeSec GetSubGradeSecParam(Element secEle, out Element generalElement)
        {
            // generalElement is always assigned, null on every failure path.
            if (secEle == null)
            {
                generalElement = null;
                return null;
            }

            // The named groups of the 3D model are searched.
            NamedGroupCollection namedgroup = new NamedGroupCollection(GeometryHelper.DgnModel3d);
            // All named groups that contain the section element.
            Element[] elements = NamedGroup.GetGroupsContaining(secEle);
            // An element in no named group gives null.
            if (elements.Length == 0)
            {
                generalElement = null;
                return null;
            }

            // 这个注意，现在这么取值，不能用堆栈方式取
            NamedGroup m_group = namedgroup.FindByElementId(elements[0].ElementId);
            // The group's host element carries the SubGradeSec EC object; callers get it back
            // through generalElement.
            generalElement = m_group.GetElement();

            // 注意获取方式
            return ECClassHandler.GetMainInfoObject<SubGradeSec>(generalElement);
        }

        /// <summary>
        /// 根据名称配对生成SubGradeSecParam.
        /// </summary>
        /// <param name="param">输入SubGradeSec.</param>
        /// <param name="disalong">里程.</param>
        /// <param name="secParam">输出的断面类型.</param>
        /// <param name="groupIndex">返回配对项.</param>
        /// <param name="mustFind">是否必须找到.</param>
        /// <returns>返回Element.</returns>
        public static CellHeaderElement GetCellElementFromNameGroup(SubGradeSec param, double disalong, out SecSectionParam secParam, out int groupIndex, bool mustFind = false)
        {
            // All outputs are set on each exit path: -1 and null on failure.
            if (param == null)
            {
                groupIndex = -1;
                secParam = null;
                return null;
            }

            // Index of the first station within 0.1 of disalong. For example, stations [0, 20, 40]
            // with disalong 20.05 give 1.
            groupIndex = param.Stations.FindIndex(delegate (double s) { return Math.Abs(s - disalong) < 0.1; });
            if (groupIndex == -1)
            {
                // With mustFind the nearest station is used instead of failing.
                if (mustFind)
                {
                    List<double> dises = new List<double>();
                    foreach (var stationTemp in param.Stations)
                    {
                        double dis = Math.Abs(stationTemp - disalong);
                        dises.Add(dis);
                    }

                    // Matches the minimum distance exactly; the first of tied stations wins, so 10
                    // between 0 and 20 picks index 0.
                    groupIndex = param.Stations.FindIndex(delegate (double s) { return Math.Abs(s - disalong) == dises.Min(); });
                }
                else
                {
                    secParam = null;
                    return null;
                }
            }

            // Stations, SecEleIDs and SecParams are parallel lists, so one index serves all three.
            Element el = getElementFromID(param.SecEleIDs[groupIndex]);
            // Null when the stored id does not resolve to a cell.
            CellHeaderElement cell = el as CellHeaderElement;

            // The section parameters at the same index.
            secParam = param.SecParams[groupIndex];

            // 里面不允许进行删除工作
            return cell;
        }

        /// <summary>
        /// GetSecStation.
        /// </summary>
        /// <param name="jointLineParam">jointLineParam.</param>
        /// <param name="stations">stations.</param>
        /// <param name="isModify">isModify.</param>
        /// <returns>returms.</returns>
        public static List<double> GetSecStation(JointLineParam jointLineParam, List<double> stations, bool isModify)
        {
            // The caller's list is sorted in place.
            stations.Sort();

            ////筛选出用户确定过的断面里程
            List<double> newTempStations = new List<double>();

            //// 这里是包含关系
            List<double> secStationsTemp = new List<double>();
            // When set, this refers to the joint line's own list, not a copy.
            if (jointLineParam.secStations != null && jointLineParam.secStations.Count > 0)
            {
                secStationsTemp = jointLineParam.secStations;
            }

            // In modify mode only the stored section stations are used to pick stations.
            if (isModify)
            {
                newTempStations = GetSelectRoadStations(stations, secStationsTemp);
            }
            else
            {
                // Fewer than two stations give an empty list.
                if (stations.Count < 2)
                {
                    return newTempStations;
                }

                // Two stations are the start and end of the range; section stations are built
                // between them.
                if (stations.Count == 2)
                {
                    if ((jointLineParam.secStations == null || jointLineParam.secStations.Count == 0))
                    {
                        // No alignment: one point every 5 units from the start, plus the end. [0,
                        // 12] gives 0, 5, 10, 12; [0, 10] gives 0, 5, 10.
                        if (jointLineParam.AlignmentID == 0)
                        {
                            for (double i = stations[0]; i < stations[1]; i += 5.0)
                            {
                                newTempStations.Add(i);
                            }

                            newTempStations.Add(stations[1]);
                        }
                        else
                        {
                            // Section stations come from the SubGradeSec stored on the alignment
                            // element; a missing alignment has none.
                            var sec = ECClassHandler.GetMainInfoObject<SubGradeSec>(GetAlignmentFromID(jointLineParam.AlignmentID)?.Element);
                            // Stays empty when the alignment has no SubGradeSec.
                            List<double> sectionStations = new List<double>();
                            if (sec != null)
                            {
                                // First the alignment's section stations are clipped to the range.
                                sectionStations = GetSelectRoadStations(stations, sec.Stations);
                            }

                            // The second call adds the ends, or fills in points every 5 units when
                            // nothing lies in range.
                            newTempStations = GetSelectRoadStations(stations, sectionStations);
                        }
                    }
                    else
                    {
                        // The joint line's own section stations decide which stations are kept.
                        newTempStations = GetSelectRoadStations(stations, jointLineParam.secStations);
                    }
                }
                else
                {
                    // More than two stations are used as given, in sorted order.
                    newTempStations = stations;
                }
            }

            return newTempStations;
        }

        /// <summary>
        /// 获取线路上的连续点和该点所在线路的法线方向和切线方向.
        /// 决定了method里的试探线要到有地面线的方法（相交）否则法向还是无法取值
        /// </summary>
        /// <param name="param">传入SubgradeBaseEntity.</param>
        /// <param name="pts">去线路上的点集合.</param>
        /// <param name="lr">左右侧.</param>
        /// <param name="m_aligment">传入线路.</param>
        public static void GetRailWayParam(SubgradeBaseEntity param, List<DPoint3d> pts, int lr, Alignment m_aligment)
        {
            // lr selects which side the normals face: 0 gives the left-hand normal, any other
            // value the right.
            param.lr = lr; // Set Left Right
            param.jx_ps = pts;
            // pts must hold at least one point. With only one, Normalvec stays empty and the Last
            // call below throws.
            DPoint3d secpt0 = pts[0];
            param.Normalvec.Clear();

            for (int i = 0; i < pts.Count - 1; i++)
            {
                // Segment direction in plan, as Z is zeroed before normalising.
                DVector3d vec2 = pts[i + 1] - pts[i];
                vec2.Z = 0;
                vec2.TryNormalize(out vec2);
                DVector3d vec1;
                // Example: direction (1,0,0) gives (0,1,0) for lr 0 (UnitZ × dir) and (0,-1,0)
                // otherwise (dir × UnitZ).
                if (lr == 0)
                {
                    vec1 = DVector3d.UnitZ.CrossProduct(vec2);
                }
                else
                {
                    vec1 = vec2.CrossProduct(DVector3d.UnitZ);
                }

                // Vectors are stored as points in Normalvec.
                param.Normalvec.Add((DPoint3d)vec1);
            }

            // The last segment's normal is repeated, so there is one normal per point.
            param.Normalvec.Add(param.Normalvec.Last());
            param.Stations.Clear();

            // Stations are recomputed from the points by projecting them onto the alignment.
            foreach (var pt in pts)
            {
                double s1 = m_aligment.LinearGeometry.ProjectPointOnPerpendicular(pt).DistanceAlong;
                param.Stations.Add(s1);
            }
        }

        /// <summary>
        /// 生成右侧 左侧线路上中间点，基于已有的道路边坡线.
        /// </summary>
        /// <param name="param">SubgradeBaseEntity.</param>
        /// <param name="m_aligment">道路中心线.</param>
        /// <param name="lineStr">坡脚线.</param>
        /// <returns>返回线路点.</returns>
        public static bool GetJxpsVec(SubgradeBaseEntity param, Alignment m_aligment, LineStringElement lineStr)
        {
            List<DPoint3d> pts = new List<DPoint3d>();
            // Each stored station is turned into a point on the slope line.
            foreach (double dis in param.Stations)
            { // 路基边坡点二维集合
                DPoint3d pt = GetLine3dPt(m_aligment, lineStr, dis);
                pts.Add(pt);
            }

            // Compares the plan chord between the first and last points with the station span.
            var dis1 = pts.Last().DistanceXY(pts.First());
            var dis0 = param.Stations.Last() - param.Stations.First();

            // Station数据错误导致 单位不统一
            // 会影响线路计算，中间有35米，实际计算 550的情况，单位不对
            if (Math.Abs(dis1 - dis0) > 50)
            {
                // Example: a span of 35 against a chord of 550 differs by 515, more than 50. The
                // existing points are kept, their normals and stations rebuilt, and false is
                // returned.
                GetRailWayParam(param, param.jx_ps, param.lr, m_aligment);
                return false;
            }

            // Points are replaced only when the check passes.
            param.jx_ps = pts;

            // 法向量和切向量所在的线必须确保相交,线路边坡线和边坡点对应起来
            param.Normalvec.Clear();
            // Normals and tangents are rebuilt so there is one pair per point.
            param.Tangentvec.Clear();
            foreach (DPoint3d pt in param.jx_ps)
            {
                // Without an alignment, each point is converted back to UOR and projected onto the
                // line element.
                if (m_aligment == null)
                {
                    // ASphalt和筑路材料的情况
                    var dfPoint = LinearElement.CreateFromCurveVector(CurvePathQuery.ElementToCurveVector(lineStr), true).ProjectPointOnPerpendicular(GetUORPoint(pt));

                    // Both vectors come from the foot point on the line and are stored as points.
                    param.Normalvec.Add((DPoint3d)dfPoint.NormalVector);
                    param.Tangentvec.Add((DPoint3d)dfPoint.TangentVector);
                }
                else
                {
                    // With an alignment, the vectors come from the foot point on the alignment.
                    var dfPoint = m_aligment.LinearGeometry.ProjectPointOnPerpendicular(pt);
                    param.Normalvec.Add((DPoint3d)dfPoint.NormalVector);
                    param.Tangentvec.Add((DPoint3d)dfPoint.TangentVector);
                }
            }

            return true;
        }

        /// <summary>
        /// 生成右侧 左侧线路上中间点.
        /// </summary>
        /// <param name="param">SubgradeBaseEntity.</param>
        /// <param name="m_aligment">Alignment.</param>
        public static void GetJxpsVec(SubgradeBaseEntity param, Alignment m_aligment)
        {
            // DVector3d 法向量 ，Asphalt 单线路切分 法向量存储点，其他的存储向量
            // 都用真实值Z
            List<DPoint3d> pts = new List<DPoint3d>();
            // The three lists are filled in step, one entry per station.
            List<DPoint3d> normalVecs = new List<DPoint3d>();
            List<DPoint3d> tanVecs = new List<DPoint3d>();
            foreach (double dis in param.Stations)
            { // 路基边坡点二维集合
                // Centreline point at zero offset at the station.
                var lp = m_aligment.LinearGeometry.GetPointAtDistanceOffset(dis, 0);
                DPoint3d pt = lp.Coordinates;
                // Z comes from the active profile at the same station.
                pt.Z = m_aligment.ActiveProfile.ProfileGeometry.GetYAtX(dis);
                pts.Add(pt);
                normalVecs.Add((DPoint3d)lp.NormalVector);
                tanVecs.Add((DPoint3d)lp.TangentVector);
            }

            // New lists replace the old ones rather than being filled in place.
            param.jx_ps = pts;
            param.Normalvec = normalVecs;
            param.Tangentvec = tanVecs;
        }

        /// <summary>
        /// 生成右侧 左侧线路上中间点.
        /// </summary>
        /// <param name="param">SubgradeBaseEntity.</param>
        /// <param name="m_aligment">Alignment.</param>
        /// <param name="al">Alignment.</param>
        public static void GetJxpsVec2(SubgradeBaseEntity param, Alignment m_aligment, Alignment al)
        {
            // The side alignment's 3D geometry; only line-string primitives contribute points.
            CurveVector curveVector = al.ActiveLinearEntity3d.Geometry;
            List<DPoint3d> pts = new List<DPoint3d>();
            foreach (var curvePrimitive in curveVector)
            {
                if (curvePrimitive.GetCurvePrimitiveType() == CurvePrimitive.CurvePrimitiveType.LineString)
                {
                    curvePrimitive.TryGetLineString(pts);
                }
            }

            // A temporary line string is built in the 3D model from those points.
            LineStringElement l1 = new LineStringElement(GeometryHelper.DgnModel3d, null, pts.ToArray());

            // 区分 m_aligment和al
            GetJxpsVec(param, m_aligment, l1);
        }

        /// <summary>
        /// 生成右侧 左侧线路上中间点.
        /// </summary>
        /// <param name="param">SubgradeBaseEntity.</param>
        /// <param name="m_aligment">Alignment.</param>
        /// <param name="al">Alignment.</param>
        public static void GetJxpsVec(SubgradeBaseEntity param, Alignment m_aligment, Alignment al)
        {
            // DVector3d 法向量 ， Asphalt 单线路切分 法向量存储点，其他的存储向量
            // 都用真实值Z
            List<DPoint3d> pts = new List<DPoint3d>();
            List<DPoint3d> normalVecs = new List<DPoint3d>();
            List<DPoint3d> tanVecs = new List<DPoint3d>();
            foreach (double dis in param.Stations)
            { // 路基边坡点二维集合
                // Centreline point at the station.
                DPoint3d pt = m_aligment.LinearGeometry.GetPointAtDistanceOffset(dis, 0).Coordinates;
                // Foot of that point on the side alignment al.
                DPoint3d jx = al.LinearGeometry.ProjectPointOnPerpendicular(pt).Coordinates;
                // Elevation is read on the side alignment's profile at its own station.
                jx.Z = al.ActiveProfile.ProfileGeometry.GetYAtX(al.LinearGeometry.ProjectPointOnPerpendicular(jx).DistanceAlong);
                // Every point comes from al, not from the centreline.
                pts.Add(jx);

                // Normal and tangent are taken at the point's foot on the centreline.
                var fp = m_aligment.LinearGeometry.ProjectPointOnPerpendicular(jx);
                normalVecs.Add((DPoint3d)fp.NormalVector);
                tanVecs.Add((DPoint3d)fp.TangentVector);
            }

            param.jx_ps = pts;
            param.Normalvec = normalVecs;
            param.Tangentvec = tanVecs;
        }

        /// <summary>
        /// 生成右侧 左侧线路上中间点(只用于匝道).
        /// </summary>
        /// <param name="param">SubgradeBaseEntity.</param>
        /// <param name="m_aligment">Alignment.</param>
        /// <param name="al">Alignment.</param>
        public static void GetJxpsVec3(SubgradeBaseEntity param, Alignment m_aligment, Alignment al)
        {
            // DVector3d 法向量 ， Asphalt 单线路切分 法向量存储点，其他的存储向量
            // 都用真实值Z
            List<DPoint3d> pts = new List<DPoint3d>();
            // One point, normal and tangent per station, in step.
            List<DPoint3d> normalVecs = new List<DPoint3d>();
            List<DPoint3d> tanVecs = new List<DPoint3d>();
            foreach (double dis in param.Stations)
            {
                DPoint3d jxpoint0;

                // 路基边坡点二维集合
                DPoint3d pt = m_aligment.LinearGeometry.GetPointAtDistanceOffset(dis, -100).Coordinates;
                // A 200-unit cross-section line from offset -100 to +100 at the station.
                DPoint3d pt1 = m_aligment.LinearGeometry.GetPointAtDistanceOffset(dis, 100).Coordinates;
                // Exactly one crossing with the ramp gives the point; otherwise the fallback below
                // is used.
                var res = Getjx_ps(pt, pt1, al.LinearGeometry, out jxpoint0);
                if (!res)
                {
                    // Fallback: foot of the centreline point on the ramp.
                    DPoint3d ptTag = m_aligment.LinearGeometry.GetPointAtDistanceOffset(dis, 0).Coordinates;
                    jxpoint0 = al.LinearGeometry.ProjectPointOnPerpendicular(ptTag).Coordinates;
                    // In the fallback, as in the crossing case, the profile is read at the ramp's
                    // own station.
                    jxpoint0.Z = al.ActiveProfile.ProfileGeometry.GetYAtX(al.LinearGeometry.ProjectPointOnPerpendicular(ptTag).DistanceAlong);
                }
                else
                {
                    // The crossing's station on the ramp sets its elevation.
                    var jxdis = al.LinearGeometry.ProjectPointOnPerpendicular(jxpoint0).DistanceAlong;
                    jxpoint0.Z = al.ActiveProfile.ProfileGeometry.GetYAtX(jxdis);
                }

                // Vectors are taken at the point's foot on the centreline.
                var tag = m_aligment.LinearGeometry.ProjectPointOnPerpendicular(jxpoint0);
                normalVecs.Add((DPoint3d)tag.NormalVector);
                tanVecs.Add((DPoint3d)tag.TangentVector);
                pts.Add(jxpoint0);
            }

            param.jx_ps = pts;
            param.Normalvec = normalVecs;
            param.Tangentvec = tanVecs;
        }
        #region 切分道路舍取问题

        /// <summary>
        /// Same per-station point as GetJxpsVec3, for a single station.
        /// </summary>
        public static DPoint3d GetJxpt(double item, Alignment m_aligment, Alignment al)
        {
            DPoint3d jxpoint0;

            // 路基边坡点二维集合
            DPoint3d pt = m_aligment.LinearGeometry.GetPointAtDistanceOffset(item, -100).Coordinates;
            // A 200-unit section line across the centreline at station item.
            DPoint3d pt1 = m_aligment.LinearGeometry.GetPointAtDistanceOffset(item, 100).Coordinates;
            // One crossing is needed; zero or several crossings use the foot point instead.
            var res = Getjx_ps(pt, pt1, al.LinearGeometry, out jxpoint0);
            if (!res)
            {
                DPoint3d ptTag = m_aligment.LinearGeometry.GetPointAtDistanceOffset(item, 0).Coordinates;
                jxpoint0 = al.LinearGeometry.ProjectPointOnPerpendicular(ptTag).Coordinates;
                jxpoint0.Z = al.ActiveProfile.ProfileGeometry.GetYAtX(al.LinearGeometry.ProjectPointOnPerpendicular(ptTag).DistanceAlong);
            }
            else
            {
                var jxdis = al.LinearGeometry.ProjectPointOnPerpendicular(jxpoint0).DistanceAlong;
                // Elevation from the ramp's profile at its own station.
                jxpoint0.Z = al.ActiveProfile.ProfileGeometry.GetYAtX(jxdis);
            }

            return jxpoint0;
        }
        #endregion
        /// <summary>
        /// 获取交点.
        /// </summary>
        /// <param name="pt">起点.</param>
        /// <param name="pt2">终点.</param>
        /// <param name="lineB">线.</param>
        /// <param name="jx_pt">交点.</param>
        /// <returns>返回bool值是否存在交点.</returns>
        public static bool Getjx_ps(DPoint3d pt, DPoint3d pt2, LinearElement lineB, out DPoint3d jx_pt)
        {
            // jx_pt is the origin whenever the method returns false.
            jx_pt = new DPoint3d();
            List<DPoint3d> jx_pt_ = new List<DPoint3d>();
            DPoint3d[] segmentPts = new DPoint3d[2];
            segmentPts[0] = pt;
            segmentPts[1] = pt2;
            // The segment is wrapped in a temporary line-string element in the 2D model, turned
            // into a LinearElement, then intersected with lineB.
            LinearIntersectionCollection intersections = LinearElement.CreateFromCurveVector(CurvePathQuery.ElementToCurveVector(new LineStringElement(GeometryHelper.DgnModel2d, null, segmentPts)), true).Intersect(lineB);
            // Exactly one intersection is required; a line that crosses the segment twice gives
            // false.
            if (intersections.Count == 1)
            {
                jx_pt_ = intersections.GetVertices().ToList();
                // The first vertex of the single intersection.
                jx_pt = jx_pt_[0];
                return true;
            }

            return false;
        }

        /// <summary>
        /// 判断一个点是否在两个点的线段上.
        /// </summary>
        /// <param name="pointA">点.</param>
        /// <param name="pt">点.</param>
        /// <param name="pt2">点.</param>
        /// <returns>返回布尔值.</returns>
        private static bool IsPointOnSegmentXY(DPoint3d pointA, DPoint3d pt, DPoint3d pt2)
        {
            // Plan distances only, so heights do not matter.
            double dis1 = pointA.DistanceXY(pt);
            double dis2 = pointA.DistanceXY(pt2);
            double dis0 = pt.DistanceXY(pt2);
            // On the segment when the detour via pointA is under 0.5. A point 0.3 off the line in
            // the middle of a long segment adds much less than that and passes.
            if (Math.Abs(dis1 + dis2 - dis0) < 0.5)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 通过元素ID, 获取参考文件中的元素并添加到选择集.
        /// </summary>
        /// <param name="EleID">元素ID.</param>
        public static void HiliteAndFitElement(ElementId EleID)
        {
            try
            {
                // Only attachments of the 2D model are searched, not the model itself.
                DgnModelRef dgnModelRef = GeometryHelper.DgnModel2d;
                var dgnAttachments = dgnModelRef.GetDgnAttachments();
                foreach (var attachment in dgnAttachments)
                {
                    DgnModel model1 = attachment.GetDgnModel();
                    if (model1 != null)
                    {
                        Element firstEle = model1.FindElementById(EleID);
                        if (firstEle != null)
                        {
                            // Every attachment that holds an element with this id adds it to the
                            // selection.
                            SelectionSetManager.AddElement(firstEle, attachment);
                        }
                    }
                }
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// 根据网格边坡和需要的最大边坡，判断是填还是挖.
        /// </summary>
        /// <param name="jointLineParam">当前线路.</param>
        /// <returns>bool值.</returns>
        public static bool JudgeFillorCut(JointLineParam jointLineParam)
        {
            int MeshId = jointLineParam.MeshSlopeID;

            // An id of 0 means no mesh slope, and the result defaults to true (fill).
            if (MeshId != 0)
            {
                Element MeshEle = getElementFromID(MeshId);
                if (MeshEle != null)
                {
                    // The ground cut-and-fill EC object decides the answer.
                    var groundParam = ECClassHandler.GetMainInfoObject<GroundCutAndFillParamter>(MeshEle);
                    // true for fill, false for cut.
                    if (groundParam.ifFill == true)
                    {
                        return true;
                    }

                    return false;
                }
            }

            // Also true when the mesh element cannot be found.
            return true;
        }

        /// <summary>
        /// 获取elmenetd的ec属性，以此来查询到哪类元素.
        /// </summary>
        /// <param name="element">element.</param>
        /// <returns>返回集合.</returns>
        public static List<string> GetPropertiesFromElement(Element element)
        {
            List<string> strs = new List<string>();
            // All EC classes on the element are searched.
            var instances = DgnECManager.Manager.GetElementProperties(element, ECQueryProcessFlags.SearchAllClasses);
            foreach (IDgnECInstance item in instances)
            {
                // Class names are returned in the order the query yields them.
                strs.Add(item.ClassDefinition.Name);
            }

            return strs;
        }

        /// <summary>
        /// 获取枚举值的描述值.
        /// </summary>
        /// <param name="enumValue">枚举值.</param>
        /// <returns>返回描述.</returns>
        public static string GetEnumDescription(Enum enumValue)
        {
            string value = enumValue.ToString();
            // The Description attribute of the enum field is read by reflection.
            object[] objs = enumValue.GetType().GetField(value).GetCustomAttributes(typeof(DescriptionAttribute), false);
            if (objs == null || objs.Length == 0)
            {
                // No attribute: the enum's name is returned.
                return value;
            }
            else
            {
                return ((DescriptionAttribute)objs[0]).Description;
            }
        }

        /// <summary>
        /// 获取DTM.
        /// </summary>
        /// <param name="jointLineParam">jointLineParam.</param>
        /// <returns>返回获取的DTM.</returns>
        public static DTM GetDtmFromLine(JointLineParam jointLineParam)
        {
            // Chain: mesh slope id → element → ground EC object → DTM id → DTM element → DTM. Any
            // missing link gives null.
            int meshSlopeId = jointLineParam.MeshSlopeID;
            if (meshSlopeId == 0)
            {
                return null;
            }

            Element ele = getElementFromID(meshSlopeId);
            if (ele == null)
            {
                return null;
            }

            // A deleted mesh element is treated as missing.
            if (ele.IsDeleted)
            {
                return null;
            }

            var groundParam = ECClassHandler.GetMainInfoObject<GroundCutAndFillParamter>(ele);
            if (groundParam == null)
            {
                return null;
            }

            // The DTM id stored on the ground object is resolved as in GetDTMFromID.
            var dtmElement = GetDTMFromID(groundParam.DTMID);
            if (dtmElement == null)
            {
                return null;
            }

            return dtmElement.GetDTM();
        }

        /// <summary>
        /// UorPerMeter.
        /// </summary>
        /// <returns>返回.</returns>
        public static double UorPerMeter()
        {
            // Read from the active model on every call, so each meter/UOR conversion follows the
            // currently active model.
            DgnModelRef activeModel = Session.Instance.GetActiveDgnModel();
            DgnModelInfo modinfo = activeModel.GetModelInfo();
            return modinfo.UorPerMeter;
        }

        /// <summary>
        /// 转化为单位米的坐标.
        /// </summary>
        /// <param name="uorpoint">dpont.</param>
        /// <returns>返回新坐标.</returns>
        public static DPoint3d GetMeterPoint(DPoint3d uorpoint)
        {
            double uorPerMeter = UorPerMeter();
            // Example: 25000 UOR with 10000 UOR per metre gives 2.5 m on each axis.
            return DPoint3d.FromXYZ(uorpoint.X / uorPerMeter, uorpoint.Y / uorPerMeter, uorpoint.Z / uorPerMeter);
        }

        /// <summary>
        /// 根据ID获取元素.
        /// </summary>
        /// <param name="intId">传入ID.</param>
        /// <returns>元素.</returns>
        public static Element getElementFromID(int intId)
        {
            // The int is widened to ulong; a negative id becomes a very large value.
            ulong intIdTempP = (ulong)intId;
            ElementId intIdP = new ElementId(ref intIdTempP);
            // Only GeometryHelper.DgnModel3d is searched.
            return GeometryHelper.DgnModel3d.FindElementById(intIdP);
        }

        public static Element getElementFromID(int intId, DgnModel model)
        {
            ulong intIdTempP = (ulong)intId;
            ElementId intIdP = new ElementId(ref intIdTempP);
            // Searches only the given model.
            return model.FindElementById(intIdP);
        }

        /// <summary>
        /// 根据ID获取元素.
        /// </summary>
        /// <param name="intId">传入ID.</param>
        /// <returns>元素.</returns>
        public static Element GetElementFromID(int intId, DgnModel model)
        {
            Element ele = null;
            // With attachments, the attachments are searched in order; otherwise only the model
            // itself.
            if (model.GetDgnAttachments().Count() != 0)
            {
                foreach (var attachment in model.GetDgnAttachments())
                {
                    // With attachments the loaded attachments are searched first, then the model
                    // itself.
                    ele = attachment.GetDgnModel()?.FindElementById((ElementId)(long)intId);
                    if (ele != null)
                    {
                        return ele;
                    }
                }
            }
            else
            {
                // No attachments: a direct lookup in the model.
                ulong intIdTempP = (ulong)intId;
                ElementId intIdP = new ElementId(ref intIdTempP);
                return model.FindElementById(intIdP);
            }
            // Fallback when no attachment holds the id.
            return model.FindElementById((ElementId)(long)intId);
        }
        /// <summary>
        /// 转化为坐标系.
        /// </summary>
        /// <param name="meterpoint">输入米坐标.</param>
        /// <returns>返回坐标系.</returns>
        public static DPoint3d GetUORPoint(DPoint3d meterpoint)
        {
            double uorPerMeter = UorPerMeter();
            // Inverse of GetMeterPoint: 2.5 m with 10000 UOR per metre gives 25000.
            return DPoint3d.FromXYZ(meterpoint.X * uorPerMeter, meterpoint.Y * uorPerMeter, meterpoint.Z * uorPerMeter);
        }

        /// <summary>
        /// 创建直线.
        /// </summary>
        /// <param name="start">一点.</param>
        /// <param name="opposite">另一点.</param>
        /// <param name="dgnModel">dgnModel.</param>
        /// <returns>直线线元素.</returns>
        public static LineElement CreateLine(DPoint3d start, DPoint3d opposite, DgnModel dgnModel)
        {
            // A null model falls back to the active model.
            if (dgnModel == null)
            {
                dgnModel = Session.Instance.GetActiveDgnModel();
            }

            DSegment3d dSegment = new DSegment3d(start, opposite);
            // The line element is created in memory for that model; nothing here adds it to the
            // file.
            return new LineElement(dgnModel, null, dSegment);
        }

        /// <summary>
        /// 创建方块.
        /// </summary>
        /// <param name="vecd"> z,x ,y(-x).</param>
        public static Element CreateBlock(List<DPoint3d> pts, double height, DVector3d vecd)
        {
            var temp3Array = pts.ToArray();
            // pts is taken as the closed outline of a shape in the 3D model.
            CurveVector profile = new ShapeElement(GeometryHelper.DgnModel3d, null, temp3Array).GetCurveVector();
            bool capped = true;
            // The extrusion vector is vecd times height, so vecd should be a unit vector for
            // height to be the true thickness: vecd (0,0,1) with height 3 extrudes 3 units up. The
            // solid is capped.
            SolidPrimitive solidPrimitive = SolidPrimitive.CreateDgnExtrusion(new DgnExtrusionDetail(profile, vecd * height, capped));
            // The solid primitive is turned into an element in the 3D model.
            var elementTemp = DraftingElementSchema.ToElement(GeometryHelper.DgnModel3d, solidPrimitive, null);

            return elementTemp;
        }

        /// <summary>
        /// 创建圆锥体.
        /// </summary>
        /// <param name="vectorX">Diameter.</param>
        /// <param name="vectorY">Height.</param>
        /// <param name="radius">double.</param>
        /// <param name="boltLength">double.</param>
        public static Element CreateCone(DPoint3d topOrigin, DVector3d vectorX, DVector3d vectorY, double radius, double boltLength)
        {
            // The axis runs from topOrigin + boltLength·vectorY to topOrigin. Both radii equal
            // radius, so the capped solid is a cylinder; vectorX and vectorX × vectorY set its
            // cross-section axes.
            SolidPrimitive solidPrimitive = SolidPrimitive.CreateDgnCone(new DgnConeDetail(DPoint3d.Add(topOrigin, vectorY, boltLength), topOrigin, vectorX.CrossProduct(vectorY), vectorX, radius, radius, true));
            var elementTemp = DraftingElementSchema.ToElement(GeometryHelper.DgnModel3d, solidPrimitive, null);

            return elementTemp;
        }

        /// <summary>
        /// 创建曲面
        /// </summary>
        /// <param name="leftSidePts">左右侧边坡点集合.</param>
        /// <param name="m_aligment">道路中线.</param>
        /// <returns>element.</returns>
        public static Element CreateSurface(Alignment m_aligment, List<List<DPoint3d>> leftSidePts)
        {
            List<CurveVector> profiles = new List<CurveVector>();
            SubgradeBaseEntity sName = new SubgradeBaseEntity();
            sName.AlignmentID = GetAlignmentID(m_aligment);
            for (int i = 0; i < leftSidePts.Count; i++)
            {
                // Each inner list is one section polygon, in UOR.
                var temp3Point = leftSidePts[i].ToArray();
                ShapeElement shapeTemp = new ShapeElement(GeometryHelper.DgnModel3d, null, temp3Point);
                // Section outlines are kept in list order; the ruled sweep joins each one to the
                // next.
                profiles.Add(shapeTemp.GetCurveVector());
                double s1 = m_aligment.LinearGeometry.ProjectPointOnPerpendicular(GetMeterPoint(temp3Point[0])).DistanceAlong;
                sName.Stations.Add(s1);
                sName.SecPts.AddRange(temp3Point);
                sName.SecEachNums.Add(temp3Point.Length);
            }

            // A capped ruled sweep through the sections.
            SolidPrimitive solidPrimitive = SolidPrimitive.CreateDgnRuledSweep(new DgnRuledSweepDetail(profiles, true));
            var elementTemp = DraftingElementSchema.ToElement(GeometryHelper.DgnModel3d, solidPrimitive, null);
            // The solid is wrapped in an orphan cell named SubgradeTop, created in memory in the
            // 3D model.
            CellHeaderElement copyElemCell = CellHeaderElement.CreateOrphanCellElement(GeometryHelper.DgnModel3d, "SubgradeTop", new List<Element>() { elementTemp });

            return copyElemCell;
        }

        /// <summary>
        /// 获取Cell下的子图元素.
        /// </summary>
        /// <param name="myCell">cellelement.</param>
        /// <returns>元素集合.</returns>
        public static List<Element> GetChildrenFromCell(CellHeaderElement myCell)
        {
            List<Element> als = new List<Element>();
            // A null cell gives an empty list.
            if (myCell == null)
            {
                return als;
            }

            // The cell is read through a cell query, which exposes its children.
            CellQuery cellQuery = myCell.AsCellQuery();
            cellQuery.IsEffectivelyLocked(true, true);
            cellQuery.ExposeChildren(ExposeChildrenReason.Count);
            var childrenColn = cellQuery.GetChildren();
            // Direct children only; nested cells are not expanded.
            foreach (var child in childrenColn)
            {
                als.Add(child);
            }

            return als;
        }

        /// <summary>
        /// 获取shareCell元素的所有子集.
        /// </summary>
        /// <param name="myCell">shareCellElement.</param>
        /// <returns>元素集合.</returns>
        public static List<Element> GetChildrenFromSharedCell(SharedCellElement myCell)
        {
            List<Element> als = new List<Element>();
            if (myCell == null)
            {
                return als;
            }

            DgnFile myFile = Session.Instance.GetActiveDgnFile();
            // The definition is looked up in the active file; null when the shared cell has none
            // there.
            SharedCellDefinitionElement shareCell = myCell.GetDefinition(myFile) as SharedCellDefinitionElement;
            if (shareCell == null)
            {
                return als;
            }

            SharedCellQuery cellQuery1 = shareCell.AsSharedCellQuery();
            cellQuery1.IsEffectivelyLocked(true, true);
            cellQuery1.ExposeChildren(ExposeChildrenReason.Count);
            var childrenColn1 = cellQuery1.GetChildren();

            var firstEleTemp = childrenColn1.ElementAt(0);
            var countTemp = childrenColn1.Count();
            DPoint3d transform_orign = DPoint3d.Zero;
            transform_orign.X = 1;
            shareCell.GetTransformOrigin(out transform_orign);
            var count = shareCell.GetChildren().Count();

            List<string> levels = new List<string>();
            foreach (var child in childrenColn1)
            {
                // Each child's level is resolved through its element properties.
                var propertiesGetter = new ElementPropertiesGetter(child);

                Level oldLevel = LevelUtil.GetLevelByLevelID((int)propertiesGetter.Level);
                // Children whose level cannot be resolved are skipped.
                if (oldLevel == null)
                {
                    continue;
                }

                levels.Add(oldLevel.Name);
                als.Add(child);
            }

            return als;
        }

        /// <summary>
        /// 设置元素是否可见.
        /// </summary>
        /// <param name="obj">传入对象.</param>
        /// <param name="propertyName">属性类型.</param>
        /// <param name="visible">传入bool值号.</param>
        public static void SetPropertyVisibility(object obj, string propertyName, bool visible)
        {
            //// Get the type of the visible attribute
            Type visibleAttrType = typeof(BrowsableAttribute);

            // Get the attributes for the property
            AttributeCollection attrs = TypeDescriptor.GetProperties(obj)[propertyName].Attributes;

            // Set the Browsable flag to visible
            visibleAttrType.GetField("browsable", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(attrs[visibleAttrType], visible);
        }

        /// <summary>
        /// 设置属性显示名称.
        /// </summary>
        /// <param name="obj">传入对象.</param>
        /// <param name="propertyName">属性类型.</param>
        /// <param name="displayName">属性名称.</param>
        public static void SetPropertyDisplayName(object obj, string propertyName, string displayName)
        {
            // The private _displayName field of the property's DisplayNameAttribute is overwritten
            // by reflection. When the property has none, the collection's indexer returns the
            // default attribute instance, and the change lands on that shared object.
            PropertyDescriptorCollection descts = TypeDescriptor.GetProperties(obj);

            // get typeof(DisplayNameAttribute) for getting default properties
            Type displayAttrType = typeof(DisplayNameAttribute);

            // Set the DisplayName to another string
            displayAttrType.GetField("_displayName", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.CreateInstance).SetValue(descts[propertyName].Attributes[displayAttrType], displayName);
        }

        /// <summary>
        /// 在线路集合中寻找最近的线路下标.
        /// </summary>
        /// <param name="stationNum">桩号.</param>
        /// <param name="stations">集合.</param>
        /// <returns>返回下表.</returns>
        public static int FindClosestIndex(double stationNum, List<double> stations)
        {
            // An exact match is taken first.
            int index = stations.FindIndex(delegate (double a) { return a == stationNum; });
            if (index == -1)
            {
                // Otherwise each absolute difference is stored at the same index.
                List<double> difs = new List<double>();
                foreach (var a in stations)
                {
                    double d = Math.Abs(a - stationNum);
                    difs.Add(d);
                }

                // The first index holding the smallest difference. Ties go to the lower index:
                // stations [10, 20] with 15 give 0.
                index = difs.FindIndex(delegate (double a) { return a == difs.Min(); });
            }

            return index;
        }

        /// <summary>
        /// 把线配对的线元素转换为xy平面为z平面.
        /// </summary>
        /// <param name="element">传入元素element.</param>
        /// <param name="vec">向量.</param>
        public static void TransformToXYplane(Element element, DVector3d vec, DPoint3d pt)
        {
            // AngleTo lies between 0 and 180 degrees with no sign.
            var angle = vec.AngleTo(DVector3d.UnitX);
            // The sign is flipped when vec points to +Y, so the Z rotation brings vec onto +X. For
            // example, vec (0,1,0) gives -90°, which turns (0,1,0) into (1,0,0).
            if (vec.Y > 0)
            {
                angle = -angle;
            }

            // The rotation is about pt, so pt stays fixed.
            var transMatrix = new TransformInfo(DTransform3d.FromMatrixAndFixedPoint(DMatrix3d.Rotation(DVector3d.UnitZ, angle), pt));
            element.ApplyTransform(transMatrix);
            // A 90° turn about X then stands the XY content up into the XZ plane.
            angle = Angle.FromDegrees(90);
            transMatrix = new TransformInfo(DTransform3d.FromMatrixAndFixedPoint(DMatrix3d.Rotation(DVector3d.UnitX, angle), pt));
            element.ApplyTransform(transMatrix);
        }

        /// <summary>
        /// 转化为剖面.
        /// </summary>
        /// <param name="element">输入元素.</param>
        /// <param name="vec">传入向量.</param>
        /// <param name="point2D">传入二维点.</param>
        public static void TransformToSection(Element element, DVector3d vec, DPoint3d point2D)
        {
            // The inverse of TransformToXYplane, in reverse order: first -90° about X, then the
            // opposite Z rotation.
            var angle = Angle.FromDegrees(90);
            var transMatrix = new TransformInfo(DTransform3d.FromMatrixAndFixedPoint(DMatrix3d.Rotation(DVector3d.UnitX, -angle), point2D));
            element.ApplyTransform(transMatrix);
            angle = vec.AngleTo(DVector3d.UnitX);
            if (vec.Y > 0)
            {
                angle = -angle;
            }

            // For vec (0,1,0) the angle is -90°, so this rotates +90°, taking +X back to +Y.
            transMatrix = new TransformInfo(DTransform3d.FromMatrixAndFixedPoint(DMatrix3d.Rotation(DVector3d.UnitZ, -angle), point2D));
            element.ApplyTransform(transMatrix);
        }

        /// <summary>
        /// 转化为剖面.
        /// </summary>
        /// <param name="pt">点.</param>
        /// <param name="vec">传入向量.</param>
        /// <param name="point2D">传入二维点.</param>
        public static bool TransformToSection(ref DPoint3d pt, DVector3d vec, DPoint3d point2D, bool toSection = true)
        {
            // A temporary two-point line from pt to the origin carries pt through the element
            // transforms, which act about the origin.
            Element element = new LineStringElement(GeometryHelper.DgnModel3d, null, new DPoint3d[] { pt, DPoint3d.Zero });
            if (toSection)
            {
                TransformToSection(element, vec, DPoint3d.Zero);
            }
            else
            {
                TransformToXYplane(element, vec, DPoint3d.Zero);
            }

            // The transformed vertices are read back by stroking the element.
            CurveVector curve = CurvePathQuery.ElementToCurveVector(element);
            List<DPoint3d> vertices = new List<DPoint3d>();
            FacetOptions options = new FacetOptions();
            options.ChordTolerance = 100;
            foreach (CurvePrimitive curv in curve.Stroke(options))
            {
                List<DPoint3d> vertexList = new List<DPoint3d>();
                curv.TryGetLineString(vertexList);
                vertices.AddRange(vertexList);
            }

            foreach (var item in vertices)
            {
                // The first vertex that is not the origin is the transformed pt. If pt is the
                // origin, the method returns false and pt is unchanged.
                if (item != DPoint3d.Zero)
                {
                    pt = item;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// 获取排水方向及水路段里程.
        /// </summary>
        /// <param name="dSecs">排水水沟值集合.</param>
        public static void GetWaterToward(ref List<DitchSec> dSecs)
        {
            // The list must be non-empty; the first and last sections always get None.
            dSecs[0].drainToward = DrainageDirection.None;
            dSecs.Last().drainToward = DrainageDirection.None;
            // Each inner section is classed by the signs of the previous and current slope rates.
            // A NaN rate matches no branch and leaves the direction unchanged.
            for (int i = 1; i < dSecs.Count - 1; i++)
            {
                // Previous rate positive: current positive gives Left, negative gives Right, zero
                // gives None.
                if (dSecs[i - 1].SlopeRate > 0)
                {
                    if (dSecs[i].SlopeRate > 0)
                    {
                        dSecs[i].drainToward = DrainageDirection.Left;
                    }
                    else if (dSecs[i].SlopeRate < 0)
                    {
                        dSecs[i].drainToward = DrainageDirection.Right;
                    }
                    else if (dSecs[i].SlopeRate == 0)
                    {
                        dSecs[i].drainToward = DrainageDirection.None;
                    }
                }
                else if (dSecs[i - 1].SlopeRate < 0)
                {
                    if (dSecs[i].SlopeRate > 0)
                    {
                        dSecs[i].drainToward = DrainageDirection.UnilateralOblique;
                    }
                    else if (dSecs[i].SlopeRate < 0)
                    {
                        dSecs[i].drainToward = DrainageDirection.OppositeSlope;
                    }
                    else if (dSecs[i].SlopeRate == 0)
                    {
                        dSecs[i].drainToward = DrainageDirection.None;
                    }
                }
                else if (dSecs[i - 1].SlopeRate == 0)
                {
                    dSecs[i].drainToward = DrainageDirection.None;
                }
            }
        }

        /// <summary>
        /// 获取排水方向及水路段里程，并且更新坡度.
        /// </summary>
        /// <param name="dSecs">排水水沟值集合.</param>
        public static void GetWaterTowardAndSlope(ref List<DitchSec> dSecs)
        {
            // An empty list is left untouched.
            if (dSecs.Count == 0)
            {
                return;
            }

            for (int i = 0; i < dSecs.Count; i++)
            {
                if (i == dSecs.Count - 1)
                {
                    dSecs[i].SlopeRate = 0;
                    dSecs[i].drainToward = DrainageDirection.None;
                }
                else
                {
                    // Slope is the rise of the bottom elevation over the station change to the
                    // next section. Equal stations divide by zero in double arithmetic and give
                    // infinity or NaN.
                    var rate = (dSecs[i + 1].BottomElevation - dSecs[i].BottomElevation) / (dSecs[i + 1].StationD - dSecs[i].StationD);
                    // Stored per mille with 3 decimals: bottoms 10.00 and 10.15 over 50 m give
                    // 0.003, stored as 3.
                    dSecs[i].SlopeRate = Math.Round(rate * 1000, 3); 
                }

                // Depth is top minus bottom elevation, 3 decimals.
                dSecs[i].DitchDepth = Math.Round(dSecs[i].TopElevation - dSecs[i].BottomElevation, 3);
            }

            // Directions are then assigned with the same rules as GetWaterToward, using the new
            // rates.
            dSecs[0].drainToward = DrainageDirection.None;
            dSecs.Last().drainToward = DrainageDirection.None;
            for (int i = 1; i < dSecs.Count - 1; i++)
            {
                if (dSecs[i - 1].SlopeRate > 0)
                {
                    if (dSecs[i].SlopeRate > 0)
                    {
                        dSecs[i].drainToward = DrainageDirection.Left;
                    }
                    else if (dSecs[i].SlopeRate < 0)
                    {
                        dSecs[i].drainToward = DrainageDirection.Right;
                    }
                    else if (dSecs[i].SlopeRate == 0)
                    {
                        dSecs[i].drainToward = DrainageDirection.None;
                    }
                }
                else if (dSecs[i - 1].SlopeRate < 0)
                {
                    if (dSecs[i].SlopeRate > 0)
                    {
                        dSecs[i].drainToward = DrainageDirection.UnilateralOblique;
                    }
                    else if (dSecs[i].SlopeRate < 0)
                    {
                        dSecs[i].drainToward = DrainageDirection.OppositeSlope;
                    }
                    else if (dSecs[i].SlopeRate == 0)
                    {
                        dSecs[i].drainToward = DrainageDirection.None;
                    }
                }
                else if (dSecs[i - 1].SlopeRate == 0)
                {
                    dSecs[i].drainToward = DrainageDirection.None;
                }
            }
        }

        /// <summary>
        /// 获取侧沟的排水方向及水路段里程.
        /// </summary>
        /// <param name="dSecs">排水水沟值集合.</param>
        public static void GetWaterToward(ref List<SideDitchSec> dSecs)
        {
            // Same direction rules as the DitchSec overload, for side-ditch sections; the list
            // must be non-empty.
            dSecs[0].drainToward = DrainageDirection.None;
            dSecs.Last().drainToward = DrainageDirection.None;
            for (int i = 1; i < dSecs.Count - 1; i++)
            {
                if (dSecs[i - 1].SlopeRate > 0)
                {
                    if (dSecs[i].SlopeRate > 0)
                    {
                        dSecs[i].drainToward = DrainageDirection.Left;
                    }
                    else if (dSecs[i].SlopeRate < 0)
                    {
                        dSecs[i].drainToward = DrainageDirection.Right;
                    }
                    else if (dSecs[i].SlopeRate == 0)
                    {
                        dSecs[i].drainToward = DrainageDirection.None;
                    }
                }
                else if (dSecs[i - 1].SlopeRate < 0)
                {
                    if (dSecs[i].SlopeRate > 0)
                    {
                        dSecs[i].drainToward = DrainageDirection.UnilateralOblique;
                    }
                    else if (dSecs[i].SlopeRate < 0)
                    {
                        dSecs[i].drainToward = DrainageDirection.OppositeSlope;
                    }
                    else if (dSecs[i].SlopeRate == 0)
                    {
                        dSecs[i].drainToward = DrainageDirection.None;
                    }
                }
                else if (dSecs[i - 1].SlopeRate == 0)
                {
                    dSecs[i].drainToward = DrainageDirection.None;
                }
            }
        }

        /// <summary>
        /// 获取侧沟的排水方向及水路段里程.
        /// </summary>
        /// <param name="dSecs">侧沟段值集合.</param>
        public static void GetWaterTowardAndSlope(ref List<SideDitchSec> dSecs)
        {
            // An empty list is left as it is.
            if (dSecs.Count == 0)
            {
                return;
            }

            // A first section with top elevation 0 is treated as having no data, and nothing is
            // updated.
            if (dSecs[0].TopElevation == 0)
            {
                return;
            }

            for (int i = 0; i < dSecs.Count; i++)
            {
                if (i == dSecs.Count - 1)
                {
                    dSecs[i].SlopeRate = 0;
                    dSecs[i].drainToward = DrainageDirection.None;
                }
                else
                {
                    // Bottom-elevation slope to the next section; stored per mille with 3 decimals
                    // below.
                    var rate = (dSecs[i + 1].BottomElevation - dSecs[i].BottomElevation) / (dSecs[i + 1].StationD - dSecs[i].StationD);
                    dSecs[i].SlopeRate = Math.Round(rate * 1000, 3);
                }

                // Depth is top minus bottom, 3 decimals.
                dSecs[i].DitchDepth = Math.Round(dSecs[i].TopElevation - dSecs[i].BottomElevation, 3);
            }

            // Directions follow the shared rules: previous and current slope signs decide each
            // inner section.
            dSecs[0].drainToward = DrainageDirection.None;
            dSecs.Last().drainToward = DrainageDirection.None;
            for (int i = 1; i < dSecs.Count - 1; i++)
            {
                if (dSecs[i - 1].SlopeRate > 0)
                {
                    if (dSecs[i].SlopeRate > 0)
                    {
                        dSecs[i].drainToward = DrainageDirection.Left;
                    }
                    else if (dSecs[i].SlopeRate < 0)
                    {
                        dSecs[i].drainToward = DrainageDirection.Right;
                    }
                    else if (dSecs[i].SlopeRate == 0)
                    {
                        dSecs[i].drainToward = DrainageDirection.None;
                    }
                }
                else if (dSecs[i - 1].SlopeRate < 0)
                {
                    if (dSecs[i].SlopeRate > 0)
                    {
                        dSecs[i].drainToward = DrainageDirection.UnilateralOblique;
                    }
                    else if (dSecs[i].SlopeRate < 0)
                    {
                        dSecs[i].drainToward = DrainageDirection.OppositeSlope;
                    }
                    else if (dSecs[i].SlopeRate == 0)
                    {
                        dSecs[i].drainToward = DrainageDirection.None;
                    }
                }
                else if (dSecs[i - 1].SlopeRate == 0)
                {
                    dSecs[i].drainToward = DrainageDirection.None;
                }
            }
        }

        /// <summary>
        /// 获取侧沟的排水方向及水路段里程.
        /// </summary>
        /// <param name="dSecs">侧沟段值集合.</param>
        public static void GetWaterToward(ref List<SlopeDitchSec> dSecs)
        {
            // Same rules for slope-ditch sections; the first and last get None.
            dSecs[0].drainToward = DrainageDirection.None;
            dSecs.Last().drainToward = DrainageDirection.None;
            for (int i = 1; i < dSecs.Count - 1; i++)
            {
                if (dSecs[i - 1].SlopeRate > 0)
                {
                    if (dSecs[i].SlopeRate > 0)
                    {
                        dSecs[i].drainToward = DrainageDirection.Left;
                    }
                    else if (dSecs[i].SlopeRate < 0)
                    {
                        dSecs[i].drainToward = DrainageDirection.Right;
                    }
                    else if (dSecs[i].SlopeRate == 0)
                    {
                        dSecs[i].drainToward = DrainageDirection.None;
                    }
                }
                else if (dSecs[i - 1].SlopeRate < 0)
                {
                    if (dSecs[i].SlopeRate > 0)
                    {
                        dSecs[i].drainToward = DrainageDirection.UnilateralOblique;
                    }
                    else if (dSecs[i].SlopeRate < 0)
                    {
                        dSecs[i].drainToward = DrainageDirection.OppositeSlope;
                    }
                    else if (dSecs[i].SlopeRate == 0)
                    {
                        dSecs[i].drainToward = DrainageDirection.None;
                    }
                }
                else if (dSecs[i - 1].SlopeRate == 0)
                {
                    dSecs[i].drainToward = DrainageDirection.None;
                }
            }
        }

        /// <summary>
        /// 获取侧沟的排水方向及水路段里程.
        /// </summary>
        /// <param name="dSecs">波折线边沟段值集合.</param>
        public static void GetWaterTowardAndSlope(ref List<SlopeDitchSec> dSecs)
        {
            // Unlike the side-ditch overload, a zero top elevation does not stop the update.
            if (dSecs.Count == 0)
            {
                return;
            }

            for (int i = 0; i < dSecs.Count; i++)
            {
                if (i == dSecs.Count - 1)
                {
                    dSecs[i].SlopeRate = 0;
                    dSecs[i].drainToward = DrainageDirection.None;
                }
                else
                {
                    // Rise over run of bottom elevations between neighbouring sections.
                    var rate = (dSecs[i + 1].BottomElevation - dSecs[i].BottomElevation) / (dSecs[i + 1].StationD - dSecs[i].StationD);
                    dSecs[i].SlopeRate = Math.Round(rate * 1000, 3);
                }

                // Depth rounded to 3 decimals.
                dSecs[i].DitchDepth = Math.Round(dSecs[i].TopElevation - dSecs[i].BottomElevation, 3);
            }

            // The ends get None; inner sections use the shared sign rules.
            dSecs[0].drainToward = DrainageDirection.None;
            dSecs.Last().drainToward = DrainageDirection.None;
            for (int i = 1; i < dSecs.Count - 1; i++)
            {
                if (dSecs[i - 1].SlopeRate > 0)
                {
                    if (dSecs[i].SlopeRate > 0)
                    {
                        dSecs[i].drainToward = DrainageDirection.Left;
                    }
                    else if (dSecs[i].SlopeRate < 0)
                    {
                        dSecs[i].drainToward = DrainageDirection.Right;
                    }
                    else if (dSecs[i].SlopeRate == 0)
                    {
                        dSecs[i].drainToward = DrainageDirection.None;
                    }
                }
                else if (dSecs[i - 1].SlopeRate < 0)
                {
                    if (dSecs[i].SlopeRate > 0)
                    {
                        dSecs[i].drainToward = DrainageDirection.UnilateralOblique;
                    }
                    else if (dSecs[i].SlopeRate < 0)
                    {
                        dSecs[i].drainToward = DrainageDirection.OppositeSlope;
                    }
                    else if (dSecs[i].SlopeRate == 0)
                    {
                        dSecs[i].drainToward = DrainageDirection.None;
                    }
                }
                else if (dSecs[i - 1].SlopeRate == 0)
                {
                    dSecs[i].drainToward = DrainageDirection.None;
                }
            }
        }

        /// <summary>
        /// 根据枚举类型 获取对应的描述值.
        /// </summary>
        /// <param name="enumValue">传入枚举值.</param>
        /// <returns>返回描述值.</returns>
        public static string GetDescriptionByEnum(Enum enumValue)
        {
            // Same lookup as GetEnumDescription: the Description attribute, or the enum name when
            // it has none.
            string str = enumValue.ToString();
            object[] objs = enumValue.GetType().GetField(str).GetCustomAttributes(typeof(DescriptionAttribute), false);
            if (objs.Length == 0)
            {
                return str;
            }

            return ((DescriptionAttribute)objs[0]).Description;
        }

        /// <summary>
        /// 获取元素的中文描述以及枚举值.
        /// </summary>
        /// <param name="ele">传入元素.</param>
        /// <param name="subgradeName">传入返回的枚举值.</param>
        /// <param name="nodeName">返回描述.</param>
        /// <returns>返回布尔值.</returns>
        public static bool GetEnum(Element ele, out RoadSubgradName subgradeName, out string nodeName)
        {
            // -1 marks no type; a failed parse sets 0, so a cell of no known type gets -1 again.
            subgradeName = (RoadSubgradName)(-1);
            // nodeName stays empty unless a later step sets it.
            nodeName = string.Empty;
            // Cells are first recognised by their cell name.
            if (ele is CellHeaderElement)
            {
                CellHeaderElement cell = ele as CellHeaderElement;
                nodeName = cell.CellName;
                // Enum.TryParse is case-sensitive here, so the cell name must match an enum name
                // exactly.
                if (Enum.TryParse(cell.CellName, out subgradeName))
                {
                    nodeName = GetDescriptionByEnum(subgradeName);
                    return true;
                }
                else if (nodeName != "pipe")
                {
                    // A cell named "pipe" falls through to the named-group check instead.
                    subgradeName = (RoadSubgradName)(-1);
                    return true;
                }
            }

            // The element's named group in the 3D model carries the EC parameter class.
            Element nameGroup = NameGroupHelper.GetNameGroupElement(GeometryHelper.DgnModel3d, ele);
            if (nameGroup != null)
            {
                var ar = GetPropertiesFromElement(nameGroup);
                foreach (var a in ar)
                {
                    // Class names have "Parameter" and "Paramter" removed before parsing, so
                    // "SideDitchParameter" becomes "SideDitch". The first class that parses wins.
                    if (Enum.TryParse(a.Replace("Parameter", string.Empty).Replace("Paramter", string.Empty), out subgradeName))
                    {
                        nodeName = GetDescriptionByEnum(subgradeName);
                        return true;
                    }
                }
            }
            else
            {
                // With no named group, nodeName is the element's type name and the result is
                // false.
                nodeName = ele.TypeName;
            }

            // false also when the group exists but none of its classes names a known type.
            return false;
        }

        /// <summary>
        /// 获取红绿蓝的比例分配.
        /// </summary>
        /// <param name="red">传入红色.</param>
        /// <param name="green">传入绿色.</param>
        /// <param name="blue">传入蓝色.</param>
        /// <returns>返回值.</returns>
        public static uint GetInterColor(int red, int green, int blue)
        {
            // The colour is packed with blue in the high byte and red in the low byte. Red 255,
            // green 128, blue 0 gives "0080ff", i.e. 33023. Each component must lie in 0..255 to
            // fill exactly two hex digits.
            int yu = Convert.ToInt32(blue.ToString("x2") + green.ToString("x2") + red.ToString("x2"), 16);

            //// 将RGB转换成颜色索引
            int index = Utilities.ComApp.ActiveModelReference.InternalColorFromRGBColor(yu); //RGB颜色转化为Internal Color.
            // The internal colour is then mapped to an index in the colour table.
            var indexPB = Utilities.ComApp.ActiveModelReference.InternalColorToIndexedColor(index); //InternalColor转化为颜色表的颜色索引.
            return (uint)indexPB;
        }

        /// <summary>
        /// 通过线路ID, 获取线路.
        /// </summary>
        /// <param name="AlignmentID">传入线路ID.</param>
        /// <returns>返回线路.</returns>
        public static Alignment GetAlignmentFrom2DModel(int AlignmentID)
        {
            // Only the active model is searched; attachments are not.
            ConsensusConnection cs = new ConsensusConnection(Session.Instance.GetActiveDgnModel());
            if (cs == null)
            {
                return null;
            }

            // No geometric model gives null.
            GeometricModel m = cs.GetActiveGeometricModel();
            if (m == null)
            {
                return null;
            }

            try
            {
                // As in GetAlignmentFromModel, a missing id returns null.
                return m.Alignments.First(p => (long)p.Element.ElementId == AlignmentID);
            }
            catch (System.Exception)
            {
                // First throws when no alignment element has the id; the catch turns that into
                // null. The id compared here is the alignment's own element id, not that of its
                // active linear entity.
                return null;
            }
        }

        /// <summary>
        /// 缩放.
        /// </summary>
        /// <param name="delta">delta.</param>
        /// <param name="rangeElemLow">rangeElemLow.</param>
        private static void ZoomViewInActiveModel(DPoint3d delta, DPoint3d rangeElemLow)
        {
            // The active viewport's view number selects which view in the active view group is
            // changed.
            int viewNo = Session.GetActiveViewport().ViewNumber;
            DgnModel activeModel = Session.Instance.GetActiveDgnModel();
            ViewGroup viewGrp = Session.Instance.GetActiveDgnFile().GetViewGroups().GetActive();
            ViewInformation viewInfo = viewGrp.GetViewInformation(viewNo);
            // The view shows the active model.
            viewInfo.SetRootModel(activeModel);
            var matrix3 = viewInfo.Rotation;
            // The current rotation is kept; only origin and extent change, to rangeElemLow and
            // delta.
            viewInfo.SetGeometry(rangeElemLow, delta, matrix3);
            viewGrp.SetViewInformation(viewInfo, viewNo);
            // Changes are saved to the view group and then pushed to the display.
            viewGrp.SaveChanges();
            viewGrp.SynchViewDisplay(viewNo, false, true, false);

            // Zoom并更新当前活动视图.
            Bentley.MstnPlatformNET.Session.Instance.Keyin("update view extended");
        }

        /// <summary>
        /// 获取线元素上的连续的投影点.
        /// </summary>
        /// <param name="el">传入元素.</param>
        /// <returns>返回点集合.</returns>
        public static List<DPoint3d> GetLineElementPts(Element el)
        {
            List<DPoint3d> wayPts = new List<DPoint3d>();

            // Stroked vertices in element order, left in UOR, unlike LineStringElementToListPts.
            CurveVector curveVec = CurvePathQuery.ElementToCurveVector(el);
            FacetOptions options = new FacetOptions();
            options.ChordTolerance = 100;
            // Same chord tolerance of 100 element units as the other stroking helpers.
            foreach (CurvePrimitive curve in curveVec.Stroke(options))
            {
                List<DPoint3d> vertices = new List<DPoint3d>();
                curve.TryGetLineString(vertices);
                wayPts.AddRange(vertices);
            }

            // Points are in the element's own coordinates.
            return wayPts;
        }

        /// <summary>
        /// 获取DTM.
        /// </summary>
        /// <param name="pt">点.</param>
        /// <returns>返回DTM.</returns>
        public static DTMElement GetDTMElement(DPoint3d pt)
        {
            // Same search as GetModelDTM: candidates are rebuilt from GeometryHelper.DgnModel3d
            // and its attachments on every call.
            var ss = GetDTMElement(GeometryHelper.DgnModel3d);

            DTMElement dt1 = null;

            DPoint3d res = new DPoint3d();

            foreach (var item in ss)
            {
                // Vertical probe from pt toward a point 10 units above it.
                bool a = item.GetDTM().IntersectVector(ref res, pt, DPoint3d.Add(pt, DVector3d.UnitZ, 10));

                // The first DTM hit at a non-zero Z is returned.
                if (a && res.Z != 0)
                {
                    dt1 = item;
                    return dt1;
                }
            }

            // Null when no terrain is hit.
            return dt1;
        }
    }
}
