namespace Zenmenex.Kernel
{
    /// <summary>
    /// 坡度表的一行：一个变坡点及其竖曲线.
    /// </summary>
    public class PDB
    {
        /// <summary>
        /// 变坡点里程.
        /// </summary>
        public double GradientChangePointStation { get; set; }

        /// <summary>
        /// 变坡点里程冠号.
        /// </summary>
        public string StrGradientChangePointStationFlag { get; set; }

        /// <summary>
        /// 变坡点设计高程.
        /// </summary>
        public double DesignElevation { get; set; }

        /// <summary>
        /// 坡长.
        /// </summary>
        public double Length { get; set; }

        /// <summary>
        /// 坡度, in per mille.
        /// </summary>
        public double Slope { get; set; }

        /// <summary>
        /// 竖曲线半径.
        /// </summary>
        public double VerticalCurveRadius { get; set; }

        /// <summary>
        /// 竖曲线长.
        /// </summary>
        public double VerticalCurveLength { get; set; }
    }
}
