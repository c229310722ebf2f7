// Stand-in for the host's API (Bentley.DgnPlatformNET): the design file, its models, levels,
// named groups and views, held in memory. Not the real library.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Bentley.DgnPlatformNET.Elements;
using Bentley.GeometryNET;

namespace Bentley.DgnPlatformNET
{
    public enum StatusInt { Success = 0, Error = 32768 }

    public enum BentleyStatus { Success = 0, Error = 32768 }

    public struct ElementId
    {
        private readonly long id;
        public ElementId(ref ulong id) { this.id = (long)id; }
        private ElementId(long id) { this.id = id; }
        public static explicit operator ElementId(long id) => new ElementId(id);
        public static explicit operator long(ElementId id) => id.id;
        public static explicit operator ulong(ElementId id) => (ulong)id.id;
        public static bool operator ==(ElementId a, long b) => a.id == b;
        public static bool operator !=(ElementId a, long b) => a.id != b;
        public override bool Equals(object obj) => obj is ElementId other && other.id == id;
        public override int GetHashCode() => id.GetHashCode();
        public override string ToString() => id.ToString();
    }

    public struct LevelId
    {
        private readonly int id;
        private LevelId(int id) { this.id = id; }
        public static explicit operator LevelId(int id) => new LevelId(id);
        public static explicit operator int(LevelId id) => id.id;
        public static bool operator ==(LevelId a, LevelId b) => a.id == b.id;
        public static bool operator !=(LevelId a, LevelId b) => a.id != b.id;
        public override bool Equals(object obj) => obj is LevelId other && other.id == id;
        public override int GetHashCode() => id;
    }

    public struct ModelId
    {
        internal readonly int Id;
        private ModelId(int id) { Id = id; }
        public static explicit operator ModelId(int id) => new ModelId(id);
    }

    public abstract class DgnModelRef
    {
        internal abstract DgnModel Target { get; }
        public DgnAttachmentCollection GetDgnAttachments() => new DgnAttachmentCollection(Target.Attachments);
        public DgnModelInfo GetModelInfo() => new DgnModelInfo(Target.File.UorPerMeter);
    }

    public class DgnModelInfo
    {
        internal DgnModelInfo(double uorPerMeter) { UorPerMeter = uorPerMeter; }
        /// <summary>The master unit is the metre.</summary>
        public double UorPerMaster => UorPerMeter;
        public double UorPerMeter { get; }
    }

    public class DgnAttachment : DgnModelRef
    {
        internal DgnAttachment(DgnModel model) { Model = model; }
        internal DgnModel Model { get; }
        internal override DgnModel Target => Model;
        public DgnModel GetDgnModel() => Model;

        // SoftwareUtil turns the display of an attachment off through it.
        public bool IsDisplayed { get; set; } = true;
    }

    public class DgnAttachmentCollection : IEnumerable<DgnAttachment>
    {
        private readonly List<DgnAttachment> items;
        internal DgnAttachmentCollection(IEnumerable<DgnAttachment> items) { this.items = items.ToList(); }
        public IEnumerator<DgnAttachment> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>A model: its elements (stored copies), EC instances by element id, attachments.</summary>
    public class DgnModel : DgnModelRef
    {
        internal DgnModel(DgnFile file, int id, string name, bool is3d)
        {
            File = file;
            Id = id;
            ModelName = name;
            Is3d = is3d;
        }

        internal DgnFile File { get; }
        internal int Id { get; }
        internal readonly List<Element> Stored = new List<Element>();
        internal readonly List<DgnAttachment> Attachments = new List<DgnAttachment>();
        internal readonly Dictionary<long, List<ECObjects.Instance.ECInstanceData>> Ec =
            new Dictionary<long, List<ECObjects.Instance.ECInstanceData>>();
        internal override DgnModel Target => this;

        public string ModelName { get; internal set; }
        public bool Is3d { get; }
        public DgnFile GetDgnFile() => File;

        internal Element StoredById(long id) => id == 0 ? null : Stored.SelectMany(e => e.SelfAndDescendants()).FirstOrDefault(e => e.Id == id);

        /// <summary>Top-level elements of the model, as fresh handles (like the host's element refs).</summary>
        internal IEnumerable<Element> TopLevel() => Stored.Where(e => e.Parent == null).Select(e => e.CloneDeep());

        public Element FindElementById(ElementId id)
        {
            var stored = StoredById((long)id);
            return stored?.CloneDeep();
        }

