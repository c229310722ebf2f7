// Stand-in for the host's API (Bentley.DgnPlatformNET and Bentley.DgnPlatformNET.Elements): elements
// made from curve vectors and solid primitives, solid elements, solid bodies. Not the real library.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Bentley.DgnPlatformNET.Elements;
using Bentley.GeometryNET;
using StandIn;

namespace Bentley.DgnPlatformNET
{
    public static class DraftingElementSchema
    {
        /// <summary>A closed boundary becomes a shape, any other curve a line string (null when too short).</summary>
        public static Element ToElement(DgnModel model, CurveVector curve, Element template)
        {
            if (curve == null) { return null; }
            bool closed = curve.Boundary == CurveVector.BoundaryType.Outer;
            var pts = (closed ? curve.LoopPoints() : curve.StrokedPoints()).ToArray();
            if (pts.Length < (closed ? 3 : 2)) { return null; }
            return closed ? new ShapeElement(model, template, pts) : new LineStringElement(model, template, pts);
        }

        /// <summary>A body made from a solid element gives a copy of that solid (symbology from the template, else from the solid).</summary>
        public static Element ToElement(DgnModel model, SolidKernelEntity entity, Element template) =>
            entity?.Source is SolidElement solid ? new SolidElement(model, solid.Solid, template ?? solid) : null;

        public static Element ToElement(DgnModel model, SolidPrimitive solid, Element template) =>
            solid == null ? null : new SolidElement(model, solid, template);
    }

    public static class Convert1
    {
        /// <summary>Solids and meshes have a body; other elements give Error and no entity.</summary>
        public static BentleyStatus ElementToBody(out SolidKernelEntity entity, Element element, bool sheet, bool solid, bool wire)
        {
            entity = element is SolidElement || element is MeshHeaderElement ? new SolidKernelEntity { Source = element.CloneDeep() } : null;
            return entity == null ? BentleyStatus.Error : BentleyStatus.Success;
        }
    }
}

namespace Bentley.DgnPlatformNET.Elements
{
    /// <summary>
    /// A solid primitive (extrusion, cone/cylinder or ruled sweep), held in UORs. Its design-file
    /// record keeps the solid's definition; coordinates (after ':') and every length are in master
    /// units, a vector is written x,y,z (the cone's vector0/vector90 give only the directions of its
    /// circles' axes and are written as held):
    ///   type=extrusion vector=V capped=0|1 boundary=outer|open  : the base curve's points
    ///   type=cone vector0=V vector90=V radii=rA,rB capped=0|1   : centerA centerB
    ///   type=ruledsweep counts=n1,n2,… boundary=b1,b2,… capped=0|1 : the section curves' points, n1 then n2 …
    /// e.g. solid id=12 model=Default level=Default type=extrusion vector=0,0,1 capped=1 boundary=outer : 0,0,0 1,0,0 1,1,0 0,1,0 0,0,0
    /// </summary>
    [DesignKind("solid")]
    internal class SolidElement : DisplayableElement
    {
        internal SolidPrimitive Solid;

        internal SolidElement() { }
        internal SolidElement(DgnModel model, SolidPrimitive solid, Element template)
        {
            Assign(this, model, template);
            Solid = solid;
        }

        internal override string Kind => "solid";
        internal override MSElementType Type => MSElementType.Extended;

        internal override IEnumerable<DPoint3d> ShapePoints()
        {
            var range = Solid.Range();
            return Solid.SamplePoints().Concat(new[] { range.Low, range.High });
        }

        // The solid primitive is never changed in place, so a clone may share it.
        internal override void TransformBy(DTransform3d transform) { Solid = Solid.Transform(transform); }

        internal override double DistanceXY(DPoint3d point)
        {
            var pts = new List<DPoint3d>();
            var faces = new List<int[]>();
            AppendFacets(pts, faces);
            double best = double.MaxValue;
            foreach (var face in faces)
            {
                var loop = face.Select(i => pts[i]).ToList();
                if (Geometry2d.InsideXY(point, loop)) { return 0; }
                for (int i = 0; i < loop.Count; i++) { best = Math.Min(best, Geometry2d.DistanceToSegmentXY(point, loop[i], loop[(i + 1) % loop.Count])); }
            }
            return best;
        }

