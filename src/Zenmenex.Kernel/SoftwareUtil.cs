using System;
using System.IO;
using Bentley.DgnPlatformNET;
using Bentley.MstnPlatformNET;

namespace Zenmenex.Kernel
{
    /// <summary>
    /// 软件工具.
    /// </summary>
    public static class SoftwareUtil
    {
        /// <summary>
        /// Turns off the display of the reference attachName (the attached model's name) of the
        /// file attachFilePath in the model modelName of the file filePath. Only the active file
        /// can be reached; false when it is not that file or no such attachment exists.
        /// </summary>
        public static bool HideReferenceFile(string filePath, string modelName, string attachFilePath, string attachName)
        {
            DgnFile file = Session.Instance.GetActiveDgnFile();
            if (!SamePath(file.GetFileName(), filePath))
            {
                return false;
            }

            bool hidden = false;
            foreach (ModelIndex index in file.GetModelIndexCollection())
            {
                StatusInt status;
                DgnModel model = file.LoadRootModelById(out status, (ModelId)index.Id);
                if (status != StatusInt.Success || model == null || model.ModelName != modelName)
                {
                    continue;
                }

                foreach (DgnAttachment attachment in model.GetDgnAttachments())
                {
                    DgnModel attached = attachment.GetDgnModel();
                    if (attached != null && attached.ModelName == attachName
                        && SamePath(attached.GetDgnFile().GetFileName(), attachFilePath))
                    {
                        attachment.IsDisplayed = false;
                        hidden = true;
                    }
                }
            }

            return hidden;
        }

        private static bool SamePath(string a, string b)
        {
            if (a == null || b == null)
            {
                return a == b;
            }

            return string.Equals(FullPath(a), FullPath(b), StringComparison.OrdinalIgnoreCase);
        }

        private static string FullPath(string path)
        {
            try
            {
                return Path.GetFullPath(path);
            }
            catch (Exception ex) when (ex is ArgumentException || ex is NotSupportedException || ex is PathTooLongException)
            {
                return path;
            }
        }
    }
}
