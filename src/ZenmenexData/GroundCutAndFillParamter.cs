using Zenmenex.Kernel.EC;

namespace ZenmenexData
{
    /// <summary>
    /// 地面/网格边坡的填挖参数.
    /// </summary>
    public class GroundCutAndFillParamter : SubgradeBaseEntity
    {
        /// <summary>
        /// true = 填方, false = 挖方.
        /// </summary>
        public bool ifFill { get; set; }

        /// <summary>
        /// 所依据的地形 (DTM) 元素 ID.
        /// </summary>
        public int DTMID { get; set; }
    }
}
