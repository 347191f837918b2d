/*
 * Runs a respawn statue for one player: it rises from the ground, waits for three presses of jump
 * or any direction from that player, shakes and breaks, then asks the quest to spawn the player.
 * The coroutine, started from the constructor, sets sprite.Y and sprite.X, which Render uses to
 * clip and jitter the drawing. After breaking, the statue hands its light to a LightFade and
 * removes itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public class QuestRespawnStatue : LevelEntity
	{
		private const int HEIGHT = 20;

		public int PlayerIndex { get; private set; }

		private Sprite<int> sprite, glow;
		private SineWave sine;
		private PlayerIndicator indicator;

		public QuestRespawnStatue(Vector2 position, QuestRoundLogic quest, int playerIndex)
			: base(position)
		{
			this.Depth = -99;
			this.PlayerIndex = playerIndex;

			this.Tag(GameTags.LightSource);
			this.LightRadius = 100f;
			this.LightAlpha = 0f;
			// The light takes the inverse of the player's light colour and stays dark until the
			// rise fades it up.
			this.LightColor = (Player.LightColors[TFGame.Characters[playerIndex]]).Invert();

			glow = TFGame.SpriteData.GetSpriteInt("RespawnStatue");
			this.Add(glow);
			sprite = TFGame.SpriteData.GetSpriteInt("RespawnStatue");
			sprite.CurrentFrame = TFGame.Characters[playerIndex];
			// Starting the sprite one sprite-height down hides it below the ground until the rise
			// tween lifts it.
			sprite.Y = sprite.Height;
			this.Add(sprite);
			// The glow frame sits 8 frames after the character's statue frame in the same sprite
			// sheet.
			this.glow.CurrentFrame = this.sprite.CurrentFrame + 8;
			Add(sine = new SineWave(120));

			Add(new Coroutine(Sequence(quest, playerIndex)));
		}

		public override void Added()
		{
			base.Added();

			// Statues right of centre face left and the rest face right; if a solid lies 12 pixels
			// ahead and the other side is open, the statue turns around, and Scale.X takes the
			// facing's sign.
			Facing side = (X > 160 ? Facing.Left : Facing.Right);
			if (this.Level.CollideCheck(new Vector2(X + (int)side * 12, Y - 5), GameTags.Solid) &&
				!this.Level.CollideCheck(new Vector2(X + (int)side * -12, Y - 5), GameTags.Solid))
			{
				side = (Facing)(-(int)side);
			}
			this.sprite.Scale.X = this.glow.Scale.X = (int)side;
		}

		public override void Render()
		{
			// The drawn height grows as the sprite rises: at sprite.Y 12.3 it is ceil(7.7) = 8,
			// and at 0 it is the full 20.
			int height = (int)Math.Ceiling(HEIGHT - sprite.Y);
			this.glow.Position = this.sprite.Position;
			// Assuming sine.Value runs from -1 to 1, the glow alpha swings between 0.2 and 0.8.
			this.glow.Color = Color.White * (0.5f + 0.3f * sine.Value);
			sprite.DrawOutline(height);
			sprite.DrawOutline(height, 2);
			this.glow.Render(height);
			this.sprite.Render(height);
			if (this.indicator && this.indicator.Visible)
				this.indicator.Render();
		}

		private IEnumerator Sequence(QuestRoundLogic quest, int playerIndex)
		{
			indicator = new PlayerIndicator(Vector2.UnitY * -6, playerIndex);
			indicator.Visible = true;
			Add(indicator);

			Sounds.sfx_respawn2Rise.Play(X, 1);
            var rise = Tween.Create(Tween.TweenMode.Oneshot, null, 30, true);
			rise.OnUpdate = delegate (Tween t)
			{
				this.sprite.Y = MathHelper.Lerp(HEIGHT, 0, t.Eased);
				this.sprite.X = Calc.Choose(Calc.Random, -1, 0, 1);
				TFGame.PlayerInputs[playerIndex].Rumble(0.2f, 3);
				// The light reaches full alpha a quarter of the way through the rise.
				this.LightAlpha = Math.Min(1f, t.Eased * 4f);
			};
			this.Add(rise);

			yield return 30;

			for (int i = 0; i < 3; i ++ )
			{
				this.sprite.X = 0;

				var input = TFGame.PlayerInputs[playerIndex];
				// Checks once a frame for jump or any menu direction; each press plays the next
				// mash sound and a stronger rumble of 0.3, 0.5 and then 0.7.
				while (!input.GetState().JumpPressed
					&& !input.MenuLeft && !input.MenuRight && !input.MenuUp && !input.MenuDown)
					yield return null;

				if (i == 0) Sounds.sfx_respawn3Mash1.Play(X, 1);
				else if (i == 1) Sounds.sfx_respawn3Mash2.Play(X, 1);
				else Sounds.sfx_respawn3Mash3.Play(X, 1);
	            TFGame.PlayerInputs[playerIndex].Rumble(0.3f + 0.2f * i, 10);

				for (int j = 0; j < 5; j ++ )
				{
					this.sprite.X = Calc.Choose(Calc.Random, -1, 0, 1);
					yield return null;
				}
			}

			for (int i = 0; i < 10; i++)
			{
				this.sprite.X = Calc.Choose(Calc.Random, -1, 0, 1);
				yield return null;
			}
            
			Sounds.sfx_respawn4Break.Play(X, 1);
            TFGame.PlayerInputs[playerIndex].Rumble(1, 20);
			// The explosion and the spawn come before the statue is hidden; Flash(120) applies to
			// the newly spawned player.
			Explosion.Spawn(this.Level, this.Position + Vector2.UnitY * -5, playerIndex, false);
			quest.SpawnPlayer(playerIndex, true).Flash(120);
			this.Visible = this.Collidable = false;

			yield return 2;
			// The LightFade is initialised from this statue before RemoveSelf, so the light fades
			// out instead of vanishing.
			LightFade lightFade = Cache.Create<LightFade>();
			lightFade.Init(this);
			this.Level.Add(lightFade);
			RemoveSelf();
		}
	}
}
