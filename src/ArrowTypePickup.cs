/*
 * A treasure of two arrows of one type, shown as a pair of that type's arrow icons in the type's
 * colour. A player with room takes both arrows with the type's pickup sound; a full quiver leaves
 * the pickup where it is.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class ArrowTypePickup : Pickup
	{
		// Indexed by the numeric value of ArrowTypes, like the icons of EnemyArrowHUD.
		private static readonly string[] IconNames = new string[]
		{
			"arrow", "bombArrow", "superBombArrow", "laserArrow", "brambleArrow", "drillArrow",
			"boltArrow", "squeakyArrow", "featherArrow", "triggerArrow", "prismArrow"
		};

		private ArrowTypes arrowType;
		private Image[] icons;
		private float tweenScale;

		public ArrowTypePickup(Vector2 position, Vector2 targetPosition, ArrowTypes arrowType)
			: base(position, targetPosition)
		{
			this.arrowType = arrowType;
			Collider = new Hitbox(16f, 16f, -8f, -8f);
			Tag(GameTags.PlayerCollectible);
			LightColor = Calc.Invert(Arrow.Colors[(int)arrowType]);

			icons = new Image[2];
			for (int i = 0; i < icons.Length; i++)
			{
				icons[i] = new Image(TFGame.Atlas["player/arrowHUD/" + IconNames[(int)arrowType]]);
				icons[i].CenterOrigin();
				icons[i].Color = Arrow.Colors[(int)arrowType];
				Add(icons[i]);
			}
		}

		public override void Update()
		{
			base.Update();
			float scale = 2f;
			if (Collidable)
				scale += 0.1f * sine.Value;
			for (int i = 0; i < icons.Length; i++)
			{
				icons[i].Scale = Vector2.One * scale * tweenScale;
				icons[i].Position = DrawOffset + new Vector2((i * 2 - 1) * 3f * scale * tweenScale, 0f);
			}
		}

		public override void Render()
		{
			DrawGlow();
			foreach (Image icon in icons)
				icon.DrawOutline();
			base.Render();
		}

		public override void OnPlayerCollide(Player player)
		{
			if (player.CollectArrows(arrowType, arrowType))
			{
				Level.Add(Cache.Create<LightFade>().Init(this));
				DoCollectStats(player.PlayerIndex);
				PlaySound();
				RemoveSelf();
			}
		}

		public override void TweenUpdate(float t)
		{
			base.TweenUpdate(t);
			tweenScale = t;
		}

		public override void DoPlayerCollect(Player player)
		{
			player.CollectArrows(arrowType, arrowType);
		}

		private void PlaySound()
		{
			switch (arrowType)
			{
				case ArrowTypes.Bomb: Sounds.pu_bombArrow.Play(X); break;
				case ArrowTypes.SuperBomb: Sounds.pu_superBomb.Play(X); break;
				case ArrowTypes.Laser: Sounds.pu_laserArrow.Play(X); break;
				case ArrowTypes.Bramble: Sounds.pu_brambleArrow.Play(X); break;
				case ArrowTypes.Drill: Sounds.pu_drill.Play(X); break;
				case ArrowTypes.Bolt: Sounds.pu_boltArrow.Play(X); break;
				case ArrowTypes.Feather: Sounds.pu_feather.Play(X); break;
				case ArrowTypes.Trigger: Sounds.pu_triggerArrow.Play(X); break;
				case ArrowTypes.Prism: Sounds.pu_prismArrow.Play(X); break;
				default: Sounds.pu_plus2Arrows.Play(X); break;
			}
		}
	}
}
