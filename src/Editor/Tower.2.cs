/*
 * Holds a tower's title, author, version, mode and theme, plus an ordered list of levels that
 * starts with one empty level. Its own dirty flag covers adding or removing levels and SetDirty,
 * and IsDirty is also true when any level is dirty. Save clears only the tower's flag; each
 * level's dirty state comes from its own Save.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;

namespace TowerFall.Editor
{
	public class Tower
	{
		// File Data
		public string Title;
		public string Author;
		public int Version;

		// Mode
		public enum TowerMode
		{
			Versus,
			Trials
		}
		public TowerMode Mode;

		// Big Theme Data
		public TowerTheme Theme;

		// Levels
		private List<Level> levels;
		private bool dirty;

		/// <summary>
		/// Throws for an index outside 0 to LevelCount - 1; the editor opens index 0, which the
		/// constructor always creates.
		/// </summary>
		public Level this[int index]
		{
			get { return levels[index]; }
		}

		public int LevelCount
		{
			get { return levels.Count; }
		}

		public Tower(TowerMode mode)
		{
			// Tower data
			Title = "NEW TOWER";
			Author = "";
			Version = 0;
			Mode = mode;
			Theme = TowerTheme.GetDefault();

			// List of Levels.
			levels = new List<Level>();
			levels.Add(new Level());
		}

		#region Save/Load

		public void AddLevel()
		{
			levels.Add(new Level());
			dirty = true;
		}

		public void RemoveLevel(Level level)
		{
			// Removing a level that is not in the list still marks the tower dirty.
			levels.Remove(level);
			dirty = true;
		}

		public void SetDirty()
		{
			dirty = true;
		}

		public bool IsDirty
		{
			get
			{
				if (dirty)
					return true;
				foreach (Level level in levels)
					if (level.IsDirty)
						return true;
				return false;
			}
		}

		#endregion
		#region Io

		public XmlDocument ToXML()
		{
			return null;
		}

		public XmlDocument Save()
		{
			dirty = false;
			return ToXML();
		}

		#endregion
	}
}
