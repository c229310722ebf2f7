// Stand-in for the host's API (Bentley.GeometryNET), not the real library: the solid primitives the
// add-in builds (extrusion, cone/cylinder, ruled sweep) and what the host measures on them (volume,
// surface area, range), written from the add-in's call sites.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Bentley.GeometryNET
{
    public class DgnExtrusionDetail
    {
        public DgnExtrusionDetail(CurveVector baseCurve, DVector3d extrusionVector, bool capped)
        {
            BaseCurve = baseCurve ?? throw new ArgumentNullException(nameof(baseCurve));
            ExtrusionVector = extrusionVector;
            Capped = capped;
        }

        internal CurveVector BaseCurve { get; }
        internal DVector3d ExtrusionVector { get; }
        internal bool Capped { get; }

        private bool Closed => BaseCurve.Boundary == CurveVector.BoundaryType.Outer;
        private IList<DPoint3d> BasePoints => Closed ? BaseCurve.LoopPoints() : BaseCurve.StrokedPoints();

        // Base area times the height along the extrusion vector (the vector's part along the base normal).
        internal double Volume() => Capped && Closed ? Math.Abs(BaseCurve.AreaNormal().DotProduct(ExtrusionVector)) : 0;

        internal double SurfaceArea()
        {
            var pts = BasePoints;
            int edges = Closed ? pts.Count : pts.Count - 1;
            double sides = 0;
            for (int i = 0; i < edges; i++) { sides += (pts[(i + 1) % pts.Count] - pts[i]).CrossProduct(ExtrusionVector).Magnitude; }
            return sides + (Capped && Closed ? 2 * BaseCurve.Area() : 0);
        }

        internal IList<DPoint3d> SamplePoints()
        {
            var pts = BasePoints;
            return pts.Concat(pts.Select(p => p + ExtrusionVector)).ToList();
        }

        internal DgnExtrusionDetail Transform(DTransform3d t) =>
            new DgnExtrusionDetail(BaseCurve.Transform(t), t.MultiplyVector(ExtrusionVector), Capped);
    }

    public class DgnConeDetail
    {
        // Circles of radiusA about centerA and radiusB about centerB, in the plane of vector0 and
        // vector90 (only their directions count).
        public DgnConeDetail(DPoint3d centerA, DPoint3d centerB, DVector3d vector0, DVector3d vector90, double radiusA, double radiusB, bool capped)
        {
            CenterA = centerA; CenterB = centerB;
            Vector0 = vector0; Vector90 = vector90;
            RadiusA = radiusA; RadiusB = radiusB;
            Capped = capped;
        }

        internal DPoint3d CenterA { get; }
        internal DPoint3d CenterB { get; }
        internal DVector3d Vector0 { get; }
        internal DVector3d Vector90 { get; }
        internal double RadiusA { get; }
        internal double RadiusB { get; }
        internal bool Capped { get; }

        // Orthonormal directions of the circles' plane; from the axis when the vectors give none.
        private void Basis(out DVector3d u0, out DVector3d u90)
        {
            if (Vector0.TryNormalize(out u0))
            {
                var w = DVector3d.Sum(Vector90, u0 * -Vector90.DotProduct(u0));
                if (w.TryNormalize(out u90) && w.Magnitude > 1e-12 * Vector90.Magnitude) { return; }
            }
            var axis = CenterB - CenterA;
            if (!axis.TryNormalize(out var n)) { n = DVector3d.UnitZ; }
            var seed = Math.Abs(n.Z) < 0.9 ? DVector3d.UnitZ : DVector3d.UnitX;
            n.CrossProduct(seed).TryNormalize(out u0);
            u90 = n.CrossProduct(u0);
        }

        // Distance between the circles' planes.
        private double Height()
        {
            Basis(out var u0, out var u90);
            return Math.Abs((CenterB - CenterA).DotProduct(u0.CrossProduct(u90)));
        }

        internal double Volume()
        {
            double ra = Math.Abs(RadiusA), rb = Math.Abs(RadiusB);
            return Capped ? Math.PI * Height() * (ra * ra + ra * rb + rb * rb) / 3 : 0;
        }

        // Lateral area of a right frustum of this height and radii, plus the two discs when capped.
        internal double SurfaceArea()
        {
            double ra = Math.Abs(RadiusA), rb = Math.Abs(RadiusB), h = Height();
            double lateral = Math.PI * (ra + rb) * Math.Sqrt((ra - rb) * (ra - rb) + h * h);
            return lateral + (Capped ? Math.PI * (ra * ra + rb * rb) : 0);
        }

        // Exact extent of the two circles.
        internal DRange3d Range()
        {
            Basis(out var u0, out var u90);
            var range = DRange3d.Null;
            foreach (var (c, r) in new[] { (CenterA, Math.Abs(RadiusA)), (CenterB, Math.Abs(RadiusB)) })
            {
                var e = new DVector3d(r * Math.Sqrt(u0.X * u0.X + u90.X * u90.X), r * Math.Sqrt(u0.Y * u0.Y + u90.Y * u90.Y), r * Math.Sqrt(u0.Z * u0.Z + u90.Z * u90.Z));
                range = range.Extend(c - e).Extend(c + e);
            }
            return range;
        }

        internal IList<DPoint3d> SamplePoints()
        {
            Basis(out var u0, out var u90);
            var pts = new List<DPoint3d>();
            foreach (var (c, r) in new[] { (CenterA, RadiusA), (CenterB, RadiusB) })
            {
                if (r == 0) { pts.Add(c); continue; }
                for (int i = 0; i < 36; i++)
                {
                    double t = i * Math.PI / 18;
                    pts.Add(DPoint3d.Add(c, u0, r * Math.Cos(t), u90, r * Math.Sin(t)));
                }
            }
            return pts;
        }

        // Radii scale with the transformed length of the first plane direction (a similarity).
        internal DgnConeDetail Transform(DTransform3d t)
        {
            Basis(out var u0, out var u90);
            var w0 = t.MultiplyVector(u0);
            double s = w0.Magnitude;
            return new DgnConeDetail(t.Multiply(CenterA), t.Multiply(CenterB), w0, t.MultiplyVector(u90), RadiusA * s, RadiusB * s, Capped);
        }
    }

    public class DgnRuledSweepDetail
    {
        // Ruled surfaces join each section curve to the next, in list order.
        public DgnRuledSweepDetail(IList<CurveVector> sectionCurves, bool capped)
        {
            SectionCurves = new List<CurveVector>(sectionCurves ?? throw new ArgumentNullException(nameof(sectionCurves)));
            Capped = capped;
        }

        internal IList<CurveVector> SectionCurves { get; }
        internal bool Capped { get; }

        private bool Closed => SectionCurves.Count >= 2 && SectionCurves.All(c => c.Boundary == CurveVector.BoundaryType.Outer);

        // Section loops with matching vertices: as given when all have the same count, otherwise each
        // resampled at the union of all sections' vertex positions (as fractions of the perimeter).
        private List<List<DPoint3d>> MatchedLoops()
        {
            var loops = SectionCurves.Select(c => (Closed ? c.LoopPoints() : c.StrokedPoints()).ToList()).ToList();
            if (loops.Count == 0 || loops.All(l => l.Count == loops[0].Count)) { return loops; }
            var fractions = new List<double>();
            foreach (double f in loops.SelectMany(l => VertexFractions(l, Closed)).OrderBy(f => f))
            {
                if (fractions.Count == 0 || f - fractions[fractions.Count - 1] > 1e-12) { fractions.Add(f); }
            }
            if (Closed && fractions.Count > 1 && fractions[fractions.Count - 1] >= 1 - 1e-12) { fractions.RemoveAt(fractions.Count - 1); }
            return loops.Select(l => fractions.Select(f => PointAtFraction(l, f, Closed)).ToList()).ToList();
        }

        private static double[] Cumulative(List<DPoint3d> pts, bool closed)
        {
            int edges = closed ? pts.Count : pts.Count - 1;
            var cum = new double[Math.Max(0, edges) + 1];
            for (int i = 0; i < edges; i++) { cum[i + 1] = cum[i] + pts[i].Distance(pts[(i + 1) % pts.Count]); }
            return cum;
        }

        private static IEnumerable<double> VertexFractions(List<DPoint3d> pts, bool closed)
        {
            var cum = Cumulative(pts, closed);
            double total = cum[cum.Length - 1];
            return cum.Take(pts.Count).Select(c => total == 0 ? 0 : c / total);
        }

        private static DPoint3d PointAtFraction(List<DPoint3d> pts, double f, bool closed)
        {
            if (pts.Count == 0) { return DPoint3d.Zero; }
            var cum = Cumulative(pts, closed);
            double d = f * cum[cum.Length - 1];
            for (int i = 0; i + 1 < cum.Length; i++)
            {
                if (d <= cum[i + 1] || i + 2 == cum.Length)
                {
                    double len = cum[i + 1] - cum[i];
                    return DPoint3d.Interpolate(pts[i], len == 0 ? 0 : (d - cum[i]) / len, pts[(i + 1) % pts.Count]);
                }
            }
            return pts[0];
        }

        // Bilinear patches between consecutive sections, visited as (p00, p10, p11, p01).
        private IEnumerable<DPoint3d[]> Patches(List<List<DPoint3d>> loops)
        {
            for (int s = 0; s + 1 < loops.Count; s++)
            {
                var a = loops[s];
                var b = loops[s + 1];
                int n = Math.Min(a.Count, b.Count);
                int edges = Closed ? n : n - 1;
                for (int e = 0; e < edges; e++)
                {
                    int e1 = (e + 1) % n;
                    yield return new[] { a[e], a[e1], b[e1], b[e] };
                }
            }
        }

        private static readonly double[] Gauss2Points = { 0.5 - 0.5 / Math.Sqrt(3), 0.5 + 0.5 / Math.Sqrt(3) };
        private static readonly double[] Gauss4Points = { 0.0694318442029737, 0.330009478207572, 0.669990521792428, 0.930568155797026 };
        private static readonly double[] Gauss4Weights = { 0.173927422568727, 0.326072577431273, 0.326072577431273, 0.173927422568727 };

        private static void Bilinear(DPoint3d[] q, double u, double v, out DPoint3d p, out DVector3d pu, out DVector3d pv)
        {
            var o = q[0];
            DVector3d d1 = q[1] - o, d2 = q[2] - o, d3 = q[3] - o;
            var rel = DVector3d.Sum(DVector3d.Sum(d1 * (u * (1 - v)), d2 * (u * v)), d3 * ((1 - u) * v));
            p = o + rel;
            pu = DVector3d.Sum(d1 * (1 - v), (q[2] - q[3]) * v);
            pv = DVector3d.Sum(d3 * (1 - u), (q[2] - q[1]) * u);
        }

        // Flux of the position field through a patch (exact: the integrand is quadratic in u and v).
        private static double PatchFlux(DPoint3d[] q)
        {
            double sum = 0;
            foreach (double u in Gauss2Points)
            {
                foreach (double v in Gauss2Points)
                {
                    Bilinear(q, u, v, out var p, out var pu, out var pv);
                    sum += 0.25 * new DVector3d(p.X, p.Y, p.Z).DotProduct(pu.CrossProduct(pv));
                }
            }
            return sum;
        }

        private static double PatchArea(DPoint3d[] q)
        {
            double sum = 0;
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    Bilinear(q, Gauss4Points[i], Gauss4Points[j], out _, out var pu, out var pv);
                    sum += Gauss4Weights[i] * Gauss4Weights[j] * pu.CrossProduct(pv).Magnitude;
                }
            }
            return sum;
        }

        // Flux of the position field through the fan of a loop (counterclockwise about its area vector).
        private static double CapFlux(List<DPoint3d> loop)
        {
            double sum = 0;
            for (int i = 1; i + 1 < loop.Count; i++)
            {
                var areaVector = (loop[i] - loop[0]).CrossProduct(loop[i + 1] - loop[0]) * 0.5;
                var centroid = new DVector3d((loop[0].X + loop[i].X + loop[i + 1].X) / 3, (loop[0].Y + loop[i].Y + loop[i + 1].Y) / 3, (loop[0].Z + loop[i].Z + loop[i + 1].Z) / 3);
                sum += centroid.DotProduct(areaVector);
            }
            return sum;
        }

        // Divergence theorem over the closed surface: ruled side patches, the first section reversed
        // and the last as given, i.e. the volume swept between the closed sections.
        internal double Volume()
        {
            if (!Capped || !Closed) { return 0; }
            var loops = MatchedLoops();
            double flux = Patches(loops).Sum(PatchFlux) - CapFlux(loops[0]) + CapFlux(loops[loops.Count - 1]);
            return Math.Abs(flux) / 3;
        }

        internal double SurfaceArea()
        {
            var loops = MatchedLoops();
            double sides = Patches(loops).Sum(PatchArea);
            if (Capped && Closed)
            {
                sides += CurveVector.AreaNormal(loops[0]).Magnitude + CurveVector.AreaNormal(loops[loops.Count - 1]).Magnitude;
            }
            return sides;
        }

        internal IList<DPoint3d> SamplePoints() => SectionCurves.SelectMany(c => c.StrokedPoints()).ToList();

        internal DgnRuledSweepDetail Transform(DTransform3d t) => new DgnRuledSweepDetail(SectionCurves.Select(c => c.Transform(t)).ToList(), Capped);
    }

    public class SolidPrimitive
    {
        private SolidPrimitive(DgnExtrusionDetail extrusion, DgnConeDetail cone, DgnRuledSweepDetail ruledSweep)
        {
            Extrusion = extrusion; Cone = cone; RuledSweep = ruledSweep;
        }

        // Exactly one of these is set.
        internal DgnExtrusionDetail Extrusion { get; }
        internal DgnConeDetail Cone { get; }
        internal DgnRuledSweepDetail RuledSweep { get; }

        public static SolidPrimitive CreateDgnExtrusion(DgnExtrusionDetail detail) =>
            new SolidPrimitive(detail ?? throw new ArgumentNullException(nameof(detail)), null, null);
        public static SolidPrimitive CreateDgnCone(DgnConeDetail detail) =>
            new SolidPrimitive(null, detail ?? throw new ArgumentNullException(nameof(detail)), null);
        public static SolidPrimitive CreateDgnRuledSweep(DgnRuledSweepDetail detail) =>
            new SolidPrimitive(null, null, detail ?? throw new ArgumentNullException(nameof(detail)));

        // Enclosed volume (0 for an uncapped solid or an open base/section curve).
        internal double Volume() => Extrusion?.Volume() ?? Cone?.Volume() ?? RuledSweep.Volume();

        internal double SurfaceArea() => Extrusion?.SurfaceArea() ?? Cone?.SurfaceArea() ?? RuledSweep.SurfaceArea();

        internal DRange3d Range() => Cone != null ? Cone.Range() : DRange3d.FromPoints(SamplePoints());

        // Points on the solid's boundary: section/base vertices (arcs stroked), 36 per cone circle.
        internal IList<DPoint3d> SamplePoints() => Extrusion?.SamplePoints() ?? Cone?.SamplePoints() ?? RuledSweep.SamplePoints();

        internal SolidPrimitive Transform(DTransform3d transform) => new SolidPrimitive(
            Extrusion?.Transform(transform), Cone?.Transform(transform), RuledSweep?.Transform(transform));
    }
}
