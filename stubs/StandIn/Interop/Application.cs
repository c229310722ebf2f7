// Stand-in for the host's API (Bentley.Interop.MicroStationDGN): the COM-style application, design
// file, models, levels and views, seen over the same in-memory document as the rest of the
// stand-in. Not the real library.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Bentley.DgnPlatformNET;
using StandIn;
using DgnElement = Bentley.DgnPlatformNET.Elements.Element;

namespace Bentley.Interop.MicroStationDGN
{
    public interface Application
    {
        DesignFile ActiveDesignFile { get; }
        ModelReference ActiveModelReference { get; }
    }

    public interface DesignFile
    {
        ModelReferences Models { get; }
        Views Views { get; }
        // LevelUtil finds and creates COM levels through these.
        Levels Levels { get; }
        Level AddNewLevel(string name);
    }

    public interface ModelReferences : IEnumerable { }

    public interface ModelReference
    {
        ElementEnumerator Scan(ElementScanCriteria criteria);
        int InternalColorFromRGBColor(int rgb);
        int InternalColorToIndexedColor(int internalColor);
    }

    public interface Views
    {
        View this[int index] { get; }
    }

    public interface View
    {
        bool IsTop { get; }
        void SetToTop();
        void Redraw();
    }

    public interface Levels : IEnumerable { }

    public interface Level
    {
        int ID { get; }
        string Name { get; }
        bool IsDisplayed { get; set; }
        bool IsInUse { get; }
    }

    /// <summary>The application object: always the running host's active file and model.</summary>
    internal sealed class ComApplication : Application
    {
        internal static readonly ComApplication Instance = new ComApplication();

        private static HostApp Host => HostApp.Current ?? throw new InvalidOperationException("no design file is open");

        public DesignFile ActiveDesignFile => new ComDesignFile(Host.File);
        public ModelReference ActiveModelReference => new ComModelReference(Host.ActiveModel);
    }

    internal sealed class ComDesignFile : DesignFile
    {
        private readonly DgnFile file;
        internal ComDesignFile(DgnFile file) { this.file = file; }

        public ModelReferences Models => new ComModelReferences(file.Models.Select(m => (ModelReference)new ComModelReference(m)).ToList());
        public Views Views => new ComViews(file);
        public Levels Levels => new ComLevels(file.Levels.Select(l => ComLevel.Of(file, l)).ToList());
        public Level AddNewLevel(string name) => ComLevel.Of(file, file.LevelByName(name) ?? file.AddLevel(name));
    }

