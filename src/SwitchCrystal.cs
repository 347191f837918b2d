/*
 * A crystal that toggles between red and blue when an arrow hits it, an explosion pushes it, or a
 * dodging player strikes its side. A switch caused by the player (any type except Force) also
 * switches every SwitchBlock in layer 0 and force-switches every other crystal there, so all
 * crystals stay in the same colour. After each switch, the new colour's sprite blinks for
 * FLASH_TIME frames, and then stopFlashAlarm restores the steady colours and the light. The
 * switching flag blocks a new switch during that window. Players can also land on top of the
 * crystal or bump against it, which plays squash-and-stretch tweens.
 */
using Monocle;
using Microsoft.Xna.Framework;
using System.Xml;

namespace TowerFall
{
	public class SwitchCrystal : LevelEntity
	{
		public static readonly Color ChangeColor = Calc.HexToColor("B8F8B8");
		private static readonly Color RedColor = Calc.HexToColor("F8A4C0");
		private static readonly Color BlueColor = Calc.HexToColor("A4E4FC");
		/// <summary>
		/// The light colours are stored inverted, and they follow the crystal's state: red, blue,
		/// or the green change colour during a switch.
		/// </summary>
		private static readonly Color ChangeLightColor = Calc.Invert(ChangeColor);
		private static readonly Color RedLightColor = Calc.Invert(Calc.HexToColor("F87858"));
		private static readonly Color BlueLightColor = Calc.Invert(Calc.HexToColor("3CBCFC"));

		public const int FLASH_INTERVAL = 5;
		public const int FLASH_TIME = 60;

		private SwitchBlock.SwitchColor color;
		private Sprite<int> blueSprite;
		private Sprite<int> redSprite;
		private Sprite<int> outlineSprite;
		private SineWave sine;
		private Tween tween;
		private Tween bumpTween;
		private Alarm flashAlarm;
		private Alarm stopFlashAlarm;
		/// <summary>
		/// Set when a dodge causes a switch, so one continuous contact cannot trigger it again.
		/// Update clears the flag once no player overlaps the crystal.
		/// </summary>
		private bool dashColliding;
		/// <summary>
		/// True from Switch until stopFlashAlarm fires 60 frames later. Any Switch call in between
		/// is ignored.
		/// </summary>
		private bool switching;

		public enum SwitchType
		{
			Force,
			Jump,
			Arrow,
			Dash
		}

		public SwitchCrystal(Vector2 position)
			: base(position)
		{
			this.EnableTarget();

			Tag(GameTags.Crushable, GameTags.PlayerSolid, GameTags.PlayerCollider);
			LightRadius = 40;
			LightColor = RedLightColor;

			color = SwitchBlock.SwitchColor.Red;
			Collider = new Hitbox(10, 18, -5, -7);

			outlineSprite = new Sprite<int>(Game.Atlas["switchCrystalOutline"], 18, 24);
			outlineSprite.Add(0, 0.1f, new int[] { 0, 1, 2, 3, 4, 5, 6, 7 });
			outlineSprite.Play(0);
			outlineSprite.CenterOrigin();
			outlineSprite.Color = RedColor;
			Add(outlineSprite);

			blueSprite = new Sprite<int>(Game.Atlas["switchCrystalBlue"], 16, 22);
			blueSprite.Add(0, 0.1f, new int[] { 0, 1, 2, 3, 4, 5, 6, 7 });
			blueSprite.Play(0);
			blueSprite.CenterOrigin();
			blueSprite.Visible = false;
			Add(blueSprite);

			redSprite = new Sprite<int>(Game.Atlas["switchCrystalRed"], 16, 22);
			redSprite.Add(0, 0.1f, new int[] { 0, 1, 2, 3, 4, 5, 6, 7 });
			redSprite.Play(0);
			redSprite.CenterOrigin();
			Add(redSprite);

			Add(sine = new SineWave(120));

			// While flashing, the current colour's sprite is toggled every FLASH_INTERVAL (5)
			// frames.
			Add(flashAlarm = new Alarm(Alarm.AlarmMode.Looping, delegate
			{
				if (color == SwitchBlock.SwitchColor.Red)
					redSprite.Visible = !redSprite.Visible;
				else
					blueSprite.Visible = !blueSprite.Visible;
			}, FLASH_INTERVAL, false));

			// After 60 frames, this stops the blinking, forces the current colour's sprite
			// visible, restores the normal light, and allows switching again.
			Add(stopFlashAlarm = new Alarm(Alarm.AlarmMode.Persist, delegate
			{
				flashAlarm.Stop();
				LightRadius = 40;
				if (color == SwitchBlock.SwitchColor.Red)
				{
					outlineSprite.Color = RedColor;
					LightColor = RedLightColor;
					redSprite.Visible = true;
				}
				else
				{
					outlineSprite.Color = BlueColor;
					LightColor = BlueLightColor;
					blueSprite.Visible = true;
				}
				switching = false;
			}, FLASH_TIME, false));

			tween = new Tween(Tween.TweenMode.Persist, Ease.BackIn, 20, false);
			// Over 20 frames the sprites settle from a wide, short squash (1.2 by 0.8) back to 1
			// by 1, and their animation rate eases from double speed back to normal.
			tween.OnStart = tween.OnUpdate = delegate(Tween t)
			{
				outlineSprite.Scale.X = redSprite.Scale.X = blueSprite.Scale.X = 1.2f - 0.2f * t.Eased;
				outlineSprite.Scale.Y = redSprite.Scale.Y = blueSprite.Scale.Y = 0.8f + 0.2f * t.Eased;
				outlineSprite.Rate = redSprite.Rate = blueSprite.Rate = 2 - t.Eased;
			};
			// The two tweens both write the sprites' scale, so each one stops the other when it
			// starts.
			tween.OnStart += delegate(Tween t)
			{
				bumpTween.Stop();
			};
			Add(tween);

			bumpTween = new Tween(Tween.TweenMode.Persist, Ease.BackIn, 10, false);
			// The side bump uses the opposite shape: the sprites start tall and narrow and settle
			// back over 10 frames.
			bumpTween.OnStart = bumpTween.OnUpdate = delegate(Tween t)
			{
				outlineSprite.Scale.X = redSprite.Scale.X = blueSprite.Scale.X = 0.8f + 0.2f * t.Eased;
				outlineSprite.Scale.Y = redSprite.Scale.Y = blueSprite.Scale.Y = 1.2f - 0.2f * t.Eased;
			};
			bumpTween.OnStart += delegate(Tween t)
			{
				tween.Stop();
			};
			Add(bumpTween);
		}

