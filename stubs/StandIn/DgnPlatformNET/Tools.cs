// Stand-in for the host's API (Bentley.DgnPlatformNET): interactive tools as the host runs them,
// element property setters and the dynamics drawing calls. Not the real library.
using System.Linq;
using Bentley.DgnPlatformNET.Elements;
using Bentley.GeometryNET;
using StandIn;

namespace Bentley.DgnPlatformNET
{
    public enum DgnDrawMode { Normal = 0, Erase = 1, Hilite = 2, TempDraw = 3 }

    public enum DrawPurpose { NotSpecified = 0, Hilite = 1, Dynamics = 5 }

    public class LineStyleParams { }

    public class SolidKernelEntity { internal Element Source; }

    public class DgnButtonEvent
    {
        internal DgnButtonEvent(DPoint3d point, Viewport viewport)
        {
            Point = point;
            Viewport = viewport;
        }
        /// <summary>The data point in UORs.</summary>
        public DPoint3d Point { get; }
        public Viewport Viewport { get; }
    }

    /// <summary>The located element: the picked component and the top-level element it belongs to.</summary>
    public class HitPath
    {
        private readonly Element cursor;
        internal HitPath(Element cursor) { this.cursor = cursor; }
        public Element GetCursorElement() => cursor;
        public Element GetHeadElement() => cursor.Root;
    }

    /// <summary>
    /// The host's element-set tool. The host installs it (InstallTool: the previous tool exits,
    /// OnPostInstall runs), sends it data points (a dynamic frame while dynamics run, then the data
    /// button) and reset buttons.
    /// </summary>
    public abstract class DgnElementSetTool
    {
        protected DgnElementSetTool() { }

        internal bool DynamicsActive;
        internal bool PickingElements;

        protected bool DynamicsStarted => DynamicsActive;

        public void InstallTool()
        {
            HostApp.Current?.Install(this);
            OnPostInstall();
        }

        protected virtual void OnPostInstall() { }
        protected virtual void ExitTool()
        {
            DynamicsActive = false;
            HostApp.Current?.Uninstall(this);
        }
        protected virtual bool IsModifyOriginal() => true;
        protected virtual bool OnDataButton(DgnButtonEvent ev) => false;
        protected virtual bool OnResetButton(DgnButtonEvent ev)
        {
            ExitTool();
            return true;
        }
        protected virtual void OnDynamicFrame(DgnButtonEvent ev) { }
        protected abstract void OnRestartTool();
        public abstract StatusInt OnElementModify(Element element);

        protected void BeginDynamics() { DynamicsActive = true; }
        protected void EndDynamics() { DynamicsActive = false; }
        protected void BeginPickElements() { PickingElements = true; }
        protected DgnModelRef GetDestinationModelRef() => Bentley.MstnPlatformNET.Session.Instance.GetActiveDgnModelRef();

        /// <summary>Finds the element nearest the event's point in the active model, within the locate tolerance.</summary>
        protected HitPath DoLocate(DgnButtonEvent ev, bool newSearch, int complexComponent)
        {
            var hit = HostApp.Current?.Locate(ev.Point, complexComponent != 0);
            return hit == null ? null : new HitPath(hit);
        }

        internal void SendDynamicFrame(DgnButtonEvent ev) { if (DynamicsActive) { OnDynamicFrame(ev); } }
        internal bool SendDataButton(DgnButtonEvent ev) => OnDataButton(ev);
        internal bool SendResetButton(DgnButtonEvent ev) => OnResetButton(ev);
        internal void SendExit() => ExitTool();
    }

    public class TransformInfo
    {
        public TransformInfo(DTransform3d transform) { Transform = transform; }
        internal DTransform3d Transform { get; }
    }

    /// <summary>Collects symbology and applies it to an element object (the model changes only when the element is written).</summary>
    public class ElementPropertiesSetter
    {
        private uint? color, weight;
        private int? style, level;

        public void SetColor(uint value) { color = value; }
        public void SetWeight(uint value) { weight = value; }
        public void SetLinestyle(int value, LineStyleParams parameters) { style = value; }
        public void SetLevel(LevelId value) { level = (int)value; }
        public void SetThickness(double thickness, bool capped) { }

        public bool Apply(Element element)
        {
            foreach (var e in element.SelfAndDescendants())
            {
                if (color.HasValue) { e.Color = color.Value; }
                if (weight.HasValue) { e.Weight = weight.Value; }
                if (style.HasValue) { e.Style = style.Value; }
                if (level.HasValue) { e.Level = level.Value; }
            }
            return true;
        }
    }

    public class ElementPropertiesGetter
    {
        private readonly Element element;
        public ElementPropertiesGetter(Element element) { this.element = element; }
        public LevelId Level => element.LevelId;
    }

    /// <summary>Draws temporary elements: nothing is written to the document.</summary>
    public class RedrawElems
    {
        public DgnDrawMode DrawMode { get; set; }
        public DrawPurpose DrawPurpose { get; set; }
        public void SetDynamicsViewsFromActiveViewSet(Viewport viewport) { }
        public void DoRedraw(Element element) { HostApp.Current?.Drawn.Add(element); }
    }

    public static class CurvePathQuery
    {
        public static CurveVector ElementToCurveVector(Element element) => (element as DisplayableElement)?.GetCurveVector();
    }
}
