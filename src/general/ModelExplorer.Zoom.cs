using Bentley.DgnPlatformNET;
using Bentley.GeometryNET;

namespace general
{
    public partial class ModelExplorer
    {
        /// <summary>
        /// Zooms the active view to the range of the element with that id in the model.
        /// </summary>
        private void ZoomElementView(int elementId, DgnModel model)
        {
            Bentley.DgnPlatformNET.Elements.Element element = model.FindElementById((ElementId)elementId);
            DRange3d range;
            if (element.CalcElementRange(out range) == StatusInt.Success)
                ZoomViewInActiveModel((DPoint3d)(range.High - range.Low), range.Low);
        }
    }
}
