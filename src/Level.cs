/*
 * The gameplay scene of one round. It holds the level XML, the terrain, the backgrounds, the
 * lighting, the particle systems, the orb effects and the replay recorder, builds the placed
 * objects named in the level XML, and answers position and player queries for the round logic.
 * Each Update checks the pause input, shakes the screen, runs the round logic and orb effects,
 * and updates the layers that the frozen or paused state leaves running.
 * Layers: -4 background, -3 back details, 0 gameplay, 1 foreground, 2 darkness and player marks,
 * 3 HUD and 4 pause menu (both fixed on screen), 5 replay viewer, 6 lighting (draws into its
 * canvas only).
 */
using System.Collections.Generic;
using System.Xml;
using Monocle;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TowerFall
{
	public class Level : Scene
	{
		public const int WIDTH = 320;
		public const int HEIGHT = 240;
		private const int HOLD_PAUSE_FRAMES = 30;

		public Session Session { get; private set; }
		public XmlElement XML { get; private set; }
		public int LoadSeed;
		public LevelTiles Tiles;
		public LevelBGTiles BGTiles;
		public LightingLayer LightingLayer { get; private set; }
		public OrbLogic OrbLogic;
		public ParticleSystem Particles { get; private set; }
		public ParticleSystem ParticlesBG { get; private set; }
		public ParticleSystem ParticlesFG { get; private set; }
		public ReplayRecorder ReplayRecorder { get; private set; }
		public ReplayViewer ReplayViewer { get; private set; }
		public KingIntro KingIntro { get; private set; }
		// Static: VersusStart reads them before it is in a level.
		public static int FullWidth { get; private set; } = WIDTH;
		public static int FullHeight { get; private set; } = HEIGHT;

		public bool Ending;
		public bool CanEnd = true;
		public bool Frozen;
		public bool Paused;

		private Background background;
		private Background foreground;
		private Layer bgLayer;
		private Layer gameplayLayer;
		private Layer marksLayer;
		private Layer hudLayer;
		private int shakeTimer;
		private bool variantsStarted;
		private int[] holdCounters = new int[4];
		private bool[] attached = new bool[4];

		public Level(Session session, XmlElement xml)
		{
			Session = session;
			XML = xml;
			FullWidth = Calc.AttrInt(xml, "width", WIDTH);
			FullHeight = Calc.AttrInt(xml, "height", HEIGHT);

			TowerTheme theme = session.MatchSettings.LevelSystem.Theme;
			SetLayer(-3, bgLayer = new Layer());
			SetLayer(0, gameplayLayer = new Layer());
			SetLayer(2, marksLayer = new DarknessLayer());
			SetLayer(3, hudLayer = new Layer(0f));
			SetLayer(4, new Layer(0f));
			SetLayer(6, LightingLayer = new LightingLayer(theme.DarknessColor));
			LightingLayer.TargetAlpha = theme.DarknessOpacity;

			Add(ParticlesBG = new ParticleSystem(-3, -100, 500));
			Add(Particles = new ParticleSystem(0, -100, 1000));
			Add(ParticlesFG = new ParticleSystem(0, -200000, 500));
			OrbLogic = new OrbLogic(this);

			if (SaveData.Instance.Options.ReplayMode != Options.ReplayModes.Off && !session.MatchSettings.SoloMode
				&& session.MatchSettings.Mode != Modes.EditorPreview)
			{
				ReplayRecorder = new ReplayRecorder(this);
				SetLayer(5, ReplayViewer = new ReplayViewer());
			}

			for (int i = 0; i < 4; i++)
				attached[i] = TFGame.PlayerInputs[i] != null && TFGame.PlayerInputs[i].Attached;
		}

		public Background Background
		{
			get { return background; }
			set { background = value; if (value != null) SetLayer(-4, value); }
		}

		public Background Foreground
		{
			get { return foreground; }
			set { foreground = value; if (value != null) SetLayer(1, value); }
		}

		public float CameraY
		{
			get { return Camera.Y; }
		}

		public Rectangle LevelRect
		{
			get { return new Rectangle(0, 0, FullWidth, FullHeight); }
		}

		#region Entities from the level XML

		public void LoadEntity(XmlElement e)
		{
			bool cataclysm = Session.MatchSettings.LevelSystem.Theme.TowerType == MapButton.TowerType.Cataclysm;
			switch (e.Name)
			{
				case "BGLantern":
				case "BGTorch": Add(new BGTorch(e)); break;
				case "BGCrystal": Add(new BGCrystal(e)); break;
				case "BGSkeleton": Add(new BGSkeleton(e)); break;
				case "BGMushroom":
				case "MushroomEd": Add(new BGMushroom(e)); break;
				case "BGBigMushroom": Add(new BGBigMushroom(e)); break;
				case "Cobwebs": Add(new Cobwebs(e)); break;
				case "PirateBanner": Add(new PirateBanner(e, Tiles != null && Tiles.CollideCheck(Calc.Position(e) + Vector2.UnitY * 5))); break;
				case "Orb":
				case "OrbEd": Add(new Orb(e, false)); break;
				case "ExplodingOrb": Add(new Orb(e, true)); break;
				case "Spikeball": Add(new Spikeball(e)); break;
				case "SpikeBallEd": Add(new Spikeball(e, false)); break;
				case "ExplodingSpikeBallEd": Add(new Spikeball(e, true)); break;
				case "Icicle": Add(new Icicle(e)); break;
				case "Ice": Add(new Ice(e)); break;
				case "HotCoals": Add(new HotCoals(e)); break;
				case "Mud": Add(new Mud(e)); break;
				case "CrackedPlatform": Add(new CrackedPlatform(e)); break;
				case "JumpPad": Add(new JumpPad(e)); break;
				case "MovingPlatform": Add(new MovingPlatform(e, cataclysm)); break;
				case "SensorBlock": Add(new SensorBlock(e, cataclysm)); break;
				case "CataclysmBlock": Add(new CataclysmBlock(e)); break;
				case "MoonGlassBlock": Add(new MoonGlassBlock(e)); break;
				case "ProximityBlock": Add(new ProximityBlock(e)); break;
				case "CrumbleBlock": Add(new CrumbleBlock(e)); break;
				case "CrumbleWall": Add(new CrumbleWall(e)); break;
				case "RedSwitchBlock": Add(new SwitchBlock(e, SwitchBlock.SwitchColor.Red)); break;
				case "BlueSwitchBlock": Add(new SwitchBlock(e, SwitchBlock.SwitchColor.Blue)); break;
				case "ShiftBlock": Add(new ShiftBlock(e)); break;
				case "GhostPlatform": Add(new GhostPlatform(e)); break;
				case "GraniteBlock": Add(new GraniteBlock(e)); break;
				case "LoopPlatform": Add(new LoopPlatform(e)); break;
				case "AppearPlatform": Add(new AppearPlatform(e)); break;
				case "RotatePlatform":
					Vector2 at = Calc.Position(e), pivot = Calc.FirstNode(e);
					int width = Calc.AttrInt(e, "width");
					Add(new RotatePlatform(at, width, pivot, (int)Vector2.Distance(at + Vector2.UnitX * width / 2, pivot), Calc.AttrFloat(e, "speed", 1)));
					break;
				case "FloorMiasma": Add(new FloorMiasma(Calc.Position(e), Calc.AttrInt(e, "width"), Calc.AttrInt(e, "group", 0))); break;
				case "FakeWall": Add(new FakeWall(e)); break;
				case "LockBlock": Add(new LockBlock(e)); break;
				case "Chain": Add(new Chain(e)); break;
				case "SnowClump":
				case "SnowEd": Add(new SnowClump(e)); break;
				case "WaterDrop": Add(new WaterDrop(e)); break;
				case "RainDrops": Add(new RainDrops(e)); break;
				case "GhostShipWindow": Add(new GhostShipWindow(e)); break;
				case "ExpandingTrigger": Add(new ExpandingTrigger(e)); break;
				case "Dummy": Add(new Dummy(e)); break;
				case "Target": Add(new Target(e)); break;
				case "Gem": Add(new Gem(e)); break;
				case "YellowArcherStatue": Add(new YellowArcherStatue(e)); break;
				case "WhiteArcherPrison": Add(WhiteArcherPrison.Spawn(e)); break;
				case "KingIntro": Add(KingIntro = new KingIntro(e)); break;
			}
		}

		public List<XmlElement> GetXMLEntities(string name)
		{
			List<XmlElement> list = new List<XmlElement>();
			if (XML["Entities"] != null)
				foreach (XmlElement e in XML["Entities"].GetElementsByTagName(name))
					list.Add(e);
			return list;
		}

		public List<Vector2> GetXMLPositions(string name)
		{
			return GetXMLEntities(name).ConvertAll(e => Calc.Position(e));
		}

		public Vector2 GetXMLFirstPosition(string name)
		{
			return Calc.Position(XML["Entities"][name]);
		}

		public bool HasXMLEntity(string name)
		{
			return XML["Entities"] != null && XML["Entities"][name] != null;
		}

		#endregion

		#region Players and enemies

		public List<Entity> Players
		{
			get { return this[GameTags.Player]; }
		}

		public int LivingPlayers
		{
			get
			{
				int count = 0;
				foreach (Player p in Players)
					if (!p.Dead)
						count++;
				return count;
			}
		}

		public Player Player
		{
			get
			{
				foreach (Player p in Players)
					if (!p.Dead)
						return p;
				return null;
			}
		}

		public Player GetPlayer(int playerIndex)
		{
			foreach (Player p in Players)
				if (p.PlayerIndex == playerIndex)
					return p;
			return null;
		}

		public bool IsPlayerAlive(int playerIndex)
		{
			Player p = GetPlayer(playerIndex);
			return p != null && !p.Dead;
		}

		public LevelEntity GetPlayerOrCorpse(int playerIndex)
		{
			if (IsPlayerAlive(playerIndex))
				return GetPlayer(playerIndex);
			foreach (PlayerCorpse c in this[GameTags.Corpse])
				if (c.PlayerIndex == playerIndex)
					return c;
			return null;
		}

		public bool AllEnemiesDead
		{
			get
			{
				foreach (QuestSpawnPortal portal in gameplayLayer.GetList<QuestSpawnPortal>())
					if (portal.QueuedSpawns > 0)
						return false;
				return this[GameTags.Enemy].Count == 0;
			}
		}

		public bool CanSpawnTreasure
		{
			get { return Session.TreasureSpawner != null; }
		}

		#endregion

		#region Effects

		public void ScreenShake(int frames)
		{
			// A negative count shakes until EndScreenShake; a shorter shake never cuts a longer one.
			if (shakeTimer >= 0 && (frames < 0 || frames > shakeTimer))
				shakeTimer = frames;
		}

		public void EndScreenShake()
		{
			shakeTimer = 0;
			Engine.Instance.Screen.OffsetAdd = Vector2.Zero;
		}

		public void DoDarkOrb()
		{
			OrbLogic.DoDarkOrb();
		}

		public void DoTimeOrb()
		{
			OrbLogic.DoTimeOrb(false);
		}

		public void CancelSlowMo()
		{
			if (OrbLogic != null)
				OrbLogic.CancelSlowMo();
		}

		#endregion

		public override void Update()
		{
			if (!Paused && !Frozen)
				CheckPause();

			bool running = !Paused && !Frozen;
			bgLayer.Active = gameplayLayer.Active = running;
			if (background != null)
				background.Active = running;
			if (foreground != null)
				foreground.Active = running;
			marksLayer.Active = hudLayer.Active = LightingLayer.Active = !Paused;

			if (!Paused && shakeTimer != 0)
			{
				if (shakeTimer > 0)
					shakeTimer--;
				Engine.Instance.Screen.OffsetAdd = shakeTimer == 0 ? Vector2.Zero : new Vector2(Calc.Random.Choose(-1, 0, 1), Calc.Random.Choose(-1, 0, 1));
			}

			if (running)
			{
				if (!variantsStarted && Session.RoundLogic.RoundStarted)
					StartVariants();
				Session.RoundLogic.OnUpdate();
				if (OrbLogic != null)
					OrbLogic.Update();
				if (ReplayRecorder != null && ReplayRecorder.Data == null)
					ReplayRecorder.RecordUpdate();
			}
			else if (Frozen && Ending && ReplayRecorder != null && ReplayRecorder.Data == null)
				ReplayRecorder.End();

			base.Update();
		}

		private void StartVariants()
		{
			variantsStarted = true;
			MatchVariants v = Session.MatchSettings.Variants;
			if (OrbLogic == null)
				return;
			// The dark world control darkens its own levels.
			if (v.AlwaysDark && Session.MatchSettings.Mode != Modes.DarkWorld)
				OrbLogic.DoDarkOrb();
			if (v.SlowTime)
				OrbLogic.DoTimeOrb(false);
			if (v.AlwaysLava)
				OrbLogic.DoLavaVariant();
			if (v.AlwaysScrolling)
				OrbLogic.StartScroll();
		}

		private void CheckPause()
		{
			PauseMenu.MenuType type;
			switch (Session.MatchSettings.Mode)
			{
				case Modes.EditorPreview: return;
				case Modes.Trials: type = PauseMenu.MenuType.TrialsPause; break;
				case Modes.Quest: type = PauseMenu.MenuType.QuestPause; break;
				case Modes.DarkWorld: type = PauseMenu.MenuType.DarkWorldPause; break;
				case Modes.EditorTest: type = PauseMenu.MenuType.EditorTestPause; break;
				case Modes.LevelTest: type = PauseMenu.MenuType.TestPause; break;
				default: type = PauseMenu.MenuType.VersusPause; break;
			}

			for (int i = 0; i < 4; i++)
			{
				PlayerInput input = TFGame.PlayerInputs[i];
				if (!TFGame.Players[i] || input == null)
					continue;

				// A controller that was just unplugged pauses with its index, so the menu names it.
				bool wasAttached = attached[i];
				attached[i] = input.Attached;
				if (wasAttached && !attached[i])
				{
					Pause(type, i);
					return;
				}

				bool start;
				if (SaveData.Instance.Options.HoldToPause)
				{
					holdCounters[i] = input.MenuStartCheck ? holdCounters[i] + 1 : 0;
					start = holdCounters[i] == HOLD_PAUSE_FRAMES;
				}
				else
					start = input.MenuStart;
				if (start)
				{
					Pause(type, -1);
					return;
				}
			}
		}

		private void Pause(PauseMenu.MenuType type, int controllerDisconnected)
		{
			Paused = true;
			for (int i = 0; i < 4; i++)
				holdCounters[i] = 0;
			Add(new PauseMenu(this, new Vector2(160, 120), type, controllerDisconnected));
		}

		public override void Render()
		{
			CoreRender(Engine.Instance.Screen.RenderTarget);
			if (ReplayRecorder != null && ReplayRecorder.Data == null && !Frozen && !Paused)
				ReplayRecorder.RecordRender();
			if (ReplayViewer != null && ReplayViewer.Visible)
			{
				Draw.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone);
				ReplayViewer.PostScreenRender();
				Draw.SpriteBatch.End();
			}
		}

		/// <summary>
		/// Draws every layer into the target and leaves it bound, so callers can draw on top.
		/// </summary>
		public void CoreRender(RenderTarget2D target)
		{
			Engine.Instance.GraphicsDevice.SetRenderTarget(target);
			Engine.Instance.GraphicsDevice.Clear(Color.Black);
			base.Render();
		}

		public override void End()
		{
			base.End();
			if (ReplayRecorder != null)
				ReplayRecorder.ClearFrames();
		}

		/// <summary>
		/// Darkens the level with the lighting canvas, then draws the player and enemy marks on
		/// top so they stay visible in the dark.
		/// </summary>
		private class DarknessLayer : GameplayLayer
		{
			public override void Render()
			{
				LightingLayer light = (Scene as Level).LightingLayer;
				if (light.Alpha > 0)
				{
					TFGame.LightingAlpha.SetValue(light.Alpha);
					Draw.SpriteBatch.Begin(SpriteSortMode.Deferred, light.BlendState, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, TFGame.LightingEffect);
					Draw.Texture(light.Canvas, Vector2.Zero, Color.White);
					Draw.SpriteBatch.End();
				}
				base.Render();
			}
		}
	}
}
