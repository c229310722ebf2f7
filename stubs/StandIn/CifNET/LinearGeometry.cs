// Stand-in for the host's API (Bentley.CifNET.LinearGeometry): plan geometry of alignments and line
// strings (line, circular arc, clothoid spiral, complex chain, line string) with real math.
// Not the real library.
//
// Conventions (all in the XY plane; Z is carried along, interpolated on line strings):
// - distances along are plan (XY) lengths, directions are radians counterclockwise from the X axis;
// - a signed offset is NEGATIVE to the LEFT of the direction of travel and POSITIVE to the RIGHT
//   (the callers: JointLineFactory `Offset < 0 ? 0 : 1` with lr 0 = left normal, DtmtoSecFactory
//   `-leftWidth` / `rightWidth`); LinearPoint.NormalVector points LEFT, to the negative side
//   (BentleysecFactory reverses it so that a section file's positive offsets fall on the right);
// - Hand.Right = Hand.Clockwise and Hand.Left = Hand.CounterClockwise; the hand alone decides which
//   way an arc or spiral turns (the sign of a radius argument is ignored);
// - the elements a LinearComplex hands out tell distances along the whole chain (an alignment's
//   spiral's StartPoint.DistanceAlong is where it starts on the alignment); others start at 0.
using System;
using System.Collections.Generic;
using System.Linq;
using Bentley.GeometryNET;

namespace Bentley.CifNET.LinearGeometry
{
    public enum Hand { Clockwise = 0, CounterClockwise = 1, Right = Clockwise, Left = CounterClockwise }

    public enum SpiralType { Clothoid }

    /// <summary>A point on a linear element: where it is, its distance along, offset and directions.</summary>
    public class LinearPoint
    {
        internal LinearPoint(DPoint3d coordinates, double distanceAlong, double offset, double direction)
        {
            Coordinates = coordinates;
            DistanceAlong = distanceAlong;
            Offset = offset;
            TangentVector = new DVector3d(Math.Cos(direction), Math.Sin(direction));
            NormalVector = new DVector3d(-Math.Sin(direction), Math.Cos(direction));
        }

        public DPoint3d Coordinates { get; }
        public double DistanceAlong { get; }
        public double Offset { get; }
        public DVector3d TangentVector { get; }
        public DVector3d Tangent => TangentVector;
        public DVector3d NormalVector { get; }
    }

    public class LinearIntersectionCollection
    {
        private readonly List<DPoint3d> points;
        internal LinearIntersectionCollection(List<DPoint3d> points) { this.points = points; }
        public int Count => points.Count;
        public DPoint3d[] GetVertices() => points.ToArray();
    }

    public abstract class LinearElement
    {
        /// <summary>Chord tolerance for arcs and spirals handed out as line strings.</summary>
        internal const double CurveTolerance = 1e-5;

        /// <summary>
        /// Distance along at the element's start: 0, or for an element handed out by a complex, where
        /// it starts along the complex (its points then tell distances along the whole chain).
        /// </summary>
        internal double StartDistance { get; private set; }

        internal LinearElement Along(double startDistance)
        {
            var copy = (LinearElement)MemberwiseClone();
            copy.StartDistance = startDistance;
            return copy;
        }

        public abstract double Length { get; }

        /// <summary>Point at a local distance in 0..Length.</summary>
        internal abstract DPoint3d PointAt(double distance);

        /// <summary>Plan direction of travel (radians) at a distance in 0..Length.</summary>
        internal abstract double DirectionAt(double distance);

        /// <summary>Distance along (0..Length) of the point of the element nearest in XY.</summary>
        internal abstract double ClosestDistance(DPoint3d point);

        /// <summary>Distances at which chords stay within the tolerance, from 0 to Length.</summary>
        internal abstract List<double> StrokeDistances(double chordTolerance);

        internal virtual bool IsPolyline => false;

        internal virtual void AddPrimitives(CurveVector curve) => curve.Add(CurvePrimitive.CreateLineString(Stroke(CurveTolerance)));

        internal List<DPoint3d> Stroke(double chordTolerance) => StrokeDistances(chordTolerance).Select(PointAt).ToList();

        public LinearPoint StartPoint => At(StartDistance, 0);
        public LinearPoint EndPoint => At(StartDistance + Length, 0);

        public double GetLength(double tolerance) => Length;

        /// <summary>Beyond either end the element is extended along its end tangent.</summary>
        public LinearPoint GetPointAtDistanceOffset(double distanceAlong, double offset) => At(distanceAlong, offset);

