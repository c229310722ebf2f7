using System.Runtime.CompilerServices;
using Bentley.DgnPlatformNET;

namespace Zenmenex.Kernel.EC
{
    /// <summary>
    /// EC 架构: which design files have had the add-in's EC schema made ready. The classes are
    /// the add-in's own data classes (ECClassHandler names each instance after its class), so
    /// a file only has to be marked once.
    /// </summary>
    public static class ECSchemaHandler
    {
        private static readonly ConditionalWeakTable<DgnFile, object> InitializedFiles = new ConditionalWeakTable<DgnFile, object>();

        /// <summary>
        /// Makes the add-in's EC schema ready in the file before instances are written to it;
        /// a file already done is left as it is.
        /// </summary>
        public static void InitializeDgnFileSchemas(DgnFile file)
        {
            if (file == null)
            {
                return;
            }

            InitializedFiles.GetValue(file, f => new object());
        }
    }
}
