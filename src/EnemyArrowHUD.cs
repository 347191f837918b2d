/*
 * Draws the arrows an enemy holds as a centred row of small icons above it, with trigger-arrow
 * markers for level arrows tied to this enemy placed first. Update arms a 90-count timer the
 * moment the enemy runs out, so a blinking empty marker shows briefly. It also flips the trigger
 * colour between two values every 6 frames, and Render reads both.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class EnemyArrowHUD : Component
	{
		private const int EMPTY_SHOW_TIME = 90;

		private Enemy enemy;

		private Subtexture[] images;

		private Subtexture emptyImage;
		private Subtexture triggerImage;

		private Counter showCounter;

		private bool canShowCounter = true;

		private Color triggerColor;

		public EnemyArrowHUD(Enemy enemy) : base(true, true)
		{
			this.enemy = enemy;
			// Indexed by the numeric value of ArrowTypes, so this order must match that enum.
			this.images = new Subtexture[]
			{
				TFGame.Atlas["player/arrowHUD/arrow"],
				TFGame.Atlas["player/arrowHUD/bombArrow"],
				TFGame.Atlas["player/arrowHUD/superBombArrow"],
				TFGame.Atlas["player/arrowHUD/laserArrow"],
				TFGame.Atlas["player/arrowHUD/brambleArrow"],
				TFGame.Atlas["player/arrowHUD/drillArrow"],
				TFGame.Atlas["player/arrowHUD/boltArrow"],
				TFGame.Atlas["player/arrowHUD/squeakyArrow"],
				TFGame.Atlas["player/arrowHUD/featherArrow"],
				TFGame.Atlas["player/arrowHUD/triggerArrow"],
				TFGame.Atlas["player/arrowHUD/prismArrow"]
			};
			this.emptyImage = TFGame.Atlas["player/noArrowHUD"];
			this.triggerImage = TFGame.Atlas["player/arrowHUD/trigger"];
			this.showCounter = new Counter();
			this.triggerColor = ArrowHUD.TriggerColorA;
		}

		public override void Update()
		{
			// This fires once each time the list becomes empty. It is rearmed only after arrows
			// return, so staying empty doesn't restart the 90.
			if (this.canShowCounter)
			{
				if (this.enemy.Arrows.Empty)
				{
					this.canShowCounter = false;
					this.showCounter.Set(90);
				}
			}
			else if (!this.enemy.Arrows.Empty)
			{
				this.canShowCounter = true;
			}
			if (this.showCounter)
			{
				this.showCounter.Update();
			}
			if (this.enemy.Level.OnInterval(6))
			{
				if (this.triggerColor == ArrowHUD.TriggerColorA)
				{
					this.triggerColor = ArrowHUD.TriggerColorB;
					// The return keeps the line below from flipping the colour straight back.
					return;
				}
				this.triggerColor = ArrowHUD.TriggerColorA;
			}
		}

		public override void Render()
		{
			int triggerCount = 0;
			foreach (LevelEntity levelEntity in this.enemy.Level[GameTags.Arrow])
			{
				if (((Arrow)levelEntity).TriggerBelongsTo(this.enemy))
				{
					triggerCount++;
				}
			}
			int totalCount = this.enemy.Arrows.Arrows.Count + triggerCount;
			if (totalCount > 0)
			{
				Vector2 position = this.enemy.Position + this.enemy.ArrowHUDOffset;
				// The row is centred with 4 units per icon. For 3 icons startX is -6, giving icons
				// at -6, -2 and 2.
				float startX = -4f * ((float)totalCount * 0.5f);
				for (int i = 0; i < triggerCount; i++)
				{
					// Trigger markers come first and sit 2 lower. Held arrows follow, shifted past
					// them by triggerCount.
					Draw.Texture(this.triggerImage, Calc.Floor(position + new Vector2(startX, 2f) + new Vector2((float)(4 * i), 0f)), this.triggerColor);
				}
				for (int j = 0; j < this.enemy.Arrows.Arrows.Count; j++)
				{
					int arrowType = (int)this.enemy.Arrows.Arrows[j];
					Draw.Texture(this.images[arrowType], Calc.Floor(position + new Vector2(startX, 0f) + new Vector2((float)(4 * (j + triggerCount)), 0f)), Arrow.Colors[arrowType]);
				}
				return;
			}
			// The empty marker shows only when there are no icons to draw and the timer is
			// running. Its colour steps through NoneColors every 6 frames.
			if (this.showCounter)
			{
				Vector2 emptyPosition = this.enemy.Position + this.enemy.ArrowHUDOffset + new Vector2(0f, 4f);
				Draw.TextureCentered(this.emptyImage, emptyPosition, Arrow.NoneColors[(int)this.enemy.Level.FrameCounter / 6 % Arrow.NoneColors.Length]);
			}
		}
	}
}
