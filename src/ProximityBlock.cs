/*
 * Drives a 20 by 20 solid that rotates away when a living player comes within 42 units. It returns
 * only once no living player is within 52 units and no actor overlaps it.
 */
using System;
using Monocle;
using Microsoft.Xna.Framework;
using System.Xml;

namespace TowerFall
{
	public class ProximityBlock : Solid
	{
		/// <summary>
		/// These are squared distances, 42 squared and 52 squared. The gap between them stops a
		/// player at the edge from toggling the block every frame.
		/// </summary>
		const int DISAPPEAR_DIST_SQ = 1764;
		const int REAPPEAR_DIST_SQ = 2704;
		Sprite<int> image;
		Tween disappearTween, appearTween;
		bool transitioning;
		
		public ProximityBlock(Vector2 position)
			: base(position, 20, 20, true)
		{
			// Centers the collider on Position to match the centered image.
			Collider.Position += Vector2.One * -10;
			
			Active = true;
			image = TFGame.SpriteData.GetSpriteInt("ProximityBlock");
			image.Play(0);
			image.CenterOrigin();
			Add(image);
			
			disappearTween = Tween.Create(Tween.TweenMode.Persist, Ease.BackIn, 12);
			disappearTween.OnUpdate = t =>
			{
				image.Rotation = MathHelper.Lerp(0f, (float)Math.PI * 0.5f, t.Eased);
				image.Scale = Vector2.One * (1f - t.Eased * 0f);
			};
			disappearTween.OnComplete = t =>
			{
				transitioning = false;
			};
			Add(disappearTween);
			
			appearTween = Tween.Create(Tween.TweenMode.Persist, Ease.BackOut, 20);
			appearTween.OnUpdate = t =>
			{
				image.Rotation = MathHelper.Lerp(0f, (float)Math.PI * 2, t.Eased);
				image.Scale = Vector2.One * t.Eased;
			};
			appearTween.OnComplete = t =>
			{
				transitioning = false;
			};
			Add(appearTween);
		}

		public ProximityBlock(XmlElement xml)
			: this(Calc.Position(xml))
		{
		}
		
		public override void SceneBegin()
		{
			base.SceneBegin();
			// The block starts hidden, with its image scaled to zero, if a player is already
			// close.
			Collidable = !PlayerIsWithin(DISAPPEAR_DIST_SQ);
			if (!Collidable)
				image.Scale = Vector2.Zero;
		}
		
		public override void Update()
		{
			base.Update();
			// No new change starts until a tween's OnComplete clears transitioning.
			if (!transitioning)
			{
				if (Collidable)
				{
					if (PlayerIsWithin(DISAPPEAR_DIST_SQ))
					{
						Sounds.env_proxBlockOut.Play(X, 0.7f);
						Collidable = false;
						transitioning = true;
						disappearTween.Start();
						image.Play(1);
						
						// Make sure there is no animation complete callback
						image.OnAnimationComplete = null;
					}
				}
				else if (!PlayerIsWithin(REAPPEAR_DIST_SQ) && !CollideCheck(GameTags.Actor))
				{
					Sounds.env_proxBlockIn.Play(X, 0.7f);
					Collidable = true;
					transitioning = true;
					ReleaseArrows();
					appearTween.Start();
					image.Play(2);
					// Plays animation 2 once, then returns to animation 0.
					image.OnAnimationComplete = (Sprite<int> a) =>
					{
						image.Play(0);
						image.OnAnimationComplete = null;
					};
				}
			}
		}
		
		bool PlayerIsWithin(float distSq)
		{
			foreach (Player player in Level[GameTags.Player])
			{
				// Distance is measured across screen wrap, and the bound is inclusive.
				if (!player.Dead && WrapMath.WrapDistanceSquared(player.Position, Position) <= distSq)
					return true;
			}
			
			return false;
		}
	}
}
