// Stand-in for the host program's design file: a small text format that the stand-in reads and
// writes. Not the host's real file format.
//
// One record a line; '#' starts a comment line. Tokens are separated by blanks; a token with
// blanks is written in double quotes (\" and \\ escape inside). Coordinates are in master units
// (metres) and held in UORs in memory.
//
//   units 1000                               UORs per metre (the master unit is the metre)
//   model Default 3d                         a model; the 3D one named Default is the design model
//   model Plan 2d attach=Default             a 2D model that attaches other models (comma list)
//   active Plan                              the active model (default: the first)
//   view 2 on [active]                       a view switched on (view 1 is on and active by default)
//   level "Joint Line" id=70 [displayed=0]   a level
//   textstyle NAME height=2.5 width=2.5      a text style and its properties
//   <kind> id=N model=M level=L color=C weight=W style=S invisible=1 hidden=1 parent=P name="…" key=value … : x,y,z x,y,z …
//        an element; kinds: line, linestring, shape, cell (name=cell name; its children follow
//        with parent=its id), sharedcelldef, sharedcell, mesh (faces=0,1,2;…), text (text=…),
//        solid, group, alignment, terrain; kind-specific keys are documented by each kind
//   group NAME id=N model=M [desc="…"] members=1,2,3    a named group, stored as element id N
//   ec ID CLASS Prop=value …                 an EC instance on element ID; a value is d:1.5
//                                            (double), i:3 (int), s:text (string) or a list
//                                            [d:1|d:2] of those
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.Elements;
using Bentley.ECObjects.Instance;
using Bentley.GeometryNET;

namespace StandIn
{
    /// <summary>Names the design-file record kind of an element class.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    internal sealed class DesignKindAttribute : Attribute
    {
        public DesignKindAttribute(string kind) { Kind = kind; }
        public string Kind { get; }
    }

    /// <summary>One line of the design file: its kind, positional words, key=value pairs and points.</summary>
    public class DesignRecord
    {
        internal static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        public string Kind;
        public readonly List<string> Words = new List<string>();
        public readonly List<KeyValuePair<string, string>> Values = new List<KeyValuePair<string, string>>();
        public readonly List<double[]> Coordinates = new List<double[]>();
        internal double Uor = 1;

        public string Get(string key) => Values.Where(v => v.Key == key).Select(v => v.Value).FirstOrDefault();
        public double GetDouble(string key, double fallback = 0) => Get(key) is string s ? double.Parse(s, Inv) : fallback;
        public void Set(string key, string value) { if (value != null) { Values.Add(new KeyValuePair<string, string>(key, value)); } }
        public void Set(string key, double value) => Set(key, value.ToString("R", Inv));

        /// <summary>A point written in master units, read back in UORs.</summary>
        internal DPoint3d Point(double[] c) => new DPoint3d(c[0] * Uor, c[1] * Uor, c.Length > 2 ? c[2] * Uor : 0);
        internal void AddPoint(DPoint3d p) => Coordinates.Add(new[] { p.X / Uor, p.Y / Uor, p.Z / Uor });
        internal IEnumerable<DPoint3d> Points() => Coordinates.Select(Point);

        public static DesignRecord Parse(string line)
        {
            var tokens = Tokenize(line);
            if (tokens.Count == 0) { return null; }
            var record = new DesignRecord { Kind = tokens[0] };
            bool points = false;
            foreach (var token in tokens.Skip(1))
            {
                if (token == ":") { points = true; continue; }
                if (points)
                {
                    record.Coordinates.Add(token.Split(',').Select(s => double.Parse(s, Inv)).ToArray());
                    continue;
                }
                int eq = token.IndexOf('=');
                if (eq > 0 && !token.StartsWith("\u0001")) { record.Values.Add(new KeyValuePair<string, string>(token.Substring(0, eq), token.Substring(eq + 1))); }
                else { record.Words.Add(token.TrimStart('\u0001')); }
            }
            return record;
        }

