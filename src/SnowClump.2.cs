/*
 * A small snow deposit that sits inactive until something touches it. A dodging player scatters it
 * into particles and removes it. Contact with lava makes it non-collidable and active, and its
 * Update then fades it over 10 ticks while it sinks 4 pixels before it is removed.
 */
using System;
using Monocle;
using System.Xml;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public class SnowClump : LevelEntity
	{
		private const int COOLDOWN = 30;

		private Image image;
		private float alpha;

		public SnowClump(Vector2 position) : base(position)
		{
			Active = false;
			Depth = -151;

			Tag(GameTags.PlayerCollider, GameTags.LavaCollider);
			// A 10x3 hitbox that sits just above the position, offset -3 on Y.
			Collider = new Hitbox(10, 3, 0, -3);

			Subtexture snowTexture = TFGame.Atlas["details/snowDeposit"];
			// Picks a random 14-pixel-wide frame from the strip. A 56-pixel-wide texture, for
			// example, gives columns 0, 14, 28 or 42.
			image = new Image(snowTexture, new Rectangle(14 * Calc.Random.Next(snowTexture.Width / 14), 0, 14, 14));
			image.Origin = new Vector2(2, 9);
			Add(image);
		}

		public SnowClump(XmlElement xml) : this(Calc.Position(xml))
		{
		}

		public override void Update()
		{
			// Runs only after lava activation. Alpha starts at 1 and drops 0.1 per tick, so
			// removal comes after about 10 ticks, by which time the clump has sunk about 4 pixels.
			alpha -= 0.1f * Engine.TimeMult;
			Y += 0.4f * Engine.TimeMult;
			image.Color = Color.White * alpha;
			if (alpha <= 0)
				RemoveSelf();
		}

        public override void OnPlayerCollide(Player player)
        {
			// Only a dodging player breaks the clump, and any other contact leaves it in place.
			if (player.State == Player.PlayerStates.Dodging)
			{
				Level.ParticlesFG.Emit(Particles.SnowClumpDisperse, 10, Position + Vector2.UnitX * 5, Vector2.UnitX * 4f);
				RemoveSelf();
			}
        }

		public override void OnLavaCollide(Lava lava)
		{
            // Turning off collision first keeps repeated lava contacts from resetting alpha while
            // it fades.
            Collidable = false;
            Active = true;
            alpha = 1;
		}
	}
}
