/*
 * Builds a level's background from theme XML as an ordered list of layer objects, then updates and
 * draws them every frame. Each nested layer class reads its settings from one XML element and
 * works through the shared BGElement base's Update and Render. ReadLayers picks the class by
 * element name and handles the conditional groups Random, Overtime, OnlyOn and Else by recursing
 * into their children. Render draws every layer in one SpriteBatch pass in list order, so later
 * XML elements draw over earlier ones. A scripted moon-break sequence runs as a coroutine from
 * Update, drives the moon layer's public fields and reports its end through
 * MoonBreakSequenceComplete.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Monocle;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TowerFall
{
    public class Background : Layer
    {
        /// <summary>
        /// Static image taken from the background atlas, named by the element's inner text; it has
        /// no per-frame behaviour.
        /// </summary>
        public class Backdrop : BGElement
        {
            public Image Image;

            public Backdrop(Level level, XmlElement xml)
                : base(level)
            {
                this.Image = new Image(TFGame.BGAtlas[xml.InnerText], default(Rectangle?));
                this.Image.Position = Calc.Position(xml, Vector2.Zero);
                // Opacity defaults to 1, so an element without the attribute draws fully opaque.
                this.Image.Color = Color.White * Calc.AttrFloat(xml, "opacity", 1f);
            }

            public override void Update()
            {
            }

            public override void Render()
            {
                this.Image.Render();
            }
        }

        /// <summary>
        /// Sprite looping animation 0 at a fixed position, advanced once per Update.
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
                // This overload has no default, unlike Backdrop, so the opacity attribute decides
                // visibility here.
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
        /// Draws a texture distorted by a travelling sine wave, cut into slices that are offset
        /// perpendicular to the chosen axis.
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
                // Phase step per Update. With the default waveFrames of 60 the phase advances
                // 2π/60 each call, so the wave completes one cycle every 60 updates.
                this.add = 6.28318548f / (float)Calc.AttrInt(xml, "waveFrames", 60);
                this.amplitude = Calc.AttrFloat(xml, "amplitude", 2f);
                this.sliceSize = Calc.AttrInt(xml, "sliceSize", 10);
                // Phase difference between neighbouring slices as a fraction of a full turn; the
                // default 0.125 gives π/4, so a whole wave spans 8 slices.
                this.sliceAdd = 6.28318548f * Calc.AttrFloat(xml, "sliceAdd", 0.125f);
                this.horizontal = Calc.AttrBool(xml, "horizontal", false);
            }

            public override void Update()
            {
                // Wrapping at 2π keeps the phase bounded without changing the sine values. The
                // step is not scaled by Engine.TimeMult, so wave speed follows the update count.
                this.counter = (this.counter + this.add) % 6.28318548f;
            }

            public override void Render()
            {
                if (this.horizontal)
                {
                    Draw.SineTextureH(this.subtexture, this.position, Vector2.Zero, Vector2.One, 0f, this.color, SpriteEffects.None, this.counter, this.amplitude, this.sliceSize, this.sliceAdd);
                }
                else
                {
                    Draw.SineTextureV(this.subtexture, this.position, Vector2.Zero, Vector2.One, 0f, this.color, SpriteEffects.None, this.counter, this.amplitude, this.sliceSize, this.sliceAdd);
                }
            }
        }

        /// <summary>
        /// Sprite that pulses in opacity on a sine wave and jumps to a new random spot near
        /// Position each time its animation finishes.
        /// </summary>
        public class FadeLayer : BGElement
        {
            public Sprite<int> Sprite;

            /// <summary>
            /// Opacity centre of the pulse; Amplitude is how far it swings around this value.
            /// </summary>
            public float Base;

            public float Amplitude;

            public Vector2 Position;

            /// <summary>
            /// Half-extent of the random placement box around Position on each axis.
            /// </summary>
            public Vector2 Range;

            private SineWave sine;

            public FadeLayer(Level level, XmlElement xml)
                : base(level)
            {
                this.Base = Calc.AttrFloat(xml, "opacity", 0.5f);
                this.Amplitude = Calc.AttrFloat(xml, "opacityRange", 0.25f);
                this.Position = Calc.Position(xml, Vector2.Zero);
                this.Range = new Vector2(Calc.AttrFloat(xml, "xRange"), Calc.AttrFloat(xml, "yRange"));
                this.Sprite = TFGame.BGSpriteData.GetSpriteInt(xml.InnerText);
                this.Sprite.Position = this.Position;
                this.Sprite.Play(0, false);
                // RandomizeFrame here and sine.Randomize below start copies of the same layer out
                // of step, so they do not pulse or move together.
                this.Sprite.RandomizeFrame();
                // The animation-complete callback relocates the sprite, so every pass of the
                // animation shows it at a fresh spot.
                this.Sprite.OnAnimationComplete = new Action<Sprite<int>>(this.UpdatePosition);
                // fadeSpeed is given in cycles, and multiplying by 2π turns it into a phase rate
                // for the sine wave.
                this.sine = new SineWave(Calc.AttrFloat(xml, "fadeSpeed", 0.02f) * 6.28318548f);
                this.sine.Randomize();
                // Called directly once so the first showing already has a random position and rate
                // rather than the plain XML position.
                this.UpdatePosition(null);
            }

            private void UpdatePosition(Sprite<int> s = null)
            {
                // The box starts at Position - Range and spans Range * 2, so the sprite lands
                // anywhere within Range of Position on each axis.
                this.Sprite.Position = Calc.Range(Calc.Random, (this.Position - this.Range), this.Range * 2f);
                this.Sprite.Rate = Calc.Range(Calc.Random, 0.8f, 1.2f);
            }

            public override void Update()
            {
                this.Sprite.Update();
                this.sine.Update();
                // Opacity is recomputed every update. With the defaults 0.5 and 0.25 and a sine
                // value between -1 and 1, it swings between 0.25 and 0.75.
                this.Sprite.Color = Color.White * (this.Base + this.Amplitude * this.sine.Value);
            }

            public override void Render()
            {
                this.Sprite.Render();
            }
        }

        /// <summary>
        /// Sprite that fades in, fades out, then moves to a new random spot near Position and
        /// repeats, with the cycle length jittered each time.
        /// </summary>
        public class FadeMoveLayer : BGElement
        {
            public Sprite<int> Sprite;

            public Vector2 Position;

            public Vector2 Range;

            public float MaxAlpha;

            /// <summary>
            /// Length of each fade phase in update ticks; the XML value is in seconds and is
            /// multiplied by 60.
            /// </summary>
            public float Time;

            public float RateRange;

            /// <summary>
            /// Amount counter moves per tick, recalculated with jitter on every relocation.
            /// </summary>
            private float counterAdd;

            /// <summary>
            /// Fade progress from 0 to 1. It rises while appearing and falls otherwise, and is
            /// mapped through an ease in Render.
            /// </summary>
            private float counter;

            private bool appearing;

            public FadeMoveLayer(Level level, XmlElement xml)
                : base(level)
            {
                this.Position = Calc.Position(xml, Vector2.Zero);
                this.Range = new Vector2(Calc.AttrFloat(xml, "xRange"), Calc.AttrFloat(xml, "yRange"));
                this.MaxAlpha = Calc.AttrFloat(xml, "maxAlpha", 1f);
                this.Time = Calc.AttrFloat(xml, "time", 1f) * 60f;
                this.RateRange = Calc.AttrFloat(xml, "rateRange", 0.4f);
                this.Sprite = TFGame.BGSpriteData.GetSpriteInt(xml.InnerText);
                this.Sprite.Position = this.Position;
                this.Sprite.Play(0, false);
                // Starting in the appearing phase with counter at its default 0 means the sprite
                // first fades in from fully transparent.
                this.appearing = true;
                this.UpdatePosition();
            }

            private void UpdatePosition()
            {
                this.Sprite.Position = Calc.Range(Calc.Random, (this.Position - this.Range), this.Range * 2f);
                // Animation rate is randomized around 1 by subtracting half of RateRange, so
                // RateRange sets the width of the spread.
                this.Sprite.Rate = Calc.Range(Calc.Random, 1f - this.RateRange / 2f, this.RateRange);
                this.counterAdd = 1f / this.Time;
                // A ±10% jitter so instances drift out of step. With time 1, Time is 60 and
                // counterAdd is about 1/60, so each phase takes roughly 54 to 67 ticks at a
                // TimeMult of 1.
                this.counterAdd *= Calc.Range(Calc.Random, 0.9f, 1.1f);
            }

            public override void Update()
            {
                if (this.appearing)
                {
                    // Math.Min clamps at exactly 1, so the equality test below is reached and the
                    // phase flips reliably.
                    this.counter = Math.Min(this.counter + this.counterAdd * Engine.TimeMult, 1f);
                    if (this.counter >= 1f)
                    {
                        this.appearing = false;
                    }
                }
                else
                {
                    // Relocation happens only here, at zero opacity, so the jump to a new spot is
                    // never visible.
                    this.counter = Math.Max(this.counter - this.counterAdd * Engine.TimeMult, 0f);
                    if (this.counter <= 0f)
                    {
                        this.appearing = true;
                        this.UpdatePosition();
                    }
                }
                this.Sprite.Update();
            }

            public override void Render()
            {
                // Alpha is set at draw time from the eased counter; CubeOut makes the fade rise
                // quickly near 0 and flatten near full opacity, scaled down by MaxAlpha.
                this.Sprite.Color = Color.White * Ease.CubeOut(this.counter) * this.MaxAlpha;
                this.Sprite.Render();
            }
        }

        /// <summary>
        /// Image that scrolls at a constant speed and tiles itself so the scrolled area stays
        /// covered.
        /// </summary>
        public class ScrollLayer : BGElement
        {
            public Image Image;

            public Vector2 Speed;

            public Vector2 WrapSize;

            public ScrollLayer(Level level, XmlElement xml)
                : base(level)
            {
                this.Image = new Image(TFGame.BGAtlas[xml.InnerText], default(Rectangle?));
                this.Speed = new Vector2(Calc.AttrFloat(xml, "speedX", 0f), Calc.AttrFloat(xml, "speedY", 0f));
                this.Image.Position = Calc.Position(xml, Vector2.Zero);
                this.Image.Color = Color.White * Calc.AttrFloat(xml, "opacity", 1f);
                // Visible is cleared once here and never set elsewhere in this class; Render draws
                // the image itself at each tiling offset.
                this.Image.Visible = false;
                // The wrap period is at least 320 by 240, so an image smaller than that repeats
                // with a gap instead of a seam.
                this.WrapSize = new Vector2(Math.Max(320f, this.Image.Width), Math.Max(240f, this.Image.Height));
            }

            public override void Update()
            {
                // Movement scales with Engine.TimeMult, so scroll speed is per frame at normal
                // time.
                this.Image.Position += this.Speed * Engine.TimeMult;
                // One add or subtract per axis keeps X and Y in [0, WrapSize) only while a single
                // step is smaller than WrapSize; larger speeds would leave the position outside
                // that range.
                if (this.Image.X < 0f)
                {
                    this.Image.X += this.WrapSize.X;
                }
                else if (this.Image.X >= this.WrapSize.X)
                {
                    this.Image.X -= this.WrapSize.X;
                }
                if (this.Image.Y < 0f)
                {
                    this.Image.Y += this.WrapSize.Y;
                }
                else if (this.Image.Y >= this.WrapSize.Y)
                {
                    this.Image.Y -= this.WrapSize.Y;
                }
            }

            public override void Render()
            {
                // The unrounded position is saved and restored at the end, so sub-pixel motion
                // keeps building up between frames while each draw lands on whole pixels.
                Vector2 position = this.Image.Position;
                this.Image.Position = Calc.Floor(this.Image.Position);
                this.Image.Render();
                // With the image shifted right, a second copy one wrap width to the left fills the
                // uncovered strip. For example, X = 100 with a wrap of 320 draws at 100 and at
                // -220.
                if (this.Image.X != 0f)
                {
                    this.Image.X -= this.WrapSize.X;
                    this.Image.Render();
                    this.Image.X += this.WrapSize.X;
                }
                // Same fill for a vertical offset. X was restored just above, so this copy uses
                // the original X.
                if (this.Image.Y != 0f)
                {
                    this.Image.Y -= this.WrapSize.Y;
                    this.Image.Render();
                    this.Image.Y += this.WrapSize.Y;
                }
                // When both axes are offset, a fourth copy shifted diagonally covers the remaining
                // corner. It is not undone here because the saved position is restored right
                // after.
                if (this.Image.X != 0f && this.Image.Y != 0f)
                {
                    this.Image.Position -= this.WrapSize;
                    this.Image.Render();
                }
                this.Image.Position = position;
            }
        }

        /// <summary>
        /// Sprite that travels between nodes listed as Node child elements, waiting at each node
        /// and playing that node's animation along the way.
        /// </summary>
        public class NodeLayer : BGElement
        {
            private Sprite<int> sprite;

            private List<Node> nodes;

            /// <summary>
            /// When true, after reaching the last node the sprite teleports back to the first
            /// instead of travelling from the last to the first.
            /// </summary>
            private bool endWarp;

            /// <summary>
            /// Index of the node the sprite is leaving; the target is always the next node in list
            /// order.
            /// </summary>
            private int currentNode;

            private Vector2 targetPosition;

            private float currentSpeed;

            private Counter delayCounter;

            public NodeLayer(Level level, XmlElement xml)
                : base(level)
            {
                this.endWarp = Calc.AttrBool(xml, "endWarp", true);
                this.sprite = TFGame.BGSpriteData.GetSpriteInt(Calc.Attr(xml, "sprite"));
                this.sprite.Play(0, false);
                this.sprite.Color = Color.White * Calc.AttrFloat(xml, "opacity", 1f);
                this.delayCounter = new Counter();
                this.nodes = new List<Node>();
                // Only child elements named Node are read, and other children are ignored. The
                // code below indexes nodes[0], so at least one Node child is required.
                foreach (object current in ((IEnumerable)xml))
                {
                    if (current is XmlElement && (current as XmlElement).Name == "Node")
                    {
                        XmlElement xmlElement = current as XmlElement;
                        // The xRange reading has an explicit default of 0 and the yRange reading
                        // has none; each range is the width of the random box centred on the node.
                        Node item = new Node
                        {
                            Position = Calc.Position(xmlElement),
                            PositionRange = new Vector2(Calc.AttrFloat(xmlElement, "xRange", 0f), Calc.AttrFloat(xmlElement, "yRange")),
                            Speed = Calc.AttrFloat(xmlElement, "speed", 1f),
                            SpeedRange = Calc.AttrFloat(xmlElement, "speedRange", 0f),
                            AnimID = Calc.AttrInt(xmlElement, "animID", 0),
                            Delay = Calc.AttrInt(xmlElement, "delay", 0),
                            DelayRange = Calc.AttrInt(xmlElement, "delayRange", 0)
                        };
                        this.nodes.Add(item);
                    }
                }
                // The start point is random within node 0's box: Position - PositionRange / 2
                // spanning PositionRange, so centred on the node.
                this.sprite.Position = Calc.Range(Calc.Random, this.nodes[0].Position - this.nodes[0].PositionRange / 2f, this.nodes[0].PositionRange);
                // Set to -1 so the first AdvanceNode below moves it to 0 and sets up the leg from
                // node 0 to node 1.
                this.currentNode = -1;
                this.AdvanceNode();
            }

            private void AdvanceNode()
            {
                this.currentNode++;
                this.currentNode %= this.nodes.Count;
                // Index of the next node, wrapping to 0 after the last.
                int num = (this.currentNode + 1) % this.nodes.Count;
                // With 3 nodes and endWarp, the legs are 0→1, 1→2, then at node 2 the next index
                // is 0, so it warps to node 0 and runs 0→1 again. Without endWarp it travels 2→0
                // and continues looping.
                if (num == 0 && this.endWarp)
                {
                    this.currentNode = 0;
                    num = 1;
                    this.sprite.Position = Calc.Range(Calc.Random, this.nodes[0].Position - this.nodes[0].PositionRange / 2f, this.nodes[0].PositionRange);
                }
                // A new random target inside the next node's box is picked for every leg, so
                // repeated loops do not follow the same line.
                this.targetPosition = Calc.Range(Calc.Random, this.nodes[num].Position - this.nodes[num].PositionRange / 2f, this.nodes[num].PositionRange);
                // Speed, delay and animation all come from the node being left, not the one being
                // approached.
                this.currentSpeed = Calc.Range(Calc.Random, this.nodes[this.currentNode].Speed, this.nodes[this.currentNode].SpeedRange);
                this.delayCounter.Set(Calc.Range(Calc.Random, this.nodes[this.currentNode].Delay, this.nodes[this.currentNode].DelayRange));
                this.sprite.Play(this.nodes[this.currentNode].AnimID, false);
            }

            public override void Update()
            {
                this.sprite.Update();
                // While the delay is still running the sprite stays where it is and only its
                // animation advances.
                if (this.delayCounter)
                {
                    this.delayCounter.Update();
                    return;
                }
                // Approach moves toward the target by at most currentSpeed per update, so the
                // exact equality below becomes true once the target is reached.
                this.sprite.Position = Calc.Approach(this.sprite.Position, this.targetPosition, this.currentSpeed);
                if (this.sprite.Position == this.targetPosition)
                {
                    this.AdvanceNode();
                }
            }

            public override void Render()
            {
                this.sprite.Render();
            }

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
        }

        /// <summary>
        /// Full-screen colour flash that repeats as a double flash: a short flash, a brief gap, a
        /// second flash, then a long pause.
        /// </summary>
        public class LightningFlashLayer : BGElement
        {
            public Color Color;

            private bool flashing;

            private Alarm alarm;

            /// <summary>
            /// The four sequence delegates are created once and stored, so handing one to the alarm
            /// does not allocate a new delegate each time a step runs.
            /// </summary>
            private Action actionA;

            private Action actionB;

            private Action actionC;

            private Action actionD;

            public LightningFlashLayer(Level level, XmlElement xml)
                : base(level)
            {
                this.Color = Calc.AttrHexColor(xml, "color", Color.White);
                // A persistent alarm is restarted by each step with a new duration and OnComplete,
                // which chains the steps A→B→C→D→A.
                this.alarm = Alarm.Create(Alarm.AlarmMode.Persist, null, 1, false);
                this.actionA = new Action(this.SequenceA);
                this.actionB = new Action(this.SequenceB);
                this.actionC = new Action(this.SequenceC);
                this.actionD = new Action(this.SequenceD);
                // Starting at D leaves the screen unflashed and schedules the first flash 180 to
                // 540 ticks away.
                this.SequenceD();
            }

            public override void Update()
            {
                this.alarm.Update();
            }

            public override void Render()
            {
                if (this.flashing)
                {
                    // Covers the 320 by 240 area in the configured colour while a flash is active.
                    Draw.Rect(0f, 0f, 320f, 240f, this.Color);
                }
            }

            private void SequenceA()
            {
                // The sound plays only on the first flash of each pair.
                Sounds.env_lightning.Play(160f, 1f);
                this.flashing = true;
                // Level may be null, so lighting is only darkened when a level is attached; every
                // step checks before touching LightingLayer.
                if (this.Level != null)
                {
                    this.Level.LightingLayer.DarkenForLightning = true;
                }
                this.alarm.OnComplete = this.actionB;
                // The first flash lasts 6 ticks.
                this.alarm.Start(6);
            }

            private void SequenceB()
            {
                this.flashing = false;
                if (this.Level != null)
                {
                    this.Level.LightingLayer.DarkenForLightning = false;
                }
                this.alarm.OnComplete = this.actionC;
                // Gap between the two flashes before C shows the second one.
                this.alarm.Start(Calc.Range(Calc.Random, 6, 10));
            }

            private void SequenceC()
            {
                this.flashing = true;
                if (this.Level != null)
                {
                    this.Level.LightingLayer.DarkenForLightning = true;
                }
                this.alarm.OnComplete = this.actionD;
                this.alarm.Start(Calc.Range(Calc.Random, 4, 10));
            }

            private void SequenceD()
            {
                this.flashing = false;
                if (this.Level != null)
                {
                    this.Level.LightingLayer.DarkenForLightning = false;
                }
                this.alarm.OnComplete = this.actionA;
                // Long quiet period before the next pair of flashes.
                this.alarm.Start(Calc.Range(Calc.Random, 180, 540));
            }
        }

        /// <summary>
        /// Sprite that stays still for a random wait, then plays animation 0 once with a wave sound
        /// and waits again when it ends.
        /// </summary>
        public class OceanLayer : BGElement
        {
            private Sprite<int> sprite;

            private Counter playCounter;

            /// <summary>
            /// Shortest wait in ticks; timeAdd is the random extra added on top of it.
            /// </summary>
            private int timeMin;

            private int timeAdd;

            public OceanLayer(Level level, XmlElement xml)
                : base(level)
            {
                this.playCounter = new Counter();
                this.sprite = TFGame.BGSpriteData.GetSpriteInt(xml.InnerText);
                this.sprite.Position = Calc.Position(xml, Vector2.Zero);
                this.sprite.Color = Color.White * Calc.AttrFloat(xml, "opacity");
                this.sprite.OnAnimationComplete = new Action<Sprite<int>>(this.OnAnimationComplete);
                this.timeMin = Calc.AttrInt(xml, "timeMin", 120);
                this.timeAdd = Calc.AttrInt(xml, "timeAdd", 660);
                // Called directly to arm the first wait, so the animation does not play as soon as
                // the level starts.
                this.OnAnimationComplete(null);
            }

            public override void Update()
            {
                // While the wait runs the sprite is not updated, so it holds its current frame.
                if (this.playCounter)
                {
                    this.playCounter.Update();
                    // The wait reaching zero in this update starts the sound and restarts
                    // animation 0 from its first frame.
                    if (!this.playCounter)
                    {
                        Sounds.env_wave.Play(160f, 1f);
                        this.sprite.Play(0, true);
                        return;
                    }
                }
                else
                {
                    // Only updated outside the wait. When the animation ends, the callback sets a
                    // new wait and the cycle repeats.
                    this.sprite.Update();
                }
            }

            public override void Render()
            {
                this.sprite.Render();
            }

            private void OnAnimationComplete(Sprite<int> sprite)
            {
                // With the defaults, each wait is 120 ticks plus a random amount up to 660.
                this.playCounter.Set(Calc.Range(Calc.Random, this.timeMin, this.timeAdd));
            }
        }

        /// <summary>
        /// Moon image whose look depends on the Moonstone unlock, and which can show a shake, a
        /// breaking chunk and flying pieces when Background.MoonBreakSequence sets its public
        /// fields.
        /// </summary>
        public class SacredGroundMoonLayer : BGElement
        {
            public Subtexture Subtexture;

            public Vector2 Position;

            /// <summary>
            /// Has a value only once the break has started; Render draws the chunk and pieces only
            /// then.
            /// </summary>
            public Vector2? ChunkPosition;

            public float ChunkRotation;

            public float ChunkScale;

            public bool Shake;

            public Vector2[] PiecePositions;

            public float[] PieceRotations;

            public float[] PieceScales;

            public Vector2[] PieceSpeeds;

            /// <summary>
            /// Shared opacity of all pieces, lowered every update once pieces exist.
            /// </summary>
            public float PieceAlpha;

            public SacredGroundMoonLayer(Level level, XmlElement xml)
                : base(level)
            {
                this.Position = Calc.Position(xml);
                // Players who already have the Moonstone unlock see the broken moon from the
                // start.
                if (!SaveData.Instance.Unlocks.Moonstone)
                {
                    this.Subtexture = TFGame.BGAtlas["moon"];
                    return;
                }
                this.Subtexture = TFGame.BGAtlas["moonBroken"];
            }

            public override void Update()
            {
                if (this.PiecePositions != null)
                {
                    for (int i = 0; i < this.PiecePositions.Length; i++)
                    {
                        // Pieces move by a fixed step per update, not scaled by Engine.TimeMult.
                        this.PiecePositions[i] += this.PieceSpeeds[i];
                    }
                    // Falls by 0.02 per tick at normal time, so the pieces fade out in about 50
                    // ticks. Values below 0 are not clamped here.
                    this.PieceAlpha -= 0.02f * Engine.TimeMult;
                }
            }

            public override void Render()
            {
                if (this.Shake)
                {
                    // Each drawn frame offsets the moon by -1, 0 or 1 pixel on each axis, so the
                    // jitter changes every frame.
                    Draw.Texture(this.Subtexture, this.Position + new Vector2((float)Calc.Choose(Calc.Random, -1, 0, 1), (float)Calc.Choose(Calc.Random, -1, 0, 1)), Color.White);
                }
                else
                {
                    Draw.Texture(this.Subtexture, this.Position, Color.White);
                }
                if (this.ChunkPosition.HasValue)
                {
                    Draw.Texture(TFGame.BGAtlas["moonChunk"], this.ChunkPosition.Value, Color.White, Vector2.One * 7f, this.ChunkScale, this.ChunkRotation);
                    // PiecePositions is read without a null check. It is safe because the sequence
                    // fills the piece arrays right after setting ChunkPosition, with no yield in
                    // between, so no frame is drawn with a chunk but no pieces.
                    for (int i = 0; i < this.PiecePositions.Length; i++)
                    {
                        Draw.Texture(TFGame.BGAtlas["moonPiece"], this.PiecePositions[i], Color.White * this.PieceAlpha, Vector2.One * 5f, this.PieceScales[i], this.PieceRotations[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Moon image for another stage that only switches between its intact and broken textures
        /// based on the Moonstone unlock.
        /// </summary>
        public class FlightMoonLayer : BGElement
        {
            public Subtexture Subtexture;

            public Vector2 Position;

            public FlightMoonLayer(Level level, XmlElement xml)
                : base(level)
            {
                this.Position = Calc.Position(xml);
                if (!SaveData.Instance.Unlocks.Moonstone)
                {
                    this.Subtexture = TFGame.BGAtlas["flightMoon"];
                    return;
                }
                this.Subtexture = TFGame.BGAtlas["flightMoonBroken"];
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
        /// Common base for every background layer; Background calls Update and Render on each
        /// instance once per frame, in list order.
        /// </summary>
        public abstract class BGElement
        {
            /// <summary>
            /// May be null, which LightningFlashLayer checks for before using it.
            /// </summary>
            public Level Level;

            public abstract void Update();

            public abstract void Render();

            public BGElement(Level level)
            {
                this.Level = level;
            }
        }

        private Level level;

        /// <summary>
        /// Layers in the order ReadLayers found them; this order is both update order and draw
        /// order.
        /// </summary>
        private List<BGElement> elements;

        /// <summary>
        /// Non-null only while the moon-break sequence runs; Update checks it before driving the
        /// sequence.
        /// </summary>
        private Coroutine coroutine;

        /// <summary>
        /// The tween currently animating the moon chunk, replaced by each stage of the sequence.
        /// </summary>
        private Tween tween;

        /// <summary>
        /// Becomes true only on the last step of the moon-break sequence, so other code can wait
        /// for it.
        /// </summary>
        public bool MoonBreakSequenceComplete
        {
            get;
            private set;
        }

        public Background(Level level, XmlElement xml)
        {
            this.level = level;
            this.elements = new List<BGElement>();
            this.ReadLayers(xml);
        }

        /// <summary>
        /// Reads each child element in order and appends the matching layer. Text, comment and
        /// other non-element nodes are skipped.
        /// </summary>
        private void ReadLayers(XmlElement xml)
        {
            // Tracks whether the most recent Random, Overtime or OnlyOn group at this level was
            // skipped, so a following Else reads its contents. Plain layers do not reset it, so an
            // Else still matches the last conditional even with layers in between. Each recursive
            // call has its own flag.
            bool flag = false;
            foreach (object current in ((IEnumerable)xml))
            {
                if (current is XmlElement)
                {
                    XmlElement xmlElement = current as XmlElement;
                    string name;
                    // Each handled case ends in continue, so the throw after the switch is reached
                    // only for an unrecognized element name.
                    switch (name = xmlElement.Name)
                    {
                        case "Backdrop":
                            this.elements.Add(new Backdrop(this.level, xmlElement));
                            continue;
                        case "FadeLayer":
                            this.elements.Add(new FadeLayer(this.level, xmlElement));
                            continue;
                        case "FadeMoveLayer":
                            this.elements.Add(new FadeMoveLayer(this.level, xmlElement));
                            continue;
                        case "AnimatedLayer":
                            this.elements.Add(new AnimatedLayer(this.level, xmlElement));
                            continue;
                        case "ScrollLayer":
                            this.elements.Add(new ScrollLayer(this.level, xmlElement));
                            continue;
                        case "WavyLayer":
                            this.elements.Add(new WavyLayer(this.level, xmlElement));
                            continue;
                        case "NodeLayer":
                            this.elements.Add(new NodeLayer(this.level, xmlElement));
                            continue;
                        case "SacredGroundMoonLayer":
                            this.elements.Add(new SacredGroundMoonLayer(this.level, xmlElement));
                            continue;
                        case "FlightMoonLayer":
                            this.elements.Add(new FlightMoonLayer(this.level, xmlElement));
                            continue;
                        case "LightningFlash":
                            // Lightning is left out entirely when the player has turned off screen
                            // flash effects.
                            if (!SaveData.Instance.Options.RemoveScreenFlashEffects)
                            {
                                this.elements.Add(new LightningFlashLayer(this.level, xmlElement));
                            }
                            continue;
                        case "OceanLayer":
                            this.elements.Add(new OceanLayer(this.level, xmlElement));
                            continue;
                        case "Random":
                            // chance is a probability, 0.5 by default, that this group's children
                            // are added.
                            if (Calc.Chance(Calc.Random, Calc.AttrFloat(xmlElement, "chance", 0.5f)))
                            {
                                this.ReadLayers(xmlElement);
                                flag = false;
                            }
                            else
                            {
                                flag = true;
                            }
                            continue;
                        case "Overtime":
                            // The group's children are added only when the session is in overtime.
                            if (this.level.Session.IsInOvertime)
                            {
                                this.ReadLayers(xmlElement);
                                flag = false;
                            }
                            else
                            {
                                flag = true;
                            }
                            continue;
                        case "OnlyOn":
                            {
                                // levels is a comma-separated list compared exactly with the level
                                // filename. Entries are not trimmed, so a space after a comma
                                // prevents a match.
                                string[] array = Calc.Attr(xmlElement, "levels").Split(new char[]
				                {
					                ','
				                });
                                bool flag2 = false;
                                string[] array2 = array;
                                for (int i = 0; i < array2.Length; i++)
                                {
                                    string text = array2[i];
                                    if (this.level.Filename == text)
                                    {
                                        flag2 = true;
                                        break;
                                    }
                                }
                                if (flag2)
                                {
                                    this.ReadLayers(xmlElement);
                                    flag = false;
                                }
                                else
                                {
                                    flag = true;
                                }
                                continue;
                            }
                        case "Else":
                            // Reading the Else clears the flag, so a second Else in a row does not
                            // also fire.
                            if (flag)
                            {
                                this.ReadLayers(xmlElement);
                                flag = false;
                            }
                            continue;
                    }
                    throw new Exception("Unrecognized background layer type in theme data: " + xmlElement.Name);
                }
            }
        }

        /// <summary>
        /// Every layer updates first. The sequence coroutine and its tween then advance only while
        /// the sequence is running.
        /// </summary>
        public override void Update()
        {
            foreach (BGElement current in this.elements)
            {
                current.Update();
            }
            if (this.coroutine)
            {
                this.coroutine.Update();
                // The tween is stepped only while the coroutine exists, so clearing the coroutine
                // also stops any chunk animation.
                if (this.tween && this.tween.Active)
                {
                    this.tween.Update();
                }
            }
        }

        public override void Render()
        {
            // Point sampling with an identity matrix keeps pixel art sharp and unscaled.
            Draw.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, null, Matrix.Identity);
            this.SimpleRender();
            Draw.SpriteBatch.End();
        }

        /// <summary>
        /// Draws all layers without opening or closing a batch, for callers that already have a
        /// SpriteBatch begun.
        /// </summary>
        public void SimpleRender()
        {
            foreach (BGElement current in this.elements)
            {
                current.Render();
            }
        }

        /// <summary>
        /// Replaces any running sequence. The sequence looks for a SacredGroundMoonLayer among the
        /// elements and dereferences it, so this is only for backgrounds that contain one.
        /// </summary>
        public void StartMoonBreakSequence()
        {
            this.coroutine = new Coroutine(this.MoonBreakSequence());
        }

        private IEnumerator MoonBreakSequence()
        {
            SacredGroundMoonLayer layer = null;
            BGElement fromElements = null;
            // If several match, the last SacredGroundMoonLayer and the last LightningFlashLayer in
            // the list are the ones kept.
            foreach (BGElement el in this.elements)
            {
                if (el is SacredGroundMoonLayer)
                {
                    layer = (el as SacredGroundMoonLayer);
                }
                else if (el is LightningFlashLayer)
                {
                    fromElements = el;
                }
            }
            // Lightning is removed so flashes stop during the sequence. Removing it here, before
            // the first yield, keeps the list unchanged while the foreach above runs.
            if (fromElements != null)
            {
                this.elements.Remove(fromElements);
            }
            Sounds.event_moonstoneShake.Play(160f, 1f);
            layer.Shake = true;
            // The moon shakes for 120 ticks, then holds still for 20 before it cracks.
            yield return 120;
            layer.Shake = false;
            yield return 20;
            // Switches to the broken texture now, even for players who started with the intact
            // one.
            layer.Subtexture = TFGame.BGAtlas["moonBroken"];
            // The crack point, 35 by 7 pixels from the moon's position; the chunk and the pieces
            // both start from it.
            Vector2 start = layer.Position + new Vector2(35f, 7f);
            Vector2 nodeA = start + new Vector2(20f, -20f);
            // nodeB lies 80 right and 280 below nodeA, so the chunk's fall carries it well down
            // the screen.
            Vector2 nodeB = nodeA + new Vector2(80f, 280f);
            layer.ChunkPosition = new Vector2?(start);
            layer.ChunkScale = 1f;
            Sounds.event_moonstoneChunkOut.Play(160f, 1f);
            // First stage: over 30 ticks with CubeOut the chunk pops out to nodeA, turns from 0 to
            // 20 degrees (0.349 radians) and shrinks from 1 to 0.8 scale.
            this.tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 30, true);
            this.tween.OnUpdate = delegate(Tween t)
            {
                layer.ChunkPosition = new Vector2?(Vector2.Lerp(start, nodeA, t.Eased));
                layer.ChunkRotation = MathHelper.Lerp(0f, 0.34906587f, t.Eased);
                layer.ChunkScale = MathHelper.Lerp(1f, 0.8f, t.Eased);
            };
            layer.PiecePositions = new Vector2[6];
            layer.PieceRotations = new float[6];
            layer.PieceScales = new float[6];
            layer.PieceSpeeds = new Vector2[6];
            layer.PieceAlpha = 1f;
            // Six pieces start within an 8-pixel box around the crack point, each with random
            // rotation and scale. Speeds have positive X and negative Y, so they drift right and
            // upward.
            for (int i = 0; i < 6; i++)
            {
                layer.PiecePositions[i] = layer.Position + new Vector2(35f, 7f) + Calc.Range(Calc.Random, Vector2.One * -4f, Vector2.One * 8f);
                layer.PieceRotations[i] = Calc.NextAngle(Calc.Random);
                layer.PieceScales[i] = Calc.Range(Calc.Random, 0.2f, 0.6f);
                layer.PieceSpeeds[i] = Calc.Range(Calc.Random, new Vector2(0.1f, -0.1f), new Vector2(0.6f, -0.6f));
            }
            layer.Shake = true;
            // The 10 and 30 waits add up to 40 ticks, longer than the 30-tick pop-out tween, so
            // that tween has finished before the next one replaces it.
            yield return 10;
            layer.Shake = false;
            yield return 30;
            Sounds.event_moonstoneChunkFall.Play(160f, 1f);
            // Second stage: over 60 ticks with CubeIn the chunk falls from nodeA to nodeB, turns
            // on to 120 degrees (2.094 radians) and grows to 3 times its size.
            this.tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 60, true);
            this.tween.OnUpdate = delegate(Tween t)
            {
                layer.ChunkPosition = new Vector2?(Vector2.Lerp(nodeA, nodeB, t.Eased));
                layer.ChunkRotation = MathHelper.Lerp(0.34906587f, 2.0943952f, t.Eased);
                layer.ChunkScale = MathHelper.Lerp(0.8f, 3f, t.Eased);
            };
            // This wait matches the 60-tick fall tween, so the screen shake and controller rumble
            // start as the fall ends.
            yield return 60;
            this.level.ScreenShake(60);
            MenuInput.RumbleAll(1f, 60);
            yield return 40;
            // The level is allowed to end 40 ticks after the impact, and the sequence reports
            // completion 22 ticks after that.
            this.level.CanEnd = true;
            yield return 22;
            this.MoonBreakSequenceComplete = true;
            // Clearing the coroutine stops Update from stepping the sequence and its tween.
            this.coroutine = null;
            yield break;
        }
    }
}
