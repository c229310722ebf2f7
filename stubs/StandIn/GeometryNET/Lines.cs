// Stand-in for the host's API (Bentley.GeometryNET), not the real library: segments, rays, planes
// and ranges, written from the add-in's call sites.
using System;
using System.Collections.Generic;

namespace Bentley.GeometryNET
{
    public struct DSegment3d
    {
        public DSegment3d(DPoint3d start, DPoint3d end) { StartPoint = start; EndPoint = end; }
        public DSegment3d(double x0, double y0, double z0, double x1, double y1, double z1)
            : this(new DPoint3d(x0, y0, z0), new DPoint3d(x1, y1, z1)) { }

        internal DPoint3d StartPoint { get; }
        internal DPoint3d EndPoint { get; }
        internal DPoint3d PointAtFraction(double fraction) => DPoint3d.Interpolate(StartPoint, fraction, EndPoint);

        // Intersection of the two segments' lines in XY (the segments extended both ways: a fraction
        // outside 0..1 is a hit on the extension). Each point is at its fraction on its own segment,
        // so the two points differ in Z. False (fractions 0, start points) when the lines are
        // parallel in XY or a segment has no XY length.
        public static bool IntersectXY(DSegment3d segmentA, DSegment3d segmentB,
            out double fractionA, out DPoint3d pointA, out double fractionB, out DPoint3d pointB)
        {
            if (!LineFractionsXY(segmentA.StartPoint, segmentA.EndPoint, segmentB.StartPoint, segmentB.EndPoint, out fractionA, out fractionB))
            {
                fractionA = fractionB = 0;
                pointA = segmentA.StartPoint;
                pointB = segmentB.StartPoint;
                return false;
            }
            pointA = segmentA.PointAtFraction(fractionA);
            pointB = segmentB.PointAtFraction(fractionB);
            return true;
        }

        // Fractions along a0-a1 and b0-b1 of their lines' XY crossing; false when parallel in XY.
        internal static bool LineFractionsXY(DPoint3d a0, DPoint3d a1, DPoint3d b0, DPoint3d b1, out double fa, out double fb)
        {
            double dax = a1.X - a0.X, day = a1.Y - a0.Y, dbx = b1.X - b0.X, dby = b1.Y - b0.Y;
            double denom = dax * dby - day * dbx;
            double scale = Math.Sqrt((dax * dax + day * day) * (dbx * dbx + dby * dby));
            if (scale == 0 || Math.Abs(denom) <= 1e-14 * scale) { fa = fb = 0; return false; }
            double wx = b0.X - a0.X, wy = b0.Y - a0.Y;
            fa = (wx * dby - wy * dbx) / denom;
            fb = (wx * day - wy * dax) / denom;
            return true;
        }
    }

    public struct DRay3d
    {
        public DRay3d(DPoint3d origin, DVector3d direction) { Origin = origin; Direction = direction; }

        internal DPoint3d Origin { get; }
        internal DVector3d Direction { get; }
    }

    public struct DPlane3d
    {
        public DPlane3d(DPoint3d origin, DVector3d normal) { Origin = origin; Normal = normal; }

        internal DPoint3d Origin { get; }
        internal DVector3d Normal { get; }

        // Point where the ray's line meets the plane; rayFraction is in units of the ray's direction
        // vector (point = origin + rayFraction * direction, negative behind the origin). False, with
        // fraction 0 and the zero point, when the ray is parallel to the plane or the normal is zero.
        public static bool Intersect(DPlane3d plane, DRay3d ray, out double rayFraction, out DPoint3d point)
        {
            double denom = plane.Normal.DotProduct(ray.Direction);
            double scale = plane.Normal.Magnitude * ray.Direction.Magnitude;
            if (scale == 0 || Math.Abs(denom) <= 1e-14 * scale)
            {
                rayFraction = 0;
                point = DPoint3d.Zero;
                return false;
            }
            rayFraction = plane.Normal.DotProduct(plane.Origin - ray.Origin) / denom;
            point = DPoint3d.Add(ray.Origin, ray.Direction, rayFraction);
            return true;
        }
    }

    public struct DRange3d
    {
        private readonly DPoint3d low, high;
        private readonly bool hasPoints;

        private DRange3d(DPoint3d low, DPoint3d high) { this.low = low; this.high = high; hasPoints = true; }

        // A range with no points (default): Low and High are zero and the sizes are 0.
        internal static DRange3d Null => default;
        internal bool IsNull => !hasPoints;

        internal static DRange3d FromPoints(IEnumerable<DPoint3d> points)
        {
            var range = Null;
            if (points != null) { foreach (var p in points) { range = range.Extend(p); } }
            return range;
        }

        internal DRange3d Extend(DPoint3d p) => !hasPoints ? new DRange3d(p, p) : new DRange3d(
            new DPoint3d(Math.Min(low.X, p.X), Math.Min(low.Y, p.Y), Math.Min(low.Z, p.Z)),
            new DPoint3d(Math.Max(high.X, p.X), Math.Max(high.Y, p.Y), Math.Max(high.Z, p.Z)));

        internal static DRange3d Union(DRange3d a, DRange3d b) => !b.hasPoints ? a : a.Extend(b.low).Extend(b.high);

        public DPoint3d Low => low;
        public DPoint3d High => high;
        public double XSize => high.X - low.X;
        internal double YSize => high.Y - low.Y;
        internal double ZSize => high.Z - low.Z;
    }
}
