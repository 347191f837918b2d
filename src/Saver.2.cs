/*
 * Saves SaveData on a background task while a rocking icon shows, then shrinks the icon away.
 * DoSave drives the flow as a coroutine; on failure it shows a panel until the player confirms or
 * disables saving. Finished and onComplete fire before the shrink, so callers need not wait for
 * removal.
 */
using System;
using System.Collections;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class Saver : Entity
	{
		public bool Finished { get; private set; }
		/// <summary>
		/// Static, so once set every later Saver finishes at once and stays hidden.
		/// </summary>
		private static bool SavingDisabled;

		/// <summary>
		/// Set by the owner; the error panel is drawn and input read only while true, otherwise a
		/// failed save stays in the wait loop.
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

			if (SavingDisabled)
				Visible = false;
		}

		public override void Update()
		{
			base.Update();
			// Scales the sine value by π/9, about 20 degrees each way when the value spans -1 to
			// 1.
			image.Rotation = MathHelper.Pi / 9f * sine.Value;
		}

		public override void Render()
		{
			base.Render();
			if (showError && CanHandleError)
			{
				// At least 120 wide, or the message width plus 40, centred on x 160.
				var panelWidth = Math.Max(120f, TFGame.Font.MeasureString(error).X + 40f);
				MenuPanel.DrawPanel(160 - panelWidth / 2f, 70, panelWidth, 100);
				Draw.TextCentered(
					TFGame.Font,
					"SAVING FAILED!",
					new Vector2(160, 90),
					Color.Red
				);
				Draw.TextCentered(
					TFGame.Font,
					error,
					new Vector2(160, 100),
					Color.White
				);

				// Try Again
				if (MenuButtons.Confirm != null)
				{
					var buttonW = MenuButtons.Confirm.Width;
					// Icon and label are centred as one group: with a 10-wide icon and 80-wide
					// label, totalW is 96, the icon centre is 117 and the label starts at 128.
					var totalW = buttonW + 6 + TFGame.Font.MeasureString("TRY AGAIN").X;
					Draw.TextureCentered(
						MenuButtons.Confirm,
						new Vector2(160 - totalW / 2f + buttonW / 2f, 120),
						Color.White
					);
					Draw.TextJustify(
						TFGame.Font,
						"TRY AGAIN",
						new Vector2(160 - totalW / 2f + buttonW + 6, 120),
						Color.White,
						new Vector2(0, 0.5f)
					);
				}
				// disable saving
				if (MenuButtons.Back != null)
				{
					var buttonW = MenuButtons.Back.Width;
					var totalW = buttonW + 6 + TFGame.Font.MeasureString("DISABLE SAVING").X;
					Draw.TextureCentered(
						MenuButtons.Back,
						new Vector2(160 - totalW / 2f + buttonW / 2f, 140),
						Color.White
					);
					Draw.TextJustify(
						TFGame.Font,
						"DISABLE SAVING",
						new Vector2(160 - totalW / 2f + buttonW + 6, 140),
						Color.White,
						new Vector2(0, 0.5f)
					);
				}
			}
		}

		private IEnumerator DoSave()
		{
			// don't save if saving is disabled
			if (SavingDisabled)
			{
				MainMenu.LoadError = null;
				Finished = true;
				if (onComplete != null)
					onComplete();
				RemoveSelf();
				yield break;
			}

			// wait a bit before saving
			retry: yield return 10;
			var task = Task.Factory.StartNew(() =>
			{
				// Other code that locks the same instance cannot change it mid-save.
				lock (SaveData.Instance)
				{
					error = SaveData.Instance.Save();
				}
			});
			// Polling each frame keeps the game updating; error is read only after the task
			// completes.
			while (!task.IsCompleted)
				yield return 0;

			// error has occured
			if (error != null)
			{
				showError = true;
				yield return 20;
				var disableSaving = false;

				while (true)
				{
					if (CanHandleError)
					{
						// Confirm hides the panel and goes back to wait 10 and save again.
						if (MenuInput.Confirm)
						{
							Sounds.ui_click.Play(160, 1);
							showError = false;
							goto retry;
						}
						else if (MenuInput.Back)
						{
							Sounds.ui_clickBack.Play(160, 1);
							// The local flag skips the wait below; the static one affects later
							// Savers.
							disableSaving = true;
							SavingDisabled = true;
							yield return 1;
							break;
						}
					}
					yield return 0;
				}

				showError = false;
				if (!disableSaving)
					yield return 10;
			}


			MainMenu.LoadError = null;
			Finished = true;
			if (onComplete != null)
				onComplete();
			// remove self
			var tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.BackIn, 20, start: true);
			tween.OnUpdate = delegate (Tween t)
			{
				image.Scale = Vector2.One * MathHelper.Lerp(1f, 0, t.Eased);
			};
			Add(tween);
			yield return 20;
			RemoveSelf();
		}
	}
}
