using System;
using Bentley.DgnPlatformNET;
using general;
using ZenmenexData;

namespace BELLERO
{
    /// <summary>
    /// Handlers of the key-ins declared in commands.xml; the host passes the rest of the typed line.
    /// </summary>
    internal static class KeyinCommands
    {
        /// <summary>
        /// zenmenex modelexplorer 站场|路基|或权线: opens the project structure tree for that project type.
        /// </summary>
        public static void ShowModelExplorer(string unparsed)
        {
            // Only a project type's name is taken, not a number or a list of names.
            string name = unparsed.Trim();
            if (!Enum.IsDefined(typeof(RailWayProjectName), name))
            {
                NotificationManager.OutputPrompt("项目类型: 站场, 路基 或 或权线");
                return;
            }
            ModelExplorer.Instance.ShowHelloORDModelExplorer((RailWayProjectName)Enum.Parse(typeof(RailWayProjectName), name));
        }
    }
}
