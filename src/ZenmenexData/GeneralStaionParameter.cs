using System.Collections.Generic;

namespace ZenmenexData
{
    /// <summary>
    /// 车站默认参数, stored on elements of level "DefaultStationParam".
    /// </summary>
    public class GeneralStaionParameter
    {
        public GeneralStaionParameter()
        {
            Stations = new List<double>();
        }

        /// <summary>
        /// 适用的桩号范围 (First to Last).
        /// </summary>
        public List<double> Stations { get; set; }
    }
}
