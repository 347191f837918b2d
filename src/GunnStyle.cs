/*
 * Plays a short freeze effect after a player dies. The constructor starts the coroutine and
 * prepares a 320x240 canvas together with a blend state. HandleGraphicsReset paints that canvas
 * black and then cuts transparent holes at the corpse and at every living player. Sequence waits,
 * paints the canvas, freezes the level and shows the overlay with a sound. It then fades the
 * overlay out, unfreezes the level and removes itself. Level.Frozen is set here and cleared only
 * at the end of Sequence, so removing the entity early would leave the level frozen.
 */
using System.Collections.Generic;
using Monocle;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TowerFall
{
	public class GunnStyle : HUD
	{
		private PlayerCorpse corpse;
		private Image image;
		private Canvas canvas;
		private BlendState blendState;

		public GunnStyle(PlayerCorpse corpse)
		{
			this.corpse = corpse;

			Add(new Coroutine(Sequence()));

			Depth = -10000000;
			Visible = false;

			// Canvas size matches the 320x240 play area that the wrap checks below split at 160
			// and 120.
			canvas = new Canvas(320, 240);
			Add(image = new Image(canvas));

			// Reverse-subtract with these factors gives colour = dest - src*srcAlpha and alpha =
			// destAlpha - srcAlpha. On the black canvas, a fully opaque white texel leaves colour
			// 0 and alpha 1 - 1 = 0, so each texture punches a see-through hole.
			blendState = new BlendState();
			blendState.AlphaBlendFunction = BlendFunction.ReverseSubtract;
			blendState.ColorBlendFunction = BlendFunction.ReverseSubtract;
			blendState.ColorSourceBlend = Blend.SourceAlpha;
			blendState.ColorDestinationBlend = Blend.One;
			blendState.AlphaSourceBlend = Blend.One;
			blendState.AlphaDestinationBlend = Blend.One;
		}

		public override void HandleGraphicsReset()
		{
			// Drawing is shifted by the screen's current offset so the holes line up with where
			// the scene is drawn.
			Vector2 screenAdd = Engine.Instance.Screen.Offset + Engine.Instance.Screen.OffsetAdd;
			Draw.BeginCanvas(canvas, Color.Black, blendState);
			Draw.TextureCentered(TFGame.Atlas["gunnStyle"], corpse.Position + screenAdd, Color.White, 1f, corpse.DeathAngle);

			Vector2 playerPos;
			foreach (Player player in Level.Players)
				if (!player.Dead)
				{
					playerPos = player.Position + screenAdd;
					Draw.TextureCentered(TFGame.Atlas["gunnStyleB"], playerPos, Color.White);
					// Besides the real position, each player is also drawn one screen-width and
					// one screen-height over, toward the nearer edge, plus one diagonal copy. A
					// player near a wrapping edge therefore still gets a hole on the opposite
					// side. For example, at X 300 the extra copy goes to 300 minus the width.
					if (player.Position.X > 160)
						Draw.TextureCentered(TFGame.Atlas["gunnStyleB"], playerPos - WrapMath.AddWidth, Color.White);
					else
						Draw.TextureCentered(TFGame.Atlas["gunnStyleB"], playerPos + WrapMath.AddWidth, Color.White);
					if (player.Position.Y > 120)
						Draw.TextureCentered(TFGame.Atlas["gunnStyleB"], playerPos - WrapMath.AddHeight, Color.White);
					else
						Draw.TextureCentered(TFGame.Atlas["gunnStyleB"], playerPos + WrapMath.AddHeight, Color.White);
					// Exactly one diagonal copy is drawn, chosen by the quadrant the player is in.
					// Positions exactly on the 160 or 120 lines fall through to the last branch.
					if (player.Position.X > 160 && player.Position.Y > 120)
						Draw.TextureCentered(TFGame.Atlas["gunnStyleB"], playerPos - WrapMath.AddWidth - WrapMath.AddHeight, Color.White);
					else if (player.Position.X < 160 && player.Position.Y < 120)
						Draw.TextureCentered(TFGame.Atlas["gunnStyleB"], playerPos + WrapMath.AddWidth + WrapMath.AddHeight, Color.White);
					else if (player.Position.X > 160 && player.Position.Y < 120)
						Draw.TextureCentered(TFGame.Atlas["gunnStyleB"], playerPos - WrapMath.AddWidth + WrapMath.AddHeight, Color.White);
					else
						Draw.TextureCentered(TFGame.Atlas["gunnStyleB"], playerPos + WrapMath.AddWidth - WrapMath.AddHeight, Color.White);
				}

			Draw.SpriteBatch.End();
			Draw.ResetTarget();
		}

		private IEnumerator<object> Sequence()
		{
			yield return 10;

			// The canvas is painted before Visible is set, so the overlay never shows unpainted.
			HandleGraphicsReset();

			Level.Frozen = true;
			Visible = true;
			// Audio.RegisterSFX is switched off for just this one Play call, and its previous
			// value is put back afterwards.
			bool was = Audio.RegisterSFX;
			Audio.RegisterSFX = false;
			Sounds.sfx_gunnFreeze.Play(160f, 1f);
			Audio.RegisterSFX = was;

			yield return 30;

			// The overlay alpha falls from 1 to 0 over 10 ticks. The following 10-tick wait lets
			// the tween finish before the entity hides and removes itself.
			Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 10, true);
			tween.OnUpdate = delegate(Tween t)
			{
				image.Color = Color.White * (1 - t.Eased);
			}; 
			Add(tween);

			yield return 10;

			Visible = false;
			// Unfreezing here is the only place the freeze set above is undone.
			Level.Frozen = false;
			RemoveSelf();
		}
	}
}
