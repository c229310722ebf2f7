/*
 * Builds joint lines as line-string elements and ties them to a road alignment. DrawRoadLine and
 * DrawTempLine fill a JointLineParam and call CreateJointLine. CreateJointLine derives the side
 * and station range from the alignment, styles the line and adds it to the model; the param is
 * then attached through ECClassHandler. Reader methods return a point at a station and offset, the
 * line's points, or a point's projection onto the line. The factory is reached through a lazily
 * created shared Instance.
 */
namespace general
{
    using Bentley.CifNET.GeometryModel.SDK;
    using Bentley.CifNET.LinearGeometry;
    using Bentley.DgnPlatformNET.Elements;
    using Bentley.GeometryNET;
    using Zenmenex.Kernel;
    using ZenmenexData;
    using System.Collections.Generic;
    using Bentley.DgnPlatformNET;
    using Level = Bentley.Interop.MicroStationDGN.Level;
    using Zenmenex.Kernel.EC;
    using Bentley.MstnPlatformNET;

    /// <summary>
    /// 绘制路肩线
    /// </summary>
    public class JointLineElement : LineStringBaseElement
    {
        public JointLineElement()
            : base()
        {

        }

        /// <summary>
        /// Side of the alignment, in the coding of JointLineParam.lr (0 for a negative offset, 1
        /// otherwise). Nothing in this code sets it: CreateJointLine fills param.lr only, so it
        /// stays 0 unless a caller sets it.
        /// </summary>
        public int lr { get; set; }

        /// <summary>
        /// Draws and adds a joint line with no alignment through the factory. The line drawn is a
        /// separate LineStringElement, and this object's pts and lr are not set here.
        /// </summary>
        public JointLineElement(List<DPoint3d> selectPoints)
            : base()
        {
            JointLineFactory.Instance.DrawRoadLine(selectPoints);
        }

        public List<DPoint3d> pts { get; set; }
    }

    /// <summary>
    /// 工厂模式
    /// </summary>
    public class JointLineFactory
    {
        /// <summary>
        /// Created on first access to Instance and reused after that; the internal constructor
        /// limits creation to this assembly.
        /// </summary>
        static JointLineFactory sInstance;
        internal JointLineFactory()
        {

        }

        public static JointLineFactory Instance
        {
            get
            {
                if (sInstance == null)
                {
                    sInstance = new JointLineFactory();
                }

                return sInstance;
            }
        }

        /// <summary>
        /// pts is only read here, never changed, despite being passed by ref. Example: if the start
        /// projects to station 120 and the end to 80, startStaton becomes 80 and endStaton 120.
        /// </summary>
        public LineStringElement CreateJointLine(ref List<DPoint3d> pts, Alignment mAlignment, JointLineParam param)
        {
            LineStringElement jointElement = new LineStringElement(GeometryHelper.DgnModel3d, null, pts.ToArray());
            DPoint3d ptsBegin;
            DPoint3d ptsEnd;
            // Start and end come from the curve vector and are converted to meters with
            // GetMeterPoint before being projected onto the alignment.
            jointElement.GetCurveVector().GetStartEnd(out ptsBegin, out ptsEnd);

            DPoint3d mptsBegin = BELLEROUtil.GetMeterPoint(ptsBegin);
            DPoint3d mptsEnd = BELLEROUtil.GetMeterPoint(ptsEnd);
            if (mAlignment != null)
            {
                var startProjection = mAlignment.LinearGeometry.ProjectPointOnPerpendicular(mptsBegin);
                var endProjection = mAlignment.LinearGeometry.ProjectPointOnPerpendicular(mptsEnd);
                // The side comes from the start point alone: a negative offset gives 0, and zero
                // or positive gives 1.
                param.lr = startProjection.Offset < 0 ? 0 : 1;

                double station1 = startProjection.DistanceAlong;
                double station2 = endProjection.DistanceAlong;
                if (station1 < station2)
                {
                    param.startStaton = station1;
                    param.endStaton = station2;
                }
                else
                {
                    param.startStaton = station2;
                    param.endStaton = station1;
                }
            }

            // Color 5 and the "Joint Line" level (created if missing) are applied before the add,
            // so the element enters the model already styled and has an ID when the caller
            // attaches the param.
            ElementPropertiesSetter setter = new ElementPropertiesSetter();
            Level jointLineLevel = LevelUtil.GetOrCreateLevel("Joint Line");
            setter.SetColor(5);
            setter.SetLevel((LevelId)jointLineLevel.ID);
            setter.Apply(jointElement);
            jointElement.AddToModel();
            return jointElement;
        }