        internal LinearPoint At(double distanceAlong, double offset)
        {
            double local = distanceAlong - StartDistance;
            double s = Math.Max(0, Math.Min(Length, local));
            var p = PointAt(s);
            double dir = DirectionAt(s);
            double extra = local - s;
            double dx = Math.Cos(dir), dy = Math.Sin(dir);
            p = new DPoint3d(p.X + extra * dx + offset * dy, p.Y + extra * dy - offset * dx, p.Z);
            return new LinearPoint(p, distanceAlong, offset, dir);
        }

        /// <summary>
        /// The nearest point of the element (XY) with its distance along and the signed offset of the
        /// given point from it (its component along the right normal; past an end, the lateral part).
        /// </summary>
        public LinearPoint ProjectPointOnPerpendicular(DPoint3d point)
        {
            double s = ClosestDistance(point);
            var foot = PointAt(s);
            double dir = DirectionAt(s);
            double offset = (point.X - foot.X) * Math.Sin(dir) - (point.Y - foot.Y) * Math.Cos(dir);
            return new LinearPoint(foot, StartDistance + s, offset, dir);
        }

        /// <summary>Crossings in XY with another element, ordered along this one (Z of this one).</summary>
        public LinearIntersectionCollection Intersect(LinearElement other)
        {
            var sa = StrokeDistances(Math.Max(Length, 1) * 1e-6);
            var sb = other.StrokeDistances(Math.Max(other.Length, 1) * 1e-6);
            var pa = sa.Select(PointAt).ToList();
            var pb = sb.Select(other.PointAt).ToList();
            var boxB = Enumerable.Range(0, Math.Max(0, pb.Count - 1)).Select(j => Box(pb[j], pb[j + 1])).ToList();
            double scale = Math.Max(1, pa.Concat(pb).Select(p => Math.Max(Math.Abs(p.X), Math.Abs(p.Y))).DefaultIfEmpty(1).Max());
            double tol = 1e-9 * scale;
            bool refine = !IsPolyline || !other.IsPolyline;
            var hits = new List<KeyValuePair<double, DPoint3d>>();
            for (int i = 0; i + 1 < pa.Count; i++)
            {
                var boxA = Box(pa[i], pa[i + 1]);
                for (int j = 0; j + 1 < pb.Count; j++)
                {
                    var bb = boxB[j];
                    if (boxA[0] > bb[2] + tol || bb[0] > boxA[2] + tol || boxA[1] > bb[3] + tol || bb[1] > boxA[3] + tol) { continue; }
                    if (!DSegment3d.LineFractionsXY(pa[i], pa[i + 1], pb[j], pb[j + 1], out double fa, out double fb)) { continue; }
                    const double eps = 1e-9;
                    if (fa < -eps || fa > 1 + eps || fb < -eps || fb > 1 + eps) { continue; }
                    double s = sa[i] + Math.Max(0, Math.Min(1, fa)) * (sa[i + 1] - sa[i]);
                    double t = sb[j] + Math.Max(0, Math.Min(1, fb)) * (sb[j + 1] - sb[j]);
                    if (refine) { Refine(other, ref s, ref t, tol); }
                    var hit = refine ? PointAt(s) : DPoint3d.Interpolate(pa[i], Math.Max(0, Math.Min(1, fa)), pa[i + 1]);
                    if (hits.All(h => h.Value.DistanceXY(hit) > tol * 1000)) { hits.Add(new KeyValuePair<double, DPoint3d>(s, hit)); }
                }
            }
            return new LinearIntersectionCollection(hits.OrderBy(h => h.Key).Select(h => h.Value).ToList());
        }

        private static double[] Box(DPoint3d a, DPoint3d b) =>
            new[] { Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Max(a.X, b.X), Math.Max(a.Y, b.Y) };

        // Newton steps on this(s) = other(t) in XY, kept inside both elements.
        private void Refine(LinearElement other, ref double s, ref double t, double tol)
        {
            for (int k = 0; k < 30; k++)
            {
                var a = PointAt(s);
                var b = other.PointAt(t);
                double da = DirectionAt(s), db = other.DirectionAt(t);
                double fx = a.X - b.X, fy = a.Y - b.Y;
                double c1 = Math.Cos(da), s1 = Math.Sin(da), c2 = Math.Cos(db), s2 = Math.Sin(db);
                double det = -c1 * s2 + c2 * s1;
                if (Math.Abs(det) < 1e-12) { return; }
                double ds = (fx * s2 - fy * c2) / det;
                double dt = (s1 * fx - c1 * fy) / det;
                s = Math.Max(0, Math.Min(Length, s + ds));
                t = Math.Max(0, Math.Min(other.Length, t + dt));
                if (Math.Abs(ds) + Math.Abs(dt) < tol * 1e-3) { return; }
            }
        }

