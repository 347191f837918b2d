/*
 * Draws a background torch that gives off light and flame particles while lit, and changes lit
 * state through contact. A dodging player puts it out, and a burning arrow or an explosion lights
 * it again. The flame direction eases back each frame toward a default angle tilted by the theme's
 * wind, and is reset to the velocity angle of any player, arrow or ghost that touches it.
 */
using System;
using Monocle;
using Microsoft.Xna.Framework;
using System.Xml;

namespace TowerFall
{
	public class BGTorch : LevelEntity
	{
		private const int LIGHT_RADIUS = 40;
		
		private float partDir;
		private float defaultPartDir;
		
		public BGTorch(Vector2 position, bool lit) : base(position)
		{
			this.LayerIndex = -3;
			this.Collider = new Hitbox(10f, 12f, -5f, -5f);
			this.Tag(GameTags.LightSource, GameTags.ExplosionCollider, GameTags.BGTorch);
			this.LightVisible = lit;
			this.LightRadius = 40f;
			this.partDir = -Calc.HalfPI;
		}
		
		public BGTorch(XmlElement xml) : this(Calc.Position(xml), Calc.AttrBool(xml, "Lit", true))
		{
		}
		
		public override void Added()
		{
			base.Added();
			int wind = this.Level.Session.MatchSettings.LevelSystem.Theme.Wind;
			// The wind value is converted at 60 degrees per unit into radians (0.0174532924 is
			// pi/180) and added to straight up. Wind 1 gives -90° + 60° = -30°. This replaces the
			// straight-up angle set in the constructor.
			this.partDir = (this.defaultPartDir = -Calc.HalfPI + (float)wind * 60 * 0.0174532924f);
			Sprite<int> lanterns = TFGame.SpriteData.GetSpriteInt(this.Level.Session.MatchSettings.LevelSystem.Theme.Lanterns);
			lanterns.Play(0, false);
			this.Add(lanterns);
		}
		
		public override void Update()
		{
			base.Update();
			if (this.LightVisible)
			{
				if (this.partDir != -Calc.HalfPI)
				{
					// The flame turns toward the default by at most 0.0349 rad (2°) per frame, so
					// a flame knocked sideways takes several frames to settle.
					this.partDir += MathHelper.Clamp(Calc.AngleDiff(this.partDir, this.defaultPartDir), -0.0349065848f, 0.0349065848f);
				}
				Entity entity = this.CollideFirst(GameTags.Player);
				if (entity != null)
				{
					if ((entity as Player).State == Player.PlayerStates.Dodging)
					{
						this.Extinguish((entity as Player).PlayerIndex);
					}
					if ((entity as Player).Speed != Vector2.Zero)
						this.partDir = Calc.Angle((entity as Player).Speed);
				}
				entity = this.CollideFirst(GameTags.Arrow);
				if (entity != null && (entity as Arrow).CanCatchFire)
				{
					(entity as Arrow).Fire.Start();
					this.partDir = Calc.Angle((entity as Arrow).Speed);
				}
				entity = this.CollideFirst(GameTags.PlayerGhost);
				if (entity != null)
				{
					this.partDir = Calc.Angle((entity as PlayerGhost).Speed);
				}
				// One flame particle every third interval tick, emitted 2 pixels below the torch
				// and spread 3 pixels horizontally along the current flame direction.
				if (this.Level.OnInterval(3))
				{
					this.Level.ParticlesBG.Emit(Particles.BGTorch, 1, this.Position + Vector2.UnitY * 2f, new Vector2(3f, 0f), this.partDir);
				}
			}
			else
			{
				// An unlit torch dims its light gradually rather than at once: 40 / 0.8 = 50
				// frames at TimeMult 1 until the radius reaches 0.
				this.LightRadius = Math.Max(this.LightRadius - 0.8f * Engine.TimeMult, 0f);
				Entity entity = this.CollideFirst(GameTags.Arrow);
				if (entity != null && (entity as Arrow).Fire.OnFire)
				{
					// The radius must be restored along with visibility, because the unlit branch
					// may already have shrunk it to 0.
					this.LightRadius = 40f;
					this.LightVisible = true;
					this.partDir = Calc.Angle((entity as Arrow).Speed);
					Sounds.sfx_burn.Play(this.X);
				}
			}			
		}
		
		public override void OnExplodePush(Explosion explosion, Vector2 normal)
		{
			// An explosion relights the torch without changing the flame direction, and does
			// nothing to a torch that is already lit.
			if (!this.LightVisible)
			{
				this.LightRadius = 40f;
				this.LightVisible = true;
			}
		}

		private void Extinguish(int playerIndex)
		{
			this.LightVisible = false;
		}
	}
}
