using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using StandIn;
using Xunit;

// The host is one per process (HostApp.Current), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Zenmenex.Tests
{
    /// <summary>Opens a design written in the test and loads the add-in into the host, as the runner does.</summary>
    internal static class TestHost
    {
        internal const string Models = "units 1000\nmodel Default 3d\nmodel Plan 2d attach=Default\n";

        internal static HostApp Start(string design = "")
        {
            HostLog.Out = TextWriter.Null;
            HostLog.Lines.Clear();
            var host = HostApp.OpenText(Models + design);
            host.LoadAddIn(typeof(BELLERO.SSSystem).Assembly);
            return host;
        }

        /// <summary>Runs typed lines in the host, one after another.</summary>
        internal static void Feed(HostApp host, params string[] lines)
        {
            foreach (var line in lines) { host.RunLine(line); }
        }

        /// <summary>Runs the call and closes the message box it shows; returns the message.</summary>
        internal static string Message(Action call)
        {
            string text = null;
            using (var timer = new Timer { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    foreach (var box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                    {
                        text = (string)box.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(box);
                        box.Close();
                    }
                };
                timer.Start();
                call();
            }
            return text;
        }

        /// <summary>The saved design read back.</summary>
        internal static HostApp Reopen(HostApp host) => HostApp.OpenText(host.SaveText());
    }
}
