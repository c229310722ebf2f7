/*
 * A small dialog placed at the cursor, whose four buttons choose adding or removing on the left or
 * right. Each click records the choice in operation and sets DialogResult to OK, which closes the
 * form when it is shown modally; the caller reads operation after checking that result.
 */
using Bentley.MstnPlatformNET.WinForms;
using BELLERO;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace general
{
    /// <summary>
    /// 路面结构层操作form
    /// </summary>
    public partial class SuspensionIconForm : Adapter
    {
        public SuspensionIconForm()
        {
            InitializeComponent();
            AttachAsTopLevelForm(SSSystem.sAddin, true);
        }
        /// <summary>
        /// Defaults to LeftAdd, so it is only meaningful when the dialog returned OK.
        /// </summary>
        public ModifyOperation operation = ModifyOperation.LeftAdd;
        public string objectName = string.Empty;

        private void SuspensionIconForm_Load(object sender, EventArgs e)
        {
            LocationCursor();
        }

        /// <summary>
        /// 窗口定位在鼠标旁边
        /// </summary>
        public void LocationCursor()
        {
            // Offset 5 pixels right and down from the cursor, in screen coordinates.
            Location = new Point(Control.MousePosition.X + 5, Control.MousePosition.Y + 5);
        }

        private void buttonAddLeft_Click(object sender, EventArgs e)
        {
            operation = ModifyOperation.LeftAdd;
            DialogResult = DialogResult.OK;
        }

        private void buttonSubLeft_Click(object sender, EventArgs e)
        {
            operation = ModifyOperation.LeftSub;
            DialogResult = DialogResult.OK;

        }

        private void buttonSubRight_Click(object sender, EventArgs e)
        {
            operation = ModifyOperation.RightSub;
            DialogResult = DialogResult.OK;
        }

        private void buttonAddRight_Click(object sender, EventArgs e)
        {
            operation = ModifyOperation.RightAdd;
            DialogResult = DialogResult.OK;
        }
    }
}
