using System;
using System.Collections.Generic;
using Bentley.GeometryNET;

namespace Kernelcpp
{
    public static class basic
    {
        /// <summary>
        /// 求横断面设计线与地面线之间的填方、挖方面积. Points are (X = horizontal position,
        /// Y = elevation); either line may run in either direction. Fill is the area where the
        /// design line is above the ground line, cut where it is below, both over the X range that
        /// the two lines cover together; the result is in the square of the input units. A line
        /// is read as a function of X: a vertical segment only joins its neighbours, and where a
        /// line doubles back the first segment over that X is used. Fewer than two points in
        /// either line gives 0 and 0.
        /// </summary>
        public static void darea(out double fill, out double cut, List<DPoint2d> designLine, List<DPoint2d> groundLine)
        {
            fill = 0;
            cut = 0;
            if (designLine == null || groundLine == null || designLine.Count < 2 || groundLine.Count < 2)
            {
                return;
            }

            double start = Math.Max(MinX(designLine), MinX(groundLine));
            double end = Math.Min(MaxX(designLine), MaxX(groundLine));
            if (!(end > start))
            {
                return;
            }

            // Between two neighbouring vertex X values both lines are straight, so the height
            // difference is linear there and its positive and negative parts integrate exactly.
            List<double> xs = new List<double>();
            xs.Add(start);
            xs.Add(end);
            AddInnerX(xs, designLine, start, end);
            AddInnerX(xs, groundLine, start, end);
            xs.Sort();

            for (int i = 0; i < xs.Count - 1; i++)
            {
                double x0 = xs[i];
                double x1 = xs[i + 1];
                double width = x1 - x0;
                if (!(width > 0))
                {
                    continue;
                }

                double middle = (x0 + x1) / 2;
                int d = FindSegment(designLine, middle);
                int g = FindSegment(groundLine, middle);
                if (d < 0 || g < 0)
                {
                    continue;
                }

                double h0 = YAt(designLine, d, x0) - YAt(groundLine, g, x0);
                double h1 = YAt(designLine, d, x1) - YAt(groundLine, g, x1);
                if (h0 >= 0 && h1 >= 0)
                {
                    fill += (h0 + h1) / 2 * width;
                }
                else if (h0 <= 0 && h1 <= 0)
                {
                    cut -= (h0 + h1) / 2 * width;
                }
                else
                {
                    // The lines cross inside the strip: two triangles meeting at the crossing.
                    double crossWidth = width * h0 / (h0 - h1);
                    double area0 = Math.Abs(h0) * crossWidth / 2;
                    double area1 = Math.Abs(h1) * (width - crossWidth) / 2;
                    if (h0 > 0)
                    {
                        fill += area0;
                        cut += area1;
                    }
                    else
                    {
                        cut += area0;
                        fill += area1;
                    }
                }
            }
        }

        private static double MinX(List<DPoint2d> line)
        {
            double min = line[0].X;
            foreach (DPoint2d p in line)
            {
                min = Math.Min(min, p.X);
            }
            return min;
        }

        private static double MaxX(List<DPoint2d> line)
        {
            double max = line[0].X;
            foreach (DPoint2d p in line)
            {
                max = Math.Max(max, p.X);
            }
            return max;
        }

        private static void AddInnerX(List<double> xs, List<DPoint2d> line, double start, double end)
        {
            foreach (DPoint2d p in line)
            {
                if (p.X > start && p.X < end)
                {
                    xs.Add(p.X);
                }
            }
        }

        /// <summary>
        /// Index of the first non-vertical segment whose X span holds x, or -1.
        /// </summary>
        private static int FindSegment(List<DPoint2d> line, double x)
        {
            for (int i = 0; i < line.Count - 1; i++)
            {
                double a = line[i].X;
                double b = line[i + 1].X;
                if (a != b && x >= Math.Min(a, b) && x <= Math.Max(a, b))
                {
                    return i;
                }
            }
            return -1;
        }

        private static double YAt(List<DPoint2d> line, int segment, double x)
        {
            DPoint2d a = line[segment];
            DPoint2d b = line[segment + 1];
            return a.Y + (b.Y - a.Y) * (x - a.X) / (b.X - a.X);
        }
    }
}
