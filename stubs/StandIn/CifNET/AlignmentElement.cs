// Stand-in for the host's API (Bentley.CifNET.GeometryModel.SDK): the element an alignment is stored
// as in the in-memory design file. Not the real library.
//
// Design-file record (lengths and coordinates in metres, angles in degrees):
//   alignment id=N model=M level=L name=NAME [feature=FEATURE] PLAN [vpi=…] [start=S] [startdist=D]
//             [eq=…] [final=0] : x,y,z …
//   PLAN is one of
//     pi=x,y;x,y,R,L1,L2;…;x,y   plan vertices: the first and last are the ends; an inner one has
//                                 its curve radius R (0 or missing: a plain angle point) and entry /
//                                 exit clothoid lengths L1, L2 (missing: 0; L2 missing: L2 = L1).
//                                 Each inner vertex becomes tangent - spiral - arc - spiral - tangent
//                                 (without transitions an arc tangent to both legs).
//     geom=ITEM;ITEM;…            the plan elements in order, each one of
//                                 line:x0,y0,x1,y1
//                                 arc:x0,y0,direction,R,sweep        (start tangent; sweep signed,
//                                                                     counterclockwise positive)
//                                 clothoid:x0,y0,direction,R0,R1,L,turn  (R 0 = straight end;
//                                                                     turn 1 = left, -1 = right)
//                                 linestring:x,y,z,x,y,z,…
//   vpi=d,z,R;…                   profile vertical intersection points: distance along, elevation,
//                                 vertical curve radius (circular; 0 at the ends); none: no profile
//   start=S startdist=D           the station S at distance along D (defaults 0 and 0)
//   eq=NAME,d,ahead;…             station equations: name, distance along, station ahead (ahead
//                                 missing: read from the name's trailing "km+metres", e.g. DK12+345.6
//                                 gives 12345.6); names hold no ',' or ';'
//   final=0                       not a final element (default: final)
// The points after ':' are the plan stroked in metres (written for reading by eye and for locating);
// on reading they are recomputed from PLAN. Example:
//   alignment id=5 model=Default name=A1 feature="Alignment\\Geom_Baseline" pi=0,0;1000,0,500,60,60;1000,1000 vpi=0,100,0;500,110,10000;1500,105,0 start=1000 eq=DK1+500,300,1500 : 0,0,0 …
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Bentley.CifNET.LinearGeometry;
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.Elements;
using Bentley.GeometryNET;
using StandIn;

namespace Bentley.CifNET.GeometryModel.SDK
{
    [DesignKind("alignment")]
    internal class AlignmentElement : DisplayableElement
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        internal string Feature;
        internal List<double[]> Pis;                 // x, y, R, L1, L2 when the plan was given by vertices
        internal LinearElement[] Plan = new LinearElement[0];
        internal List<double[]> Vpis;                // d, z, R; null: no profile
        internal double StartStation, StartDistance;
        internal List<StationEquation> Equations = new List<StationEquation>();
        internal bool Final = true;
        private LinearElement geometry;
        private ProfileComplex profile;

        internal AlignmentElement() { }

        internal AlignmentElement(DgnModel model, LinearElement[] plan)
        {
            Assign(this, model, null);
            SetPlan(plan);
        }

        internal override string Kind => "alignment";
        internal override MSElementType Type => MSElementType.Extended;

        internal LinearElement Geometry => geometry ?? (geometry = Plan.Length == 1 ? Plan[0] : new LinearComplex(Plan));

        internal ProfileComplex ProfileGeometry => Vpis == null || Vpis.Count < 2 ? null : profile ?? (profile = ProfileElement.FromVpis(Vpis));

        internal Stationing Stationing => new Stationing(StartDistance, StartStation, Equations);

        internal void SetPlan(LinearElement[] plan)
        {
            Plan = plan.SelectMany(Flatten).Select(e => e.Along(0)).ToArray();
            if (Plan.Length == 0) { throw new ArgumentException("alignment: no plan geometry"); }
            geometry = null;
            double uor = Model?.File.UorPerMeter ?? 1;
            Points = Geometry.Stroke(0.01).Select(p => new DPoint3d(p.X * uor, p.Y * uor, p.Z * uor)).ToList();
        }

        internal void SetProfile(List<double[]> vpis)
        {
            Vpis = vpis;
            profile = null;
        }

        private static IEnumerable<LinearElement> Flatten(LinearElement e) =>
            e is LinearComplex c ? c.GetSubLinearElements().SelectMany(Flatten) : new[] { e };

        internal override void CopyExtra(Element source)
        {
            var s = (AlignmentElement)source;
            Pis = s.Pis?.Select(p => (double[])p.Clone()).ToList();
            Plan = (LinearElement[])s.Plan.Clone();
            Vpis = s.Vpis?.Select(p => (double[])p.Clone()).ToList();
            Equations = new List<StationEquation>(s.Equations);
        }

