namespace Zenmenex.Kernel
{
    /// <summary>
    /// 平面曲线表的一行：一个交点及其曲线. Stations are mileages, lengths and coordinates are in metres.
    /// </summary>
    public class PMX
    {
        /// <summary>
        /// 交点 E (X) 坐标.
        /// </summary>
        public double CoordinateE { get; set; }

        /// <summary>
        /// 交点 N (Y) 坐标.
        /// </summary>
        public double CoordinateN { get; set; }

        /// <summary>
        /// 圆曲线半径.
        /// </summary>
        public double CurveRadius { get; set; }

        /// <summary>
        /// 曲线长.
        /// </summary>
        public double CurveLength { get; set; }

        /// <summary>
        /// 前缓和曲线长.
        /// </summary>
        public double PreTransitionCurve { get; set; }

        /// <summary>
        /// 后缓和曲线长.
        /// </summary>
        public double SufTransitionCurve { get; set; }

        /// <summary>
        /// 偏角, in degrees.
        /// </summary>
        public double DeflectionAngle { get; set; }

        /// <summary>
        /// 前切线长.
        /// </summary>
        public double PreTangentLength { get; set; }

        /// <summary>
        /// 后切线长.
        /// </summary>
        public double NextTangentLength { get; set; }

        /// <summary>
        /// 夹直线长.
        /// </summary>
        public double IncludedLineLength { get; set; }

        /// <summary>
        /// ZH 点里程.
        /// </summary>
        public double ZHStation { get; set; }

        /// <summary>
        /// HZ 点里程.
        /// </summary>
        public double HZStation { get; set; }

        /// <summary>
        /// ZH 点里程冠号.
        /// </summary>
        public string StrZHFlag { get; set; }

        /// <summary>
        /// HZ 点里程冠号.
        /// </summary>
        public string StrHZFlag { get; set; }
    }
}
