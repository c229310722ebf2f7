// Stand-in for the host's API (Bentley.CifNET.GeometryModel.SDK and .SDK.Edit): alignments read from
// and written to the in-memory design file, their profiles, stationing and station equations, and
// the terrain surfaces of a model. Not the real library.
//
// An alignment object stands for one alignment element (AlignmentElement) of a model; the same
// object is handed out for the same element (callers compare alignments by reference), and it reads
// the element's current state, so edits and deletions are seen at once. Its linear entity is the
// same element.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Bentley.CifNET.ContentManagementModel;
using Bentley.CifNET.LinearGeometry;
using Bentley.CifNET.SDK;
using Bentley.CifNET.SDK.Edit;
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.DgnEC;
using Bentley.DgnPlatformNET.Elements;
using Bentley.ECObjects.Instance;
using Bentley.GeometryNET;
using Bentley.TerrainModelNET;
using Bentley.TerrainModelNET.Element;

namespace Bentley.CifNET.GeometryModel.SDK
{
    public class Alignment
    {
        private static readonly ConditionalWeakTable<DgnModel, Dictionary<long, Alignment>> Known =
            new ConditionalWeakTable<DgnModel, Dictionary<long, Alignment>>();

        internal readonly DgnModel Model;
        internal readonly long Id;
        private AlignmentElement last;
        private LinearEntity3d entity;

        internal Alignment(AlignmentElement element)
        {
            Model = element.Model;
            Id = element.Id;
            last = element;
            Known.GetOrCreateValue(Model)[Id] = this;
        }

        /// <summary>The alignment object of a stored alignment element (null when it is not stored).</summary>
        internal static Alignment Of(DgnModel model, long id)
        {
            if (!(model?.StoredById(id) is AlignmentElement stored)) { return null; }
            return Known.GetOrCreateValue(model).TryGetValue(id, out var known) ? known : new Alignment(stored);
        }

        /// <summary>The element's current state (its last state once deleted).</summary>
        internal AlignmentElement Data
        {
            get
            {
                if (Model.StoredById(Id) is AlignmentElement stored) { last = stored; }
                return last;
            }
        }

        /// <summary>Changes the stored element through a replaced copy.</summary>
        internal void Edit(Action<AlignmentElement> change)
        {
            if (!(Model.StoredById(Id) is AlignmentElement stored)) { throw new InvalidOperationException("the alignment " + Id + " is deleted"); }
            var copy = (AlignmentElement)stored.CloneDeep();
            change(copy);
            copy.ReplaceInModel(stored);
        }

        public static Alignment CreateFromElement(ConsensusConnection con, Element element) =>
            element is AlignmentElement e ? Of(e.Model, e.Id) : null;

        public string Name => Data.Name;
        public DgnModel DgnModel => Model;
        public Element Element => Data.CloneDeep();
        public bool IsFinalElement => Data.Final;
        public LinearElement LinearGeometry => Data.Geometry;
        public Stationing Stationing => Data.Stationing;
        public LinearEntity3d ActiveLinearEntity3d => entity ?? (entity = new LinearEntity3d(this));

        public Profile ActiveProfile => Data.ProfileGeometry is ProfileComplex p ? new Profile(p) : null;

        public IDgnECInstance DgnECInstance
        {
            get
            {
                var data = new ECInstanceData { ClassName = "Alignment" };
                data["Name"] = Name ?? "";
                data["FeatureDefinition"] = Data.Feature ?? "";
                return new Bentley.DgnPlatformNET.DgnEC.DgnECInstance(Element, data);
            }
        }
    }

    /// <summary>The 3D centreline of an alignment: the plan with the profile's elevations.</summary>
    public class LinearEntity3d
    {
        internal LinearEntity3d(Alignment alignment) { Alignment = alignment; }

        public static LinearEntity3d CreateFromElement(ConsensusConnection con, Element element) =>
            Alignment.CreateFromElement(con, element)?.ActiveLinearEntity3d;

        public Alignment Alignment { get; }
        public Element Element => Alignment.Element;

        /// <summary>One line string in UORs: the plan stroked (0.01 m), Z from the profile (or the plan's Z).</summary>
        public CurveVector Geometry
        {
            get
            {
                var data = Alignment.Data;
                var plan = data.Geometry;
                var profile = data.ProfileGeometry;
                var distances = new SortedSet<double>(plan.StrokeDistances(0.01));
                if (profile != null)
                {
                    foreach (var part in profile.Parts())
                    {
                        double step = part is ProfileCircularArc arc ? Math.Sqrt(0.008 * arc.Radius) : part.Length;
                        int n = (int)Math.Max(1, Math.Ceiling(part.Length / Math.Max(step, 1e-3)));
                        for (int i = 0; i <= n; i++) { distances.Add(part.MinX + part.Length * i / n); }
                    }
                }
                double uor = Alignment.Model.File.UorPerMeter;
                var points = distances.Where(d => d >= 0 && d <= plan.Length).Select(d =>
                {
                    var p = plan.PointAt(d);
                    double z = profile?.GetYAtX(d) ?? p.Z;
                    return new DPoint3d(p.X * uor, p.Y * uor, z * uor);
                });
                return CurveVector.CreateLinear(points, CurveVector.BoundaryType.Open);
            }
        }
    }