        public CurveVector GetCurveVector()
        {
            var curve = CurveVector.Create(CurveVector.BoundaryType.Open);
            AddPrimitives(curve);
            return curve;
        }

        /// <summary>A line string through the curve's points (arcs stroked), in the curve's units.</summary>
        public static LinearElement CreateFromCurveVector(CurveVector curve, bool removeDuplicates)
        {
            var points = new List<DPoint3d>();
            foreach (var primitive in curve)
            {
                foreach (var p in primitive.Points)
                {
                    if (removeDuplicates && points.Count > 0 && points[points.Count - 1] == p) { continue; }
                    points.Add(p);
                }
            }
            return new LineString3d(points.ToArray());
        }

        internal static double DirectionXY(DPoint3d from, DPoint3d to) => Math.Atan2(to.Y - from.Y, to.X - from.X);

        internal static double SquaredXY(DPoint3d a, DPoint3d b) => (a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y);
    }

    public class Line : LinearElement
    {
        private readonly DPoint3d start, end;

        internal Line(DPoint3d start, DPoint3d end) { this.start = start; this.end = end; }

        public static Line Create1(DPoint3d start, DPoint3d end) => new Line(start, end);

        /// <summary>From the start along the direction; a negative length runs backwards.</summary>
        public static Line Create2(DPoint3d start, double direction, double length) =>
            new Line(start, new DPoint3d(start.X + length * Math.Cos(direction), start.Y + length * Math.Sin(direction), start.Z));

        internal DPoint3d Start => start;
        internal DPoint3d End => end;

        public double Direction => DirectionXY(start, end);
        public override double Length => start.DistanceXY(end);
        internal override bool IsPolyline => true;

        internal override DPoint3d PointAt(double distance) => Length == 0 ? start : DPoint3d.Interpolate(start, distance / Length, end);
        internal override double DirectionAt(double distance) => Direction;
        internal override List<double> StrokeDistances(double chordTolerance) => new List<double> { 0, Length };

        internal override double ClosestDistance(DPoint3d point)
        {
            double len2 = SquaredXY(start, end);
            if (len2 == 0) { return 0; }
            double t = ((point.X - start.X) * (end.X - start.X) + (point.Y - start.Y) * (end.Y - start.Y)) / len2;
            return Math.Max(0, Math.Min(1, t)) * Length;
        }
    }

    public class CircularArc : LinearElement
    {
        private readonly DPoint3d center;
        private readonly double radius, startAngle, sweep, turn;

        // startAngle: angle of the start point seen from the center; sweep signed (counterclockwise +).
        private CircularArc(DPoint3d center, double radius, double startAngle, double sweep, double turn)
        {
            this.center = center;
            this.radius = radius;
            this.startAngle = startAngle;
            this.sweep = sweep;
            this.turn = sweep > 0 ? 1 : sweep < 0 ? -1 : turn;
        }

        /// <summary>
        /// An arc from its start point: startDirection is the direction from the start point to the
        /// center, sweep the angle it turns through in the hand's sense (a negative sweep turns the
        /// other way round the same center).
        /// </summary>
        public static CircularArc Create12(DPoint3d start, double radius, double startDirection, double sweep, Hand hand)
        {
            double turn = hand == Hand.CounterClockwise ? 1 : -1;
            radius = Math.Abs(radius);
            var center = new DPoint3d(start.X + radius * Math.Cos(startDirection), start.Y + radius * Math.Sin(startDirection), start.Z);
            return new CircularArc(center, radius, startDirection + Math.PI, turn * sweep, turn);
        }

        /// <summary>An arc from its start point and start tangent, turning by a signed sweep.</summary>
        internal static CircularArc FromTangent(DPoint3d start, double tangentDirection, double radius, double signedSweep)
        {
            double turn = signedSweep < 0 ? -1 : 1;
            return Create12(start, radius, tangentDirection + turn * Math.PI / 2, Math.Abs(signedSweep), turn > 0 ? Hand.CounterClockwise : Hand.Clockwise);
        }

