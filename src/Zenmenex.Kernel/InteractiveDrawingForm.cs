using System;
using System.Drawing;
using System.Windows.Forms;
using BELLERO;
using Bentley.MstnPlatformNET.WinForms;

namespace Zenmenex.Kernel
{
    /// <summary>
    /// 交互绘制窗口: shown next to the cursor while a tool runs; the tool writes the cursor's
    /// station and length into it, or reads them back when the user has locked them.
    /// </summary>
    public partial class InteractiveDrawingForm : Adapter
    {
        public InteractiveDrawingForm()
        {
            InitializeComponent();
            AttachAsTopLevelForm(SSSystem.sAddin, true);
            doNotDisplayOffset = true;
        }

        /// <summary>
        /// Hides the length row (shown only to tools that use an offset).
        /// </summary>
        public bool doNotDisplayOffset
        {
            set
            {
                mLength.Visible = !value;
                mLengthLocked.Visible = !value;
                ClientSize = new Size(ClientSize.Width, value ? mLength.Top : mLength.Bottom + mStation.Top);
            }
        }

        private void InteractiveDrawingForm_Load(object sender, EventArgs e)
        {
            LocationCursor();
        }

        /// <summary>
        /// 窗口定位在鼠标旁边
        /// </summary>
        public void LocationCursor()
        {
            Location = new Point(Control.MousePosition.X + 5, Control.MousePosition.Y + 5);
        }
    }
}