    public class Profile
    {
        internal Profile(ProfileElement geometry) { ProfileGeometry = geometry; }
        public ProfileElement ProfileGeometry { get; }
    }

    public class StationEquation
    {
        internal StationEquation(string name, double distanceAlong, double stationAhead)
        {
            Name = name;
            DistanceAlong = distanceAlong;
            StationAhead = stationAhead;
        }

        public string Name { get; }
        public double DistanceAlong { get; }
        internal double StationAhead { get; }

        /// <summary>The station a name ends with as "km+metres" (e.g. "DK12+345.6" → 12345.6); null without one.</summary>
        internal static double? StationFromName(string name)
        {
            var m = Regex.Match(name ?? "", @"(-?\d+)\+(\d+(?:[.,]\d*)?)\s*$");
            if (!m.Success) { return null; }
            return double.Parse(m.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture) * 1000 +
                double.Parse(m.Groups[2].Value.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    public class StationRegion
    {
        internal StationRegion(double station) { Station = station; }
        public double Station { get; }
    }

    /// <summary>The start station at a distance along and the equations after it.</summary>
    public class Stationing
    {
        private readonly List<StationEquation> equations;

        internal Stationing(double distanceAlong, double startStation, IEnumerable<StationEquation> equations)
        {
            DistanceAlong = distanceAlong;
            StartStation = startStation;
            this.equations = equations.OrderBy(e => e.DistanceAlong).ToList();
        }

        public double DistanceAlong { get; }
        internal double StartStation { get; }
        public IEnumerable<StationEquation> StationEquations => equations.ToList();

        /// <summary>The station at a distance: from the last equation at or before it, else from the start.</summary>
        internal double StationAt(double distanceAlong)
        {
            var eq = equations.LastOrDefault(e => e.DistanceAlong <= distanceAlong + 1e-9);
            return eq == null ? StartStation + (distanceAlong - DistanceAlong) : eq.StationAhead + (distanceAlong - eq.DistanceAlong);
        }

        public StationRegion GetStationRegionFromDistanceAlong(double distanceAlong) => new StationRegion(StationAt(distanceAlong));
    }

    /// <summary>A feature definition: its settings object carries the name.</summary>
    public class FeatureDefinition : ConsensusItem
    {
        internal static readonly string[] Names = { "Alignment\\Geom_Baseline", "Alignment\\LateralLine" };

        internal FeatureDefinition(string name) : base(new ObjectSettings(name)) { }
    }

    public class TerrainSurface
    {
        internal TerrainSurface(DTM dtm) { DTM = dtm; }
        public DTM DTM { get; }
    }

    /// <summary>The civil view of one model: its alignments, terrain surfaces and feature definitions.</summary>
    public class GeometricModel
    {
        internal GeometricModel(DgnModel model) { DgnModel = model; }

        public DgnModel DgnModel { get; }

        public IEnumerable<Alignment> Alignments =>
            DgnModel.Stored.OfType<AlignmentElement>().Select(e => Alignment.Of(DgnModel, e.Id)).ToList();

        public IEnumerable<TerrainSurface> TerrainSurfaces =>
            DgnModel.TopLevel().OfType<DTMElement>().Select(e => new TerrainSurface(e.GetDTM())).ToList();

        public IEnumerable<FeatureDefinition> FeatureDefinitions => FeatureDefinition.Names.Select(n => new FeatureDefinition(n)).ToList();
    }
}

namespace Bentley.CifNET.GeometryModel.SDK.Edit
{
    public class AlignmentEdit : Alignment
    {
        private AlignmentEdit(AlignmentElement element) : base(element) { }

        /// <summary>A new alignment element in the connection's model, named "Alignment" + its id.</summary>
        public static AlignmentEdit CreateByLinearElement(ConsensusConnectionEdit con, LinearElement geometry, bool a)
        {
            var element = new AlignmentElement(con.Model, new[] { geometry });
            element.AddToModel();
            element.Name = "Alignment" + element.Id;
            element.ReplaceInModel(element);
            return new AlignmentEdit((AlignmentElement)con.Model.StoredById(element.Id));
        }

        public void SetFeatureDefinition(string name) => Edit(e => e.Feature = name);

        public void AddStationing(double distanceAlong, double startStation, bool a) => Edit(e =>
        {
            e.StartDistance = distanceAlong;
            e.StartStation = startStation;
        });

        /// <summary>The station ahead is read from the name's trailing "km+metres"; without one, no break.</summary>
        public void AddStationEquation(string name, double distanceAlong) => Edit(e =>
            e.AddEquation(new StationEquation(name, distanceAlong, StationEquation.StationFromName(name) ?? e.Stationing.StationAt(distanceAlong))));
    }

    public class ProfileEdit : Profile
    {
        private ProfileEdit(ProfileElement geometry) : base(geometry) { }

        /// <summary>Stores the profile on the alignment as its vertical intersection points and radii.</summary>
        public static ProfileEdit CreateByProfileElement(ConsensusConnectionEdit con, Alignment alignment, ProfileElement geometry, bool a, bool b)
        {
            var vpis = geometry.ToVpis();
            if (vpis.Count < 2) { throw new ArgumentException("profile: needs at least two points"); }
            alignment.Edit(e => e.SetProfile(vpis));
            return new ProfileEdit(alignment.Data.ProfileGeometry);
        }
    }
}
