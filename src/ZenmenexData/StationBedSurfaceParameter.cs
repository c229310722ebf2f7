using System.Collections.Generic;
using Zenmenex.Kernel.EC;

namespace ZenmenexData
{
    /// <summary>
    /// 车站基床表层参数. The per-station lists are indexed in step with Stations; BedSecs holds
    /// the same values one section per station.
    /// </summary>
    public class StationBedSurfaceParameter : SubgradeBaseEntity
    {
        public StationBedSurfaceParameter()
        {
            BedSecs = new List<BedSurfaceSection>();
            LeftSideWidth = new List<double>();
            RightSideWidth = new List<double>();
            UpperBuildingHeight = new List<double>();
            TopSlopeRate = new List<double>();
            TiltDirction = new List<int>();
            HerringboneLeftSlopeRate = new List<double>();
            HerringboneRightSlopeRate = new List<double>();
            LeftSlopeRate = new List<double>();
            RightSlopeRate = new List<double>();
            ConnectEleIDs = new List<int>();
            LeftElementIDs = new List<int>();
            RightElementIDs = new List<int>();
        }

        public List<BedSurfaceSection> BedSecs { get; set; }

        /// <summary>
        /// 左侧宽度.
        /// </summary>
        public List<double> LeftSideWidth { get; set; }

        /// <summary>
        /// 右侧宽度.
        /// </summary>
        public List<double> RightSideWidth { get; set; }

        /// <summary>
        /// 上部建筑高度.
        /// </summary>
        public List<double> UpperBuildingHeight { get; set; }

        /// <summary>
        /// 顶面横坡.
        /// </summary>
        public List<double> TopSlopeRate { get; set; }

        /// <summary>
        /// 横坡方向, as (int)RoadTiltEnum.
        /// </summary>
        public List<int> TiltDirction { get; set; }

        /// <summary>
        /// 人字坡左侧坡率.
        /// </summary>
        public List<double> HerringboneLeftSlopeRate { get; set; }

        /// <summary>
        /// 人字坡右侧坡率.
        /// </summary>
        public List<double> HerringboneRightSlopeRate { get; set; }

        /// <summary>
        /// 左侧坡率.
        /// </summary>
        public List<double> LeftSlopeRate { get; set; }

        /// <summary>
        /// 右侧坡率.
        /// </summary>
        public List<double> RightSlopeRate { get; set; }

        /// <summary>
        /// 相连元素 ID.
        /// </summary>
        public List<int> ConnectEleIDs { get; set; }

        /// <summary>
        /// 左侧元素 ID.
        /// </summary>
        public List<int> LeftElementIDs { get; set; }

        /// <summary>
        /// 右侧元素 ID.
        /// </summary>
        public List<int> RightElementIDs { get; set; }
    }
}