		public SwitchCrystal(XmlElement xml)
			: this(Calc.Position(xml))
		{
		}

		public override void OnArrowHit(Arrow arrow)
		{
			arrow.EnterFallMode(true);
			Switch(SwitchType.Arrow);
		}

		public override void OnExplodePush(Explosion explosion, Vector2 normal)
		{
			Switch(SwitchType.Arrow);
		}

		public override void OnPlayerCollide(Player player)
		{
			// Subtracting the player's speed gives their position on the previous frame. If their
			// feet were at most 4 pixels below the crystal's top, the contact counts as a landing.
			if (player.Bottom - player.Speed.Y <= Top + 4)
			{
				player.Bounce(Top, false);
				tween.Start();
			}
			else if (player.Top - player.Speed.Y >= Bottom - 4)
			{
				// The player hit the underside, so they are pushed flush below the crystal and
				// their vertical speed is cancelled.
				player.MoveV(Bottom - player.Top);
				player.Speed.Y = 0;
				tween.Start();
			}
			else
			{
				if (!dashColliding)
				{
					if (player.State == Player.PlayerStates.Dodging)
					{
						Switch(SwitchType.Dash);
						dashColliding = true;
					}
					else
					{
						bumpTween.Start();
						player.SideBounce(this);
					}
				}
			}
		}

		public override void Update()
		{
			base.Update();

			outlineSprite.Position.X = redSprite.Position.X = blueSprite.Position.X = sine.Value * 2;
			outlineSprite.Position.Y = redSprite.Position.Y = blueSprite.Position.Y = sine.ValueOverTwo * 2;

			if (dashColliding && !CollideCheck(GameTags.Player))
				dashColliding = false;

			if (this.Level.OnInterval(6))
			{
				// Particles are emitted only when the outline shows the settled colour, which
				// means none appear during the switch flash.
				if (outlineSprite.Color == (color == SwitchBlock.SwitchColor.Red ? RedColor : BlueColor))
					this.Level.ParticlesBG.Emit(color == SwitchBlock.SwitchColor.Red ? Particles.SwitchCrystalHitRed : Particles.SwitchCrystalHitBlue, Position + 
						outlineSprite.Position);
			}
		}

		public void Switch(SwitchType type)
		{
			if (switching)
				return;
			switching = true;
			
			// Both sprites are toggled below, and red starts out visible, so after the swap only
			// the new colour's sprite is shown.
			color = (color == SwitchBlock.SwitchColor.Red ? SwitchBlock.SwitchColor.Blue : SwitchBlock.SwitchColor.Red);
			LightRadius = 60;
			LightColor = ChangeLightColor;
			flashAlarm.Start();
			stopFlashAlarm.Start();
			redSprite.Visible = !redSprite.Visible;
			blueSprite.Visible = !blueSprite.Visible;
			outlineSprite.Color = ChangeColor;
			tween.Start();

			// Force switches do not spread further, so a chain of crystals cannot recurse. Each
			// crystal's own switching flag also stops a repeat while it is still flashing.
			if (type != SwitchType.Force)
			{
				foreach (SwitchBlock switchBlock in Level.Layers[0].GetList<SwitchBlock>())
					switchBlock.Switch();

				foreach (SwitchCrystal crystal in Level.Layers[0].GetList<SwitchCrystal>())
					if (crystal != this)
						crystal.Switch(SwitchType.Force);
			}

			Sounds.env_blockSwitch.Play(X);
		}
	}
}