    internal sealed class ComModelReferences : ModelReferences
    {
        private readonly List<ModelReference> items;
        internal ComModelReferences(List<ModelReference> items) { this.items = items; }
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    internal sealed class ComLevels : Levels
    {
        private readonly List<Level> items;
        internal ComLevels(List<Level> items) { this.items = items; }
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    /// <summary>A model of the file: scanned by level and type; colours mapped through the colour table.</summary>
    internal sealed class ComModelReference : ModelReference
    {
        private readonly DgnModel model;
        internal ComModelReference(DgnModel model) { this.model = model; }

        /// <summary>The model's graphic top-level elements that match; a cell matches a level when any of its parts is on it.</summary>
        public ElementEnumerator Scan(ElementScanCriteria criteria)
        {
            var c = criteria as ElementScanCriteriaClass ?? new ElementScanCriteriaClass();
            var found = model.Stored.Where(e => e.Parent == null && e.IsGraphic && c.Matches(e)).Select(ComElement.Wrap).ToArray();
            return new ComElementEnumerator(found);
        }

        public int InternalColorFromRGBColor(int rgb) => ColorTable.FromRgb(rgb);
        public int InternalColorToIndexedColor(int internalColor) => ColorTable.ToIndex(internalColor);
    }

    /// <summary>
    /// The colour table: 256 entries. 0-7 are the basic colours (white, red, green, blue, yellow,
    /// cyan, magenta, black), 8-223 a 6x6x6 colour cube (channel steps 0, 51, …, 255; red slowest),
    /// 224-255 a grey ramp. RGB values are COLORREFs (0xBBGGRR). An internal colour is a table
    /// index (0-255) for a colour the table holds exactly, else the true colour 0x1000000 | rgb.
    /// </summary>
    internal static class ColorTable
    {
        private const int TrueColor = 0x1000000;
        private static readonly int[] Rgb = Build();

        private static int[] Build()
        {
            var table = new List<int>
            {
                Pack(255, 255, 255), Pack(255, 0, 0), Pack(0, 255, 0), Pack(0, 0, 255),
                Pack(255, 255, 0), Pack(0, 255, 255), Pack(255, 0, 255), Pack(0, 0, 0)
            };
            for (int r = 0; r < 6; r++)
            {
                for (int g = 0; g < 6; g++)
                {
                    for (int b = 0; b < 6; b++) { table.Add(Pack(r * 51, g * 51, b * 51)); }
                }
            }
            for (int i = 0; i < 32; i++)
            {
                int v = 4 + i * 8;
                table.Add(Pack(v, v, v));
            }
            return table.ToArray();
        }

        private static int Pack(int r, int g, int b) => r | (g << 8) | (b << 16);

        internal static int FromRgb(int rgb)
        {
            rgb &= 0xFFFFFF;
            int exact = Array.IndexOf(Rgb, rgb);
            return exact >= 0 ? exact : TrueColor | rgb;
        }

        internal static int ToIndex(int internalColor)
        {
            if ((internalColor & TrueColor) == 0) { return internalColor & 0xFF; }
            return Nearest(internalColor & 0xFFFFFF);
        }

        private static int Nearest(int rgb)
        {
            int best = 0, bestDistance = int.MaxValue;
            for (int i = 0; i < Rgb.Length; i++)
            {
                int dr = (Rgb[i] & 0xFF) - (rgb & 0xFF);
                int dg = ((Rgb[i] >> 8) & 0xFF) - ((rgb >> 8) & 0xFF);
                int db = ((Rgb[i] >> 16) & 0xFF) - ((rgb >> 16) & 0xFF);
                int d = dr * dr + dg * dg + db * db;
                if (d < bestDistance) { best = i; bestDistance = d; }
            }
            return best;
        }
    }

    /// <summary>A level of the file; one wrapper per level, so the same level is the same object.</summary>
    internal sealed class ComLevel : Level
    {
        private static readonly ConditionalWeakTable<LevelDef, ComLevel> Wrappers = new ConditionalWeakTable<LevelDef, ComLevel>();
        private readonly DgnFile file;
        private readonly LevelDef def;
        private ComLevel(DgnFile file, LevelDef def) { this.file = file; this.def = def; }

        internal static Level Of(DgnFile file, LevelDef def) => def == null ? null : Wrappers.GetValue(def, d => new ComLevel(file, d));

        public int ID => def.Id;
        public string Name => def.Name;

        public bool IsDisplayed
        {
            get => def.Displayed;
            set => def.Displayed = value;
        }

        /// <summary>Whether any element of the file, a cell's part included, is on the level.</summary>
        public bool IsInUse => file.Models.Any(m => m.Stored.Any(e => e.SelfAndDescendants().Any(x => x.Level == def.Id)));
    }

    internal sealed class ComViews : Views
    {
        private readonly DgnFile file;
        internal ComViews(DgnFile file) { this.file = file; }

        /// <summary>Views are numbered from 1.</summary>
        public View this[int index] => new ComView(file.Views.FirstOrDefault(v => v.ViewNumber == index)
            ?? throw new ArgumentOutOfRangeException(nameof(index), "no view " + index));
    }

    internal sealed class ComView : View
    {
        private readonly Viewport view;
        internal ComView(Viewport view) { this.view = view; }

        public bool IsTop => view.IsTop;
        public void SetToTop() { view.IsTop = true; }
        public void Redraw() { HostLog.Write("view " + view.ViewNumber + " redrawn"); }
    }
}
