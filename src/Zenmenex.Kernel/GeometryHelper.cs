using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Bentley.CifNET.GeometryModel.SDK;
using Bentley.CifNET.LinearGeometry;
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.Elements;
using Bentley.MstnPlatformNET;

namespace Zenmenex.Kernel
{
    /// <summary>
    /// 统一绘图环境: the models every tool works in, and station text along an alignment.
    /// Station text is "PREFIX KM+MMM.mmm", e.g. "DK 12+045.600": the prefix, a space, the
    /// kilometres, '+', the metres with three integer digits and three decimals. The prefix of a
    /// stretch is taken from the name of the station equation that opens it ("DK12+345.6" gives
    /// "DK"); "K" where no equation names one.
    /// </summary>
    public static class GeometryHelper
    {
        /// <summary>
        /// What GetDistanceAlongFromStation returns for a station that is not on the alignment.
        /// Callers test for -1000 (BentleysecFactory) or for a negative value.
        /// </summary>
        internal const double NotOnAlignment = -1000;

        private const string DefaultPrefix = "K";

        /// <summary>
        /// How far (in master units) a station may lie outside a stretch and still count as on
        /// it: station text keeps three decimals.
        /// </summary>
        private const double StationTolerance = 0.001;

        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        // prefix, optional sign, kilometres, then '+' or blanks and the metres; or a bare mileage.
        private static readonly Regex StationPattern = new Regex(
            @"^\s*(?<prefix>.*?)\s*(?<sign>-)?(?<km>\d+(?:\.\d*)?)(?:\s*(?:\+|\s)\s*(?<m>\d+(?:\.\d*)?))?\s*$");

        // An equation name: its prefix before the trailing "km+metres".
        private static readonly Regex EquationNamePattern = new Regex(@"^\s*(?<prefix>.*?)\s*-?\d+\s*\+\s*\d+(?:\.\d*)?\s*$");

        /// <summary>
        /// 三维设计模型: the 3D model named "Default" of the active design file; null when the file
        /// has none.
        /// </summary>
        public static DgnModel DgnModel3d
        {
            get
            {
                return GetModels().FirstOrDefault(m => m.Is3d && m.ModelName == "Default");
            }
        }

        /// <summary>
        /// 二维平面模型: the 2D model that attaches the 3D design model; null when there is none.
        /// </summary>
        public static DgnModel DgnModel2d
        {
            get
            {
                DgnModel model3d = DgnModel3d;
                if (model3d == null)
                {
                    return null;
                }

                return GetModels().FirstOrDefault(m => !m.Is3d
                    && m.GetDgnAttachments().Any(a => a.GetDgnModel() == model3d));
            }
        }

        /// <summary>
        /// The model active in the host.
        /// </summary>
        public static DgnModel ActiveModel
        {
            get
            {
                return Session.Instance.GetActiveDgnModel();
            }
        }

        /// <summary>
        /// Station text of a point on the alignment.
        /// </summary>
        public static string GetStation(Alignment al, LinearPoint pt)
        {
            return GetStationFromDistanceAlong(al, pt.DistanceAlong);
        }

        /// <summary>
        /// Station text at a distance along the alignment, honouring its stationing and station
        /// equations. At an equation the station ahead is given.
        /// </summary>
        public static string GetStationFromDistanceAlong(Alignment al, double distanceAlong)
        {
            double station = distanceAlong;
            if (al.Stationing != null)
            {
                station = al.Stationing.GetStationRegionFromDistanceAlong(distanceAlong).Station;
            }

            // The stretch holding the distance whose stationing gives the same station: the later
            // one where two meet, a stretch of no length (an equation without a break at an end)
            // only when no other fits, and the first or last one outside the alignment.
            List<Stretch> stretches = GetStretches(al);
            Stretch found = null;
            Stretch foundEmpty = null;
            foreach (Stretch stretch in stretches)
            {
                bool contains = distanceAlong >= stretch.Start - StationTolerance && distanceAlong <= stretch.End + StationTolerance;
                if (contains && Math.Abs(stretch.StationAt(distanceAlong) - station) <= StationTolerance)
                {
                    if (stretch.End > stretch.Start)
                    {
                        found = stretch;
                    }
                    else
                    {
                        foundEmpty = stretch;
                    }
                }
            }

            if (found == null)
            {
                found = foundEmpty;
            }

            if (found == null)
            {
                found = distanceAlong < stretches[0].Start ? stretches[0] : stretches.LastOrDefault(s => s.Start <= distanceAlong) ?? stretches[0];
            }

            return FormatStation(found.Prefix, station);
        }

