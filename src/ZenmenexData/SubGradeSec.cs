using System.Collections.Generic;

namespace ZenmenexData
{
    /// <summary>
    /// 一组横断面, stored as EC data on the alignment or on the sections' named group. The three
    /// lists are indexed in step.
    /// </summary>
    public class SubGradeSec
    {
        public SubGradeSec()
        {
            Stations = new List<double>();
            SecEleIDs = new List<int>();
            SecParams = new List<SecSectionParam>();
        }

        /// <summary>
        /// 断面沿线路的距离.
        /// </summary>
        public List<double> Stations { get; set; }

        /// <summary>
        /// 断面单元的元素 ID.
        /// </summary>
        public List<int> SecEleIDs { get; set; }

        /// <summary>
        /// 断面参数.
        /// </summary>
        public List<SecSectionParam> SecParams { get; set; }
    }
}
