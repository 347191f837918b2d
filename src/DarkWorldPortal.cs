/*
 * A portal that grows in, becomes enterable after 60 frames and takes out each player who touches
 * it. Each exit is recorded in the session's dark world state and flagged on the DarkWorldControl.
 * Close plays animation 1, and the completion callback removes the portal when that animation
 * ends. HUDRender draws a flashing "GO!" label whose width follows hudPercent, which Update eases
 * toward 1 or 0.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;

namespace TowerFall
{
	public class DarkWorldPortal : LevelEntity
	{
		public DarkWorldPortal(Vector2 position) : base(position)
		{
			Collider = new Hitbox(16, 16, -8, -8);
			// The portal is not collidable at first, so no player can enter during the 60-frame
			// appearance; the alarm below enables it.
			Collidable = false;
			Tag(GameTags.LightSource);
			LightRadius = 80;
			sprite = TFGame.SpriteData.GetSpriteInt("NextLevelPortal");
			sprite.Play(0);
			sprite.Color = Color.White * 0.5f;
			sprite.OnAnimationComplete = ((Sprite<int> s) => {
				// Only the closing animation removes the entity; finishing animation 0 does
				// nothing.
				if (s.CurrentAnimID == 1)
					RemoveSelf();
			});
			Add(sprite);
			Tween tween = Monocle.Tween.Create(Tween.TweenMode.Oneshot, Ease.BackOut, 30, true);
			tween.OnUpdate = ((Tween t) => {
				sprite.Scale = Vector2.Lerp(Vector2.Zero, Vector2.One * 0.8f, t.Eased);
			});
			Add(tween);
			// After 60 frames the portal opens: it becomes collidable, its color goes from
			// half-transparent to full, and it wiggles.
			Alarm.Set(this, 60, delegate
			{
				Collidable = true;
				Sounds.sfx_darkWorldGo.Play(160f, 1f);
				wiggler.Start();
				sprite.Color = Color.White;
			});
			Add(sine = new SineWave(60));
			Add(wiggler = Wiggler.Create(60, 4f, null, delegate(float v)
			{
				sprite.Scale = Vector2.One * (1f - 0.1f * v);
			}, false, false));
			Sounds.sfx_darkWorldPortalAppear.Play(160f, 1f);
		}

		public void Close()
		{
			sprite.Play(1);
			Tween tween = Monocle.Tween.Create(Tween.TweenMode.Oneshot, Ease.BackIn, 40, true);
			tween.OnUpdate = ((Tween t) => {
				sprite.Scale = Vector2.Lerp(Vector2.One, Vector2.Zero, t.Eased);
			});
			Add(tween);
			Sounds.sfx_darkWorldPortalEnter03.Play(160f, 1f);
		}

		public override void Update()
		{
			base.Update();
			// Every 5 frames the index steps through the two flash colors in turn.
			if (Level.OnInterval(5))
				colorIndex = (colorIndex + 1) % DarkWorldPortal.FlashColors.Length;
			if (Collidable)
				foreach (Player player in Level.Players)
					if (CollideCheck(player))
					{
						wiggler.Start();
						Level.ParticlesFG.Emit(Particles.NextLevelPortalEnter, 20, player.Position, new Vector2(5f, 8f));
						player.RemoveSelf();
						// This assumes a DarkWorldControl is on layer 3; it lets that controller
						// know a player has left by the portal.
						Level.Layers[3].GetFirst<DarkWorldControl>().PlayerEnteredPortal = true;
						Level.Session.DarkWorldState.OnPlayerExitLevel(player);
						Sounds.sfx_darkWorldPortalEnter01.Play(160f, 1f);
					}
			// hudPercent rises by 0.1 per frame (about 10 frames to reach full) and falls twice as
			// fast, scaled by TimeMult.
			if (Collidable && Level.Players.Count > 0 && CanDrawGO)
				hudPercent = Calc.Approach(hudPercent, 1f, 0.1f * Engine.TimeMult);
			else
				hudPercent = Calc.Approach(hudPercent, 0f, 0.2f * Engine.TimeMult);
		}

		public void HUDRender()
		{
			// Nothing is drawn once the portal has left the level or the label has fully shrunk.
			if (Level == null || hudPercent <= 0f)
				return;
			float num = sine.Value * 4f;
			Color color = DarkWorldPortal.FlashColors[colorIndex];
			// Only the horizontal scale follows hudPercent, so the label opens and closes
			// sideways.
			Draw.OutlineTextJustify(TFGame.Font, "GO!", Position + new Vector2(1f, -25f + num), color, Color.Black, new Vector2(0.5f, 1f), new Vector2(2f * hudPercent, 2f));
			Draw.OutlineTextureJustify(TFGame.Atlas["versus/playerIndicator"], Position + new Vector2(0f, -20f + num), color, new Vector2(hudPercent, 1f), new Vector2(0.5f, 1f));
		}

		public bool CanDrawGO = true;

		private Sprite<int> sprite;

		private SineWave sine;

		private static readonly Color[] FlashColors = new Color[]
		{
			Calc.HexToColor("EAC831"),
			Calc.HexToColor("FF2B35")
		};

		private int colorIndex;

		private Wiggler wiggler;

		private float hudPercent;
	}
}
