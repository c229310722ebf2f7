using Zenmenex.Kernel.EC;

namespace ZenmenexData
{
    /// <summary>
    /// 侧沟参数; also the side-ditch part of Designprinciple.
    /// </summary>
    public class SiderDitchParamter : SubgradeBaseEntity
    {
        /// <summary>
        /// 沟深.
        /// </summary>
        public double gd { get; set; }

        /// <summary>
        /// 沟壁边坡坡率 m.
        /// </summary>
        public double m_bpl { get; set; }
    }
}