        /// <summary>Splits on blanks; "quoted text" is one token (a quoted word is marked so that '=' inside it is not a key).</summary>
        private static List<string> Tokenize(string line)
        {
            var tokens = new List<string>();
            var current = new StringBuilder();
            bool inQuotes = false, any = false, quotedWord = false;
            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                if (inQuotes)
                {
                    if (c == '\\' && i + 1 < line.Length) { current.Append(line[++i]); }
                    else if (c == '"') { inQuotes = false; }
                    else { current.Append(c); }
                }
                else if (c == '"') { inQuotes = true; any = true; if (current.Length == 0) { quotedWord = true; } }
                else if (char.IsWhiteSpace(c))
                {
                    if (any || current.Length > 0) { tokens.Add((quotedWord ? "\u0001" : "") + current); }
                    current.Clear();
                    any = quotedWord = false;
                }
                else { current.Append(c); }
            }
            if (any || current.Length > 0) { tokens.Add((quotedWord ? "\u0001" : "") + current); }
            return tokens;
        }

        internal static string Quote(string s)
        {
            if (s.Length > 0 && s.All(c => !char.IsWhiteSpace(c) && c != '"' && c != '\\' && c != '=' && c != ':')) { return s; }
            return "\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }

        public override string ToString()
        {
            var sb = new StringBuilder(Kind);
            foreach (var w in Words) { sb.Append(' ').Append(Quote(w)); }
            foreach (var v in Values) { sb.Append(' ').Append(v.Key).Append('=').Append(Quote(v.Value)); }
            if (Coordinates.Count > 0)
            {
                sb.Append(" :");
                foreach (var c in Coordinates) { sb.Append(' ').Append(string.Join(",", c.Select(x => Math.Round(x, 9).ToString("R", Inv)))); }
            }
            return sb.ToString();
        }
    }

    /// <summary>Reads and writes the design file.</summary>
    public static class DesignFormat
    {
        private static readonly Dictionary<string, Type> Kinds = typeof(DesignFormat).Assembly.GetTypes()
            .Where(t => t.GetCustomAttribute<DesignKindAttribute>() != null)
            .ToDictionary(t => t.GetCustomAttribute<DesignKindAttribute>().Kind, t => t);

