/*
 * Floor hazard made of 10-px sprite segments, driven by a small state machine. StartUp shows it,
 * and when the intro animation ends BecomeCollidable sets Idle. A falling or resting player who
 * touches it while Idle, once the scale has settled, starts Activate. Activate waits for the
 * animation, then turns Dangerous for 20 frames, hurting players and pushing overlapping enemies
 * upward, before returning to Idle. DieOut plays the closing animation and hides it again.
 */
using System;
using System.Collections;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public class FloorMiasma : LevelEntity
	{
		private enum States
		{
			Invisible,
			StartUp,
			Idle,
			Activating,
			Dangerous,
			DieOut
		}

		private Sprite<int>[] sprites;
		private float scaleY;
		private bool shouldHaveLight;
		private FloorMiasma.States state;

		public int Group
		{
			get;
			private set;
		}

		public FloorMiasma(Vector2 position, int width, int group) : base(position)
		{
			Depth = -110;
			Group = group;
			Tag(new[]
			{
				GameTags.PlayerCollectible,
				GameTags.LightSource
			});
			// Thin 3-px strip, offset 2 px down from the entity position.
			Collider = new Hitbox((float)width, 3f, 0f, 2f);
			LightColor = Calc.Invert(Calc.HexToColor("9ED1FF"));
			// One sprite per whole 10 px. A width of 35 gives 3 sprites.
			sprites = new Sprite<int>[width / 10];
			for (int i = 0; i < sprites.Length; i++)
			{
				sprites[i] = TFGame.SpriteData.GetSpriteInt("FloorMiasma");
				sprites[i].X = (float)(i * 10);
				sprites[i].Y = 5f;
				Add(sprites[i]);
			}
			LightVisible = (Visible = (Collidable = false));
			scaleY = 0f;
			state = FloorMiasma.States.Invisible;
		}

		public override void Update()
		{
			base.Update();
			// Eases toward 1 while Dangerous and toward 0.5 otherwise, at 0.02 per frame. Falling
			// from the flare scale of 2 back to 0.5 takes 75 frames at TimeMult 1.
			scaleY = Calc.Approach(scaleY, state == FloorMiasma.States.Dangerous ? 1f : 0.5f, 0.02f * Engine.TimeMult);
			LightAlpha = Calc.Approach(LightAlpha, shouldHaveLight ? 1f : 0f, 0.05f * Engine.TimeMult);
		}

		public override void Render()
		{
			Sprite<int>[] array = sprites;
			for (int i = 0; i < array.Length; i++)
			{
				Sprite<int> sprite = array[i];
				// Every segment shares one vertical scale, applied just before drawing.
				sprite.Scale.Y = scaleY;
			}
			base.Render();
		}

		public override void OnPlayerCollide(Player player)
		{
			if (player.Speed.Y >= 0f)
			{
				// The exact 0.5 test lets a new flare start only once the scale has fully settled
				// after the previous one.
				if (state == FloorMiasma.States.Idle && scaleY == 0.5f)
				{
					state = FloorMiasma.States.Activating;
					Add(new Coroutine(Activate()));
					Sounds.env_floorFireBegin.Play(X + Width / 2f, 1f);
					Sprite<int>[] array = sprites;
					for (int i = 0; i < array.Length; i++)
					{
						Sprite<int> sprite = array[i];
						// Clears the StartUp callback so finishing this animation does not call
						// BecomeCollidable.
						sprite.OnAnimationComplete = null;
						sprite.Play(0, false);
					}
				}
				else if (state == FloorMiasma.States.Dangerous)
				{
					player.Hurt(DeathCause.Miasma, player.Position + Vector2.UnitY, -1);
				}
			}
		}

		public void StartUp()
		{
			// No effect while already shown.
			if (Visible)
			{
				return;
			}
			state = FloorMiasma.States.StartUp;
			LightVisible = (Visible = true);
			shouldHaveLight = true;
			scaleY = 0f;
			Sprite<int>[] array = sprites;
			for (int i = 0; i < array.Length; i++)
			{
				Sprite<int> sprite = array[i];
				// Runs once per sprite as each finishes; every call sets Idle and enables
				// collision.
				sprite.OnAnimationComplete = new Action<Sprite<int>>(BecomeCollidable);
				sprite.Play(0, false);
			}
		}

		public void DieOut()
		{
			if (!Visible)
			{
				return;
			}
			state = FloorMiasma.States.DieOut;
			Collidable = false;
			shouldHaveLight = false;
			// Runs for each sprite when its closing animation ends and hides the whole entity.
			Action<Sprite<int>> onDiedOut = delegate(Sprite<int> ss)
			{
				LightVisible = (Visible = false);
				state = FloorMiasma.States.Invisible;
			};
			Sprite<int>[] array = sprites;
			for (int i = 0; i < array.Length; i++)
			{
				Sprite<int> sprite = array[i];
				sprite.OnAnimationComplete = onDiedOut;
				sprite.Play(2, false);
			}
			Sounds.env_floorFireBegin.Stop(true);
		}

		private IEnumerator Activate()
		{
			scaleY = 1f;
			// Waits on the first segment only, as a proxy for the whole row.
			while (!sprites[0].Finished)
			{
				yield return 0;
			}
			// Skips the flare if DieOut changed the state during the wait.
			if (state == FloorMiasma.States.Activating)
			{
				state = FloorMiasma.States.Dangerous;
				Sounds.env_floorFireFlare.Play(X + Width / 2f, 1f);
				scaleY = 2f;
				Sprite<int>[] array = sprites;
				for (int i = 0; i < array.Length; i++)
				{
					Sprite<int> sprite = array[i];
					sprite.OnAnimationComplete = null;
					sprite.Play(1, false);
				}
				// Gives every overlapping enemy an upward push.
				CollideDo(GameTags.Enemy, delegate(Entity e)
				{
					((Enemy)e).OnExplodePush(null, -Vector2.UnitY * 0.6f);
				});
				yield return 20;
				// Returns to Idle only if nothing else changed the state during the 20 frames.
				if (state == FloorMiasma.States.Dangerous)
				{
					state = FloorMiasma.States.Idle;
				}
			}
			yield break;
		}

		private void BecomeCollidable(Sprite<int> sprite)
		{
			state = FloorMiasma.States.Idle;
			Collidable = true;
			sprite.OnAnimationComplete = null;
			sprite.Play(1, false);
		}

		public override void DrawLight(LightingLayer layer)
		{
			// Draws the base light once per 10-px segment by moving X to each segment centre (+5)
			// in turn, then restores X.
			float x = X;
			X += 5f;
			for (int i = 0; i < Width; i += 10)
			{
				base.DrawLight(layer);
				X += 10f;
			}
			X = x;
		}
	}
}
