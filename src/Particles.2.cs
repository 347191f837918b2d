/*
 * Builds the game's particle presets once and publishes them through public static fields for
 * other code to read. Initialize creates base ParticleType presets and derives colour variants
 * from them with the ParticleType constructor that takes another type. It then groups the variants
 * into eight-entry per-player arrays and two-entry team arrays. It reads TFGame.Atlas textures and
 * the Player colour tables, so it has to run after both are loaded. Every field below holds its
 * default value until it has run.
 */
using System;
using Microsoft.Xna.Framework;
using Monocle;
using Microsoft.Xna.Framework.Graphics;

namespace TowerFall
{
	public static class Particles
	{
		/// <summary>
		/// Assigns every field of the class. It indexes Player.LightColors at 0 through 7 and
		/// Player.Colors at 4 through 7, so both tables need at least eight entries or the indexing
		/// fails. Calling it again builds fresh presets and replaces every field.
		/// </summary>
		public static void Initialize()
		{
			// Base preset for the Dash set. DirectionRange of π spans 180 degrees around Direction
			// 0. The positive Y acceleration pulls particles downward, because Y grows downward in
			// XNA screen coordinates.
			var greenIdle = new ParticleType
			{
				Color = Calc.HexToColor("B8F8B8"),
				Color2 = Calc.HexToColor("00B800"),
				ColorSwitch = 4,
				Size = 1,
				SizeRange = 1,
				Speed = 0.12f,
				SpeedRange = 0.08f,
				Direction = 0,
				DirectionRange = (float)Math.PI,
				Acceleration = new Vector2(0, 0.015f),
				Life = 30,
				LifeRange = 15,
			};
			// Each Dash variant is built from greenIdle and overrides only Color and Color2, so
			// changing motion, size or life for the whole set means editing greenIdle.
			var blueIdle = new ParticleType(greenIdle)
			{
				Color = Calc.HexToColor("A4E4FC"),
				Color2 = Calc.HexToColor("0078F8"),
			};
			var pinkIdle = new ParticleType(greenIdle)
			{
				Color = Calc.HexToColor("F8B8F8"),
				Color2 = Calc.HexToColor("D800CC"),
			};
			var yellowIdle = new ParticleType(greenIdle)
			{
				Color = Calc.HexToColor("F8D878"),
				Color2 = Calc.HexToColor("503000"),
			};
			// Variants 4 to 7 take their colour pair from Player.LightColors and Player.Colors at
			// the same index, for example orangeIdle from index 4. Variants 0 to 3 use literal hex
			// colours instead.
			var orangeIdle = new ParticleType(greenIdle)
			{
				Color = Player.LightColors[4],
				Color2 = Player.Colors[4]
			};
			var tealIdle = new ParticleType(greenIdle)
			{
				Color = Player.LightColors[5],
				Color2 = Player.Colors[5]
			};
			var purpleIdle = new ParticleType(greenIdle)
			{
				Color = Player.LightColors[6],
				Color2 = Player.Colors[6]
			};
			var pearlIdle = new ParticleType(greenIdle)
			{
				Color = Player.LightColors[7],
				Color2 = Player.Colors[7]
			};
			var teamIdle = new ParticleType(greenIdle)
			{
				Color = Calc.HexToColor("FF6338"),
				Color2 = Calc.HexToColor("AD4126"),
			};
			// Dash holds eight entries, and for entries 4 to 7 the position equals the Player
			// colour index used to build it, so Dash[4] uses LightColors[4]. Any index past 7 is
			// out of range.
			Dash = new ParticleType[]
			{
				greenIdle,
				blueIdle,
				pinkIdle,
				yellowIdle,
				orangeIdle,
				tealIdle,
				purpleIdle,
				pearlIdle,
			};
			// Two-entry team set. Index 0 is the same blueIdle placed at Dash[1], and index 1 is
			// the team colour preset. TeamLaserArrowGlow, TeamLaserArrowTrail and TeamDust follow
			// the same pattern.
			TeamDash = new ParticleType[] { blueIdle, teamIdle };

			// The glow base sets no Speed, Direction or Acceleration, so those stay at
			// ParticleType's defaults. Its variants below change only Color and Color2.
			var laserArrow = new ParticleType()
			{
				Color = Calc.HexToColor("58F898"),
				Color2 = Calc.HexToColor("00B800"),
				ColorSwitch = 4,
				Size = 1,
				SizeRange = 1,
				Life = 10,
				LifeRange = 4
			};
			var laserArrowBlue = new ParticleType(laserArrow)
			{
				Color = Calc.HexToColor("A4E4FC"),
				Color2 = Calc.HexToColor("0078F8")
			};
			var laserArrowPink = new ParticleType(laserArrow)
			{
				Color = Calc.HexToColor("F8B8F8"),
				Color2 = Calc.HexToColor("D800CC")
			};
			var laserArrowYellow = new ParticleType(laserArrow)
			{
				Color = Calc.HexToColor("F8D878"),
				Color2 = Calc.HexToColor("AC7C00")
			};
			var laserArrowOrange = new ParticleType(laserArrow)
			{
				Color = Player.LightColors[4],
				Color2 = Player.Colors[4]
			};
			var laserArrowTeal = new ParticleType(laserArrow)
			{
				Color = Player.LightColors[5],
				Color2 = Player.Colors[5]
			};
			var laserArrowPurple = new ParticleType(laserArrow)
			{
				Color = Player.LightColors[6],
				Color2 = Player.Colors[6]
			};
			var laserArrowPearl = new ParticleType(laserArrow)
			{
				Color = Player.LightColors[7],
				Color2 = Player.Colors[7]
			};
			// Kept in its own field and also reused as entry 1 of TeamLaserArrowGlow.
			EnemyLaserArrowGlow = new ParticleType(laserArrow)
			{
				Color = Calc.HexToColor("F87858"),
				Color2 = Calc.HexToColor("F83800"),
			};
			LaserArrowGlow = new ParticleType[]
			{
				laserArrow,
				laserArrowBlue,
				laserArrowPink,
				laserArrowYellow,
				laserArrowOrange,
				laserArrowTeal,
				laserArrowPurple,
				laserArrowPearl,
			};
			TeamLaserArrowGlow = new ParticleType[] { laserArrowBlue, EnemyLaserArrowGlow };

			// The trail base draws the laser arrow atlas image as its Source. It uses ColorSwitch
			// 2 and SizeRange 0, where the glow base uses 4 and 1.
			var laserArrowTrail = new ParticleType()
			{
				Color = Calc.HexToColor("58F898"),
				Color2 = Calc.HexToColor("00B800"),
				Source = TFGame.Atlas["arrows/laserArrow"],
				ColorSwitch = 2,
				Size = 1,
				SizeRange = 0,
				Life = 8,
				LifeRange = 4
			};
			var laserArrowTrailBlue = new ParticleType(laserArrowTrail)
			{
				Color = Calc.HexToColor("A4E4FC"),
				Color2 = Calc.HexToColor("0078F8")
			};
			var laserArrowTrailPink = new ParticleType(laserArrowTrail)
			{
				Color = Calc.HexToColor("F8B8F8"),
				Color2 = Calc.HexToColor("D800CC")
			};
			var laserArrowTrailYellow = new ParticleType(laserArrowTrail)
			{
				Color = Calc.HexToColor("F8D878"),
				Color2 = Calc.HexToColor("AC7C00")
			};
			var laserArrowTrailOrange = new ParticleType(laserArrowTrail)
			{
				Color = Player.LightColors[4],
				Color2 = Player.Colors[4]
			};
			var laserArrowTrailTeal = new ParticleType(laserArrowTrail)
			{
				Color = Player.LightColors[5],
				Color2 = Player.Colors[5]
			};
			var laserArrowTrailPurple = new ParticleType(laserArrowTrail)
			{
				Color = Player.LightColors[6],
				Color2 = Player.Colors[6]
			};
			var laserArrowTrailPearl = new ParticleType(laserArrowTrail)
			{
				Color = Player.LightColors[7],
				Color2 = Player.Colors[7]
			};
			// Standalone enemy trail, also placed at TeamLaserArrowTrail[1].
			EnemyLaserArrowTrail = new ParticleType(laserArrowTrail)
			{
				Color = Calc.HexToColor("F87858"),
				Color2 = Calc.HexToColor("F83800"),
			};
			LaserArrowTrail = new ParticleType[]
			{
				laserArrowTrail,
				laserArrowTrailBlue,
				laserArrowTrailPink,
				laserArrowTrailYellow,
				laserArrowTrailOrange,
				laserArrowTrailTeal,
				laserArrowTrailPurple,
				laserArrowTrailPearl,
			};
			TeamLaserArrowTrail = new ParticleType[] { laserArrowTrailBlue, EnemyLaserArrowTrail };

			// DirectionRange π/3 spans 60 degrees around the default direction. The positive Y
			// acceleration pulls particles down on screen.
			DrillArrowDig = new ParticleType()
			{
				Color = Calc.HexToColor("8EE8FF"),
				Size = 1,
				SizeRange = 2,
				Life = 12,
				LifeRange = 8,
				Speed = 0.5f,
				SpeedRange = 0.6f,
				DirectionRange = (float)Math.PI / 3,
				Acceleration = new Vector2(0, 0.03f),
			};

			// Color2 is Player.LightColors[4] multiplied by 0.5. In XNA, Color * float scales all
			// four channels including alpha, so the second colour is half as bright and half as
			// opaque. DirectionRange 2π covers a full circle.
			WhiteArcherDisappear = new ParticleType()
			{
				Source = TFGame.Atlas["circleParticle"],
				Color = Player.LightColors[4],
				Color2 = Player.LightColors[4] * 0.5f,
				ColorSwitch = 20,
				ColorSwitchLoop = false,
				Size = 0.5f,
				SizeRange = 0.5f,
				Speed = 0.3f,
				SpeedRange = 0.2f,
				SpeedMultiplier = .95f,
				DirectionRange = (float)(Math.PI * 2),
				Life = 22,
				LifeRange = 8,
			};

			// The dust base also serves as slot 0. Direction −π/2 points straight up in screen
			// space, with a 90-degree spread from DirectionRange π/2.
			var playerDust = new ParticleType()
			{
				Source = TFGame.Atlas["circleParticle"],
				Color = Player.LightColors[0],
				Color2 = Player.LightColors[0] * 0.5f,
				ColorSwitch = 14,
				ColorSwitchLoop = false,
				Size = 0.5f,
				SizeRange = 0.375f,
				Speed = 0.4f,
				SpeedRange = 0.2f,
				SpeedMultiplier = 0.96f,
				Direction = (float)-Math.PI / 2,
				DirectionRange = (float)Math.PI / 2,
				Life = 18,
				LifeRange = 5,
				ScaleOut = true,
			};
			var playerDust1 = new ParticleType(playerDust)
			{
				Color = Player.LightColors[1],
				Color2 = Player.LightColors[1] * 0.5f,
			};
			var playerDust2 = new ParticleType(playerDust)
			{
				Color = Player.LightColors[2],
				Color2 = Player.LightColors[2] * 0.5f,
			};
			var playerDust3 = new ParticleType(playerDust)
			{
				Color = Player.LightColors[3],
				Color2 = Player.LightColors[3] * 0.5f,
			};
			var playerDust4 = new ParticleType(playerDust)
			{
				Color = Player.LightColors[4],
				Color2 = Player.LightColors[4] * 0.5f,
			};
			var playerDust5 = new ParticleType(playerDust)
			{
				Color = Player.LightColors[5],
				Color2 = Player.LightColors[5] * 0.5f,
			};
			var playerDust6 = new ParticleType(playerDust)
			{
				Color = Player.LightColors[6],
				Color2 = Player.LightColors[6] * 0.5f,
			};
			var playerDust7 = new ParticleType(playerDust)
			{
				Color = Player.LightColors[7],
				Color2 = Player.LightColors[7] * 0.5f,
			};
			var playerDustTeam = new ParticleType(playerDust)
			{
				Color = Player.TeamColors[1],
				Color2 = Player.TeamColors[1] * 0.5f,
			};
			// Unlike Dash, every PlayerDust entry i takes both colours from Player.LightColors[i],
			// with Color2 scaled by 0.5.
			PlayerDust = new ParticleType[]
			{
				playerDust,
				playerDust1,
				playerDust2,
				playerDust3,
				playerDust4,
				playerDust5,
				playerDust6,
				playerDust7,
			};
			// TeamDust[0] is the same preset as PlayerDust[1]. TeamDust[1] reads
			// Player.TeamColors[1], so TeamColors needs at least two entries.
			TeamDust = new ParticleType[] { playerDust1, playerDustTeam };

			// BGTorch and Fire are built with identical settings but as two separately constructed
			// presets, so either can be retuned without touching the other. Neither sets Color, so
			// colour comes from ParticleType's defaults.
			BGTorch = new ParticleType()
			{
				Source = TFGame.Atlas["fireParticle"],
				ColorSwitch = 12,
				ColorSwitchLoop = false,
				Size = 0.25f,
				SizeRange = 0.25f,
				Speed = 0.14f,
				SpeedRange = 0.1f,
				Direction = (float)-Math.PI / 2,
				DirectionRange = (float)Math.PI / 6,
				Life = 28,
				LifeRange = 10,
				ScaleOut = true,
			};

			// The negative Y acceleration makes these particles drift upward on screen. The 2π
			// range sends them in every direction.
			TreasureChestGlow = new ParticleType
			{
				Color = Calc.HexToColor("F6FF00"),
				Color2 = Calc.HexToColor("FFD400"),
				ColorSwitch = 3,
				Size = 1,
				SizeRange = 2,
				Speed = 0.05f,
				SpeedRange = 0.01f,
				Acceleration = new Vector2(0, -0.01f),
				DirectionRange = (float)(Math.PI * 2),
				Life = 12,
				LifeRange = 4,
			};
			// Particles burst out in a full circle (DirectionRange 2π) at Speed 1 with SpeedRange
			// 0.7. SpeedMultiplier 0.91 is set alongside.
			OrbShatter = new ParticleType
			{
				Color = Calc.HexToColor("D800CC"),
				Color2 = Calc.HexToColor("F8B8F8"),
				ColorSwitch = 4,
				Size = 2,
				SizeRange = 3,
				Speed = 1f,
				SpeedRange = 0.7f,
				SpeedMultiplier = 0.91f,
				DirectionRange = (float)(Math.PI * 2),
				Life = 26,
				LifeRange = 12
			};

			// Like TreasureChestGlow, this uses a negative Y acceleration, so particles drift
			// upward. It sets only Color, with no Color2 or ColorSwitch.
			OrbGlow = new ParticleType
			{
				Color = Calc.HexToColor("F8A4C0"),
				Size = 1,
				SizeRange = 2,
				Speed = 0.1f,
				SpeedRange = 0.03f,
				Acceleration = new Vector2(0, -0.01f),
				DirectionRange = (float)(Math.PI * 2),
				Life = 18,
				LifeRange = 8,
			};
			JumpPadTrail = new ParticleType
			{
				Color = Calc.HexToColor("B8F8B8"),
				Color2 = Calc.HexToColor("FFFFFF"),
				ColorSwitch = 6,
				Size = 1,
				SizeRange = 2,
				Speed = 0.1f,
				SpeedRange = 0.2f,
				DirectionRange = (float)(Math.PI * 2),
				Life = 22,
				LifeRange = 8,
			};
			// Direction π/2 points down in screen space, narrowed to a 12-degree spread by π/15.
			// Acceleration also points down.
			CrackedBlockCrumble = new ParticleType
			{
				Color = Calc.HexToColor("00E8D8"),
				Size = 1,
				SizeRange = 2,
				Speed = 0.02f,
				SpeedRange = 0.04f,
				Direction = (float)Math.PI / 2,
				DirectionRange = (float)Math.PI / 15,
				Acceleration = new Vector2(0, 0.06f),
				Life = 12,
				LifeRange = 18,
			};
			// Same colour as CrackedBlockCrumble, but launched in a full circle at higher speed
			// with a shorter life.
			CrackedBlockBreak = new ParticleType
			{
				Color = Calc.HexToColor("00E8D8"),
				Size = 1,
				SizeRange = 2,
				Speed = 1,
				SpeedRange = 0.5f,
				DirectionRange = (float)(Math.PI * 2),
				Acceleration = new Vector2(0, 0.06f),
				Life = 8,
				LifeRange = 3,
			};
			Fire = new ParticleType()
			{
				Source = TFGame.Atlas["fireParticle"],
				ColorSwitch = 12,
				ColorSwitchLoop = false,
				Size = 0.25f,
				SizeRange = 0.25f,
				Speed = 0.14f,
				SpeedRange = 0.1f,
				Direction = (float)-Math.PI / 2,
				DirectionRange = (float)Math.PI / 6,
				Life = 28,
				LifeRange = 10,
				ScaleOut = true,
			};

			// Base for TimeOrbCollect, LavaOrbCollect and SpaceOrbCollect, which override only
			// Color and Color2.
			DarkOrbCollect = new ParticleType()
			{
				Color = Calc.HexToColor("9878F8"),
				Color2 = Calc.HexToColor("B8B8F8"),
				ColorSwitch = 4,
				Size = 2,
				SizeRange = 3,
				Speed = 1f,
				SpeedRange = 0.7f,
				SpeedMultiplier = 0.91f,
				DirectionRange = (float)(Math.PI * 2),
				Life = 26,
				LifeRange = 12
			};
			// TimeOrbCollect and SpaceOrbCollect set the same colour pair but are constructed
			// separately.
			TimeOrbCollect = new ParticleType(DarkOrbCollect)
			{
				Color = Calc.HexToColor("F8F8F8"),
				Color2 = Color.White
			};
			LavaOrbCollect = new ParticleType(DarkOrbCollect)
			{
				Color = Calc.HexToColor("F83800"),
				Color2 = Calc.HexToColor("F8B800")
			};
			SpaceOrbCollect = new ParticleType(DarkOrbCollect)
			{
				Color = Calc.HexToColor("F8F8F8"),
				Color2 = Color.White
			};

			// ColorSwitchLoop is set to true explicitly here, while several other presets set it
			// to false.
			BramblesGrow = new ParticleType()
			{
				Color = Calc.HexToColor("F83800"),
				Color2 = Calc.HexToColor("F8D878"),
				ColorSwitch = 2,
				ColorSwitchLoop = true,
				Size = 1,
				SizeRange = 1,
				Life = 12,
				LifeRange = 5,
				Speed = 1.2f,
				SpeedRange = 0.4f,
				DirectionRange = (float)Math.PI * 2,
			};

			// Base for PlayerFeathers, TeamFeathers, DummyDie and EnBirdDie. Direction −π/2 points
			// up, and DirectionRange 8π/9 gives a 160-degree spread. RandomRotate is true, and the
			// featherParticle image is the source.
			WingsDie = new ParticleType
			{
				Source = TFGame.Atlas["featherParticle"],
				Color = Color.White,
				Color2 = Color.White * 0.5f,
				ColorSwitch = 50,
				Acceleration = new Vector2(0, 0.02f),
				Size = 1f / 3f,
				SizeRange = 2f / 3f,
				Speed = 0.6f,
				SpeedRange = 0.2f,
				SpeedMultiplier = 0.98f,
				Direction = -(float)Math.PI / 2,
				DirectionRange = (float)Math.PI * 8 / 9,
				RandomRotate = true,
				Life = 60,
				LifeRange = 12,
			};
			// Builds eight feathers, where PlayerFeathers[i] uses Player.LightColors[i] with
			// Color2 scaled by 0.5. This matches the indexing of PlayerDust.
			PlayerFeathers = new ParticleType[8];
			for (int i = 0; i < 8; i++)
				PlayerFeathers[i] = new ParticleType(WingsDie) { Color = Player.LightColors[i], Color2 = Player.LightColors[i] * 0.5f };
			// Unlike TeamDust, both entries are newly built from WingsDie rather than reusing
			// PlayerFeathers[1]. Entry 0 still carries the same colours as PlayerFeathers[1].
			TeamFeathers = new ParticleType[] {
				new ParticleType(WingsDie) { Color = Player.LightColors[1], Color2 = Player.LightColors[1] * 0.5f },
				new ParticleType(WingsDie) { Color = Player.TeamColors[1], Color2 = Player.TeamColors[1] * 0.5f }
			};
			// Color2 is scaled by 0.4 through Color * float, which lowers alpha as well as
			// brightness.
			DummyDie = new ParticleType(WingsDie)
			{
				Color = Calc.HexToColor("FFDE8C"),
				Color2 = Calc.HexToColor("B59C63") * 0.4f,
			};

			// Launches at −π/2 (up) within a 20-degree spread from π/9. The +Y acceleration of
			// 0.08 pulls particles back down against their launch direction.
			LavaHeatBottom = new ParticleType()
			{
				Size = 1,
				SizeRange = 1,
				Life = 18,
				LifeRange = 4,
				Speed = 1.2f,
				SpeedRange = 0.4f,
				Acceleration = Vector2.UnitY * 0.08f,
				Direction = -(float)Math.PI / 2,
				DirectionRange = (float)Math.PI / 9
			};
			// Top, Left and Right override only Direction and Acceleration from LavaHeatBottom.
			// Each launches one way and accelerates the opposite way: Top starts at π/2 (down)
			// with −Y acceleration.
			LavaHeatTop = new ParticleType(LavaHeatBottom)
			{
				Acceleration = Vector2.UnitY * -0.08f,
				Direction = (float)Math.PI / 2
			};
			// Direction 0 launches along +X, and the −X acceleration pulls back.
			LavaHeatLeft = new ParticleType(LavaHeatBottom)
			{
				Acceleration = Vector2.UnitX * -0.08f,
				Direction = 0
			};
			// Direction π launches along −X, and the +X acceleration pulls back.
			LavaHeatRight = new ParticleType(LavaHeatBottom)
			{
				Acceleration = Vector2.UnitX * 0.08f,
				Direction = (float)Math.PI
			};

			// Launches upward at −π/2 within a 60-degree spread from π/3. The positive Y
			// acceleration of 0.04 pulls particles back down.
			SnowClumpDisperse = new ParticleType
			{
				Color = Calc.HexToColor("D7E3EA"),
				Size = 1,
				SizeRange = 2,
				Life = 20,
				LifeRange = 10,
				Speed = 0.6f,
				SpeedRange = 0.4f,
				Direction = -(float)Math.PI / 2,
				DirectionRange = (float)Math.PI / 3,
				Acceleration = new Vector2(0, 0.040f)
			};
			// Full-circle burst where SpeedRange equals Speed (both 1). Downward acceleration is
			// 0.05.
			IcicleBreak = new ParticleType
			{
				Color = Calc.HexToColor("B5E7F2"),
				Size = 1,
				SizeRange = 2,
				Life = 16,
				LifeRange = 8,
				Speed = 1f,
				SpeedRange = 1f,
				DirectionRange = (float)(Math.PI * 2),
				Acceleration = new Vector2(0, 0.05f)
			};
			// Direction π/2 points down, with a 40-degree spread from 2π/9.
			IcicleShift = new ParticleType
			{
				Color = Calc.HexToColor("B5E7F2"),
				Size = 1,
				SizeRange = 1,
				Life = 10,
				LifeRange = 6,
				Speed = 0.4f,
				SpeedRange = 0.6f,
				Direction = (float)Math.PI / 2,
				DirectionRange = (float)Math.PI * 2 / 9,
				Acceleration = new Vector2(0, 0.05f)
			};

			// Direction −π/2 points up, with a 100-degree spread from 5π/9. Downward acceleration
			// is 0.05.
			BGSkeletonBreak = new ParticleType
			{
				Color = Calc.HexToColor("CCC7BD"),
				Size = 1,
				SizeRange = 1,
				Life = 10,
				LifeRange = 6,
				Speed = .2f,
				SpeedRange = .1f,
				Direction = -(float)Math.PI / 2,
				DirectionRange = (float)Math.PI * 5 / 9,
				Acceleration = new Vector2(0, 0.05f)
			};

			// Uses the glassParticle atlas image, sent out in a full circle. Color2 is white
			// scaled by 0.5, which halves alpha.
			MoonglassShatter = new ParticleType
			{
				Source = TFGame.Atlas["glassParticle"],
				Color = Color.White,
				Color2 = Color.White * 0.5f,
				ColorSwitch = 18,
				ColorSwitchLoop = false,
				Size = 0.6f,
				SizeRange = 0.6f,
				Life = 20,
				LifeRange = 10,
				Speed = 0.6f,
				SpeedRange = 0.2f,
				DirectionRange = (float)(Math.PI * 2),
				Acceleration = new Vector2(0, 0.02f),
			};

			// Direction −π/4 points up and to the right in screen space, since its cosine is
			// positive and its sine is negative. Rotated is set to false.
			YellowSleeping = new ParticleType
			{
				Source = TFGame.Atlas["player/z"],
				Color = Player.LightColors[5],
				Color2 = Player.LightColors[5] * 0.4f,
				ColorSwitch = 16,
				Size = 1f,
				SizeRange = 0.2f,
				Life = 20,
				LifeRange = 5,
				Speed = 0.3f,
				SpeedRange = 0.1f,
				Direction = -(float)Math.PI / 4,
				DirectionRange = (float)Math.PI / 6,
				Rotated = false
			};

			// Color2 is the same hex colour scaled by 0.4, so it fades toward lower alpha. The
			// presets differ in colour and motion settings.
			EnPortalSpawn = new ParticleType()
			{
				Source = TFGame.Atlas["circleParticle"],
				Color = Calc.HexToColor("FF2EFC"),
				Color2 = Calc.HexToColor("FF2EFC") * 0.4f,
				ColorSwitch = 16,
				ColorSwitchLoop = false,
				Size = 0.5f,
				SizeRange = 0.5f,
				Speed = 0.2f,
				SpeedRange = 0.1f,
				DirectionRange = (float)(Math.PI * 2),
				Life = 20,
				LifeRange = 10,
				ScaleOut = true,
			};

			// Reuses WingsDie's feather image and motion, recoloured black with a half-scaled
			// Color2.
			EnBirdDie = new ParticleType(WingsDie)
			{
				Color = Color.Black,
				Color2 = Color.Black * 0.5f,
			};

			// Uses the hollowCircleParticle image, launched downward at π/2 within a 30-degree
			// spread from π/6. Both RandomRotate and ScaleOut are set.
			EnTechnoMageFly = new ParticleType()
			{
				Source = TFGame.Atlas["hollowCircleParticle"],
				Color = Calc.HexToColor("85DEFF"),
				Color2 = Calc.HexToColor("85DEFF") * 0.4f,
				ColorSwitch = 18,
				ColorSwitchLoop = false,
				Size = 0.5f,
				SizeRange = 0.5f,
				Speed = 0.4f,
				SpeedRange = 0.1f,
				SpeedMultiplier = .98f,
				Direction = (float)Math.PI / 2,
				DirectionRange = (float)Math.PI / 6,
				Life = 24,
				LifeRange = 6,
				RandomRotate = true,
				ScaleOut = true,
			};
			// Keeps EnTechnoMageFly's image, colours and life. It replaces Speed and SpeedRange,
			// sets SpeedMultiplier to 1 in place of the inherited 0.98, and widens DirectionRange
			// to 2π.
			EnTechnoMissile = new ParticleType(EnTechnoMageFly)
			{
				Speed = 0.1f,
				SpeedRange = 0.04f,
				SpeedMultiplier = 1,
				DirectionRange = (float)Math.PI * 2,
			};
			// Only recolours EnTechnoMageFly. Every motion, size and image setting stays as
			// inherited.
			EnTechnoMageDead = new ParticleType(EnTechnoMageFly)
			{
				Color = Calc.HexToColor("EB1717"),
				Color2 = Calc.HexToColor("EB1717") * 0.4f,
			};
		}

