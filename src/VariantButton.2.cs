/*
 * Shared base for icon buttons in the variant list. The constructor adds the icon, two wigglers
 * and two sine waves as components. It pre-renders the title, and the description if there is one,
 * into speech-bubble canvases; HandleGraphicsReset redraws these after a graphics reset or a title
 * change. Update eases the bubble and explanation visibility between 0 and 1. Subclasses call
 * DrawSelection, DrawBubble and DrawExplain from Render after base.Render. Selecting starts a
 * rotation wiggle, confirming starts a scale wiggle, and deselecting also closes the explanation.
 */
using System;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public class VariantButton : VariantItem
	{
		public string Title;
		public string Description;
		public Image Image;

		private Wiggler scaleWiggler;
		private Wiggler rotateWiggler;
		private SineWave selectionSine;

		private float bubbleShow;
		private Canvas bubbleCanvas;
		private SineWave bubbleSine;

		/// <summary>
		/// Toggled by subclasses; OnDeselect always clears it.
		/// </summary>
		protected bool explain;
		private float explainShow;
		private Canvas explainCanvas;

		public VariantButton(Subtexture subtexture, string title, string description)
			: base()
		{
			Title = title;
			Description = description;

			Image = new Image(subtexture);
			Image.CenterOrigin();
			this.Add(Image);

			scaleWiggler = Wiggler.Create(20, 3);
			this.Add(scaleWiggler);

			rotateWiggler = Wiggler.Create(20, 3, null, (float f) =>
			{
				Image.Rotation = (float)(MathHelper.ToRadians(20) * f);
			});
			this.Add(rotateWiggler);

			selectionSine = new SineWave(60);
			this.Add(selectionSine);

			bubbleSine = new SineWave(60);
			this.Add(bubbleSine);

			HandleGraphicsReset();
		}

		public override void HandleGraphicsReset()
		{
			base.HandleGraphicsReset();

			float ms = TFGame.Font.MeasureString(Title).X;
			// Bubble width in 10-pixel tiles, plus one. A title 47 pixels wide gives ceil(4.7) + 1
			// = 6 tiles, so a 60-pixel canvas: edges at 0 and 50, middle tiles at 10 through 40.
			int chunks = (int)Math.Ceiling(ms / 10f) + 1;

			// Disposes the previous bubble's render target before a new canvas replaces it.
			if (bubbleCanvas != null)
				bubbleCanvas.RenderTarget2D.Dispose();

			bubbleCanvas = new Canvas(chunks * 10, 14);
			Draw.BeginCanvas(bubbleCanvas);

			// Speech bubble background
			Draw.Texture(TFGame.MenuAtlas["variants/bubbleEdge"], Vector2.Zero, Color.White, Vector2.Zero, Vector2.One);
			for (int i = 1; i < chunks - 1; i++)
				Draw.Texture(TFGame.MenuAtlas["variants/bubbleMiddle"], new Vector2(i * 10, 0), Color.White, Vector2.Zero, Vector2.One);
			Draw.Texture(TFGame.MenuAtlas["variants/bubbleEdge"], new Vector2(bubbleCanvas.Width - 10, 0), Color.White, Vector2.Zero, 1, 0, Microsoft.Xna.Framework.Graphics.SpriteEffects.FlipHorizontally);

			// Speech bubble text
			Draw.TextCentered(TFGame.Font, Title, new Vector2(bubbleCanvas.Width / 2, 7), Color.Black);

			Draw.SpriteBatch.End();

			if (!string.IsNullOrEmpty(Description))
			{
				ms = TFGame.Font.MeasureString(Description).X;
				chunks = (int)Math.Ceiling(ms / 10f) + 1;

				// The explanation canvas is created only on the first call; later calls redraw it
				// at that first size.
				if (explainCanvas == null)
					explainCanvas = new Canvas(chunks * 10, 14);
				Draw.BeginCanvas(explainCanvas);

				// Speech bubble background
				Draw.Texture(TFGame.MenuAtlas["variants/bubbleEdge"], Vector2.Zero, Color.White, Vector2.Zero, Vector2.One);
				for (int i = 1; i < chunks - 1; i++)
					Draw.Texture(TFGame.MenuAtlas["variants/bubbleMiddle"], new Vector2(i * 10, 0), Color.White, Vector2.Zero, Vector2.One);
				Draw.Texture(TFGame.MenuAtlas["variants/bubbleEdge"], new Vector2(explainCanvas.Width - 10, 0), Color.White, Vector2.Zero, 1, 0, Microsoft.Xna.Framework.Graphics.SpriteEffects.FlipHorizontally);

				// Speech bubble text
				Draw.TextCentered(TFGame.Font, Description, new Vector2(explainCanvas.Width / 2, 7), Color.Black);

				Draw.SpriteBatch.End();
			}

			// Restores the normal render target after drawing into one or both canvases.
			Draw.ResetTarget();
		}

		public override void Update()
		{
			base.Update();

			// At 0.2 per frame with TimeMult 1, a bubble fully appears or disappears in 5 frames.
			if (Selected)
				bubbleShow = Math.Min(bubbleShow + 0.2f * Engine.TimeMult, 1);
			else 
				bubbleShow = Math.Max(bubbleShow - 0.2f * Engine.TimeMult, 0);

			if (explain)
				explainShow = Math.Min(explainShow + 0.2f * Engine.TimeMult, 1);
			else 
				explainShow = Math.Max(explainShow - 0.2f * Engine.TimeMult, 0);
		}

		public override void Render()
		{
			Image.Color = Color.White * Alpha;
			// The scale wiggle adds up to about 20 percent either way, and selection enlarges the
			// icon a further 1.2 times.
			Image.Scale = Vector2.One * (1 + scaleWiggler.Value * 0.2f) * (Selected ? 1.2f : 1);
			// Outline drawn only when fully opaque, so fading entries show no outline.
			if (Alpha >= 1)
				Image.DrawOutline(1);

			base.Render();
		}

		protected void DrawSelection(Color color)
		{
			if (Selected)
			{
				// With the sine between -1 and 1, size runs from 9 to 11, giving a square frame 18
				// to 22 pixels wide around the icon.
				float size = (float)Math.Ceiling((20 + selectionSine.Value * 2) / 2);
				Draw.HollowRect(X - size, Y - size, (size * 2), (size * 2), color * Alpha);
			}
		}

		protected void DrawBubble()
		{
			if (bubbleShow > 0)
			{
				Vector2 pos = this.Position + new Vector2(0, -14);
				// Bottom-centered 14 pixels above the item. As bubbleShow rises from 0 to 1, width
				// shrinks from 1.1 to 1 and height grows from 0.5 to 1.
				Draw.TextureJustify(bubbleCanvas, pos, Color.White * bubbleShow,
					new Vector2(MathHelper.Lerp(1.1f, 1f, bubbleShow), MathHelper.Lerp(0.5f, 1.0f, bubbleShow)),
					0, new Vector2(0.5f, 1f)
				);
				// The hook bobs with the sine and the scale wiggle. The offset is capped so it
				// sits at least 2 pixels below the bubble's base; for example, a sine of 1 gives 2
				// and a sine of -1 with no wiggle gives 6.
				Vector2 hook = pos + new Vector2(0, 4 - (float)Math.Min((2 * bubbleSine.Value) + (scaleWiggler.Value * 2), 2));
				Draw.TextureCentered(TFGame.MenuAtlas["variants/bubbleHook"], hook, Color.White);
			}
		}

		protected void DrawExplain()
		{
			// The explanation is visible only while the title bubble also shows.
			float show = explainShow * bubbleShow;
			if (show > 0)
			{
				// Drawn at horizontal screen position 160, 30 pixels below the item.
				Vector2 pos = new Vector2(160, Y + 30);
				Draw.TextureJustify(explainCanvas, pos, Color.White * bubbleShow * explainShow,
					new Vector2(MathHelper.Lerp(1.1f, 1f, bubbleShow), MathHelper.Lerp(0.5f, 1.0f, bubbleShow)),
					0, new Vector2(0.5f, 1f)
				);
			}
		}

		protected override void OnSelect()
		{
			base.OnSelect();
			bubbleSine.StartUp();
			rotateWiggler.Start();

			// Toggles fill in guide D themselves in their own OnSelect.
			if (!(this is VariantToggle))
				MainMenu.ButtonGuideD.Clear();
		}

		protected override void OnDeselect()
		{
			base.OnDeselect();
			rotateWiggler.Start();
			explain = false;
		}

		protected override void OnConfirm()
		{
			scaleWiggler.Start();
		}
	}
}
