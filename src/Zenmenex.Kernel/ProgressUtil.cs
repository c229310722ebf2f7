using System;
using System.Drawing;
using System.Windows.Forms;

namespace Zenmenex.Kernel
{
    /// <summary>
    /// 进度条: a small modeless window with a progress bar, shown while a long job runs.
    /// </summary>
    public class ProgressUtil
    {
        private static ProgressUtil sInstance;
        private Form progressForm;
        private ProgressBar progressBar;
        private Label progressLabel;

        private ProgressUtil()
        {
        }

        public static ProgressUtil Instance
        {
            get
            {
                if (sInstance == null)
                {
                    sInstance = new ProgressUtil();
                }

                return sInstance;
            }
        }

        /// <summary>
        /// Shows the window titled title, the bar at min of min..max.
        /// </summary>
        public void StartProgressBar(string title, int min, int max)
        {
            if (progressForm == null || progressForm.IsDisposed)
            {
                CreateForm();
            }

            progressForm.Text = title;
            progressLabel.Text = title;
            progressBar.Maximum = Math.Max(min, max);
            progressBar.Minimum = min;
            progressBar.Value = min;
            if (!progressForm.Visible)
            {
                progressForm.Show();
            }

            progressForm.Refresh();
        }

        /// <summary>
        /// Moves the bar to value (kept within the range) and, when given, shows text under it.
        /// Nothing happens when no bar is shown.
        /// </summary>
        public void UpdateProcessBar(int value, string text = null)
        {
            if (progressForm == null || progressForm.IsDisposed)
            {
                return;
            }

            progressBar.Value = Math.Min(Math.Max(value, progressBar.Minimum), progressBar.Maximum);
            if (text != null)
            {
                progressLabel.Text = text;
            }

            progressForm.Refresh();
        }

        /// <summary>
        /// Closes the window.
        /// </summary>
        public void EndProgressBar()
        {
            if (progressForm != null && !progressForm.IsDisposed)
            {
                progressForm.Close();
            }

            progressForm = null;
        }

        private void CreateForm()
        {
            progressLabel = new Label();
            progressLabel.Location = new Point(12, 9);
            progressLabel.Size = new Size(296, 18);

            progressBar = new ProgressBar();
            progressBar.Location = new Point(12, 30);
            progressBar.Size = new Size(296, 23);

            progressForm = new Form();
            progressForm.ClientSize = new Size(320, 65);
            progressForm.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            // The job ends the window; the user cannot close it half way.
            progressForm.ControlBox = false;
            progressForm.ShowInTaskbar = false;
            progressForm.StartPosition = FormStartPosition.CenterScreen;
            progressForm.Controls.Add(progressLabel);
            progressForm.Controls.Add(progressBar);
        }
    }
}
