// Stand-in for the host's API (Bentley.TerrainModelNET.Element): the element that stores a terrain
// model in the design file. Not the real library.
//
// Units: the element takes its DTM's units to be UORs (the add-in builds terrains from UOR points), so
// its Points are the DTM's source points and the design file writes them in master units like any
// element's points; reading the file gives them back in UORs and rebuilds and triangulates the DTM.
//
// Design-file record (kind "terrain"; the common keys are those of every element):
//   terrain id=N model=M level=L name=NAME [breaklines=4,3] [tolerance=P,L] [maxside=S] : x,y,z …
//     the points are the loose points first, then the breaklines' vertices in order; breaklines= gives
//     the vertex count of each breakline (taken from the end of the point list; none if absent).
//     tolerance= the point and line tolerances, maxside= the longest boundary side kept (the
//     RemoveMaxSide edge option), all in master units like the points.
//   e.g. terrain id=7 model=Default level=Default color=2 name=Ground breaklines=3 maxside=150 : 0,0,100 40,0,100 0,40,104 40,40,104 0,20,102 20,20,102 40,20,102
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.Elements;
using Bentley.GeometryNET;
using StandIn;
using DgnElement = Bentley.DgnPlatformNET.Elements.Element;

namespace Bentley.TerrainModelNET.Element
{
    [DesignKind("terrain")]
    public class DTMElement : DisplayableElement
    {
        private DTM dtm;

        internal DTMElement() { }

        public DTMElement(DgnModel model, DgnElement template, DTM dtm)
        {
            Assign(this, model, template);
            this.dtm = dtm;
            SyncPoints();
        }

        internal override string Kind => "terrain";
        internal override MSElementType Type => MSElementType.Extended;

        public DTM GetDTM() => dtm;

        public new string Name { set => base.Name = value; }

        private void SyncPoints()
        {
            Points = dtm == null ? new List<DPoint3d>() : dtm.PointFeatures.Concat(dtm.Breaklines.SelectMany(b => b)).ToList();
        }

        internal override void CopyExtra(DgnElement source) { dtm = ((DTMElement)source).dtm?.Copy(); }

        internal override void TransformBy(DTransform3d transform)
        {
            dtm = dtm?.Transformed(transform);
            SyncPoints();
        }

        internal override double DistanceXY(DPoint3d point)
        {
            var boundary = dtm?.GetBoundary();
            if (boundary == null || boundary.Length < 4) { return base.DistanceXY(point); }
            if (Geometry2d.InsideXY(point, boundary)) { return 0; }
            double best = double.MaxValue;
            for (int i = 0; i + 1 < boundary.Length; i++) { best = Math.Min(best, Geometry2d.DistanceToSegmentXY(point, boundary[i], boundary[i + 1])); }
            return best;
        }

        internal override void WriteData(DesignRecord record)
        {
            SyncPoints();
            if (dtm == null) { return; }
            if (dtm.Breaklines.Count > 0) { record.Set("breaklines", string.Join(",", dtm.Breaklines.Select(b => b.Count))); }
            if (dtm.PointTolerance != 0 || dtm.LineTolerance != 0)
            {
                record.Set("tolerance", (dtm.PointTolerance / record.Uor).ToString("R", CultureInfo.InvariantCulture) + "," +
                    (dtm.LineTolerance / record.Uor).ToString("R", CultureInfo.InvariantCulture));
            }
            if (!double.IsInfinity(dtm.MaxSide)) { record.Set("maxside", dtm.MaxSide / record.Uor); }
        }

        internal override void ReadData(DesignRecord record)
        {
            var counts = (record.Get("breaklines") ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToList();
            int loose = Points.Count - counts.Sum();
            if (loose < 0) { throw new FormatException("terrain " + Id + ": breaklines= counts more points than the record has"); }
            dtm = new DTM();
            dtm.AddPointFeature(Points.Take(loose));
            int at = loose;
            foreach (int n in counts)
            {
                dtm.AddLinearFeature(Points.Skip(at).Take(n), DTMFeatureType.Breakline);
                at += n;
            }
            var tolerance = (record.Get("tolerance") ?? "0,0").Split(',').Select(s => double.Parse(s, CultureInfo.InvariantCulture) * record.Uor).ToList();
            if (record.Get("maxside") != null || tolerance.Any(t => t != 0))
            {
                double maxSide = record.Get("maxside") != null ? record.GetDouble("maxside") * record.Uor : 0;
                dtm.SetTriangulationParameters(tolerance[0], tolerance.ElementAtOrDefault(1), DTMEdgeOption.RemoveMaxSide, maxSide);
            }
            dtm.Triangulate();
        }
    }
}
