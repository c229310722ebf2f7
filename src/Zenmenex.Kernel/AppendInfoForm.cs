using BELLERO;
using Bentley.MstnPlatformNET.WinForms;

namespace Zenmenex.Kernel
{
    /// <summary>
    /// 附加信息: edits the note of a tree node; OK keeps the edit, Cancel drops it.
    /// </summary>
    public partial class AppendInfoForm : Adapter
    {
        public AppendInfoForm()
        {
            InitializeComponent();
            AttachAsTopLevelForm(SSSystem.sAddin, true);
        }

        /// <summary>
        /// The note being edited.
        /// </summary>
        public string outInfo
        {
            get
            {
                return textBoxInfo.Text;
            }

            set
            {
                textBoxInfo.Text = value ?? string.Empty;
            }
        }
    }
}
