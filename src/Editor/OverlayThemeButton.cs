/*
 * A 60x60 button centred on its position, showing a tower block tile with an icon on top, tinted
 * for its theme when one is given. Being selected is encoded in the scale: selected means scale
 * equals the normal scale plus 0.8, which is what the Selected getter compares. Two wigglers add a
 * rotation shake and a scale bounce around the current scale.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall.Editor
{
	public class OverlayThemeButton : EditorUI
	{
		private const float SEL_SCALE = 0.8f;
		private Image tile;
		private Image icon;
		private float scale, nScale, selScale;

		private Wiggler rotateWiggler, scaleWiggler;

		public TowerTheme Theme { get; private set; }

		/// <summary>
		/// Chains to the private constructor first, so the scales and wigglers exist before the
		/// images are created; the wiggler callbacks use both images.
		/// </summary>
		public OverlayThemeButton(Vector2 position, TowerTheme theme)
			: this(position)
		{
			this.Theme = theme;
			this.tile = new Image(MapButton.GetBlockTexture(this.Theme.TowerType));
			this.tile.CenterOrigin();
			this.tile.Scale = Vector2.One * this.scale;
			this.Add(this.tile);
			this.icon = new Image(this.Theme.Icon);
			this.icon.CenterOrigin();
			this.icon.Scale = Vector2.One * this.scale;
			this.icon.Color = MapButton.GetTint(this.Theme.TowerType);
			this.Add(this.icon);
		}

		/// <summary>
		/// This overload leaves Theme null and the icon untinted until SetTheme is called.
		/// </summary>
		public OverlayThemeButton(Vector2 position, MapButton.TowerType tile, Subtexture icon)
			: this(position)
		{
			this.tile = new Image(MapButton.GetBlockTexture(tile));
			this.tile.CenterOrigin();
			this.tile.Scale = Vector2.One * this.scale;
			this.Add(this.tile);
			this.icon = new Image(icon);
			this.icon.CenterOrigin();
			this.icon.Scale = Vector2.One * this.scale;
			this.Add(this.icon);
		}

		/// <summary>
		/// The -30 offset on the 60x60 hitbox puts Position at the button's centre.
		/// </summary>
		private OverlayThemeButton(Vector2 position)
			: base(position, 60, 60, -30, -30)
		{
			this.nScale = this.scale = 2.0f;
			this.selScale = nScale + SEL_SCALE;

			this.Add(this.rotateWiggler = Wiggler.Create(20, 4, null, delegate (float v)
			{
				// Rotation swings by up to 0.1745 radians (10 degrees) times the wiggler value.
				this.tile.Rotation = this.icon.Rotation = 0.17453294f * v;
			}));

			this.Add(this.scaleWiggler = Wiggler.Create(20, 4, null, delegate (float v)
			{
				// The bounce adds up to 0.3 times the wiggler value on top of the current scale.
				this.tile.Scale = this.icon.Scale = Vector2.One * (this.scale + 0.3f * v);
			}));
		}

		public void SetTheme(TowerTheme theme)
		{
			this.Theme = theme;
			this.tile.SwapSubtexture(MapButton.GetBlockTexture(this.Theme.TowerType));
			this.icon.SwapSubtexture(this.Theme.Icon);
			this.icon.Color = MapButton.GetTint(this.Theme.TowerType);
		}

		public void SetTheme(MapButton.TowerType tile, Subtexture icon)
		{
			// Theme becomes null for a plain tile and icon, so callers reading Theme must handle
			// null.
			this.Theme = null;
			this.tile.SwapSubtexture(MapButton.GetBlockTexture(tile));
			this.icon.SwapSubtexture(icon);
			this.icon.Color = MapButton.GetTint(tile);
		}

		public bool Selected
		{
			get
			{
				// Exact float equality holds here because scale is only ever assigned from
				// selScale or nScale, never computed.
				return this.scale == this.selScale;
			}
			set
			{
				if (value)
					this.scale = this.selScale;
				else
					this.scale = this.nScale;
				this.tile.Scale = this.icon.Scale = Vector2.One * this.scale;
			}
		}

		public float Scale
		{
			get
			{
				return this.nScale;
			}
			set
			{
				// Keeps the selection state across a change of size. For example, if the button is
				// selected at 2 (scale 2.8) and Scale is set to 3, selScale becomes 3.8 and scale
				// becomes 3.8.
				bool se = this.Selected;
				this.nScale = value;
				this.selScale = value + SEL_SCALE;
				this.Selected = se;
			}
		}

		public bool Darkened
		{
			set
			{
				// Sets both colours, which replaces the icon's theme tint in either case.
				if (value)
					this.tile.Color = this.icon.Color = Color.Gray;
				else
					this.tile.Color = this.icon.Color = Color.White;
			}
		}

		public void RotateWiggle()
		{
			Sounds.ed_buttonMouse.Play(160, 1f);
			this.rotateWiggler.Start();
		}

		public void ScaleWiggle(bool sfx = true)
		{
			if (sfx)
				Sounds.ed_buttonClick.Play(160, 1f);
			this.scaleWiggler.Start();
		}
	}
}