        public double Radius => radius;
        /// <summary>Tangent direction at the start.</summary>
        public double StartDirection => Math.Atan2(Math.Sin(startAngle + turn * Math.PI / 2), Math.Cos(startAngle + turn * Math.PI / 2));
        /// <summary>Signed: counterclockwise positive.</summary>
        public double SweepAngle => sweep;
        public override double Length => radius * Math.Abs(sweep);

        internal override DPoint3d PointAt(double distance)
        {
            double a = startAngle + turn * distance / radius;
            return new DPoint3d(center.X + radius * Math.Cos(a), center.Y + radius * Math.Sin(a), center.Z);
        }

        internal override double DirectionAt(double distance) => startAngle + turn * (distance / radius + Math.PI / 2);

        internal override double ClosestDistance(DPoint3d point)
        {
            if (point.DistanceXY(center) == 0) { return 0; }
            double a = turn * (Math.Atan2(point.Y - center.Y, point.X - center.X) - startAngle);
            a %= 2 * Math.PI;
            if (a < 0) { a += 2 * Math.PI; }
            if (a <= Math.Abs(sweep)) { return a * radius; }
            return SquaredXY(point, PointAt(0)) <= SquaredXY(point, PointAt(Length)) ? 0 : Length;
        }

        internal override List<double> StrokeDistances(double chordTolerance)
        {
            double step = Math.PI / 8;
            if (chordTolerance > 0 && chordTolerance < radius) { step = Math.Min(step, 2 * Math.Acos(1 - chordTolerance / radius)); }
            int n = (int)Math.Max(1, Math.Min(100000, Math.Ceiling(Math.Abs(sweep) / step)));
            return Enumerable.Range(0, n + 1).Select(i => Length * i / n).ToList();
        }

        internal override void AddPrimitives(CurveVector curve)
        {
            var v0 = new DVector3d(radius * Math.Cos(startAngle), radius * Math.Sin(startAngle));
            curve.Add(CurvePrimitive.CreateArc(center, v0, v0.Rotate90CCWXY(), 0, sweep));
        }
    }

    /// <summary>
    /// A transition spiral: curvature runs from 1/startRadius to 1/endRadius (radius 0 = straight)
    /// linearly in the distance (clothoid); position by numeric integration.
    /// </summary>
    public class Spiral : LinearElement
    {
        private static readonly double[] GaussX = { 0, -0.5384693101056831, 0.5384693101056831, -0.9061798459386640, 0.9061798459386640 };
        private static readonly double[] GaussW = { 0.5688888888888889, 0.4786286704993665, 0.4786286704993665, 0.2369268850561891, 0.2369268850561891 };

        private readonly DPoint3d start;
        private readonly double direction, length, k0, k1, turn;
        private readonly double startRadius, endRadius;
        private readonly DPoint3d[] nodes;
        private readonly double step;

        public Spiral(DPoint3d start, double startRadius, double endRadius, double length, double startDirection, SpiralType type, Hand hand)
        {
            this.start = start;
            this.startRadius = Math.Abs(startRadius);
            this.endRadius = Math.Abs(endRadius);
            this.length = Math.Abs(length);
            direction = startDirection;
            turn = hand == Hand.CounterClockwise ? 1 : -1;
            k0 = this.startRadius == 0 ? 0 : 1 / this.startRadius;
            k1 = this.endRadius == 0 ? 0 : 1 / this.endRadius;
            double totalTurn = this.length * Math.Max(k0, k1);
            int n = (int)Math.Max(16, Math.Min(4096, Math.Ceiling(totalTurn / 0.02)));
            step = this.length / n;
            nodes = new DPoint3d[n + 1];
            nodes[0] = start;
            for (int i = 0; i < n; i++) { nodes[i + 1] = Integrate(nodes[i], i * step, (i + 1) * step); }
        }

        internal double StartRadius => startRadius;
        internal double EndRadius => endRadius;
        internal Hand Hand => turn > 0 ? Hand.CounterClockwise : Hand.Clockwise;

        /// <summary>Tangent direction at the start.</summary>
        public double Direction => direction;
        /// <summary>Signed change of direction from start to end: counterclockwise positive.</summary>
        public double SweepAngle => Heading(length) - direction;
        public override double Length => length;

        private double Heading(double s)
        {
            if (length == 0) { return direction; }
            double t = s / length;
            return direction + turn * length * (k0 * t + (k1 - k0) * t * t / 2);
        }

