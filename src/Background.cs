/*
 * Builds and runs a level's background as an ordered list of BGElement layers, each with its own
 * Update and Render. Layers come from theme XML, which ReadLayers walks recursively with Random,
 * Overtime and Else branches, or from custom background data that turns a fixed set of overlays on
 * or off. Update and Render walk the list in order, so earlier elements are drawn underneath later
 * ones. The cataclysm methods find the first VortexLayer and change its speed or run its clearing
 * sequence. StartMoonBreakSequence runs a scripted coroutine that edits the SacredGroundMoonLayer
 * and finally lets the level end.
 */
using Monocle;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using TowerFall.Editor;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TowerFall
{
	/// <summary>
	/// A Monocle layer that owns every background element of one level and also steps the optional
	/// moon-break coroutine.
	/// </summary>
	public class Background : Monocle.Layer
	{
		/// <summary>
		/// May be null; several elements check Level before touching session or lighting state.
		/// </summary>
		private Level level;
		/// <summary>
		/// Draw order: index 0 is rendered first and ends up at the back. ClearCataclysmBG treats
		/// index 0 as the base backdrop.
		/// </summary>
		private List<BGElement> elements;
		/// <summary>
		/// Set only while the moon-break sequence runs and nulled at its end. Update steps it only
		/// while it is set.
		/// </summary>
		private Coroutine coroutine;
		/// <summary>
		/// The tween currently animating the moon chunk. The coroutine replaces it, and Update
		/// advances it only while the coroutine is still set.
		/// </summary>
		private Tween tween;

		/// <summary>
		/// Theme-driven constructor: every element comes from the child elements of the given XML
		/// node.
		/// </summary>
		public Background(Level level, XmlElement xml)
		{
			this.level = level;
			this.elements = new List<BGElement>();

			ReadLayers(xml);
		}

		/// <summary>
		/// Custom-image constructor. The image is always the first element and is centred on the
		/// 320x240 screen; weather overlays are added on top in a fixed order.
		/// </summary>
		public Background(Level level, Texture2D customImage, CustomBackgroundData data)
		{
			this.level = level;
			this.elements = new List<BGElement>();

			// Add Backdrops
			var texture = new Monocle.Texture(customImage);
			var subtexture = new Subtexture(texture);
			// Wavy makes the custom image ripple vertically through WavyLayer's two-argument
			// constructor. Otherwise it is a static centred Backdrop.
			if (data.Wavy)
				this.elements.Add(new WavyLayer(level, subtexture));
			else
				this.elements.Add(new Backdrop(level, subtexture));

			// Add Custom Layers
			if (data.Fog)
				this.elements.Add(new ScrollLayer(level, TFGame.BGAtlas["thickMist"], 0.12f, new Vector2(130, -40), new Vector2(0.04f, 0), true, true));

			// Wind reuses the fog mist texture at a much faster horizontal speed (4 per frame
			// against 0.04) and a lower offset, so fog and wind together give two separate mist
			// layers.
			if (data.Wind)
				this.elements.Add(new ScrollLayer(level, TFGame.BGAtlas["thickMist"], 0.12f, new Vector2(130, -10), new Vector2(4, 0), true, true));

			if (data.Rain)
				this.elements.Add(new ScrollLayer(level, TFGame.BGAtlas["cloudRain"], 0.1f, Vector2.Zero, new Vector2(1.5f, 3), true, true));

			if (data.Snow)
				this.elements.Add(new ScrollLayer(level, TFGame.BGAtlas["snow"], 0.5f, Vector2.Zero, new Vector2(0.3f, 0.6f), true, true));
		}

		/// <summary>
		/// Overlay-only constructor: no backdrop, just an optional water ripple drawn with
		/// horizontal waves that repeat every 100 frames.
		/// </summary>
		public Background(Level level, CustomBackgroundData data)
		{
			this.level = level;
			this.elements = new List<BGElement>();

			if (data.Water)
				this.elements.Add(new WavyLayer(level, TFGame.BGAtlas["oceanFilter"], new Vector2(-5, -5), 100, 5, 8, 0.1f, 0.2f));
		}

		/// <summary>
		/// Appends one element per recognised child of xml, in document order, and recurses into
		/// conditional groups. An unknown element name throws, so theme data must use only the
		/// names handled below.
		/// </summary>
		private void ReadLayers(XmlElement xml)
		{
			// True when the latest Random or Overtime group at this nesting level was skipped,
			// which lets a following Else read its children. It is local to each call, so an Else
			// only pairs with conditionals that are its siblings.
			bool read = false;
			foreach (object obj in xml)
			{
				// Text, comments and other non-element nodes are ignored and never reach the name
				// switch.
				if (!(obj is XmlElement))
					continue;
				XmlElement layer = obj as XmlElement;
				switch (layer.Name)
				{
					case "Backdrop":
						this.elements.Add(new Backdrop(this.level, layer));
						break;
					case "FadeLayer":
						this.elements.Add(new FadeLayer(this.level, layer));
						break;
					case "FadeMoveLayer":
						this.elements.Add(new FadeMoveLayer(this.level, layer));
						break;
					case "AnimatedLayer":
						this.elements.Add(new AnimatedLayer(this.level, layer));
						break;
					case "ScrollLayer":
						this.elements.Add(new ScrollLayer(this.level, layer));
						break;
					case "WavyLayer":
						this.elements.Add(new WavyLayer(this.level, layer));
						break;
					case "NodeLayer":
						this.elements.Add(new NodeLayer(this.level, layer));
						break;
					case "SacredGroundMoonLayer":
						this.elements.Add(new SacredGroundMoonLayer(this.level, layer));
						break;
					case "FlightMoonLayer":
						this.elements.Add(new FlightMoonLayer(this.level, layer));
						break;
					case "LightningFlash":
						// The flash layer is left out entirely when screen-flash effects are
						// disabled. MoonBreakSequence then finds no flash to remove.
						if (!SaveData.Instance.Options.RemoveScreenFlashEffects)
							this.elements.Add(new LightningFlashLayer(this.level, layer));
						break;
					case "OceanLayer":
						this.elements.Add(new OceanLayer(this.level, layer));
						break;
					case "AscensionLightningLayer":
						this.elements.Add(new AscensionLightningLayer(this.level, layer));
						break;
					case "GhostShipLayer":
						this.elements.Add(new GhostShipLayer(this.level, layer));
						break;
					case "VortexLayer":
						this.elements.Add(new VortexLayer(this.level, layer));
						break;
					// Reads the group's children with probability "chance", 0.5 when the attribute
					// is absent. A miss arms a following Else. Example: chance="0.25" usually
					// skips the group and reads the Else instead.
					case "Random":
						if (Calc.Chance(Calc.Random, Calc.AttrFloat(layer, "chance", 0.5f)))
						{
							this.ReadLayers(layer);
							read = false;
						}
						else
							read = true;
						break;
					case "Overtime":
						// Reads the group's children only when a level exists and its session is
						// in overtime. Otherwise a following Else is used.
						if (!(this.level == null || !this.level.Session.IsInOvertime))
						{
							this.ReadLayers(layer);
							read = false;
						}
						else
							read = true;
						break;
					// Runs only after a skipped Random or Overtime group, then clears the flag so
					// a second Else in a row is ignored.
					case "Else":
						if (read)
						{
							this.ReadLayers(layer);
							read = false;
						}
						break;
					default:
						throw new Exception("Unrecognized background layer type in theme data: " + layer.Name);
				}
			}
		}

		/// <summary>
		/// Steps every element in list order, then the moon-break coroutine and its chunk tween.
		/// Stopping the coroutine therefore also freezes the tween.
		/// </summary>
		public override void Update()
		{
			foreach (var element in this.elements)
				element.Update();

			// The Coroutine is tested through its implicit conversion to bool, here meaning it has
			// been assigned.
			if (this.coroutine)
			{
				this.coroutine.Update();
				if (this.tween && this.tween.Active)
					this.tween.Update();
			}
		}

		/// <summary>
		/// Opens a batch with point sampling and no transform, so pixel-art layers stay sharp at
		/// native coordinates, then closes it after all elements are drawn.
		/// </summary>
		public override void Render()
		{
			Draw.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, null, Matrix.Identity);
			this.SimpleRender();
			Draw.SpriteBatch.End();
		}

		/// <summary>
		/// Draws the elements without opening a batch, so a caller that already has one open can
		/// use it directly.
		/// </summary>
		public void SimpleRender()
		{
			foreach (var element in this.elements)
				element.Render();
		}

		/// <summary>
		/// Only the first VortexLayer in the list is affected. Without one, the call does nothing.
		/// </summary>
		public void SpeedUpCataclysmBG()
		{
			VortexLayer vortexLayer = null;
			foreach (BGElement element in this.elements)
			{
				if (element is VortexLayer)
				{
					vortexLayer = element as VortexLayer;
					break;
				}
			}

			if (vortexLayer != null)
				vortexLayer.SpeedUp();
		}

		public void SlowDownCataclysmBG()
		{
			VortexLayer vortexLayer = null;
			foreach (BGElement element in this.elements)
			{
				if (element is VortexLayer)
				{
					vortexLayer = element as VortexLayer;
					break;
				}
			}

			if (vortexLayer != null)
				vortexLayer.SlowDown();
		}

		/// <summary>
		/// Swaps the cataclysm layers for the "Ending" theme layers while keeping the current first
		/// element. The kept element is appended after the new layers, so from then on it is drawn
		/// above them. The first VortexLayer in the rebuilt list then starts its clearing sequence.
		/// </summary>
		public void ClearCataclysmBG()
		{
			// Assumes the list is not empty; an empty list makes this index access throw.
			var backdrop = this.elements[0];
			this.elements.Clear();
			this.ReadLayers(GameData.BGs["Ending"]["Background"]);
			this.elements.Add(backdrop);

			VortexLayer vortexLayer = null;
			foreach (BGElement element in this.elements)
			{
				if (element is VortexLayer)
				{
					vortexLayer = element as VortexLayer;
					break;
				}
			}

			if (vortexLayer != null)
				vortexLayer.Clear();
		}

		/// <summary>
		/// Set once the moon-break sequence has run all its steps. Nothing here resets it.
		/// </summary>
		public bool MoonBreakSequenceComplete { get; private set; }

		/// <summary>
		/// Replaces any running sequence. Update drives the new one from the next frame onward.
		/// </summary>
		public void StartMoonBreakSequence()
		{
			this.coroutine = new Coroutine(this.MoonBreakSequence());
		}

		/// <summary>
		/// Scripted moon break: remove the lightning flash, shake, switch to the broken moon, fling
		/// a chunk and six pieces out, let the chunk fall, then shake the screen and allow the
		/// level to end. The numbers yielded are delays handed to the Coroutine. The
		/// SacredGroundMoonLayer must be present, because it is used without a null check.
		/// </summary>
		private IEnumerator MoonBreakSequence()
		{
			SacredGroundMoonLayer layer = null;
			BGElement flash = null;
			foreach (BGElement element in this.elements)
			{
				if (element is SacredGroundMoonLayer)
					layer = element as SacredGroundMoonLayer;
				else if (element is LightningFlashLayer)
					flash = element;
			}

			// Removing the flash layer stops its sky flashes for the rest of the sequence.
			if (flash != null)
				this.elements.Remove(flash);

			Sounds.event_moonstoneShake.Play();
			layer.Shake = true;
			// The moon shakes for 120 and then rests for 20 before the texture changes to the
			// broken moon.
			yield return 120;
			layer.Shake = false;
			yield return 20;
			layer.Subtexture = TFGame.BGAtlas["moonBroken"];

			// The chunk starts at a fixed offset from the moon's corner. nodeA is 20 right and 20
			// up from that point, and nodeB is a further 80 right and 280 down, well below the
			// 240-high screen.
			Vector2 start = layer.Position + new Vector2(35, 7);
			Vector2 nodeA = start + new Vector2(20, -20);
			Vector2 nodeB = nodeA + new Vector2(80, 280);
			layer.ChunkPosition = start;
			layer.ChunkScale = 1;

			Sounds.event_moonstoneChunkOut.Play();
			// First tween, 30 long: the chunk eases out to nodeA while turning to Pi/9 (20
			// degrees) and shrinking from scale 1 to 0.8.
			this.tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 30, true);
			this.tween.OnUpdate = delegate (Tween t)
			{
				layer.ChunkPosition = Vector2.Lerp(start, nodeA, t.Eased);
				layer.ChunkRotation = MathHelper.Lerp(0, MathHelper.Pi / 9, t.Eased);
				layer.ChunkScale = MathHelper.Lerp(1, 0.8f, t.Eased);
			};

			// The piece arrays are filled before the next yield, so they exist by the time Render
			// first sees ChunkPosition set. The moon layer draws pieces only while a chunk is
			// present.
			int amount = 6;
			layer.PiecePositions = new Vector2[amount];
			layer.PieceRotations = new float[amount];
			layer.PieceScales = new float[amount];
			layer.PieceSpeeds = new Vector2[amount];
			layer.PieceAlpha = 1f;
			for (int i = 0; i < amount; i ++)
			{
				layer.PiecePositions[i] = layer.Position + new Vector2(35, 7) + Calc.Range(Calc.Random, Vector2.One * -4, Vector2.One * 8);
				layer.PieceRotations[i] = Calc.NextAngle(Calc.Random);
				layer.PieceScales[i] = Calc.Range(Calc.Random, 0.2f, 0.6f);
				layer.PieceSpeeds[i] = Calc.Range(Calc.Random, new Vector2(0.1f, -0.1f), new Vector2(0.6f, -0.6f));
			}

			// A short second shake of 10, then a pause of 30 while the pieces drift and fade.
			layer.Shake = true;
			yield return 10;
			layer.Shake = false;
			yield return 30;
			Sounds.event_moonstoneChunkFall.Play();
			// Second tween, 60 long with a cube-in ease so it accelerates: the chunk falls to
			// nodeB while turning to 2*Pi/3 and growing to scale 3, as if coming toward the
			// viewer.
			this.tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 60, true);
			this.tween.OnUpdate = delegate (Tween t)
			{
				layer.ChunkPosition = Vector2.Lerp(nodeA, nodeB, t.Eased);
				layer.ChunkRotation = MathHelper.Lerp(MathHelper.Pi / 9, 2 * MathHelper.Pi / 3, t.Eased);
				layer.ChunkScale = MathHelper.Lerp(0.8f, 3, t.Eased);
			};

			// Waits out the fall, then shakes the screen and rumbles all controllers for 60 at
			// strength 1.
			yield return 60;
			this.level.ScreenShake(60);
			MenuInput.RumbleAll(1, 60);
			yield return 40;
			// The level may end 40 after the impact, and the sequence reports completion 22 later.
			this.level.CanEnd = true;
			yield return 22;

			// Nulling the coroutine stops Update from stepping it or the chunk tween again.
			this.MoonBreakSequenceComplete = true;
			this.coroutine = null;
		}

		/// <summary>
		/// Base for all background elements. Update and Render are called once per frame in list
		/// order by Background, and Level may be null.
		/// </summary>
		public abstract class BGElement
		{
			public Level Level;

			public abstract void Update();
			public abstract void Render();

			public BGElement (Level level)
			{
				this.Level = level;
			}
		}

		/// <summary>
		/// A static image placed either from XML, by atlas name, position and opacity, or centred
		/// on the 320x240 screen for custom images.
		/// </summary>
		public class Backdrop : BGElement
		{
			public Image Image;

			public Backdrop(Level level, XmlElement xml)
				: base(level)
			{
				this.Image = new Image(TFGame.BGAtlas[xml.InnerText]);
				this.Image.Position = Calc.Position(xml, Vector2.Zero);
				this.Image.Color = Color.White * Calc.AttrFloat(xml, "opacity", 1f);
			}

			public Backdrop(Level level, Subtexture subtexture)
				: base(level)
			{
				this.Image = new Image(subtexture);
				// Integer centring: a 300x200 image gets position (10, 20). Images larger than the
				// screen get negative offsets.
				this.Image.Position = new Vector2((320 - subtexture.Width) / 2, (240 - subtexture.Height) / 2);
			}

			public override void Update() { }

			public override void Render()
			{
				this.Image.Render();
			}
		}

		/// <summary>
		/// A looping sprite from the background sprite data, positioned and tinted once when it is
		/// built.
		/// </summary>
		public class AnimatedLayer : BGElement
		{
			private Sprite<int> sprite;

			public AnimatedLayer(Level level, XmlElement xml)
				: base(level)
			{
				this.sprite = TFGame.BGSpriteData.GetSpriteInt(xml.InnerText);
				this.sprite.Play(0, false);
				this.sprite.Position = Calc.Position(xml, Vector2.Zero);
				this.sprite.Color = Color.White * Calc.AttrFloat(xml, "opacity");
			}

			public override void Update()
			{
				this.sprite.Update();
			}

			public override void Render()
			{
				this.sprite.Render();
			}
		}

		/// <summary>
		/// Draws a texture in slices that are offset by a sine wave, giving a rippling effect.
		/// horizontal selects SineTextureH, otherwise SineTextureV is used.
		/// </summary>
		public class WavyLayer : BGElement
		{
			private Subtexture subtexture;
			private Color color;
			private Vector2 position;
			private float counter;
			private float add;
			private float amplitude;
			private int sliceSize;
			private float sliceAdd;
			private bool horizontal;

			public WavyLayer(Level level, XmlElement xml)
				: base(level)
			{
				this.subtexture = TFGame.BGAtlas[xml.InnerText];
				this.color = Color.White * Calc.AttrFloat(xml, "opacity", 1f);
				this.position = Calc.Position(xml, Vector2.Zero);
				// Phase step per frame: waveFrames=60 gives TwoPi/60, so one full ripple cycle
				// takes 60 frames at TimeMult 1.
				this.add = MathHelper.TwoPi / Calc.AttrInt(xml, "waveFrames", 60);
				this.amplitude = Calc.AttrFloat(xml, "amplitude", 2f);
				this.sliceSize = Calc.AttrInt(xml, "sliceSize", 10);
				// sliceAdd in XML is a fraction of a full turn: the default 0.125 becomes Pi/4 of
				// phase difference between neighbouring slices.
				this.sliceAdd = MathHelper.TwoPi * Calc.AttrFloat(xml, "sliceAdd", 0.125f);
				this.horizontal = Calc.AttrBool(xml, "horizontal", false);
			}

			/// <summary>
			/// Used for custom images: centred, opaque, a cycle of 90 frames and vertical waves,
			/// since horizontal keeps its default of false.
			/// </summary>
			public WavyLayer(Level level, Subtexture subtexture)
				: base(level)
			{
				this.subtexture = subtexture;
				this.color = Color.White;
				this.position = new Vector2((320 - subtexture.Width) / 2, (240 - subtexture.Height) / 2);
				this.add = MathHelper.TwoPi / 90;
				this.amplitude = 2;
				this.sliceSize = 10;
				this.sliceAdd = 0.2f;
			}

			/// <summary>
			/// Fully parameterised form that always uses horizontal waves. Here sliceAdd is taken
			/// as a raw phase step with no TwoPi scaling.
			/// </summary>
			public WavyLayer(Level level, Subtexture subtexture, Vector2 position, int waveFrames, float amplitude, int sliceSize, float sliceAdd, float opacity)
				: base(level)
			{
				this.subtexture = subtexture;
				this.color = Color.White * opacity;
				this.position = position;
				this.horizontal = true;
				this.add = MathHelper.TwoPi / waveFrames;
				this.amplitude = amplitude;
				this.sliceSize = sliceSize;
				this.sliceAdd = sliceAdd;
			}

			public override void Update()
			{
				// Wrapping the phase at TwoPi keeps counter small during long sessions without
				// changing the sine output.
				this.counter = (this.counter + this.add * Engine.TimeMult) % MathHelper.TwoPi;
			}

			public override void Render()
			{
				if (this.horizontal)
					Draw.SineTextureH(this.subtexture, this.position, Vector2.Zero, Vector2.One, 0, this.color, SpriteEffects.None, this.counter, this.amplitude, this.sliceSize, this.sliceAdd);
				else
					Draw.SineTextureV(this.subtexture, this.position, Vector2.Zero, Vector2.One, 0, this.color, SpriteEffects.None, this.counter, this.amplitude, this.sliceSize, this.sliceAdd);
			}
		}

		/// <summary>
		/// A sprite whose opacity pulses around Base by up to Amplitude and which jumps to a random
		/// spot near Position each time its animation finishes.
		/// </summary>
		public class FadeLayer : BGElement
		{
			public Sprite<int> Sprite;
			public float Base;
			public float Amplitude;
			public Vector2 Position;
			public Vector2 Range;

			private SineWave sine;

			public FadeLayer(Level level, XmlElement xml)
				: base(level)
			{
				Base = Calc.AttrFloat(xml, "opacity", 0.5f);
				Amplitude = Calc.AttrFloat(xml, "opacityRange", 0.25f);
				Position = Calc.Position(xml, Vector2.Zero);
				Range = new Vector2(Calc.AttrFloat(xml, "xRange"), Calc.AttrFloat(xml, "yRange"));
				Sprite = TFGame.BGSpriteData.GetSpriteInt(xml.InnerText);
				Sprite.Position = Position;
				Sprite.Play();
				Sprite.RandomizeFrame();
				// Each completed animation cycle moves the sprite and picks a new playback rate,
				// so each loop appears somewhere new.
				Sprite.OnAnimationComplete = UpdatePosition;

				sine = new SineWave(Calc.AttrFloat(xml, "fadeSpeed", 0.02f) * MathHelper.TwoPi);
				sine.Randomize();

				UpdatePosition();
			}

			/// <summary>
			/// The sprite argument is unused; its default lets the constructor call this directly.
			/// The new position is picked around Position within Range on each axis.
			/// </summary>
			void UpdatePosition(Sprite<int> s = null)
			{
				Sprite.Position = Calc.Range(Calc.Random, Position - Range, Range * 2);
				Sprite.Rate = Calc.Range(Calc.Random, 0.8f, 0.4f);
			}

			public override void Update()
			{
				Sprite.Update();
				sine.Update();
				// Example: Base 0.5 and Amplitude 0.25 give an opacity from 0.25 to 0.75 as the
				// sine value swings between -1 and 1.
				Sprite.Color = Color.White * (Base + (Amplitude * sine.Value));
			}

			public override void Render()
			{
				Sprite.Render();
			}
		}

		/// <summary>
		/// A sprite that fades in and out repeatedly. Each time it is fully faded out it moves to a
		/// new random spot with a new rate and fade speed.
		/// </summary>
		public class FadeMoveLayer : BGElement
		{
			public Sprite<int> Sprite;
			public Vector2 Position;
			public Vector2 Range;
			public float MaxAlpha;
			public float Time;
			public float RateRange;

			float counterAdd;
			float counter;
			bool appearing;

			public FadeMoveLayer(Level level, XmlElement xml)
				: base(level)
			{
				Position = Calc.Position(xml, Vector2.Zero);
				Range = new Vector2(Calc.AttrFloat(xml, "xRange"), Calc.AttrFloat(xml, "yRange"));
				MaxAlpha = Calc.AttrFloat(xml, "maxAlpha", 1f);
				// Time is read in seconds and stored in frames, so time="1" gives 60.
				Time = Calc.AttrFloat(xml, "time", 1f) * 60;
				RateRange = Calc.AttrFloat(xml, "rateRange", 0.4f);
				Sprite = TFGame.BGSpriteData.GetSpriteInt(xml.InnerText);
				Sprite.Position = Position;
				Sprite.Play();
				appearing = true;

				UpdatePosition();
			}

			/// <summary>
			/// Picks a position around Position within Range, a playback rate around 1 spread by
			/// RateRange, and a per-frame fade step of roughly 1/Time varied by a random factor.
			/// </summary>
			void UpdatePosition()
			{
				Sprite.Position = Calc.Range(Calc.Random, Position - Range, Range * 2);
				Sprite.Rate = Calc.Range(Calc.Random, 1 - RateRange / 2, RateRange);
				counterAdd = 1f / Time;
				counterAdd *= Calc.Range(Calc.Random, 0.9f, 1.1f);
			}

			/// <summary>
			/// counter rises to 1 while appearing, then falls to 0. Reaching 0 starts the next
			/// cycle at a new position, so the move is never visible.
			/// </summary>
			public override void Update()
			{
				if (appearing)
				{
					counter = Math.Min(counter + counterAdd * Engine.TimeMult, 1f);
					if (counter >= 1)
						appearing = false;
				}
				else
				{
					counter = Math.Max(counter - counterAdd * Engine.TimeMult, 0);
					if (counter <= 0)
					{
						appearing = true;
						UpdatePosition();
					}
				}
				Sprite.Update();
			}

			public override void Render()
			{
				// The cube-out ease makes the fade-in quick at first and the final fade-out fast.
				// Opacity never goes above MaxAlpha.
				Sprite.Color = Color.White * Ease.CubeOut(counter) * MaxAlpha;
				Sprite.Render();
			}
		}

		/// <summary>
		/// A scrolling image that wraps around a region at least the size of the screen and is
		/// drawn again, shifted by that region, to fill the gaps.
		/// </summary>
		public class ScrollLayer : BGElement
		{
			public Image Image;
			public Vector2 Speed;

			public Vector2 WrapSize;
			public bool TileX = true;
			public bool TileY = true;

			public ScrollLayer(Level level, XmlElement xml)
				: base(level)
			{
				Image = new Image(TFGame.BGAtlas[xml.InnerText]);
				this.Speed = new Vector2(Calc.AttrFloat(xml, "speedX", 0), Calc.AttrFloat(xml, "speedY", 0));
				Image.Position = Calc.Position(xml, Vector2.Zero);
				Image.Color = Color.White * Calc.AttrFloat(xml, "opacity", 1f);
				Image.Visible = false;

				this.TileX = Calc.AttrBool(xml, "tileX", true);
				this.TileY = Calc.AttrBool(xml, "tileY", true);
				// The wrap region is at least 320x240. An image larger than that wraps by its own
				// size, so its copies line up edge to edge.
				this.WrapSize = new Vector2(Math.Max(320, Image.Width), Math.Max(240, Image.Height));
			}

			public ScrollLayer(Level level, Subtexture subtexture, float opacity, Vector2 position, Vector2 speed, bool tileX, bool tileY)
				: base(level)
			{
				Image = new Image(subtexture);
				this.Speed = speed;
				Image.Position = position;
				Image.Color = Color.White * opacity;
				Image.Visible = false;

				this.TileX = tileX;
				this.TileY = tileY;
				this.WrapSize = new Vector2(Math.Max(320, Image.Width), Math.Max(240, Image.Height));
			}

			public override void Update()
			{
				// Keeps the position inside [0, WrapSize) on each axis. Only one wrap is applied
				// per frame, so a speed larger than WrapSize would leave the position out of
				// range.
				Image.Position += Speed * Engine.TimeMult;
				if (Image.X < 0)
					Image.X += WrapSize.X;
				else if (Image.X >= WrapSize.X)
					Image.X -= WrapSize.X;
				if (Image.Y < 0)
					Image.Y += WrapSize.Y;
				else if (Image.Y >= WrapSize.Y)
					Image.Y -= WrapSize.Y;
			}

			/// <summary>
			/// Draws at a floored position so sub-pixel scrolling does not blur with point
			/// sampling, then puts the exact position back so motion stays smooth.
			/// </summary>
			public override void Render()
			{
				var pos = Image.Position;
				Image.Position = Calc.Floor(Image.Position);
				Image.Render();
				// A copy one wrap width to the left fills the gap on the left. Example: X=100 with
				// WrapSize.X=320 also draws at X=-220.
				if (Image.X != 0 && this.TileX)
				{
					Image.X -= WrapSize.X;
					Image.Render();
					Image.X += WrapSize.X;
				}
				if (Image.Y != 0 && this.TileY)
				{
					Image.Y -= WrapSize.Y;
					Image.Render();
					Image.Y += WrapSize.Y;
				}
				// When the image is offset on both axes, a diagonal copy covers the corner that
				// neither of the single-axis copies reaches.
				if (Image.X != 0 && Image.Y != 0 && this.TileX && this.TileY)
				{
					Image.Position -= WrapSize;
					Image.Render();
				}
				// Restores the unfloored position that Update builds on.
				Image.Position = pos;
			}
		}

		/// <summary>
		/// Moves a sprite along a path of XML Node children. At each node it waits a random delay,
		/// then approaches a random point around the next node at that node's speed and plays that
		/// node's animation.
		/// </summary>
		public class NodeLayer : BGElement
		{
			private struct Node
			{
				public Vector2 Position;
				public Vector2 PositionRange;
				public float Speed;
				public float SpeedRange;
				public int AnimID;
				public int Delay;
				public int DelayRange;
			}

			private Sprite<int> sprite;
			private List<Node> nodes;
			private bool endWarp;

			private int currentNode;
			private Vector2 targetPosition;
			private float currentSpeed;
			private Counter delayCounter;

			public NodeLayer(Level level, XmlElement xml)
				: base(level)
			{
				this.endWarp = Calc.AttrBool(xml, "endWarp", true);
				this.sprite = TFGame.BGSpriteData.GetSpriteInt(Calc.Attr(xml, "sprite"));
				this.sprite.Play();
				this.sprite.Color = Color.White * Calc.AttrFloat(xml, "opacity", 1f);
				this.delayCounter = new Counter();
				this.nodes = new List<Node>();
				foreach (object obj in xml)
				{
					if (obj is XmlElement && (obj as XmlElement).Name == "Node")
					{
						XmlElement node = obj as XmlElement;
						Node n = new Node
						{
							Position = Calc.Position(node),
							PositionRange = new Vector2(Calc.AttrFloat(node, "xRange", 0), Calc.AttrFloat(node, "yRange")),
							Speed = Calc.AttrFloat(node, "speed", 1),
							SpeedRange = Calc.AttrFloat(node, "speedRange", 0),
							AnimID = Calc.AttrInt(node, "animID", 0),
							Delay = Calc.AttrInt(node, "delay", 0),
							DelayRange = Calc.AttrInt(node, "delayRange", 0),
						};
						this.nodes.Add(n);
					}
				}

				// The sprite starts at a random point around node 0, centred on its Position with
				// PositionRange as the full span. At least one Node child is required.
				this.sprite.Position = Calc.Range(Calc.Random, this.nodes[0].Position - this.nodes[0].PositionRange / 2, this.nodes[0].PositionRange);
				this.currentNode = -1;
				this.AdvanceNode();
			}

			/// <summary>
			/// Advances to the next node and prepares travel toward the node after it. With
			/// endWarp, reaching the last node makes the sprite jump back to node 0 instead of
			/// travelling there. Example with 3 nodes: current 2 gives next 0, so the sprite is
			/// moved to node 0 and heads for node 1.
			/// </summary>
			private void AdvanceNode()
			{
				this.currentNode++;
				this.currentNode %= this.nodes.Count;
				int next = (this.currentNode + 1) % this.nodes.Count;
				// The warp branch uses index 1, so endWarp needs at least two nodes.
				if (next == 0 && this.endWarp)
				{
					this.currentNode = 0;
					next = 1;
					this.sprite.Position = Calc.Range(Calc.Random, this.nodes[0].Position - this.nodes[0].PositionRange / 2, this.nodes[0].PositionRange);
				}

				this.targetPosition = Calc.Range(Calc.Random, this.nodes[next].Position - this.nodes[next].PositionRange / 2, this.nodes[next].PositionRange);
				this.currentSpeed = Calc.Range(Calc.Random, this.nodes[this.currentNode].Speed, this.nodes[this.currentNode].SpeedRange);
				// The delay belongs to the node just reached, so the sprite pauses there, or at
				// node 0 after a warp, before it moves on.
				this.delayCounter.Set(Calc.Range(Calc.Random, this.nodes[this.currentNode].Delay, this.nodes[this.currentNode].DelayRange));
				this.sprite.Play(this.nodes[this.currentNode].AnimID);
			}

			/// <summary>
			/// The animation keeps playing during a delay. Movement resumes only after the delay
			/// counter has run out.
			/// </summary>
			public override void Update()
			{
				this.sprite.Update();
				if (this.delayCounter)
					this.delayCounter.Update();
				else
				{
					this.sprite.Position = Calc.Approach(this.sprite.Position, this.targetPosition, this.currentSpeed * Engine.TimeMult);
					if (this.sprite.Position == this.targetPosition)
						this.AdvanceNode();
				}
			}

			public override void Render()
			{
				this.sprite.Render();
			}
		}

		/// <summary>
		/// Flashes a full-screen rectangle in a repeating cycle: a long quiet wait (D), a flash
		/// with thunder (A), a short gap (B), a second flash (C), then back to D. Each step sets
		/// the alarm's next step before starting it. The level's lighting is darkened while a flash
		/// is showing.
		/// </summary>
		public class LightningFlashLayer : BGElement
		{
			public Color Color;

			private bool flashing;
			private Alarm alarm;
			private Action actionA;
			private Action actionB;
			private Action actionC;
			private Action actionD;

			/// <summary>
			/// The four steps are stored as delegates once, so each step can hand its successor to
			/// the alarm without building a new delegate.
			/// </summary>
			public LightningFlashLayer(Level level, XmlElement xml)
				: base(level)
			{
				this.Color = Calc.AttrHexColor(xml, "color", Color.White);
				this.alarm = Alarm.Create(Alarm.AlarmMode.Persist);
				this.actionA = this.SequenceA;
				this.actionB = this.SequenceB;
				this.actionC = this.SequenceC;
				this.actionD = this.SequenceD;
				// Starting with D means a level opens on a quiet wait, not an immediate flash.
				this.SequenceD();
			}

			public override void Update()
			{
				this.alarm.Update();
			}

			public override void Render()
			{
				if (this.flashing)
					Draw.Rect(0, 0, 320, 240, this.Color);
			}

			/// <summary>
			/// The first flash lasts 6, then B turns it off.
			/// </summary>
			private void SequenceA()
			{
				Sounds.env_lightning.Play(160 + 0);
				this.flashing = true;
				if (this.Level != null)
					this.Level.LightingLayer.DarkenForLightning = true;
				this.alarm.OnComplete = this.actionB;
				this.alarm.Start(6);
			}

			/// <summary>
			/// Both the gap before the second flash and that flash's length are random, so each
			/// strike looks a little different.
			/// </summary>
			private void SequenceB()
			{
				this.flashing = false;
				if (this.Level != null)
					this.Level.LightingLayer.DarkenForLightning = false;
				this.alarm.OnComplete = this.actionC;
				this.alarm.Start(Calc.Range(Calc.Random, 6, 10));
			}

			private void SequenceC()
			{
				this.flashing = true;
				if (this.Level != null)
					this.Level.LightingLayer.DarkenForLightning = true;
				this.alarm.OnComplete = this.actionD;
				this.alarm.Start(Calc.Range(Calc.Random, 4, 10));
			}

			private void SequenceD()
			{
				this.flashing = false;
				if (this.Level != null)
					this.Level.LightingLayer.DarkenForLightning = false;
				this.alarm.OnComplete = this.actionA;
				this.alarm.Start(Calc.Range(Calc.Random, 180, 540));
			}
		}

		/// <summary>
		/// A sprite that plays once, then waits a random time before it plays again with a wave
		/// sound. The animation is held still while waiting.
		/// </summary>
		public class OceanLayer : BGElement
		{
			private Sprite<int> sprite;
			private Counter playCounter;
			private int timeMin;
			private int timeAdd;

			public OceanLayer(Level level, XmlElement xml)
				: base(level)
			{
				this.playCounter = new Counter();
				this.sprite = TFGame.BGSpriteData.GetSpriteInt(xml.InnerText);
				this.sprite.Position = Calc.Position(xml, Vector2.Zero);
				this.sprite.Color = Color.White * Calc.AttrFloat(xml, "opacity");
				this.sprite.OnAnimationComplete = this.OnAnimationComplete;
				this.timeMin = Calc.AttrInt(xml, "timeMin", 120);
				this.timeAdd = Calc.AttrInt(xml, "timeAdd", 660);
				this.OnAnimationComplete(null);
			}

			/// <summary>
			/// The sound and restart fire on the frame the counter reaches zero. The sprite
			/// animates only when no wait is running.
			/// </summary>
			public override void Update()
			{
				if (this.playCounter)
				{
					this.playCounter.Update();
					if (!this.playCounter)
					{
						Sounds.env_wave.Play(160 + 0);
						this.sprite.Play(0, true);
					}
				}
				else
					this.sprite.Update();
			}

			public override void Render()
			{
				this.sprite.Render();
			}

			/// <summary>
			/// Each finished animation sets a new wait drawn from timeMin and timeAdd. The
			/// constructor calls this too, so the level starts with a wait and not with a wave.
			/// </summary>
			private void OnAnimationComplete(Sprite<int> sprite)
			{
				this.playCounter.Set(Calc.Range(Calc.Random, this.timeMin, this.timeAdd));
			}
		}

		/// <summary>
		/// The moon for this theme. When the moonstone is unlocked it starts broken; otherwise it
		/// stays whole until MoonBreakSequence changes its texture and drives the shake, chunk and
		/// piece fields.
		/// </summary>
		public class SacredGroundMoonLayer : BGElement
		{
			// Normal
			public Subtexture Subtexture;
			public Vector2 Position;

			// Shaking
			public bool Shake;

			// Chunk
			public Vector2? ChunkPosition;
			public float ChunkRotation;
			public float ChunkScale;

			// Pieces
			public Vector2[] PiecePositions;
			public float[] PieceRotations;
			public float[] PieceScales;
			public Vector2[] PieceSpeeds;
			public float PieceAlpha;

			public SacredGroundMoonLayer(Level level, XmlElement xml)
				: base(level)
			{
				this.Position = Calc.Position(xml);

				// Get Moon
				this.Subtexture = !SaveData.Instance.Unlocks.Moonstone
					? TFGame.BGAtlas["moon"]
					: TFGame.BGAtlas["moonBroken"];
			}

			public override void Update()
			{
				// The pieces move only once MoonBreakSequence has created them. Their alpha drops
				// by 0.02 per frame, reaching zero after about 50 frames.
				if (this.PiecePositions != null)
				{
					for (int i = 0; i < this.PiecePositions.Length; i ++)
						this.PiecePositions[i] += this.PieceSpeeds[i];
					this.PieceAlpha -= 0.02f * Engine.TimeMult;
				}
			}

			public override void Render()
			{
				if (this.Shake)
					Draw.Texture(
						this.Subtexture,
						this.Position + new Vector2(Calc.Random.Choose(-1, 0, 1), Calc.Random.Choose(-1, 0, 1)),
						Color.White);
				else
					Draw.Texture(this.Subtexture, this.Position, Color.White);

				// A chunk exists only after the moon break starts, and the pieces are drawn with
				// it, rotated and scaled about their centres.
				if (this.ChunkPosition != null)
				{
					Draw.Texture(TFGame.BGAtlas["moonChunk"], this.ChunkPosition.Value, Color.White, Vector2.One * 7, this.ChunkScale, this.ChunkRotation);

					for (int i = 0; i < this.PiecePositions.Length; i++)
						Draw.Texture(TFGame.BGAtlas["moonPiece"], this.PiecePositions[i], Color.White * this.PieceAlpha, Vector2.One * 5, this.PieceScales[i], this.PieceRotations[i]);
				}
			}
		}

		/// <summary>
		/// A fixed moon picture whose texture depends on whether the moonstone is unlocked. It has
		/// no animation.
		/// </summary>
		public class FlightMoonLayer : BGElement
		{
			// Normal
			public Subtexture Subtexture;
			public Vector2 Position;

			public FlightMoonLayer(Level level, XmlElement xml)
				: base(level)
			{
				this.Position = Calc.Position(xml);

				// Get Moon
				this.Subtexture = !SaveData.Instance.Unlocks.Moonstone
					? TFGame.BGAtlas["flightMoon"]
					: TFGame.BGAtlas["flightMoonBroken"];
			}

			public override void Update()
			{

			}

			public override void Render()
			{
				Draw.Texture(this.Subtexture, this.Position, Color.White);
			}
		}

		/// <summary>
		/// Lightning bolt sprite at height 80. After each strike it hides for a random gap, then
		/// reappears at a random horizontal spot with a random rate and opacity.
		/// </summary>
		public class AscensionLightningLayer : BGElement
		{
			public Sprite<int> Sprite;

			private float startCounter;

			public AscensionLightningLayer(Level level, XmlElement xml)
				: base(level)
			{
				this.Sprite = TFGame.BGSpriteData.GetSpriteInt("Lightning");
				this.Sprite.Y = 80;
				this.Sprite.Visible = false;
				// After each strike, half the gaps are short (10 to 20) and half are long (30 to
				// 60).
				this.Sprite.OnAnimationComplete = (s) =>
				{
					this.Sprite.Visible = false;
					if (Calc.Chance(Calc.Random, 0.5f))
						this.startCounter = Calc.Range(Calc.Random, 10, 20);
					else
						this.startCounter = Calc.Range(Calc.Random, 30, 60);
				};
				// Calling the handler once sets the first gap, so the first strike comes after a
				// delay.
				this.Sprite.OnAnimationComplete(null);
			}

			public override void Update()
			{
				this.Sprite.Update();
				if (this.startCounter > 0)
				{
					this.startCounter -= Engine.TimeMult;
					if (this.startCounter <= 0)
					{
						this.Sprite.Visible = true;
						this.Sprite.X = Calc.Range(Calc.Random, 80, 160);
						this.Sprite.Rate = Calc.Range(Calc.Random, 1f, 0.2f);
						this.Sprite.Color = Color.White * Calc.Range(Calc.Random, 0.7f, 0.2f);
						this.Sprite.Play(0, true);
					}
				}
			}

			public override void Render()
			{
				if (this.Sprite.Visible)
					this.Sprite.Render();
			}
		}

		/// <summary>
		/// A faint ghost ship that sways and fades, with four independent sine waves randomised at
		/// the start so that its motion does not visibly repeat.
		/// </summary>
		public class GhostShipLayer : BGElement
		{
			private Subtexture subtexture;
			private Vector2 position;
			private SineWave xSine;
			private SineWave ySine;
			private SineWave rotateSine;
			private SineWave alphaSine;
			private float scale;

			public GhostShipLayer(Level level, XmlElement xml)
				: base(level)
			{
				this.subtexture = TFGame.BGAtlas["ghostShip"];
				this.position = Calc.Position(xml);
				this.scale = Calc.AttrFloat(xml, "scale", 1f);
				this.xSine = new SineWave(40 * 60);
				this.ySine = new SineWave(20 * 60);
				this.rotateSine = new SineWave(5 * 60);
				this.alphaSine = new SineWave(10 * 60);
				this.xSine.Randomize();
				this.ySine.Randomize();
				this.rotateSine.Randomize();
				this.alphaSine.Randomize();
			}

			public override void Update()
			{
				this.xSine.Update();
				this.ySine.Update();
				this.rotateSine.Update();
				this.alphaSine.Update();
			}

			public override void Render()
			{
				// The x and y sine values are scaled by 80 and 10 for drift, alpha by 0.3 around
				// 0.2, and rotation by Pi/36 (5 degrees). The (0.5, 1) justify anchors the ship at
				// its bottom centre.
				Draw.TextureJustify(
					this.subtexture,
					this.position + new Vector2(xSine.Value * 80, ySine.Value * 10),
					Color.White * (0.2f + 0.3f * alphaSine.Value),
					Vector2.One,
					MathHelper.Pi / 36 * rotateSine.Value,
					new Vector2(0.5f, 1f));
			}
		}

		/// <summary>
		/// A tunnel of 16 rings sliding along a slowly changing Bezier curve over a dark centre
		/// colour. Lightning bolts are timed to the session's song beats, and speed or clearing
		/// sequences are driven by clearTween.
		/// </summary>
		public class VortexLayer : BGElement
		{
			private static readonly Ease.Easer easer = Ease.CubeIn;
			/// <summary>
			/// Beat lengths as TimeSpan ticks: 60/250 s is 0.24 s, and 60/400 s is 0.15 s in
			/// overtime. A bar is three beats, for example 0.72 s normally.
			/// </summary>
			private static readonly long BEAT_TICKS = TimeSpan.FromSeconds(60 / 250f).Ticks;
			private static readonly long OVERTIME_TICKS = TimeSpan.FromSeconds(60 / 400f).Ticks;

			private const int RINGS = 16;
			private List<VortexRing> rings;
			private Bezier bezier;
			private Bezier start;
			private Bezier end;
			private Tween tween;
			private Color centerColor = Calc.HexToColor("040205");
			private float speedMult = 1;
			private long boltTimer;
			private bool loopRings = true;
			private Tween clearTween;
			/// <summary>
			/// Beat length for the current session state. Overtime uses the shorter beat, and a
			/// null level uses the normal one.
			/// </summary>
			private long BeatTicks
			{
				get
				{
					if (this.Level != null && this.Level.Session.IsInOvertime)
						return OVERTIME_TICKS;
					else
						return BEAT_TICKS;
				}
			}
			private long BarTicks
			{
				get
				{
					if (this.Level != null && this.Level.Session.IsInOvertime)
						return OVERTIME_TICKS * 3;
					else
						return BEAT_TICKS * 3;
				}
			}

			/// <summary>
			/// Spreads the rings evenly along the curve at 0, 1/16, 2/16 and so on. It then sets up
			/// a looping 240-long tween that morphs the curve between two random shapes.
			/// </summary>
			public VortexLayer(Level level, XmlElement xml)
				: base(level)
			{
				this.rings = new List<VortexRing>();
				for (int i = 0; i < RINGS; i++)
				{
					// Float division matters here: integer division would give 0 for every ring.
					float at = (float)i / (float)RINGS;
					this.rings.Add(new VortexRing(at));
				}

				this.bezier = this.GetRandomBezier();
				this.start = this.bezier;
				this.end = this.GetRandomBezier();
				this.tween = Tween.Create(Tween.TweenMode.Looping, Ease.CubeInOut, 60 * 4, true);
				this.tween.OnUpdate = delegate (Tween t)
				{
					this.bezier.Begin = Vector2.Lerp(this.start.Begin, this.end.Begin, t.Eased);
					this.bezier.End = Vector2.Lerp(this.start.End, this.end.End, t.Eased);
					this.bezier.Control = Vector2.Lerp(this.start.Control, this.end.Control, t.Eased);
				};

				// Each loop makes the old target the new start. A new random target is chosen only
				// when speedMult is at least 1, so after a slow-down the curve settles on its last
				// shape.
				this.tween.OnComplete = delegate (Tween t)
				{
					this.start = this.end;
					if (this.speedMult >= 1)
						this.end = this.GetRandomBezier();
				};

				// First bolt lands on a bar boundary: the time left in the current bar plus 1 to 3
				// whole bars. Example: 0.5 s into a 0.72 s bar with 2 bars chosen gives 0.22 +
				// 1.44 = 1.66 s.
				if (this.Level != null)
					this.boltTimer = this.BarTicks - this.Level.Session.SongTimer % this.BarTicks + Calc.Random.Choose(1, 1, 2, 2, 2, 3) * this.BarTicks;
			}

			/// <summary>
			/// Curve start point near the top middle of the screen. The end point is placed near
			/// the centre, and the control point lies past the end, twice the begin-to-end distance
			/// further along.
			/// </summary>
			private Bezier GetRandomBezier()
			{
				Vector2 beginNode = new Vector2(Calc.Range(Calc.Random, 100f, 120f), Calc.Range(Calc.Random, 60f, 120f));
				Vector2 endNode = new Vector2(Calc.Range(Calc.Random, 155f, 10f), Calc.Range(Calc.Random, 115f, 10f));
				Vector2 controlNode = endNode + (endNode - beginNode) * 2;
				return new Bezier(beginNode, endNode, controlNode);
			}

			/// <summary>
			/// Moves the curve, advances every ring, and fires beat-timed bolts while the rings are
			/// looping. clearTween is then advanced if a speed or clearing tween is active.
			/// </summary>
			public override void Update()
			{
				this.tween.Update();
				for (int i = 0; i < this.rings.Count; i++)
				{
					// A ring that reaches the end of its travel goes back to the front of the list
					// while looping, so the list stays ordered from smallest to largest. When
					// looping has stopped, the ring is dropped instead.
					if (this.rings[i].Update(this.speedMult))
					{
						var ring = this.rings[i];
						this.rings.RemoveAt(i);
						if (this.loopRings)
						{
							this.rings.Insert(0, ring);
							i++;
						}
					}
				}

				// Bolts are timed only while rings loop and a level exists. The timer counts down
				// in real ticks, not frames.
				if (this.loopRings && this.Level != null)
				{
					this.boltTimer -= Engine.DeltaTicks;
					if (this.boltTimer <= 0)
					{
						if (this.Level == null || Calc.Chance(Calc.Random, 0.5f))
							this.boltTimer = Calc.Random.Choose(1, 1, 2, 2, 2) * this.BeatTicks;
						else
							this.boltTimer = this.BarTicks - this.Level.Session.SongTimer % this.BarTicks + Calc.Random.Choose(1, 1, 2, 2, 2, 3) * this.BarTicks;
						// Bolt rings are at index 4 to 6, so the three rings before them always
						// exist while all 16 are in the list. The neighbours get weaker glows of
						// 0.4, 0.2 and 0.1.
						var boltTop = Calc.Range(Calc.Random, 4, 6);
						this.rings[boltTop].BoltStrike();
						if (!SaveData.Instance.Options.RemoveScreenFlashEffects)
						{
							// Optional extra ring lighting.
							this.rings[boltTop - 1].BoltLight(0.4f);
							this.rings[boltTop - 2].BoltLight(0.2f);
							this.rings[boltTop - 3].BoltLight(0.1f);
						}
					}
				}
				// Only one speed or clearing tween is active at a time; starting a new one
				// replaces the old.
				if (this.clearTween != null && clearTween.Active)
					this.clearTween.Update();
			}

			/// <summary>
			/// The centre colour covers the screen first, and rings are drawn from the front of the
			/// list, so larger, nearer rings end up on top.
			/// </summary>
			public override void Render()
			{
				Draw.Rect(0, 0, 320, 240, this.centerColor);
				foreach (var ring in this.rings)
					ring.Render(this.bezier);
			}

			/// <summary>
			/// Ramps speedMult from 1 up to 3 over 180. It always starts from 1, not from the
			/// current speed.
			/// </summary>
			public void SpeedUp()
			{
				this.clearTween = Tween.Create(Tween.TweenMode.Persist, Ease.CubeInOut, 60 * 3, true);
				this.clearTween.OnUpdate = (t) =>
				{
					this.speedMult = MathHelper.Lerp(1, 3, t.Eased);
				};
			}

			/// <summary>
			/// Ramps speedMult from 1 down to 0.25 over 180. Below 1, the curve also stops choosing
			/// new targets.
			/// </summary>
			public void SlowDown()
			{
				this.clearTween = Tween.Create(Tween.TweenMode.Persist, Ease.CubeInOut, 60 * 3, true);
				this.clearTween.OnUpdate = (t) =>
				{
					this.speedMult = MathHelper.Lerp(1, 0.25f, t.Eased);
				};
			}

			/// <summary>
			/// First of three chained clearing steps: ease from the current speed down to 0.2 over
			/// 180, then continue with ClearB.
			/// </summary>
			public void Clear()
			{
				float start = this.speedMult;
				this.clearTween = Tween.Create(Tween.TweenMode.Persist, Ease.CubeInOut, 60 * 3, true);
				this.clearTween.OnUpdate = (t) =>
				{
					this.speedMult = MathHelper.Lerp(start, 0.2f, t.Eased);
				};
				this.clearTween.OnComplete = this.ClearB;
			}

			/// <summary>
			/// Over 660, the centre brightens toward 80% white while the rings accelerate from 0.2
			/// to 20. Near the end the world switches back once and the rings stop looping, so they
			/// pass out of the list.
			/// </summary>
			private void ClearB(Tween tween)
			{
				Color start = this.centerColor;
				this.clearTween = Tween.Create(Tween.TweenMode.Persist, null, 60 * 11, true);
				this.clearTween.OnUpdate = (t) =>
				{
					this.centerColor = Color.Lerp(start, Color.White * 0.8f, Ease.ExpoIn(t.Percent));
					this.speedMult = MathHelper.Lerp(0.2f, 20, Ease.CubeIn(t.Percent));
					// Clearing loopRings here makes the world switch happen only once, even though
					// this delegate runs on every remaining tween update.
					if (this.loopRings && t.Eased >= 0.95f)
					{
						TowerTheme.EndingSwitchToNormalWorld();
						this.loopRings = false;
					}
				};
				this.clearTween.OnComplete = this.ClearC;
			}

			/// <summary>
			/// Last step: plays the rain sound and fades the bright centre to transparent over 20,
			/// showing the layers drawn behind.
			/// </summary>
			private void ClearC(Tween tween)
			{
				Sounds.env_rain.Play();
				this.clearTween = Tween.Create(Tween.TweenMode.Persist, null, 20, true);
				this.clearTween.OnUpdate = (t) =>
				{
					this.centerColor = Color.Lerp(Color.White * 0.8f, Color.Transparent, t.Eased);
				};
			}

			/// <summary>
			/// One ring on the tunnel curve. value is its raw progress from 0 to 1, and eased is
			/// the eased progress that sets its position, size, brightness and spin.
			/// </summary>
			private class VortexRing
			{
				private Subtexture subtexture;
				private float value;
				private float eased;
				private float angle;
				private Sprite<int> bolt;
				private float boltLight;
				private float boltLightPercent;

				/// <summary>
				/// Each ring also owns a hidden bolt sprite, which a strike shows and animates
				/// until its animation finishes.
				/// </summary>
				public VortexRing(float at)
				{
					this.subtexture = TFGame.BGAtlas["vortex0"];
					this.value = at;
					this.eased = easer(this.value);
					this.angle = Calc.NextAngle(Calc.Random);

					this.bolt = TFGame.BGSpriteData.GetSpriteInt("VortexBolt");
					this.bolt.OnAnimationComplete = (s) =>
					{
						this.bolt.Visible = false;
						this.bolt.Active = false;
					};
					this.bolt.Active = this.bolt.Visible = false;
				}

				public void BoltStrike()
				{
					this.bolt.Rotation = Calc.NextAngle(Calc.Random);
					this.bolt.Color = Color.White * Calc.Range(Calc.Random, 0.6f, 0.3f);
					this.bolt.Rate = Calc.Range(Calc.Random, 0.8f, 0.4f);
					this.bolt.Play(0, true);
					this.bolt.Active = this.bolt.Visible = true;
					Sounds.sfx_cataclysmLightning.Play(160, this.value);
				}

				/// <summary>
				/// A weaker glow is ignored while a stronger one is still fading. A new glow
				/// restarts at full strength.
				/// </summary>
				public void BoltLight(float percent)
				{
					if (this.boltLight <= 0 || percent >= this.boltLightPercent)
					{
						this.boltLightPercent = percent;
						this.boltLight = 1;
					}
				}

				/// <summary>
				/// Advances progress by 0.002 per frame at speedMult 1, so one trip takes 500
				/// frames. Returns true on the frame the ring wraps past 1 and starts over.
				/// </summary>
				public bool Update(float speedMult)
				{
					bool north = false;
					this.value += 0.002f * speedMult * Engine.TimeMult;
					if (this.value >= 1)
					{
						this.value -= 1;
						north = true;
					}

					this.eased = easer(this.value);
					// Spin grows from Pi/900 to Pi/180 per frame as the ring moves forward, scaled
					// by speedMult.
					this.angle += MathHelper.Lerp(MathHelper.Pi / 900, MathHelper.Pi / 180, this.eased) * speedMult * Engine.TimeMult;

					if (this.bolt.Active)
						this.bolt.Update();
					if (this.boltLight > 0)
						this.boltLight -= Engine.TimeMult * 0.1f;

					return north;
				}

				/// <summary>
				/// Near the start of the curve a ring is tiny (scale 0.05) and almost black. Near
				/// the end it is scale 2 and 45% toward white. The bolt is drawn behind the ring at
				/// 1.2 times the ring's scale.
				/// </summary>
				public void Render(Bezier bezier)
				{
					float rg = MathHelper.Lerp(0.02f, 0.45f, this.eased);
					Color color = Color.Lerp(Color.Black, Color.White, rg);
					Vector2 scale = Vector2.One * MathHelper.Lerp(0.05f, 2f, this.eased);
					Vector2 position = bezier.GetPoint(this.eased);

					// The glow moves the colour toward white by glow times strength. It fades over
					// 10 frames after a bolt.
					if (this.boltLight > 0)
						color = Color.Lerp(color, Color.White, this.boltLight * this.boltLightPercent);

					if (this.bolt.Visible)
					{
						this.bolt.Scale = 1.2f * scale;
						this.bolt.Position = position;
						this.bolt.Render();
					}
					Draw.TextureCentered(this.subtexture, position, color, scale, this.angle);
				}
			}
		}
	}
}
