// Stand-in for the host's API (Bentley.GeometryNET), not the real library: curve primitives (line
// strings and elliptic/circular arcs), curve vectors, stroking, XY curve-curve intersections and
// the B-spline calls the add-in makes, written from the add-in's call sites.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Bentley.GeometryNET
{
    public class FacetOptions
    {
        // Largest distance from a stroke chord to its arc (0: not used).
        public double ChordTolerance { get; set; }

        // Largest turn of one stroke along an arc (radians); the chord tolerance may make strokes shorter.
        internal double AngleTolerance { get; set; } = Math.PI / 8;

        // Dense strokes for measuring (ranges, areas, volumes).
        internal static FacetOptions Fine => new FacetOptions { AngleTolerance = Math.PI / 360 };
    }

    public class CurvePrimitive
    {
        public enum CurvePrimitiveType { LineString, Arc }

        private readonly CurvePrimitiveType type;
        private readonly List<DPoint3d> points;        // line string vertices
        private readonly DPoint3d center;              // arc: center + vector0 cos(t) + vector90 sin(t)
        private readonly DVector3d vector0, vector90;
        private readonly double startRadians, sweepRadians;

        private CurvePrimitive(List<DPoint3d> points) { type = CurvePrimitiveType.LineString; this.points = points; }

        private CurvePrimitive(DPoint3d center, DVector3d vector0, DVector3d vector90, double startRadians, double sweepRadians)
        {
            type = CurvePrimitiveType.Arc;
            this.center = center; this.vector0 = vector0; this.vector90 = vector90;
            this.startRadians = startRadians; this.sweepRadians = sweepRadians;
        }

        // Fractions of an intersection piece on its parent primitive (set by CurveCurve only).
        internal double StartFraction { get; private set; }
        internal double EndFraction { get; private set; }

        internal static CurvePrimitive CreateLineString(IEnumerable<DPoint3d> points) => new CurvePrimitive(new List<DPoint3d>(points));

        // Arc point at angle t: center + vector0 cos(t) + vector90 sin(t), t from startRadians through
        // startRadians + sweepRadians. Perpendicular vectors of equal length give a circular arc of that
        // radius (counterclockwise about vector0 x vector90 for a positive sweep).
        internal static CurvePrimitive CreateArc(DPoint3d center, DVector3d vector0, DVector3d vector90, double startRadians, double sweepRadians) =>
            new CurvePrimitive(center, vector0, vector90, startRadians, sweepRadians);

        public CurvePrimitiveType GetCurvePrimitiveType() => type;

        // Appends the vertices of a line string to the caller's list; false (nothing added) for an arc.
        public bool TryGetLineString(List<DPoint3d> points)
        {
            if (type != CurvePrimitiveType.LineString) { return false; }
            points.AddRange(this.points);
            return true;
        }

        // The vertex list of a line string (the primitive's own list); for an arc, dense strokes.
        internal IList<DPoint3d> Points => type == CurvePrimitiveType.LineString ? points : ArcPoints(FacetOptions.Fine);

        internal DPoint3d StartPoint => type == CurvePrimitiveType.Arc ? ArcPoint(startRadians) : points.Count > 0 ? points[0] : DPoint3d.Zero;
        internal DPoint3d EndPoint => type == CurvePrimitiveType.Arc ? ArcPoint(startRadians + sweepRadians) : points.Count > 0 ? points[points.Count - 1] : DPoint3d.Zero;

        internal bool IsSinglePoint => type == CurvePrimitiveType.LineString && points.Count == 1;

        internal double Length()
        {
            if (type == CurvePrimitiveType.LineString) { return PolylineLength(points); }
            double r0 = vector0.Magnitude, r90 = vector90.Magnitude;
            if (Math.Abs(r0 - r90) <= 1e-12 * r0 && Math.Abs(vector0.DotProduct(vector90)) <= 1e-12 * r0 * r90)
            {
                return r0 * Math.Abs(sweepRadians);
            }
            return PolylineLength(ArcPoints(new FacetOptions { AngleTolerance = Math.PI / 3600 }));
        }

        // A line-string copy: the vertices of a line string, or chords along an arc.
        internal CurvePrimitive Stroke(FacetOptions options) =>
            CreateLineString(type == CurvePrimitiveType.LineString ? points : ArcPoints(options ?? new FacetOptions()));

        internal CurvePrimitive Transform(DTransform3d transform) => type == CurvePrimitiveType.LineString
            ? CreateLineString(points.Select(transform.Multiply))
            : CreateArc(transform.Multiply(center), transform.MultiplyVector(vector0), transform.MultiplyVector(vector90), startRadians, sweepRadians);

        internal static CurvePrimitive CreateIntersectionPiece(IEnumerable<DPoint3d> points, double startFraction, double endFraction)
        {
            var piece = CreateLineString(points);
            piece.StartFraction = startFraction;
            piece.EndFraction = endFraction;
            return piece;
        }

        internal static double PolylineLength(IList<DPoint3d> pts)
        {
            double sum = 0;
            for (int i = 0; i + 1 < pts.Count; i++) { sum += pts[i].Distance(pts[i + 1]); }
            return sum;
        }

        private DPoint3d ArcPoint(double t) => DPoint3d.Add(center, vector0, Math.Cos(t), vector90, Math.Sin(t));

        private List<DPoint3d> ArcPoints(FacetOptions options)
        {
            double r = Math.Max(vector0.Magnitude, vector90.Magnitude);
            double step = options.AngleTolerance > 0 ? Math.Min(options.AngleTolerance, Math.PI / 2) : Math.PI / 8;
            if (options.ChordTolerance > 0 && options.ChordTolerance < r)
            {
                // Sagitta r (1 - cos(step / 2)) within the chord tolerance.
                step = Math.Min(step, 2 * Math.Acos(1 - options.ChordTolerance / r));
            }
            int n = (int)Math.Max(1, Math.Min(100000, Math.Ceiling(Math.Abs(sweepRadians) / step)));
            var result = new List<DPoint3d>(n + 1);
            for (int i = 0; i <= n; i++) { result.Add(ArcPoint(startRadians + sweepRadians * i / n)); }
            return result;
        }
    }

    public class CurveVector : IEnumerable<CurvePrimitive>
    {
        public enum BoundaryType { Open, Outer }

        private readonly List<CurvePrimitive> primitives = new List<CurvePrimitive>();

        private CurveVector(BoundaryType boundary) { Boundary = boundary; }

        internal BoundaryType Boundary { get; }

        public static CurveVector Create(BoundaryType type) => new CurveVector(type);

        // One line string through the points; an Outer loop is closed by repeating the first point.
        internal static CurveVector CreateLinear(IEnumerable<DPoint3d> points, BoundaryType type)
        {
            var list = new List<DPoint3d>(points);
            if (type == BoundaryType.Outer && list.Count > 1 && list[0] != list[list.Count - 1]) { list.Add(list[0]); }
            var curve = new CurveVector(type);
            curve.Add(CurvePrimitive.CreateLineString(list));
            return curve;
        }

        internal void Add(CurvePrimitive primitive) => primitives.Add(primitive);

        public int Count => primitives.Count;
        internal CurvePrimitive this[int index] => primitives[index];

        public IEnumerator<CurvePrimitive> GetEnumerator() => primitives.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        // Start of the first primitive and end of the last; false (zero points) when empty.
        public bool GetStartEnd(out DPoint3d start, out DPoint3d end)
        {
            if (primitives.Count == 0) { start = end = DPoint3d.Zero; return false; }
            start = primitives[0].StartPoint;
            end = primitives[primitives.Count - 1].EndPoint;
            return true;
        }

        // The same boundary type, each primitive replaced by its line-string strokes.
        public CurveVector Stroke(FacetOptions options)
        {
            var result = new CurveVector(Boundary);
            foreach (var p in primitives) { result.Add(p.Stroke(options)); }
            return result;
        }

        internal CurveVector Transform(DTransform3d transform)
        {
            var result = new CurveVector(Boundary);
            foreach (var p in primitives) { result.Add(p.Transform(transform)); }
            return result;
        }

        // All primitives' strokes joined into one point list (a repeated joint point kept once).
        internal IList<DPoint3d> StrokedPoints(FacetOptions options = null)
        {
            var result = new List<DPoint3d>();
            foreach (var p in primitives)
            {
                foreach (var q in p.Stroke(options ?? FacetOptions.Fine).Points)
                {
                    if (result.Count == 0 || result[result.Count - 1] != q) { result.Add(q); }
                }
            }
            return result;
        }

        // The strokes as a closed loop, without the closing repeat of the first point.
        internal IList<DPoint3d> LoopPoints(FacetOptions options = null)
        {
            var pts = StrokedPoints(options);
            if (pts.Count > 1 && pts[0] == pts[pts.Count - 1]) { pts.RemoveAt(pts.Count - 1); }
            return pts;
        }

        internal double Length() => primitives.Sum(p => p.Length());

        // Area vector of the loop (half the sum of the fan's cross products): its length is the
        // area of a planar loop and its direction the loop's normal (counterclockwise about it).
        internal DVector3d AreaNormal() => AreaNormal(LoopPoints());

        internal static DVector3d AreaNormal(IList<DPoint3d> loop)
        {
            var sum = new DVector3d(0, 0, 0);
            for (int i = 1; i + 1 < loop.Count; i++) { sum = DVector3d.Sum(sum, (loop[i] - loop[0]).CrossProduct(loop[i + 1] - loop[0])); }
            return sum * 0.5;
        }

        // Enclosed area of an Outer loop; 0 for an open curve.
        internal double Area() => Boundary == BoundaryType.Outer ? AreaNormal().Magnitude : 0;

        internal DRange3d Range() => DRange3d.FromPoints(StrokedPoints());
    }

    public static class CurveCurve
    {
        // Intersections in XY of every primitive of curveA with every primitive of curveB (arcs are
        // stroked densely). For each one, a piece is appended to intersectionA (on curveA) and the
        // matching piece to intersectionB (on curveB), at the same index, ordered along curveA: a single
        // point for a crossing or touch, two points for a collinear overlap. Each point keeps its own
        // curve's Z; fractions are along the primitive the point lies on.
        public static void IntersectionsXY(CurveVector intersectionA, CurveVector intersectionB, CurveVector curveA, CurveVector curveB)
        {
            var polysA = curveA.Select(p => new Polyline(p)).ToList();
            var polysB = curveB.Select(p => new Polyline(p)).ToList();
            var range = DRange3d.Union(curveA.Range(), curveB.Range());
            double tol = 1e-10 * Math.Max(1, Math.Sqrt(range.XSize * range.XSize + range.YSize * range.YSize));
            var hits = new List<Hit>();
            for (int ia = 0; ia < polysA.Count; ia++)
            {
                for (int ib = 0; ib < polysB.Count; ib++)
                {
                    var pa = polysA[ia].Pts;
                    var pb = polysB[ib].Pts;
                    for (int i = 0; i + 1 < pa.Count; i++)
                    {
                        for (int j = 0; j + 1 < pb.Count; j++)
                        {
                            SegmentPair(hits, polysA[ia], ia, i, polysB[ib], ib, j, tol);
                        }
                    }
                }
            }

            var kept = new List<Hit>();
            foreach (var h in hits.OrderBy(h => h.IndexA).ThenBy(h => h.FractionA0))
            {
                bool duplicate = h.Single && kept.Concat(hits.Where(o => !o.Single)).Any(o => o != h && o.IndexA == h.IndexA && o.IndexB == h.IndexB &&
                    (o.Single
                        ? o.PointsA[0].DistanceXY(h.PointsA[0]) <= tol && o.PointsB[0].DistanceXY(h.PointsB[0]) <= tol
                        : Within(h.FractionA0, o.FractionA0, o.FractionA1) && Within(h.FractionB0, o.FractionB0, o.FractionB1)));
                if (!duplicate) { kept.Add(h); }
            }
            foreach (var h in kept)
            {
                intersectionA.Add(CurvePrimitive.CreateIntersectionPiece(h.PointsA, h.FractionA0, h.FractionA1));
                intersectionB.Add(CurvePrimitive.CreateIntersectionPiece(h.PointsB, h.FractionB0, h.FractionB1));
            }
        }

        // True when the pieces at index are single points: their fractions and points (curveA's, curveB's).
        public static bool IsSinglePointPair(CurveVector intersectionA, CurveVector intersectionB, uint index,
            out double fractionA, out DPoint3d pointA, out double fractionB, out DPoint3d pointB)
        {
            if (index < intersectionA.Count && index < intersectionB.Count)
            {
                var a = intersectionA[(int)index];
                var b = intersectionB[(int)index];
                if (a.IsSinglePoint && b.IsSinglePoint)
                {
                    fractionA = a.StartFraction; pointA = a.StartPoint;
                    fractionB = b.StartFraction; pointB = b.StartPoint;
                    return true;
                }
            }
            fractionA = fractionB = 0;
            pointA = pointB = DPoint3d.Zero;
            return false;
        }

        private static bool Within(double f, double lo, double hi) => f >= Math.Min(lo, hi) - 1e-12 && f <= Math.Max(lo, hi) + 1e-12;

        private static void SegmentPair(List<Hit> hits, Polyline polyA, int ia, int i, Polyline polyB, int ib, int j, double tol)
        {
            const double eps = 1e-10;
            DPoint3d a0 = polyA.Pts[i], a1 = polyA.Pts[i + 1], b0 = polyB.Pts[j], b1 = polyB.Pts[j + 1];
            if (DSegment3d.LineFractionsXY(a0, a1, b0, b1, out double fa, out double fb))
            {
                if (fa < -eps || fa > 1 + eps || fb < -eps || fb > 1 + eps) { return; }
                fa = Math.Max(0, Math.Min(1, fa));
                fb = Math.Max(0, Math.Min(1, fb));
                hits.Add(Hit.Point(polyA, ia, i, fa, polyB, ib, j, fb));
                return;
            }

            // Parallel in XY (or a segment without XY length): only a collinear overlap counts.
            double dx = a1.X - a0.X, dy = a1.Y - a0.Y, len2 = dx * dx + dy * dy;
            if (len2 == 0) { return; }
            double len = Math.Sqrt(len2);
            double off0 = Math.Abs(dx * (b0.Y - a0.Y) - dy * (b0.X - a0.X)) / len;
            double off1 = Math.Abs(dx * (b1.Y - a0.Y) - dy * (b1.X - a0.X)) / len;
            if (off0 > tol || off1 > tol) { return; }
            double t0 = (dx * (b0.X - a0.X) + dy * (b0.Y - a0.Y)) / len2;
            double t1 = (dx * (b1.X - a0.X) + dy * (b1.Y - a0.Y)) / len2;
            double lo = Math.Max(0, Math.Min(t0, t1)), hi = Math.Min(1, Math.Max(t0, t1));
            double tolT = tol / len;
            if (hi < lo - tolT) { return; }
            Func<double, double> onB = t => t1 == t0 ? 0 : Math.Max(0, Math.Min(1, (t - t0) / (t1 - t0)));
            if (hi - lo <= tolT)
            {
                double t = 0.5 * (lo + hi);
                hits.Add(Hit.Point(polyA, ia, i, t, polyB, ib, j, onB(t)));
            }
            else
            {
                hits.Add(Hit.Overlap(polyA, ia, i, lo, hi, polyB, ib, j, onB(lo), onB(hi)));
            }
        }

        private sealed class Polyline
        {
            internal readonly IList<DPoint3d> Pts;
            private readonly double[] cumulative;
            private readonly double total;

            internal Polyline(CurvePrimitive primitive)
            {
                Pts = primitive.GetCurvePrimitiveType() == CurvePrimitive.CurvePrimitiveType.LineString
                    ? primitive.Points : primitive.Stroke(FacetOptions.Fine).Points;
                cumulative = new double[Math.Max(1, Pts.Count)];
                for (int i = 1; i < Pts.Count; i++) { cumulative[i] = cumulative[i - 1] + Pts[i - 1].Distance(Pts[i]); }
                total = cumulative[cumulative.Length - 1];
            }

            internal DPoint3d At(int segment, double t) => DPoint3d.Interpolate(Pts[segment], t, Pts[segment + 1]);

            internal double Fraction(int segment, double t) =>
                total == 0 ? 0 : (cumulative[segment] + t * (cumulative[segment + 1] - cumulative[segment])) / total;
        }

        private sealed class Hit
        {
            internal int IndexA, IndexB;
            internal bool Single;
            internal DPoint3d[] PointsA, PointsB;
            internal double FractionA0, FractionA1, FractionB0, FractionB1;

            internal static Hit Point(Polyline a, int ia, int i, double ta, Polyline b, int ib, int j, double tb) => new Hit
            {
                IndexA = ia, IndexB = ib, Single = true,
                PointsA = new[] { a.At(i, ta) }, PointsB = new[] { b.At(j, tb) },
                FractionA0 = a.Fraction(i, ta), FractionA1 = a.Fraction(i, ta),
                FractionB0 = b.Fraction(j, tb), FractionB1 = b.Fraction(j, tb),
            };

            internal static Hit Overlap(Polyline a, int ia, int i, double ta0, double ta1, Polyline b, int ib, int j, double tb0, double tb1) => new Hit
            {
                IndexA = ia, IndexB = ib, Single = false,
                PointsA = new[] { a.At(i, ta0), a.At(i, ta1) }, PointsB = new[] { b.At(j, tb0), b.At(j, tb1) },
                FractionA0 = a.Fraction(i, ta0), FractionA1 = a.Fraction(i, ta1),
                FractionB0 = b.Fraction(j, tb0), FractionB1 = b.Fraction(j, tb1),
            };
        }
    }

    public class MSBsplineCurve
    {
        private readonly DPoint3d[] poles;

        private MSBsplineCurve(DPoint3d[] poles) { this.poles = poles; }

        // Order 2 (straight pieces between the points, uniform knots); the add-in passes two points.
        public static MSBsplineCurve CreateFromPoints(DPoint3d[] points) => new MSBsplineCurve((DPoint3d[])points.Clone());

        // Appends the XY crossings of this curve with the line string, both first mapped through
        // matrix: the points on the curve and on the line string, and their parameters (0..1 over the
        // curve's or the line string's pieces, uniformly per piece).
        public void AddLineStringIntersectionsXY(List<DPoint3d> curvePoints, List<double> curveParams,
            List<DPoint3d> linePoints, List<double> lineParams, DPoint3d[] lineString, ref DMatrix4d matrix)
        {
            var m = matrix;
            var a = poles.Select(p => m.MultiplyAndRenormalize(p)).ToArray();
            var b = lineString.Select(p => m.MultiplyAndRenormalize(p)).ToArray();
            const double eps = 1e-10;
            for (int i = 0; i + 1 < a.Length; i++)
            {
                for (int j = 0; j + 1 < b.Length; j++)
                {
                    if (!DSegment3d.LineFractionsXY(a[i], a[i + 1], b[j], b[j + 1], out double fa, out double fb)) { continue; }
                    if (fa < -eps || fa > 1 + eps || fb < -eps || fb > 1 + eps) { continue; }
                    fa = Math.Max(0, Math.Min(1, fa));
                    fb = Math.Max(0, Math.Min(1, fb));
                    var onCurve = DPoint3d.Interpolate(poles[i], fa, poles[i + 1]);
                    var onLine = DPoint3d.Interpolate(lineString[j], fb, lineString[j + 1]);
                    if (curvePoints.Count > 0 && curvePoints[curvePoints.Count - 1] == onCurve && linePoints[linePoints.Count - 1] == onLine) { continue; }
                    curvePoints.Add(onCurve);
                    curveParams.Add((i + fa) / (poles.Length - 1));
                    linePoints.Add(onLine);
                    lineParams.Add((j + fb) / (lineString.Length - 1));
                }
            }
        }
    }
}
