// Stand-in for the host's API (Bentley.TerrainModelNET): a terrain model built from points and
// breaklines, triangulated by NetTopologySuite, draped on for real. Not the real library.
//
// The DTM has no units of its own: it works in whatever units its points were given in (the add-in
// gives UORs). Heights are interpolated on the triangles (plane through the three vertices).
// Breaklines are noded (split where they cross, at the mean of their heights) and handed to the
// conforming Delaunay triangulation; where that gives up (very sharp angles between breaklines) they
// are densified with points at their own heights and triangulated plainly.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Bentley.GeometryNET;
using NetTopologySuite.Geometries;
using NetTopologySuite.Index.Strtree;
using NetTopologySuite.Triangulate;

namespace Bentley.TerrainModelNET
{
    public enum DTMFeatureType { Breakline }

    public enum DTMEdgeOption { RemoveMaxSide }

    public class DTM
    {
        internal List<DPoint3d> PointFeatures = new List<DPoint3d>();
        internal List<List<DPoint3d>> Breaklines = new List<List<DPoint3d>>();
        internal double PointTolerance;
        internal double LineTolerance;
        internal double MaxSide = double.PositiveInfinity;
        internal Tin Surface;

        public DTM() { }

        public void AddPointFeature(IEnumerable<DPoint3d> points)
        {
            PointFeatures.AddRange(points);
            Surface = null;
        }

        public void AddLinearFeature(IEnumerable<DPoint3d> points, DTMFeatureType type)
        {
            Breaklines.Add(points.ToList());
            Surface = null;
        }

        public void SetTriangulationParameters(double pointTolerance, double lineTolerance, DTMEdgeOption edgeOption, double maxSide)
        {
            PointTolerance = Math.Max(0, pointTolerance);
            LineTolerance = Math.Max(0, lineTolerance);
            MaxSide = edgeOption == DTMEdgeOption.RemoveMaxSide && maxSide > 0 ? maxSide : double.PositiveInfinity;
        }

        public void Triangulate() { Surface = Tin.Build(PointFeatures, Breaklines, PointTolerance, LineTolerance, MaxSide); }

        /// <summary>The point with Z on the surface; outside the surface (or before Triangulate) Z is 0.</summary>
        public DTMDrapedPoint DrapePoint(DPoint3d point)
        {
            double z = 0;
            Surface?.TryZ(point.X, point.Y, out z);
            return new DTMDrapedPoint(new DPoint3d(point.X, point.Y, z));
        }

        /// <summary>The line draped: its ends and every crossing of a triangle edge, in order, where over the surface.</summary>
        public DTMDrapedLinearElement DrapeLinearPoints(DPoint3d[] points)
        {
            var result = new List<DTMDrapedLinearElementPoint>();
            if (Surface == null || points == null) { return new DTMDrapedLinearElement(result); }
            var ends = points.Length == 1 ? new[] { points[0], points[0] } : points;
            for (int i = 0; i + 1 < ends.Length; i++)
            {
                DPoint3d a = ends[i], b = ends[i + 1];
                foreach (double t in Surface.Crossings(a, b))
                {
                    double x = a.X + t * (b.X - a.X), y = a.Y + t * (b.Y - a.Y);
                    if (!Surface.TryZ(x, y, out double z)) { continue; }
                    var p = new DPoint3d(x, y, z);
                    if (result.Count > 0 && result[result.Count - 1].Coordinates.DistanceXY(p) <= Surface.Eps) { continue; }
                    result.Add(new DTMDrapedLinearElementPoint(p));
                }
            }
            return new DTMDrapedLinearElement(result);
        }

        /// <summary>The outer boundary of the triangulated surface, closed (first point repeated last).</summary>
        public DPoint3d[] GetBoundary() => Surface?.Boundary() ?? new DPoint3d[0];

        /// <summary>A copy with its own feature lists; the triangulation (never changed once built) is shared.</summary>
        internal DTM Copy()
        {
            var copy = (DTM)MemberwiseClone();
            copy.PointFeatures = new List<DPoint3d>(PointFeatures);
            copy.Breaklines = Breaklines.Select(b => new List<DPoint3d>(b)).ToList();
            return copy;
        }

        internal DTM Transformed(DTransform3d transform)
        {
            var copy = Copy();
            copy.PointFeatures = PointFeatures.Select(p => transform.Multiply(p)).ToList();
            copy.Breaklines = Breaklines.Select(b => b.Select(p => transform.Multiply(p)).ToList()).ToList();
            if (Surface != null) { copy.Triangulate(); }
            return copy;
        }
    }