        /// <summary>
        /// Appends the solid's facets (0-based indices into points) with outward normals: the side
        /// faces between consecutive loops, and when capped and closed the first loop reversed and the
        /// last loop as end faces.
        /// </summary>
        internal void AppendFacets(List<DPoint3d> points, List<int[]> faces)
        {
            List<List<DPoint3d>> loops;
            bool closed, capped;
            if (Solid.Extrusion is DgnExtrusionDetail ex)
            {
                closed = ex.BaseCurve.Boundary == CurveVector.BoundaryType.Outer;
                capped = ex.Capped;
                var basePts = (closed ? ex.BaseCurve.LoopPoints() : ex.BaseCurve.StrokedPoints()).ToList();
                loops = new List<List<DPoint3d>> { basePts, basePts.Select(p => p + ex.ExtrusionVector).ToList() };
            }
            else if (Solid.Cone is DgnConeDetail cone)
            {
                // SamplePoints: circle A then circle B, a circle of radius 0 being its center alone.
                closed = true;
                capped = cone.Capped;
                var pts = Solid.SamplePoints();
                int countA = cone.RadiusA == 0 ? 1 : cone.RadiusB == 0 ? pts.Count - 1 : pts.Count / 2;
                loops = new List<List<DPoint3d>> { pts.Take(countA).ToList(), pts.Skip(countA).ToList() };
            }
            else
            {
                var sweep = Solid.RuledSweep;
                closed = sweep.SectionCurves.Count >= 2 && sweep.SectionCurves.All(c => c.Boundary == CurveVector.BoundaryType.Outer);
                capped = sweep.Capped;
                loops = sweep.SectionCurves.Select(c => (closed ? c.LoopPoints() : c.StrokedPoints()).ToList()).ToList();
            }

            if (loops.All(l => l.Count == 0)) { return; }
            int first = points.Count, firstFace = faces.Count;
            var starts = new List<int>();
            foreach (var loop in loops) { starts.Add(points.Count); points.AddRange(loop); }
            for (int s = 0; s + 1 < loops.Count; s++) { Band(loops[s], starts[s], loops[s + 1], starts[s + 1], closed, faces); }
            if (capped && closed && loops.Count >= 2)
            {
                if (loops[0].Count >= 3) { faces.Add(Enumerable.Range(starts[0], loops[0].Count).Reverse().ToArray()); }
                var last = loops.Count - 1;
                if (loops[last].Count >= 3) { faces.Add(Enumerable.Range(starts[last], loops[last].Count).ToArray()); }
            }

            // Turn the faces outward when the loops run the other way round.
            double signedVolume = 0;
            var o = points[first];
            for (int f = firstFace; f < faces.Count; f++)
            {
                var face = faces[f];
                for (int i = 1; i + 1 < face.Length; i++)
                {
                    signedVolume += (points[face[0]] - o).DotProduct((points[face[i]] - o).CrossProduct(points[face[i + 1]] - o));
                }
            }
            if (signedVolume < 0)
            {
                for (int f = firstFace; f < faces.Count; f++) { Array.Reverse(faces[f]); }
            }
        }

        // Faces between loop a (its points from index ia) and loop b: quads when the loops have as
        // many points, else triangles advancing along whichever loop is behind in perimeter fraction.
        private static void Band(List<DPoint3d> a, int ia, List<DPoint3d> b, int ib, bool closed, List<int[]> faces)
        {
            int n = a.Count, m = b.Count;
            if (n == 0 || m == 0) { return; }
            if (n == m)
            {
                for (int i = 0; i < (closed ? n : n - 1); i++)
                {
                    int j = (i + 1) % n;
                    AddFace(faces, ia + i, ia + j, ib + j, ib + i);
                }
                return;
            }
            var fa = Fractions(a, closed);
            var fb = Fractions(b, closed);
            int endA = closed ? n : n - 1, endB = closed ? m : m - 1;
            for (int i = 0, k = 0; i < endA || k < endB;)
            {
                if (k == endB || (i < endA && fa[i + 1] <= fb[k + 1]))
                {
                    AddFace(faces, ia + i, ia + (i + 1) % n, ib + k % m);
                    i++;
                }
                else
                {
                    AddFace(faces, ia + i % n, ib + (k + 1) % m, ib + k);
                    k++;
                }
            }
        }

