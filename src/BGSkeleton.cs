/*
 * A pile of background bones that crumbles when a player touches it. The entity stays inactive
 * until that first touch. The touch turns off collision, activates the entity and plays a sound.
 * Update then squashes the sprite vertically, emits particles, and removes the entity once the
 * scale reaches zero.
 */
using Microsoft.Xna.Framework;
using System.Xml;
using Monocle;

namespace TowerFall
{
	public class BGSkeleton : LevelEntity
	{
		private Sprite<int> sprite;

		public BGSkeleton(Vector2 position)
			: base(position)
		{
			Tag(GameTags.PlayerCollider);
			Collider = new Hitbox(10f, 6f, -10f, -6f);
			Active = false;

			sprite = new Sprite<int>(TFGame.Atlas["details/bones"], 20, 20);
			sprite.JustifyOrigin(0.5f, 1f);
			sprite.RandomizeFrame();
			Add(sprite);
		}

		public BGSkeleton(XmlElement xml)
			: this(Calc.Position(xml))
		{
		}

		public override void SceneBegin()
		{
			base.SceneBegin();

			// The bones flip only when there is no solid 11 pixels to the left and there is one 11
			// pixels to the right. The hitbox then moves from x -10..0 to 0..10.
			if (!Scene.CollideCheck(Position + new Vector2(-11f, -1f), GameTags.Solid)
				&& Scene.CollideCheck(Position + new Vector2(11f, -1f), GameTags.Solid))
			{
				Collider.Position.X += 10;
				sprite.FlipX = true;
			}
		}

		public override void OnPlayerCollide(Player player)
		{
			Collidable = false;
			Active = true;
			Sounds.env_twilightSkelCrumble.Play(X);
		}

		public override void Update()
		{
			// The height shrinks by 0.02 per unit of TimeMult, so a scale of 1 takes 50 such steps
			// before RemoveSelf.
			sprite.Scale.Y -= 0.02f * Engine.TimeMult;
			if (sprite.Scale.Y <= 0)
				RemoveSelf();
			else if (Level.OnInterval(1))
				Level.Particles.Emit(Particles.BGSkeletonBreak, 1, Position + Collider.Center + new Vector2(0, 2), new Vector2(5, 2));
		}
	}
}