    public class DTMDrapedPoint
    {
        internal DTMDrapedPoint(DPoint3d coordinates) { Coordinates = coordinates; }
        public DPoint3d Coordinates { get; }
    }

    public class DTMDrapedLinearElementPoint
    {
        internal DTMDrapedLinearElementPoint(DPoint3d coordinates) { Coordinates = coordinates; }
        public DPoint3d Coordinates { get; }
    }

    public class DTMDrapedLinearElement : IEnumerable<DTMDrapedLinearElementPoint>
    {
        private readonly List<DTMDrapedLinearElementPoint> points;
        internal DTMDrapedLinearElement(List<DTMDrapedLinearElementPoint> points) { this.points = points; }
        public IEnumerator<DTMDrapedLinearElementPoint> GetEnumerator() => points.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>A triangulated irregular network: vertices with Z and counter-clockwise triangles.</summary>
    internal sealed class Tin
    {
        private readonly List<DPoint3d> vertices;
        private readonly List<int[]> triangles;
        private readonly STRtree<int> index = new STRtree<int>();
        /// <summary>Length below which two places count as one (relative to the surface's extent).</summary>
        internal readonly double Eps;

        private Tin(List<DPoint3d> vertices, List<int[]> triangles, double eps)
        {
            this.vertices = vertices;
            this.triangles = triangles;
            Eps = eps;
            for (int i = 0; i < triangles.Count; i++) { index.Insert(Envelope(triangles[i]), i); }
            index.Build();
        }

        internal static Tin Build(IList<DPoint3d> points, IList<List<DPoint3d>> breaklines, double pointTolerance, double lineTolerance, double maxSide)
        {
            var all = points.Concat(breaklines.SelectMany(b => b)).ToList();
            if (all.Count == 0) { return new Tin(new List<DPoint3d>(), new List<int[]>(), 0); }
            double ox = all.Min(p => p.X), oy = all.Min(p => p.Y);
            double extent = Math.Max(all.Max(p => p.X) - ox, all.Max(p => p.Y) - oy);
            double eps = Math.Max(extent * 1e-12, 1e-12);
            var merger = new VertexMerger(Math.Max(pointTolerance, eps), ox, oy);
            foreach (var p in points) { merger.Add(p); }

            var segments = new List<(int A, int B)>();
            foreach (var line in breaklines)
            {
                var ids = line.Select(merger.Add).ToList();
                for (int i = 0; i + 1 < ids.Count; i++) { if (ids[i] != ids[i + 1]) { segments.Add((ids[i], ids[i + 1])); } }
            }
            var verts = merger.Vertices;
            segments = Node(verts, merger, segments, Math.Max(lineTolerance, eps));

            var factory = new GeometryFactory();
            var local = new Dictionary<(double, double), int>();
            var coords = new Coordinate[verts.Count];
            for (int i = 0; i < verts.Count; i++)
            {
                coords[i] = new Coordinate(verts[i].X - ox, verts[i].Y - oy);
                local[(coords[i].X, coords[i].Y)] = i;
            }

            Geometry tris;
            try
            {
                if (segments.Count > 0)
                {
                    var builder = new ConformingDelaunayTriangulationBuilder();
                    builder.SetSites(factory.CreateMultiPointFromCoords(coords));
                    builder.Constraints = factory.CreateMultiLineString(segments
                        .Select(s => factory.CreateLineString(new[] { coords[s.A], coords[s.B] })).ToArray());
                    tris = builder.GetTriangles(factory);
                }
                else
                {
                    var builder = new DelaunayTriangulationBuilder();
                    builder.SetSites(coords);
                    tris = builder.GetTriangles(factory);
                }
            }
            catch (Exception ex) when (segments.Count > 0)
            {
                // The conforming triangulation gives up on very sharp angles between breaklines: then
                // the breaklines are densified (points at their own heights) and triangulated plainly.
                StandIn.HostLog.Write("DTM: breaklines densified (" + ex.Message.Split('.')[0] + ")");
                double total = segments.Sum(sg => verts[sg.A].DistanceXY(verts[sg.B]));
                double step = Math.Max(extent / 100, total / 20000);
                foreach (var sg in segments)
                {
                    DPoint3d a = verts[sg.A], b = verts[sg.B];
                    int n = (int)Math.Ceiling(a.DistanceXY(b) / step);
                    for (int k = 1; k < n; k++) { merger.Add(DPoint3d.Interpolate(a, (double)k / n, b)); }
                }
                coords = verts.Select(v => new Coordinate(v.X - ox, v.Y - oy)).ToArray();
                for (int i = 0; i < coords.Length; i++) { local[(coords[i].X, coords[i].Y)] = i; }
                var builder = new DelaunayTriangulationBuilder();
                builder.SetSites(coords);
                tris = builder.GetTriangles(factory);
            }

            var triangles = new List<int[]>();
            for (int g = 0; g < tris.NumGeometries; g++)
            {
                var c = tris.GetGeometryN(g).Coordinates;
                if (c.Length < 3) { continue; }
                var tri = new int[3];
                for (int k = 0; k < 3; k++)
                {
                    if (!local.TryGetValue((c[k].X, c[k].Y), out tri[k]))
                    {
                        // A point the conforming triangulation added on a breakline: Z from that breakline.
                        var world = new DPoint3d(c[k].X + ox, c[k].Y + oy);
                        tri[k] = verts.Count;
                        verts.Add(new DPoint3d(world.X, world.Y, ZOnNearestSegment(verts, segments, world)));
                        local[(c[k].X, c[k].Y)] = tri[k];
                    }
                }
                double area2 = Cross(verts[tri[0]], verts[tri[1]], verts[tri[2]]);
                if (Math.Abs(area2) <= eps * extent) { continue; }
                if (area2 < 0) { (tri[1], tri[2]) = (tri[2], tri[1]); }
                triangles.Add(tri);
            }
            if (!double.IsInfinity(maxSide)) { triangles = RemoveLongBoundaryEdges(verts, triangles, maxSide); }
            return new Tin(verts, triangles, eps);
        }

