/*
 * Serves as the base for collectible pickups. The constructor eases the pickup from its spawn
 * point to its target, ramps its glow, calls FinishUnpack at the end and makes it collidable after
 * a short delay. CreatePickup maps each Pickups value to a subclass and records the type.
 * CreatePickupHUD reuses it for a display copy on layer 3, where Update skips sinking, the timeout
 * and sparkles. Subclasses hook FinishUnpack, TweenUpdate and DoPlayerCollect. StartTimeout starts
 * a countdown, after which the pickup flashes and removes itself.
 */
using System;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public abstract class Pickup : LevelEntity
	{
		public const int LAST_ARROW_PICKUP = 09;
		
		public const int UNPACK_TIME = 30;
		public const int COLLIDABLE_TIME = 10;
		public const int TIMEOUT_TIME = 240;
		private static readonly Color GlowColor = Calc.HexToColor("FFEB2E");

		public Vector2 DrawOffset { get; private set; }

		private Counter timeoutCounter;
		protected SineWave sine;
		private float glowAlpha;

		public Pickups PickupType { get; private set; }

		public Pickup(Vector2 position, Vector2 targetPosition) : base(position)
		{
			Depth = -160;
			Collidable = false;
			ScreenWrap = true;
			Tag(GameTags.LightSource);
			LightRadius = 60f;
			// Keeps the target at least 6 units below the top edge.
			targetPosition.Y = Math.Max(6, targetPosition.Y);

			var t = Tween.Create(Tween.TweenMode.Oneshot, Ease.BackOut, 30, true);
			// Setting OnStart as well places the pickup and sets its glow on the tween's first
			// step, not one step late.
			t.OnStart = t.OnUpdate = (t2) =>
			{
				TweenUpdate(t2.Eased);
				Position = Vector2.Lerp(position, targetPosition, t2.Eased);
			};
			t.OnComplete = FinishUnpack;
			Add(t);

			// Pickups cannot be collected during the first COLLIDABLE_TIME of the unpack.
			Alarm.Set(this, COLLIDABLE_TIME, () =>
			{
				Collidable = true;
			}, Alarm.AlarmMode.Oneshot);

			Add(sine = new SineWave(120, 0));
		}

		public static Pickup CreatePickup(Vector2 position, Vector2 targetPosition, Pickups type, int playerIndex)
		{
			Pickup result;
			switch(type)
			{
				case Pickups.Bomb: result = new BombPickup(position, targetPosition, playerIndex); break;
				case Pickups.SpaceOrb: result = new OrbPickup(position, targetPosition, OrbPickup.OrbTypes.Space); break;
				case Pickups.LavaOrb: result = new OrbPickup(position, targetPosition, OrbPickup.OrbTypes.Lava); break;
				case Pickups.TimeOrb: result = new OrbPickup(position, targetPosition, OrbPickup.OrbTypes.Time); break;
				case Pickups.DarkOrb: result = new OrbPickup(position, targetPosition, OrbPickup.OrbTypes.Dark); break;
				case Pickups.ChaosOrb: result = new OrbPickup(position, targetPosition, OrbPickup.OrbTypes.Chaos); break;
				case Pickups.Shield: result = new ShieldPickup(position, targetPosition); break;
				case Pickups.Wings: result = new WingsPickup(position, targetPosition); break;
				case Pickups.SpeedBoots: result = new SpeedBootsPickup(position, targetPosition); break;
				case Pickups.Mirror: result = new MirrorPickup(position, targetPosition); break;
				case Pickups.Arrows: result = new ArrowTypePickup(position, targetPosition, ArrowTypes.Normal); break;
				case Pickups.BombArrows: result = new ArrowTypePickup(position, targetPosition, ArrowTypes.Bomb); break;
				case Pickups.SuperBombArrows: result = new ArrowTypePickup(position, targetPosition, ArrowTypes.SuperBomb); break;
				case Pickups.LaserArrows: result = new ArrowTypePickup(position, targetPosition, ArrowTypes.Laser); break;
				case Pickups.BrambleArrows: result = new ArrowTypePickup(position, targetPosition, ArrowTypes.Bramble); break;
				case Pickups.DrillArrows: result = new ArrowTypePickup(position, targetPosition, ArrowTypes.Drill); break;
				case Pickups.BoltArrows: result = new ArrowTypePickup(position, targetPosition, ArrowTypes.Bolt); break;
				case Pickups.FeatherArrows: result = new ArrowTypePickup(position, targetPosition, ArrowTypes.Feather); break;
				case Pickups.TriggerArrows: result = new ArrowTypePickup(position, targetPosition, ArrowTypes.Trigger); break;
				case Pickups.PrismArrows: result = new ArrowTypePickup(position, targetPosition, ArrowTypes.Prism); break;
				default: throw new Exception("Pickup type not registered!");
			}
			// Set after construction, so the subclass constructors do not see it.
			result.PickupType = type;
			return result;
		}

		public static Pickup CreatePickupHUD(Vector2 position, Vector2 targetPosition, Pickups type)
		{
			// -1 stands for no player owner; only the bomb case uses the index.
			var p = CreatePickup(position, targetPosition, type, -1);
			p.LayerIndex = 3;
			p.ScreenWrap = false;
			p.Depth = -10200;
			p.LightVisible = false;
			return p;
		}

		/// <summary>
		/// Steps the target up by 8 at most four times (32 in all), each time checking a 4x8 box
		/// that reaches 4 to 12 units above the current point. It stops at the first box that
		/// touches a solid, so a ceiling 10 units up leaves the position unchanged.
		/// </summary>
		public static Vector2 GetTargetPositionFromChest(Level level, Vector2 position)
		{
			var pos = position;
			for (int i = 0; i < 4; i++)
			{
				var x = new Rectangle((int)pos.X - 2, (int)pos.Y - 8 - 4, 4, 8);
				if (!level.CollideCheck(x, GameTags.Solid))
					pos -= Vector2.UnitY * 8;
				else
					break;
			}
			return pos;
		}

		public override void Update()
		{
			// Computed before base.Update so that components and DrawGlow use this tick's bob.
			DrawOffset = new Vector2(3f * sine.Value, 3f * sine.ValueOverTwo);
			base.Update();

			if (LayerIndex != 3)
			{
				// A pickup stuck inside a solid sinks 0.5 per tick, scaled by the time multiplier,
				// until it is free.
				if (Scene.CollideCheck(Position, GameTags.Solid))
					Y += 0.5f * Engine.TimeMult;

				// The counter stays null until StartTimeout. Because the block runs only while the
				// counter is running, the flash starts once, on the tick it expires.
				if (timeoutCounter != null && timeoutCounter)
				{
					timeoutCounter.Update();
					if (!timeoutCounter)
						Flash(60, RemoveSelf);
				}

				// Emits one sparkle every 5 ticks, and only once the pickup is collectable.
				if (Collidable && Scene.OnInterval(5))
					Level.ParticlesFG.Emit(Particles.PickupSparkle, 1, Position, Vector2.One * 8);
			}
		}

		protected void DrawGlow()
		{
			Draw.TextureCentered(TFGame.Atlas["pickups/glow"], Position + DrawOffset, GlowColor * 0.3f * glowAlpha);
		}

		protected void DrawGlowRed()
		{
			// Unlike DrawGlow, this ignores DrawOffset and draws at the bare position.
			Draw.TextureCentered(TFGame.Atlas["pickups/glow"], Position, Color.Red * 0.5f * glowAlpha);
		}

		protected void DoCollectStats(int playerIndex)
		{
			// Global
			SaveData.Instance.Stats.TreasuresTaken++;

			// Match
			ref MatchStats matchStats = ref Level.Session.MatchStats[playerIndex];
			// The ref makes the increment change the session's stored entry. The index must be a
			// real player slot, so the -1 used by HUD pickups would be out of range here.
			matchStats.TreasuresTaken++;
		}

		public virtual void FinishUnpack(Tween t)
		{
		}

		public virtual void TweenUpdate(float t)
		{
			// The glow follows eased progress, so the BackOut overshoot briefly pushes it above 1.
			glowAlpha = t;
		}

		public virtual void DoPlayerCollect(Player player)
		{
		}

		public void StartTimeout()
		{
			// Restarting replaces any running countdown with a full TIMEOUT_TIME.
			timeoutCounter = new Counter(TIMEOUT_TIME);
		}
	}
}
