/*
 * Archives page that replays the versus lessons already shown (tips whose match count the save has
 * reached; expansion tips only with the expansion). Up and down step through them while the page
 * is in view; each shows as a slideshow with its number. With none seen yet it says how to get
 * them.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class ArchivesTipsPage : ArchivesPage
	{
		private List<int> tips;
		private int index;
		private Slideshow slideshow;
		private SineWave arrowSine;

		public ArchivesTipsPage()
			: base("LESSONS")
		{
			tips = new List<int>();
			for (int i = 0; i < GameTips.VersusTips.Count; i++)
			{
				VersusTipInfo tip = GameTips.VersusTips[i];
				if (tip.Matches <= SaveData.Instance.Stats.VersusTipMatches && (!tip.DarkWorldDLC || GameData.DarkWorldDLC))
					tips.Add(i);
			}
			Add(arrowSine = new SineWave(60));
			if (tips.Count > 0)
				ShowTip(0);
		}

		private void ShowTip(int i)
		{
			index = i;
			if (slideshow != null)
				Remove(slideshow);
			slideshow = new Slideshow(GameTips.GetTip(tips[index]));
			slideshow.Position = new Vector2(0f, 70f);
			Add(slideshow);
		}

		public override void Update()
		{
			base.Update();
			if (!IsFocused || tips.Count < 2)
				return;
			if (MenuInput.Up && index > 0)
			{
				Sounds.ui_move1.Play(160f, 1f);
				ShowTip(index - 1);
			}
			else if (MenuInput.Down && index < tips.Count - 1)
			{
				Sounds.ui_move1.Play(160f, 1f);
				ShowTip(index + 1);
			}
		}

		public override void Render()
		{
			base.Render();
			if (tips.Count == 0)
			{
				Draw.OutlineTextCentered(TFGame.Font, "PLAY VERSUS MATCHES", Position + new Vector2(0f, 60f), Color.White);
				Draw.OutlineTextCentered(TFGame.Font, "TO LEARN LESSONS", Position + new Vector2(0f, 70f), Color.White);
				return;
			}

			Draw.OutlineTextCentered(TFGame.Font, (index + 1) + "/" + tips.Count, Position + new Vector2(0f, 2f), Color.White);
			Subtexture arrow = TFGame.MenuAtlas["portraits/arrow"];
			if (index > 0)
				Draw.TextureCentered(arrow, Position + new Vector2(-110f, 60f - arrowSine.Value * 2f), Color.White, 1f, -MathHelper.PiOver2);
			if (index < tips.Count - 1)
				Draw.TextureCentered(arrow, Position + new Vector2(-110f, 80f + arrowSine.Value * 2f), Color.White, 1f, MathHelper.PiOver2);
		}
	}
}
