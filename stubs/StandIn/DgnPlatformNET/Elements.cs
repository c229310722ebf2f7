// Stand-in for the host's API (Bentley.DgnPlatformNET.Elements): elements held in the in-memory
// design file. Not the real library.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Bentley.GeometryNET;
using StandIn;

namespace Bentley.DgnPlatformNET.Elements
{
    public enum MSElementType
    {
        CellHeader = 2, Line = 3, LineString = 4, Shape = 6, Text = 17, SharedCellDefinition = 34,
        SharedCell = 35, MeshHeader = 105, Extended = 106, NamedGroup = 107
    }

    /// <summary>
    /// Any element. An element object is a handle: the model keeps its own copy, which changes only
    /// through AddToModel, ReplaceInModel and DeleteFromModel (and through the COM view's Rewrite).
    /// </summary>
    public abstract class Element
    {
        internal long Id;
        internal DgnModel Model;
        internal Element Parent;
        internal List<Element> Children = new List<Element>();
        internal List<DPoint3d> Points = new List<DPoint3d>();
        internal int Level;
        internal uint Color;
        internal uint Weight;
        internal int Style;
        internal bool Invisible;
        internal bool Hidden;
        internal double Transparency;
        internal string Name;
        private bool deleted;

        /// <summary>The record name of this kind in the design file.</summary>
        internal abstract string Kind { get; }
        internal abstract MSElementType Type { get; }
        internal virtual bool IsGraphic => true;

        /// <summary>Points that stand for the element's geometry (range and locate).</summary>
        internal virtual IEnumerable<DPoint3d> ShapePoints() => Points.Concat(Children.SelectMany(c => c.ShapePoints()));

        internal virtual void TransformBy(DTransform3d transform)
        {
            Points = Points.Select(p => transform.Multiply(p)).ToList();
            foreach (var child in Children) { child.TransformBy(transform); }
        }

        /// <summary>Writes the kind's own attributes (geometry other than Points).</summary>
        internal virtual void WriteData(DesignRecord record) { }
        internal virtual void ReadData(DesignRecord record) { }

        /// <summary>Distance in XY from a point to the element (for locating it under the cursor).</summary>
        internal virtual double DistanceXY(DPoint3d point)
        {
            var pts = ShapePoints().ToList();
            if (pts.Count == 0) { return double.MaxValue; }
            if (pts.Count == 1) { return pts[0].DistanceXY(point); }
            double best = double.MaxValue;
            for (int i = 0; i + 1 < pts.Count; i++) { best = Math.Min(best, Geometry2d.DistanceToSegmentXY(point, pts[i], pts[i + 1])); }
            return best;
        }

        internal Element CloneDeep()
        {
            var copy = (Element)MemberwiseClone();
            copy.Points = new List<DPoint3d>(Points);
            copy.Children = Children.Select(c => { var cc = c.CloneDeep(); cc.Parent = copy; return cc; }).ToList();
            copy.CopyExtra(this);
            return copy;
        }

        /// <summary>Deep-copies kind-specific reference data after a memberwise clone.</summary>
        internal virtual void CopyExtra(Element source) { }

        internal Element Root => Parent == null ? this : Parent.Root;

        internal IEnumerable<Element> SelfAndDescendants() => new[] { this }.Concat(Children.SelectMany(c => c.SelfAndDescendants()));

        internal DRange3d Range() => DRange3d.FromPoints(ShapePoints());

        internal static void Assign(Element element, DgnModel model, Element template)
        {
            element.Model = model;
            if (template != null)
            {
                element.Level = template.Level;
                element.Color = template.Color;
                element.Weight = template.Weight;
                element.Style = template.Style;
            }
            else if (model != null && model.File.LevelByName("Default") is LevelDef def)
            {
                element.Level = def.Id;
            }
        }

