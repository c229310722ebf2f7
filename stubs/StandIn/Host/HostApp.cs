// Stand-in for the host program (not the real host): opens a design file, loads the add-in, runs
// typed lines (the add-in's key-ins, the host key-ins the add-in sends, data points, reset, save)
// and keeps the active tool. Shared by stubs/Host and the tests.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.Elements;
using Bentley.GeometryNET;
using Bentley.MstnPlatformNET;

namespace StandIn
{
    /// <summary>The host's message log: printed, and kept for reading back.</summary>
    public static class HostLog
    {
        public static TextWriter Out = Console.Out;
        public static readonly List<string> Lines = new List<string>();

        public static void Write(string line)
        {
            Lines.Add(line);
            Out?.WriteLine(line);
        }
    }

    public class HostApp
    {
        /// <summary>The running host (one at a time, as in the real program).</summary>
        public static HostApp Current { get; private set; }

        /// <summary>Locate tolerance, in master units.</summary>
        public double LocateTolerance = 0.5;

        private readonly Dictionary<string, MethodInfo> keyins = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);
        private DgnElementSetTool activeTool;
        private DPoint3d lastPoint;

        private HostApp(DgnFile file)
        {
            File = file;
            ActiveModel = (file.ActiveModelName == null ? null : file.ModelByName(file.ActiveModelName)) ?? file.Models.First();
            Current = this;
            SelectionSetManager.EmptyAll();
        }

        public DgnFile File { get; }
        public DgnModel ActiveModel { get; internal set; }
        public object AddIn { get; private set; }
        public DgnElementSetTool ActiveTool => activeTool;

        /// <summary>Temporary elements drawn by the active tool's dynamics since the last data point.</summary>
        public readonly List<Element> Drawn = new List<Element>();

        public static HostApp Open(string path) => OpenText(System.IO.File.ReadAllText(path), Path.GetFullPath(path));

        public static HostApp OpenText(string designText, string fileName = "design.txt") => new HostApp(DesignFormat.Read(fileName, designText));

        /// <summary>Loads the add-in: creates its [AddIn] class with a null descriptor, calls Run, reads its key-in table.</summary>
        public void LoadAddIn(Assembly assembly)
        {
            var type = assembly.GetTypes().First(t => t.GetCustomAttribute<AddInAttribute>() != null);
            var addIn = (Bentley.MstnPlatformNET.AddIn)Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { IntPtr.Zero }, null);
            AddIn = addIn;
            addIn.Start(new string[0]);
            using (var stream = assembly.GetManifestResourceStream("commands.xml"))
            {
                if (stream == null) { return; }
                foreach (var keyin in XDocument.Load(stream).Descendants("Keyin"))
                {
                    var handler = (string)keyin.Attribute("Handler");
                    int dot = handler.LastIndexOf('.');
                    var method = assembly.GetType(handler.Substring(0, dot), true).GetMethod(handler.Substring(dot + 1), BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                    keyins[(string)keyin.Attribute("Name")] = method;
                }
            }
        }

        public void LoadAddIn(string assemblyPath) => LoadAddIn(Assembly.LoadFrom(assemblyPath));

        /// <summary>Runs one typed line; returns false for quit.</summary>
        public bool RunLine(string line)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) { return true; }
            var lower = line.ToLowerInvariant();
            if (lower == "quit") { return false; }
            if (lower.StartsWith("xy="))
            {
                var c = line.Substring(3).Split(',').Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
                double uor = File.UorPerMeter;
                DataPoint(new DPoint3d(c[0] * uor, c[1] * uor, c.Length > 2 ? c[2] * uor : 0));
            }
            else if (lower == "reset") { Reset(); }
            else if (lower.StartsWith("save ")) { Save(line.Substring(5).Trim()); }
            else if (lower.StartsWith("view on ")) { File.Views[int.Parse(line.Substring(8).Trim()) - 1].IsOn = true; }
            else if (lower.StartsWith("view off ")) { File.Views[int.Parse(line.Substring(9).Trim()) - 1].IsOn = false; }
            else if (lower == "update view extended") { HostLog.Write("views updated"); }
            else if (lower.StartsWith("vba run ")) { HostLog.Write("vba: no macro named " + line.Substring(8).Trim() + " is loaded"); }
            else
            {
                var name = keyins.Keys.Where(k => lower == k.ToLowerInvariant() || lower.StartsWith(k.ToLowerInvariant() + " "))
                    .OrderByDescending(k => k.Length).FirstOrDefault();
                if (name == null) { HostLog.Write("unknown key-in: " + line); }
                else { keyins[name].Invoke(null, new object[] { line.Substring(name.Length).Trim() }); }
            }
            Application.DoEvents();
            return true;
        }

        /// <summary>A data point in UORs: a dynamic frame for the active tool, then its data button.</summary>
        public void DataPoint(DPoint3d point)
        {
            lastPoint = point;
            var tool = activeTool;
            if (tool == null) { return; }
            var ev = new DgnButtonEvent(point, File.ActiveView);
            Drawn.Clear();
            tool.SendDynamicFrame(ev);
            if (activeTool == tool) { tool.SendDataButton(ev); }
        }

        /// <summary>A cursor move in UORs: only a dynamic frame.</summary>
        public void Motion(DPoint3d point)
        {
            lastPoint = point;
            Drawn.Clear();
            activeTool?.SendDynamicFrame(new DgnButtonEvent(point, File.ActiveView));
        }

        public void Reset() => activeTool?.SendResetButton(new DgnButtonEvent(lastPoint, File.ActiveView));

        public void Save(string path) => System.IO.File.WriteAllText(path, DesignFormat.Write(File));

        public string SaveText() => DesignFormat.Write(File);

        internal void Install(DgnElementSetTool tool)
        {
            var previous = activeTool;
            activeTool = tool;
            if (previous != null && previous != tool) { previous.SendExit(); }
            activeTool = tool;
        }

        internal void Uninstall(DgnElementSetTool tool)
        {
            if (activeTool == tool) { activeTool = null; }
        }

        /// <summary>The visible element nearest the point in the active model, within the tolerance.</summary>
        internal Element Locate(DPoint3d point, bool component)
        {
            double tolerance = LocateTolerance * File.UorPerMeter;
            var candidates = ActiveModel.Stored.Where(e => e.IsGraphic && Visible(e))
                .Select(e => new { e, d = e.DistanceXY(point) }).Where(x => x.d <= tolerance).OrderBy(x => x.d).ToList();
            if (candidates.Count == 0) { return null; }
            var head = candidates[0].e.CloneDeep();
            if (!component) { return head; }
            var hit = head;
            while (hit.Children.Count > 0) { hit = hit.Children.OrderBy(c => c.DistanceXY(point)).First(); }
            return hit;
        }

        private bool Visible(Element e) => !e.Invisible && !e.Hidden && (File.LevelById(e.Level)?.Displayed ?? true);
    }
}
