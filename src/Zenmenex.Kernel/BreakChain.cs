namespace Zenmenex.Kernel
{
    /// <summary>
    /// 断链表的一行. The chain it opens runs from Dhylc up to NextDldZlc.
    /// </summary>
    public class BreakChain
    {
        /// <summary>
        /// 断链处的后里程 (where the previous chain ends).
        /// </summary>
        public double Dhzlc { get; set; }

        /// <summary>
        /// 断链处的前里程 (where this chain starts).
        /// </summary>
        public double Dhylc { get; set; }

        /// <summary>
        /// 下一个断链的后里程, i.e. the end mileage of this chain.
        /// </summary>
        public double NextDldZlc { get; set; }

        /// <summary>
        /// 后里程冠号.
        /// </summary>
        public string Zlcgh { get; set; }

        /// <summary>
        /// 前里程冠号.
        /// </summary>
        public string Ylcgh { get; set; }
    }
}