        /// <summary>
        /// In this stub the element reference is the element's id and the model reference is the
        /// model's position in the file plus one, not native pointers as in the host API; a
        /// reference that matches no model or element gives null.
        /// </summary>
        public static Element GetFromElementRefAndModelRef(IntPtr elementRef, IntPtr modelRef)
        {
            var file = HostApp.Current?.File;
            var model = file?.Models.ElementAtOrDefault((int)modelRef - 1);
            return model?.FindElementById((ElementId)(long)elementRef);
        }

        public IntPtr GetNativeElementRef() => (IntPtr)Id;
        public IntPtr GetNativeDgnModelRef() => (IntPtr)(Model == null ? 0 : Model.Id + 1);

        public ElementId ElementId => (ElementId)Id;
        public DgnModel DgnModel => Model;
        public DgnModelRef DgnModelRef => Model;
        public MSElementType ElementType => Type;
        public string TypeName => Type.ToString();
        public virtual string Description => Name ?? TypeName;
        public LevelId LevelId => (LevelId)Level;
        public Element ParentElement => Parent;
        public bool IsDeleted => deleted || (Id != 0 && Model?.StoredById(Id) == null);

        public bool IsInvisible
        {
            get => Invisible;
            set => Invisible = value;
        }

        public StatusInt AddToModel()
        {
            if (Model == null) { return StatusInt.Error; }
            foreach (var e in SelfAndDescendants())
            {
                e.Model = Model;
                e.Id = Model.File.NewId();
            }
            Model.Stored.Add(CloneDeep());
            deleted = false;
            return StatusInt.Success;
        }

        public StatusInt ReplaceInModel(Element original)
        {
            var model = original.Model ?? Model;
            var stored = model?.StoredById(original.Id);
            if (stored == null) { return StatusInt.Error; }
            Id = original.Id;
            Model = model;
            foreach (var e in Children.SelectMany(c => c.SelfAndDescendants()).Where(c => c.Id == 0))
            {
                e.Model = model;
                e.Id = model.File.NewId();
            }
            var copy = CloneDeep();
            if (stored.Parent != null)
            {
                copy.Parent = stored.Parent;
                stored.Parent.Children[stored.Parent.Children.IndexOf(stored)] = copy;
            }
            else
            {
                copy.Parent = null;
                model.Stored[model.Stored.IndexOf(stored)] = copy;
            }
            return StatusInt.Success;
        }

        public StatusInt DeleteFromModel()
        {
            var stored = Model?.StoredById(Id);
            if (stored == null) { return StatusInt.Error; }
            if (stored.Parent != null) { stored.Parent.Children.Remove(stored); }
            else { Model.Stored.Remove(stored); }
            foreach (var e in stored.SelfAndDescendants()) { Model.Ec.Remove(e.Id); }
            deleted = true;
            return StatusInt.Success;
        }

        /// <summary>
        /// This stub always reports Success, whatever the transform or element kind, and changes
        /// only this handle, not the model's copy.
        /// </summary>
        public StatusInt ApplyTransform(TransformInfo transform)
        {
            TransformBy(transform.Transform);
            return StatusInt.Success;
        }

        public StatusInt CalcElementRange(out DRange3d range)
        {
            // An element with no geometry has no range, and the host reports that as a failure.
            range = Range();
            return range.IsNull ? StatusInt.Error : StatusInt.Success;
        }

        /// <summary>
        /// The reason argument is ignored in this stub, and children are exposed whenever there are
        /// any; in the host, the answer can depend on the reason given.
        /// </summary>
        public bool ExposeChildren(ExposeChildrenReason reason) => Children.Count > 0;
        public IEnumerable<Element> GetChildren() => Children.ToList();
        /// <summary>
        /// This stub always answers false, so no element is reported as locked, unlike the host,
        /// which reports locked elements.
        /// </summary>
        public bool IsEffectivelyLocked(bool checkParents, bool checkChildren) => false;
    }

