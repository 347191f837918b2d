/*
 * Shows the arrows a player holds as a row of small icons above the archer for a short while
 * after the quiver changes: at the start of the round, on a shot and on a pickup. A shot with an
 * empty quiver shows the blinking empty marker instead, and a pickup with a full quiver makes the
 * row blink. The two trigger colours are shared with the enemy arrow display.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class ArrowHUD : Component
	{
		public static readonly Color TriggerColorA = Calc.HexToColor("1BB7EE");
		public static readonly Color TriggerColorB = Calc.HexToColor("FFFFFF");

		private const int SHOW_TIME = 60;
		private const int START_SHOW_TIME = 90;
		private const int FAIL_TIME = 30;
		private const int ICON_SEP = 4;
		private static readonly Vector2 Offset = new Vector2(0f, -20f);

		// Indexed by the numeric value of ArrowTypes.
		private static readonly string[] IconNames = new string[]
		{
			"arrow", "bombArrow", "superBombArrow", "laserArrow", "brambleArrow", "drillArrow",
			"boltArrow", "squeakyArrow", "featherArrow", "triggerArrow", "prismArrow"
		};

		private Subtexture[] icons;
		private Subtexture emptyIcon;
		private float showCounter;
		private float failCounter;
		private float emptyCounter;

		public ArrowHUD()
			: base(true, false)
		{
			icons = new Subtexture[IconNames.Length];
			for (int i = 0; i < icons.Length; i++)
				icons[i] = TFGame.Atlas["player/arrowHUD/" + IconNames[i]];
			emptyIcon = TFGame.Atlas["player/noArrowHUD"];
		}

		public void ShowAtStart()
		{
			showCounter = START_SHOW_TIME;
		}

		public void OnShoot()
		{
			showCounter = SHOW_TIME;
			emptyCounter = 0;
		}

		public void OnShootFail()
		{
			showCounter = 0;
			emptyCounter = SHOW_TIME;
		}

		public void OnCollectArrow()
		{
			showCounter = SHOW_TIME;
			emptyCounter = failCounter = 0;
		}

		public void OnCollectArrowFail()
		{
			showCounter = SHOW_TIME;
			failCounter = FAIL_TIME;
		}

		public override void Update()
		{
			showCounter -= Engine.TimeMult;
			failCounter -= Engine.TimeMult;
			emptyCounter -= Engine.TimeMult;
		}

		public override void Render()
		{
			Player player = Entity as Player;
			Vector2 at = Entity.Position + Offset;
			int frame = (int)player.Level.FrameCounter;
			if (showCounter > 0 && player.Arrows.Count > 0)
			{
				if (failCounter > 0 && frame / 4 % 2 == 0)
					return;
				// Centred row: 3 icons start at -6 and sit at -6, -2 and 2.
				float startX = -ICON_SEP * player.Arrows.Count * 0.5f;
				for (int i = 0; i < player.Arrows.Count; i++)
				{
					int type = (int)player.Arrows.Arrows[i];
					Draw.Texture(icons[type], Calc.Floor(at + new Vector2(startX + ICON_SEP * i, 0f)), Arrow.Colors[type]);
				}
			}
			else if (emptyCounter > 0 || (showCounter > 0 && player.Arrows.Count == 0))
				Draw.TextureCentered(emptyIcon, at + new Vector2(0f, 4f), Arrow.NoneColors[frame / 6 % Arrow.NoneColors.Length]);
		}
	}
}