        public ModelElementsCollection GetElements() => new ModelElementsCollection(TopLevel().ToList());
        public GraphicElementCollection GetGraphicElements() => new GraphicElementCollection(TopLevel().Where(e => e.IsGraphic).ToList());
    }

    public class ModelElementsCollection : IEnumerable<Element>
    {
        private readonly List<Element> items;
        internal ModelElementsCollection(List<Element> items) { this.items = items; }
        public ModelElementsEnumerator GetEnumerator() => new ModelElementsEnumerator(items);
        IEnumerator<Element> IEnumerable<Element>.GetEnumerator() => GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ModelElementsEnumerator : IEnumerator<Element>
    {
        private readonly List<Element> items;
        private int index = -1;
        internal ModelElementsEnumerator(List<Element> items) { this.items = items; }
        public Element Current => items[index];
        object IEnumerator.Current => Current;
        public bool MoveNext() => ++index < items.Count;
        public void Reset() { index = -1; }
        public void Dispose() { }
    }

    public class GraphicElementCollection : IEnumerable<Element>
    {
        private readonly List<Element> items;
        internal GraphicElementCollection(List<Element> items) { this.items = items; }
        public IEnumerator<Element> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ModelIndex
    {
        internal ModelIndex(int id) { Id = id; }
        public int Id { get; }
    }

    public class ModelIndexCollection : IEnumerable<ModelIndex>
    {
        private readonly List<ModelIndex> items;
        internal ModelIndexCollection(IEnumerable<ModelIndex> items) { this.items = items.ToList(); }
        public IEnumerator<ModelIndex> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>A level of the design file.</summary>
    internal class LevelDef
    {
        public int Id;
        public string Name;
        public bool Displayed = true;
    }

    /// <summary>A text style of the design file.</summary>
    internal class TextStyleDef
    {
        public string Name;
        public readonly Dictionary<TextStyleProperty, double> Values = new Dictionary<TextStyleProperty, double>();
    }

    /// <summary>A named group stored in the design file.</summary>
    internal class GroupDef
    {
        public long ElementId;
        public string Name;
        public string Description;
        public DgnModel Model;
        public readonly List<long> Members = new List<long>();
    }

    /// <summary>The design file: models, levels, text styles, named groups, views, element ids.</summary>
    public class DgnFile
    {
        internal DgnFile(string fileName, double uorPerMeter)
        {
            FileName = fileName;
            UorPerMeter = uorPerMeter;
            for (int i = 1; i <= 8; i++)
            {
                Views.Add(new Viewport(i) { IsOn = i == 1 });
            }
            ActiveView = Views[0];
        }

        internal string FileName;
        internal string ActiveModelName;
        internal double UorPerMeter;
        internal readonly List<DgnModel> Models = new List<DgnModel>();
        internal readonly List<LevelDef> Levels = new List<LevelDef>();
        internal readonly List<TextStyleDef> TextStyles = new List<TextStyleDef>();
        internal readonly List<GroupDef> Groups = new List<GroupDef>();
        internal readonly List<Viewport> Views = new List<Viewport>();
        internal Viewport ActiveView;
        internal long NextId = 1;
        private readonly ViewGroup viewGroup = new ViewGroup();

        internal long NewId() => NextId++;

        internal DgnModel AddModel(string name, bool is3d)
        {
            var model = new DgnModel(this, Models.Count, name, is3d);
            Models.Add(model);
            return model;
        }

        internal DgnModel ModelByName(string name) => Models.FirstOrDefault(m => m.ModelName == name);

        internal LevelDef LevelByName(string name) => Levels.FirstOrDefault(l => l.Name == name);

        internal LevelDef LevelById(int id) => Levels.FirstOrDefault(l => l.Id == id);

        internal LevelDef AddLevel(string name, int id = 0)
        {
            var level = new LevelDef { Name = name, Id = id > 0 ? id : Levels.Select(l => l.Id).DefaultIfEmpty(63).Max() + 1 };
            Levels.Add(level);
            return level;
        }

        /// <summary>Finds a stored element by id in any model (ids are unique in the file).</summary>
        internal Element StoredById(long id) => Models.Select(m => m.StoredById(id)).FirstOrDefault(e => e != null);

        public string GetFileName() => FileName;
        public FileLevelCache GetLevelCache() => new FileLevelCache(this);
        public ModelIndexCollection GetModelIndexCollection() => new ModelIndexCollection(Models.Select(m => new ModelIndex(m.Id)));
        public ViewGroupCollection GetViewGroups() => new ViewGroupCollection(viewGroup);

