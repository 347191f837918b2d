/*
 * Lays out one icon per death cause in rows of 2, 3, 4 and 3, each with the local save's death
 * count for that cause beneath it. All elements are added once in the constructor and never
 * updated.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class ArchivesDeathsPage : ArchivesPage
	{
		public ArchivesDeathsPage() : base("DEATHS")
		{
			// Column offsets for rows of two, three and four icons, spaced 60 pixels apart and
			// centred on x 0. The rows themselves sit 40 pixels apart.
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
			AddDeaths(new Vector2(array[0], 6f), "arrow", DeathCause.Arrow);
			AddDeaths(new Vector2(array[1], 6f), "jumpedOn", DeathCause.JumpedOn);
			AddDeaths(new Vector2(array2[0], 46f), "explosion", DeathCause.Explosion);
			AddDeaths(new Vector2(array2[1], 46f), "brambles", DeathCause.Brambles);
			AddDeaths(new Vector2(array2[2], 46f), "shock", DeathCause.Shock);
			AddDeaths(new Vector2(array3[0], 86f), "orb", DeathCause.FallingObject);
			AddDeaths(new Vector2(array3[1], 86f), "spikeball", DeathCause.SpikeBall);
			AddDeaths(new Vector2(array3[2], 86f), "squished", DeathCause.Squish);
			AddDeaths(new Vector2(array3[3], 86f), "lava", DeathCause.Lava);
			AddDeaths(new Vector2(array2[0], 126f), "CursedBow", DeathCause.Curse);
			AddDeaths(new Vector2(array2[1], 126f), "time", DeathCause.Countdown);
			AddDeaths(new Vector2(array2[2], 126f), "enemies", DeathCause.Enemy);
		}

		private void AddDeaths(Vector2 pos, string image, DeathCause cause)
		{
			Image image2 = new Image(TFGame.MenuAtlas["stats/death_" + image]);
			image2.CenterOrigin();
			image2.Position = pos;
			Add(image2);
			// The count sits 14 pixels below the icon centre at double scale. The icon file name
			// is chosen separately from the DeathCause used for the lookup.
			OutlineText outlineText = new OutlineText(TFGame.Font, SaveData.Instance.Stats.Deaths[cause].ToString(), pos + new Vector2(0f, 14f), Text.HorizontalAlign.Center, Text.VerticalAlign.Center);
			outlineText.Scale = Vector2.One * 2f;
			Add(outlineText);
		}
	}
}