		/// <summary>
		/// Per-player arrays hold eight entries and team arrays hold two. Every field keeps its
		/// default value until Initialize assigns it.
		/// </summary>
		public static ParticleType[] Dash;
		public static ParticleType[] TeamDash;
		public static ParticleType[] LaserArrowGlow;
		public static ParticleType[] LaserArrowTrail;
		public static ParticleType[] TeamLaserArrowGlow;
		public static ParticleType[] TeamLaserArrowTrail;
		/// <summary>
		/// Both enemy presets are also stored inside the team arrays, as index 1 of
		/// TeamLaserArrowGlow and TeamLaserArrowTrail.
		/// </summary>
		public static ParticleType EnemyLaserArrowGlow;
		public static ParticleType EnemyLaserArrowTrail;
		public static ParticleType DrillArrowDig;
		public static ParticleType[] PlayerDust;
		public static ParticleType[] TeamDust;
		public static ParticleType[] PlayerFeathers;
		public static ParticleType[] TeamFeathers;
		public static ParticleType BGTorch;
		public static ParticleType TreasureChestGlow;
		public static ParticleType OrbShatter;
		public static ParticleType OrbGlow;
		public static ParticleType JumpPadTrail;
		public static ParticleType CrackedBlockCrumble;
		public static ParticleType CrackedBlockBreak;
		public static ParticleType Fire;
		public static ParticleType DarkOrbCollect;
		public static ParticleType TimeOrbCollect;
		public static ParticleType LavaOrbCollect;
		public static ParticleType SpaceOrbCollect;
		public static ParticleType BramblesGrow;
		public static ParticleType WingsDie;
		public static ParticleType DummyDie;
		public static ParticleType LavaHeatBottom;
		public static ParticleType LavaHeatTop;
		public static ParticleType LavaHeatLeft;
		public static ParticleType LavaHeatRight;
		public static ParticleType SnowClumpDisperse;
		public static ParticleType IcicleBreak;
		public static ParticleType IcicleShift;
		public static ParticleType WhiteArcherDisappear;
		public static ParticleType BGSkeletonBreak;
		public static ParticleType MoonglassShatter;
		public static ParticleType YellowSleeping;
		public static ParticleType EnPortalSpawn;
		public static ParticleType EnBirdDie;
		public static ParticleType EnTechnoMageFly;
		public static ParticleType EnTechnoMissile;
		public static ParticleType EnTechnoMageDead;
	}
}