        /// <summary>Splits breakline segments where they cross each other or pass through a vertex.</summary>
        private static List<(int A, int B)> Node(List<DPoint3d> verts, VertexMerger merger, List<(int A, int B)> segments, double tolerance)
        {
            if (segments.Count == 0) { return segments; }
            var splits = segments.Select(_ => new List<(double T, int V)>()).ToList();
            var segIndex = new STRtree<int>();
            for (int i = 0; i < segments.Count; i++)
            {
                var env = EnvelopeOf(verts[segments[i].A], verts[segments[i].B]);
                env.ExpandBy(tolerance);
                segIndex.Insert(env, i);
            }
            segIndex.Build();
            int originalCount = verts.Count;
            for (int s = 0; s < segments.Count; s++)
            {
                DPoint3d a = verts[segments[s].A], b = verts[segments[s].B];
                foreach (int o in segIndex.Query(EnvelopeOf(a, b)))
                {
                    if (o <= s) { continue; }
                    DPoint3d c = verts[segments[o].A], d = verts[segments[o].B];
                    double den = (b.X - a.X) * (d.Y - c.Y) - (b.Y - a.Y) * (d.X - c.X);
                    if (Math.Abs(den) < 1e-15 * (a.DistanceXY(b) * c.DistanceXY(d))) { continue; }
                    double t = ((c.X - a.X) * (d.Y - c.Y) - (c.Y - a.Y) * (d.X - c.X)) / den;
                    double u = ((c.X - a.X) * (b.Y - a.Y) - (c.Y - a.Y) * (b.X - a.X)) / den;
                    if (t <= 1e-12 || t >= 1 - 1e-12 || u <= 1e-12 || u >= 1 - 1e-12) { continue; }
                    double z = (a.Z + t * (b.Z - a.Z) + c.Z + u * (d.Z - c.Z)) / 2;
                    int v = merger.Add(new DPoint3d(a.X + t * (b.X - a.X), a.Y + t * (b.Y - a.Y), z));
                    splits[s].Add((t, v));
                    splits[o].Add((u, v));
                }
            }
            for (int v = 0; v < originalCount; v++)
            {
                var p = verts[v];
                foreach (int s in segIndex.Query(new Envelope(p.X, p.X, p.Y, p.Y)))
                {
                    if (segments[s].A == v || segments[s].B == v) { continue; }
                    DPoint3d a = verts[segments[s].A], b = verts[segments[s].B];
                    double len2 = (b.X - a.X) * (b.X - a.X) + (b.Y - a.Y) * (b.Y - a.Y);
                    double t = ((p.X - a.X) * (b.X - a.X) + (p.Y - a.Y) * (b.Y - a.Y)) / len2;
                    if (t > 0 && t < 1 && StandIn.Geometry2d.DistanceToSegmentXY(p, a, b) <= tolerance) { splits[s].Add((t, v)); }
                }
            }
            var result = new List<(int A, int B)>();
            var seen = new HashSet<(int, int)>();
            for (int s = 0; s < segments.Count; s++)
            {
                var chain = new[] { segments[s].A }.Concat(splits[s].OrderBy(x => x.T).Select(x => x.V)).Concat(new[] { segments[s].B }).ToList();
                for (int i = 0; i + 1 < chain.Count; i++)
                {
                    int p = chain[i], q = chain[i + 1];
                    if (p != q && seen.Add((Math.Min(p, q), Math.Max(p, q)))) { result.Add((p, q)); }
                }
            }
            return result;
        }

