using System.Collections.Generic;
using Bentley.GeometryNET;

namespace ZenmenexData
{
    /// <summary>
    /// 横断面参数, stored as EC data on the section cell.
    /// </summary>
    public class SecSectionParam
    {
        public SecSectionParam()
        {
            TrianglePts = new List<DPoint3d>();
            DMXpts = new List<DPoint3d>();
            DCXpts = new List<DPoint3d>();
            dcxEachNums = new List<int>();
            DCInfoStr = new List<string>();
            DCInfoPosition = new List<DPoint3d>();
            ZCInfoStr = new List<string>();
            ZCInfoPosition = new List<DPoint3d>();
            designParam = new Designprinciple();
            RoadSurfacePts = new List<DPoint3d>();
            FillMidRoadPts = new List<DPoint3d>();
            FillerLeftRoadPts = new List<DPoint3d>();
            FillerRightRoadPts = new List<DPoint3d>();
            CuttingLeftRoadPts = new List<DPoint3d>();
            CuttingRightRoadPts = new List<DPoint3d>();
            pavementAreaPts = new List<DPoint3d>();
            BasePts = new List<DPoint3d>();
            LeftSlopePts = new List<DPoint3d>();
            RightSlopePts = new List<DPoint3d>();
            LeftProjectPts = new List<DPoint3d>();
            RightProjectPts = new List<DPoint3d>();
            LeftProjectAreaPts = new List<DPoint3d>();
            RightProjectAreaPts = new List<DPoint3d>();
            LeftSlopeAreaPts = new List<DPoint3d>();
            RightSlopeAreaPts = new List<DPoint3d>();
            LeftDitchPts = new List<DPoint3d>();
            RightDitchPts = new List<DPoint3d>();
        }

        /// <summary>
        /// 断面法向量, stored as a point.
        /// </summary>
        public DPoint3d NormalPoint { get; set; }

        /// <summary>
        /// 断面切向量, stored as a point.
        /// </summary>
        public DPoint3d TrangentPoint { get; set; }

        /// <summary>
        /// 断面法向量 (NormalPoint read as a vector).
        /// </summary>
        public DVector3d NormalVec
        {
            get
            {
                return new DVector3d(DPoint3d.Zero, NormalPoint);
            }
        }

        /// <summary>
        /// 中线点.
        /// </summary>
        public DPoint3d cenPt { get; set; }

        /// <summary>
        /// 断面沿线路的距离.
        /// </summary>
        public double Station { get; set; }

        /// <summary>
        /// 里程文字.
        /// </summary>
        public string StationStr { get; set; }

        /// <summary>
        /// 里程标注位置, in UORs.
        /// </summary>
        public DPoint3d MarkStationPosition { get; set; }

        /// <summary>
        /// 中桩高程.
        /// </summary>
        public double Elevation { get; set; }

        /// <summary>
        /// 高程标注位置, in UORs.
        /// </summary>
        public DPoint3d ElevationPosition { get; set; }

        /// <summary>
        /// 设计高程; 0 = not set.
        /// </summary>
        public double DesignElevation { get; set; }

        /// <summary>
        /// 高程标志三角形, in UORs.
        /// </summary>
        public List<DPoint3d> TrianglePts { get; set; }

        /// <summary>
        /// 地面线, in UORs.
        /// </summary>
        public List<DPoint3d> DMXpts { get; set; }

        /// <summary>
        /// 其余地层线, joined; dcxEachNums holds the point count of each.
        /// </summary>
        public List<DPoint3d> DCXpts { get; set; }

        public List<int> dcxEachNums { get; set; }

        /// <summary>
        /// 地层代号标注文字.
        /// </summary>
        public List<string> DCInfoStr { get; set; }

        public List<DPoint3d> DCInfoPosition { get; set; }

        /// <summary>
        /// 其他标注文字.
        /// </summary>
        public List<string> ZCInfoStr { get; set; }

        public List<DPoint3d> ZCInfoPosition { get; set; }

        /// <summary>
        /// 设计原则.
        /// </summary>
        public Designprinciple designParam { get; set; }

        /// <summary>
        /// 路面点 [left, middle, right], in metres.
        /// </summary>
        public List<DPoint3d> RoadSurfacePts { get; set; }

        /// <summary>
        /// 左侧为填方.
        /// </summary>
        public bool leftIsFill { get; set; }

        /// <summary>
        /// 右侧为填方.
        /// </summary>
        public bool rightIsFill { get; set; }

        /// <summary>
        /// 基床中部轮廓.
        /// </summary>
        public List<DPoint3d> FillMidRoadPts { get; set; }

        public List<DPoint3d> FillerLeftRoadPts { get; set; }

        public List<DPoint3d> FillerRightRoadPts { get; set; }

        public List<DPoint3d> CuttingLeftRoadPts { get; set; }

        public List<DPoint3d> CuttingRightRoadPts { get; set; }

        /// <summary>
        /// 基床底面点 [right, middle, left], in metres.
        /// </summary>
        public List<DPoint3d> pavementAreaPts { get; set; }

        /// <summary>
        /// 基床底层底面点 [right, middle, left], in metres.
        /// </summary>
        public List<DPoint3d> BasePts { get; set; }

        public List<DPoint3d> LeftSlopePts { get; set; }

        public List<DPoint3d> RightSlopePts { get; set; }

        public List<DPoint3d> LeftProjectPts { get; set; }

        public List<DPoint3d> RightProjectPts { get; set; }

        public List<DPoint3d> LeftProjectAreaPts { get; set; }

        public List<DPoint3d> RightProjectAreaPts { get; set; }

        /// <summary>
        /// 左侧设计线 used for the fill/cut areas, in UORs.
        /// </summary>
        public List<DPoint3d> LeftSlopeAreaPts { get; set; }

        /// <summary>
        /// 右侧设计线 used for the fill/cut areas, in UORs.
        /// </summary>
        public List<DPoint3d> RightSlopeAreaPts { get; set; }

        public List<DPoint3d> LeftDitchPts { get; set; }

        public List<DPoint3d> RightDitchPts { get; set; }

        /// <summary>
        /// 上部填方面积.
        /// </summary>
        public double FillUpArea { get; set; }

        /// <summary>
        /// 基底填方面积.
        /// </summary>
        public double FillDownArea { get; set; }

        /// <summary>
        /// 挖方面积.
        /// </summary>
        public double CutArea { get; set; }
    }
}
