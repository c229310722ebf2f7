/*
 * An element-set tool that makes a view active through BaseObject.ActiveViewPort and exits as soon
 * as it is installed. SetViewport stores the view number in a static field before installing a new
 * instance, which reads it in OnPostInstall.
 */
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.Elements;
using MdlCreation;

namespace general
{
    /// <summary>
    /// 特殊图形标注的时候设置视图用的
    /// </summary>
    public class SetActiveViewPortTool : DgnElementSetTool
    {
        private static int ViewNum = 2;
        public override StatusInt OnElementModify(Element element)
        {
            // Returning Error means the tool never modifies an element.
            return StatusInt.Error;
        }
        protected override void OnRestartTool()
        {
            SetViewport(ViewNum);
        }

        protected override void OnPostInstall()
        {
            BaseObject.ActiveViewPort(ViewNum);
            ExitTool();
        }

        protected override void ExitTool()
        {
            base.ExitTool();
        }

        public static void SetViewport(int viewNum = 2)
        {
            ViewNum = viewNum;
            new SetActiveViewPortTool().InstallTool();
        }
    }
}
