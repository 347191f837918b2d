/*
 * Builds a fixed grid of death-cause icons, each with its saved count drawn beneath it. The rows
 * hold 2, 3, 4 and 3 entries at heights 6, 46, 86 and 126. Their x positions are 60 apart and
 * centred on zero.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class ArchivesDeathsPage : ArchivesPage
	{
		public ArchivesDeathsPage()
			: base("DEATHS")
		{
			float[] array = new float[]
			{
				-30f,
				30f
			};
			float[] array2 = new float[]
			{
				-60f,
				0f,
				60f
			};
			float[] array3 = new float[]
			{
				-90f,
				-30f,
				30f,
				90f
			};
			this.AddDeaths(new Vector2(array[0], 6f), "arrow", DeathCause.Arrow);
			this.AddDeaths(new Vector2(array[1], 6f), "jumpedOn", DeathCause.JumpedOn);
			this.AddDeaths(new Vector2(array2[0], 46f), "explosion", DeathCause.Explosion);
			this.AddDeaths(new Vector2(array2[1], 46f), "brambles", DeathCause.Brambles);
			this.AddDeaths(new Vector2(array2[2], 46f), "shock", DeathCause.Shock);
			this.AddDeaths(new Vector2(array3[0], 86f), "orb", DeathCause.FallingObject);
			this.AddDeaths(new Vector2(array3[1], 86f), "spikeball", DeathCause.SpikeBall);
			this.AddDeaths(new Vector2(array3[2], 86f), "squished", DeathCause.Squish);
			this.AddDeaths(new Vector2(array3[3], 86f), "lava", DeathCause.Lava);
			this.AddDeaths(new Vector2(array2[0], 126f), "CursedBow", DeathCause.Curse);
			this.AddDeaths(new Vector2(array2[1], 126f), "time", DeathCause.Miasma);
			this.AddDeaths(new Vector2(array2[2], 126f), "enemies", DeathCause.Enemy);
		}
		/// <summary>
		/// Counts are read from SaveData once, here, so the page shows the values from when it was
		/// built.
		/// </summary>
		private void AddDeaths(Vector2 pos, string image, DeathCause cause)
		{
			Image image2 = new Image(TFGame.MenuAtlas["stats/death_" + image], null);
			image2.CenterOrigin();
			image2.Position = pos;
			base.Add(image2);
			// The count sits 14 units below the icon centre and is drawn at double scale.
			OutlineText outlineText = new OutlineText(TFGame.Font, SaveData.Instance.Stats.Deaths[cause].ToString(), pos + new Vector2(0f, 14f), Text.HorizontalAlign.Center, Text.VerticalAlign.Center);
			Vector2 one = Vector2.One;
			outlineText.Scale = one * 2f;
			base.Add(outlineText);
		}
	}
}
