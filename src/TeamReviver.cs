/*
 * Revive point that sits on a dead archer's corpse. In team deathmatch a living team-mate standing
 * over it fills the revive meter; in the co-op modes the round logic spends a life and sets
 * AutoRevive, which fills it by itself. A full meter brings the archer back with a revive shock and
 * a burst of sparks; the meter drains while nobody helps. The HUD draws the meter above the body.
 */
using System;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class TeamReviver : LevelEntity
	{
		private const float REVIVE_TIME = 60f;

		public PlayerCorpse Corpse { get; private set; }
		public bool AutoRevive;
		public bool Finished { get; private set; }

		private float progress;
		private bool reviving;

		public TeamReviver(PlayerCorpse corpse)
			: base(corpse.Position)
		{
			Corpse = corpse;
			Depth = -60;
			ScreenWrap = true;
			Tag(GameTags.TeamReviver);
			Collider = new WrapHitbox(20f, 20f, -10f, -8f);
		}

		public override void Update()
		{
			base.Update();
			if (Finished)
				return;
			if (Corpse.Scene == null)
			{
				RemoveSelf();
				return;
			}
			Position = Corpse.Position;

			bool helped = AutoRevive || TeamMateHelping();
			if (helped && !reviving)
				StartSound().Play(X);
			else if (!helped && reviving)
				(Corpse.TeamColor == Allegiance.Red ? Sounds.sfx_reviveRedteamCancel : Sounds.sfx_reviveBlueteamCancel).Play(X);
			reviving = helped;

			if (helped)
			{
				progress += Engine.TimeMult;
				if (progress >= REVIVE_TIME)
					Revive();
			}
			else
				progress = Math.Max(0f, progress - 2f * Engine.TimeMult);
		}

		private bool TeamMateHelping()
		{
			if (!Level.Session.MatchSettings.TeamMode)
				return false;
			foreach (Player player in Level[GameTags.Player])
				if (!player.Dead && player.Allegiance == Corpse.Allegiance && CollideCheck(player))
					return true;
			return false;
		}

		private SFX StartSound()
		{
			return Corpse.TeamColor == Allegiance.Red ? Sounds.sfx_reviveRedteamStart : Sounds.sfx_reviveBlueteamStart;
		}

		private void Revive()
		{
			Finished = true;
			Player player = Corpse.Revive();
			(Corpse.TeamColor == Allegiance.Red ? Sounds.sfx_reviveRedteamFinish : Sounds.sfx_reviveBlueteamFinish).Play(X);

			ShockCircle shock = Cache.Create<ShockCircle>();
			shock.Init(Position, Corpse.PlayerIndex, player, ShockCircle.ShockTypes.TeamRevive);
			Level.Add(shock);
			for (int i = 0; i < 12; i++)
				Level.Add(new BombParticle(Position, i * MathHelper.TwoPi / 12f, BombParticle.Type.TeamRevive));
			RemoveSelf();
		}

		public void HUDRender()
		{
			if (Finished || progress <= 0f)
				return;
			Color color = ArcherData.GetColorA(Corpse.PlayerIndex, Corpse.TeamColor);
			Vector2 at = Position + new Vector2(-10f, -14f);
			Draw.Rect(at.X - 1f, at.Y - 1f, 22f, 4f, Color.Black);
			Draw.Rect(at.X, at.Y, 20f * progress / REVIVE_TIME, 2f, color);
		}
	}
}