        // Perimeter fraction at each point, plus 1 at the end (the closing point of a closed loop).
        private static double[] Fractions(List<DPoint3d> pts, bool closed)
        {
            int edges = closed ? pts.Count : pts.Count - 1;
            var f = new double[edges + 1];
            for (int i = 0; i < edges; i++) { f[i + 1] = f[i] + pts[i].Distance(pts[(i + 1) % pts.Count]); }
            double total = f[edges];
            for (int i = 0; i <= edges; i++) { f[i] = total > 0 ? f[i] / total : edges == 0 ? 1 : (double)i / edges; }
            return f;
        }

        private static void AddFace(List<int[]> faces, params int[] face)
        {
            if (face.Distinct().Count() == face.Length) { faces.Add(face); }
        }

        internal override void WriteData(DesignRecord record)
        {
            double uor = record.Uor;
            if (Solid.Extrusion is DgnExtrusionDetail ex)
            {
                record.Set("type", "extrusion");
                record.Set("vector", Vector(ex.ExtrusionVector / uor));
                record.Set("capped", ex.Capped ? "1" : "0");
                WriteCurves(record, new[] { ex.BaseCurve }, false);
            }
            else if (Solid.Cone is DgnConeDetail cone)
            {
                record.Set("type", "cone");
                record.Set("vector0", Vector(cone.Vector0));
                record.Set("vector90", Vector(cone.Vector90));
                record.Set("radii", Number(cone.RadiusA / uor) + "," + Number(cone.RadiusB / uor));
                record.Set("capped", cone.Capped ? "1" : "0");
                record.AddPoint(cone.CenterA);
                record.AddPoint(cone.CenterB);
            }
            else
            {
                record.Set("type", "ruledsweep");
                record.Set("capped", Solid.RuledSweep.Capped ? "1" : "0");
                WriteCurves(record, Solid.RuledSweep.SectionCurves, true);
            }
        }

        private static void WriteCurves(DesignRecord record, IList<CurveVector> curves, bool counts)
        {
            var lists = curves.Select(c => c.StrokedPoints()).ToList();
            if (counts) { record.Set("counts", string.Join(",", lists.Select(l => l.Count))); }
            record.Set("boundary", string.Join(",", curves.Select(c => c.Boundary == CurveVector.BoundaryType.Outer ? "outer" : "open")));
            foreach (var p in lists.SelectMany(l => l)) { record.AddPoint(p); }
        }

        internal override void ReadData(DesignRecord record)
        {
            var pts = Points.ToList();
            Points.Clear();
            double uor = record.Uor;
            bool capped = record.Get("capped") != "0";
            var boundaries = (record.Get("boundary") ?? "").Split(',')
                .Select(b => b == "open" ? CurveVector.BoundaryType.Open : CurveVector.BoundaryType.Outer).ToList();
            switch (record.Get("type"))
            {
                case "extrusion":
                    Solid = SolidPrimitive.CreateDgnExtrusion(new DgnExtrusionDetail(CurveVector.CreateLinear(pts, boundaries[0]), ReadVector(record, "vector") * uor, capped));
                    break;
                case "cone":
                    var radii = Numbers(record.Get("radii"));
                    Solid = SolidPrimitive.CreateDgnCone(new DgnConeDetail(pts[0], pts[1], ReadVector(record, "vector0"),
                        ReadVector(record, "vector90"), radii[0] * uor, radii[1] * uor, capped));
                    break;
                case "ruledsweep":
                    var sections = new List<CurveVector>();
                    int start = 0;
                    foreach (var (count, i) in Numbers(record.Get("counts")).Select((c, i) => ((int)c, i)))
                    {
                        sections.Add(CurveVector.CreateLinear(pts.Skip(start).Take(count), boundaries[Math.Min(i, boundaries.Count - 1)]));
                        start += count;
                    }
                    Solid = SolidPrimitive.CreateDgnRuledSweep(new DgnRuledSweepDetail(sections, capped));
                    break;
                default:
                    throw new FormatException("solid: unknown type " + record.Get("type"));
            }
        }

        private static string Number(double x) => x.ToString("R", CultureInfo.InvariantCulture);
        private static string Vector(DVector3d v) => Number(v.X) + "," + Number(v.Y) + "," + Number(v.Z);
        private static double[] Numbers(string text) => (text ?? "").Split(',').Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();

        private static DVector3d ReadVector(DesignRecord record, string key)
        {
            var c = Numbers(record.Get(key));
            return new DVector3d(c[0], c[1], c.Length > 2 ? c[2] : 0);
        }
    }
}