    /// <summary>Element kinds that have curve geometry.</summary>
    public abstract class DisplayableElement : Element
    {
        public CurveVector GetCurveVector() => CurveVector.CreateLinear(Points, Type == MSElementType.Shape ? CurveVector.BoundaryType.Outer : CurveVector.BoundaryType.Open);
    }

    [DesignKind("line")]
    public class LineElement : DisplayableElement
    {
        internal LineElement() { }
        public LineElement(DgnModel model, Element template, DSegment3d segment)
        {
            Assign(this, model, template);
            Points.Add(segment.StartPoint);
            Points.Add(segment.EndPoint);
        }
        internal override string Kind => "line";
        internal override MSElementType Type => MSElementType.Line;
    }

    public abstract class LineStringBaseElement : DisplayableElement
    {
        protected LineStringBaseElement() { }
        internal override string Kind => "linestring";
        internal override MSElementType Type => MSElementType.LineString;
    }

    [DesignKind("linestring")]
    public class LineStringElement : LineStringBaseElement
    {
        internal LineStringElement() { }
        public LineStringElement(DgnModel model, Element template, DPoint3d[] points)
        {
            Assign(this, model, template);
            Points.AddRange(points);
        }
    }

    [DesignKind("shape")]
    public class ShapeElement : DisplayableElement
    {
        internal ShapeElement() { }
        public ShapeElement(DgnModel model, Element template, DPoint3d[] points)
        {
            Assign(this, model, template);
            Points.AddRange(points);
            if (Points.Count > 2 && Points[0] != Points[Points.Count - 1]) { Points.Add(Points[0]); }
        }
        internal override string Kind => "shape";
        internal override MSElementType Type => MSElementType.Shape;
        internal override double DistanceXY(DPoint3d point) => Geometry2d.InsideXY(point, Points) ? 0 : base.DistanceXY(point);
    }

    public interface CellQuery
    {
        bool ExposeChildren(ExposeChildrenReason reason);
        IEnumerable<Element> GetChildren();
        bool IsEffectivelyLocked(bool checkParents, bool checkChildren);
    }

    public interface SharedCellQuery
    {
        bool ExposeChildren(ExposeChildrenReason reason);
        IEnumerable<Element> GetChildren();
        bool IsEffectivelyLocked(bool checkParents, bool checkChildren);
    }

    /// <summary>A named cell with its children; Points[0] is its origin.</summary>
    [DesignKind("cell")]
    public class CellHeaderElement : DisplayableElement, CellQuery
    {
        internal CellHeaderElement() { }
        /// <summary>
        /// The rotation argument is ignored in this stub, so the cell header keeps no orientation;
        /// the host records it in the cell.
        /// </summary>
        public CellHeaderElement(DgnModel model, string cellName, DPoint3d origin, DMatrix3d rotation, IList<Element> children)
        {
            Assign(this, model, null);
            Name = cellName;
            Points.Add(origin);
            foreach (var child in children)
            {
                var copy = child.CloneDeep();
                copy.Parent = this;
                copy.Model = model;
                Children.Add(copy);
            }
        }

        public static CellHeaderElement CreateOrphanCellElement(DgnModel model, string cellName, IEnumerable<Element> children)
        {
            var list = children.ToList();
            var origin = list.SelectMany(c => c.ShapePoints()).DefaultIfEmpty(DPoint3d.Zero).First();
            return new CellHeaderElement(model, cellName, origin, DMatrix3d.Zero, list);
        }

        internal override string Kind => "cell";
        internal override MSElementType Type => MSElementType.CellHeader;
        internal override IEnumerable<DPoint3d> ShapePoints() => Children.SelectMany(c => c.ShapePoints());
        internal override double DistanceXY(DPoint3d point) => Children.Select(c => c.DistanceXY(point)).DefaultIfEmpty(double.MaxValue).Min();
        public string CellName => Name;
        public override string Description => TypeName;
        public CellQuery AsCellQuery() => this;
    }

