// Stand-in for the host's API (Bentley.MstnPlatformNET): the add-in base class, the session with its
// active file, model and views, the message center and the WinForms adapter. Not the real library.
using System;
using System.Windows.Forms;
using Bentley.DgnPlatformNET;
using StandIn;

namespace Bentley.MstnPlatformNET
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddInAttribute : Attribute
    {
        public string MdlTaskID { get; set; }
    }

    /// <summary>The base of an add-in: the host creates it with its native descriptor and calls Run.</summary>
    public abstract class AddIn
    {
        protected AddIn(IntPtr mdlDescriptor) { }
        protected abstract int Run(string[] commandLine);
        internal int Start(string[] commandLine) => Run(commandLine);
    }

    public class Session
    {
        public static Session Instance { get; } = new Session();

        private static HostApp Host => HostApp.Current ?? throw new InvalidOperationException("no design file is open");

        public static Viewport GetActiveViewport() => Host.File.ActiveView;
        public DgnFile GetActiveDgnFile() => Host.File;
        public DgnModel GetActiveDgnModel() => Host.ActiveModel;
        public DgnModelRef GetActiveDgnModelRef() => Host.ActiveModel;
        public void Keyin(string keyin) { Host.RunLine(keyin); }
    }

    public class MessageCenter
    {
        public static MessageCenter Instance { get; } = new MessageCenter();
        public string StatusPrompt { set => HostLog.Write("status: " + value); }
    }
}

namespace Bentley.MstnPlatformNET.WinForms
{
    /// <summary>A form that the host owns: here, a plain top-level WinForms form.</summary>
    public class Adapter : Form
    {
        public void AttachAsTopLevelForm(AddIn addIn, bool decorated)
        {
            AttachedTo = addIn;
        }

        internal AddIn AttachedTo { get; private set; }
    }
}

namespace Bentley.MstnPlatformNET.InteropServices
{
    public static class Utilities
    {
        public static Bentley.Interop.MicroStationDGN.Application ComApp => Bentley.Interop.MicroStationDGN.ComApplication.Instance;
    }
}
