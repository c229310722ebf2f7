/*
 * Registers a MicroStation add-in under the task ID SSSystem, keeps the loaded instance in a
 * static field, and does nothing when run.
 */
using System;
using Bentley.MstnPlatformNET;

namespace BELLERO
{
    [AddIn(MdlTaskID = "SSSystem")]
    internal sealed class SSSystem : AddIn
    {
        public static SSSystem sAddin;

        public SSSystem(IntPtr mdlDescriptor) : base(mdlDescriptor)
        {
            sAddin = this;
        }

        protected override int Run(string[] commandline)
        {
            return 0;
        }
    }
}
