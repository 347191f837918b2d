/*
 * Draws a bubble around an entity, colored by the owner's character or team, which wobbles while
 * shown, grows in on Gain and bursts into matching particles on Lose. Gain and Lose switch the
 * component on and off and play their sounds at the entity's X.
 */
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public class PlayerShield : CompositeComponent
	{
		private LevelEntity owner;
		private SpritePart<int> sprite;
		private SineWave sine;
		private ParticleType particleType;

		public PlayerShield(LevelEntity owner)
			: base(false, false)
		{
			this.owner = owner;

			sprite = TFGame.SpriteData.GetSpritePartInt("Shield");

			if (owner is Player)
			{
				Player player = owner as Player;
				if (player.TeamColor == Allegiance.Neutral)
				{
					sprite.Color = Player.LightColors[player.CharacterIndex];
					particleType = Particles.Dash[player.CharacterIndex];
				}
				else
				{
					sprite.Color = Player.TeamColors[(int)player.TeamColor];
					particleType = Particles.TeamDash[(int)player.TeamColor];
				}
			}
			else
			{
				// Any owner that is not a Player gets the colors of team slot 1.
				sprite.Color = Player.TeamColors[1];
				particleType = Particles.TeamDash[1];
			}

			sprite.Play(0, false);
			Add(sprite);

			sine = new SineWave(120);
			Add(sine);
		}

		public override void Update()
		{
			// Opposite signs squash and stretch around 0.7, so at a sine of 1 the bubble is 0.8
			// wide and 0.6 tall.
			sprite.Scale.X = 0.7f + sine.Value * 0.1f;
			sprite.Scale.Y = 0.7f - sine.Value * 0.1f;

			base.Update();
		}

		public void Gain()
		{
			Active = Visible = true;
			sprite.DrawHeight = 0;
			// The tween drives DrawHeight from its eased value, so the bubble is revealed
			// gradually over 30 steps.
			Tween t = Tween.Create(Tween.TweenMode.Oneshot, Ease.Invert(Ease.CubeInOut), 30, true);
			t.OnUpdate = (tw) => sprite.DrawHeight = tw.Eased;
			Add(t);
			Sounds.pu_shield.Play(Entity.X, 1f);
		}

		public void Lose()
		{
			Active = Visible = false;
			// One particle every 15 degrees gives 24 particles on a ring 12 pixels from the
			// entity.
			for (int i = 0; i < 360; i += 15)
			{
				Vector2 offset = Calc.AngleToVector(i, 12f);
				(Entity.Scene as Level).Particles.Emit(particleType, Entity.Position + offset);
			}
			Sounds.pu_shieldImp.Play(Entity.X, 1f);
		}
	}
}
