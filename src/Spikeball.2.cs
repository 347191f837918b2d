/*
 * Swings a spiked ball on a chain around a fixed pivot at a constant radius. A rotation fraction
 * advances each frame and is eased into an angle that is uneven in speed, and the position is
 * recomputed from it. The ball hurts overlapping enemies and, through the player-collider tag,
 * players. Arrows that hit it drop and make it shake. A chain sound plays once per revolution.
 */
using System;
using Microsoft.Xna.Framework;
using Monocle;
using System.Xml;

namespace TowerFall
{
	public class Spikeball : Actor
	{		
		private const float SPIN_ADD = 0.0055555557f;
		private const int LINK_INCREMENT = 8;
		private const float SFX_TRIGGER = 0.35f;
		
		private Image image;
		private float radius;
		private Vector2 pivot;
		private float[] linkRadii;
		private Subtexture link;
		private float rotatePercent;
		private bool firstHalf;
		private Counter shakeCounter;
		
		public Spikeball(Vector2 position, Vector2 pivot) : base(position)
		{
			this.Collider = new Hitbox(14f, 14f, -7f, -7f);
			this.Tag(GameTags.PlayerCollider);
			this.EnableTarget(false, 0, Allegiance.Neutral);
			this.Depth = -160;
			this.image = new Image(TFGame.Atlas["spikeBall"], null);
			this.image.CenterOrigin();
			this.Add(this.image);
			this.pivot = pivot;
			// Radius and starting fraction come from where the ball starts relative to the pivot,
			// which is the first XML node.
			this.radius = (this.Position - pivot).Length();
			this.rotatePercent = Calc.WrapAngle(Calc.Angle(this.Position - pivot)) / 6.28318548f;
			// One link every 8 pixels, minus one because the ball fills the outer end. Radius 40
			// gives 4 links at 8, 16, 24 and 32. A radius under 8 would make the count negative,
			// so the pivot must be at least 8 pixels away.
			int linksCount = (int)this.radius / 8 - 1;
			this.linkRadii = new float[linksCount];
			for (int i = 0; i < linksCount; i++)
			{
				this.linkRadii[i] = this.radius / (linksCount + 1f) * (float)(i + 1);
			}
			this.link = TFGame.Atlas["spikeBallChain"];
			this.firstHalf = true;
			this.shakeCounter = new Counter();
		}
		
		public Spikeball(XmlElement xml) : this(Calc.Position(xml), Calc.FirstNode(xml))
		{
		}
		
		public override void Update()
		{
			base.Update();
			// 0.0055555557 is 1/180, so one full revolution takes 180 frames at TimeMult 1. The
			// modulo keeps the fraction in [0,1).
			this.rotatePercent += 0.0055555557f * Engine.TimeMult;
			this.rotatePercent %= 1f;
			// Acts as a latch: the sound plays on crossing 0.35 and is re-armed only after the
			// fraction wraps below it, so it plays once per turn.
			if (this.firstHalf)
			{
				if (this.rotatePercent >= 0.35f)
				{
					Sounds.env_ballChain.Play(this.X);
					this.firstHalf = false;
				}
			}
			else if (this.rotatePercent < 0.35f)
			{
				this.firstHalf = true;
			}
			if (this.shakeCounter)
			{
				this.shakeCounter.Update();
				if (!this.shakeCounter)
				{
					// When the shake ends, the image snaps back to its centre, so no random offset
					// is left over.
					this.image.Position = Vector2.Zero;
				}
				else
				{
					this.image.Position = Calc.Range(Calc.Random, Vector2.One * -2f, Vector2.One * 4f);
				}
			}
			foreach (Entity e in this.Level[GameTags.Enemy])
			{
				Enemy enemy = (Enemy)e;
				if (this.CollideCheck(enemy))
				{
					// Enemies are pushed away from the ball with a knockback vector of length 2.
					enemy.Hurt(Calc.SafeNormalize(enemy.Position - this.Position, 2f), -1, null, null);
				}
			}
			// The position is updated after the enemy checks, so those checks use last frame's
			// position.
			this.Position = this.pivot + Calc.AngleToVector(this.RotateAngle, this.radius);
		}

		public override void Render()
		{
			Draw.TextureCentered(this.link, this.pivot, Color.White);
			for (int i = 0; i < this.linkRadii.Length; i++)
			{
				Draw.TextureCentered(this.link, this.pivot + Calc.AngleToVector(this.RotateAngle, this.linkRadii[i]), Color.White);
			}
			base.Render();
		}
		
        public override bool OnArrowHit(Arrow arrow)
        {
            arrow.EnterFallMode(true, false, true);
			this.shakeCounter.Set(30);
			return true;
        }
		
		public override void OnPlayerCollide(Player player)
		{
			player.Hurt(DeathCause.SpikeBall, this.Position, -1, Sounds.env_deathBallChain);
		}
		
		private float RotateAngle
		{
			get
			{
				// Blends 40% eased with 60% linear progress (Lerp at 0.6 toward the linear value).
				// The result is scaled to radians and shifted by -pi/2, so the ball moves slower
				// near fraction 0 and faster near 0.5, where the angle is pi/2.
				return MathHelper.Lerp(Ease.CubeInOut(this.rotatePercent), this.rotatePercent, 0.6f) * 2f * 3.14159274f - Calc.HalfPI;
			}
		}
	}
}