        /// <summary>
        /// Distance along the alignment of station text ("DK 12+045.600", "DK12+045.6",
        /// "DK 12 045.6", "12+045.6"); -1000 when the text is no station or the station is not on
        /// the alignment.
        /// </summary>
        public static double GetDistanceAlongFromStation(Alignment al, string station)
        {
            string prefix;
            double mileage;
            if (!TryParseStation(station, out prefix, out mileage))
            {
                return NotOnAlignment;
            }

            return GetDistanceAlongFromStation(al, prefix, mileage);
        }

        /// <summary>
        /// Distance along the alignment of a mileage (km * 1000 + m) on the stretch with that
        /// prefix; any stretch when the prefix is empty or the alignment names none. -1000 when no
        /// such stretch covers the mileage.
        /// </summary>
        public static double GetDistanceAlongFromStation(Alignment al, string prefix, double mileage)
        {
            List<Stretch> stretches = GetStretches(al);
            string wanted = prefix == null ? string.Empty : prefix.Trim();
            bool anyPrefix = wanted.Length == 0 || !HasEquations(al);
            foreach (Stretch stretch in stretches)
            {
                if (!anyPrefix && !string.Equals(stretch.Prefix, wanted, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                double distance = stretch.Start + (mileage - stretch.StartStation);
                if (distance >= stretch.Start - StationTolerance && distance <= stretch.End + StationTolerance)
                {
                    return Math.Min(Math.Max(distance, stretch.Start), stretch.End);
                }
            }

            return NotOnAlignment;
        }

        /// <summary>
        /// Distance along the alignment of a mileage on whichever stretch covers it first; -1000
        /// when none does.
        /// </summary>
        public static double GetDistanceAlongFromStation(Alignment al, double station)
        {
            return GetDistanceAlongFromStation(al, string.Empty, station);
        }

        /// <summary>
        /// A distance or elevation as plain text with three decimals (millimetres for metres). The
        /// callers read it back with double.Parse, so it is written in the current culture.
        /// </summary>
        public static string FormatDistance(double value)
        {
            return value.ToString("0.000", CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Moves an element that is in its model onto the level (created when missing) and gives
        /// it the colour; false when the element is not in a model.
        /// </summary>
        public static bool AddtoLevel(Element ele, string levelName, uint color)
        {
            Bentley.Interop.MicroStationDGN.Level level = LevelUtil.GetOrCreateLevel(levelName);
            ElementPropertiesSetter setter = new ElementPropertiesSetter();
            setter.SetLevel((LevelId)level.ID);
            setter.SetColor(color);
            setter.Apply(ele);

            Element original = ele.DgnModel == null ? null : ele.DgnModel.FindElementById(ele.ElementId);
            if (original == null)
            {
                return false;
            }

            return ele.ReplaceInModel(original) == StatusInt.Success;
        }

        /// <summary>
        /// Reads station text into its prefix (may be empty) and mileage (km * 1000 + m).
        /// </summary>
        internal static bool TryParseStation(string text, out string prefix, out double mileage)
        {
            prefix = string.Empty;
            mileage = 0;
            if (text == null)
            {
                return false;
            }

            Match match = StationPattern.Match(text);
            if (!match.Success)
            {
                return false;
            }

            double km = double.Parse(match.Groups["km"].Value, Inv);
            if (match.Groups["m"].Success)
            {
                mileage = km * 1000 + double.Parse(match.Groups["m"].Value, Inv);
            }
            else
            {
                mileage = km;
            }

            if (match.Groups["sign"].Success)
            {
                mileage = -mileage;
            }

            prefix = match.Groups["prefix"].Value.Trim();
            return true;
        }

        /// <summary>
        /// The prefix a station equation's name gives its stretch: the text before its trailing
        /// "km+m", or the whole name without one, blanks removed; "K" when that leaves nothing.
        /// </summary>
        internal static string GetPrefix(string equationName)
        {
            string name = equationName ?? string.Empty;
            Match match = EquationNamePattern.Match(name);
            string prefix = match.Success ? match.Groups["prefix"].Value : name;
            prefix = Regex.Replace(prefix, @"\s+", string.Empty);
            return prefix.Length == 0 ? DefaultPrefix : prefix;
        }

        /// <summary>
        /// "PREFIX KM+MMM.mmm", the station rounded to three decimals.
        /// </summary>
        internal static string FormatStation(string prefix, double station)
        {
            double value = Math.Round(station, 3);
            string sign = value < 0 ? "-" : string.Empty;
            value = Math.Abs(value);
            long km = (long)Math.Floor(value / 1000);
            double m = Math.Round(value - km * 1000, 3);
            if (m >= 1000)
            {
                km++;
                m -= 1000;
            }

            return prefix + " " + sign + km.ToString(Inv) + "+" + m.ToString("000.000", Inv);
        }

        private static IEnumerable<DgnModel> GetModels()
        {
            DgnFile file = Session.Instance.GetActiveDgnFile();
            foreach (ModelIndex index in file.GetModelIndexCollection())
            {
                StatusInt status;
                DgnModel model = file.LoadRootModelById(out status, (ModelId)index.Id);
                if (status == StatusInt.Success && model != null)
                {
                    yield return model;
                }
            }
        }

        private static bool HasEquations(Alignment al)
        {
            return al.Stationing != null && al.Stationing.StationEquations != null && al.Stationing.StationEquations.Any();
        }

        /// <summary>
        /// The alignment cut at its station equations: each stretch with its prefix, its range of
        /// distance along and the station at its start.
        /// </summary>
        private static List<Stretch> GetStretches(Alignment al)
        {
            double length = al.LinearGeometry.Length;
            List<Stretch> stretches = new List<Stretch>();
            if (al.Stationing == null)
            {
                stretches.Add(new Stretch { Prefix = DefaultPrefix, Start = 0, End = length, StartStation = 0 });
                return stretches;
            }

            List<StationEquation> equations = al.Stationing.StationEquations == null
                ? new List<StationEquation>()
                : al.Stationing.StationEquations.OrderBy(e => e.DistanceAlong).ToList();

            // The stretch before the first equation, unless an equation opens the alignment.
            if (equations.Count == 0 || equations[0].DistanceAlong > StationTolerance)
            {
                double end = equations.Count == 0 ? length : equations[0].DistanceAlong;
                stretches.Add(NewStretch(al, DefaultPrefix, 0, end));
            }

            for (int i = 0; i < equations.Count; i++)
            {
                double start = equations[i].DistanceAlong;
                double end = i + 1 < equations.Count ? equations[i + 1].DistanceAlong : Math.Max(length, start);
                stretches.Add(NewStretch(al, GetPrefix(equations[i].Name), start, end));
            }

            return stretches;
        }

        private static Stretch NewStretch(Alignment al, string prefix, double start, double end)
        {
            // The start station is read inside the stretch, so it does not depend on which side of
            // an equation the stationing counts the equation's own point.
            double inside = end > start ? (start + end) / 2 : start;
            double startStation = al.Stationing.GetStationRegionFromDistanceAlong(inside).Station - (inside - start);
            return new Stretch { Prefix = prefix, Start = start, End = end, StartStation = startStation };
        }

        /// <summary>
        /// A stretch of stationing between two station equations.
        /// </summary>
        private class Stretch
        {
            public string Prefix;
            public double Start;
            public double End;
            public double StartStation;

            public double StationAt(double distanceAlong)
            {
                return StartStation + (distanceAlong - Start);
            }
        }
    }
}
