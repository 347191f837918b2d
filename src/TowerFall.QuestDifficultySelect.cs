/*
 * Quest difficulty picker that slides a Normal and a Hardcore shield with labels in from opposite
 * screen edges over dimmed side panels. The picker reads and writes
 * MainMenu.QuestMatchSettings.QuestHardcoreMode, so the shared setting itself is the selection.
 * inLerp tracks the slide progress, from 0 when hidden to 1 when fully shown. It gates input and
 * drives the panel widths. scaleLerp eases the enlarged look between the two options. Confirm and
 * Cancel both run a reverse slide, then hand control back to the owning MapScene and remove the
 * entity.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;

namespace TowerFall
{
	public class QuestDifficultySelect : Entity
	{
		/// <summary>
		/// The From positions lie off-screen (x -100 and 420), and the At positions are the resting
		/// spots that both the intro and outro tweens lerp between.
		/// </summary>
		private static readonly Vector2 NormalFrom = new Vector2(-100f, 120f);
		private static readonly Vector2 NormalAt = new Vector2(110f, 120f);
		public static readonly Color NormalColor = Calc.HexToColor("96DDFF");
		private static readonly Vector2 HardcoreFrom = new Vector2(420f, 120f);
		private static readonly Vector2 HardcoreAt = new Vector2(210f, 120f);
		public static readonly Color HardcoreColor = Calc.HexToColor("FF5432");
		public static readonly Color LegendaryColor = Calc.HexToColor("FFE22B");
		private Image normalIcon;
		private Image hardcoreIcon;
		private OutlineText normalText;
		private OutlineText hardcoreText;
		private Wiggler wiggler;
		/// <summary>
		/// Runs from 0 (Normal emphasised) to 1 (Hardcore emphasised). It is seeded from the
		/// current mode, so the picker opens already showing the saved choice.
		/// </summary>
		private float scaleLerp;
		/// <summary>
		/// Slide progress in [0, 1], written only by the in and out tween callbacks.
		/// </summary>
		private float inLerp;

		public QuestDifficultySelect() : base(0)
		{
			Depth = -10000;
			normalIcon = new Image(TFGame.Atlas["quest/shield"]);
			normalIcon.CenterOrigin();
			normalIcon.Position = NormalAt;
			Add(normalIcon);
			normalText = new OutlineText(TFGame.Font, "NORMAL");
			normalText.Position = NormalAt;
			normalText.Color = NormalColor;
			normalText.Scale = Vector2.One * 2f;
			Add(normalText);
			hardcoreIcon = new Image(TFGame.Atlas["quest/shieldHardcore"]);
			hardcoreIcon.CenterOrigin();
			hardcoreIcon.Position = HardcoreAt;
			Add(hardcoreIcon);
			hardcoreText = new OutlineText(TFGame.Font, "HARDCORE");
			hardcoreText.Position = HardcoreAt;
			hardcoreText.Color = HardcoreColor;
			hardcoreText.Scale = Vector2.One * 2f;
			Add(hardcoreText);
			wiggler = Wiggler.Create(20);
			Add(wiggler);
			scaleLerp = (MainMenu.QuestMatchSettings.QuestHardcoreMode ? 1 : 0);
			Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 20);
			// The text and the icon share one position, so each label stays centred on its shield
			// while sliding.
			tween.OnUpdate = delegate(Tween t)
			{
				inLerp = t.Eased;
				normalText.Position = (normalIcon.Position = Vector2.Lerp(NormalFrom, NormalAt, t.Eased));
				hardcoreText.Position = (hardcoreIcon.Position = Vector2.Lerp(HardcoreFrom, HardcoreAt, t.Eased));
			};
			Add(tween);
		}

		public override void Update()
		{
			base.Update();
			if (MainMenu.QuestMatchSettings.QuestHardcoreMode)
			{
				// A step of 0.2 per frame at TimeMult 1 makes the emphasis swap in about five
				// frames, and the clamp keeps the value in [0, 1].
				scaleLerp = Math.Min(1f, scaleLerp + 0.2f * Engine.TimeMult);
			}
			else
			{
				scaleLerp = Math.Max(0f, scaleLerp - 0.2f * Engine.TimeMult);
			}
			// The wiggler offset is added only to the icons' lerp factor. MathHelper.Lerp does not
			// clamp, so the wiggle can briefly push a shield past its 1x to 2x range.
			float num = wiggler.Value * 0.2f;
			// The selected label is drawn at 3x and the other at 1x. For example, scaleLerp 0.5
			// gives both labels 2x.
			normalText.Scale = Vector2.One * MathHelper.Lerp(3f, 1f, scaleLerp);
			hardcoreText.Scale = Vector2.One * MathHelper.Lerp(1f, 3f, scaleLerp);
			normalIcon.Scale = Vector2.One * MathHelper.Lerp(2f, 1f, scaleLerp + num);
			hardcoreIcon.Scale = Vector2.One * MathHelper.Lerp(1f, 2f, scaleLerp + num);
			// Input is accepted only once the intro has fully finished. After Confirm or Cancel
			// starts the out-tween, inLerp falls below 1, which blocks repeated presses.
			if (inLerp == 1f)
			{
				// Right works only from Normal and Left only from Hardcore, so each press toggles
				// toward the option on that side.
				if (MenuInput.Right && !MainMenu.QuestMatchSettings.QuestHardcoreMode)
				{
					ChangeSelection();
				}
				else if (MenuInput.Left && MainMenu.QuestMatchSettings.QuestHardcoreMode)
				{
					ChangeSelection();
				}
				if (MenuInput.Confirm)
				{
					Confirm();
				}
				else if (MenuInput.Back)
				{
					Cancel();
				}
			}
		}

		public override void Render()
		{
			if (inLerp > 0f)
			{
				// The left panel grows rightward from x -40, and the right panel slides in from x
				// 360. At inLerp 0.5 the left panel is 100 wide and the right one starts at 260.
				// Both fade to 80% black.
				Draw.Rect(-40f, 70f, 200f * inLerp, 100f, Color.Black * 0.8f * inLerp);
				Draw.Rect(360f - 200f * inLerp, 70f, 200f, 100f, Color.Black * 0.8f * inLerp);
			}
			base.Render();
		}

		/// <summary>
		/// The emphasis change is animated by Update through scaleLerp, so this method flips the
		/// shared setting, starts the wiggle and plays the matching cue.
		/// </summary>
		public void ChangeSelection()
		{
			wiggler.Start();
			MainMenu.QuestMatchSettings.QuestHardcoreMode = !MainMenu.QuestMatchSettings.QuestHardcoreMode;
			if (MainMenu.QuestMatchSettings.QuestHardcoreMode)
			{
				Sounds.ui_diffSelect2.Play(160f);
			}
			else
			{
				Sounds.ui_diffSelect1.Play(160f);
			}
		}

		public void Confirm()
		{
			Sounds.ui_startQuest.Play(160f);
			TweenOut(delegate
			{
				Music.Stop();
				((MapScene)base.Scene).DoEnterAreaZoom(MainMenu.QuestMatchSettings.LevelSystem.Theme.MapPosition);
			});
		}

		public void Cancel()
		{
			Sounds.ui_clickBack.Play(160f);
			((MapScene)base.Scene).MatchStarting = false;
			TweenOut(((MapScene)base.Scene).TweenInButtons);
		}

		/// <summary>
		/// Mirrors the 20-frame intro in 10 frames by lerping with 1 - eased. onComplete may be
		/// null, and the entity always removes itself after the callback.
		/// </summary>
		private void TweenOut(Action onComplete)
		{
			Tween obj = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 10);
			obj.OnUpdate = delegate(Tween t)
			{
				inLerp = 1f - t.Eased;
				normalText.Position = (normalIcon.Position = Vector2.Lerp(NormalFrom, NormalAt, 1f - t.Eased));
				hardcoreText.Position = (hardcoreIcon.Position = Vector2.Lerp(HardcoreFrom, HardcoreAt, 1f - t.Eased));
			};
			obj.OnComplete = delegate
			{
				if (onComplete != null)
				{
					onComplete();
				}
				RemoveSelf();
			};
			Add(obj);
		}
	}
}
