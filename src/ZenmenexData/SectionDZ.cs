using System.Collections.Generic;

namespace ZenmenexData
{
    /// <summary>
    /// 断面地质, as read from a section file. Point coordinates are (offset from the centre line,
    /// elevation relative to ZZGC).
    /// </summary>
    public class SectionDZ
    {
        public SectionDZ()
        {
            DCXs = new List<DCX>();
            DCDHInfos = new List<ZCInfo>();
            DWInfos = new List<ZCInfo>();
        }

        /// <summary>
        /// 断面沿线路的距离; negative when the station is not on the alignment.
        /// </summary>
        public double Station { get; set; }

        /// <summary>
        /// 中桩高程.
        /// </summary>
        public double ZZGC { get; set; }

        /// <summary>
        /// 地层线: [0] is the ground line, the others are geology boundaries.
        /// </summary>
        public List<DCX> DCXs { get; set; }

        /// <summary>
        /// 地层代号标注.
        /// </summary>
        public List<ZCInfo> DCDHInfos { get; set; }

        /// <summary>
        /// 其他文字标注.
        /// </summary>
        public List<ZCInfo> DWInfos { get; set; }

        /// <summary>
        /// 所属的横断面记录.
        /// </summary>
        public SGSection SGSection { get; set; }
    }
}
