using System.Collections.Generic;
using Bentley.GeometryNET;

namespace ZenmenexData
{
    /// <summary>
    /// 地层线: one ground or stratum polyline of a section.
    /// </summary>
    public class DCX
    {
        public DCX()
        {
            PointXYs = new List<DPoint3d>();
        }

        /// <summary>
        /// Points as (offset from the centre line, elevation relative to ZZGC); Z is not used.
        /// </summary>
        public List<DPoint3d> PointXYs { get; set; }

        /// <summary>
        /// 点数.
        /// </summary>
        public int NPoint
        {
            get
            {
                return PointXYs.Count;
            }
        }
    }
}
