/*
 * A strip of floor fire driven by a state machine. StartUp shows it and plays the rise animation,
 * and BecomeCollidable then makes it Idle. A player landing on it while Idle starts the Activate
 * coroutine, which flares it to Dangerous, hurts players and throws enemies, and then returns it
 * to Idle. DieOut plays the fade animation and hides it again. Update eases the vertical scale and
 * light alpha, and Render applies that scale to every segment sprite.
 */
using System.Collections;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;

namespace TowerFall
{
	public class FloorMiasma : LevelEntity
	{
		public int Group { get; private set; }
		
		private Sprite<int>[] sprites;
		private float scaleY;
		private bool shouldHaveLight;
		private States state;

		public FloorMiasma(Vector2 position, int width, int group)
			: base(position)
		{
			Depth = -110;
			Group = group;

			Tag(GameTags.PlayerCollectible, GameTags.LightSource);
			Collider = new Hitbox(width, 3f, 0, 2f);
			LightColor = Calc.HexToColor("9ED1FF").Invert();

			// One sprite covers each full 10 pixels of width, and any remainder is dropped. For
			// example, a width of 35 gives 3 sprites at x 0, 10 and 20.
			sprites = new Sprite<int>[width / 10];
			for (int i = 0; i < sprites.Length; i++)
			{
				sprites[i] = TFGame.SpriteData.GetSpriteInt("FloorMiasma");
				sprites[i].X = i * 10;
				sprites[i].Y = 5;
				Add(sprites[i]);
			}

			Collidable = Visible = LightVisible = false;
			scaleY = 0f;

			state = States.Invisible;
		}

		public override void Update()
		{
			base.Update();

			// The height settles at 1 while Dangerous and at 0.5 otherwise, at 0.02 per frame.
			// Activate sets it higher directly, and it then eases back down.
			scaleY = Calc.Approach(scaleY, state == States.Dangerous ? 1 : 0.5f, 0.02f * Engine.TimeMult);
			// Light fades in or out at 0.05 per frame, so a full fade takes about 20 frames.
			LightAlpha = Calc.Approach(LightAlpha, shouldHaveLight ? 1 : 0, 0.05f * Engine.TimeMult);
		}

		public override void Render()
		{
			foreach (Sprite<int> sprite in sprites)
				sprite.Scale.Y = scaleY;
			base.Render();
		}

		public override void OnPlayerCollide(Player player)
		{
			// Only a player who is falling or standing (Speed.Y >= 0) triggers or is hurt. A
			// player jumping up through the fire is ignored.
			if (player.Speed.Y >= 0)
			{
				// Activation also needs scaleY to be exactly 0.5, so the fire cannot be triggered
				// again until the height has fully settled after the last flare.
				if (state == States.Idle && scaleY == 0.5f)
				{
					state = States.Activating;
					Add(new Coroutine(Activate()));
					Sounds.env_floorFireBegin.Play(X + (Width / 2));
					foreach (Sprite<int> sprite in sprites)
					{
						sprite.OnAnimationComplete = null;
						sprite.Play(0);
					}
				}
				else if (state == States.Dangerous)
				{
					player.Hurt(DeathCause.Countdown, player.Position + Vector2.UnitY, -1, null);
				}
			}
		}

		public void StartUp()
		{
			// The Visible guard makes repeated StartUp calls do nothing. DieOut uses the opposite
			// guard.
			if (Visible)
				return;

			state = States.StartUp;
			LightVisible = Visible = true;
			shouldHaveLight = true;
			scaleY = 0f;
			foreach (Sprite<int> sprite in sprites)
			{
				// Every sprite gets this callback, so each one switches itself to animation 1 when
				// its rise finishes.
				sprite.OnAnimationComplete = BecomeCollidable;
				sprite.Play(0);
			}
		}

		public void DieOut()
		{
			if (!Visible)
				return;

			state = States.DieOut;
			// Collision is turned off right away, but the strip stays visible until the fade
			// animation completes.
			Collidable = false;
			shouldHaveLight = false;
			foreach (Sprite<int> sprite in sprites)
			{
				sprite.OnAnimationComplete = ss => { LightVisible = Visible = false; state = States.Invisible; };
				sprite.Play(2);
			}
			Sounds.env_floorFireBegin.Stop(true);
		}

		private IEnumerator Activate()
		{
			scaleY = 1f;
			// Only the first sprite is watched, since all segments began animation 0 at the same
			// time.
			while (!sprites[0].Finished)
				yield return 0;

			// A DieOut during the wait changes the state, and this check keeps a dying fire from
			// flaring.
			if (state == States.Activating)
			{
				state = States.Dangerous;
				Sounds.env_floorFireFlare.Play(X + (Width / 2));
				// Starting at 2, the height eases back toward 1 in Update, which gives the flare a
				// brief spike.
				scaleY = 2f;
				foreach (Sprite<int> sprite in sprites)
				{
					sprite.OnAnimationComplete = null;
					sprite.Play(1);
				}

				// Auto explode everything on it
				CollideDo(GameTags.Enemy, entity =>
				{
					((Enemy)entity).OnExplodePush(null, -Vector2.UnitY * 0.6f); // Send 'em flying!
				});

				yield return 20;

				// The state goes back to Idle only if nothing else changed it during the wait.
				if (state == States.Dangerous)
					state = States.Idle;
			}
		}

		private void BecomeCollidable(Sprite<int> sprite)
		{
			// This callback runs once for each sprite. Repeated calls are harmless because each
			// one sets the same state and collision.
			state = States.Idle;
			Collidable = true;
			sprite.OnAnimationComplete = null;
			sprite.Play(1);
		}

		public override void DrawLight(LightingLayer layer)
		{
			// One light is drawn at the centre of each 10-pixel segment by moving X temporarily. A
			// width of 30 lights points at X+5, X+15 and X+25, and X is then restored.
			float lastX = X;
			X += 5;
			for (int i = 0; i < Width; i += 10)
			{
				base.DrawLight(layer);
				X += 10;
			}
			X = lastX;
			
		}

		private enum States
		{
			Invisible,
			StartUp,
			Idle,
			Activating,
			Dangerous,
			DieOut
		}
	}
}
