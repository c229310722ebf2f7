// Stand-in for the native wrapper MdlCreation (not the real library): the host-side calls the
// add-in makes through it.
using System.Linq;
using StandIn;

namespace MdlCreation
{
    public class BaseObject
    {
        /// <summary>Makes view n the host's active view.</summary>
        public static void ActiveViewPort(int viewNumber)
        {
            var file = HostApp.Current.File;
            file.ActiveView = file.Views.First(v => v.ViewNumber == viewNumber);
            HostLog.Write("active view: " + viewNumber);
        }
    }
}