        internal override void WriteData(DesignRecord record)
        {
            record.Set("feature", Feature);
            if (Pis != null) { record.Set("pi", string.Join(";", Pis.Select((p, i) => Numbers(i == 0 || i == Pis.Count - 1 ? p.Take(2) : p)))); }
            else { record.Set("geom", string.Join(";", Plan.Select(WriteItem))); }
            if (Vpis != null) { record.Set("vpi", string.Join(";", Vpis.Select(v => Numbers(v)))); }
            record.Set("start", StartStation);
            if (StartDistance != 0) { record.Set("startdist", StartDistance); }
            if (Equations.Count > 0) { record.Set("eq", string.Join(";", Equations.Select(e => e.Name + "," + Numbers(new[] { e.DistanceAlong, e.StationAhead })))); }
            if (!Final) { record.Set("final", "0"); }
        }

        internal override void ReadData(DesignRecord record)
        {
            Feature = record.Get("feature");
            if (record.Get("pi") is string pi)
            {
                Pis = Items(pi).Select(ParseNumbers).Select(p =>
                {
                    var full = new double[5];
                    Array.Copy(p, full, Math.Min(5, p.Length));
                    if (p.Length == 4) { full[4] = full[3]; }
                    return full;
                }).ToList();
                SetPlan(FromPis(Pis));
            }
            else if (record.Get("geom") is string geom) { SetPlan(Items(geom).Select(ReadItem).ToArray()); }
            else { throw new FormatException("alignment " + Id + ": needs pi= or geom="); }
            if (record.Get("vpi") is string vpi) { SetProfile(Items(vpi).Select(ParseNumbers).Select(v => new[] { v[0], v[1], v.Length > 2 ? v[2] : 0 }).ToList()); }
            StartStation = record.GetDouble("start");
            StartDistance = record.GetDouble("startdist");
            if (record.Get("eq") is string eq)
            {
                foreach (var item in Items(eq))
                {
                    var parts = item.Split(',');
                    double d = double.Parse(parts[1], Inv);
                    double ahead = parts.Length > 2 ? double.Parse(parts[2], Inv)
                        : StationEquation.StationFromName(parts[0]) ?? Stationing.StationAt(d);
                    AddEquation(new StationEquation(parts[0], d, ahead));
                }
            }
            Final = record.Get("final") != "0";
        }

        internal void AddEquation(StationEquation equation)
        {
            Equations.RemoveAll(e => Math.Abs(e.DistanceAlong - equation.DistanceAlong) < 1e-9);
            Equations.Add(equation);
            Equations = Equations.OrderBy(e => e.DistanceAlong).ToList();
        }

