/*
 * Background lantern that emits a torch particle on every third level interval while onscreen. A
 * moving player touching it blows the flame along their direction of travel, and the flame then
 * drifts back upright.
 */
using System;
using System.Xml;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class BGLantern : LevelEntity
	{
		private float partDir;

		public BGLantern(Vector2 position)
			: base(position)
		{
			LayerIndex = -3;
			Collider = new Hitbox(10, 10, -5, -5);

			Image lantern = new Image(TFGame.Atlas["bg/lantern"]);
			lantern.Origin.X = lantern.Width / 2;
			Add(lantern);

			partDir = -(float)Math.PI / 2;
		}

		public BGLantern(XmlElement xml)
			: this(Calc.Position(xml))
		{
		}

		public override void Update()
		{
			base.Update();

			if (IsOnscreen)
			{
				// Turn back toward the resting angle -π/2 by at most π/90 per frame, so a flame
				// blown fully sideways needs about 45 frames to settle.
				if (partDir != -(float)Math.PI / 2)
					partDir += MathHelper.Clamp(Calc.AngleDifference(partDir, -(float)Math.PI / 2), -(float)Math.PI / 90, (float)Math.PI / 90);
				Entity player = CollideFirst(GameTags.Player);
				if (player != null && (player as Player).Speed != Vector2.Zero)
					partDir = Calc.Angle((player as Player).Speed);

				if (Level.OnInterval(3))
				{
					Level.ParticlesBG.Emit(Particles.BGTorch, 1, Position + Vector2.UnitY * 2, new Vector2(3, 0), partDir);
				}
			}
		}
	}
}
