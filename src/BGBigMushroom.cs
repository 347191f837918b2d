/*
 * A background mushroom that sways when a player, a player ghost or an arrow touches it. Its cap
 * is drawn in 4-pixel strips from the bottom up. Each strip is shifted sideways by the wiggler
 * value times the strip index times a multiplier taken from the toucher's horizontal speed, so
 * higher strips sway further. The base image is a component and is drawn over the strips by
 * base.Render.
 */
using Monocle;
using System;
using System.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TowerFall
{
	public class BGBigMushroom : LevelEntity
	{
		private Subtexture subtexture;
		private Wiggler wiggler;
		private float wigglerMult;

		public BGBigMushroom(Vector2 position)
			: base(position)
		{
			Tag(GameTags.PlayerCollider, GameTags.PlayerGhostCollider);
			EnableTarget(false, 0, Allegiance.Neutral);
			Collider = new Hitbox(8f, 20f, -4f, -20f);
		
			subtexture = TFGame.Atlas["details/bigMushroom"];
			wiggler = Wiggler.Create(90, 3f);
			Add(wiggler);

			Image base_ = new Image(TFGame.Atlas["details/bigMushroomBase"]);
			base_.JustifyOrigin(0.5f, 1f);
			Add(base_);
		}

		public BGBigMushroom(XmlElement xml)
			: this(Calc.Position(xml))
		{
		}

		public override void Render()
		{
			// Integer division sets the number of whole 4-pixel strips. Strip i is cut from the
			// texture's bottom and drawn 4*i pixels higher. For example, with i = 3, a wiggler
			// value of 0.5 and wigglerMult 2, the strip moves right by round(3) = 3 pixels.
			for (int i = 0; i < subtexture.Height / 4; i++)
			{
				Draw.TextureJustify(subtexture, new Rectangle(0, subtexture.Height - (i + 1) * 4, subtexture.Width, 4),
					Position + new Vector2((float)Math.Round(wiggler.Value * i * wigglerMult), -i * 4), Color.White, new Vector2(0.5f, 1));
			}

			base.Render();
		}

		public override void OnPlayerCollide(Player player)
		{
			Wiggle(player.Speed.X * 0.4f);
		}

		public override void OnPlayerGhostCollide(PlayerGhost ghost)
		{
			Wiggle(ghost.Speed.X * 0.4f);
		}

		public override bool OnArrowHit(Arrow arrow)
		{
			// Arrows scale their speed by 0.3 rather than 0.4, so they wobble the cap a little
			// less than bodies do.
			Wiggle(arrow.Speed.X * 0.3f);
			return false;
		}

		private void Wiggle(float mult)
		{
			// A player moving at 1 gives a mult of 0.4 and is ignored, while a speed of 2 gives
			// 0.8 and starts a wiggle. wigglerMult is set before Start, so the new wiggle uses the
			// new direction and strength.
			if (wiggler.Counter < 0.8f && Math.Abs(mult) >= 0.5f)
			{
				Sounds.env_backfireMushWobbz.Play(X);
				wigglerMult = mult;
				wiggler.Start();
			}
		}
	}
}
