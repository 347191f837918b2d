/*
 * Animates wings for a player or enemy. The owner calls Flap, Glide, Normal and FallFast to set
 * the animation and stretch, and PlayerUpdate to set the wing height. Update relaxes any stretch
 * back to full size. Gain grows the wings in from nothing, and Lose hides them and scatters
 * particles.
 */
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public class PlayerWings : CompositeComponent
	{
		private LevelEntity owner;
		private Sprite<string> sprite;
		/// <summary>
		/// True while the Gain tween runs, so Update's pull toward scale 1 does not fight the
		/// grow-in.
		/// </summary>
		private bool gaining;

		public PlayerWings(LevelEntity owner)
			: base(false, false)
		{
			this.owner = owner;

			sprite = TFGame.SpriteData.GetSpriteString("Wings");
			Add(sprite);
		}

		public void DrawOutline()
		{
			if (owner is Player)
			{
				Player player = owner as Player;
				// Multiplying by Facing mirrors the sprite for drawing, and the second multiply
				// undoes it when Facing is 1 or -1.
				sprite.Scale.X *= (int)player.Facing;
				sprite.DrawOutline(1);
				sprite.Scale.X *= (int)player.Facing;
			}
			else if (owner is Enemy)
			{
				Enemy enemy = owner as Enemy;
				sprite.Scale.X *= (int)enemy.Facing;
				sprite.DrawOutline(1);
				sprite.Scale.X *= (int)enemy.Facing;
			}
		}

		public override void Update()
		{
			base.Update();

			if (!gaining)
			{
				// Moves 0.02 per time unit toward 1, so stretches from Glide or FallFast fade once
				// those calls stop.
				sprite.Scale.X = Calc.Approach(sprite.Scale.X, 1f, .02f * Engine.TimeMult);
				sprite.Scale.Y = Calc.Approach(sprite.Scale.Y, 1f, .02f * Engine.TimeMult);
			}
		}

		public override void Render()
		{
			if (owner is Player)
			{
				Player player = owner as Player;
				sprite.Scale.X *= (int)player.Facing;
				// Player wings fade with the player's invisibility, while enemy wings keep their
				// color.
				sprite.Color = Color.White * player.InvisOpacity;
				base.Render();
				sprite.Scale.X *= (int)player.Facing;
			}
			else if (owner is Enemy)
			{
				Enemy enemy = owner as Enemy;
				sprite.Scale.X *= (int)enemy.Facing;
				base.Render();
				sprite.Scale.X *= (int)enemy.Facing;
			}
		}

		public void PlayerUpdate(float yPos)
		{
			sprite.Y = yPos;
		}

		public void Gain()
		{
			Active = Visible = true;
			gaining = true;
			sprite.Scale = Vector2.Zero;
			Tween t = Tween.Create(Tween.TweenMode.Oneshot, Ease.BigBackOut, 40, true);
			t.OnUpdate = (tw) => sprite.Scale = Vector2.One * tw.Eased;
			t.OnComplete = (tw) => gaining = false;
			Add(t);
			Sounds.pu_wing.Play(owner.X, 1f);
		}

		public void Lose()
		{
			Active = Visible = false;
			// Bursts 20 particles around where the wings were last drawn.
			owner.Level.ParticlesBG.Emit(Particles.WingsDie, 20, sprite.RenderPosition, Vector2.One * 10f);
		}


		public bool Flapping
		{
			get
			{
				// True only while the flap animation is still running.
				return sprite.CurrentAnimID == "flap" && !sprite.Finished;
			}
		}

		public void Flap()
		{
			// Restarting lets each flap replay from its first frame.
			sprite.Play("flap", true);
		}

		public void Glide()
		{
			sprite.Play("glide", false);
			// Gliding stretches the wings toward 1.2 wide and 0.8 tall.
			sprite.Scale.X = Calc.Approach(sprite.Scale.X, 1.2f, .05f * Engine.TimeMult);
			sprite.Scale.Y = Calc.Approach(sprite.Scale.Y, 0.8f, .05f * Engine.TimeMult);
		}

		public void Normal()
		{
			// Switches to idle only when no flap is playing, so an unfinished flap is never cut
			// short.
			if (!sprite.Playing || sprite.CurrentAnimID != "flap")
				sprite.Play("idle", false);
		}

		public void FallFast()
		{
			// Falling fast narrows the wings toward 0.5 wide and 1.5 tall.
			sprite.Scale.X = Calc.Approach(sprite.Scale.X, 0.5f, .05f * Engine.TimeMult);
			sprite.Scale.Y = Calc.Approach(sprite.Scale.Y, 1.5f, .05f * Engine.TimeMult);
		}
	}
}