        /// <summary>
        /// Returns null without an alignment, unlike DrawRoadLine. The active file's EC schemas are
        /// initialized before the param is stored on the element.
        /// </summary>
        Element DrawTempLine(Alignment mAlignment, List<DPoint3d> pts, List<DPoint3d> SlopeNextPts)
        {
            JointLineParam param = new JointLineParam();
            if (mAlignment == null)
            {
                return null;
            }
            param.AlignmentID = BELLEROUtil.GetAlignmentID(mAlignment);
            param.pts = pts;
            param.SlopeNextPts = SlopeNextPts;

            LineStringElement jointElement = CreateJointLine(ref pts, mAlignment, param);
            ECSchemaHandler.InitializeDgnFileSchemas(Session.Instance.GetActiveDgnFile());
            ECClassHandler.SetMainInfoObject<JointLineParam>(jointElement, param);
            return jointElement;
        }

        public Element DrawRoadLine(Alignment mAlignment, List<DPoint3d> pts, int slopeId = 0,
            List<DPoint3d> secondPts = null, List<double> secStations = null, int secID = 0, int hostID = 0, List<int> hostIDs = null)
        {
            // Fewer than 2 points gives null.
            if (pts.Count < 2)
            {
                return null;
            }
            JointLineParam param = new JointLineParam();
            if (mAlignment != null)
            {
                param.AlignmentID = BELLEROUtil.GetAlignmentID(mAlignment);

                // When the alignment carries a SubGradeSec, its Stations replace any secStations
                // passed in.
                SubGradeSec sec = ECClassHandler.GetMainInfoObject<SubGradeSec>(mAlignment.Element);
                if (sec != null)
                {
                    secStations = sec.Stations;
                }
            }
            param.pts = pts;
            param.MeshSlopeID = slopeId;
            param.SlopeNextPts = secondPts;

            param.secStations = secStations;
            param.SecID = secID;
            param.hostID = hostID;

            // When hostIDs is null, HostIDs keeps whatever value JointLineParam starts with.
            if (hostIDs != null)
            {
                param.HostIDs = hostIDs;
            }

            // The param is attached only after CreateJointLine has filled lr and the stations and
            // added the element.
            LineStringElement jointElement = CreateJointLine(ref pts, mAlignment, param);
            ECClassHandler.SetMainInfoObject<JointLineParam>(jointElement, param);
            return jointElement;
        }

        public Element DrawRoadLine(List<DPoint3d> selectPoints)
        {
            // With no alignment, the param gets no AlignmentID, side or stations.
            return DrawRoadLine(null, selectPoints, 0, null, null, 0, 0, null);
        }

        public DPoint3d GetJointLinePt(Element jointLineEle, double startstation, double offset)
        {
            // The offset arrives in meters and is scaled to UORs; for example 2.5 m at 1000 UOR
            // per meter becomes 2500. The station is passed on unchanged.
            offset = BELLEROUtil.UorPerMeter() * offset;
            DPoint3d pt = new DPoint3d();
            // A non-line-string yields the default point (0,0,0) rather than null.
            if (jointLineEle is LineStringElement == false)
                return pt;

            pt = BELLEROUtil.GetLine3dPt(jointLineEle as LineStringElement, startstation, offset);

            return pt;
        }

        public List<DPoint3d> GetJointLinePts(Element jointLineEle)
        {
            return BELLEROUtil.GetLineElementPts(jointLineEle);
        }

        public LinearPoint GetJointLineLinearPoint(Element jointLineEle, DPoint3d pt)
        {
            if (jointLineEle is LineStringElement == false)
            {
                return null;
            }

            // The element is switched to meter units while its points are read and switched back
            // afterwards, so the projection runs on meter coordinates; pt itself is not converted.
            BELLEROUtil.TransformMasterToMeter(jointLineEle);

            LineStringElement lineStringElement = jointLineEle as LineStringElement;
            LineString3d jointline = new LineString3d(GetJointLinePts(lineStringElement).ToArray());
            LinearPoint projection = jointline.ProjectPointOnPerpendicular(pt);

            BELLEROUtil.TransformMeterToMaster(jointLineEle);
            return projection;
        }
    }
}