        private static IEnumerable<string> Items(string text) => text.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim());

        private static double[] ParseNumbers(string text) => text.Split(',').Select(s => double.Parse(s, Inv)).ToArray();

        private static string Numbers(IEnumerable<double> values) => string.Join(",", values.Select(v => v.ToString("R", Inv)));

        private static double Deg(double radians) => Math.Atan2(Math.Sin(radians), Math.Cos(radians)) * 180 / Math.PI;

        private static double Rad(double degrees) => degrees * Math.PI / 180;

        private static string WriteItem(LinearElement e)
        {
            switch (e)
            {
                case Line l:
                    return "line:" + Numbers(new[] { l.Start.X, l.Start.Y, l.End.X, l.End.Y });
                case CircularArc a:
                    var p = a.StartPoint.Coordinates;
                    return "arc:" + Numbers(new[] { p.X, p.Y, Deg(a.StartDirection), a.Radius, a.SweepAngle * 180 / Math.PI });
                case Spiral s:
                    var q = s.StartPoint.Coordinates;
                    return "clothoid:" +
                        Numbers(new[] { q.X, q.Y, Deg(s.Direction), s.StartRadius, s.EndRadius, s.Length, s.Hand == Hand.CounterClockwise ? 1 : -1 });
                case LineString3d ls:
                    return "linestring:" + Numbers(ls.Vertices.SelectMany(v => new[] { v.X, v.Y, v.Z }));
                default:
                    throw new NotSupportedException("alignment: cannot store " + e.GetType().Name);
            }
        }

        private static LinearElement ReadItem(string item)
        {
            int colon = item.IndexOf(':');
            var kind = item.Substring(0, colon);
            var v = ParseNumbers(item.Substring(colon + 1));
            switch (kind)
            {
                case "line":
                    return Line.Create1(new DPoint3d(v[0], v[1]), new DPoint3d(v[2], v[3]));
                case "arc":
                    return CircularArc.FromTangent(new DPoint3d(v[0], v[1]), Rad(v[2]), v[3], Rad(v[4]));
                case "clothoid":
                    return new Spiral(new DPoint3d(v[0], v[1]), v[3], v[4], v[5], Rad(v[2]),
                        SpiralType.Clothoid, v[6] < 0 ? Hand.Clockwise : Hand.CounterClockwise);
                case "linestring":
                    return new LineString3d(Enumerable.Range(0, v.Length / 3).Select(i => new DPoint3d(v[3 * i], v[3 * i + 1], v[3 * i + 2])).ToArray());
                default:
                    throw new FormatException("alignment: unknown plan element " + kind);
            }
        }

        /// <summary>The plan from its vertices: per inner vertex tangent - clothoid - arc - clothoid.</summary>
        internal static LinearElement[] FromPis(IList<double[]> pis)
        {
            if (pis.Count < 2) { throw new FormatException("alignment: pi= needs at least two vertices"); }
            DPoint3d P(int i) => new DPoint3d(pis[i][0], pis[i][1]);
            var plan = new List<LinearElement>();
            var from = P(0);
            for (int i = 1; i < pis.Count - 1; i++)
            {
                DPoint3d prev = P(i - 1), pi = P(i), next = P(i + 1);
                double r = pis[i][2], l1 = pis[i][3], l2 = pis[i][4];
                double dirIn = Math.Atan2(pi.Y - prev.Y, pi.X - prev.X), dirOut = Math.Atan2(next.Y - pi.Y, next.X - pi.X);
                double delta = Math.Atan2(Math.Sin(dirOut - dirIn), Math.Cos(dirOut - dirIn));
                if (r <= 0 || Math.Abs(delta) < 1e-12)
                {
                    AddLine(plan, from, pi, dirIn, i);
                    from = pi;
                    continue;
                }
                double turn = Math.Sign(delta);
                double arcSweep = Math.Abs(delta) - l1 / (2 * r) - l2 / (2 * r);
                if (arcSweep < -1e-12) { throw new FormatException($"alignment: the transitions at vertex {i} turn more than its deflection"); }
                // Built at the origin first; the start on the incoming leg puts its end on the outgoing leg.
                var local = Curve(DPoint3d.Zero, dirIn, r, l1, l2, Math.Max(0, arcSweep), turn);
                var e = local[local.Count - 1].EndPoint.Coordinates;
                double inX = Math.Cos(dirIn), inY = Math.Sin(dirIn), outX = Math.Cos(dirOut), outY = Math.Sin(dirOut);
                double t1 = (outX * e.Y - outY * e.X) / (outX * inY - outY * inX);
                var ts = new DPoint3d(pi.X - t1 * inX, pi.Y - t1 * inY);
                AddLine(plan, from, ts, dirIn, i);
                var curve = Curve(ts, dirIn, r, l1, l2, Math.Max(0, arcSweep), turn);
                plan.AddRange(curve);
                from = curve[curve.Count - 1].EndPoint.Coordinates;
            }
            var last = P(pis.Count - 1);
            AddLine(plan, from, last, Math.Atan2(last.Y - P(pis.Count - 2).Y, last.X - P(pis.Count - 2).X), pis.Count - 1);
            if (plan.Count == 0) { plan.Add(Line.Create1(from, last)); }
            return plan.ToArray();
        }

        private static void AddLine(List<LinearElement> plan, DPoint3d from, DPoint3d to, double legDirection, int vertex)
        {
            double along = (to.X - from.X) * Math.Cos(legDirection) + (to.Y - from.Y) * Math.Sin(legDirection);
            if (along < -1e-6) { throw new FormatException($"alignment: the curves before vertex {vertex} overlap (tangent {along:0.###})"); }
            if (along > 1e-9) { plan.Add(Line.Create1(from, to)); }
        }

        private static List<LinearElement> Curve(DPoint3d start, double direction, double r, double l1, double l2, double arcSweep, double turn)
        {
            var hand = turn > 0 ? Hand.CounterClockwise : Hand.Clockwise;
            var list = new List<LinearElement>();
            var p = start;
            double d = direction;
            if (l1 > 0)
            {
                var s = new Spiral(p, 0, r, l1, d, SpiralType.Clothoid, hand);
                list.Add(s);
                p = s.EndPoint.Coordinates;
                d += s.SweepAngle;
            }
            if (arcSweep > 0)
            {
                var a = CircularArc.FromTangent(p, d, r, turn * arcSweep);
                list.Add(a);
                p = a.EndPoint.Coordinates;
                d += a.SweepAngle;
            }
            if (l2 > 0) { list.Add(new Spiral(p, r, 0, l2, d, SpiralType.Clothoid, hand)); }
            return list;
        }
    }
}
