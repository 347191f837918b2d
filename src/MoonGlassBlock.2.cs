/*
 * Breakable glass block that plays a shine sweep when created and shatters on InsideExplode.
 * HandleGraphicsReset builds the normal and white tilemaps that both effects use. AddShine sweeps
 * a scaled shine image along the longer axis, then briefly shows and shrinks the white tilemap.
 * InsideExplode bounces nearby players and corpses and starts ExplodeSequence. That sequence pops
 * the tilemap, emits shatter particles across the block and removes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Monocle;
using System.Xml;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public class MoonGlassBlock : Solid
	{
		private Tilemap tilemap;

		private Tween explodeTween;

		private bool Shining;

		private Tilemap WhiteTilemap;

		public MoonGlassBlock(Vector2 position, int width, int height)
			: base(position, width, height, true)
		{
			this.Tag(GameTags.Moonglass);
			// The tilemaps must exist before AddShine runs, because its completion shows
			// WhiteTilemap.
			this.HandleGraphicsReset();

			if (!this.Shining)
				this.AddShine();
		}

		private void AddShine()
		{
			this.Shining = true;
			var Shine = new Image(TFGame.Atlas["moonGlassShine" + (this.Horizontal ? "H" : "V")]);
			Shine.Scale.X = this.Width / 10f;
			Shine.Scale.Y = this.Height / 10f;
			this.Add(Shine);
			var tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 30, true);
			this.Add(tween);
			tween.OnUpdate = delegate(Tween t)
			{
				if (this.Horizontal)
				{
					// Over 30 frames the shine moves along the long axis by the eased value, and
					// its scale on that axis grows from 0.5 to 1.5.
					Shine.X = 2 + (this.Width - Shine.Width * Shine.Scale.X - 4) * t.Eased;
					Shine.Scale.X = 0.5f + t.Eased;
				}
				else
				{
					Shine.Y = 2 + (this.Height - Shine.Height * Shine.Scale.Y - 4) * t.Eased;
					Shine.Scale.Y = 0.5f + t.Eased;
				}
			};
			tween.OnComplete = delegate(Tween t)
			{
				if (Shine)
					this.Remove(Shine);

				var tween2 = Tween.Create(Tween.TweenMode.Oneshot, Ease.QuadIn, 5, true);
				this.Add(tween2);
				this.WhiteTilemap.Visible = true;
				tween2.OnUpdate = delegate(Tween tw)
				{
					if (this.Horizontal)
						this.WhiteTilemap.Scale.X = 1f - tw.Eased * 0.5f;
					else
						this.WhiteTilemap.Scale.Y = 1f - tw.Eased * 1f;
				};
				tween2.OnComplete = delegate(Tween tw)
				{
					this.Shining = false;
                    this.WhiteTilemap.Visible = false;
				};
			};
		}

		public MoonGlassBlock(XmlElement xml)
			: this(xml.Position(), xml.AttrInt("width"), xml.AttrInt("height"))
		{
		}

		public override void HandleGraphicsReset()
		{
			base.HandleGraphicsReset();
			// Old tilemaps are removed first so that repeated resets don't stack copies.
			if (this.tilemap)
				this.Remove(this.tilemap);
			this.Add(this.tilemap = TileRect(TFGame.Atlas["moonGlassTiles"], (int)this.Width, (int)this.Height));
            // A centre origin makes ExplodeSequence's scale pop grow and shrink about the block's
            // middle.
            this.tilemap.Origin = this.tilemap.HalfSize;
            this.tilemap.Position = this.tilemap.HalfSize;

            if (this.WhiteTilemap)
                this.Remove(this.WhiteTilemap);
            this.Add(this.WhiteTilemap = TileRect(TFGame.Atlas["moonGlassTilesWhite"], (int)this.Width, (int)this.Height));
            // An origin at the full size anchors the white overlay's shrinking to its bottom-right
            // corner.
            this.WhiteTilemap.Origin = this.WhiteTilemap.HalfSize * 2;
            this.WhiteTilemap.Position = this.WhiteTilemap.HalfSize * 2;
            this.WhiteTilemap.Color.A = 0;
            this.WhiteTilemap.Visible = false;
		}

        public void InsideExplode()
        {
            Sounds.env_moonglassShatter.Play(160, 1f);

            // Any unfinished pop tween is dropped before a new sequence starts.
            if (this.explodeTween != null && this.Contains(this.explodeTween))
                this.Remove(this.explodeTween);
            this.Active = true;
            this.Add(new Coroutine(ExplodeSequence()));
                
            Vector2 pos = Position;
            // Shifting the block 2 pixels up finds what rests on top. Shifting 2 left, then a net
            // 2 right via +4, finds what touches each side. The saved Position is restored at the
            // end so the block does not move.
            Y -= 2;
            this.CollideDo(GameTags.Player, BouncePlayerUp);
            this.CollideDo(GameTags.Corpse, BounceCorpseUp);
            Y += 2;
            X -= 2;
            this.CollideDo(GameTags.Player, BouncePlayerLeft);
            X += 4;
            this.CollideDo(GameTags.Player, BouncePlayerRight);
            Position = pos;
        }

        private void BouncePlayerUp(Entity player)
        {
            (player as Player).Bounce(this.Top, false);
        }

        private void BouncePlayerLeft(Entity player)
        {
            (player as Player).Speed.X = -2;
        }

        private void BouncePlayerRight(Entity player)
        {
            (player as Player).Speed.X = 2;
        }

        private void BounceCorpseUp(Entity corpse)
        {
            (corpse as PlayerCorpse).Bounce();
        }

		private IEnumerator<object> ExplodeSequence()
		{
			this.explodeTween = Tween.Create(Tween.TweenMode.Oneshot, Ease.BounceIn, 6, true);
			this.explodeTween.OnUpdate = delegate(Tween t)
			{
				this.tilemap.Scale = Vector2.Lerp(Vector2.One * 1.2f, Vector2.One, t.Eased);
			};
			this.Add(this.explodeTween);
			// Yields 5 to the Coroutine after starting the 6-frame pop tween.
			yield return 5;

			int num = 0;
			// Emits one particle per 10x10 cell and yields after every 10. For example, a 40x30
			// block has 12 cells, so 10 are emitted in one step and 2 in the next.
			for (int x = 0; x < Width; x += 10)
			{
				for (int y = 0; y < Height; y += 10)
				{
					++num;
					this.Level.Particles.Emit(Particles.MoonglassShatter, 1, WrapMath.ApplyWrap(Position + Vector2.One * 5 + new Vector2(x, y)), Vector2.One * 3f, Calc.Random.NextFloat((float)Math.PI * 2f));
					if (num >= 10)
					{
						num = 0;
						yield return 0;
					}
				}
			}

			RemoveSelf();
		}

		/// <summary>
		/// Square blocks count as vertical.
		/// </summary>
		public bool Horizontal
		{
			get
			{
				return this.Width > this.Height;
			}
		}

    }
}
