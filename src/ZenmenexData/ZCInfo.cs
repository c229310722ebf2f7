using Bentley.GeometryNET;

namespace ZenmenexData
{
    /// <summary>
    /// 断面上的一条文字标注.
    /// </summary>
    public class ZCInfo
    {
        /// <summary>
        /// Position as (offset from the centre line, elevation relative to ZZGC).
        /// </summary>
        public DPoint3d Coordinates { get; set; }

        public string Text { get; set; }
    }
}
