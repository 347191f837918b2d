/*
 * Turns a solid block 30 pixels tall into a crusher that drops when something moves in the column
 * beneath it. SceneBegin finds how far it can fall and builds the detector rectangle and the dust
 * points on the floor below. Update calls DetectMovement, which starts the Sequence coroutine when
 * a moving player, player-owned arrow or ghost enters the detector. Sequence tints the gems,
 * lights and light source, slams the block down, raises it back, sprays dust and then re-arms. The
 * canDetectMovement latch and SquisherIndex are the state shared between detection and the
 * sequence.
 */
using Monocle;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public class SensorBlock : Solid
	{
		/// <summary>
		/// This is the idle gem tint, and also the target tint when no triggerer is recorded.
		/// </summary>
		private static readonly Color GemStartColor = Color.Gray;
		private const float linesAlpha = 0.7f;
		private Counter shakeCounter;
		private Coroutine coroutine;
		/// <summary>
		/// This latch is cleared when the block triggers and set again only at the end of Sequence,
		/// so a running sequence is never restarted.
		/// </summary>
		private bool canDetectMovement;
		/// <summary>
		/// The detector spans the block's travel distance directly below it; SceneBegin builds it.
		/// </summary>
		private Rectangle detector;
		private Vector2 startPos;
		private Vector2 moveTo;
		private List<Vector2> particlePos;
		private bool hasUnderParticles;
		/// <summary>
		/// underParticleRate is in particles per frame; underParticleCounter holds the fractional
		/// remainder, and underParticleIndex walks the shuffled particlePos list.
		/// </summary>
		private float underParticleRate;
		private float underParticleCounter;
		private int underParticleIndex;
		private List<Image> images;
		private List<Image> lights;
		private List<Image> gems;
		/// <summary>
		/// When CanSense is false, new triggers are ignored, but a sequence that is already running
		/// still finishes.
		/// </summary>
		public bool CanSense = true;

		public SensorBlock(Vector2 position, int width, bool cataclysm) : base(position, width, 30, false)
		{
			this.Active = true;
			this.canDetectMovement = true;
			this.startPos = this.Position;
			this.Tag(GameTags.LightSource);
			this.LightAlpha = 0f;
			this.LightRadius = 80f;
			this.coroutine = new Coroutine();
			// Keeping the coroutine after it completes lets DetectMovement call Replace on it for
			// every later trigger.
			this.coroutine.RemoveOnComplete = false;
			base.Add(this.coroutine);
			this.shakeCounter = new Counter();
			Subtexture subtexture = (!cataclysm) ? TFGame.Atlas["sensorBlock"] : TFGame.Atlas["cataclysmSensorBlock"];
			this.images = new List<Image>();
			this.lights = new List<Image>();
			// Each 10-pixel column uses the left cap source at 0, the right cap at 20 and the
			// middle piece otherwise; a width of 30 gives left, middle, right. The lights use the
			// same source rectangles from another texture and start transparent.
			for (int i = 0; i < this.Width; i += 10)
			{
				Rectangle tileSource;
				if (i == 0)
				{
					tileSource = new Rectangle(0, 0, 10, 30);
				}
				else if ((float)i == this.Width - 10f)
				{
					tileSource = new Rectangle(20, 0, 10, 30);
				}
				else
				{
					tileSource = new Rectangle(10, 0, 10, 30);
				}
				Image image = new Image(subtexture, new Rectangle?(tileSource))
				{
					X = (float)i
				};
				this.images.Add(image);
				base.Add(image);
				image = new Image(TFGame.Atlas["sensorLights"], new Rectangle?(tileSource))
				{
					X = (float)i,
					Color = Color.Transparent
				};
				this.lights.Add(image);
				base.Add(image);
			}
			this.gems = new List<Image>();
			// Gem count depends on width. Up to 40 gives one gem, up to 80 gives two spaced
			// width/3 apart, and wider gives three spaced width/4 apart. For width 60 the origin
			// offsets are -10 and +10; for width 120 they are -30, 0 and +30. Offsets go into
			// Origin, so every gem's Position stays at the collider centre, which the shake code
			// relies on.
			if (width <= 40)
			{
				Image image = new Image(TFGame.Atlas["sensorGem"], null);
				image.CenterOrigin();
				image.Position = this.Collider.Center;
				image.Color = SensorBlock.GemStartColor;
				base.Add(image);
				this.gems.Add(image);
			}
			else if (width <= 80)
			{
				float gemSpacing = (float)width / 3f;
				for (int j = 0; j < 2; j++)
				{
					Image image = new Image(TFGame.Atlas["sensorGem"], null);
					image.CenterOrigin();
					image.Origin += Vector2.UnitX * (-gemSpacing / 2f + gemSpacing * (float)j);
					image.Position = this.Collider.Center;
					image.Color = SensorBlock.GemStartColor;
					base.Add(image);
					this.gems.Add(image);
				}
			}
			else
			{
				float gemSpacing = (float)width / 4f;
				for (int k = 0; k < 3; k++)
				{
					Image image = new Image(TFGame.Atlas["sensorGem"], null);
					image.CenterOrigin();
					image.Origin += Vector2.UnitX * (-gemSpacing + gemSpacing * (float)k);
					image.Position = this.Collider.Center;
					image.Color = SensorBlock.GemStartColor;
					base.Add(image);
					this.gems.Add(image);
				}
			}
		}

		public SensorBlock(XmlElement xml, bool cataclysm) : this(Calc.Position(xml), Calc.AttrInt(xml, "width"), cataclysm)
		{
		}

		public override void SceneBegin()
		{
			base.SceneBegin();
			// Only blocks above y 210 fall. The target starts 5 pixels down and steps 5 pixels at
			// a time while it stays under 210 and the next step is not blocked by a solid;
			// otherwise the block does not move at all.
			if (this.Y < 210f)
			{
				this.moveTo = this.startPos + Vector2.UnitY * 5f;
				while (this.moveTo.Y < 210f && !base.CollideCheck(GameTags.Solid, this.moveTo + Vector2.UnitY * 5f))
				{
					this.moveTo += Vector2.UnitY * 5f;
				}
			}
			else
			{
				this.moveTo = this.startPos;
			}
			// The detector is inset 4 pixels on each side, so a 40-wide block senses a 32-wide
			// strip. Its height equals the drop distance.
			this.detector = new Rectangle((int)this.X + 4, (int)this.Bottom, (int)this.Width - 8, (int)(this.moveTo.Y - this.Y));
			this.particlePos = new List<Vector2>();
			// Samples run every 3 pixels from 2 pixels before the block to 4 past it. Only points
			// with solid ground 2 pixels below the detector's bottom are kept; for width 30 that
			// tests 12 offsets, from -2 to 31.
			for (float offsetX = -2f; offsetX < this.Width + 4f; offsetX += 3f)
			{
				Vector2 point = new Vector2(this.X + offsetX, (float)this.detector.Bottom);
				if (this.Level.CollideCheck(point + Vector2.UnitY * 2f, GameTags.Solid))
				{
					this.particlePos.Add(point);
				}
			}
			// The under-dust loop in Update only uses up its counter at points inside the block's
			// span. This flag keeps that loop from running when no such point exists, including
			// when the list is empty.
			this.hasUnderParticles = false;
			foreach (Vector2 point in this.particlePos)
			{
				if (point.X >= this.X && point.X < this.Right)
				{
					this.hasUnderParticles = true;
					break;
				}
			}
		}

		public override void Update()
		{
			base.Update();
			// While the counter runs, images, lights and gems get a fresh random offset each
			// frame. On the frame it runs out, they snap back to their rest positions.
			if (this.shakeCounter)
			{
				this.shakeCounter.Update();
				if (this.shakeCounter)
				{
					Vector2 shake = Calc.Range(Calc.Random, Vector2.One * -1f, Vector2.One * 2f);
					for (int i = 0; i < this.images.Count; i++)
					{
						Image light = this.lights[i];
						Vector2 position;
						this.images[i].Position = (position = shake + Vector2.UnitX * (float)i * 10f);
						light.Position = position;
					}
					foreach (Image gem in this.gems)
					{
						gem.Position = this.Collider.Center + shake;
					}
				}
				else
				{
					for (int j = 0; j < this.images.Count; j++)
					{
						Image light = this.lights[j];
						Vector2 position;
						this.images[j].Position = (position = Vector2.UnitX * (float)j * 10f);
						light.Position = position;
					}
					foreach (Image gem in this.gems)
					{
						gem.Position = this.Collider.Center;
					}
				}
			}
			if (this.CanSense)
			{
				this.DetectMovement();
			}
			// Each whole unit in the counter emits one dust particle 5 pixels above the block's
			// bottom at a point inside its span; a rate of 3 gives three per frame. The list is
			// reshuffled each time the index wraps to 0.
			if (this.underParticleRate > 0f && this.hasUnderParticles)
			{
				this.underParticleCounter += this.underParticleRate * Engine.TimeMult;
				while (this.underParticleCounter >= 1f)
				{
					if (this.underParticleIndex == 0)
					{
						Calc.Shuffle<Vector2>(this.particlePos);
					}
					if (this.particlePos[this.underParticleIndex].X >= this.X && this.particlePos[this.underParticleIndex].X < this.Right)
					{
						this.Level.Particles.Emit(Particles.SensorBlockDust3, new Vector2(this.particlePos[this.underParticleIndex].X, this.Bottom - 5f));
						this.underParticleCounter -= 1f;
					}
					this.underParticleIndex++;
					if (this.underParticleIndex >= this.particlePos.Count)
					{
						this.underParticleIndex = 0;
					}
				}
			}
		}

		/// <summary>
		/// Players are checked first, then arrows with an owner, then ghosts; the first moving one
		/// inside the detector triggers the block and records its owner's index.
		/// </summary>
		private void DetectMovement()
		{
			if (this.canDetectMovement)
			{
				foreach (Player player in this.Level.Players)
				{
					if (!player.Flashing && !(player.Speed == Vector2.Zero) && player.CollideCheck(this.detector))
					{
						this.coroutine.Replace(this.Sequence());
						this.SquisherIndex = player.PlayerIndex;
						this.canDetectMovement = false;
						return;
					}
				}
				foreach (Arrow arrow in this.Level[GameTags.Arrow])
				{
					if (arrow.Speed != Vector2.Zero && arrow.PlayerIndex != -1 && arrow.CollideCheck(this.detector))
					{
						this.coroutine.Replace(this.Sequence());
						this.SquisherIndex = arrow.PlayerIndex;
						this.canDetectMovement = false;
						return;
					}
				}
				foreach (PlayerGhost playerGhost in this.Level[GameTags.PlayerGhost])
				{
					if (playerGhost.Speed != Vector2.Zero && playerGhost.CollideCheck(this.detector))
					{
						this.coroutine.Replace(this.Sequence());
						this.SquisherIndex = playerGhost.PlayerIndex;
						this.canDetectMovement = false;
						return;
					}
				}
			}
		}

		/// <summary>
		/// Timeline: tint over 20 and shake 40, then wait 40. Slam down over 20, then dust and a
		/// short shake. After 20 more, the block rises over 60. Under-dust ramps up over 5 and down
		/// over 45, and the colour fade begins before the rise ends.
		/// </summary>
		private IEnumerator Sequence()
		{
			this.shakeCounter.Set(40);
			Color targetColor;
			// A -1 index gives grey. Team mode uses the team colour, otherwise the player's own
			// colour; either is then blended halfway to white.
			if (this.SquisherIndex == -1)
			{
				targetColor = SensorBlock.GemStartColor;
			}
			else if (this.Level.Session.MatchSettings.TeamMode)
			{
				targetColor = ArcherData.Teams[(int)this.Level.Session.MatchSettings.Teams[this.SquisherIndex]].ColorA;
			}
			else
			{
				targetColor = ArcherData.GetColorA(this.SquisherIndex, Allegiance.Neutral);
			}
			targetColor = Color.Lerp(targetColor, Color.White, 0.5f);
			Tween tween = Tween.Create(Tween.TweenMode.Oneshot, null, 20, true);
			tween.OnUpdate = delegate(Tween t)
			{
				foreach (Image gem in this.gems)
				{
					gem.Color = Color.Lerp(SensorBlock.GemStartColor, targetColor, t.Eased);
				}
				foreach (Image light in this.lights)
				{
					light.Color = targetColor * t.Eased * linesAlpha;
				}
				this.LightColor = Calc.Invert(Color.Lerp(Color.White, targetColor, t.Eased));
				this.LightAlpha = t.Eased;
			};
			base.Add(tween);
			Sounds.env_crusherDetect.Play(this.X, 1f);
			yield return 40;
			tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 20, true);
			tween.OnUpdate = delegate(Tween t)
			{
				this.MoveTo(Vector2.Lerp(this.startPos, this.moveTo, t.Eased));
			};
			base.Add(tween);
			Sounds.env_crusherSlam.Play(this.X, 1f);
			yield return 20;
			foreach (Vector2 point in this.particlePos)
			{
				this.Level.ParticlesFG.Emit(Particles.SensorBlockDust, point);
				this.Level.ParticlesFG.Emit(Particles.SensorBlockDust2, point);
			}
			this.shakeCounter.Set(10);
			yield return 20;
			tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeInOut, 60, true);
			tween.OnUpdate = delegate(Tween t)
			{
				this.MoveTo(Vector2.Lerp(this.moveTo, this.startPos, t.Eased));
			};
			base.Add(tween);
			Sounds.env_crusherRise.Play(this.X, 1f);
			yield return 20;
			tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 5, true);
			tween.OnUpdate = delegate(Tween t)
			{
				this.underParticleRate = MathHelper.Lerp(0f, 3f, t.Eased);
			};
			base.Add(tween);
			yield return 5;
			tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 45, true);
			tween.OnUpdate = delegate(Tween t)
			{
				this.underParticleRate = MathHelper.Lerp(3f, 0f, t.Eased);
			};
			base.Add(tween);
			yield return 20;
			// The fade-out starts from whatever colours the gems and light source hold now.
			Color startColor = this.gems[0].Color;
			Color startLightColor = this.LightColor;
			tween = Tween.Create(Tween.TweenMode.Oneshot, null, 20, true);
			tween.OnUpdate = delegate(Tween t)
			{
				foreach (Image gem in this.gems)
				{
					gem.Color = Color.Lerp(startColor, SensorBlock.GemStartColor, t.Eased);
				}
				foreach (Image light in this.lights)
				{
					light.Color = startColor * (1f - t.Eased) * linesAlpha;
				}
				this.LightColor = Color.Lerp(startLightColor, Color.Black, t.Eased);
				this.LightAlpha = 1f - t.Eased;
			};
			base.Add(tween);
			yield return 25;
			// Re-arming and clearing SquisherIndex come last, so the block can trigger again only
			// after the full sequence.
			this.canDetectMovement = true;
			this.SquisherIndex = -1;
			yield break;
		}

		public override void DebugRender()
		{
			base.DebugRender();
			// Outlines the detector in lime for debugging.
			Draw.HollowRect(this.detector, Color.Lime);
		}

		public override void DrawLight(LightingLayer layer)
		{
			Vector2 position = this.Position;
			// Position is shifted to the collider centre only for the base light draw, so the
			// light sits in the middle of the block, and is then restored.
			this.Position += this.Collider.Center;
			base.DrawLight(layer);
			this.Position = position;
		}
	}
}
