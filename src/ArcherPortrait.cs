/*
 * Draws one character-select portrait from child graphics: the current archer's portrait, a second
 * portrait of the opposite archer type used during a flip, a one-shot flash, a gem sprite and two
 * wigglers. SetCharacter swaps textures while not joined, and when it switches between Alt and
 * non-Alt it mirrors flipEase. Update then eases flipEase back to 1, and Render shrinks one image
 * to zero width and grows the other back. Join and Leave switch between the joined and not-joined
 * look. Leave and Shake start a frame counter that Update turns into random jitter, which Render
 * applies to the children.
 */
using System;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
    public class ArcherPortrait : CompositeComponent
    {
        /// <summary>
        /// Always re-fetched from CharacterIndex and AltSelect, so these three values stay in step.
        /// </summary>
        public ArcherData ArcherData { get; private set; }
        public int CharacterIndex { get; private set; }
        public ArcherData.ArcherTypes AltSelect { get; private set; }
        public bool ShowTitle;

        /// <summary>
        /// Flip progress: 1 is at rest showing portrait; below 0.5 portraitAlt is the one drawn.
        /// </summary>
        private float flipEase = 1f;
		/// <summary>
		/// Offset from the entity, applied to the children's local positions and to the world-space
		/// title and backing rectangle.
		/// </summary>
		private Vector2 offset;
		private bool joined;
		private Image portrait;
        private Image portraitAlt;
		private Sprite<int> flash;
        private Sprite<string> gem;
        private Wiggler wiggler;
        private Wiggler gemWiggler;
        /// <summary>
        /// Direction passed to SetCharacter; it signs the gem's wiggle rotation, so 0 means no
        /// rotation.
        /// </summary>
        private int lastMove;
        private Vector2 lastShake;
        /// <summary>
        /// Frames of shaking left; Leave sets 20 and Shake sets 30.
        /// </summary>
        private Counter shakeCounter;

        /// <summary>
        /// Grey tint for unjoined portraits; StartJoined replaces it with white and Leave restores
        /// it.
        /// </summary>
        private static readonly Color NotJoinedColor = new Color(0.55f, 0.55f, 0.55f);
        public ArcherPortrait(Vector2 offset, int characterIndex, ArcherData.ArcherTypes altSelect, bool showTitle)
            : base(true, true)
        {
            this.offset = offset;
            this.ShowTitle = showTitle;
            this.CharacterIndex = characterIndex;
            this.AltSelect = altSelect;
            this.ArcherData = ArcherData.Get(this.CharacterIndex, this.AltSelect);
            this.portrait = new Image(this.ArcherData.Portraits.NotJoined, null);
            this.portrait.CenterOrigin();
            this.portrait.Color = NotJoinedColor;
            Add(this.portrait);
            // Shows the same character in the other archer type and stays hidden until a flip
            // passes its midpoint.
            this.portraitAlt = new Image(this.FlipSide.Portraits.NotJoined, null);
            this.portraitAlt.CenterOrigin();
            this.portraitAlt.Color = NotJoinedColor;
            this.portraitAlt.Visible = false;
            Add(this.portraitAlt);
            // Sheet cells are 60x120; the array plays frames 0 through 7 at 0.06 s each without
            // looping, about 0.48 s in all.
            this.flash = new Sprite<int>(TFGame.MenuAtlas["portraits/flash"], 60, 120, 0);
            Sprite<int> sprite = this.flash;
            int num = 0;
            float delay = 0.06f;
            bool loop = false;
            int[] array = new int[8];
            array[1] = 1;
            array[2] = 2;
            array[3] = 3;
            array[4] = 4;
            array[5] = 5;
            array[6] = 6;
            array[7] = 7;
            sprite.Add(num, delay, loop, array);
            this.flash.Visible = false;
            this.flash.CenterOrigin();
            Sprite<int> sprite2 = this.flash;
            // Hides the flash when it finishes, so it is seen only after Join restarts it.
            sprite2.OnAnimationComplete = (s) =>
            {
                s.Visible = false;
            };
            Add(this.flash);
            InitGem();
            // wiggler drives the portrait's squash and stretch; gemWiggler drives the gem's scale
            // and rotation.
            this.wiggler = Wiggler.Create(30, 4f, null, null, false, false);
            Add(wiggler);
            this.gemWiggler = Wiggler.Create(30, 5f, null, null, false, false);
            Add(this.gemWiggler);
            this.shakeCounter = new Counter();
        }

		public override void Update()
		{
			base.Update();
            // Moves 0.1 per frame scaled by TimeMult, so a flip that starts from 0 ends in about
            // 10 frames.
            flipEase = Calc.Approach(flipEase, 1f, 0.1f * Engine.TimeMult);
            // While the counter reports active it is ticked and a fresh random jitter is picked
            // each frame; otherwise the jitter is reset to zero.
            if (this.shakeCounter)
            {
                this.shakeCounter.Update();
                this.lastShake = Calc.Range(Calc.Random, Vector2.One * -2f, Vector2.One * 4f);
            }
            else
            {
                this.lastShake = Vector2.Zero;
            }
		}

		public override void Render()
		{
			// World-space centre, used for the joined backing rectangle and the title; the
			// children use offset because their positions are local.
			Vector2 position = Entity.Position + this.offset;
            // X grows while Y shrinks by 5% of the wiggler value; for example, value 1 gives
            // (1.05, 0.95).
            Vector2 vector = new Vector2(1f + this.wiggler.Value * 0.05f, 1f - this.wiggler.Value * 0.05f);
			this.portrait.Scale = this.portraitAlt.Scale = this.flash.Scale = vector;
			this.portrait.Position = this.portraitAlt.Position = this.flash.Position = this.offset + this.lastShake;
			if (this.joined)
			{
				// Joined gems sit at a base scale of 1.5 and swing up to 45 degrees times
				// lastMove; unjoined gems use 1 and 20 degrees. The constant converts degrees to
				// radians.
				this.gem.Scale = Vector2.One * (1.5f + 0.2f * this.gemWiggler.Value);
				this.gem.Rotation = 45 * this.lastMove * 0.017453292f * this.gemWiggler.Value;
			}
			else
			{
				this.gem.Scale = Vector2.One * (1f + 0.2f * this.gemWiggler.Value);
				this.gem.Rotation = 20 * this.lastMove * 0.017453292f * this.gemWiggler.Value;
            }
            // Flip: as flipEase rises from 0 to 0.5, the alt image's X scale falls from 1 to 0.
            // From 0.5 to 1, the portrait grows from 0 to 1; for example, flipEase 0.75 halves its
            // width.
            if(!joined) {
                if (this.flipEase < 0.5f) {
                    portraitAlt.Visible = true;
                    portrait.Visible = false;
                    portraitAlt.Scale.X *= MathHelper.Lerp(1f, 0f, this.flipEase * 2);
                }
                else {
                    portraitAlt.Visible = false;
                    portrait.Visible = true;
                    portrait.Scale.X *= MathHelper.Lerp(0f, 1f, (this.flipEase - 0.5f) * 2);
                }
                // The outline of whichever image is visible is drawn before base.Render, so the
                // image covers it.
                if (portrait.Visible)
                    portrait.DrawOutline(2);
                else if (portraitAlt.Visible)
                    portraitAlt.DrawOutline(2);
            }

			if (this.joined)
			{
				// The backing rectangle extends 2 px past the scaled, centred portrait on each
				// side. For example, a 60-wide portrait at scale 1 gives left X-32 and width 64.
				Vector2 position6 = Calc.Round(new Vector2(position.X - this.portrait.Width / 2f * this.portrait.Scale.X - 2f, position.Y - this.portrait.Height * portrait.Scale.Y / 2f - 2f));
				Vector2 vector3 = Calc.Round(new Vector2(this.portrait.Width * this.portrait.Scale.X + 4f, this.portrait.Height * portrait.Scale.Y + 4f));
				Draw.Rect(position6.X, position6.Y, vector3.X, vector3.Y, this.ArcherData.ColorA);
				this.portrait.DrawOutline(1);
			}
            // The gem was added hidden, so it is drawn explicitly after its outline.
            base.Render();
			this.gem.DrawOutline(1);
			this.gem.Render();

			if (this.ShowTitle)
			{
                // The plate's width follows whichever image is currently shown, so the plate
                // narrows and widens with the flip.
                float scale;
                if (flipEase < 0.5f)
                    scale = portraitAlt.Scale.X;
                else
                    scale = portrait.Scale.X;
				// The plate's top is at the centre plus 19 px, and its left edge is half the
				// scaled width rounded up; it is 21 px tall.
				Vector2 position7 = Calc.Floor(new Vector2(position.X + lastShake.X - (float)Math.Ceiling((double)(this.portrait.Width * 0.5f * scale)), position.Y + this.lastShake.Y + 30f - 10f - 1f));
				Vector2 vector4 = Calc.Ceiling(new Vector2(this.portrait.Width * scale, 21f));
				Color color = this.joined ? this.ArcherData.ColorB : this.ArcherData.ColorA;
				Draw.Rect(position7.X, position7.Y, vector4.X, vector4.Y, Color.Black * 0.75f);
                // The two name lines sit 4 px above and below centre+30, and their X scale is
                // flipEase, so the text squashes during a flip.
                Draw.OutlineTextCentered(TFGame.Font, this.ArcherData.Name0, position + this.lastShake + new Vector2(1f, 30f) + new Vector2(0f, -4f), color, new Vector2(this.flipEase, 1f));
				Draw.OutlineTextCentered(TFGame.Font, this.ArcherData.Name1, position + this.lastShake + new Vector2(1f, 30f) + new Vector2(0f, 4f), color, new Vector2(this.flipEase, 1f));
			}
		}

        /// <summary>
        /// Removes the previous gem first so children do not pile up, then adds the current
        /// archer's menu gem 60 px below the portrait.
        /// </summary>
        private void InitGem()
        {
            if (this.gem != null)
                Remove(this.gem);
            this.gem = TFGame.MenuSpriteData.GetSpriteString(this.ArcherData.Gems.Menu);
            this.gem.Position = this.offset + new Vector2(0f, 60f);
            this.gem.Visible = false;
            Add(this.gem);
        }

        /// <summary>
        /// The opposite archer type for the same index; any type other than Alt maps to Alt.
        /// </summary>
        private ArcherData FlipSide {
            get {
                if (this.AltSelect == ArcherData.ArcherTypes.Alt)
                    return TowerFall.ArcherData.Get(this.CharacterIndex, ArcherData.ArcherTypes.Normal);
                return TowerFall.ArcherData.Get(this.CharacterIndex, ArcherData.ArcherTypes.Alt);
            }
        }

		/// <summary>
		/// Applies the joined look without flash or sound; the joined flag makes repeat calls do
		/// nothing.
		/// </summary>
		public void StartJoined()
		{
			if (!this.joined)
			{
				this.joined = true;
                this.portraitAlt.Visible = false;
                this.portrait.Visible = true;
                this.portrait.Color = Color.White;
				this.portrait.SwapSubtexture(this.ArcherData.Portraits.Joined);
				this.gem.Scale = Vector2.One * 1.5f;
			}
		}

		/// <summary>
		/// Ignored if already joined. Plays the full join: flash, gem "on", both wiggles and the
		/// ready sounds.
		/// </summary>
		public void Join(bool unlock)
		{
			if (!this.joined)
			{
				this.StartJoined();
				this.flash.Visible = true;
				this.flash.Play(0, true);
				this.gem.Play("on", false);
				this.gemWiggler.Start();
				this.wiggler.Start();
                // Snapping to 1 ends any flip that is in progress.
                flipEase = 1f;
                // An unlock plays a specific ready clip at fixed x 160; otherwise the sound is
                // panned to the portrait's x.
                if (unlock)
                    this.ArcherData.SFX.Ready.PlaySpecific(1, 160f, 1f);
                else
                    this.ArcherData.SFX.Ready.Play(this.Entity.Position.X + this.offset.X, 1f);
				Sounds.ui_characterLock.Play(this.Entity.Position.X + this.offset.X, 1f);
			}
		}

		/// <summary>
		/// Reverts to the unjoined texture and tint, plays gem "off", wiggles and shakes for 20
		/// frames.
		/// </summary>
		public void Leave()
		{
			if (this.joined)
			{
				this.joined = false;
                this.portrait.Color = NotJoinedColor;
				this.portrait.SwapSubtexture(this.ArcherData.Portraits.NotJoined);
				this.gem.Play("off", false);
				this.gemWiggler.Start();
				this.wiggler.Start();
				this.shakeCounter.Set(20);
                this.ArcherData.SFX.Deselect.Play(this.Entity.Position.X + this.offset.X, 1f);
            }
		}

        /// <summary>
        /// Works whether or not the portrait is joined.
        /// </summary>
        public void Shake()
        {
            this.shakeCounter.Set(30);
        }

		/// <summary>
		/// Ignored while joined. ShouldFlip must see the old AltSelect, so it runs before the
		/// fields are updated.
		/// </summary>
		public void SetCharacter(int characterIndex, ArcherData.ArcherTypes altSelect, int moveDir)
		{
			if (!this.joined)
			{
                this.lastMove = moveDir;
                // Mirroring keeps the flip continuous: at rest 1 becomes 0 for a full flip, and a
                // flip in progress at 0.7 becomes 0.3, so it reverses from the same width.
                if (ShouldFlip(altSelect))
                    flipEase = 1f - flipEase;
                else
                    gemWiggler.Start();
				this.CharacterIndex = characterIndex;
				this.AltSelect = altSelect;
                this.ArcherData = ArcherData.Get(this.CharacterIndex, this.AltSelect);
				this.portrait.SwapSubtexture(this.ArcherData.Portraits.NotJoined);
				// FlipSide reads the new AltSelect, so this must follow the field updates.
				this.portraitAlt.SwapSubtexture(this.FlipSide.Portraits.NotJoined);
                InitGem();
				this.wiggler.Start();
			}
		}

        /// <summary>
        /// True exactly when one of the old and new types is Alt and the other is not.
        /// </summary>
        private bool ShouldFlip(ArcherData.ArcherTypes newAlt)
        {
            if ((newAlt == ArcherData.ArcherTypes.Alt && AltSelect != ArcherData.ArcherTypes.Alt)
                || (newAlt != ArcherData.ArcherTypes.Alt && AltSelect == ArcherData.ArcherTypes.Alt))
                return true;
            return false;
        }
	}
}
