/*
 * Builds a moon-glass solid from two tile maps and plays a shine sweep with a white flash when it
 * is created. InsideExplode shatters it into particles and removes it. The effects run as tweens
 * and a coroutine added to the entity, and the explosion first pushes away players and corpses
 * that touch the block.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Monocle;
using Microsoft.Xna.Framework;
using System.Xml;
namespace TowerFall
{
	public class MoonGlassBlock : Solid
	{
		Tilemap tilemap;
		Tween explodeTween;
		bool Shining;
		Tilemap WhiteTilemap;
		
		public MoonGlassBlock(Vector2 position, int width, int height)
			: base(position, width, height, true)
		{
			Tag(GameTags.Moonglass);
			
			// Shining is still false here, so every new block plays the shine.
			HandleGraphicsReset();
			if (!Shining)
				AddShine();
		}
		
		void AddShine()
		{
			Shining = true;
			Image Shine = new Image(TFGame.Atlas["moonGlassShine" + (Horizontal ? "H" : "V")]);
			Shine.Scale.X = Width / 10f;
			Shine.Scale.Y = Height / 10f;
			Add(Shine);
			
			// Over 30 frames the shine slides along the long axis as its scale grows from 0.5 to
			// 1.5. A 5 frame white flash then shrinks away.
			Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 30, start: true);
			Add(tween);
			
			tween.OnUpdate = t =>
			{
				if (Horizontal)
				{
					Shine.X = 2 + (Width - Shine.Width * Shine.Scale.X - 4) * t.Eased;
					Shine.Scale.X = 0.5f + t.Eased;
				}
				else
				{
					Shine.Y = 2 + (Height - Shine.Height * Shine.Scale.Y - 4) * t.Eased;
					Shine.Scale.Y = 0.5f + t.Eased;
				}
			};
			
			tween.OnComplete = t =>
			{
				if (Shine)
					Remove(Shine);
				
				Tween tween2 = Tween.Create(Tween.TweenMode.Oneshot, Ease.QuadIn, 5, start: true);
				Add(tween2);
				WhiteTilemap.Visible = true;
				
				tween2.OnUpdate = tb =>
				{
					if (Horizontal)
						WhiteTilemap.Scale.X = 1f - tb.Eased * 0.5f;
					else
						WhiteTilemap.Scale.Y = 1 - tb.Eased * 1f;
				};
				
				tween2.OnComplete = tb =>
				{
					Shining = false;
					WhiteTilemap.Visible = false;
				};
			};
		}

		public MoonGlassBlock(XmlElement xml)
			: this(Calc.Position(xml), Calc.AttrInt(xml, "width"), Calc.AttrInt(xml, "height"))
		{
		}
		
		public override void HandleGraphicsReset()
		{
			base.HandleGraphicsReset();
			
			// Old maps are removed first so repeated resets don't stack copies. The main map is
			// centered so the explode tween scales it about its middle.
			if (tilemap) Remove(tilemap);
			Add(tilemap = TileRect(TFGame.Atlas["moonGlassTiles"], (int)Width, (int)Height));
			tilemap.Origin = tilemap.HalfSize;
			tilemap.Position = tilemap.HalfSize;
			
			if (WhiteTilemap) Remove(WhiteTilemap);
			Add(WhiteTilemap = TileRect(TFGame.Atlas["moonGlassTilesWhite"], (int)Width, (int)Height));
			WhiteTilemap.Origin = WhiteTilemap.HalfSize * 2f;
			WhiteTilemap.Position = WhiteTilemap.HalfSize * 2f;
			WhiteTilemap.Color.A = 0;
			WhiteTilemap.Visible = false;
		}
		
		public void InsideExplode()
		{
			Sounds.env_moonglassShatter.Play(160, 0.5f);
			if (explodeTween && Contains(explodeTween))
				Remove(explodeTween);
			// Active is set so the coroutine runs.
			Active = true;
			Add(new Coroutine(ExplodeSequence()));
			
			// Shifting the block 2 up, then 2 left and 2 right, finds whatever touches each face.
			// Those on top bounce, and players at the sides get a speed of 2 away from the block.
			Vector2 pos = Position;
			Y -= 2;
			CollideDo(GameTags.Player, BouncePlayerUp);
			CollideDo(GameTags.Corpse, BounceCorpseUp);
			Y += 2;
			
			X -= 2;
			CollideDo(GameTags.Player, BouncePlayerLeft);
			X += 4;
			CollideDo(GameTags.Player, BouncePlayerRight);
			Position = pos;
		}
		
		void BouncePlayerUp(Entity player)
		{
			(player as Player).Bounce(Top);
		}

		void BouncePlayerLeft(Entity player)
		{
			(player as Player).Speed.X = -2f;
		}

		void BouncePlayerRight(Entity player)
		{
			(player as Player).Speed.X = 2f;
		}

		void BounceCorpseUp(Entity corpse)
		{
			(corpse as PlayerCorpse).Bounce();
		}
		
		IEnumerator ExplodeSequence()
		{
			explodeTween = Tween.Create(Tween.TweenMode.Oneshot, Ease.BounceIn, 6, start: true);
			explodeTween.OnUpdate = (Tween t) =>
			{
				tilemap.Scale = Vector2.Lerp(Vector2.One * 1.2f, Vector2.One, t.Eased);
			};
			Add(explodeTween);
			// After 5 frames of the scale bounce, each 10 by 10 tile emits 10 shards at its
			// center. The coroutine yields a frame per tile, so a 20 by 10 block removes itself 2
			// frames later.
			yield return 5;
			for (int i = 0; i < Width; i += 10)
			{
				for (int j = 0; j < Height; j += 10)
				{
					for (int k = 0; k < 10; k++)
					{
						Level.Particles.Emit(Particles.MoonglassShatter, 1, WrapMath.ApplyWrap(Position + Vector2.One * 5 + new Vector2(i, j)), Vector2.One * 3, Calc.NextFloat(Calc.Random, (float)Math.PI * 2));
					}
					yield return 0;
				}
			}
			RemoveSelf();
		}
		
		public bool Horizontal
		{
			get
			{
				return (Width > Height);
			}
		}
	}
}
