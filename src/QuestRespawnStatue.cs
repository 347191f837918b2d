/*
 * Raises a player's statue out of the floor in co-op play, waits for three presses from that
 * player, then breaks it and spawns the player through QuestRoundLogic. One coroutine drives the
 * whole sequence, while Update turns the shared shakeCounter into a sideways jitter and Render
 * clips both images to the part that has risen.
 */
using System.Collections;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class QuestRespawnStatue : LevelEntity
	{
		private const int HEIGHT = 20;

		private Image sprite;
		private Image glow;
		private SineWave sine;
		private PlayerIndicator indicator;
		private float shakeCounter;

		public int PlayerIndex { get; private set; }

		public QuestRespawnStatue(Vector2 position, QuestRoundLogic quest, int playerIndex)
			: base(position)
		{
			Depth = -99;
			PlayerIndex = playerIndex;
			Tag(GameTags.LightSource);
			Tag(GameTags.RespawnStatue);
			
			LightRadius = 100f;
			LightAlpha = 0f;
			LightColor = Calc.Invert(Color.Lerp(ArcherData.GetColorB(playerIndex, Allegiance.Neutral), Color.White, 0.5f));
			var method = ArcherData.Get(TFGame.Characters[playerIndex], TFGame.AltSelect[playerIndex]);

			glow = new Image(method.Statue.Glow, null);
			Add(glow);
			sprite = new Image(method.Statue.Image, null);
			// Both images share the origin (8, HEIGHT). sprite.Y starts at the image height, which
			// pushes the statue down, and the rise tween lerps Y from HEIGHT to 0.
			glow.Origin = (sprite.Origin = new Vector2(8f, HEIGHT));
			sprite.Y = (float)sprite.Height;
				
			Add(sprite);
			Add(sine = new SineWave(120));
			Add(new Coroutine(Sequence(quest, playerIndex)));
		}

		public override void Added()
		{
			base.Added();
			// Faces toward x 160, but turns the other way if a solid sits 12 pixels ahead at Y - 5
			// and the opposite side is open.
			Facing facing = ((X > 160f) ? Facing.Left : Facing.Right);
			if (Level.CollideCheck(new Vector2(X + (int)facing * 12, Y - 5f), GameTags.Solid) && !Level.CollideCheck(new Vector2(X + (int)facing * -12, Y - 5f), GameTags.Solid))
			{
				facing = (Facing)(-(int)facing);
			}
			sprite.Scale.X = (glow.Scale.X = (int)facing);
		}

		public override void Update()
		{
			base.Update();
			if (shakeCounter > 0f)
			{
				// The countdown is scaled by TimeMult, and when it reaches zero the sprite snaps
				// back to x 0.
				shakeCounter -= Engine.TimeMult;
				if (shakeCounter <= 0f)
				{
					sprite.X = 0f;
				}
				else
				{
					sprite.X = Calc.Choose(Calc.Random, new int[] { -1, 1 });
				}
			}
		}

		public override void Render()
		{
			// The visible height grows as the statue rises: at sprite.Y 12.5 the clip is ceil(7.5)
			// = 8 pixels, and at Y 0 it is the full HEIGHT.
			int num = (int)System.Math.Ceiling((double)(HEIGHT - sprite.Y));
			sprite.ClipRect.Height = (glow.ClipRect.Height = num);
			glow.Position = sprite.Position;
			glow.Color = Color.White * (0.5f + 0.3f * sine.Value);
			sprite.DrawOutline(1);
			sprite.DrawOutline(2);
			glow.Render();
			sprite.Render();
		}

		public void HUDRender()
		{
			// indicator is only created when Sequence first runs, so it may still be null here.
			if (indicator && indicator.Visible)
			{
				indicator.Render();
			}
		}

		private IEnumerator Sequence(QuestRoundLogic quest, int playerIndex)
		{
			indicator = new PlayerIndicator(Vector2.UnitY * -6f, playerIndex, false);
			indicator.Visible = true;
			Add(indicator);
			Sounds.sfx_respawn2Rise.Play(X, 1f);
			Tween tween = Tween.Create(Tween.TweenMode.Oneshot, null, 30, true);
			tween.OnUpdate = delegate(Tween t)
			{
				sprite.Y = MathHelper.Lerp((float)HEIGHT, 0f, t.Eased);
				sprite.X = Calc.Choose(Calc.Random, new int[] { -1, 0, 1 });
				TFGame.PlayerInputs[playerIndex].Rumble(0.2f, 3);
				LightAlpha = System.Math.Min(1f, t.Eased * 4f);
			};
			Add(tween);
			yield return 30;
			for (int u = 0; u < 3; u++)
			{
				sprite.X = 0f;
				// Polls this player's input once per frame until jump or any menu direction is
				// pressed.
				for (PlayerInput input = TFGame.PlayerInputs[playerIndex];;)
				{
					InputState state = input.GetState();
					if (state.JumpPressed || input.MenuLeft || input.MenuRight || input.MenuUp || input.MenuDown)
					{
						break;
					}
					yield return null;
				}
				if (u == 0)
				{
					Sounds.sfx_respawn3Mash1.Play(X, 1f);
				}
				else if (u == 1)
				{
					Sounds.sfx_respawn3Mash2.Play(X, 1f);
				}
				else
				{
					Sounds.sfx_respawn3Mash3.Play(X, 1f);
				}
				int num2 = u;
				// The rumble gets stronger with each press: 0.3, then 0.5, then 0.7.
				TFGame.PlayerInputs[playerIndex].Rumble(0.3f + 0.2f * (float)num2, 10);
				shakeCounter = 6f;
				yield return 5;
			}
			shakeCounter = 10f;
			yield return 10;
			Sounds.sfx_respawn4Break.Play(X, 1f);
			TFGame.PlayerInputs[playerIndex].Rumble(1f, 20);
			Explosion.Spawn(Level, Position + Vector2.UnitY * -5f, playerIndex, false, false, false);
			quest.SpawnPlayer(playerIndex, true).Flash(120, null);
			// Stops drawing and colliding at spawn, then stays two more frames before passing its
			// light to a LightFade and removing itself.
			Visible = (Collidable = false);
			yield return 2;
			LightFade li = Cache.Create<LightFade>();
			li.Init(this, null);
			Level.Add(li);
			RemoveSelf();
			yield break;
		}
	}
}
