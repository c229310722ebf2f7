// Stand-in for the host's API (Bentley.CifNET.LinearGeometry, profile part): vertical geometry in
// (distance along, elevation) space, X = distance along and Y = elevation of each DPoint3d. Grade
// lines and circular vertical curves with real math. Not the real library.
using System;
using System.Collections.Generic;
using System.Linq;
using Bentley.GeometryNET;

namespace Bentley.CifNET.LinearGeometry
{
    public class ProfilePoint
    {
        internal ProfilePoint(DPoint3d coordinates) { Coordinates = coordinates; }
        public DPoint3d Coordinates { get; }
    }

    public abstract class ProfileElement
    {
        internal abstract DPoint3d Start { get; }
        internal abstract DPoint3d End { get; }

        /// <summary>Elevation at a distance inside the element's range.</summary>
        internal abstract double YAt(double x);

        /// <summary>Grade (dY/dX) at a distance inside the element's range.</summary>
        internal abstract double SlopeAt(double x);

        internal double MinX => Math.Min(Start.X, End.X);
        internal double MaxX => Math.Max(Start.X, End.X);

        public ProfilePoint StartPoint => new ProfilePoint(Start);
        public ProfilePoint EndPoint => new ProfilePoint(End);

        /// <summary>Horizontal length (the span of distance along).</summary>
        public double Length => MaxX - MinX;

        /// <summary>Elevation at a distance along; outside the element, along its end grade.</summary>
        public double GetYAtX(double x)
        {
            if (x < MinX) { return YAt(MinX) + SlopeAt(MinX) * (x - MinX); }
            if (x > MaxX) { return YAt(MaxX) + SlopeAt(MaxX) * (x - MaxX); }
            return YAt(x);
        }

        internal virtual IEnumerable<ProfileElement> Parts() { yield return this; }

        /// <summary>
        /// The vertical intersection points of a profile: (distance, elevation, vertical curve
        /// radius), the start and end with radius 0, a junction of two grade lines with radius 0.
        /// </summary>
        internal List<double[]> ToVpis()
        {
            var parts = Parts().ToList();
            var vpis = new List<double[]>();
            void Add(DPoint3d p, double r)
            {
                if (vpis.Count == 0 || Math.Abs(vpis[vpis.Count - 1][0] - p.X) > 1e-9) { vpis.Add(new[] { p.X, p.Y, r }); }
            }
            if (parts.Count == 0) { return vpis; }
            Add(parts[0].Start, 0);
            for (int i = 0; i < parts.Count; i++)
            {
                if (parts[i] is ProfileCircularArc arc) { Add(arc.VPIPoint, arc.Radius); }
                else if (i + 1 < parts.Count && parts[i + 1] is ProfileLine) { Add(parts[i].End, 0); }
            }
            Add(parts[parts.Count - 1].End, 0);
            return vpis;
        }

        /// <summary>Grade lines between the vertical intersection points, each rounded by a circular arc of its radius.</summary>
        internal static ProfileComplex FromVpis(IList<double[]> vpis)
        {
            var parts = new List<ProfileElement>();
            var from = new DPoint3d(vpis[0][0], vpis[0][1]);
            for (int i = 1; i < vpis.Count; i++)
            {
                var vpi = new DPoint3d(vpis[i][0], vpis[i][1]);
                if (i < vpis.Count - 1 && vpis[i][2] > 0)
                {
                    var before = new ProfileLine(new DPoint3d(vpis[i - 1][0], vpis[i - 1][1]), vpi);
                    var after = new ProfileLine(vpi, new DPoint3d(vpis[i + 1][0], vpis[i + 1][1]));
                    var arcs = ProfileCircularArcConstructor.CreateTangentCircularArcTwoElementsByRadius(before, after, vpis[i][2]);
                    if (arcs.Length == 2)
                    {
                        double cross = (vpi.X - before.Start.X) * (after.End.Y - vpi.Y) - (vpi.Y - before.Start.Y) * (after.End.X - vpi.X);
                        var arc = arcs[cross > 0 ? 0 : 1];
                        if (arc.Start.X - from.X > 1e-9) { parts.Add(new ProfileLine(from, arc.Start)); }
                        parts.Add(arc);
                        from = arc.End;
                        continue;
                    }
                }
                if (vpi.X - from.X > 1e-9) { parts.Add(new ProfileLine(from, vpi)); }
                from = vpi;
            }
            return new ProfileComplex(parts.ToArray());
        }
    }

    public class ProfileLine : ProfileElement
    {
        private readonly DPoint3d start, end;

        public ProfileLine(DPoint3d start, DPoint3d end)
        {
            this.start = new DPoint3d(start.X, start.Y);
            this.end = new DPoint3d(end.X, end.Y);
        }

