namespace Zenmenex.Kernel
{
    /// <summary>
    /// 平面曲线表的另一种行格式：只有交点坐标、半径和缓和曲线长. A type apart from PMX on
    /// purpose: AlignmentTool.CreatePMX tests "is PMX" first.
    /// </summary>
    public class PMXSecond
    {
        /// <summary>
        /// 交点 E (X) 坐标.
        /// </summary>
        public double CoordinateE { get; set; }

        /// <summary>
        /// 交点 N (Y) 坐标.
        /// </summary>
        public double CoordinateN { get; set; }

        /// <summary>
        /// 圆曲线半径.
        /// </summary>
        public double CurveRadius { get; set; }

        /// <summary>
        /// 前缓和曲线长.
        /// </summary>
        public double PreTransitionCurve { get; set; }

        /// <summary>
        /// 后缓和曲线长.
        /// </summary>
        public double SufTransitionCurve { get; set; }
    }
}
