/*
 * Map-screen entities for custom towers. WorkshopModeOverlay asks whether to apply a tower's
 * recommended mode and variant preset, then slides out. Its Finish step adds a TeamSelectOverlay
 * or a WorkshopMapLoader. On its first Update the loader installs the tower's level system and, in
 * apply mode, saves the old mode and variants before replacing them. It then stops the music,
 * zooms into the tower and removes itself. WorkshopNoLevels slides a text hint on and off screen.
 * WorkshopPortal is a pooled sprite that opens at a map button and closes once the selection
 * leaves that button.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	/// <summary>
	/// All of its work happens on the first Update after it is added, after which it removes
	/// itself.
	/// </summary>
	public class WorkshopMapLoader : Entity
	{
		private MapScene map;
		private TowerMapData data;
		private Task task;
		private CustomLevelSystem system;
		private bool applyMode;

		public WorkshopMapLoader(MapScene map, TowerMapData data, bool applyMode = false) : base(0)
		{
			this.map = map;
			this.data = data;
			this.applyMode = applyMode;
			// system is null if the tower's level system is not a CustomLevelSystem, and the
			// apply-mode branch of Update then throws on system.OldMode.
			Load();
		}

		public override void Update()
		{
			base.Update();
			MainMenu.VersusMatchSettings.LevelSystem = system;
			if (applyMode)
			{
				// The current mode and variants are stored before being overwritten. Reversing
				// these steps would record the tower's own settings as the old ones.
				system.OldMode = new Modes?(MainMenu.VersusMatchSettings.Mode);
				system.OldVariants = MainMenu.VersusMatchSettings.Variants.GetPreset();
				MainMenu.VersusMatchSettings.Mode = WorkshopModeOverlay.ModeFromRecommended(data.RecommendedMode, MainMenu.VersusMatchSettings.Mode);
				MainMenu.VersusMatchSettings.Variants.ApplyPreset(data.Variants);
				if (SaveData.Instance.Options.RemoveScrollEffects)
					MainMenu.VersusMatchSettings.Variants.DisableScrollEffects();
			}
			global::Monocle.Music.Stop();
			map.DoEnterAreaZoom(data.Position);
			RemoveSelf();
		}

		private void Load()
		{
			system = this.data.GetLevelSystem() as CustomLevelSystem;
		}
	}

	/// <summary>
	/// result true means APPLY is selected. Input is ignored until the slide-in tween completes,
	/// and again once Confirm or Cancel starts the slide-out.
	/// </summary>
	public class WorkshopModeOverlay : Entity
	{
		private static readonly global::Microsoft.Xna.Framework.Color SelectionA = Calc.HexToColor("F87858");
		private static readonly global::Microsoft.Xna.Framework.Color SelectionB = Calc.HexToColor("F7BB59");
		private static readonly global::Microsoft.Xna.Framework.Color NotSelection = Calc.HexToColor("F8F8F8");
		private const int AT_Y = 110;

		private CustomMapButton button;
		public CustomMapButton Button { get => button; private set => button = value; }
		private Subtexture[] icons;
		private bool canControl;
		private Wiggler selectionWiggler;
		private bool selectionFlash;
		private bool result;

		public WorkshopModeOverlay(CustomMapButton button, bool reverse) : base(0)
		{
			this.result = true;
			this.Position = new Vector2(480f, AT_Y);
			this.Depth = -1000;
			this.Button = button;
			// A separate MatchVariants object turns the tower's preset into icons without touching
			// the match settings.
			MatchVariants variants = new MatchVariants(true);
			variants.ApplyPreset(this.Button.Data.Variants);
			this.icons = variants.GetIcons(false);
			// Slides in over 10 ticks to x 160, starting from the left when reverse is set and
			// from the right otherwise.
			Vector2 from = new Vector2(reverse ? -160f : 480f, AT_Y);
			Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 10, true);
			tween.OnUpdate = t => this.Position = Vector2.Lerp(from, new Vector2(160f, AT_Y), t.Eased);
			tween.OnComplete = new Action<Tween>(this.OnTweenInComplete);
			this.Add(tween);
			this.selectionWiggler = Wiggler.Create(20, 4f);
			this.Add(this.selectionWiggler);
		}

		public override void Update()
		{
			base.Update();
			if (this.Scene.OnInterval(4))
				this.selectionFlash = !this.selectionFlash;
			if (this.canControl)
			{
				// Down acts only while APPLY is selected and Up only while DON'T is selected, so
				// pressing toward the end that is already selected does nothing.
				if (MenuInput.Down && this.result)
				{
					this.result = false;
					this.selectionWiggler.Start();
					Sounds.ui_move1.Play();
				}
				else if (MenuInput.Up && !this.result)
				{
					this.result = true;
					this.selectionWiggler.Start();
					Sounds.ui_move1.Play();
				}
				else if (MenuInput.Confirm)
					this.Confirm();
				else if (MenuInput.Back)
					this.Cancel();
			}
		}

		public override void Render()
		{
			base.Render();
			// Icons wrap at 11 per row. Example: 14 icons give 2 rows of width 11 and a panel
			// height of 2*20+70 = 110, or 130 when the mode banner is shown.
			int iconRows = (int)Math.Ceiling((double)((float)this.icons.Length / 11f));
			int iconColumns = Math.Min(this.icons.Length, 11);
			int panelHeight = iconRows * 20 + 70;
			if (this.Button.Data.RecommendedMode != TowerMapData.RecommendedModes.Any)
				panelHeight += 20;
			MenuPanel.DrawPanel(this.X - 120f, (float)((double)this.Y - (double)panelHeight / 2.0), 240f, (float)panelHeight);
			if (this.Button.Data.RecommendedMode != TowerMapData.RecommendedModes.Any)
			{
				Vector2 position = this.Position + new Vector2(0.0f, (float)(-(double)panelHeight / 2.0 + 38.0));
				string text;
				Color color;
				switch (this.Button.Data.RecommendedMode)
				{
					case TowerMapData.RecommendedModes.LastManStanding:
						text = "LAST MAN STANDING";
						color = VersusStart.LastManStandingColor;
						break;
					case TowerMapData.RecommendedModes.TeamDeathmatch:
						text = "TEAM DEATHMATCH";
						color = VersusStart.TeamDeathmatchColor;
						break;
					default:
						text = "HEADHUNTERS";
						color = VersusStart.HeadHuntersColor;
						break;
				}
				Color c = color * (this.result ? 1f : 0.5f);
				Draw.TextCentered(TFGame.Font, text, position, c);
				Draw.Line(position + new Vector2(-80f, 6f), position + new Vector2(80f, 6f), c);
			}
			int modeOffset = 0;
			if (this.Button.Data.RecommendedMode != TowerMapData.RecommendedModes.Any)
				modeOffset = 10;
			// The mode banner and the icons are drawn at half strength while DON'T is selected.
			Color iconColor = Color.White * (this.result ? 1f : 0.5f);
			Vector2 iconPosition = this.Position + new Vector2((float)((iconColumns - 1) * 18) * -0.5f, (float)((iconRows - 1) * 18) * -0.5f - 4f + (float)modeOffset);
			for (int index = 0; index < this.icons.Length; ++index)
			{
				// Only a partial last row is recentred. Example: with 14 icons, index 11 leaves 3,
				// so X becomes this.X - 18 and the three icons land at -18, 0 and +18.
				if (index >= 11 && index % 11 == 0 && this.icons.Length - index < 11)
					iconPosition.X = this.X + (float)((this.icons.Length - index - 1) * 18) * -0.5f;
				Draw.TextureCentered(this.icons[index], iconPosition + new Vector2((float)(18 * (index % 11)), (float)(18 * (index / 11))), iconColor);
			}
			Vector2 questionPosition = this.Position + new Vector2(0.0f, (float)(-(double)panelHeight / 2.0 + 20.0));
			Draw.TextCentered(TFGame.Font, "USE THIS TOWER'S GAME MODE?", questionPosition, Color.White);
			Vector2 applyPosition = this.Position + new Vector2(0.0f, (float)((double)panelHeight / 2.0 - 28.0));
			Vector2 dontPosition = applyPosition + new Vector2(0.0f, 10f);
			Color applyColor;
			Color dontColor;
			if (this.result)
			{
				applyPosition.X += this.selectionWiggler.Value * 3f;
				applyColor = this.selectionFlash ? WorkshopModeOverlay.SelectionA : WorkshopModeOverlay.SelectionB;
				dontColor = WorkshopModeOverlay.NotSelection;
			}
			else
			{
				dontPosition.X += this.selectionWiggler.Value * 3f;
				applyColor = WorkshopModeOverlay.NotSelection;
				dontColor = this.selectionFlash ? WorkshopModeOverlay.SelectionA : WorkshopModeOverlay.SelectionB;
			}
			Draw.TextCentered(TFGame.Font, this.result ? "> APPLY" : "APPLY", applyPosition, applyColor);
			Draw.TextCentered(TFGame.Font, !this.result ? "> DON'T" : "DON'T", dontPosition, dontColor);
		}

		/// <summary>
		/// Slides out to the left, and Finish then adds the next step.
		/// </summary>
		public void Confirm()
		{
			Sounds.ui_click.Play();
			this.canControl = false;
			this.TweenOut(new Action(this.Finish), false);
		}

		/// <summary>
		/// APPLY opens team selection first when the tower needs teams, and otherwise starts the
		/// loader in apply mode. DON'T starts the loader and leaves the current mode and variants
		/// unchanged.
		/// </summary>
		private void Finish()
		{
			if (this.result)
			{
				if (this.Button.Data.ShouldPickTeams)
					this.Scene.Add<TeamSelectOverlay>(new TeamSelectOverlay(this.Button));
				else
					this.Scene.Add<WorkshopMapLoader>(new WorkshopMapLoader(this.Button.Map, this.Button.Data, true));
			}
			else
				this.Scene.Add<WorkshopMapLoader>(new WorkshopMapLoader(this.Button.Map, this.Button.Data, false));
		}

		/// <summary>
		/// Any, and any value not listed here, keeps current.
		/// </summary>
		public static Modes ModeFromRecommended(TowerMapData.RecommendedModes recommended, Modes current)
		{
			switch (recommended)
			{
				case TowerMapData.RecommendedModes.HeadHunters:
					return Modes.HeadHunters;
				case TowerMapData.RecommendedModes.LastManStanding:
					return Modes.LastManStanding;
				case TowerMapData.RecommendedModes.TeamDeathmatch:
					return Modes.TeamDeathmatch;
				default:
					return current;
			}
		}

		/// <summary>
		/// The casts require the scene to be a MapScene. The overlay slides out to the right before
		/// the map buttons tween back in.
		/// </summary>
		public void Cancel()
		{
			Sounds.ui_clickBack.Play();
			this.canControl = false;
			((MapScene)this.Scene).MatchStarting = false;
			this.TweenOut(new Action(((MapScene)this.Scene).TweenInButtons), true);
		}

		/// <summary>
		/// Tweens from wherever the overlay is now. The callback runs before the overlay removes
		/// itself.
		/// </summary>
		private void TweenOut(Action onComplete, bool reverse)
		{
			Vector2 at = this.Position;
			Vector2 to = new Vector2(reverse ? 480f : -160f, AT_Y);
			Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 10, true);
			tween.OnUpdate = t => this.Position = Vector2.Lerp(at, to, t.Eased);
			tween.OnComplete = t =>
			{
				if (onComplete != null)
					onComplete();
				this.RemoveSelf();
			};
			this.Add(tween);
		}

		private void OnTweenInComplete(Tween t)
		{
			this.canControl = true;
		}
	}

	public class WorkshopNoLevels : Entity
	{
		/// <summary>
		/// Rises from y 280 to 200 over 15 ticks, and TweenOut moves it back down and removes it.
		/// </summary>
		public WorkshopNoLevels() : base(0)
		{
			Vector2 from = new Vector2(160f, 280f);
			Vector2 to = new Vector2(160f, 200f);
			Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 15, true);
			tween.OnUpdate = t => this.Position = Vector2.Lerp(from, to, t.Eased);
			this.Add(tween);
		}

		public override void Render()
		{
			base.Render();
			Vector2 position = this.Position;
			Draw.OutlineTextCentered(TFGame.Font, "SELECT WORKSHOP FROM THE MAIN MENU", position);
			Draw.OutlineTextCentered(TFGame.Font, "TO CREATE CUSTOM VERSUS TOWERS!", position + new Vector2(0.0f, 10f));
			Subtexture back = MenuButtons.Back;
			// Without a back-button texture, the prompt row is skipped.
			if (back == null)
				return;
			position += new Vector2(0.0f, 26f);
			float x = TFGame.Font.MeasureString("BACK").X;
			// The icon and label are centred as one group with a 6-pixel gap. Example: a 16-wide
			// icon and 24-wide text give a total width of 46, an icon centre at -15 and a text
			// centre at 11.
			float totalWidth = back.Width + 6f + x;
			Draw.TextureCentered(back, position + new Vector2((float)(-(double)totalWidth / 2.0) + (float)(back.Width / 2), 0.0f), Color.White);
			Draw.OutlineTextCentered(TFGame.Font, "BACK", position + new Vector2((float)((double)totalWidth / 2.0 - (double)x / 2.0), 0.0f));
		}

		public void TweenOut()
		{
			Vector2 from = this.Position;
			Vector2 to = new Vector2(160f, 280f);
			Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 15, true);
			tween.OnUpdate = t => this.Position = Vector2.Lerp(from, to, t.Eased);
			tween.OnComplete = t => this.RemoveSelf();
			this.Add(tween);
		}
	}

	public class WorkshopPortal : Entity
	{
		public static void Open(MapScene scene, MapButton button, Vector2 position)
		{
			// Takes an instance from Cache, and Removed returns it there.
			scene.Add<WorkshopPortal>(Cache.Create<WorkshopPortal>().Init(button, position));
		}

		private Sprite<string> sprite;
		private MapButton button;

		public WorkshopPortal() : base(0)
		{
			this.LayerIndex = -1;
			this.Depth = -500;
			this.sprite = TFGame.MenuSpriteData.GetSpriteString("customPortal");
			this.sprite.Play("idle");
			this.Add(this.sprite);
			// When the "up" opening animation ends, it hands over to the "idleUp" loop. When the
			// closing "down" animation ends, the entity is removed.
			this.sprite.OnAnimationComplete = s =>
		   {
			   if (s.CurrentAnimID == "up")
			   {
				   s.Play("idleUp");
				   return;
			   }
			   else if (!(s.CurrentAnimID == "down"))
				   return;
			   this.RemoveSelf();
		   };
		}

		public override void Removed()
		{
			base.Removed();
			Cache.Store<WorkshopPortal>(this);
		}
		
		/// <summary>
		/// Per-use state is set here rather than in the constructor, so each instance taken from
		/// Cache starts with its own button and the opening animation.
		/// </summary>
		public WorkshopPortal Init(MapButton button, Vector2 position)
		{
			this.button = button;
			this.Position = position;
			this.sprite.Play("up", true);
			Sounds.sfx_mapWarpOpen.Play();
			return this;
		}
		
		public override void Update()
		{
			base.Update();
			// A null button means Close has already run, so the close sound and animation start
			// only once, as soon as the map selection leaves the button.
			if (this.button == null || ((MapScene)this.Scene).Selection == this.button)
				return;
			this.Close();
		}

		public void Close()
		{
			this.button = null;
			this.sprite.Play("down", true);
			Sounds.sfx_mapWarpClose.Play();
		}
	}

	/// <summary>
	/// A depth-0 entity with no behaviour of its own.
	/// </summary>
	public class WorkshopRateOverlay : Entity
	{
		public WorkshopRateOverlay() : base(0)
		{
		}
	}

	/// <summary>
	/// Likewise an empty depth-0 entity.
	/// </summary>
	public class WorkshopSubscribeOverlay : Entity
	{
		public WorkshopSubscribeOverlay() : base(0)
		{
		}
	}
}
