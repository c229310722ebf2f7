using System;
using Bentley.GeometryNET;

namespace Zenmenex.Kernel.Geometry
{
    public static class BasicAlgorithm
    {
        /// <summary>
        /// 求线段所在直线与平面的交点. The plane passes through planeOrigin with normal
        /// planeNormal. Returns false, leaving intersection unchanged, when the segment has no
        /// length, the normal is zero or the segment is parallel to the plane. The hit may lie
        /// beyond the segment's ends; callers check that it is on the segment with their own
        /// tolerance, so a plane through a vertex is not lost to rounding.
        /// </summary>
        public static bool CalculateIntersectionPointWithSegmentAndPlane(DPoint3d segmentStart, DPoint3d segmentEnd, DPoint3d planeOrigin, DVector3d planeNormal, ref DPoint3d intersection)
        {
            double dx = segmentEnd.X - segmentStart.X;
            double dy = segmentEnd.Y - segmentStart.Y;
            double dz = segmentEnd.Z - segmentStart.Z;
            double nx = planeNormal.X;
            double ny = planeNormal.Y;
            double nz = planeNormal.Z;

            double segmentLength = Math.Sqrt(dx * dx + dy * dy + dz * dz);
            double normalLength = Math.Sqrt(nx * nx + ny * ny + nz * nz);
            if (segmentLength == 0 || normalLength == 0)
            {
                return false;
            }

            // n·d is how fast the segment approaches the plane; near zero it runs parallel.
            double denominator = nx * dx + ny * dy + nz * dz;
            if (Math.Abs(denominator) <= 1e-12 * segmentLength * normalLength)
            {
                return false;
            }

            // The point start + t * d with n·(point - origin) = 0; t = 0 at the start, 1 at the end.
            double t = (nx * (planeOrigin.X - segmentStart.X)
                + ny * (planeOrigin.Y - segmentStart.Y)
                + nz * (planeOrigin.Z - segmentStart.Z)) / denominator;
            intersection = new DPoint3d(segmentStart.X + t * dx, segmentStart.Y + t * dy,
                segmentStart.Z + t * dz);
            return true;
        }
    }
}