        public static DgnFile Read(string fileName, string text)
        {
            var records = text.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#"))
                .Select(DesignRecord.Parse).ToList();
            double uor = records.Where(r => r.Kind == "units").Select(r => double.Parse(r.Words[0], DesignRecord.Inv)).DefaultIfEmpty(1000).First();
            var file = new DgnFile(fileName, uor);
            var attachments = new List<Tuple<DgnModel, string>>();
            var elements = new Dictionary<long, Element>();
            foreach (var r in records)
            {
                r.Uor = uor;
                switch (r.Kind)
                {
                    case "units":
                        break;
                    case "model":
                        var model = file.AddModel(r.Words[0], r.Words.ElementAtOrDefault(1) != "2d");
                        if (r.Get("attach") is string names) { attachments.Add(Tuple.Create(model, names)); }
                        break;
                    case "active":
                        file.ActiveModelName = r.Words[0];
                        break;
                    case "view":
                        var view = file.Views[int.Parse(r.Words[0]) - 1];
                        view.IsOn = r.Words.ElementAtOrDefault(1) != "off";
                        if (r.Words.Contains("active")) { file.ActiveView = view; }
                        break;
                    case "level":
                        var level = file.AddLevel(r.Words[0], (int)r.GetDouble("id"));
                        level.Displayed = r.Get("displayed") != "0";
                        break;
                    case "textstyle":
                        var style = new TextStyleDef { Name = r.Words[0] };
                        foreach (var v in r.Values) { style.Values[(TextStyleProperty)Enum.Parse(typeof(TextStyleProperty), v.Key, true)] = double.Parse(v.Value, DesignRecord.Inv); }
                        file.TextStyles.Add(style);
                        break;
                    case "group":
                        var groupModel = ModelOf(file, r);
                        var def = new GroupDef { Name = r.Words[0], Description = r.Get("desc"), Model = groupModel, ElementId = (long)r.GetDouble("id") };
                        def.Members.AddRange((r.Get("members") ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(long.Parse));
                        file.Groups.Add(def);
                        if (groupModel.StoredById(def.ElementId) == null)
                        {
                            var ge = new NamedGroupElement(groupModel, def.Name) { Id = def.ElementId };
                            groupModel.Stored.Add(ge);
                        }
                        break;
                    case "ec":
                        var target = file.StoredById(long.Parse(r.Words[0])) ?? throw new FormatException("ec: no element " + r.Words[0]);
                        var data = new ECInstanceData { ClassName = r.Words[1] };
                        foreach (var v in r.Values) { data.Properties.Add(new KeyValuePair<string, object>(v.Key, DecodeValue(v.Value))); }
                        StoredInstances(target).Add(data);
                        break;
                    default:
                        if (!Kinds.TryGetValue(r.Kind, out var type)) { throw new FormatException("unknown record: " + r.Kind); }
                        var element = (Element)Activator.CreateInstance(type, true);
                        element.Model = ModelOf(file, r);
                        element.Id = (long)r.GetDouble("id");
                        element.Level = r.Get("level") is string ln ? (file.LevelByName(ln) ?? file.AddLevel(ln)).Id : 0;
                        element.Color = (uint)r.GetDouble("color");
                        element.Weight = (uint)r.GetDouble("weight");
                        element.Style = (int)r.GetDouble("style");
                        element.Invisible = r.Get("invisible") == "1";
                        element.Hidden = r.Get("hidden") == "1";
                        element.Name = r.Get("name");
                        element.Points.AddRange(r.Points());
                        element.ReadData(r);
                        if (r.Get("parent") is string parent)
                        {
                            element.Parent = elements[long.Parse(parent)];
                            element.Parent.Children.Add(element);
                        }
                        else
                        {
                            element.Model.Stored.Add(element);
                        }
                        elements[element.Id] = element;
                        break;
                }
            }
            foreach (var a in attachments)
            {
                foreach (var name in a.Item2.Split(',')) { a.Item1.Attachments.Add(new DgnAttachment(file.ModelByName(name))); }
            }
            file.NextId = elements.Keys.Concat(file.Groups.Select(g => g.ElementId)).DefaultIfEmpty(0).Max() + 1;
            return file;
        }

        private static List<ECInstanceData> StoredInstances(Element element)
        {
            if (!element.Model.Ec.TryGetValue(element.Id, out var list)) { element.Model.Ec[element.Id] = list = new List<ECInstanceData>(); }
            return list;
        }

        private static DgnModel ModelOf(DgnFile file, DesignRecord r)
        {
            var name = r.Get("model");
            return (name == null ? file.Models.FirstOrDefault() : file.ModelByName(name)) ?? throw new FormatException("no model " + name);
        }

        public static string Write(DgnFile file)
        {
            var sb = new StringBuilder();
            sb.AppendLine("units " + file.UorPerMeter.ToString("R", DesignRecord.Inv));
            foreach (var m in file.Models)
            {
                var r = new DesignRecord { Kind = "model" };
                r.Words.Add(m.ModelName);
                r.Words.Add(m.Is3d ? "3d" : "2d");
                if (m.Attachments.Count > 0) { r.Set("attach", string.Join(",", m.Attachments.Select(a => a.Model.ModelName))); }
                sb.AppendLine(r.ToString());
            }
            if (file.ActiveModelName != null) { sb.AppendLine("active " + DesignRecord.Quote(file.ActiveModelName)); }
            foreach (var v in file.Views.Where(v => v.IsOn || v == file.ActiveView))
            {
                sb.AppendLine("view " + v.ViewNumber + (v.IsOn ? " on" : " off") + (v == file.ActiveView ? " active" : ""));
            }
            foreach (var l in file.Levels)
            {
                sb.AppendLine("level " + DesignRecord.Quote(l.Name) + " id=" + l.Id + (l.Displayed ? "" : " displayed=0"));
            }
            foreach (var s in file.TextStyles)
            {
                sb.AppendLine("textstyle " + DesignRecord.Quote(s.Name) + string.Concat(s.Values.Select(v => " " + v.Key + "=" + v.Value.ToString("R", DesignRecord.Inv))));
            }
            foreach (var m in file.Models)
            {
                foreach (var e in m.Stored.Where(e => !(e is NamedGroupElement)).SelectMany(e => e.SelfAndDescendants()))
                {
                    sb.AppendLine(ElementRecord(file, e).ToString());
                }
            }
            foreach (var g in file.Groups)
            {
                var r = new DesignRecord { Kind = "group" };
                r.Words.Add(g.Name ?? "");
                r.Set("id", g.ElementId.ToString());
                r.Set("model", g.Model.ModelName);
                r.Set("desc", g.Description);
                r.Set("members", string.Join(",", g.Members));
                sb.AppendLine(r.ToString());
            }
            foreach (var m in file.Models)
            {
                foreach (var pair in m.Ec.Where(p => m.StoredById(p.Key) != null))
                {
                    foreach (var data in pair.Value)
                    {
                        var r = new DesignRecord { Kind = "ec" };
                        r.Words.Add(pair.Key.ToString());
                        r.Words.Add(data.ClassName);
                        foreach (var p in data.Properties) { r.Set(p.Key, EncodeValue(p.Value)); }
                        sb.AppendLine(r.ToString());
                    }
                }
            }
            return sb.ToString();
        }

        private static DesignRecord ElementRecord(DgnFile file, Element e)
        {
            var r = new DesignRecord { Kind = e.Kind, Uor = file.UorPerMeter };
            r.Set("id", e.Id.ToString());
            r.Set("model", e.Model.ModelName);
            r.Set("level", file.LevelById(e.Level)?.Name);
            if (e.Color != 0) { r.Set("color", e.Color.ToString()); }
            if (e.Weight != 0) { r.Set("weight", e.Weight.ToString()); }
            if (e.Style != 0) { r.Set("style", e.Style.ToString()); }
            if (e.Invisible) { r.Set("invisible", "1"); }
            if (e.Hidden) { r.Set("hidden", "1"); }
            if (e.Parent != null) { r.Set("parent", e.Parent.Id.ToString()); }
            r.Set("name", e.Name);
            e.WriteData(r);
            foreach (var p in e.Points) { r.AddPoint(p); }
            return r;
        }

        private static object DecodeValue(string text)
        {
            if (text.StartsWith("[") && text.EndsWith("]"))
            {
                var inner = text.Substring(1, text.Length - 2);
                return inner.Length == 0 ? new List<object>() : inner.Split('|').Select(DecodeValue).ToList();
            }
            if (text.StartsWith("d:")) { return double.Parse(text.Substring(2), DesignRecord.Inv); }
            if (text.StartsWith("i:")) { return int.Parse(text.Substring(2), DesignRecord.Inv); }
            if (text.StartsWith("s:")) { return text.Substring(2); }
            return text;
        }

        private static string EncodeValue(object value)
        {
            switch (value)
            {
                case List<object> list: return "[" + string.Join("|", list.Select(EncodeValue)) + "]";
                case double d: return "d:" + d.ToString("R", DesignRecord.Inv);
                case int i: return "i:" + i.ToString(DesignRecord.Inv);
                default: return "s:" + Convert.ToString(value, DesignRecord.Inv);
            }
        }
    }
}
