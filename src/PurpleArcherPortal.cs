/*
 * Plays a scripted event that takes the place of a quest spawn portal. It spotlights a large
 * portal animation and moves down to Y 144 while it plays. It then plays a landing animation and
 * fades the light. Finally it sets off explosions at every "Event" position in random order.
 * Finished becomes true only after the last explosion, just before the entity removes itself, so
 * other code can poll it to know the event is over.
 */
using System;
using System.Collections.Generic;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public class PurpleArcherPortal : LevelEntity
	{
		private QuestSpawnPortal portal;

		public bool Finished { get; private set; }

		/// <summary>
		/// Starts 38 pixels below the replaced portal, and the old portal is removed once this
		/// entity is added.
		/// </summary>
		public PurpleArcherPortal(QuestSpawnPortal portal) : base(portal.Position + Vector2.UnitY * 38)
		{
			this.portal = portal;

			Tag(GameTags.LightSource);
			LightRadius = 80;
			LightVisible = false;

			Depth = -105;

			Add(new Coroutine(Sequence()));
		}

		public override void Added()
		{
			base.Added();
			portal.RemoveSelf();
		}

		private IEnumerator<object> Sequence()
		{
			// Appear

			Sounds.event_purpleArcher1.Play(160f, 1f);
			Level.LightingLayer.SetSpotlight(this);
			LightVisible = true;

			Sprite<int> portalSpr = TFGame.SpriteData.GetSpriteInt("SuperPortal");
			portalSpr.Play(0, false);
			Add(portalSpr);
			// The downward move begins partway through the portal animation, at frame 16, not at
			// its start.
			while (portalSpr.CurrentFrame < 16)
				yield return 0;

			// Eases from the starting Y to 144 over 30 ticks, overlapping the remaining portal
			// frames.
			float startY = Y;
			Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 30, true);
			tween.OnUpdate = delegate(Tween t)
			{
				Y = MathHelper.Lerp(startY, 144, t.Eased);
			};
			Add(tween);
			// Waits for the portal animation to end, then holds 30 more ticks before removing its
			// sprite.
			while (!portalSpr.Finished)
				yield return 0;
			yield return 30;

			Remove(portalSpr);

			// Landed

			Sounds.event_purpleArcher2.Play(160f, 1f);
			Sprite<int> landing = TFGame.SpriteData.GetSpriteInt("PurpleEscape");
			landing.Play(0, false);
			Add(landing);
			while (!landing.Finished)
				yield return 0;
			Remove(landing);

			Level.LightingLayer.CancelSpotlight();

			// A LightFade is added to the level, and this entity's own light is hidden 20 ticks
			// later.
			LightFade light = Cache.Create<LightFade>();
			light.Init(this, null);
			Level.Add(light);

			yield return 20;
			LightVisible = false;
			yield return 10;

			// Explode

			List<Vector2> positions = Level.GetXMLPositions("Event");
			// The order is shuffled so the explosions, 8 ticks apart, go off in a different
			// sequence each time.
			Calc.Shuffle<Vector2>(positions, new Random());
			foreach (Vector2 pos in positions)
			{
				Explosion.Spawn(Level, pos, -1, false);
				yield return 8;
			}

			// Finished is set only after every explosion has been spawned.
			Finished = true;
			RemoveSelf();
		}
	}
}
