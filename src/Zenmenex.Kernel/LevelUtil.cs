using System.Linq;
using Bentley.Interop.MicroStationDGN;

namespace Zenmenex.Kernel
{
    /// <summary>
    /// 图层工具: the active design file's levels as COM levels.
    /// </summary>
    public static class LevelUtil
    {
        /// <summary>
        /// The level of that name, added to the file when it does not exist yet.
        /// </summary>
        public static Level GetOrCreateLevel(string name)
        {
            DesignFile design = GeneralUtil.ComApp.ActiveDesignFile;
            Level level = design.Levels.Cast<Level>().FirstOrDefault(l => l.Name == name);
            if (level == null)
            {
                level = design.AddNewLevel(name);
            }

            return level;
        }

        /// <summary>
        /// The level with that id; null when the file has none.
        /// </summary>
        public static Level GetLevelByLevelID(int levelId)
        {
            return GeneralUtil.ComApp.ActiveDesignFile.Levels.Cast<Level>().FirstOrDefault(l => l.ID == levelId);
        }
    }
}
