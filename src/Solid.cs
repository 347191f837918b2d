/*
 * Provides the base for moving blocks that carry actors standing on them and push actors they
 * overlap, plus helpers for building nine-slice tilemaps. Movement adds fractional amounts to a
 * sub-pixel remainder and applies whole-pixel steps, first horizontally and then vertically. The
 * MoveCollide variants also back off from other solids. LevelTiles builds a static solid grid from
 * level XML, autotiles it with a fixed seed and adds light entities for listed tile IDs once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Monocle;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TowerFall
{
	public abstract class Solid : LevelEntity
	{
		/// <summary>
		/// Set to the moving solid at the start of each Move or MoveCollide call, and shared by
		/// every solid.
		/// </summary>
		public static Solid mover;

		/// <summary>
		/// Shared by all solids and rebuilt during each move, so its contents are valid only inside
		/// one call.
		/// </summary>
		private static HashSet<Actor> riding = new HashSet<Actor>();

		/// <summary>
		/// Holds the sub-pixel remainder. For example, moving by 0.6 gives a counter of 0.6, which
		/// rounds to 1; the solid steps 1 and keeps -0.4.
		/// </summary>
		private Vector2 counter;

		public Solid(Vector2 position, int width, int height, bool wrap = false) : base(position)
		{
			Tag(GameTags.Solid);
			this.Depth = -150;
			if (wrap)
			{
				this.ScreenWrap = true;
				this.Collider = new WrapHitbox(width, height, 0, 0);
			}
			else
			{
				this.Collider = new Hitbox(width, height, 0, 0);
			}
		}

		/// <summary>
		/// This constructor leaves Collider unset, so the subclass has to assign one, as LevelTiles
		/// does with its Grid.
		/// </summary>
		public Solid()
		{
			Tag(GameTags.Solid);
			this.Depth = -150;
		}

		public Player GetPlayerRiding()
		{
			foreach (Player entity in this.Scene[GameTags.Player])
			{
				if (entity.IsRiding(this))
				{
					return entity;
				}
			}
			return null;
		}

		public bool IsPlayerRiding()
		{
			foreach (Player entity in this.Scene[GameTags.Player])
			{
				if (entity.IsRiding(this))
				{
					return true;
				}
			}
			return false;
		}

		public void ReleaseArrows()
		{
			foreach (Arrow entity in this.Level[GameTags.Arrow])
			{
				if (entity.StuckTo == this)
				{
					entity.EnterFallMode(false, false, true);
				}
			}
		}

		public bool CanAppear
		{
			get
			{
				return !this.CollideCheck(GameTags.Player)
					&& !this.CollideCheck(GameTags.Arrow)
					&& !this.CollideCheck(GameTags.Enemy);
			}
		}
		
		/* MOVE */

		public void Move(Vector2 moveAmount)
		{
			Solid.mover = this;
			counter += moveAmount;
			int moveH = (int)System.Math.Round((double)counter.X);
			int moveV = (int)System.Math.Round((double)counter.Y);
			// Riders are collected before the solid moves, since moving it changes what IsRiding
			// reports.
			if (moveH != 0 || moveV != 0)
			{
				riding.Clear();
				foreach (Actor entity in this.Scene[GameTags.Actor])
				{
					if (entity.IsRiding(this))
					{
						riding.Add(entity);
					}
				}
				// Making the solid non-collidable while actors are moved keeps it from blocking
				// them itself; it is set back at 583.
				Collidable = false;
				if (moveH != 0)
				{
					counter.X -= (int)moveH;
					X += (int)moveH;
					if (moveH > 0)
					{
						foreach (Actor entity2 in this.Scene[GameTags.Actor])
						{
							// Overlapping pushable actors are placed flush with the leading edge,
							// and a squish callback is passed. Riders that aren't overlapped move
							// by the same step.
							if (entity2.Pushable && CollideCheck(entity2))
							{
								entity2.MoveExactH((int)(this.Right - entity2.Left), entity2.OnSquishRight);
							}
							else if (riding.Contains(entity2))
							{
								entity2.MoveExactH(moveH);
							}
						}
					}
					else
					{
						foreach (Actor entity2 in this.Scene[GameTags.Actor])
						{
							if (entity2.Pushable && CollideCheck(entity2))
							{
								entity2.MoveExactH((int)(this.Left - entity2.Right), entity2.OnSquishLeft);
							}
							else if (riding.Contains(entity2))
							{
								entity2.MoveExactH(moveH);
							}
						}
					}
				}
				// Vertical movement runs after horizontal movement, so a diagonal move pushes in
				// two separate stages.
				if (moveV != 0)
				{
					counter.Y -= (int)moveV;
					Y += (int)moveV;
					if (moveV > 0)
					{
						foreach (Actor entity2 in this.Scene[GameTags.Actor])
						{
							if (entity2.Pushable && CollideCheck(entity2))
							{
								entity2.MoveExactV((int)(this.Bottom - entity2.Top), entity2.OnSquishDown);
							}
							else if (riding.Contains(entity2))
							{
								entity2.MoveExactV(moveV);
							}
						}
					}
					else
					{
						foreach (Actor entity2 in this.Scene[GameTags.Actor])
						{
							if (entity2.Pushable && CollideCheck(entity2))
							{
								entity2.MoveExactV((int)(this.Top - entity2.Bottom), entity2.OnSquishUp);
							}
							else if (riding.Contains(entity2))
							{
								entity2.MoveExactV(moveV);
							}
						}
					}
				}
				Collidable = true;
			}
		}
		
		public void MoveTo(Vector2 target)
		{
			// Subtracting position plus remainder prevents the leftover from being counted twice.
			// For example, with Position 10, counter 0.4 and target 12, the call is Move(1.6); the
			// counter becomes 2.0, and the solid moves 2.
			this.Move(target - (this.Position + this.counter));
		}
		
		public void MoveTowards(Vector2 target, float maxAmount)
		{
			this.MoveTo(Calc.Approach(this.Position + this.counter, target, maxAmount));
		}
		
		/* MOVE COLLIDE */

		public void MoveCollide(Vector2 moveAmount, Action<Solid> onCollideH = null, Action<Solid> onCollideV = null)
		{
			Solid.mover = this;
			counter += moveAmount;
			int moveH = (int)System.Math.Round((double)counter.X);
			int moveV = (int)System.Math.Round((double)counter.Y);
			if (moveH != 0 || moveV != 0)
			{
				// An upward move doesn't need riders, because the upward branch pushes whatever it
				// overlaps.
				if (moveH != 0 || moveV > 0)
				{
					riding.Clear();
					foreach (Actor entity in this.Scene[GameTags.Actor])
					{
						if (entity.IsRiding(this))
						{
							riding.Add(entity);
						}
					}
				}
				Collidable = false;
				{
					{
						{
							if (moveH != 0)
							{
								counter.X -= (int)moveH;
								X += (int)moveH;
								int value = moveH;
								int mult = Math.Sign(value);
								Solid collide = null;
								Solid hit;
								// The solid backs off one pixel at a time while it overlaps any
								// solid, and value ends as the distance actually moved. For
								// example, moving 3 and blocked after 1 backs off twice, leaving
								// value at 1. The last solid hit is reported.
								while (value != 0 && (hit = CollideFirst(GameTags.Solid) as Solid) != null)
								{
									collide = hit;
									X -= mult;
									value -= mult;
								}
								if (collide != null && onCollideH != null)
								{
									onCollideH(collide);
								}
								if (value > 0)
								{
									foreach (Actor item in this.Scene[GameTags.Actor])
									{
										// Unlike Move, riders are checked before overlap here, and
										// Pushable isn't checked.
										if (riding.Contains(item))
										{
											item.MoveExactH(value);
										}
										else if (CollideCheck(item))
										{
											item.MoveExactH((int)(this.Right - item.Left), item.OnSquishRight);
										}
									}
								}
								else if (value < 0)
								{
									foreach (Actor item in this.Scene[GameTags.Actor])
									{
										if (riding.Contains(item))
										{
											item.MoveExactH(value);
										}
										else if (CollideCheck(item))
										{
											item.MoveExactH((int)(this.Left - item.Right), item.OnSquishLeft);
										}
									}
								}
							}
							{
								{
									{
										if (moveV != 0)
										{
											counter.Y -= (int)moveV;
											Y += (int)moveV;
											int value = moveV;
											int mult = Math.Sign(value);
											Solid collide = null;
											Solid hit;
											while (value != 0 && (hit = CollideFirst(GameTags.Solid) as Solid) != null)
											{
												collide = hit;
												Y -= mult;
												value -= mult;
											}
											if (collide != null && onCollideV != null)
											{
												onCollideV(collide);
											}
											if (value > 0)
											{
												foreach (Actor item in this.Scene[GameTags.Actor])
												{
													if (riding.Contains(item))
													{
														item.MoveExactV(value);
													}
													else if (CollideCheck(item))
													{
														item.MoveExactV((int)(this.Bottom - item.Top), item.OnSquishDown);
													}
												}
											}
											else if (value < 0)
											{
												// Moving up carries riders only by pushing them when
												// they overlap.
												foreach (Actor item in this.Scene[GameTags.Actor])
												{
													if (CollideCheck(item))
													{
														item.MoveExactV((int)(this.Top - item.Bottom), item.OnSquishUp);
													}
												}
											}
										}
										Collidable = true;
									}
								}
							}
						}
					}
				}
			}
		}
		
		public void MoveCollideTo(Vector2 target, Action<Solid> onCollideH = null, Action<Solid> onCollideV = null)
		{
			this.MoveCollide(target - (this.Position + this.counter), onCollideH, onCollideV);
		}
		
		public void MoveCollideTowards(Vector2 target, float maxAmount, Action<Solid> onCollideH = null, Action<Solid> onCollideV = null)
		{
			this.MoveCollideTo(Calc.Approach(this.Position + this.counter, target, maxAmount), onCollideH, onCollideV);
		}
		
		/* TILES */

		public static Tilemap TileRect(Subtexture tileset, int width, int height)
		{
			// Closes the tiling that TileRectContinue leaves open, so callers who need to draw
			// more call TileRectContinue directly.
			Tilemap result = TileRectContinue(tileset, width, height);
			result.EndTiling();
			return result;
		}

		public static Tilemap TileRectContinue(Subtexture tileset, int width, int height)
		{
			Tilemap tilemap = new Tilemap(width, height);
			// Uses 10px tiles in a 3x3 layout: 0–2 for the top, 3–5 for the middle and 6–8 for the
			// bottom. For example, at 30x20 the corners sit at x 0/20 and y 0/10, one top and one
			// bottom edge tile sit at x 10, and the side and fill loops draw nothing.
			tilemap.SetTileset(tileset, 10, 10);
			tilemap.BeginTiling(BlendState.AlphaBlend);
			tilemap.DrawTile(0, 0, 0);
			tilemap.DrawTile(2, width - 10, 0);
			tilemap.DrawTile(6, 0, height - 10);
			tilemap.DrawTile(8, width - 10, height - 10);
			int x;
			for (x = 10; x < width - 10; x += 10)
			{
				tilemap.DrawTile(1, x, 0);
				tilemap.DrawTile(7, x, height - 10);
			}
			int y;
			for (y = 10; y < height - 10; y += 10)
			{
				tilemap.DrawTile(3, 0, y);
				tilemap.DrawTile(5, width - 10, y);
			}
			for (x = 10; x < width - 10; x += 10)
			{
				for (y = 10; y < height - 10; y += 10)
				{
					tilemap.DrawTile(4, x, y);
				}
			}
			return tilemap;
		}

		public static Tilemap TilePlat(Subtexture tileset, int width)
		{
			// A single-row platform with tile 0 on the left, tile 2 on the right and tile 1 in
			// between.
			Tilemap tilemap = new Tilemap(width, 10);
			tilemap.SetTileset(tileset, 10, 10);
			tilemap.BeginTiling(BlendState.AlphaBlend);
			tilemap.DrawTile(0, 0, 0);
			tilemap.DrawTile(2, width - 10, 0);
			for (int x = 10; x < width - 10; x += 10)
			{
				tilemap.DrawTile(1, x, 0);
			}
			tilemap.EndTiling();
			return tilemap;
		}
	}

	/// <summary>
	/// A static solid grid of 10px cells read from the level's Solids bit data. Optional SolidTiles
	/// CSV values replace autotile choices, and -1 keeps the autotile choice.
	/// </summary>
	public class LevelTiles : Solid
	{
		private Grid grid;
		private bool[,] bitData;
		private int[,] overwriteData;
		private Tilemap tilemap;
		private bool first = true;

		public LevelTiles(System.Xml.XmlDocument xml) : base()
		{
			Depth = -150;
			Active = false;
			bitData = Calc.GetBitData(xml["level"]["Solids"].InnerText);
			
			if (xml["level"]["SolidTiles"] != null)
				overwriteData = Calc.ReadCSVIntGrid(xml["level"]["SolidTiles"].InnerText);
			else
				overwriteData = new int[0,0];

			Collider = grid = new Grid(10, 10, bitData);
		}

		public override void Added()
		{
			base.Added();
			HandleGraphicsReset();
		}

		public override void HandleGraphicsReset()
		{
			base.HandleGraphicsReset();
			// The 320x240 tilemap is created once. Later graphics resets clear its canvas and
			// redraw into it.
			if (tilemap == null)
			{
				tilemap = new Tilemap(320, 240);
				Add(tilemap);
			}
			else
			{
				tilemap.Canvas.Clear();
			}
			LoadTiles(tilemap);
		}

		public void LoadTiles(Tilemap tilemap)
		{
			TowerTheme theme = Level.Session.MatchSettings.LevelSystem.Theme;
			// Seeding with LoadSeed makes autotile random picks the same on every redraw, and
			// PopRandom restores the previous generator.
			Monocle.Calc.PushRandom(Level.LoadSeed);
			tilemap.SetTileset(theme.Tileset, 10, 10);
			tilemap.BeginTiling(BlendState.Opaque);
			var tileData = Tiler.Tile(bitData, theme.AutotileData, tilemap, 10, 10, true);
			for (int x = 0; x < overwriteData.GetLength(0); x++)
			{
				for (int y = 0; y < overwriteData.GetLength(1); y++)
				{
					if (overwriteData[x, y] != -1)
					{
						tilemap.DrawTile(overwriteData[x, y], x * 10, y * 10);
						// Overrides are written into tileData as well, so the lights match the
						// tiles that were drawn.
						tileData[x, y] = overwriteData[x, y];
					}
				}
			}
			tilemap.EndTiling();
			Monocle.Calc.PopRandom();
			// Lights are added only on the first load, so a graphics reset doesn't create
			// duplicate light entities.
			if (first)
			{
				LevelTiles.AddTileIDLights(Level, theme.AutotileData.TileLightDatas, tileData);
				first = false;
			}
		}
		
		public void LoadTilesSquare(Tilemap tilemap, int x, int y, int width, int height)
		{
			// Works on a clone so bitData isn't changed. The given cell rectangle is forced solid,
			// and it must lie inside the grid.
			bool[,] gridClone = (bool[,])bitData.Clone();
			for (int gx = x; gx < x + width; gx++)
			{
				for (int gy = y; gy < y + height; gy++)
				{
					gridClone[gx, gy] = true;
				}
			}
			Monocle.Calc.PushRandom(Level.LoadSeed);
			TowerTheme theme = Level.Session.MatchSettings.LevelSystem.Theme;
			tilemap.SetTileset(theme.Tileset, 10, 10);
			// The negative offset draws cell (x, y) at the tilemap origin.
			tilemap.BeginTiling(BlendState.AlphaBlend, -x * 10, -y * 10);
			Tiler.Tile(gridClone, theme.AutotileData, tilemap, 10, 10, true);
			tilemap.EndTiling();
			Monocle.Calc.PopRandom();
		}

		public bool BlocksTopAndBottomLava
		{
			get
			{
				return grid.CheckRow(1) && grid.CheckRow(grid.CellsY - 2);
			}
		}

		public static void AddTileIDLights(Scene scene, TileLightData[] lightDatas, int[,] tileData)
		{
			foreach (var lightData in lightDatas)
			{
				for (int x = 0; x < tileData.GetLength(0); x++)
				{
					for (int y = 0; y < tileData.GetLength(1); y++)
					{
						if (lightData.Tiles.Contains(tileData[x, y]))
						{
							// Creates one inactive, invisible wrapping light per matching tile,
							// centered in its cell. A tile listed in several light datas gets
							// several lights.
							LevelEntity lightSource = new LevelEntity();
							lightSource.Active = lightSource.Visible = false;
							lightSource.ScreenWrap = true;
							lightSource.Tag(GameTags.LightSource);
							lightSource.Position = new Vector2(x * 10 + 5, y * 10 + 5);
							lightSource.LightRadius = lightData.Radius;
							lightSource.LightColor = Calc.Invert(lightData.Color);
							scene.Add<LevelEntity>(lightSource);
						}
					}
				}
			}
		}
	}
}