    /// <summary>The definition of a shared cell: a non-graphic element holding the children.</summary>
    [DesignKind("sharedcelldef")]
    public class SharedCellDefinitionElement : Element, SharedCellQuery
    {
        internal SharedCellDefinitionElement() { }
        internal override string Kind => "sharedcelldef";
        internal override MSElementType Type => MSElementType.SharedCellDefinition;
        internal override bool IsGraphic => false;
        public SharedCellQuery AsSharedCellQuery() => this;
        public void GetTransformOrigin(out DPoint3d origin) { origin = Points.Count > 0 ? Points[0] : DPoint3d.Zero; }
    }

    /// <summary>An instance of a shared cell: its name and origin (Points[0]); the geometry is the definition's.</summary>
    [DesignKind("sharedcell")]
    public class SharedCellElement : DisplayableElement
    {
        internal SharedCellElement() { }
        internal override string Kind => "sharedcell";
        internal override MSElementType Type => MSElementType.SharedCell;
        public string CellName => Name;
        public override string Description => TypeName;

        internal SharedCellDefinitionElement Definition(DgnFile file) => file.Models.SelectMany(m => m.Stored)
            .OfType<SharedCellDefinitionElement>().FirstOrDefault(d => d.Name == Name);

        internal override IEnumerable<DPoint3d> ShapePoints()
        {
            var def = Model == null ? null : Definition(Model.File);
            if (def == null) { return Points; }
            var offset = Points.Count > 0 && def.Points.Count > 0 ? Points[0] - def.Points[0] : new DVector3d(0, 0);
            return def.Children.SelectMany(c => c.ShapePoints()).Select(p => p + offset);
        }

        public Element GetDefinition(DgnFile file) => Definition(file)?.CloneDeep();
    }

    /// <summary>A mesh: Points are its vertices, Faces its 0-based vertex index lists.</summary>
    [DesignKind("mesh")]
    public class MeshHeaderElement : DisplayableElement
    {
        internal List<int[]> Faces = new List<int[]>();
        internal MeshHeaderElement() { }
        internal MeshHeaderElement(DgnModel model, IEnumerable<DPoint3d> points, IEnumerable<int[]> faces)
        {
            Assign(this, model, null);
            Points.AddRange(points);
            Faces.AddRange(faces);
        }
        internal override string Kind => "mesh";
        internal override MSElementType Type => MSElementType.MeshHeader;
        internal override void CopyExtra(Element source) { Faces = ((MeshHeaderElement)source).Faces.Select(f => (int[])f.Clone()).ToList(); }
        internal override void WriteData(DesignRecord record) { record.Set("faces", string.Join(";", Faces.Select(f => string.Join(",", f)))); }
        internal override void ReadData(DesignRecord record)
        {
            Faces = (record.Get("faces") ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(f => f.Split(',').Select(int.Parse).ToArray()).ToList();
        }
    }

    /// <summary>The element that a named group is stored as.</summary>
    [DesignKind("group")]
    internal class NamedGroupElement : Element
    {
        internal NamedGroupElement() { }
        internal NamedGroupElement(DgnModel model, string name) { Model = model; Name = name; }
        internal override string Kind => "group";
        internal override MSElementType Type => MSElementType.NamedGroup;
        internal override bool IsGraphic => false;
        internal override double DistanceXY(DPoint3d point) => double.MaxValue;
    }

    public class ChildElementEnumerator : IEnumerator<Element>
    {
        private readonly List<Element> children;
        private int index = -1;
        public ChildElementEnumerator(Element parent) { children = parent.Children.ToList(); }
        public Element Current => children[index];
        object IEnumerator.Current => Current;
        public bool MoveNext() => ++index < children.Count;
        public void Reset() { index = -1; }
        public void Dispose() { }
    }
}

namespace Bentley.DgnPlatformNET
{
    public enum ExposeChildrenReason { Count = 0, Query = 1, Edit = 2 }
}
