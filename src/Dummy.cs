/*
 * A training dummy is placed from level XML and may hang from a chain. It dies when shot, blown
 * up, jumped on, or touched by an orb, brambles or a bramble-collidable corpse. Every death runs
 * through Die, which spawns a corpse and a separate flying head, detaches any chain and removes
 * the dummy. Die returns the corpse so the caller can apply the matching death reaction. The dummy
 * stays invisible until SceneBegin has finished the chain setup.
 */
using System.Xml;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class Dummy : LevelEntity
	{
		public Facing Facing;

		private const int BOUNCE_PAD = 10;
		private Sprite<int> sprite;
		private Image head;
		private bool dead;

		public Dummy(Vector2 position, Facing facing)
			: base(position)
		{
			Depth = -99;
			LightRadius = 50f;
			Facing = facing;
			EnableTarget(true, 50, Allegiance.Neutral);
			SeekOffset = new Vector2(0f, 13f);
			Tag(
				GameTags.Dummy,
				GameTags.PlayerCollider,
				GameTags.LightSource,
				GameTags.ExplosionCollider
			);
			Collider = new Hitbox(8f, 18f, -4f, 2f);
			ExplosionCheckOffsets = new Vector2[]
			{
                Collider.TopCenter,
                Collider.BottomCenter,
                Collider.CenterLeft,
                Collider.CenterRight
            };
			sprite = TFGame.SpriteData.GetSpriteInt("Dummy");
			// Facing's integer value becomes the horizontal scale, which mirrors the body and the
			// head.
			sprite.Scale.X = (int)facing;
			if (facing == Facing.Left)
				sprite.X += 1f;
			Add(sprite);
			head = TFGame.SpriteData.GetImage("DummyHead");
			head.Scale.X = (int)facing;
			Add(head);
			// The dummy is hidden until SceneBegin has looked for a chain and adjusted its
			// position and frame.
			Visible = false;
		}

		public Dummy(XmlElement xml)
			: this(Calc.Position(xml), Calc.AttrEnum<Facing>(xml, "Facing"))
		{
		}

		public override void SceneBegin()
		{
			base.SceneBegin();
			CheckForChain();
			if (Chain)
			{
				// Bump if in a wall
				if (CollideCheck(GameTags.Solid, Position - Vector2.UnitY * 10f))
					Chain.Position += Vector2.UnitY * 5f;

				sprite.CurrentFrame = 1;
			}
			Visible = true;
		}

		public override void ChainUpdate(Vector2 pos, float angle)
		{
			// While chained, the chain drives the position: the dummy sits 6 pixels above the
			// chain point and its sprite rotates with the swing.
			Position = pos - Vector2.UnitY * 6f;
			sprite.Rotation = angle;
		}

		public override void OnExplodePush(Explosion explosion, Vector2 normal)
		{
			Die().DieByExplosion(explosion, normal);
		}

		public override bool OnArrowHit(Arrow arrow)
		{
			// The chain is pushed before Die runs, because Die detaches the dummy from it.
			if (Chain)
				Chain.Push(Y, arrow.Speed.X);
			Die(arrow).DieByArrow(arrow);
			return true;
		}

		public override void Update()
		{
			base.Update();

			// Orb shatters the dummy
			Entity orb = CollideFirst(GameTags.Orb);
			if (orb != null)
			{
				((Orb)orb).Shatter();
				// Die removes the dummy, so the method returns immediately and skips the remaining
				// collision checks.
				Die();
				return;
			}

			// Brambles kill the dummy
			Entity brambles = CollideFirst(GameTags.Brambles);
			if (brambles != null)
			{
				Die();
				Sounds.env_deathSpike.Play(X);
				return;
			}

			// Brambles
			CollideDo(GameTags.Corpse, CollideCorpse);
		}

		public override void Render()
		{
			if (head)
				head.DrawOutline();
			sprite.DrawOutline();
			base.Render();
		}

		private void LoseHead(Arrow arrow = null)
		{
			// The head spawns at the head image's position, carrying the arrow's speed and the
			// facing sign for its mirrored art. The image is removed and nulled so that Render and
			// Die skip it afterwards.
			Level.Add(new DummyHead(Position + head.Position, arrow, (int)Facing));
			Remove(head);
			head = null;
		}

		/// <summary>
		/// Only corpses flagged as bramble-collidable kill the dummy, just as brambles do.
		/// </summary>
		private void CollideCorpse(Entity e)
		{
			if (((PlayerCorpse)e).BrambleCollidable)
			{
				Die();
				Sounds.env_deathSpike.Play(X);
			}
		}

		public override void OnPlayerCollide(Player player)
		{
			// This is the stomp test: the player is not moving up, and their previous bottom
			// (Bottom - Speed.Y) is within 10 pixels below the dummy's top. For example, with Top
			// at 100, a player whose bottom is at 112 while falling at 3 gives 109, which is at
			// most 110, so it counts. Collidable is cleared by Die, so a second contact cannot
			// kill the dummy again.
			if (Collidable && player.Bottom - player.Speed.Y <= Top + BOUNCE_PAD && player.Speed.Y >= 0f)
			{
				player.Bounce(Top);
				Sounds.sfx_dummyImp.Play(X);
				Die().DieByJumpedOn();
			}
		}

		private PlayerCorpse Die(Arrow arrow = null)
		{
			dead = true;
			Sounds.sfx_dummyImp.Play(X);
			Level.ParticlesBG.Emit(Particles.DummyDie, 20, sprite.RenderPosition + new Vector2(0f, 4f), Vector2.One * 10f);
			var corpse = new PlayerCorpse(PlayerCorpse.EnemyCorpses.Dummy, Position + new Vector2(0f, 12f), Facing, -1);
			Level.Add(corpse);
			if (head != null)
				LoseHead(arrow);
			if (Chain)
				DettachFromChain();
			// Collisions are disabled before RemoveSelf so that nothing else hits the dummy later
			// in the same frame.
			Collidable = false;
			RemoveSelf();
			return corpse;
		}
	}
}
