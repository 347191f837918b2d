/*
 * Plays a scripted cutscene once the level starts ending. It dims the lighting, runs the
 * background's moon-break effect, then fades to a frozen world map. On the map a meteor flies
 * across, the camera pans from one tower to another and a tower-unlock icon plays, before the game
 * fades back and Finished is set. All steps run in one coroutine started by the constructor. Its
 * tweens write fadeAlpha, drawMap, shadowOffset and meteor, and Render reads them each frame.
 */
using System.Collections;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall;

public class MoonBreakSequence : Entity
{
	private float fadeAlpha;
	private bool drawMap;
	private float shadowOffset;
	private Sprite<int> meteor;
	private MapRenderer map;

	public bool Finished { get; private set; }

	public MoonBreakSequence()
		: base(3)
	{
		Add(new Coroutine(Sequence()));
	}

	public override void Added()
	{
		// CanEnd is cleared as soon as the entity joins the scene; nothing in this class sets it
		// back.
		base.Added();
		(base.Scene as Level).CanEnd = false;
	}

	private IEnumerator Sequence()
	{
		Level level = base.Scene as Level;

		// Polls every 5 until the level reports it is ending, then waits another 60 before
		// touching lighting.
		while (!level.Ending)
		{
			yield return 5;
		}
		yield return 60;
		level.OrbLogic.CancelVariants();
		level.LightingLayer.SetSpotlight(new LevelEntity[0]);
		level.LightingLayer.SpotlightAlpha = level.LightingLayer.Alpha;
		// Ramps spotlight alpha from the layer's current alpha up to 1 over 240, with an empty
		// spotlight list.
		Tween tween = Tween.Create(Tween.TweenMode.Oneshot, null, 240, start: true);
		tween.OnUpdate = delegate
		{
			level.LightingLayer.SpotlightAlpha = MathHelper.Lerp(level.LightingLayer.Alpha, 1f, tween.Eased);
		};
		Add(tween);
		yield return 120;
		level.Add(new ScreenFlash(Color.White, 1f));
		Sounds.event_moonstoneBegin.Play(160f);
		Music.Stop();
		yield return 60;
		level.Background.StartMoonBreakSequence();
		while (!level.Background.MoonBreakSequenceComplete)
		{
			yield return 0;
		}
		yield return 30;
		// Fade to black over 20, then, while the screen is covered, freeze the level, pause audio
		// and make the map drawable before fading back in.
		tween = Tween.Create(Tween.TweenMode.Oneshot, null, 20, start: true);
		tween.OnUpdate = delegate(Tween t)
		{
			fadeAlpha = t.Eased;
		};
		Add(tween);
		yield return 20;
		level.Frozen = true;
		Audio.RegisterSFX = false;
		Audio.Pause();
		// Added hidden so it is drawn only by Render's explicit call while drawMap is true; the
		// 160,120 offset is half of the 320x240 area the fade covers.
		map = new MapRenderer(true);
		map.Offset = new Vector2(160f, 120f);
		map.Visible = false;
		Add(map);
		drawMap = true;
		map.Origin = MapScene.ClampCamera(GameData.VersusTowers[0].Theme.MapPosition);
		tween = Tween.Create(Tween.TweenMode.Oneshot, null, 20, start: true);
		tween.OnUpdate = delegate(Tween t)
		{
			fadeAlpha = 1f - t.Eased;
		};
		Add(tween);
		Sounds.event_moonstoneChunkBy.Play(160f);
		yield return 90;
		meteor = TFGame.MenuSpriteData.GetSpriteInt("meteor");
		meteor.Play(0, restart: false);
		meteor.Position = new Vector2(-60f, 0f);
		Add(meteor);
		// Over 60 with sine-in easing the meteor shrinks from scale 2 to 1 and moves from (-60,60)
		// to (400,100), while shadowOffset falls from 1 to 0.4.
		tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.SineIn, 60, start: true);
		tween.OnUpdate = delegate(Tween t)
		{
			meteor.Scale = Vector2.One * MathHelper.Lerp(2f, 1f, t.Eased);
			meteor.Position = Vector2.Lerp(new Vector2(-60f, 60f), new Vector2(400f, 100f), t.Eased);
			shadowOffset = MathHelper.Lerp(1f, 0.4f, t.Eased);
		};
		Add(tween);
		yield return 80;
		level.Add(new ScreenFlash(Color.White, 2f));
		map.Shake(120);
		MenuInput.RumbleAll(1f, 120);
		yield return 120;
		// Pans the map origin from versus tower 0's clamped position to tower 9's over 120; the
		// unlock icon for index 9 appears midway.
		tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.SineInOut, 120, start: true);
		tween.OnUpdate = delegate(Tween t)
		{
			map.Origin = Vector2.Lerp(MapScene.ClampCamera(GameData.VersusTowers[0].Theme.MapPosition), MapScene.ClampCamera(GameData.VersusTowers[9].Theme.MapPosition), t.Eased);
		};
		Add(tween);
		yield return 60;
		UnlockTowerIcon icon = new UnlockTowerIcon(9, map, 3);
		icon.Position = new Vector2(160f, 100f);
		base.Scene.Add(icon);
		while (!icon.Finished)
		{
			yield return 0;
		}
		yield return 30;
		tween = Tween.Create(Tween.TweenMode.Oneshot, null, 20, start: true);
		tween.OnUpdate = delegate(Tween t)
		{
			fadeAlpha = t.Eased;
		};
		Add(tween);
		yield return 20;
		// Audio and level are restored while the screen is still black, so the switch back is
		// hidden by the fade.
		Audio.RegisterSFX = true;
		Audio.Resume();
		level.Frozen = false;
		drawMap = false;
		tween = Tween.Create(Tween.TweenMode.Oneshot, null, 20, start: true);
		tween.OnUpdate = delegate(Tween t)
		{
			fadeAlpha = 1f - t.Eased;
		};
		Add(tween);
		yield return 30;
		Finished = true;
	}

	public override void Render()
	{
		if (drawMap)
		{
			map.Render();
		}
		// Shadow pass: the meteor is moved down by 120 * shadowOffset (120 at the start, 48 at the
		// end), tinted half-transparent black, squashed to half height and rendered. Position,
		// color and scale are then restored before base.Render draws it normally.
		if ((bool)meteor && shadowOffset > 0f)
		{
			Vector2 position = meteor.Position;
			Vector2 scale = meteor.Scale;
			meteor.Position += new Vector2(0f, 120f * shadowOffset);
			meteor.Color = Color.Black * 0.5f;
			meteor.Scale.Y *= 0.5f;
			meteor.Render();
			meteor.Position = position;
			meteor.Color = Color.White;
			meteor.Scale = scale;
		}
		base.Render();
		if (fadeAlpha > 0f)
		{
			Draw.Rect(0f, 0f, 320f, 240f, Color.Black * fadeAlpha);
		}
	}
}
