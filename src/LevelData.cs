/*
 * Abstract level description: an ID and theme, with subclasses supplying the level system and
 * files.
 */
using Microsoft.Xna.Framework;

namespace TowerFall
{
    public abstract class LevelData
    {
        public Point ID;
        public TowerTheme Theme;
        public abstract LevelSystem GetLevelSystem();
        public abstract string[] GetLevelFiles();
    }
}
