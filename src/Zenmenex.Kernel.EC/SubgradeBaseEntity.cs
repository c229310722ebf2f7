using System.Collections.Generic;
using Bentley.GeometryNET;

namespace Zenmenex.Kernel.EC
{
    /// <summary>
    /// 路基部件的基本数据, the base of every component parameter class; stored as EC data on the
    /// component element. The per-station lists are indexed in step with Stations.
    /// </summary>
    public class SubgradeBaseEntity
    {
        public SubgradeBaseEntity()
        {
            Stations = new List<double>();
            jx_ps = new List<DPoint3d>();
            Normalvec = new List<DPoint3d>();
            Tangentvec = new List<DPoint3d>();
            SecPts = new List<DPoint3d>();
            SecEachNums = new List<int>();
        }

        /// <summary>
        /// 桩号 (distances along), ascending; First and Last give the covered range.
        /// </summary>
        public List<double> Stations { get; set; }

        /// <summary>
        /// 左右侧: 0 = left, otherwise right.
        /// </summary>
        public int lr { get; set; }

        /// <summary>
        /// 线路上的中间点, one per station.
        /// </summary>
        public List<DPoint3d> jx_ps { get; set; }

        /// <summary>
        /// 各点法向量, stored as points.
        /// </summary>
        public List<DPoint3d> Normalvec { get; set; }

        /// <summary>
        /// 各点切向量, stored as points.
        /// </summary>
        public List<DPoint3d> Tangentvec { get; set; }

        /// <summary>
        /// 所依据的路肩线的元素 ID.
        /// </summary>
        public int JointLineID { get; set; }

        /// <summary>
        /// 线路的元素 ID.
        /// </summary>
        public int AlignmentID { get; set; }

        /// <summary>
        /// 各断面的点, joined; SecEachNums holds the point count of each section.
        /// </summary>
        public List<DPoint3d> SecPts { get; set; }

        public List<int> SecEachNums { get; set; }
    }
}
