/*
 * Creates a homing missile that starts 24 pixels out along its launch angle and speeds up from 0.5
 * to 2.5. It steers toward the player nearest its heading, at a capped turn rate. For its first 30
 * ticks it slides along walls. After that, touching a solid makes it explode. For its first 20
 * ticks, arrows and players do not set it off.
 */
using Monocle;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TowerFall
{
	public class CataclysmMissile : LevelEntity
	{
		public CataclysmMissile(Vector2 position, float dir)
			: base(position)
		{
			this.Depth = -89;
			this.normal = Calc.AngleToVector(dir, 1f);
			this.normalAngle = dir;
			this.speed = 0.5f;
			// The missile spawns 24 pixels out along its heading, so it starts clear of whatever
			// launched it.
			this.Position += this.normal * 24f;
			this.image = new Image (TFGame.BossAtlas ["cataclysm/missile"]);
			this.image.CenterOrigin ();
			this.image.Rotation = Calc.Angle (this.normal);
			this.Add (this.image);
			this.Collider = new WrapHitbox(8f, 8f, -4f, -4f);
			this.ScreenWrap = true;
			this.Add(Wiggler.Create(60, 4f, null, delegate(float v)
			{
				this.image.Scale = (Vector2.One * (1f + 0.5f * v));
			}, true, true));
			// While this counter runs, solids deflect the missile instead of detonating it.
			this.explodeCounter = new Counter(30);
			// While this counter runs, OnArrowHit and OnPlayerCollide ignore contact.
			this.collidableCounter = new Counter(20);
			this.Tag(GameTags.LightSource, GameTags.PlayerCollider);
			this.EnableTarget(true, 0, Allegiance.Neutral);
		}

		public override void Update()
		{
			base.Update();
			if (this.Level.OnInterval(2))
			{
				this.Level.Particles.Emit(Particles.EnTechnoMissile, this.Position);
			}
			if (this.collidableCounter)
			{
				this.collidableCounter.Update();
			}
			// Dropping a dead target lets the loop below pick a new one.
			if (this.target != null && this.target.Dead)
			{
				this.target = null;
			}
			float bestAngleDiff = 0f;
			if (this.target != null)
			{
				bestAngleDiff = Calc.AbsAngleDiff(Calc.Angle(this.Position, this.target.Position), this.normalAngle);
			}
			// A player replaces the current target only if the bearing to that player is strictly
			// closer to the heading. Ties therefore keep the existing target.
			foreach (Player player in this.Level.Players)
			{
				if (player != this.target)
				{
					float angleDiff = Calc.AbsAngleDiff(Calc.Angle(this.Position, player.Position), this.normalAngle);
					if (this.target == null || angleDiff < bestAngleDiff)
					{
						this.target = player;
						bestAngleDiff = angleDiff;
					}
				}
			}
			if (this.target != null)
			{
				float targetAngle = Calc.Angle(this.Position, this.target.Position);
				float fullTurn = Calc.AngleDiff(this.normalAngle, targetAngle);
				// Turning is capped at about 0.8 degrees per frame. A target 90 degrees off needs
				// roughly 112 frames to line up.
				float turn = MathHelper.Clamp(fullTurn, -0.013962635f * Engine.TimeMult, 0.013962635f * Engine.TimeMult);
				this.normal = Calc.Rotate(this.normal, turn);
				this.normalAngle += turn;
				this.image.Rotation = this.normalAngle;
			}
			// The speed rises by 0.05 per frame, so it goes from 0.5 to 2.5 in 40 frames.
			this.speed = Calc.Approach(this.speed, 2.5f, 0.05f * Engine.TimeMult);
			if (this.explodeCounter)
			{
				this.explodeCounter.Update();
				// Each axis is moved and tested separately. A blocked axis is undone and its
				// component zeroed, and renormalizing keeps full speed along the other axis, so
				// the missile slides along walls.
				this.X += this.normal.X * this.speed * Engine.TimeMult;
				if (CollideCheck(GameTags.Solid))
				{
					this.X -= this.normal.X * this.speed * Engine.TimeMult;
					this.normal.X = 0f;
					this.normal = Calc.SafeNormalize (this.normal);
				}
				this.Y += this.normal.Y * this.speed * Engine.TimeMult;
				if (CollideCheck(GameTags.Solid))
				{
					this.Y -= this.normal.Y * this.speed * Engine.TimeMult;
					this.normal.Y = 0f;
					this.normal = Calc.SafeNormalize (this.normal);
				}
			}
			else
			{
				// Once the wall-slide window ends, hitting any solid backs the missile out one
				// step and then explodes it.
				this.Position += this.normal * this.speed * Engine.TimeMult;
				if (CollideCheck(GameTags.Solid))
				{
					this.Position -= this.normal * this.speed * Engine.TimeMult;
					this.Explode();
				}
			}
		}

		public override void Render()
		{
			this.image.DrawOutline();
			base.Render();
		}

		public override bool OnArrowHit(Arrow arrow)
		{
			if (this.collidableCounter)
			{
				return false;
			}
			arrow.EnterFallMode(true, false, true);
			this.Explode();
			return true;
		}

		public override void OnPlayerCollide(Player player)
		{
			if (!this.collidableCounter)
			{
				this.Explode();
			}
		}

		private void Explode()
		{
			Sounds.pu_bombArrowExplode.Play(this.X, 1f);
			Explosion.Spawn(Level, Position, -1, false);
			this.RemoveSelf();
		}
						
		Image image;
		Player target;
		Vector2 normal;
		float normalAngle;
		float speed;
		Counter explodeCounter;
		Counter collidableCounter;
	}
}
