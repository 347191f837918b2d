/*
 * Button for one preset slot in the save data's variant preset array. When the slot holds a
 * preset, confirming applies it to the current settings and Alt clears the slot. When the slot is
 * empty, confirming stores the current settings. After any change the title, bubble canvases and
 * icon are rebuilt, the button guide is updated, and SaveOnTransition is set. Slots 1 and 2 use B
 * and C art, and any other index uses A.
 */
using Monocle;

namespace TowerFall
{
	public class VariantPreset : VariantButton
	{
		private int presetIndex;
		private bool hasPreset;

		private static Subtexture GetSubtexture(int presetIndex)
		{
			if (PresetExists(presetIndex))
			{
				switch (presetIndex)
				{
					default:
						return TFGame.MenuAtlas["variants/presetOnA"];
					case 1:
						return TFGame.MenuAtlas["variants/presetOnB"];
					case 2:
						return TFGame.MenuAtlas["variants/presetOnC"];
				}
			}
			else
			{
				switch (presetIndex)
				{
					default:
						return TFGame.MenuAtlas["variants/presetOffA"];
					case 1:
						return TFGame.MenuAtlas["variants/presetOffB"];
					case 2:
						return TFGame.MenuAtlas["variants/presetOffC"];
				}
			}
		}

		private static string GetTitle(int presetIndex)
		{
			if (PresetExists(presetIndex))
				return "LOAD PRESET " + (char)(65 + presetIndex);
			else
				return "STORE PRESET " + (char)(65 + presetIndex);
		}

		private static bool PresetExists(int presetIndex)
		{
			// A slot counts as filled only when the preset and its Variants array exist and the
			// array is non-empty.
			return (SaveData.Instance.Stats.VariantPresets[presetIndex] != null && SaveData.Instance.Stats.VariantPresets[presetIndex].Variants != null && SaveData.Instance.Stats.VariantPresets[presetIndex].Variants.Length > 0);
		}

		public VariantPreset(int presetIndex)
			: base(GetSubtexture(presetIndex), GetTitle(presetIndex), "")
		{
			this.presetIndex = presetIndex;
			hasPreset = PresetExists(presetIndex);
		}

		public override void Update()
		{
			base.Update();
			if (Selected && MenuInput.Alt && PresetExists(presetIndex))
			{
				Sounds.ui_clickBack.Play(160);
				SaveData.Instance.Stats.VariantPresets[presetIndex] = null;
				Title = GetTitle(presetIndex);
				HandleGraphicsReset();

				// The old icon component is removed before the new one is added, so only one icon
				// is drawn.
				Remove(Image);
				Image = new Image(GetSubtexture(presetIndex));
				Image.CenterOrigin();
				Add(Image);
				MainMenu.ButtonGuideC.Clear();

				MainMenu.SaveOnTransition = true;
			}
		}

		protected override void OnConfirm()
		{
			base.OnConfirm();

			if (PresetExists(presetIndex))
			{
				Sounds.ui_click.Play(160);
				MainMenu.VersusMatchSettings.Variants.ApplyPreset(SaveData.Instance.Stats.VariantPresets[presetIndex]);
			}
			else
			{
				VariantPresetData preset = MainMenu.VersusMatchSettings.Variants.GetPreset();
				SaveData.Instance.Stats.VariantPresets[presetIndex] = preset;

				// Rechecked because the stored preset may be null or empty. In that case only the
				// back click plays and the button is unchanged.
				if (PresetExists(presetIndex))
				{
					Title = GetTitle(presetIndex);
					HandleGraphicsReset();

					Remove(Image);
					Image = new Image(GetSubtexture(presetIndex));
					Image.CenterOrigin();
					Add(Image);

					MainMenu.ButtonGuideC.SetDetails(MenuButtonGuide.ButtonModes.Alt, "CLEAR");

					MainMenu.SaveOnTransition = true;

					Sounds.ui_click.Play(160);
				}
				else
					Sounds.ui_clickBack.Play(160);
			}
		}

		protected override void OnSelect()
		{
			base.OnSelect();

			if (PresetExists(presetIndex))
				MainMenu.ButtonGuideC.SetDetails(MenuButtonGuide.ButtonModes.Alt, "CLEAR");
			else
				MainMenu.ButtonGuideC.Clear();
			MainMenu.ButtonGuideD.Clear();
		}

		public override void Render()
		{
			base.Render();
			DrawSelection(NormalSelection);
			DrawBubble();
		}
	}
}
