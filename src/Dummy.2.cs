/*
 * A practice dummy placed in a level. It is a target for seeking arrows and can hang from a chain.
 * It dies to arrows, explosions, orbs, brambles, bramble-collidable corpses or being jumped on.
 * Every death goes through Die, which spawns a corpse and, if the head is still attached, a flying
 * head. Die also detaches the dummy from any chain and removes it.
 */
using Microsoft.Xna.Framework;
using Monocle;
using System.Xml;

namespace TowerFall
{
	public class Dummy : LevelEntity
	{
		public Facing Facing;

		private Sprite<int> sprite;
		private Image head;
		private bool dead;

		const int BOUNCE_PAD = 10;

		public Dummy(Vector2 position, Facing facing)
			: base(position)
		{
			Depth = -99;
			LightRadius = 50f;
			Facing = facing;

			EnableTarget(true, 50, Allegiance.Neutral);
			SeekOffset = new Vector2(0, 13);

			Tag(GameTags.Dummy, GameTags.PlayerCollider, GameTags.LightSource, GameTags.ExplosionCollider);

			Collider = new Hitbox(8, 18, -4, 2);
			// Explosions test these four edge midpoints of the hitbox.
			ExplosionCheckOffsets = new[] { Collider.TopCenter, Collider.BottomCenter, Collider.CenterLeft, Collider.CenterRight };

			sprite = TFGame.SpriteData.GetSpriteInt("Dummy");
			// The facing value is used directly as the horizontal scale. A left-facing sprite is
			// also shifted 1 pixel.
			sprite.Scale.X = (int)facing;
			if (facing == Facing.Left)
				sprite.X += 1;
			Add(sprite);

			head = TFGame.SpriteData.GetImage("DummyHead");
			head.Scale.X = (int)facing;
			Add(head);

			// The dummy stays hidden until SceneBegin has settled its chain attachment.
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
				// When chained with a solid within BOUNCE_PAD (10) pixels above, the chain is
				// pushed down 5 pixels. The sprite also switches to frame 1.
				if (CollideCheck(GameTags.Solid, Position - Vector2.UnitY * BOUNCE_PAD))
					Chain.Position += Vector2.UnitY * 5;
				sprite.CurrentFrame = 1;
			}
			Visible = true;
		}

		public override void ChainUpdate(Vector2 pos, float angle)
		{
			// The dummy hangs 6 pixels above the chain point and rotates its sprite with the
			// chain.
			Position = pos - Vector2.UnitY * 6;
			sprite.Rotation = angle;
		}

		public override void OnExplodePush(Explosion explosion, Vector2 normal)
		{
			Die(null).DieByExplosion(explosion, normal);
		}

		public override bool OnArrowHit(Arrow arrow)
		{
			if (Chain)
				Chain.Push(Y, arrow.Speed.X);
			Die(arrow).DieByArrow(arrow);
			return true;
		}

		public override void Update()
		{
			base.Update();

			// Shatter
			var orb = CollideFirst(GameTags.Orb);
			if (orb)
			{
				(orb as Orb).Shatter(null);
				// Each hazard branch returns straight after Die, because the dummy has removed
				// itself.
				Die(null);
				return;
			}

			// Bramble Die
			var brambles = CollideFirst(GameTags.Brambles);
			if (brambles)
			{
				Die(null);
				Sounds.env_deathSpike.Play(X);
				return;
			}

			// Corpse Impale
			CollideDo(GameTags.Corpse, CollideCorpse);
		}

		public override void Render()
		{
			if (head)
				head.DrawOutline();
			sprite.DrawOutline();
			base.Render();
		}

		void LoseHead(Arrow arrow = null)
		{
			// The head is spawned at the world position of the head image, carrying the arrow and
			// facing as its x scale.
			Level.Add(new DummyHead(Position + head.Position, arrow, (int)Facing));
			Remove(head);
			head = null;
		}

		void CollideCorpse(Entity e)
		{
			if ((e as PlayerCorpse).BrambleCollidable)
			{
				Die(null);
				Sounds.env_deathSpike.Play(X);
			}
		}

		public override void OnPlayerCollide(Player player)
		{
			// A hit counts as a stomp only if the player is not moving up and its previous bottom
			// (Bottom - Speed.Y) was no more than BOUNCE_PAD below the dummy's top.
			if (Collidable && player.Bottom - player.Speed.Y <= Top + BOUNCE_PAD && player.Speed.Y >= 0)
			{
				player.Bounce(Top);
				Sounds.sfx_dummyImp.Play(X);
				Die(null).DieByJumpedOn();
			}
		}

		PlayerCorpse Die(Arrow arrow = null)
		{
			dead = true;
			Sounds.sfx_dummyImp.Play(X);
			Level.ParticlesBG.Emit(Particles.DummyDie, 20, sprite.RenderPosition + new Vector2(0, 4), Vector2.One * 10);
			// The 5-pixel drop happens before the corpse is built from this entity. The corpse
			// gets player index -1 when there is no arrow.
			Position += new Vector2(0, 5);
			var corpse = new PlayerCorpse(this, arrow == null ? -1 : arrow.PlayerIndex);
			Level.Add(corpse);
			if (head != null)
				LoseHead(arrow);
			if (Chain)
				DettachFromChain();
			Collidable = false;
			RemoveSelf();
			return corpse;
		}
	}
}
