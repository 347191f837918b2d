/*
 * Draws one player's input strip along the bottom of the replay screen: a two-tone backing bar
 * with the jump, shoot and dodge icons, each white while held in the given input state and grey
 * otherwise. All positions are fixed in the constructor from the player's icons and the starting x
 * offset, so strips laid out by accumulating Width sit side by side.
 */
using Monocle;
using Microsoft.Xna.Framework;



namespace TowerFall
{
	public class InputRenderer
	{
		public int Width;

		int playerIndex;
		Color color;
		Color light;
		Rectangle bg;
		Rectangle bg2;
		Vector2 jumpAt;
		Vector2 shootAt;
		Vector2 dodgeAt;

		Subtexture jump;
		Subtexture shoot;
		Subtexture dodge;
		
		public InputRenderer(int playerIndex, float widthSoFar)
		{
			this.playerIndex = playerIndex;
			this.color = ArcherData.GetColorA(playerIndex, Allegiance.Neutral);
			this.light = ArcherData.GetColorB(playerIndex, Allegiance.Neutral);

			jump = TFGame.PlayerInputs[playerIndex].JumpIcon;
			shoot = TFGame.PlayerInputs[playerIndex].ShootIcon;
			dodge = TFGame.PlayerInputs[playerIndex].DodgeIcon;

			// Six pixels of margin per side plus two 3-pixel gaps; with three 10-wide icons Width
			// is 48 and, from widthSoFar 0, icons centre at x 11, 24 and 37.
			Width = 6 + jump.Width + shoot.Width + dodge.Width + 12;

			Vector2 mid = new Vector2(widthSoFar + Width / 2, 226f);
			jumpAt = mid + Vector2.UnitX * (-Width / 2 + 6 + jump.Width / 2);
			shootAt = mid + Vector2.UnitX * (Width / 2 - 6 - dodge.Width - 3 - shoot.Width / 2);
			dodgeAt = mid + Vector2.UnitX * (Width / 2 - 6 - dodge.Width / 2);

			// Yay verbose bullshit
			bg = new Rectangle();
			bg.X = (int)(mid.X - Width / 2 + 6 - 2);
			bg.Width = (Width - 12) + 4;
			bg.Y = (int)(mid.Y - 2);
			bg.Height = 11;
			bg2 = new Rectangle();
			bg2.X = bg.X;
			bg2.Width = bg.Width;
			bg2.Y = bg.Y + bg.Height - 1;
			bg2.Height = 2;
		}

		public void Render(InputState state)
		{
			Color grey = Color.Lerp(Color.Black, Color.White, 0.3f);
			Draw.Rect(bg, light);
			Draw.Rect(bg2, color);
			Draw.TextureCentered(jump, jumpAt, state.JumpCheck ? Color.White : grey);
			Draw.TextureCentered(shoot, shootAt, state.ShootCheck ? Color.White : grey);
			Draw.TextureCentered(dodge, dodgeAt, state.DodgeCheck ? Color.White : grey);
		}
	}
}
