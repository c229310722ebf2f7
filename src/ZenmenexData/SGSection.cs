using System;

namespace ZenmenexData
{
    /// <summary>
    /// 一个横断面的地面/地质记录. Sorted by Station.
    /// </summary>
    public class SGSection : IComparable<SGSection>
    {
        /// <summary>
        /// 断面沿线路的距离 (distance along).
        /// </summary>
        public double Station { get; set; }

        /// <summary>
        /// 断面地质, which links back to this section.
        /// </summary>
        public SectionDZ SectionDZ { get; set; }

        public int CompareTo(SGSection other)
        {
            if (other == null)
            {
                return 1;
            }
            return Station.CompareTo(other.Station);
        }
    }
}