        private static double ZOnNearestSegment(List<DPoint3d> verts, List<(int A, int B)> segments, DPoint3d p)
        {
            double best = double.MaxValue, z = 0;
            foreach (var s in segments)
            {
                DPoint3d a = verts[s.A], b = verts[s.B];
                double d = StandIn.Geometry2d.DistanceToSegmentXY(p, a, b);
                if (d >= best) { continue; }
                best = d;
                double len = a.DistanceXY(b);
                double t = len == 0 ? 0 : Math.Max(0, Math.Min(1, a.DistanceXY(p) / len));
                z = a.Z + t * (b.Z - a.Z);
            }
            return z;
        }

        /// <summary>Removes, from the outside in, triangles that have a boundary side longer than maxSide (in XY).</summary>
        private static List<int[]> RemoveLongBoundaryEdges(List<DPoint3d> verts, List<int[]> triangles, double maxSide)
        {
            var edgeTris = new Dictionary<(int, int), List<int>>();
            for (int i = 0; i < triangles.Count; i++)
            {
                foreach (var e in Edges(triangles[i]))
                {
                    if (!edgeTris.TryGetValue(e, out var list)) { edgeTris[e] = list = new List<int>(); }
                    list.Add(i);
                }
            }
            var alive = Enumerable.Repeat(true, triangles.Count).ToArray();
            var queue = new Queue<int>(Enumerable.Range(0, triangles.Count));
            while (queue.Count > 0)
            {
                int i = queue.Dequeue();
                if (!alive[i]) { continue; }
                bool remove = Edges(triangles[i]).Any(e => edgeTris[e].Count == 1 && verts[e.Item1].DistanceXY(verts[e.Item2]) > maxSide);
                if (!remove) { continue; }
                alive[i] = false;
                foreach (var e in Edges(triangles[i]))
                {
                    edgeTris[e].Remove(i);
                    foreach (int n in edgeTris[e]) { queue.Enqueue(n); }
                }
            }
            return triangles.Where((t, i) => alive[i]).ToList();
        }

        private static IEnumerable<(int, int)> Edges(int[] t)
        {
            for (int k = 0; k < 3; k++)
            {
                int a = t[k], b = t[(k + 1) % 3];
                yield return (Math.Min(a, b), Math.Max(a, b));
            }
        }

        internal bool TryZ(double x, double y, out double z)
        {
            foreach (int i in index.Query(new Envelope(x - Eps, x + Eps, y - Eps, y + Eps)))
            {
                DPoint3d a = vertices[triangles[i][0]], b = vertices[triangles[i][1]], c = vertices[triangles[i][2]];
                double det = (b.X - a.X) * (c.Y - a.Y) - (c.X - a.X) * (b.Y - a.Y);
                double lb = ((c.X - x) * (a.Y - y) - (a.X - x) * (c.Y - y)) / det;
                double lc = ((a.X - x) * (b.Y - y) - (b.X - x) * (a.Y - y)) / det;
                double la = 1 - lb - lc;
                const double tol = -1e-9;
                if (la >= tol && lb >= tol && lc >= tol)
                {
                    z = a.Z + lb * (b.Z - a.Z) + lc * (c.Z - a.Z);
                    return true;
                }
            }
            z = 0;
            return false;
        }

        /// <summary>Fractions along a→b (XY) of its ends and of every crossing with a triangle edge, ascending.</summary>
        internal List<double> Crossings(DPoint3d a, DPoint3d b)
        {
            var ts = new List<double> { 0, 1 };
            double rx = b.X - a.X, ry = b.Y - a.Y, len2 = rx * rx + ry * ry;
            if (len2 > 0)
            {
                var env = EnvelopeOf(a, b);
                var done = new HashSet<(int, int)>();
                foreach (int i in index.Query(env))
                {
                    foreach (var e in Edges(triangles[i]))
                    {
                        if (!done.Add(e)) { continue; }
                        DPoint3d p = vertices[e.Item1], q = vertices[e.Item2];
                        double sx = q.X - p.X, sy = q.Y - p.Y;
                        double den = rx * sy - ry * sx;
                        double px = p.X - a.X, py = p.Y - a.Y;
                        if (Math.Abs(den) <= 1e-14 * Math.Sqrt(len2 * (sx * sx + sy * sy)))
                        {
                            if (Math.Abs(px * ry - py * rx) > Eps * Math.Sqrt(len2)) { continue; }
                            // Collinear with the line: its end points are crossings where they lie on it.
                            ts.Add((px * rx + py * ry) / len2);
                            ts.Add(((q.X - a.X) * rx + (q.Y - a.Y) * ry) / len2);
                            continue;
                        }
                        double t = (px * sy - py * sx) / den;
                        double u = (px * ry - py * rx) / den;
                        if (u >= -1e-12 && u <= 1 + 1e-12) { ts.Add(t); }
                    }
                }
            }
            var result = new List<double>();
            foreach (double t in ts.Where(t => t >= 0 && t <= 1).OrderBy(t => t))
            {
                if (result.Count == 0 || (t - result[result.Count - 1]) * Math.Sqrt(len2) > Eps) { result.Add(t); }
            }
            if (len2 > 0 && result[result.Count - 1] != 1) { result[result.Count - 1] = 1; }
            return result;
        }

