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
            RailWayProjectName projectName;
            if (!Enum.TryParse(unparsed.Trim(), out projectName) || !Enum.IsDefined(typeof(RailWayProjectName), projectName))
            {
                NotificationManager.OutputPrompt("项目类型: 站场, 路基 或 或权线");
                return;
            }
            ModelExplorer.Instance.ShowHelloORDModelExplorer(projectName);
        }
    }
}