        public DgnModel LoadRootModelById(out StatusInt status, ModelId modelId)
        {
            var model = Models.FirstOrDefault(m => m.Id == modelId.Id);
            status = model == null ? StatusInt.Error : StatusInt.Success;
            return model;
        }
    }

    public class FileLevelCache
    {
        private readonly DgnFile file;
        internal FileLevelCache(DgnFile file) { this.file = file; }
        public LevelHandle GetLevel(LevelId id) => Handle(file.LevelById((int)id));
        public LevelHandle GetLevelByName(string name) => Handle(file.LevelByName(name));
        private static LevelHandle Handle(LevelDef def) => def == null ? null : new LevelHandle(def);
    }

    public class LevelHandle
    {
        private readonly LevelDef def;
        internal LevelHandle(LevelDef def) { this.def = def; }
        public LevelId LevelId => (LevelId)def.Id;
        public string Name => def.Name;
    }

    public class NamedGroupFlags { }

    public class NamedGroupMemberFlags { }

    public class NamedGroupMember
    {
        private readonly Element element;
        internal NamedGroupMember(Element element) { this.element = element; }
        public Element GetElement() => element;
    }

    /// <summary>A named group: a group element in the model plus its member ids.</summary>
    public class NamedGroup
    {
        private readonly GroupDef def;
        private readonly DgnModel model;

        public NamedGroup(string name, string description, NamedGroupFlags flags, DgnModel model)
        {
            this.model = model;
            def = new GroupDef { Name = name, Description = description, Model = model };
        }

        public NamedGroup(Element groupElement, DgnModel model)
        {
            this.model = model;
            long id = (long)groupElement.ElementId;
            def = model.File.Groups.FirstOrDefault(g => g.ElementId == id) ?? new GroupDef { ElementId = id, Model = model };
        }

        internal NamedGroup(GroupDef def) { this.def = def; model = def.Model; }

        internal string Name => def.Name;

        public static Element[] GetGroupsContaining(Element element)
        {
            var file = element.DgnModel?.File;
            if (file == null) { return new Element[0]; }
            long id = (long)element.ElementId;
            return file.Groups.Where(g => g.Members.Contains(id)).Select(g => g.Model.FindElementById((ElementId)g.ElementId))
                .Where(e => e != null).ToArray();
        }

        /// <summary>
        /// In this stub, the model ref and flags are ignored and the call always returns success.
        /// An id that is already a member is not added a second time.
        /// </summary>
        public StatusInt AddMember(ElementId id, DgnModelRef modelRef, NamedGroupMemberFlags flags)
        {
            if (!def.Members.Contains((long)id)) { def.Members.Add((long)id); }
            return StatusInt.Success;
        }

        /// <summary>
        /// The updateExisting argument is ignored in this stub: only a group not yet in the file is
        /// written, creating its group element. A group that is already stored is left as it is,
        /// since it shares the member list that AddMember changes.
        /// </summary>
        public StatusInt WriteToFile(bool updateExisting)
        {
            var groups = model.File.Groups;
            if (!groups.Contains(def))
            {
                var element = new NamedGroupElement(model, def.Name);
                element.AddToModel();
                def.ElementId = (long)element.ElementId;
                groups.Add(def);
            }
            return StatusInt.Success;
        }

        public StatusInt DeleteFromFile()
        {
            model.File.Groups.Remove(def);
            model.StoredById(def.ElementId)?.DeleteFromModel();
            return StatusInt.Success;
        }

        public Element GetElement() => model.FindElementById((ElementId)def.ElementId);

        /// <summary>
        /// In this stub, both counts come from the same list of direct member ids. Members that are
        /// groups themselves are not expanded.
        /// </summary>
        public void GetMemberCount(out uint memberCount, out uint collectionMemberCount)
        {
            memberCount = (uint)def.Members.Count;
            collectionMemberCount = memberCount;
        }

        public NamedGroupMember GetMember(uint index)
        {
            if (index >= def.Members.Count) { return null; }
            return new NamedGroupMember(model.File.StoredById(def.Members[(int)index])?.CloneDeep());
        }
    }

    public class NamedGroupCollection : IEnumerable<NamedGroup>
    {
        private readonly DgnModel model;
        public NamedGroupCollection(DgnModel model) { this.model = model; }

        private IEnumerable<NamedGroup> Groups() => model.File.Groups.Where(g => g.Model == model).Select(g => new NamedGroup(g));

