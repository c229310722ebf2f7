namespace ZenmenexData
{
    /// <summary>
    /// 水沟在一个桩号处的断面, shared by the three ditch kinds. Elevations in metres, SlopeRate
    /// in per mille.
    /// </summary>
    public abstract class DitchSecBase
    {
        /// <summary>
        /// 桩号 (distance along).
        /// </summary>
        public double StationD { get; set; }

        /// <summary>
        /// 沟顶高程.
        /// </summary>
        public double TopElevation { get; set; }

        /// <summary>
        /// 沟底高程.
        /// </summary>
        public double BottomElevation { get; set; }

        /// <summary>
        /// 沟深 (top minus bottom).
        /// </summary>
        public double DitchDepth { get; set; }

        /// <summary>
        /// 到下一断面的沟底纵坡.
        /// </summary>
        public double SlopeRate { get; set; }

        /// <summary>
        /// 排水方向.
        /// </summary>
        public DrainageDirection drainToward { get; set; }
    }

    /// <summary>
    /// 排水沟断面.
    /// </summary>
    public class DitchSec : DitchSecBase
    {
    }

    /// <summary>
    /// 侧沟断面.
    /// </summary>
    public class SideDitchSec : DitchSecBase
    {
    }

    /// <summary>
    /// 波折线边沟断面.
    /// </summary>
    public class SlopeDitchSec : DitchSecBase
    {
    }
}
