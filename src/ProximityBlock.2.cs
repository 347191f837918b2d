/*
 * A 20x20 solid block that vanishes when a living player comes near and returns when all players
 * have moved away. Distances use wrap-aware squared distance. Two thresholds give hysteresis: the
 * block vanishes inside 42 pixels but reappears only beyond 52. Between the two, it keeps its
 * current state. A transitioning flag, cleared by each tween's OnComplete, blocks any new change
 * until the current animation ends. SceneBegin sets the starting state without animation.
 */
using System;
using System.Xml;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public class ProximityBlock : Solid
	{
		/// <summary>
		/// Squared values avoid a square root: 42*42 = 1764 and 52*52 = 2704.
		/// </summary>
		private const int DISAPPEAR_DIST_SQ = 42 * 42;
		private const int REAPPEAR_DIST_SQ = 52 * 52;
		private Sprite<int> image;
		private Tween disappearTween;
		private Tween appearTween;
		/// <summary>
		/// Set when a tween starts and cleared by that tween's OnComplete. While it is true, Update
		/// makes no state changes.
		/// </summary>
		private bool transitioning;

		public ProximityBlock(Vector2 position) : base(position, 20, 20, true)
		{
			// Shifts the 20x20 hitbox by -10 on both axes so that Position is its centre, matching
			// the centred sprite.
			Collider.Position += Vector2.One * -10f;
			Active = true;

			image = TFGame.SpriteData.GetSpriteInt("ProximityBlock");
			image.Play(0, false);
			image.CenterOrigin();
			Add(image);

			disappearTween = Tween.Create(Tween.TweenMode.Persist, Ease.BackIn, 12, false);
			disappearTween.OnUpdate = delegate(Tween t)
			{
				image.Rotation = MathHelper.Lerp(0, (float)(Math.PI / 2), t.Eased);
				image.Scale = Vector2.One * (1 - t.Eased * 0);
			};
			disappearTween.OnComplete = delegate(Tween t)
			{
				transitioning = false;
			};
			Add(disappearTween);

			appearTween = Tween.Create(Tween.TweenMode.Persist, Ease.BackOut, 20, false);
			appearTween.OnUpdate = delegate(Tween t)
			{
				image.Rotation = MathHelper.Lerp(0, (float)(Math.PI * 2), t.Eased);
				image.Scale = Vector2.One * t.Eased;
			};
			appearTween.OnComplete = delegate(Tween t)
			{
				transitioning = false;
			};
			Add(appearTween);
		}

		public ProximityBlock(XmlElement xml) : this(Calc.Position(xml))
		{
		}

		public override void SceneBegin()
		{
			base.SceneBegin();

			// Uses the nearer threshold so a player who spawns inside 42 pixels starts with the
			// block already gone. Scale 0 hides the sprite without playing the tween.
			Collidable = !PlayerIsWithin(DISAPPEAR_DIST_SQ);
			if (!Collidable)
				image.Scale = Vector2.Zero;
		}

		public override void Update()
		{
			base.Update();

			if (!transitioning)
			{
				// Collision turns off as soon as the disappear begins. On reappearing, collision
				// turns back on at once, but only when no player is within 52 pixels and no actor
				// overlaps the block, so nothing gets trapped inside it.
				if (Collidable)
				{
					if (PlayerIsWithin(DISAPPEAR_DIST_SQ))
					{
						Sounds.env_proxBlockOut.Play(X, 0.8f);
						Collidable = false;
						transitioning = true;
						disappearTween.Start();
						image.Play(1, false);
						// Clears any pending callback from an earlier appear, so that callback
						// cannot switch the sprite back to animation 0 after it has vanished.
						image.OnAnimationComplete = null;
					}
				}
				else if (!PlayerIsWithin(REAPPEAR_DIST_SQ) && !CollideCheck(GameTags.Actor))
				{
					Sounds.env_proxBlockIn.Play(X, 0.8f);
					Collidable = true;
					transitioning = true;
					// ReleaseArrows is called at the moment the block becomes solid again, before
					// its tween starts.
					ReleaseArrows();
					appearTween.Start();
					image.Play(2, false);
					// Plays appear animation 2 once, then returns to idle animation 0 and detaches
					// itself.
					image.OnAnimationComplete = delegate(Sprite<int> a)
					{
						image.Play(0, false);
						image.OnAnimationComplete = null;
					};
				}
			}
		}

		/// <summary>
		/// Returns true if any non-dead player is within the given squared distance. An empty
		/// player list returns false.
		/// </summary>
		private bool PlayerIsWithin(float distSq)
		{
			foreach (Player player in Level[GameTags.Player])
				if (!player.Dead && WrapMath.WrapDistanceSquared(player.Position, Position) <= distSq)
					return true;
			return false;
		}
	}
}