        private DPoint3d Integrate(DPoint3d from, double s0, double s1)
        {
            double half = (s1 - s0) / 2, mid = (s0 + s1) / 2, x = 0, y = 0;
            for (int i = 0; i < GaussX.Length; i++)
            {
                double h = Heading(mid + half * GaussX[i]);
                x += GaussW[i] * Math.Cos(h);
                y += GaussW[i] * Math.Sin(h);
            }
            return new DPoint3d(from.X + half * x, from.Y + half * y, from.Z);
        }

        internal override DPoint3d PointAt(double distance)
        {
            if (step == 0) { return start; }
            int i = (int)Math.Max(0, Math.Min(nodes.Length - 2, Math.Floor(distance / step)));
            return Integrate(nodes[i], i * step, distance);
        }

        internal override double DirectionAt(double distance) => Heading(distance);

        internal override double ClosestDistance(DPoint3d point)
        {
            if (length == 0) { return 0; }
            int n = (nodes.Length - 1) * 4;
            int best = 0;
            double bestD = double.MaxValue;
            for (int i = 0; i <= n; i++)
            {
                double d = SquaredXY(point, PointAt(length * i / n));
                if (d < bestD) { bestD = d; best = i; }
            }
            double lo = length * Math.Max(0, best - 1) / n, hi = length * Math.Min(n, best + 1) / n;
            // The foot is where the tangent is square to the line to the point: (P(s) - point)·T(s)
            // goes from negative to positive; bisect on its sign (ends: the nearer end).
            if (Along(point, lo) >= 0) { return lo; }
            if (Along(point, hi) <= 0) { return hi; }
            for (int k = 0; k < 200 && hi - lo > 1e-15 * Math.Max(1, length); k++)
            {
                double mid = (lo + hi) / 2;
                if (Along(point, mid) < 0) { lo = mid; } else { hi = mid; }
            }
            return (lo + hi) / 2;
        }

        private double Along(DPoint3d point, double s)
        {
            var p = PointAt(s);
            double h = Heading(s);
            return (p.X - point.X) * Math.Cos(h) + (p.Y - point.Y) * Math.Sin(h);
        }

        internal override List<double> StrokeDistances(double chordTolerance)
        {
            double kMax = Math.Max(k0, k1);
            int n = 1;
            if (kMax > 0 && chordTolerance > 0)
            {
                n = (int)Math.Max(4, Math.Min(100000, Math.Ceiling(length / Math.Sqrt(8 * chordTolerance / kMax))));
            }
            return Enumerable.Range(0, n + 1).Select(i => length * i / n).ToList();
        }
    }

    /// <summary>A chain of linear elements, each starting where the one before ends.</summary>
    public class LinearComplex : LinearElement
    {
        private readonly LinearElement[] elements;
        private readonly double[] starts;

        internal LinearComplex(IEnumerable<LinearElement> elements)
        {
            this.elements = elements.ToArray();
            starts = new double[this.elements.Length + 1];
            for (int i = 0; i < this.elements.Length; i++) { starts[i + 1] = starts[i] + this.elements[i].Length; }
        }

        /// <summary>Throws when an element starts farther than the tolerance (XY) from the end of the one before.</summary>
        public static LinearComplex Create1(LinearElement[] elements, bool a, bool b, double tolerance)
        {
            if (elements == null || elements.Length == 0) { throw new ArgumentException("LinearComplex: no elements"); }
            for (int i = 1; i < elements.Length; i++)
            {
                double gap = elements[i - 1].EndPoint.Coordinates.DistanceXY(elements[i].StartPoint.Coordinates);
                if (gap > tolerance)
                {
                    throw new ArgumentException($"LinearComplex: element {i} starts {gap:0.######} from the end of element {i - 1} (gap tolerance {tolerance})");
                }
            }
            return new LinearComplex(elements);
        }

        public LinearElement[] GetSubLinearElements() => elements.Select((e, i) => e.Along(StartDistance + starts[i])).ToArray();

        public override double Length => starts[starts.Length - 1];
        internal override bool IsPolyline => elements.All(e => e.IsPolyline);

        private int IndexAt(double distance)
        {
            for (int i = 0; i < elements.Length - 1; i++)
            {
                if (distance < starts[i + 1]) { return i; }
            }
            return elements.Length - 1;
        }

        internal override DPoint3d PointAt(double distance)
        {
            int i = IndexAt(distance);
            return elements[i].PointAt(Math.Max(0, Math.Min(elements[i].Length, distance - starts[i])));
        }

        internal override double DirectionAt(double distance)
        {
            int i = IndexAt(distance);
            return elements[i].DirectionAt(Math.Max(0, Math.Min(elements[i].Length, distance - starts[i])));
        }

