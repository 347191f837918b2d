/*
 * Builds two kinds of variant-screen buttons that act on MainMenu.VersusMatchSettings.Variants and
 * the saved stats. The tournament button either applies the team tournament rules or, when it is
 * built as not selectable, tries to open the Dark World store page. Each preset button is bound to
 * one slot of SaveData.Instance.Stats.VariantPresets. It loads the slot when it is filled, stores
 * the current variants when it is empty, and clears it on Alt. After every change it rebuilds its
 * title, its icon and the button guide.
 */
using Monocle;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TowerFall
{
	public class VariantTournament2v2 : VariantButton
	{
		/// <summary>
		/// Fixed at construction. When false, confirming never changes the rules and only tries the
		/// store page.
		/// </summary>
		bool canSelect;

		public VariantTournament2v2(bool canSelect) : base(TFGame.MenuAtlas["variants/tournamentRules2v2"], "TEAM TOURNAMENT RULES", "")
		{
			this.canSelect = canSelect;
		}
		
		protected override void OnConfirm()
		{
			base.OnConfirm();

			if (canSelect)
			{
				Sounds.ui_click.Play(160f);
				// The invalid sound plays only when canSelect is false and the store page could
				// not be opened.
				MainMenu.VersusMatchSettings.Variants.TeamTournamentRules();
			}
			else if (!TFGame.OpenStoreDarkWorldDLC())
				Sounds.ui_invalid.Play(160f);
		}
		
		protected override void OnSelect()
		{
			base.OnSelect();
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

	public class VariantPreset : VariantButton
	{
		int presetIndex;
		bool hasPreset;

		/// <summary>
		/// The filled or empty state is read from the save each time this is called. Slots 0 to 4
		/// map to A to E, and any other index falls back to the A art.
		/// </summary>
		static Subtexture GetSubtexture(int presetIndex)
		{
			if (PresetExists(presetIndex))
			{
				switch (presetIndex)
				{
					case 1: return TFGame.MenuAtlas["variants/presetOnB"];
					case 2: return TFGame.MenuAtlas["variants/presetOnC"];
					case 3: return TFGame.MenuAtlas["variants/presetOnD"];
					case 4: return TFGame.MenuAtlas["variants/presetOnE"];
					case 0:
					default: return TFGame.MenuAtlas["variants/presetOnA"];
				}
			}
			else
			{
				switch (presetIndex)
				{
					case 1: return TFGame.MenuAtlas["variants/presetOffB"];
					case 2: return TFGame.MenuAtlas["variants/presetOffC"];
					case 3: return TFGame.MenuAtlas["variants/presetOffD"];
					case 4: return TFGame.MenuAtlas["variants/presetOffE"];
					case 0:
					default: return TFGame.MenuAtlas["variants/presetOffA"];
				}
			}
		}

		/// <summary>
		/// The letter is 'A' plus the index, so slot 2 gives "LOAD PRESET C" or "STORE PRESET C".
		/// </summary>
		static string GetTitle(int presetIndex)
		{
			if (PresetExists(presetIndex))
				return "LOAD PRESET " + (char)('A' + presetIndex);
			else
				return "STORE PRESET " + (char)('A' + presetIndex);
		}

		/// <summary>
		/// A slot counts as filled only if it is non-null and holds at least one variant. A stored
		/// preset with an empty Variants array therefore reads as empty.
		/// </summary>
		static bool PresetExists(int presetIndex)
		{
			return SaveData.Instance.Stats.VariantPresets[presetIndex] != null &&
			       SaveData.Instance.Stats.VariantPresets[presetIndex].Variants != null &&
			       SaveData.Instance.Stats.VariantPresets[presetIndex].Variants.Length > 0;
		}
		
		public VariantPreset(int presetIndex) : base(GetSubtexture(presetIndex), GetTitle(presetIndex), "")
		{
			this.presetIndex = presetIndex;
			hasPreset = PresetExists(presetIndex);
		}
		
		public override void Update()
		{
			base.Update();
	
			// Clearing needs the button to be selected, Alt to be pressed and the slot to be
			// filled, so Alt on an empty slot does nothing.
			if (Selected && MenuInput.Alt && PresetExists(presetIndex))
			{
				Sounds.ui_clickBack.Play(160f);
				SaveData.Instance.Stats.VariantPresets[presetIndex] = null;
				Title = GetTitle(presetIndex);
				
				// The icon was picked when the button was built, so it must be replaced to show
				// the slot's new state.
				HandleGraphicsReset();
				Remove(Image);
				Image = new Image(GetSubtexture(presetIndex));
				Image.CenterOrigin();
				Add(Image);
			
				MainMenu.ButtonGuideC.Clear();				
				// Marks the save data to be written on the next menu transition, so the cleared
				// slot stays cleared.
				MainMenu.SaveOnTransition = true;
			}
		}
		
		protected override void OnConfirm()
		{
		 	base.OnConfirm();
	
			if (PresetExists(presetIndex))
			{
				// If ApplyPreset reports failure, the store page is tried, and the invalid sound
				// plays only if that also fails.
				if (MainMenu.VersusMatchSettings.Variants.ApplyPreset(SaveData.Instance.Stats.VariantPresets[presetIndex]))
					Sounds.ui_click.Play(160f);
				else if (!TFGame.OpenStoreDarkWorldDLC())
					Sounds.ui_invalid.Play(160f);
			}
			else
			{
				// Storing with no variants active writes a preset that PresetExists rejects, so
				// the slot stays empty and only the back sound plays.
				var preset = MainMenu.VersusMatchSettings.Variants.GetPreset();
				SaveData.Instance.Stats.VariantPresets[presetIndex] = preset;
				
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
					
					Sounds.ui_click.Play(160f);
				}
				else
					Sounds.ui_clickBack.Play(160f);
			}
		}

		protected override void OnSelect()
		{
			base.OnSelect();
			
			// The Alt "CLEAR" hint is shown only when there is a filled slot to clear.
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
