using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.Elements;

namespace Zenmenex.Kernel
{
    public partial class BELLEROUtil
    {
        /// <summary>
        /// 扫描模型: hands every graphic element of the model ref's model (a model, or the model
        /// an attachment shows) to Scan.
        /// </summary>
        private static void ScanDTM(DgnModelRef modelRef)
        {
            DgnModel model = modelRef as DgnModel;
            DgnAttachment attachment = modelRef as DgnAttachment;
            if (model == null && attachment != null)
            {
                model = attachment.GetDgnModel();
            }

            if (model == null)
            {
                return;
            }

            foreach (Element element in model.GetGraphicElements())
            {
                Scan(element, modelRef);
            }
        }
    }
}
