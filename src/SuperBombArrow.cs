/*
 * Bomb arrow that starts a 50-frame fuse when initialized and sets off a super explosion when the
 * fuse runs out or it touches lava. Dropping the arrow stops the fuse and switches both sprites to
 * a still frame, and only then can it be collected. Catching it while the fuse still runs counts
 * as a defused bomb. The alarm is never added as a component, so Update ticks it by hand.
 */
using System;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public class SuperBombArrow : Arrow
	{
		/// <summary>
		/// Guards Explode so the fuse and lava cannot set off two explosions. Init resets it along
		/// with restarting the fuse, so every Init starts with a live bomb.
		/// </summary>
		private bool canExplode = true;
		private Alarm explodeAlarm;

		private Sprite<int> normalSprite, buriedSprite;

		public SuperBombArrow()
			: base()
		{
			explodeAlarm = Alarm.Create(Alarm.AlarmMode.Persist, Explode, 50, false);
		}

		protected override void Init(LevelEntity owner, Vector2 position, float direction)
		{
			base.Init(owner, position, direction);
			canExplode = true;
			normalSprite.Play(0, true);
			buriedSprite.Play(0, true);
			explodeAlarm.Start();
		}

		public override void Update()
		{
			base.Update();

			if (explodeAlarm.Active)
				explodeAlarm.Update();
		}

		public override void OnPlayerCatch(Player player)
		{
			base.OnPlayerCatch(player);

			// A catch while the fuse is still running and the arrow is not in flight counts toward
			// the catcher's BombsDefused stat. This check runs after the base catch handling.
			if (explodeAlarm.Active && State != ArrowStates.Shooting)
				Level.Session.MatchStats[player.PlayerIndex].BombsDefused++;
		}

		protected override void CreateGraphics()
		{
			normalSprite = new Sprite<int>(TFGame.Atlas["arrows/superBombArrow"], 15, 6);
			normalSprite.Add(0, 0.1f, 0, 1, 2);
			normalSprite.Add(1, 2);
			normalSprite.Origin = new Vector2(13, 3);

			buriedSprite = new Sprite<int>(TFGame.Atlas["arrows/superBombArrowBuried"], 15, 6);
			buriedSprite.Add(0, 0.1f, 0, 1, 2);
			buriedSprite.Add(1, 2);
			buriedSprite.Origin = new Vector2(13, 3);

			Graphics = new Monocle.Image[]
			{
				normalSprite,
				buriedSprite
			};
			Add(Graphics);
		}

		protected override void InitGraphics()
		{
			normalSprite.Visible = true;
			buriedSprite.Visible = false;
		}

		protected override void SwapToBuriedGraphics()
		{
			normalSprite.Visible = false;
			buriedSprite.Visible = true;
		}

		protected override void SwapToUnburiedGraphics()
		{
			normalSprite.Visible = true;
			buriedSprite.Visible = false;
		}

		public override void HitLava()
		{
			Explode();
		}

		void Explode()
		{
			if (canExplode)
			{
				canExplode = false;

				bool exploded = State == ArrowStates.Buried
					&& BuriedIn.Entity is PlayerCorpse
					&& !Level.Session.MatchSettings.IsFriendly((BuriedIn.Entity as PlayerCorpse).PlayerIndex, PlayerIndex);
				// Explode 10 units behind the arrow's facing, floored to whole pixels. If
				// SpawnSuper reports failure there, it retries at the arrow's exact position.
				Vector2 spawn = Calc.Floor(Position + Calc.AngleToVector(Direction + (float)Math.PI, 10f));

				if (!Explosion.SpawnSuper(Level, spawn, PlayerIndex, exploded))
					Explosion.SpawnSuper(Level, Position, PlayerIndex, exploded);

				RemoveSelf();
				Sounds.pu_superBombExplode.Play(X);
			}
		}

		public override void Drop(int fallSide)
		{
			base.Drop(fallSide);
			explodeAlarm.Stop();
			normalSprite.Play(1, false);
			buriedSprite.Play(1, false);
		}

		public override bool IsCollectible
		{
			get { return !explodeAlarm.Active && base.IsCollectible; }
		}

		public override ArrowTypes ArrowType
		{
			get { return ArrowTypes.SuperBomb; }
		}

		public override bool CanCatchFire
		{
			get { return false; }
		}
	}
}
