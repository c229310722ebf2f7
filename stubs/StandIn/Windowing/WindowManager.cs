// Stand-in for the host's API (Bentley.Windowing): the docking window manager is not rebuilt; a
// docked panel is shown as a plain top-level window. Not the real library.
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Bentley.Windowing
{
    public enum DockLocation { Left }

    public class WindowManager
    {
        private static readonly WindowManager Instance = new WindowManager();
        private readonly Dictionary<string, WindowContent> panels = new Dictionary<string, WindowContent>();

        public static WindowManager GetForMicroStation() => Instance;

        /// <summary>Shows the control filling a top-level window titled <paramref name="title"/>, kept under its name.</summary>
        public WindowContent DockPanel(Control control, string name, string title, DockLocation location)
        {
            if (panels.TryGetValue(name ?? "", out var old) && !old.Window.IsDisposed) { old.Window.Close(); }
            var window = new Form { Text = title, StartPosition = FormStartPosition.Manual };
            var area = Screen.PrimaryScreen.WorkingArea;
            window.Bounds = new Rectangle(area.Left, area.Top, 300, area.Height);
            if (control is Form form)
            {
                form.TopLevel = false;
                form.FormBorderStyle = FormBorderStyle.None;
            }
            control.Dock = DockStyle.Fill;
            window.Controls.Add(control);
            control.Visible = true;
            window.Show();
            var content = new WindowContent(window);
            panels[name ?? ""] = content;
            return content;
        }
    }

    /// <summary>A shown panel: the window that holds it.</summary>
    public class WindowContent
    {
        internal WindowContent(Form window) { Window = window; }
        internal Form Window { get; }
        public bool CanDockHorizontally { internal get; set; } = true;

        public void Focus()
        {
            if (!Window.IsDisposed) { Window.Activate(); }
        }

        public void AutoHideExpand()
        {
            if (Window.IsDisposed) { return; }
            if (Window.WindowState == FormWindowState.Minimized) { Window.WindowState = FormWindowState.Normal; }
            Window.Show();
        }
    }
}
