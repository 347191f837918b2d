/*
 * Map button for one versus tower. Towers from index 12 on are locked without the expansion, like
 * trials. Alt2 toggles the tower out of the random pool (NoRandom, kept in MapScene.NoRandomStates)
 * and darkens it. On a procedural tower, down opens the seed window; confirming uses the chosen
 * seed if the window was confirmed, else a fresh one. Confirming stores the level system, stops
 * the music and zooms into the tower.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class VersusMapButton : MapButton
	{
		private VersusTowerData tower;
		private List<Image> images;
		private Color[] colors;
		private MapSeedSelect seedSelect;

		public VersusMapButton(VersusTowerData tower)
			: base(new TowerMapData(tower))
		{
			this.tower = tower;
			DarkWorldDLCLocked = Locked = Data.ID.X >= 12 && !GameData.DarkWorldDLC;
			UpdateNoRandomLook();
		}

		public bool NoRandom
		{
			get { return MapScene.NoRandomStates[Data.ID.X]; }
			private set { MapScene.NoRandomStates[Data.ID.X] = value; }
		}

		protected override List<Image> InitImages()
		{
			images = InitVersusGraphics(Data.ID.X);
			colors = new Color[images.Count];
			for (int i = 0; i < images.Count; i++)
				colors[i] = images[i].Color;
			return images;
		}

		public override bool HasAltAction
		{
			get { return true; }
		}

		public override void AltAction()
		{
			NoRandom = !NoRandom;
			if (NoRandom)
				Sounds.ui_subclickOff.Play(160f, 1f);
			else
				Sounds.ui_subclickOn.Play(160f, 1f);
			UpdateNoRandomLook();
		}

		private void UpdateNoRandomLook()
		{
			for (int i = 0; i < colors.Length; i++)
				images[i].Color = NoRandom ? Color.Lerp(colors[i], Color.Black, 0.6f) : colors[i];
		}

		public override bool HasDownAction
		{
			get { return tower.Procedural && !Locked; }
		}

		public override void DownAction()
		{
			Sounds.ui_click.Play(160f, 1f);
			Map.Add(seedSelect = Map.SeedSelector = new MapSeedSelect(this));
		}

		public override void OnConfirm()
		{
			MainMenu.VersusMatchSettings.LevelSystem = Data.GetLevelSystem();
			MainMenu.VersusMatchSettings.RandomVersusTower = false;
			if (tower.Procedural)
				Map.SetSeed(seedSelect != null && seedSelect.Finished);
			Map.TweenOutButtons();
			Music.Stop();
			Map.DoEnterAreaZoom(Data.Position);
		}
	}
}
