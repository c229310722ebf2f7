using System;
using System.Collections.Generic;
using System.Linq;
using Bentley.GeometryNET;
using Bentley.TerrainModelNET;

namespace Zenmenex.Kernel
{
    /// <summary>
    /// 地形模型扩展.
    /// </summary>
    public static class DTMExtension
    {
        /// <summary>
        /// 直线与地形的交点: where the line through start and end meets the terrain surface, in
        /// the terrain's units (UORs). The line is the vector start→end taken both ways: the first
        /// crossing at or after start towards end wins, else the nearest one behind start. So a
        /// short vertical probe finds the terrain above or below a point, and a segment that
        /// crosses the surface gives its first crossing (callers check that the hit lies on their
        /// segment). False, leaving intersection as it was, when the line misses the surface or
        /// start and end are the same point.
        /// </summary>
        public static bool IntersectVector(this DTM dtm, ref DPoint3d intersection, DPoint3d start, DPoint3d end)
        {
            double dx = end.X - start.X;
            double dy = end.Y - start.Y;
            double dz = end.Z - start.Z;
            double lengthXY2 = dx * dx + dy * dy;
            double length = Math.Sqrt(lengthXY2 + dz * dz);
            if (dtm == null || length == 0)
            {
                return false;
            }

            // A vertical line meets the surface at the surface point above or below start.
            if (Math.Sqrt(lengthXY2) <= 1e-9 * length)
            {
                DPoint3d surfacePoint;
                if (!TryGetSurfacePoint(dtm, start, out surfacePoint))
                {
                    return false;
                }

                intersection = surfacePoint;
                return true;
            }

            // The part of the line over the surface's extent, draped: between two draped points
            // the surface is one plane, so line and surface cross there at most once.
            double t0, t1;
            if (!GetExtentOnLine(dtm, start, dx, dy, out t0, out t1))
            {
                return false;
            }

            DPoint3d[] ends = { PointAt(start, dx, dy, dz, t0), PointAt(start, dx, dy, dz, t1) };
            List<DPoint3d> draped = dtm.DrapeLinearPoints(ends).Select(p => p.Coordinates).ToList();
            List<double> crossings = new List<double>();
            for (int i = 0; i < draped.Count; i++)
            {
                double ti = ((draped[i].X - start.X) * dx + (draped[i].Y - start.Y) * dy) / lengthXY2;
                double fi = start.Z + ti * dz - draped[i].Z;
                if (fi == 0)
                {
                    crossings.Add(ti);
                }

                if (i + 1 < draped.Count)
                {
                    double tj = ((draped[i + 1].X - start.X) * dx + (draped[i + 1].Y - start.Y) * dy) / lengthXY2;
                    double fj = start.Z + tj * dz - draped[i + 1].Z;
                    DPoint3d surfacePoint;
                    // Two draped points with the surface missing between them (a bay in its
                    // boundary) are not joined.
                    if (fi * fj < 0 && TryGetSurfacePoint(dtm, PointAt(start, dx, dy, dz, (ti + tj) / 2), out surfacePoint))
                    {
                        crossings.Add(ti + (tj - ti) * fi / (fi - fj));
                    }
                }
            }

            if (crossings.Count == 0)
            {
                return false;
            }

            const double ahead = -1e-12;
            double t = crossings.Any(c => c >= ahead) ? crossings.Where(c => c >= ahead).Min() : crossings.Max();
            intersection = PointAt(start, dx, dy, dz, t);
            return true;
        }

        private static DPoint3d PointAt(DPoint3d start, double dx, double dy, double dz, double t)
        {
            return new DPoint3d(start.X + t * dx, start.Y + t * dy, start.Z + t * dz);
        }

        /// <summary>
        /// The surface point at a point's XY; false where there is no surface.
        /// </summary>
        private static bool TryGetSurfacePoint(DTM dtm, DPoint3d point, out DPoint3d surfacePoint)
        {
            // A single point is draped only where it is over the surface.
            DTMDrapedLinearElementPoint draped = dtm.DrapeLinearPoints(new[] { point }).FirstOrDefault();
            surfacePoint = draped == null ? point : draped.Coordinates;
            return draped != null;
        }

        /// <summary>
        /// The parameters (0 at start, 1 at end) between which the line's XY lies over the box
        /// around the surface's boundary, a little enlarged; false when it passes by.
        /// </summary>
        private static bool GetExtentOnLine(DTM dtm, DPoint3d start, double dx, double dy, out double t0, out double t1)
        {
            t0 = double.NegativeInfinity;
            t1 = double.PositiveInfinity;
            DPoint3d[] boundary = dtm.GetBoundary();
            if (boundary == null || boundary.Length == 0)
            {
                return false;
            }

            double minX = boundary.Min(p => p.X);
            double maxX = boundary.Max(p => p.X);
            double minY = boundary.Min(p => p.Y);
            double maxY = boundary.Max(p => p.Y);
            double margin = 0.01 * Math.Max(maxX - minX, maxY - minY) + 1e-6;
            return Clip(start.X, dx, minX - margin, maxX + margin, ref t0, ref t1)
                && Clip(start.Y, dy, minY - margin, maxY + margin, ref t0, ref t1)
                && t0 < t1;
        }

        private static bool Clip(double origin, double direction, double min, double max, ref double t0, ref double t1)
        {
            if (direction == 0)
            {
                return origin >= min && origin <= max;
            }

            double a = (min - origin) / direction;
            double b = (max - origin) / direction;
            t0 = Math.Max(t0, Math.Min(a, b));
            t1 = Math.Min(t1, Math.Max(a, b));
            return true;
        }
    }
}
