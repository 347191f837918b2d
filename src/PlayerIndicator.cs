/*
 * Marker floating over an archer so each player can find theirs: a bobbing arrow in the player's
 * colour with "P1".."P4" above it, topped by a crown for the player who holds it. It shows until
 * the level intro starts; then it fades out, at once or after lingering through the intro. The
 * owner draws it from its HUD pass.
 */
using System;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class PlayerIndicator : Component
	{
		private const int LINGER_TIME = 90;
		private const float FADE_SPEED = 0.05f;
		private static readonly Vector2 BaseOffset = new Vector2(0f, -18f);

		private Vector2 offset;
		private bool crown;
		private string text;
		private Color color;
		private float alpha = 1f;
		private float lingerCounter;
		private bool fading;
		private float timer;

		public PlayerIndicator(Vector2 offset, int playerIndex, bool crown)
			: base(true, false)
		{
			this.offset = offset;
			this.crown = crown;
			text = "P" + (playerIndex + 1);
			color = ArcherData.GetColorA(playerIndex);
		}

		public void OnIntroStart(bool linger)
		{
			if (linger)
				lingerCounter = LINGER_TIME;
			else
				fading = true;
		}

		public override void Update()
		{
			timer += Engine.TimeMult;
			if (lingerCounter > 0)
			{
				lingerCounter -= Engine.TimeMult;
				if (lingerCounter <= 0)
					fading = true;
			}
			if (fading)
				alpha = Math.Max(0f, alpha - FADE_SPEED * Engine.TimeMult);
		}

		public override void Render()
		{
			if (alpha <= 0f)
				return;
			Vector2 at = Calc.Floor(Entity.Position + BaseOffset + offset + Vector2.UnitY * (float)Math.Round(Math.Sin(timer * MathHelper.TwoPi / 60f) * 2f));
			Draw.OutlineTextureJustify(TFGame.Atlas["versus/playerIndicator"], at, color * alpha, Vector2.One, new Vector2(0.5f, 1f));
			Draw.OutlineTextCentered(TFGame.Font, text, at + new Vector2(0f, -12f), color * alpha, Color.Black * alpha);
			if (crown)
				Draw.OutlineTextureJustify(TFGame.Atlas["versus/crown"], at + new Vector2(0f, -17f), Color.White * alpha, Vector2.One, new Vector2(0.5f, 1f));
		}
	}
}