        internal override double ClosestDistance(DPoint3d point)
        {
            double best = 0, bestD = double.MaxValue;
            for (int i = 0; i < elements.Length; i++)
            {
                double s = elements[i].ClosestDistance(point);
                double d = SquaredXY(point, elements[i].PointAt(s));
                if (d < bestD) { bestD = d; best = starts[i] + s; }
            }
            return best;
        }

        internal override List<double> StrokeDistances(double chordTolerance)
        {
            var result = new List<double>();
            for (int i = 0; i < elements.Length; i++)
            {
                foreach (var s in elements[i].StrokeDistances(chordTolerance))
                {
                    double d = starts[i] + s;
                    if (result.Count == 0 || d > result[result.Count - 1]) { result.Add(d); }
                }
            }
            return result;
        }

        internal override void AddPrimitives(CurveVector curve)
        {
            foreach (var e in elements) { e.AddPrimitives(curve); }
        }
    }

    /// <summary>A line string through its vertices (plan distances, Z interpolated).</summary>
    public class LineString3d : LinearElement
    {
        private readonly DPoint3d[] vertices;
        private readonly double[] cumulative;

        public LineString3d(DPoint3d[] points)
        {
            vertices = (DPoint3d[])points.Clone();
            cumulative = new double[Math.Max(1, vertices.Length)];
            for (int i = 1; i < vertices.Length; i++) { cumulative[i] = cumulative[i - 1] + vertices[i - 1].DistanceXY(vertices[i]); }
        }

        public DPoint3d[] Vertices => (DPoint3d[])vertices.Clone();
        public override double Length => cumulative[cumulative.Length - 1];
        internal override bool IsPolyline => true;

        /// <summary>The part between two distances along; reversed when the first is the larger.</summary>
        public LinearElement GetPartialByDistances(double startDistance, double endDistance)
        {
            double lo = Math.Max(0, Math.Min(Length, Math.Min(startDistance, endDistance) - StartDistance));
            double hi = Math.Max(0, Math.Min(Length, Math.Max(startDistance, endDistance) - StartDistance));
            var points = new List<DPoint3d> { PointAt(lo) };
            for (int i = 0; i < vertices.Length; i++)
            {
                if (cumulative[i] > lo && cumulative[i] < hi) { points.Add(vertices[i]); }
            }
            points.Add(PointAt(hi));
            if (startDistance > endDistance) { points.Reverse(); }
            return new LineString3d(points.ToArray());
        }

        // The segment holding the distance (segments of zero length skipped); -1 without any.
        private int SegmentAt(double distance)
        {
            int last = -1;
            for (int i = 0; i + 1 < vertices.Length; i++)
            {
                if (cumulative[i + 1] <= cumulative[i]) { continue; }
                last = i;
                if (distance < cumulative[i + 1]) { return i; }
            }
            return last;
        }

        internal override DPoint3d PointAt(double distance)
        {
            if (vertices.Length == 0) { return DPoint3d.Zero; }
            int i = SegmentAt(distance);
            if (i < 0) { return vertices[0]; }
            double t = (distance - cumulative[i]) / (cumulative[i + 1] - cumulative[i]);
            return DPoint3d.Interpolate(vertices[i], Math.Max(0, Math.Min(1, t)), vertices[i + 1]);
        }

        internal override double DirectionAt(double distance)
        {
            int i = SegmentAt(distance);
            return i < 0 ? 0 : DirectionXY(vertices[i], vertices[i + 1]);
        }

        internal override double ClosestDistance(DPoint3d point)
        {
            double best = 0, bestD = double.MaxValue;
            for (int i = 0; i + 1 < vertices.Length; i++)
            {
                double len = cumulative[i + 1] - cumulative[i];
                double t = 0;
                if (len > 0)
                {
                    t = ((point.X - vertices[i].X) * (vertices[i + 1].X - vertices[i].X) + (point.Y - vertices[i].Y) * (vertices[i + 1].Y - vertices[i].Y)) / (len * len);
                    t = Math.Max(0, Math.Min(1, t));
                }
                double d = SquaredXY(point, DPoint3d.Interpolate(vertices[i], t, vertices[i + 1]));
                if (d < bestD) { bestD = d; best = cumulative[i] + t * len; }
            }
            return best;
        }

        internal override List<double> StrokeDistances(double chordTolerance) => cumulative.ToList();

        internal override void AddPrimitives(CurveVector curve) => curve.Add(CurvePrimitive.CreateLineString(vertices));
    }
}
