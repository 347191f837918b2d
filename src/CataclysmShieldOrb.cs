/*
 * Creates a floating shield orb that bobs around its spawn point and blinks an outline every 6
 * frames. A player arrow or a stomp from above destroys it, and a stomp also bounces the player.
 * Destruction only runs once: it turns off collision and targeting and plays "destroy". When that
 * animation finishes the orb removes itself, and on removal it leaves a fading light behind.
 */
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public class CataclysmShieldOrb : LevelEntity
	{
		public CataclysmShieldOrb(CataclysmEye eye, Vector2 position) : base (position)
		{
			this.eye = eye;
			this.startPosition = position;
			this.Collider = new Hitbox(20f, 8f, -10f, 0f);
			this.TargetCollider = new Hitbox(20f, 20f, -10f, -10f);
			this.EnableTarget(true, 0, Allegiance.Neutral);
			Tag(GameTags.LightSource, GameTags.PlayerCollider);
			this.LightRadius = 40f;
			this.outline = TFGame.BossSpriteData.GetSpriteInt ("CataclysmShieldOrbOutline");
			this.outline.Visible = false;
			this.Add(this.outline);
			this.sprite = TFGame.BossSpriteData.GetSpriteString("CataclysmShieldOrb");
			this.sprite.Play("create", false);
			// The sprite chains its animations: "create" rolls into the looping "idle", and the
			// end of "destroy" removes the orb.
			this.sprite.OnAnimationComplete = delegate(Sprite<string> s)
			{
				if (s.CurrentAnimID == "create")
				{
					s.Play ("idle");
				}
				else if (s.CurrentAnimID == "destroy")
				{
					RemoveSelf ();
				}
			};
			this.Add(this.sprite);
			this.Add(this.sine = new SineWave(120));
			this.sine.Randomize();
			// The position is set here as well as in Update, so the orb appears at its bobbing
			// offset from the first frame.
			this.Position = this.startPosition + new Vector2(sine.Value * 4f, sine.ValueOverTwo * 6f);
		}

		public override void Removed()
		{
			Level.Add<LightFade>(Cache.Create<LightFade>().Init(this, null));
			base.Removed();
		}

		public override void Update()
		{
			base.Update();
			if (this.Level.OnInterval(6))
			{
				this.drawOutline = !this.drawOutline;
			}
			// Bobbing stops once Die clears Collidable, so the destroy animation plays in place.
			if (Collidable)
			{
				this.Position = this.startPosition + new Vector2(sine.Value * 4f, sine.ValueOverTwo * 6f);
			}
		}

		public override void Render()
		{
			if (Collidable)
				sprite.DrawOutline();
			// The outline is drawn only for frames it actually has, matched to the main sprite's
			// current frame.
			if (drawOutline && sprite.CurrentFrame < outline.FramesTotal)
			{
				outline.CurrentFrame = sprite.CurrentFrame;
				outline.DrawOutline();
				outline.Render();
			}
			base.Render();
		}

		public override bool OnArrowHit(Arrow arrow)
		{
			// Arrows with PlayerIndex -1 are not reported as a hit.
			if (arrow.PlayerIndex == -1)
			{
				return false;
			}
			Die();
			arrow.RemoveSelf();
			return true;
		}

		public override void OnPlayerCollide(Player player)
		{
			if (player.Speed.Y >= 0f && PlayerBounceCheck (player))
			{
				TFGame.PlayerInputs[player.PlayerIndex].Rumble(0.4f, 15);
				player.Bounce(Top, false);
				Die();
			}
		}

		private bool PlayerBounceCheck(Player player)
		{
			// Uses where the player's feet were before this frame's movement. That point must be
			// within 6 pixels (wrap-aware) of the orb's top edge, so only landings from above
			// count.
			return WrapMath.DiffY(Position.Y + Collider.Top, player.Bottom - player.Speed.Y) <= 6f;
		}

		private void Die()
		{
			// Collidable acts as the once-only guard, so repeated hits don't replay the sound or
			// restart "destroy".
			if (this.Collidable)
			{
				Sounds.en_finalbossOrbDestroy.Play(this.X, 1f);
				this.Collidable = false;
				this.DisableTarget();
				this.sprite.Play("destroy", false);
			}
		}

		CataclysmEye eye;
		Sprite<string> sprite;
		Sprite<int> outline;
		Vector2 startPosition;
		SineWave sine;
		bool drawOutline;
	}
}
