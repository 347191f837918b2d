/*
 * Places a snow clump that rides on the non-tile solid it overlaps at scene start. It bursts when
 * a dodging player touches it or when that solid leaves the scene, and it melts away in lava.
 */
using System;
using Monocle;
using Microsoft.Xna.Framework;
using System.Xml;

namespace TowerFall
{
	public class SnowClump : LevelEntity
	{
		const int COOLDOWN = 30;
		Image image;
		float alpha;
		Solid solid;
		bool melting;
		Vector2 solidOffset;
		
		public SnowClump(Vector2 position)
			: base(position)
		{
			Depth = -151;
			Tag(GameTags.PlayerCollider, GameTags.LavaCollider);
			Collider = new Hitbox(10, 4, 0, -3);
			Subtexture subtexture = TFGame.Atlas["details/snowDeposit"];
			image = new Image(subtexture, new Rectangle?(new Rectangle(14 * Calc.Random.Next(subtexture.Width / 14), 0, 14, 14)));
			image.Origin = new Vector2(2, 9);
			Add(image);
		}

		public SnowClump(XmlElement xml)
			: this(Calc.Position(xml))
		{
		}
		
		public override void SceneBegin()
		{
			base.SceneBegin();
			// Level tiles count as no solid, so the clump stays inactive and never moves.
			solid = CollideFirst(GameTags.Solid, Position) as Solid;
			if (solid is LevelTiles)
				solid = null;
			else if (solid != null)
				solidOffset = Position - solid.Position;
			if (solid == null)
				Active = false;
		}

		public override void Update()
		{
			if (melting)
			{
				// Alpha falls 0.1 per frame, so the clump sinks about 4 units over 10 frames
				// before removing itself.
				alpha -= 0.1f * Engine.TimeMult;
				Y += 0.4f * Engine.TimeMult;
				image.Color = Color.White * alpha;
				if (alpha <= 0f)
					RemoveSelf();
			}
			else if (solid != null)
			{
				if (solid.Scene == null)
					Burst();
				else
					Position = solid.Position + solidOffset;
			}
		}
		
		public override void OnPlayerCollide(Player player)
		{
			if (player.State == Player.PlayerStates.Dodging)
				Burst();
		}
		
		public override void OnLavaCollide(Lava lava)
		{
			Collidable = false;
			// Reactivates a clump that SceneBegin disabled so that Update can run the melt.
			Active = true;
			melting = true;
			alpha = 1f;
		}
		
		void Burst()
		{
			Level.ParticlesFG.Emit(Particles.SnowClumpDisperse, 10, Position + Vector2.UnitX * 5, Vector2.UnitX * 4);
			RemoveSelf();
		}
	}
}
