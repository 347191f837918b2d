/*
 * A broken horn piece is thrown sideways from the head, slowing, spinning and fading until it
 * removes itself. The image origin and the position are shifted by the same side-mirrored offset,
 * so the horn first draws where the head would place it but rotates around the shifted point.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class CyclopsHorn : Entity
	{
		private static readonly Vector2 OriginAddX = new Vector2(45f, 0f);
		private static readonly Vector2 OriginAddY = new Vector2(0f, 21f);
		private Facing side;
		private Vector2 speed;
		private Image image;
		private float alpha;

		public CyclopsHorn(Vector2 position, Facing side) : base(position, 0)
		{
			this.side = side;
			LayerIndex = -3;
			Depth = 1101;
			// Starts moving 2 px per frame in the Side direction and slightly upward.
			speed = new Vector2((float)this.side * 2f, -0.5f);
			if (side == Facing.Right)
			{
				image = new Image(TFGame.BossAtlas["darkfang/hornRight"]);
			}
			else
			{
				image = new Image(TFGame.BossAtlas["darkfang/hornLeft"]);
			}
			image.Origin = CyclopsEye.HeadOrigin + OriginAddX * (float)this.side + OriginAddY;
			Add(image);
			Position += OriginAddX * (float)this.side + OriginAddY;
			// Starting alpha at 2 and losing 0.05 per frame keeps the colour fully opaque for
			// about 20 frames, since XNA clamps the scaled colour, and reaches 0 after 40.
			alpha = 2f;
		}

		public override void Added()
		{
			base.Added();
			Vector2 position = Position + new Vector2(-15 * (int)side, 1f);
			(Scene as Level).ParticlesBG.Emit(Particles.EnLichHornBreak, 20, position, new Vector2(4f, 22f));
		}

		public override void Update()
		{
			base.Update();
			// Approach eases the velocity to zero, so the drift slows to a stop.
			speed = Calc.Approach(speed, Vector2.Zero, 0.05f * Engine.TimeMult);
			Position += speed * Engine.TimeMult;
			alpha -= Engine.TimeMult * 0.05f;
			image.Color = Color.White * alpha;
			image.Rotation += (float)side * 1.5f * 0.017453292f * Engine.TimeMult;
			if (alpha <= 0f)
			{
				RemoveSelf();
			}
		}
	}
}
