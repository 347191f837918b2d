/*
 * Shows the quest difficulty choice: two shield icons with labels slide in from opposite sides,
 * left and right input flips MainMenu.QuestMatchSettings.QuestHardcoreMode, and confirm or back
 * slides them out again before handing control back to the MapScene. The selected difficulty lives
 * only in that settings flag, which Update reads every frame, so the entity keeps no copy of it.
 * inLerp tracks slide progress. It gates input, sizes the backing panels and is driven by the
 * intro tween and later by the exit tween from TweenOut. The exit tween runs a callback and then
 * removes the entity.
 */
using System;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class QuestDifficultySelect : Entity
	{
		/// <summary>
		/// Start points of the intro slide. Each option travels from its From point to its At
		/// point, and TweenOut sends it back.
		/// </summary>
		private static readonly Vector2 NormalFrom = new Vector2(-100f, 120f);
		private static readonly Vector2 NormalAt = new Vector2(110f, 120f);
		private static readonly Color NormalColor = Calc.HexToColor("96DDFF");
		private static readonly Vector2 HardcoreFrom = new Vector2(420f, 120f);
		private static readonly Vector2 HardcoreAt = new Vector2(210f, 120f);
		public static readonly Color HardcoreColor = Calc.HexToColor("FF5432");

		public QuestDifficultySelect() : base(0)
		{
			this.Depth = -10000;
			
			this.normalIcon = new Image(TFGame.Atlas["quest/shield"], null);
			this.normalIcon.CenterOrigin();
			this.normalIcon.Position = QuestDifficultySelect.NormalAt;
			this.Add(this.normalIcon);
			
			this.normalText = new OutlineText(TFGame.Font, "NORMAL");
			this.normalText.Position = QuestDifficultySelect.NormalAt;
			this.normalText.Color = QuestDifficultySelect.NormalColor;
			this.normalText.Scale = 2f * Vector2.One;
			this.Add(this.normalText);
			
			this.hardcoreIcon = new Image(TFGame.Atlas["quest/shieldHardcore"], null);
			this.hardcoreIcon.CenterOrigin();
			this.hardcoreIcon.Position = QuestDifficultySelect.HardcoreAt;
			this.Add(this.hardcoreIcon);
			this.hardcoreText = new OutlineText(TFGame.Font, "HARDCORE");
			this.hardcoreText.Position = QuestDifficultySelect.HardcoreAt;
			this.hardcoreText.Color = QuestDifficultySelect.HardcoreColor;
			this.hardcoreText.Scale = 2f * Vector2.One;
			this.Add(this.hardcoreText);
			
			this.wiggler = Wiggler.Create(20, 5f, null, null, false, false);
			this.Add(this.wiggler);
			// Starts at the end matching the saved flag (0 for normal, 1 for hardcore), so the
			// emphasised option is already correct on the first frame.
			this.scaleLerp = (float)((!MainMenu.QuestMatchSettings.QuestHardcoreMode) ? 0 : 1);
			
			// Intro lasts 20 frames with CubeOut easing. Its eased value drives inLerp and all
			// four positions together.
			Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 20, true);
			Tween tween2 = tween;
			Action<Tween> onUpdate = delegate(Tween t)
			{
				this.inLerp = t.Eased;
				this.normalText.Position = (this.normalIcon.Position =
					Vector2.Lerp(QuestDifficultySelect.NormalFrom, QuestDifficultySelect.NormalAt, t.Eased));
				this.hardcoreText.Position = (this.hardcoreIcon.Position =
					Vector2.Lerp(QuestDifficultySelect.HardcoreFrom, QuestDifficultySelect.HardcoreAt, t.Eased));
			};
			tween2.OnUpdate = onUpdate;
			this.Add(tween);
		}
		
		public override void Update()
		{
			base.Update();
			
			if (MainMenu.QuestMatchSettings.QuestHardcoreMode)
			{
				// Moves 0.2 per frame scaled by TimeMult and is clamped to [0,1], so a full switch
				// takes 5 frames when TimeMult is 1.
				this.scaleLerp = Math.Min(1f, this.scaleLerp + 0.2f * Engine.TimeMult);
			}
			else
			{
				this.scaleLerp = Math.Max(0f, this.scaleLerp - 0.2f * Engine.TimeMult);
			}
			// The wiggle offset is added only to the icons' lerp parameter, so the icons bounce
			// while the labels do not. MathHelper.Lerp extrapolates when the parameter leaves
			// [0,1]. With scaleLerp 0 and no wiggle: normal text 3, hardcore text 1, normal icon
			// 2, hardcore icon 1.
			float num = this.wiggler.Value * 0.2f;
			this.normalText.Scale = Vector2.One * MathHelper.Lerp(3f, 1f, this.scaleLerp);
			this.hardcoreText.Scale = Vector2.One * MathHelper.Lerp(1f, 3f, this.scaleLerp);
			this.normalIcon.Scale = Vector2.One * MathHelper.Lerp(2f, 1f, this.scaleLerp + num);
			this.hardcoreIcon.Scale = Vector2.One * MathHelper.Lerp(1f, 2f, this.scaleLerp + num);
			// Input counts only while inLerp is exactly 1. Once the exit tween starts lowering it,
			// further presses are ignored.
			if (this.inLerp == 1f)
			{
				// Right acts only from normal and Left only from hardcore, so pressing toward the
				// side already chosen does nothing.
				if (MenuInput.Right && !MainMenu.QuestMatchSettings.QuestHardcoreMode)
				{
					this.ChangeSelection();
				}
				else if (MenuInput.Left && MainMenu.QuestMatchSettings.QuestHardcoreMode)
				{					
					this.ChangeSelection();
				}
				if (MenuInput.Confirm)
				{
					this.Confirm();
					// Returning here keeps a Back pressed in the same frame from starting a second
					// exit tween.
					return;
				}
				if (MenuInput.Back)
				{
					this.Cancel();
				}
			}
		}
		
		public override void Render()
		{
			if (this.inLerp > 0f)
			{
				// Two panels grow in from the edges. At inLerp 1 the left panel spans x -40 to 160
				// and the right one 160 to 360, both at 0.8 alpha.
				Draw.Rect(-40f, 70f, 200f * this.inLerp, 100f, Color.Black * 0.8f * this.inLerp);
				Draw.Rect(360f - 200f * this.inLerp, 70f, 200f, 100f, Color.Black * 0.8f * this.inLerp);
			}
			base.Render();
		}

		public void ChangeSelection()
		{
			this.wiggler.Start();
			// The sound is chosen from the new value after the flip.
			MainMenu.QuestMatchSettings.QuestHardcoreMode = !MainMenu.QuestMatchSettings.QuestHardcoreMode;
			if (MainMenu.QuestMatchSettings.QuestHardcoreMode)
			{
				Sounds.ui_diffSelect2.Play(160f, 1f);
				return;
			}
			Sounds.ui_diffSelect1.Play(160f, 1f);
		}
		
		public void Confirm()
		{
			Sounds.ui_startQuest.Play(160f, 1f);
			// The zoom targets the map position of the selected level system's theme.
			this.TweenOut(delegate
			{
				Music.Stop();
				(this.Scene as MapScene).DoEnterAreaZoom(MainMenu.QuestMatchSettings.LevelSystem.Theme.MapPosition);
			});
		}

		public void Cancel()
		{
			Sounds.ui_clickBack.Play(160f, 1f);
			// The method group is bound now, so the callback uses the scene this entity is in at
			// the moment of cancelling.
			this.TweenOut((this.Scene as MapScene).TweenInButtons);
		}
		
		/// <summary>
		/// Mirrors the intro over 10 frames using 1 - Eased, sending the options back to their From
		/// points. onComplete may be null, and it runs before RemoveSelf while the entity is still
		/// in its scene.
		/// </summary>
		private void TweenOut(Action onComplete)
		{
			Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 10, true);
			tween.OnUpdate = delegate(Tween t)
			{
				this.inLerp = 1f - t.Eased;
				this.normalText.Position = (this.normalIcon.Position =
					Vector2.Lerp(QuestDifficultySelect.NormalFrom, QuestDifficultySelect.NormalAt, 1f - t.Eased));
				this.hardcoreText.Position = (this.hardcoreIcon.Position =
					Vector2.Lerp(QuestDifficultySelect.HardcoreFrom, QuestDifficultySelect.HardcoreAt, 1f - t.Eased));
			};
			tween.OnComplete = delegate(Tween t)
			{
				if (onComplete != null)
				{
					onComplete();
				}
				this.RemoveSelf();
			};
			Add(tween);
		}
		
		private Image normalIcon;
		private Image hardcoreIcon;
		private OutlineText normalText;
		private OutlineText hardcoreText;
		private Wiggler wiggler;
		/// <summary>
		/// 0 means normal is emphasised and 1 means hardcore is emphasised.
		/// </summary>
		private float scaleLerp;
		private float inLerp;
	}
}