        internal DPoint3d[] Boundary()
        {
            var directed = new HashSet<(int, int)>();
            foreach (var t in triangles) { for (int k = 0; k < 3; k++) { directed.Add((t[k], t[(k + 1) % 3])); } }
            var outgoing = new Dictionary<int, List<int>>();
            foreach (var e in directed.Where(e => !directed.Contains((e.Item2, e.Item1))))
            {
                if (!outgoing.TryGetValue(e.Item1, out var list)) { outgoing[e.Item1] = list = new List<int>(); }
                list.Add(e.Item2);
            }
            List<int> best = null;
            double bestArea = double.MinValue;
            foreach (int start in outgoing.Keys.OrderBy(k => k).ToList())
            {
                while (outgoing[start].Count > 0)
                {
                    var loop = new List<int> { start };
                    int current = start;
                    while (true)
                    {
                        var next = outgoing[current];
                        if (next.Count == 0) { break; }
                        int n = next[0];
                        next.RemoveAt(0);
                        if (n == start) { break; }
                        loop.Add(n);
                        current = n;
                    }
                    double area = 0;
                    for (int i = 0; i < loop.Count; i++)
                    {
                        var p = vertices[loop[i]];
                        var q = vertices[loop[(i + 1) % loop.Count]];
                        area += p.X * q.Y - q.X * p.Y;
                    }
                    if (loop.Count >= 3 && area > bestArea) { bestArea = area; best = loop; }
                }
            }
            if (best == null) { return new DPoint3d[0]; }
            return best.Concat(new[] { best[0] }).Select(i => vertices[i]).ToArray();
        }

        private Envelope Envelope(int[] t)
        {
            DPoint3d a = vertices[t[0]], b = vertices[t[1]], c = vertices[t[2]];
            return new Envelope(Math.Min(a.X, Math.Min(b.X, c.X)), Math.Max(a.X, Math.Max(b.X, c.X)),
                Math.Min(a.Y, Math.Min(b.Y, c.Y)), Math.Max(a.Y, Math.Max(b.Y, c.Y)));
        }

        private static Envelope EnvelopeOf(DPoint3d a, DPoint3d b) => new Envelope(a.X, b.X, a.Y, b.Y);

        private static double Cross(DPoint3d a, DPoint3d b, DPoint3d c) => (b.X - a.X) * (c.Y - a.Y) - (c.X - a.X) * (b.Y - a.Y);

        /// <summary>Merges points closer than the tolerance in XY (the first one's Z is kept).</summary>
        private sealed class VertexMerger
        {
            internal readonly List<DPoint3d> Vertices = new List<DPoint3d>();
            private readonly Dictionary<(long, long), List<int>> cells = new Dictionary<(long, long), List<int>>();
            private readonly double tolerance, ox, oy;

            internal VertexMerger(double tolerance, double ox, double oy) { this.tolerance = tolerance; this.ox = ox; this.oy = oy; }

            internal int Add(DPoint3d p)
            {
                long cx = (long)Math.Floor((p.X - ox) / tolerance), cy = (long)Math.Floor((p.Y - oy) / tolerance);
                for (long i = cx - 1; i <= cx + 1; i++)
                {
                    for (long j = cy - 1; j <= cy + 1; j++)
                    {
                        if (!cells.TryGetValue((i, j), out var list)) { continue; }
                        foreach (int v in list) { if (Vertices[v].DistanceXY(p) <= tolerance) { return v; } }
                    }
                }
                if (!cells.TryGetValue((cx, cy), out var own)) { cells[(cx, cy)] = own = new List<int>(); }
                own.Add(Vertices.Count);
                Vertices.Add(p);
                return Vertices.Count - 1;
            }
        }
    }
}
