using System.Collections.Generic;

namespace ZenmenexData
{
    /// <summary>
    /// 场坪参数.
    /// </summary>
    public class SubgradeSiteParam
    {
        public SubgradeSiteParam()
        {
            Stations = new List<double>();
        }

        /// <summary>
        /// true = 填方.
        /// </summary>
        public bool is_fill { get; set; }

        /// <summary>
        /// 桩号范围 (First to Last).
        /// </summary>
        public List<double> Stations { get; set; }
    }
}
