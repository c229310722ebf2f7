namespace ZenmenexData
{
    /// <summary>
    /// 车站基床表层在一个桩号处的断面, one per station of StationBedSurfaceParameter.
    /// </summary>
    public class BedSurfaceSection
    {
        /// <summary>
        /// 桩号 (distance along).
        /// </summary>
        public double StationD { get; set; }

        /// <summary>
        /// 左侧宽度.
        /// </summary>
        public double LeftSideWidth { get; set; }

        /// <summary>
        /// 右侧宽度.
        /// </summary>
        public double RightSideWidth { get; set; }

        /// <summary>
        /// 上部建筑高度.
        /// </summary>
        public double UpperBuildingHeight { get; set; }

        /// <summary>
        /// 顶面横坡.
        /// </summary>
        public double TopSlopeRate { get; set; }

        /// <summary>
        /// 横坡方向.
        /// </summary>
        public RoadTiltEnum TiltDirction { get; set; }

        /// <summary>
        /// 人字坡左侧坡率.
        /// </summary>
        public double HerringboneLeftSlopeRate { get; set; }

        /// <summary>
        /// 人字坡右侧坡率.
        /// </summary>
        public double HerringboneRightSlopeRate { get; set; }

        /// <summary>
        /// 左侧坡率.
        /// </summary>
        public double LeftSlopeRate { get; set; }

        /// <summary>
        /// 右侧坡率.
        /// </summary>
        public double RightSlopeRate { get; set; }
    }
}
