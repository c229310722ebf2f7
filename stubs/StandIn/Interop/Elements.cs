// Stand-in for the host's API (Bentley.Interop.MicroStationDGN): COM-style elements, element scans
// and their criteria, over the same in-memory document as the rest of the stand-in. Not the real
// library.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.Elements;
using StandIn;
using DgnElement = Bentley.DgnPlatformNET.Elements.Element;

namespace Bentley.Interop.MicroStationDGN
{
    /// <summary>Element types as the COM view reports them; the numbers are the element kinds' own.</summary>
    public enum MsdElementType
    {
        msdElementTypeCellHeader = 2,
        msdElementTypeLine = 3,
        msdElementTypeLineString = 4,
        msdElementTypeShape = 6,
        msdElementTypeText = 17,
        msdElementTypeSharedCellDefinition = 34,
        msdElementTypeSharedCell = 35,
        msdElementTypeMeshHeader = 105,
        msdElementTypeExtended = 106
    }

    public interface Element
    {
        long ID { get; }
        bool IsHidden { get; set; }
        double Transparency { set; }
        MsdElementType Type { get; }
        void Rewrite();
    }

    public interface CellElement : Element
    {
        string Name { get; }
    }

    public interface ElementEnumerator
    {
        Element[] BuildArrayFromContents();
    }

    // A COM interface with its class, so that both `new ElementScanCriteria()` and
    // `new ElementScanCriteriaClass()` make an ElementScanCriteriaClass.
    [ComImport, Guid("5C4B8E1A-3D0F-4C7B-9A52-6E1D2F3A4B5C"), CoClass(typeof(ElementScanCriteriaClass))]
    public interface ElementScanCriteria
    {
        void ExcludeAllLevels();
        void IncludeLevel(Level level);
        void ExcludeAllTypes();
        void IncludeType(MsdElementType type);
    }

    /// <summary>Which elements a scan returns: all, until levels or types are restricted.</summary>
    public class ElementScanCriteriaClass : ElementScanCriteria
    {
        private HashSet<int> levels;
        private HashSet<MsdElementType> types;

        public void ExcludeAllLevels() { levels = new HashSet<int>(); }
        public void IncludeLevel(Level level) { levels?.Add(level.ID); }
        public void ExcludeAllTypes() { types = new HashSet<MsdElementType>(); }
        public void IncludeType(MsdElementType type) { types?.Add(type); }

        internal bool Matches(DgnElement element) =>
            (levels == null || element.SelfAndDescendants().Any(e => levels.Contains(e.Level)))
            && (types == null || types.Contains(ComElement.TypeOf(element)));
    }

    internal sealed class ComElementEnumerator : ElementEnumerator
    {
        private readonly Element[] items;
        internal ComElementEnumerator(Element[] items) { this.items = items; }
        public Element[] BuildArrayFromContents() => (Element[])items.Clone();
    }

    /// <summary>
    /// A stored element seen through COM: its flags are read when it is found and written back to
    /// the stored element by Rewrite.
    /// </summary>
    internal class ComElement : Element
    {
        // The kinds that are extended elements: alignments, terrain models and solids (and any
        // kind whose own type is Extended). Meshes keep their own type.
        private static readonly HashSet<string> ExtendedKinds = new HashSet<string> { "alignment", "terrain", "solid" };

        private readonly DgnModel model;
        private bool hidden;
        private double transparency;

        protected ComElement(DgnElement stored)
        {
            model = stored.Model;
            ID = stored.Id;
            Type = TypeOf(stored);
            hidden = stored.Hidden;
            transparency = stored.Transparency;
        }

        internal static Element Wrap(DgnElement stored) => stored is CellHeaderElement ? new ComCellElement(stored) : new ComElement(stored);

        internal static MsdElementType TypeOf(DgnElement element) =>
            ExtendedKinds.Contains(element.Kind) || element.Type == MSElementType.Extended
                ? MsdElementType.msdElementTypeExtended
                : (MsdElementType)element.Type;

        public long ID { get; }
        public MsdElementType Type { get; }

        public bool IsHidden
        {
            get => hidden;
            set => hidden = value;
        }

        /// <summary>0 (opaque) to 1 (clear); values outside are clamped.</summary>
        public double Transparency
        {
            set => transparency = value < 0 ? 0 : value > 1 ? 1 : value;
        }

        public void Rewrite()
        {
            var stored = model?.StoredById(ID);
            if (stored == null)
            {
                HostLog.Write("rewrite: element " + ID + " is no longer in the model");
                return;
            }
            stored.Hidden = hidden;
            stored.Transparency = transparency;
        }
    }

    internal sealed class ComCellElement : ComElement, CellElement
    {
        internal ComCellElement(DgnElement stored) : base(stored) { Name = stored.Name; }
        public string Name { get; }
    }
}
