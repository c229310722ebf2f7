using System.Collections.Generic;

namespace ZenmenexData
{
    /// <summary>
    /// 断面设计原则.
    /// </summary>
    public class Designprinciple
    {
        public Designprinciple()
        {
            HoriBankSlope = new List<double>();
            VertiBankSlope = new List<double>();
            siderDitchParam = new SiderDitchParamter();
        }

        /// <summary>
        /// 基床表层厚度.
        /// </summary>
        public double SurfaceBedThick { get; set; }

        /// <summary>
        /// 基床底层厚度.
        /// </summary>
        public double SurfaceBottomThick { get; set; }

        /// <summary>
        /// 路堤边坡坡率的水平部分 (ratio = HoriBankSlope[i] / VertiBankSlope[i]).
        /// </summary>
        public List<double> HoriBankSlope { get; set; }

        /// <summary>
        /// 路堤边坡坡率的竖直部分.
        /// </summary>
        public List<double> VertiBankSlope { get; set; }

        /// <summary>
        /// 侧沟参数.
        /// </summary>
        public SiderDitchParamter siderDitchParam { get; set; }
    }
}
