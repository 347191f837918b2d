/*
 * Stores keyboard bindings as one array of keys per game action and builds default bindings. The
 * constructor gives every action an empty array, and GetDefault then assigns one key to each
 * action. IsKeyEssential searches most of the action arrays for a given key. GetIcon and
 * IsValidKey both look up "controls/keyboard/" plus the key's name in the menu atlas, so a key has
 * an icon exactly when it counts as valid.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework.Input;
using Monocle;

namespace TowerFall
{
	public class KeyboardConfig
	{
		public Keys[] Left;
		public Keys[] Right;
		public Keys[] Up;
		public Keys[] Down;
		public Keys[] Jump;
		public Keys[] Shoot;
		public Keys[] AltShoot;
		public Keys[] Dodge;
		public Keys[] Arrows;
		public Keys[] MenuAlt;
		public Keys[] Start;

        /// <summary>
        /// Every action starts with an empty array rather than null, so a new config binds no keys
        /// and searching it finds nothing.
        /// </summary>
        public KeyboardConfig()
		{
			Left = new Keys[0];
			Right = new Keys[0];
			Up = new Keys[0];
			Down = new Keys[0];
			Jump = new Keys[0];
			Shoot = new Keys[0];
			AltShoot = new Keys[0];
			Dodge = new Keys[0];
			Arrows = new Keys[0];
			MenuAlt = new Keys[0];
			Start = new Keys[0];
		}

		/// <summary>
		/// Returns true on the first array containing the key. Null arrays are skipped, and
		/// AltShoot and Arrows are not searched, so a key bound only to those returns false.
		/// </summary>
		public bool IsKeyEssential(Keys key)
		{
			if (Left != null)
			foreach (Keys match in Left)
			{
				if (match == key)
					return true;
			}
			if (Right != null)
			foreach (Keys match in Right)
			{
				if (match == key)
					return true;
			}
			if (Up != null)
			foreach (Keys match in Up)
			{
				if (match == key)
					return true;
			}
			if (Down != null)
			foreach (Keys match in Down)
			{
				if (match == key)
					return true;
			}
			if (Jump != null)
			foreach (Keys match in Jump)
			{
				if (match == key)
					return true;
			}
			if (Shoot != null)
			foreach (Keys match in Shoot)
			{
				if (match == key)
					return true;
			}
			if (Dodge != null)
			foreach (Keys match in Dodge)
			{
				if (match == key)
					return true;
			}
			if (MenuAlt != null)
			foreach (Keys match in MenuAlt)
			{
				if (match == key)
					return true;
			}
			if (Start != null)
			foreach (Keys match in Start)
			{
				if (match == key)
					return true;
			}

			return false;
		}

		public static KeyboardConfig GetDefault()
		{
			KeyboardConfig settings = new KeyboardConfig();

			settings.Left = new Keys[] { Keys.Left };
			settings.Right = new Keys[] { Keys.Right };
			settings.Up = new Keys[] { Keys.Up };
			settings.Down = new Keys[] { Keys.Down };
			settings.Jump = new Keys[] { Keys.C };
			settings.Shoot = new Keys[] { Keys.X };
			settings.AltShoot = new Keys[] { Keys.Z };
			settings.Dodge = new Keys[] { Keys.LeftShift };
			settings.Arrows = new Keys[] { Keys.S };
			settings.MenuAlt = new Keys[] { Keys.Tab };
			settings.Start = new Keys[] { Keys.Enter };

			return settings;
		}

		public static KeyboardConfig[] GetDefaults()
		{
			// Only the first of the four entries is a config, and the other three are null.
			return new KeyboardConfig[]
			{
				GetDefault(),
				null,
				null,
				null,
			};
		}

		public static Subtexture GetIcon(Keys key)
		{
			// When the atlas has no entry for the key, this falls back to the "undefined" icon.
			if (TFGame.MenuAtlas.Contains("controls/keyboard/" + key))
				return TFGame.MenuAtlas["controls/keyboard/" + key];

			return TFGame.MenuAtlas["controls/keyboard/undefined"];
		}

		public static bool IsValidKey(Keys key)
		{
			return TFGame.MenuAtlas.Contains("controls/keyboard/" + key);
		}
	}
}
