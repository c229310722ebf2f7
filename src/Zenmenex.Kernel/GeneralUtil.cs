using Bentley.MstnPlatformNET.InteropServices;

namespace Zenmenex.Kernel
{
    /// <summary>
    /// 通用工具.
    /// </summary>
    public static class GeneralUtil
    {
        /// <summary>
        /// The host's COM application.
        /// </summary>
        public static Bentley.Interop.MicroStationDGN.Application ComApp
        {
            get
            {
                return Utilities.ComApp;
            }
        }
    }
}
