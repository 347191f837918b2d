/*
 * Grows a patch of thorns outward from a point, one piece per coroutine step, onto spots that
 * touch solid ground, and keeps each piece for a fixed time before it shrinks away. CreateBrambles
 * runs a breadth-first fill through TrySpread and CanSpreadTo, takes instances from a shared
 * static cache through Create, and gives every piece of the patch one shared list so the patch
 * plays a single disappear sound. Each piece grows in when its delay alarm fires, hurts players,
 * passes fire to its neighbours and goes back to the cache when removed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class Brambles : Actor
	{
		public const int BRAMBLE_LIFE = 600;
		private const int HALF_SIZE = 4;
		private const int WIGGLE = 4;

		/// <summary>
		/// Probe order for TrySpread: the exact target first, then the target nudged by HALF_SIZE
		/// along each axis. The first point that passes is used.
		/// </summary>
		private static readonly Vector2[] Checks = new Vector2[]
		{
			Vector2.Zero,
			Vector2.UnitX * HALF_SIZE,
			Vector2.UnitX * -HALF_SIZE,
			Vector2.UnitY * HALF_SIZE,
			Vector2.UnitY * -HALF_SIZE
		};

		private static int nextID = 0;
		private static Stack<Brambles> cached = new Stack<Brambles>();

		private List<Brambles> brothers;
		private FlashingImage image;
		private Solid riding;
		private bool soundPlayed;
		private WrapHitbox hitbox;
		private Alarm delayAlarm;
		private Alarm deathAlarm;
		private bool tweenedOut;


		/// <summary>
		/// Breadth-first fill: each point is dequeued together with its remaining spread, and a
		/// point already placed is skipped. Delay example with spread 3: the first piece (spr 3,
		/// step 0) gets 8, and a next-ring piece made on step 1 (spr 2) gets 8 + 2 - 1 = 9.
		/// Subtracting iterationDelay cancels the steps already waited, so each ring grows about 2
		/// ticks after the ring before it.
		/// </summary>
		public static IEnumerator CreateBrambles(Level level, Vector2 at, int ownerIndex, Action onComplete, int spread = 3)
		{
			Queue<Vector2> toCheck = new Queue<Vector2>();
			Queue<int> spreads = new Queue<int>();
			int id = nextID++;
			toCheck.Enqueue(at);
			spreads.Enqueue(spread);

			List<Brambles> brambs = new List<Brambles>();
			List<Vector2> placed = new List<Vector2>();
			Vector2 to;
			int spr;
			Brambles b;
			int iterationDelay = 0;

			while (toCheck.Count > 0)
			{
				to = toCheck.Dequeue();
				spr = spreads.Dequeue();

				if (placed.Contains(to))
					continue;
				
				b = Create(id, to, ownerIndex, 8 + (spread - spr) * 2 - iterationDelay);
				// Inner rings keep more spread, so they get a larger Depth than outer rings.
				b.Depth += spr;
				brambs.Add(b);
				level.Add(b);

				placed.Add(to);

				// A piece with no spread left adds no neighbours, so the fill stops after spread
				// rings.
				if (spr > 0)
				{
					TrySpread(level, toCheck, spreads, to - Vector2.UnitX * 8, spr);
					TrySpread(level, toCheck, spreads, to + Vector2.UnitX * 8, spr);
					TrySpread(level, toCheck, spreads, to - Vector2.UnitY * 8, spr);
					TrySpread(level, toCheck, spreads, to + Vector2.UnitY * 8, spr);
				}

				iterationDelay ++;
				yield return null;
			}


			if (placed.Count > 0)
				Sounds.pu_brambleGrow.Play(at.X);
			// Brothers are set only once the whole patch exists, so every piece shares one list.
			foreach (Brambles brambA in brambs)
				brambA.SetBrothers(brambs);

			toCheck.Clear();
			spreads.Clear();
			placed.Clear();

			if (onComplete != null)
				onComplete();
		}

		/// <summary>
		/// Enqueues at most one point per neighbour direction, with spread reduced by one. If no
		/// probe passes, that direction is dropped.
		/// </summary>
		private static void TrySpread(Level level, Queue<Vector2> toCheck, Queue<int> spreads, Vector2 to, int spread)
		{
			for (int i = 0; i < Checks.Length; i++)
			{
				if (CanSpreadTo(level, to + Checks[i]))
				{
					toCheck.Enqueue(to + Checks[i]);
					spreads.Enqueue(spread - 1);
					return;
				}
			}
		}

		/// <summary>
		/// Passes when at least one, but not all four, of the wrapped points HALF_SIZE away
		/// horizontally and vertically is inside a solid. The early returns are shortcuts. For
		/// example, solids left, right and at +Y give 3 and pass, while all four give 4 and fail.
		/// </summary>
		private static bool CanSpreadTo(Level level, Vector2 to)
		{
			int hits = 0;
			if (level.CollideCheck(WrapMath.ApplyWrap(to + Vector2.UnitX * HALF_SIZE), GameTags.Solid))
				hits ++;
			if (level.CollideCheck(WrapMath.ApplyWrap(to - Vector2.UnitX * HALF_SIZE), GameTags.Solid))
				hits ++;
			if (hits == 1)
				return true;

			if (level.CollideCheck(WrapMath.ApplyWrap(to + Vector2.UnitY * HALF_SIZE), GameTags.Solid))
				hits ++;
			if (hits == 2)
				return true;

			if (level.CollideCheck(WrapMath.ApplyWrap(to - Vector2.UnitY * HALF_SIZE), GameTags.Solid))
				hits ++;

			return hits > 0 && hits < 4;
		}

		/// <summary>
		/// The delay is raised to at least 1, because late pieces of a big patch can compute zero
		/// or less.
		/// </summary>
		public static Brambles Create(int id, Vector2 position, int ownerIndex, int delay)
		{
			Brambles brambles;
			if (cached.Count > 0)
				brambles = cached.Pop();
			else
				brambles = new Brambles();
			brambles.Init(id, position, ownerIndex, Math.Max(delay, 1));
			return brambles;
		}

		public static Brambles CreateObstacle(Vector2 position)
		{
			Brambles brambles;
			if (cached.Count > 0)
				brambles = cached.Pop();
			else
				brambles = new Brambles();
			brambles.InitObstacle(position);
			return brambles;
		}

		/// <summary>
		/// Owner -1 (obstacles) uses the second team colour pair. Team matches colour by team, and
		/// other matches colour by the owner's character.
		/// </summary>
		public static void GetBrambleColors(Session session, int ownerIndex, out Color colorA, out Color colorB)
		{
			if (ownerIndex == -1)
			{
				colorA = Player.TeamColors[1];
				colorB = Player.TeamDarkColors[1];
				return;
			}

			if (session.MatchSettings.TeamMode)
			{
				Allegiance team = session.MatchSettings.Teams[ownerIndex];
				colorA = Player.TeamColors[(int)team];
				colorB = Player.TeamDarkColors[(int)team];
				return;
			}

			int character = TFGame.Characters[ownerIndex];
			colorA = Player.LightColors[character];
			colorB = Player.Colors[character];
		}

		public int ID
		{
			get ;
			private set ;
		}

		public FireControl Fire
		{
			get ;
			private set ;
		}

		public int OwnerIndex
		{
			get ;
			private set ;
		}


		private Brambles()
			: base(Vector2.Zero)
		{
			Depth = -120;
			Tag(GameTags.Brambles, GameTags.PlayerCollider, GameTags.ExplosionCollider);

			ScreenWrap = true;
			Pushable = false;

			Fire = new FireControl(true, Vector2.Zero, Vector2.One * 5, 30);
			Fire.Interval = 3;
			Fire.OnFinish = RemoveSelf;
			Add(Fire);

			Collider = hitbox = new WrapHitbox(8, 8, -4, -4);
			ExplosionCheckOffsets = new Vector2[]
			{
				Collider.TopCenter,
				Collider.BottomCenter,
				Collider.CenterLeft,
				Collider.CenterRight
			};
		
			image = new FlashingImage(TFGame.Atlas["brambles"]);
			image.CenterOrigin();
			Add(image);

			Add(delayAlarm = Alarm.Create(Alarm.AlarmMode.Persist, TweenIn, 1));
			Add(deathAlarm = Alarm.Create(Alarm.AlarmMode.Persist, TweenOut, 1));
		}
			
		private void Init(int id, Vector2 position, int ownerIndex, int delay)
		{
			Position = position;
			OwnerIndex = ownerIndex;
			ID = id;
			
			// Death comes BRAMBLE_LIFE after the grow-in starts.
			delayAlarm.Start(delay);
			deathAlarm.Start(delay + BRAMBLE_LIFE);

			image.Rotation = Calc.NextAngle(Calc.Random);
			image.Scale = Vector2.Zero;
			// The reset is needed because instances are reused from the cache.
			Visible = Collidable = false;
			soundPlayed = false;
			tweenedOut = false;

			Fire.Cancel();
			riding = null;
		}

		private void InitObstacle(Vector2 position)
		{
			Position = position;
			OwnerIndex = -1;
			ID = -1;

			delayAlarm.Stop();
			deathAlarm.Stop();

			image.Rotation = Calc.NextAngle(Calc.Random);
			image.Scale = Vector2.One;
			Visible = Collidable = true;
			soundPlayed = false;
			tweenedOut = false;

			Fire.Cancel();
			riding = null;
		}
			
		public override void Added()
		{
			base.Added();
			// The solid overlapped when added becomes the one this piece rides, and its moves
			// carry the piece.
			riding = CollideFirst(GameTags.Solid) as Solid;
			Color colorA;
			Color colorB;
			GetBrambleColors(Level.Session, OwnerIndex, out colorA, out colorB);
			image.StartFlashing(4, colorA, colorB);

			// Overlapping pieces with a different ID, from other patches or obstacles, shrink away
			// silently.
			CollideDo(GameTags.Brambles, OtherBrambleCheck);
		}

		private void OtherBrambleCheck(Entity e)
		{
			Brambles other = e as Brambles;
			if (other.ID != ID)
				other.TweenOutNoSound();
		}

		/// <summary>
		/// The instance goes back to the cache with its tweens and references cleared.
		/// </summary>
		public override void Removed()
		{
			base.Removed();
			Remove<Tween>();
			brothers = null;
			riding = null;
			cached.Push(this);
		}

		private void SetBrothers(List<Brambles> brothers)
		{
			this.brothers = brothers;
		}

		/// <summary>
		/// The piece shows at once but is collidable only after the 20-tick grow, so only
		/// full-grown thorns hurt.
		/// </summary>
		private void TweenIn()
		{
			Visible = true;

			float startAngle = image.Rotation;
			Tween t = Tween.Create(Tween.TweenMode.Oneshot, Ease.BackOut, 20, true);
			t.OnUpdate = delegate(Tween tw)
			{
				image.Rotation = MathHelper.Lerp(startAngle, startAngle + 40, tw.Eased);
				image.Scale = Vector2.One * tw.Eased;
				if (tw.Eased > 0.1f && tw.Eased < 0.8f)
					Level.ParticlesBG.Emit(Particles.BramblesGrow, Position);
			};
			t.OnComplete = delegate(Tween tw)
			{
				Collidable = true;
			};
			Add(t);
		}

		/// <summary>
		/// Repeat calls do nothing. Any running tween, such as a grow-in, is removed first.
		/// </summary>
		public void TweenOutNoSound()
		{
			if (tweenedOut)
				return;
			Remove<Tween>();
			tweenedOut = true;
			Collidable = false;

			float startAngle = image.Rotation;
			Tween t = Tween.Create(Tween.TweenMode.Oneshot, Ease.BackIn, 20, true);
			t.OnUpdate = delegate(Tween tw)
			{
				image.Rotation = MathHelper.Lerp(startAngle, startAngle + 40, tw.Eased);
				image.Scale = Vector2.One * (1 - tw.Eased);
				if (tw.Eased > 0.1f && tw.Eased < 0.8f)
					Level.ParticlesBG.Emit(Particles.BramblesGrow, Position);
			};
			t.OnComplete = delegate(Tween tw)
			{
				RemoveSelf();
			};
			Add(t);
		}

		public void TweenOut()
		{
			if (tweenedOut)
				return;
			
			// tweenedOut is set before the check. Only the first piece of a patch to get here sets
			// soundPlayed, so a patch that expires together plays one sound.
			TweenOutNoSound();

			bool anyoneMakingNoise = false;
			foreach (Brambles bh in brothers)
				if (bh.soundPlayed)
				{
					anyoneMakingNoise = true;
					break;
				}

			if (!anyoneMakingNoise)
			{
				soundPlayed = true;
				Sounds.pu_brambleDisappear.Play(X);
			}
		}

		public override void OnExplode(Explosion explosion, Vector2 normal)
		{
			RemoveSelf();
		}

		public override void OnExplodePush(Explosion explosion, Vector2 normal)
		{
			Fire.Start();
		}

		public override void Update()
		{
			// While it burns, the hitbox is doubled to 16x16 about its centre, so pieces 8 pixels
			// away overlap it and catch fire. The box is then restored.
			if (Fire.JustPassed(15))
			{
				hitbox.Width *= 2;
				hitbox.Height *= 2;
				hitbox.CenterOrigin();
				foreach (Brambles b in Scene[GameTags.Brambles])
					if (CollideCheck(b))
						b.Fire.Start();
				hitbox.Width /= 2;
				hitbox.Height /= 2;
				hitbox.CenterOrigin();
			}
			base.Update();

			// Every fourth interval the piece re-tests its own spot and removes itself if it
			// touches no solid or is enclosed on all four sides.
			if (Level.OnInterval(4) && !CanSpreadTo(Level, Position))
				RemoveSelf();
		}

		public override void DoWrapRender()
		{
			image.DrawOutline(1);
			base.DoWrapRender();
		}

		public override void OnPlayerCollide(Player player)
		{
			if (Level.Session.CanHurtPlayer(OwnerIndex, player.PlayerIndex))
				player.Hurt(DeathCause.Brambles, Position, OwnerIndex, Sounds.env_deathSpike);
		}

		public override bool IsRiding(Solid solid)
		{
			return riding == solid;
		}

		public override void MoveExactH(int move, Action<Solid> onCollide = null)
		{
			X += move;
		}

		public override void MoveExactV(int move, Action<Solid> onCollide = null)
		{
			Y += move;
		}

		[Flags]
		private enum Corners
		{
			None = 0,
			BottomLeft = 1,
			BottomRight = 2,
			TopLeft = 4,
			TopRight = 8,
		}
	}
}
