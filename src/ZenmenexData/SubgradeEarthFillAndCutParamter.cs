using System.Collections.Generic;

namespace ZenmenexData
{
    /// <summary>
    /// 路基土石方填挖参数.
    /// </summary>
    public class SubgradeEarthFillAndCutParamter
    {
        public SubgradeEarthFillAndCutParamter()
        {
            Stations = new List<double>();
        }

        /// <summary>
        /// 桩号范围 (First to Last).
        /// </summary>
        public List<double> Stations { get; set; }
    }
}
