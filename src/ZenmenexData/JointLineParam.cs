using System.Collections.Generic;
using Bentley.GeometryNET;

namespace ZenmenexData
{
    /// <summary>
    /// 路肩线 (joint line) 参数, stored as EC data on the joint line.
    /// </summary>
    public class JointLineParam
    {
        public JointLineParam()
        {
            pts = new List<DPoint3d>();
            SlopeNextPts = new List<DPoint3d>();
            secStations = new List<double>();
            HostIDs = new List<int>();
        }

        /// <summary>
        /// 中线的元素 ID; 0 = none.
        /// </summary>
        public int AlignmentID { get; set; }

        /// <summary>
        /// 左右侧: 0 for a negative offset, 1 otherwise.
        /// </summary>
        public int lr { get; set; }

        /// <summary>
        /// 起点桩号 (the lower distance along).
        /// </summary>
        public double startStaton { get; set; }

        /// <summary>
        /// 终点桩号 (the upper distance along).
        /// </summary>
        public double endStaton { get; set; }

        /// <summary>
        /// 路肩线的点.
        /// </summary>
        public List<DPoint3d> pts { get; set; }

        /// <summary>
        /// 下一条边坡线的点.
        /// </summary>
        public List<DPoint3d> SlopeNextPts { get; set; }

        /// <summary>
        /// 网格边坡的元素 ID; 0 = none.
        /// </summary>
        public int MeshSlopeID { get; set; }

        /// <summary>
        /// 用户确定过的断面桩号; may be null.
        /// </summary>
        public List<double> secStations { get; set; }

        /// <summary>
        /// 相关断面的元素 ID.
        /// </summary>
        public int SecID { get; set; }

        /// <summary>
        /// 宿主元素 ID.
        /// </summary>
        public int hostID { get; set; }

        /// <summary>
        /// 宿主元素 ID 集合.
        /// </summary>
        public List<int> HostIDs { get; set; }
    }
}
