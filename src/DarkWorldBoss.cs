/*
 * Base class for dark-world bosses. It copies each hit into the round logic's BossHealth and
 * credits the player who landed it. It also tracks hit combos for the kill sounds, limits stomp
 * damage, and signals a midway treasure once. Static helpers used by bosses handle the intro
 * timing, level shakes and clearing miasma.
 */
using System;
using Microsoft.Xna.Framework;
using Monocle;
using System.Collections;
namespace TowerFall
{
	public abstract class DarkWorldBoss : Enemy
	{
		private float comboCounter;
		private int currentCombo;
		private bool spawnedMidwayTreasure;
		private float canStompCounter;
		/// <summary>
		/// When true, comboCounter never counts down, so every hit after the first counts as part
		/// of the combo.
		/// </summary>
		protected bool EasyCombo;
		public int Difficulty { get; private set; }
		public int MaxHealth { get; private set; }
		protected bool DoEnemyHurtLogic = true;
		protected bool AutoSpawnMidwayTreasure = true;
		public DarkWorldBoss(Vector2 position, Facing facing, int states, int health, int difficulty)
			: base(position, facing, states, health, 0, new ArrowTypes[0])
		{
			this.Tag(new GameTags[]
			{
				GameTags.DarkWorldBoss
			});
			this.Difficulty = difficulty;
			this.MaxHealth = health;
			this.IgnoreJumpThrus = true;
			this.Depth = -250;
		}
		public override void Update()
		{
			base.Update();
			if (this.canStompCounter > 0f)
			{
				this.canStompCounter -= Engine.TimeMult;
			}
			if (!this.EasyCombo)
			{
				if (this.comboCounter > 0f)
				{
					this.comboCounter -= Engine.TimeMult;
				}
			}
			// The threshold uses integer math. With MaxHealth 30 the treasure comes at Health 20
			// or less, and with 10 it comes at 6.
			if (this.AutoSpawnMidwayTreasure && !this.spawnedMidwayTreasure && this.Health <= this.MaxHealth * 2 / 3)
			{
				this.SpawnMidwayTreasure();
			}
		}
		protected void SpawnMidwayTreasure()
		{
			if (!this.spawnedMidwayTreasure)
			{
				this.spawnedMidwayTreasure = true;
				(this.Level.Session.RoundLogic as DarkWorldRoundLogic).Control.BossMidwayTreasureSignal();
			}
		}
		protected override void OnPlayerBounce(Player player)
		{
			// A bounce within 5 time units of the last counted one still bounces the player but
			// deals zero stomp damage. The stored value is restored afterwards.
			if (this.canStompCounter > 0f)
			{
				int stompDamage = this.StompDamage;
				this.StompDamage = 0;
				base.OnPlayerBounce(player);
				this.StompDamage = stompDamage;
				return;
			}
			this.canStompCounter = 5f;
			base.OnPlayerBounce(player);
		}
		public override void Hurt(Vector2 force, int damage, int killerIndex, Arrow arrow = null, Explosion explosion = null, ShockCircle shock = null)
		{
			if (this.DoEnemyHurtLogic)
			{
				int health = this.Health;
				base.Hurt(force, damage, killerIndex, arrow, explosion, shock);
				// Health lost is clamped at zero health. For example, Health 2 with damage 3
				// leaves Health -1, so BossHealth drops by 2.
				int num = health - Math.Max(this.Health, 0);
				(this.Level.Session.RoundLogic as DarkWorldRoundLogic).BossHealth -= num;
				// A killerIndex of -1 means no player gets credit for the hit.
				if (killerIndex != -1)
				{
					this.Level.Session.DarkWorldState.BossHits[killerIndex]++;
				}
			}
			else
			{
				(this.Level.Session.RoundLogic as DarkWorldRoundLogic).BossHealth -= damage;
			}
			// A hit within 40 time units of the previous one raises the combo. The combo picks the
			// kill sound, and the index is capped at the last sound.
			if (this.comboCounter > 0f)
			{
				this.currentCombo++;
			}
			else
			{
				this.currentCombo = 0;
			}
			this.comboCounter = 40f;
			Sounds.sfx_enemyKill[Math.Min(this.currentCombo, Sounds.sfx_enemyKill.Length - 1)].Play(base.X, 1f);
		}
		public override bool CanSeePlayer(Player player)
		{
			return player != null && !this.Level.CollideCheck(this.Position + this.SightCheckOffset, player.Position, GameTags.Solid);
		}
		/// <summary>
		/// Waits for the round to start and then 180 more before switching the round logic into
		/// boss mode. The NoHealth version does the same wait but does not switch to boss mode.
		/// </summary>
		public static IEnumerator DoStandardIntro()
		{
			while (!(Engine.Instance.Scene as Level).Session.RoundLogic.RoundStarted)
			{
				yield return null;
			}
			yield return 180;
			((Engine.Instance.Scene as Level).Session.RoundLogic as DarkWorldRoundLogic).EnterBossMode();
			yield break;
		}
		public static IEnumerator DoStandardIntroNoHealth()
		{
			while (!(Engine.Instance.Scene as Level).Session.RoundLogic.RoundStarted)
			{
				yield return null;
			}
			yield return 180;
		}
		public static void ShakeLevel()
		{
			ShakeLevel(30);
		}
		public static void ShakeLevel(int time)
		{
			(Engine.Instance.Scene as Level).ScreenShake(time);
			foreach (Arrow arrow in Engine.Instance.Scene[GameTags.Arrow])
			{
				// Only stuck arrows above y = 120 are knocked loose.
				if (arrow.State == Arrow.ArrowStates.Stuck && arrow.Y < 120f)
				{
					arrow.EnterFallMode(false, false, true);
				}
			}
		}
		public static void MiasmaDissipate()
		{
			// Only the first Miasma and the first BottomMiasma found on layer 0 are dissipated.
			Miasma miasma = Engine.Instance.Scene.Layers[0].GetFirst<Miasma>();
			if (miasma != null)
			{
				miasma.Dissipate();
			}
			BottomMiasma bottomMiasma = Engine.Instance.Scene.Layers[0].GetFirst<BottomMiasma>();
			if (bottomMiasma != null)
			{
				bottomMiasma.Dissipate();
			}
		}
		public override void DebugRender()
		{
			base.DebugRender();
			// Marks each explosion check point, or the boss origin if there are none, with a
			// yellow pixel.
			if (this.ExplosionCheckOffsets != null)
			{
				Vector2[] explosionCheckOffsets = this.ExplosionCheckOffsets;
				for (int i = 0; i < explosionCheckOffsets.Length; i++)
				{
					Vector2 vector = explosionCheckOffsets[i];
					Draw.Rect(this.X + vector.X, this.Y + vector.Y, 1f, 1f, Color.Yellow);
				}
				return;
			}
			Draw.Rect(this.X, this.Y, 1f, 1f, Color.Yellow);
		}
	}
}
