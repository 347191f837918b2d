/*
 * Shows a spinning "saving" icon while the save is written on a background task, polled each frame
 * by a coroutine. If the write fails, it draws an error panel and waits for Confirm to retry or
 * Back to turn saving off for the rest of the session. Once saving is disabled, later Savers skip
 * the write, stay hidden and finish at once. On finishing it runs the callback, shrinks the icon
 * and removes itself.
 */
using Monocle;
using Microsoft.Xna.Framework;
using System;
using System.Threading.Tasks;
using System.Collections;

namespace TowerFall
{
	public class Saver : Entity
	{

		/// <summary>
		/// Static, so one refusal applies to every later Saver.
		/// </summary>
		private static bool SavingDisabled;

		public bool Finished { get; private set; }
		/// <summary>
		/// Gates both the error panel and its input; while false after a failure, the coroutine
		/// waits forever.
		/// </summary>
		public bool CanHandleError;

		private Image image;
		private SineWave sine;
		private bool showError;
		private string error;
		private Action onComplete;

		public Saver(bool menu = false, Action onComplete = null)
			: base(new Vector2(280, 200), menu ? 0 : 3)
		{
			Depth = -2000000;
			this.onComplete = onComplete;
			image = new Image(TFGame.MenuAtlas["saving"]);
			image.CenterOrigin();
			Add(image);
			Add(sine = new SineWave(60));
			Add(new Coroutine(DoSave()));

			if (Saver.SavingDisabled)
				Visible = false;
		}

		public override void Update()
		{
			base.Update();
			// Sways the icon between -20 and +20 degrees.
			image.Rotation = 20.0f.ToRad() * sine.Value;
		}

		public override void Render()
		{
			base.Render();
			if (showError && CanHandleError)
			{
				// The panel is at least 120 wide, otherwise the error width plus 40, centred on x
				// 160; an error 200 wide gives sx 240 and a left edge at 40.
				float sx = Math.Max(120, TFGame.Font.MeasureString(error).X + 40);
				MenuPanel.DrawPanel(160 - sx / 2, 70, sx, 100);
				Draw.TextCentered(TFGame.Font, "SAVING FAILED!", new Vector2(160, 90), Color.Red);
				Draw.TextCentered(TFGame.Font, error, new Vector2(160, 100), Color.White);
				if (MenuButtons.Confirm != null)
				{
					float w = MenuButtons.Confirm.Width;
					// Icon, a 6 pixel gap and the label are centred as one row.
					float total = w + 6 + TFGame.Font.MeasureString("TRY AGAIN").X;
					Draw.TextureCentered(MenuButtons.Confirm, new Vector2(160 - total / 2 + w / 2, 120), Color.White);
					Draw.TextJustify(TFGame.Font, "TRY AGAIN", new Vector2(160 - total / 2 + w + 6, 120), Color.White, new Vector2(0, 0.5f));
				}	
				if (MenuButtons.Back != null)
				{
					float w = MenuButtons.Back.Width;
					float total = w + 6 + TFGame.Font.MeasureString("DISABLE SAVING").X;
					Draw.TextureCentered(MenuButtons.Back, new Vector2(160 - total / 2 + w / 2, 140), Color.White);
					Draw.TextJustify(TFGame.Font, "DISABLE SAVING", new Vector2(160 - total / 2 + w + 6, 140), Color.White, new Vector2(0, 0.5f));
				}
			}
		}

		private IEnumerator DoSave()
		{
			if (Saver.SavingDisabled)
			{
				MainMenu.LoadError = null;
				Finished = true;
				if (onComplete != null)
					onComplete();
				RemoveSelf();
				yield break;
			}

			yield return 10;

			while (true)
			{
				var check = Task.Factory.StartNew(() =>
				{
					// The lock keeps other code that locks the instance from touching it
					// mid-write.
					lock (SaveData.Instance)
						this.error = SaveData.Instance.Save();
				});
				// Polled once per frame so the game keeps running during the write.
				while (!check.IsCompleted)
					yield return 0;
				if (error == null)
					break;

				showError = true;
				// A pause before reading input, so a held button does not answer the prompt at
				// once.
				yield return 20;

				bool disabled = false;
				while (true)
				{
					if (CanHandleError)
					{
						if (MenuInput.Confirm)
						{
							Sounds.ui_click.Play(160);
							break;
						}
						else if (MenuInput.Back)
						{
							Sounds.ui_clickBack.Play(160);
							disabled = true;
							Saver.SavingDisabled = true;
							yield return 1;
							break;
						}
					}
					yield return 0;
				}
				showError = false;

				if (disabled)
					break;

				yield return 10;
			}

			MainMenu.LoadError = null;
			Finished = true;
			if (onComplete != null)
				onComplete();
			// Shrinks the icon from full size to zero; RemoveSelf waits for the same 20.
			Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.BackIn, 20, start: true);
			tween.OnUpdate = (Tween t) =>
			{
				image.Scale = Vector2.One * MathHelper.Lerp(1, 0, t.Eased);
			};
			Add(tween);

			yield return 20;
			RemoveSelf();
		}

	}
}
