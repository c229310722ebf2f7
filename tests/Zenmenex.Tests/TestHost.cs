using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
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

        /// <summary>Runs act, closing each message box it shows; returns their texts.</summary>
        internal static List<string> Modal(Action act)
        {
            var seen = new List<string>();
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                {
                    seen.Add((string)form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(form) ?? form.Text);
                    form.Close();
                }
            };
            timer.Start();
            try { act(); } finally { timer.Dispose(); }
            return seen;
        }

        /// <summary>Runs the call and closes the message box it shows; returns the message.</summary>
        internal static string Message(Action call) => Modal(call).LastOrDefault();

        /// <summary>The saved design read back.</summary>
        internal static HostApp Reopen(HostApp host) => HostApp.OpenText(host.SaveText());
    }
}