        internal override DPoint3d Start => start;
        internal override DPoint3d End => end;
        internal override double SlopeAt(double x) => end.X == start.X ? 0 : (end.Y - start.Y) / (end.X - start.X);
        internal override double YAt(double x) => start.Y + SlopeAt(x) * (x - start.X);
    }

    /// <summary>A circular vertical curve: center, radius, the side it turns to, its VPI.</summary>
    public class ProfileCircularArc : ProfileElement
    {
        private readonly DPoint3d start, end, center, vpi;
        private readonly double radius, turn;

        // turn +1: counterclockwise in (X, Y), i.e. a sag with the center above; -1: a crest.
        internal ProfileCircularArc(DPoint3d start, DPoint3d end, DPoint3d center, DPoint3d vpi, double radius, double turn)
        {
            this.start = start;
            this.end = end;
            this.center = center;
            this.vpi = vpi;
            this.radius = radius;
            this.turn = turn;
        }

        public double Radius => radius;
        public DPoint3d VPIPoint => vpi;
        internal override DPoint3d Start => start;
        internal override DPoint3d End => end;

        internal override double YAt(double x)
        {
            double dx = x - center.X;
            return center.Y - turn * Math.Sqrt(Math.Max(0, radius * radius - dx * dx));
        }

        internal override double SlopeAt(double x)
        {
            double dx = x - center.X;
            double root = Math.Sqrt(Math.Max(1e-300, radius * radius - dx * dx));
            return turn * dx / root;
        }
    }

    public static class ProfileCircularArcConstructor
    {
        /// <summary>
        /// The circles of the radius tangent to both elements' lines: [0] turns counterclockwise
        /// (a sag, center above), [1] clockwise (a crest, center below). Each runs from its tangent
        /// point on the first line to the one on the second. Empty when the lines are parallel or
        /// the radius is not positive.
        /// </summary>
        public static ProfileCircularArc[] CreateTangentCircularArcTwoElementsByRadius(ProfileElement first, ProfileElement second, double radius)
        {
            var u1 = Unit(first.Start, first.End);
            var u2 = Unit(second.Start, second.End);
            double cross = u1.X * u2.Y - u1.Y * u2.X;
            if (radius <= 0 || Math.Abs(cross) < 1e-12) { return new ProfileCircularArc[0]; }
            if (!DSegment3d.LineFractionsXY(first.Start, first.End, second.Start, second.End, out double fa, out _))
            {
                return new ProfileCircularArc[0];
            }
            var vpi = DPoint3d.Interpolate(first.Start, fa, first.End);
            return new[] { Fillet(vpi, u1, u2, cross, radius, 1), Fillet(vpi, u1, u2, cross, radius, -1) };
        }

        private static ProfileCircularArc Fillet(DPoint3d vpi, DVector3d u1, DVector3d u2, double cross, double radius, double turn)
        {
            // Center at distance turn*radius along both left normals: v·n1 = v·n2 = turn*radius.
            double n1x = -u1.Y, n1y = u1.X, n2x = -u2.Y, n2y = u2.X;
            double r = turn * radius;
            var center = new DPoint3d(vpi.X + r * (n2y - n1y) / cross, vpi.Y + r * (n1x - n2x) / cross);
            var start = new DPoint3d(center.X - r * n1x, center.Y - r * n1y);
            var end = new DPoint3d(center.X - r * n2x, center.Y - r * n2y);
            return new ProfileCircularArc(start, end, center, new DPoint3d(vpi.X, vpi.Y), radius, turn);
        }

        private static DVector3d Unit(DPoint3d a, DPoint3d b)
        {
            new DVector3d(b.X - a.X, b.Y - a.Y).TryNormalize(out var u);
            return u;
        }
    }

    public class ProfileComplex : ProfileElement
    {
        private readonly ProfileElement[] elements;

        public ProfileComplex(ProfileElement[] elements) { this.elements = (ProfileElement[])elements.Clone(); }

        public ProfileElement[] GetSubProfileElements() => (ProfileElement[])elements.Clone();

        internal override DPoint3d Start => elements.Length == 0 ? DPoint3d.Zero : elements[0].Start;
        internal override DPoint3d End => elements.Length == 0 ? DPoint3d.Zero : elements[elements.Length - 1].End;
        internal override IEnumerable<ProfileElement> Parts() => elements.SelectMany(e => e.Parts());

        private ProfileElement PartAt(double x) => Parts().FirstOrDefault(p => x >= p.MinX && x <= p.MaxX) ?? Parts().First();

        internal override double YAt(double x) => elements.Length == 0 ? 0 : PartAt(x).GetYAtX(x);
        internal override double SlopeAt(double x) => elements.Length == 0 ? 0 : PartAt(x).SlopeAt(Math.Max(PartAt(x).MinX, Math.Min(PartAt(x).MaxX, x)));
    }
}