        public NamedGroup FindByElementId(ElementId id) => Groups().FirstOrDefault(g => g.GetElement() != null && g.GetElement().ElementId.Equals(id));

        public string GetUniqueNameFromBase(string baseName)
        {
            var names = new HashSet<string>(model.File.Groups.Select(g => g.Name));
            if (!names.Contains(baseName)) { return baseName; }
            int i = 1;
            while (names.Contains(baseName + i)) { i++; }
            return baseName + i;
        }

        public IEnumerator<NamedGroup> GetEnumerator() => Groups().ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static class SelectionSetManager
    {
        internal static readonly List<Element> Selected = new List<Element>();
        private static readonly List<DgnModelRef> refs = new List<DgnModelRef>();

        /// <summary>An entry is an element seen through a model ref (the same element through an attachment is another entry).</summary>
        public static StatusInt AddElement(Element element, DgnModelRef modelRef)
        {
            // In this stub, an entry is only recorded in these two parallel lists. Nothing is
            // highlighted, unlike in the host, where the selection set is shown in the views.
            for (int i = 0; i < Selected.Count; i++)
            {
                if (Selected[i].Model == element.Model && Selected[i].Id == element.Id && refs[i] == modelRef) { return StatusInt.Success; }
            }
            Selected.Add(element);
            refs.Add(modelRef);
            return StatusInt.Success;
        }
        public static void EmptyAll()
        {
            Selected.Clear();
            refs.Clear();
        }
    }

    public static class NotificationManager
    {
        public static void OutputPrompt(string prompt) { StandIn.HostLog.Write("prompt: " + prompt); }
    }

    public static class AccuSnap
    {
        public static bool LocateEnabled { get; set; }
        public static bool SnapEnabled { get; set; }
    }

    /// <summary>A view of the host: on/off, its rotation (top or not) and its shown range.</summary>
    public class Viewport
    {
        internal Viewport(int number) { ViewNumber = number; }
        public int ViewNumber { get; }
        internal bool IsOn;
        internal bool IsTop;
        internal DPoint3d Origin;
        internal DPoint3d Delta;
        internal DgnModel Root;
    }

    public class ViewInformation
    {
        internal DgnModel Root;
        internal DPoint3d Origin;
        internal DPoint3d Delta;
        public DMatrix3d Rotation { get; internal set; }
        public void SetRootModel(DgnModel model) { Root = model; }
        public StatusInt SetGeometry(DPoint3d origin, DPoint3d delta, DMatrix3d rotation)
        {
            Origin = origin;
            Delta = delta;
            Rotation = rotation;
            return StatusInt.Success;
        }
    }

    public class ViewGroup
    {
        private readonly Dictionary<int, ViewInformation> pending = new Dictionary<int, ViewInformation>();

        public ViewInformation GetViewInformation(int viewNumber)
        {
            var view = StandIn.HostApp.Current?.File.Views.FirstOrDefault(v => v.ViewNumber == viewNumber);
            return new ViewInformation { Root = view?.Root, Origin = view?.Origin ?? DPoint3d.Zero, Delta = view?.Delta ?? DPoint3d.Zero };
        }

        public StatusInt SetViewInformation(ViewInformation info, int viewNumber)
        {
            pending[viewNumber] = info;
            return StatusInt.Success;
        }

        /// <summary>
        /// In this stub, only the root model, origin and delta of each pending view are applied.
        /// The rotation passed to SetGeometry never reaches the view, so its IsTop is unchanged,
        /// unlike in the host.
        /// </summary>
        public StatusInt SaveChanges()
        {
            var views = StandIn.HostApp.Current?.File.Views;
            foreach (var pair in pending)
            {
                var view = views?.FirstOrDefault(v => v.ViewNumber == pair.Key);
                if (view == null) { continue; }
                view.Root = pair.Value.Root ?? view.Root;
                view.Origin = pair.Value.Origin;
                view.Delta = pair.Value.Delta;
            }
            pending.Clear();
            return StatusInt.Success;
        }

        /// <summary>
        /// In this stub, nothing is redrawn and all three sync flags are ignored. The call only
        /// writes a log line.
        /// </summary>
        public void SynchViewDisplay(int viewNumber, bool synchVi, bool synchView, bool synchRange)
        {
            StandIn.HostLog.Write("view " + viewNumber + " redrawn");
        }
    }

    public class ViewGroupCollection
    {
        private readonly ViewGroup active;
        internal ViewGroupCollection(ViewGroup active) { this.active = active; }
        public ViewGroup GetActive() => active;
    }
}
