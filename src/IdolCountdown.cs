/*
 * Shows a countdown above its owning player while that player holds an idol. Each frame it
 * converts the idol's collect timer to whole seconds, and only when that number changes does it
 * play a tick, show the new digit and replay the 3-to-2 scale tween.
 */
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public class IdolCountdown : CompositeComponent
	{
		public bool HUDVisible;
		private Player player;

		private Tween tween;
		private Text text;
		private int drawing;

		public IdolCountdown()
			: base(true, false)
		{
			text = new Text(Game.Font, "", Vector2.Zero, Text.HorizontalAlign.Center, Text.VerticalAlign.Center);
			text.Position = new Vector2(0, -18);
			text.Color = IdolPickup.EffectColor;
			Add(text);
			// The value -1 stands for no idol, so the first held second always counts as a change.
			drawing = -1;

			tween = new Tween(Tween.TweenMode.Persist, Ease.BackOut, 40, false);
			tween.OnUpdate = (Tween t) =>
				{
					text.Scale = Vector2.One * MathHelper.Lerp(3f, 2f, t.Eased);
				};
			Add(tween);
		}

		public override void Added()
		{
			base.Added();
			player = Entity as Player;
		}

		public override void Update()
		{
			base.Update();

			int drawTo = -1;
			if (player.Idol != null)
				drawTo = player.Idol.CollectTimer / 60;
			
			if (drawTo != drawing)
			{
				drawing = drawTo;
				if (drawing != -1)
				{
					Sounds.sfx_countdown.Play(160);
					HUDVisible = true;
					text.DrawText = drawTo.ToString();
					tween.Start(false);
				}
				else
				{
					HUDVisible = false;
				}
			}
		}

		public override void Render()
		{
			text.DrawOutline(1);
			base.Render();
		}

		public void Clear()
		{
			// Resets to -1 so the next second read is treated as a change and ticks again.
			drawing = -1;
			HUDVisible = false;
		}
	}
}
