using System;
using System.Xml;
using Microsoft.Xna.Framework;
using TowerFall;
using Monocle;
using Microsoft.Xna.Framework.Graphics;

namespace TowerFall.Editor
{
	public class Actor
	{
		public Vector2 Position;

		public Types Type;
	
		private Hitbox hitbox;

		public enum Types
		{
			PlayerSpawn = 0x0,
			TreasureChest = 0x1,
			BigTreasureChest = 0x2,
			BGLantern = 0x3
		}

		#region Static Methods

		public static void DrawActor(Types type, Vector2 position, float scale, float alpha)
		{
			Subtexture subtexture;
			Vector2 justify;
			GetActorTexture(type, out subtexture, out justify);
			Draw.TextureJustify(subtexture, position, Color.White*alpha, Vector2.One*scale, 0f, justify);
		}

		public static Hitbox GetActorHitbox(Types type)
		{
			Subtexture subtexture;
			Vector2 justify;
			GetActorTexture(type, out subtexture, out justify);
			return new Hitbox(subtexture.Width, subtexture.Height, subtexture.Width * -justify.X * 0.5f, subtexture.Height * -justify.Y * 0.5f);
		}

		private static void GetActorTexture(Types type, out Subtexture subtexture, out Vector2 justify)
		{
			justify = new Vector2(0.5f, 0.5f);
			switch (type)
			{
				case Types.PlayerSpawn:
					subtexture = TFGame.MenuAtlas["editor/actors/playerSpawn"];
					justify = new Vector2(0.5f, 1f);
					break;
				case Types.TreasureChest:
					subtexture = TFGame.MenuAtlas["editor/actors/treasureChest"];
					justify = new Vector2(0.5f, 1f);
					break;
				case Types.BigTreasureChest:
					subtexture = TFGame.MenuAtlas["editor/actors/bigTreasureChest"];
					justify = new Vector2(0.5f, 1f);
					break;
				case Types.BGLantern:
					subtexture = TFGame.MenuAtlas["editor/actors/bgTorch"];
					break;
				default:
					throw new Exception("Actor texture not defined!");
			}
		}

		#endregion

		#region Constructor

		public Actor(Vector2 position, Types type)
		{
			Position = position;
			Type = type;
			hitbox = GetActorHitbox(type);
		}

		#endregion

		#region Instance Methods

		public void Render()
		{
			Actor.DrawActor(Type, Position, 1f, 1f);
		}

		#endregion

		// Instance Methods
		public XmlElement ToXML()
		{
			return null;
		}

		public void FromXML(XmlElement xml)
		{
			return;
		}
	}
}
