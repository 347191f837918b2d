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

		public Level Level;
		public ActorData Data;
		public int Width;
		public int Height;
		public Vector2 Node;

		public enum MouseMode
		{
			None,
			Move,
			Resize,
			Node
		}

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
			return new Hitbox(subtexture.Width, subtexture.Height, subtexture.Width * -justify.X, subtexture.Height * -justify.Y);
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

		public Actor(Level level, ActorData data, Vector2 position)
		{
			Level = level;
			Data = data;
			Position = position;
			Width = data.DefaultWidth;
			Height = data.DefaultHeight;
			// A node starts one width to the right, where it can be grabbed apart from the box.
			Node = data.HasNode ? EnforceBounds(position + Vector2.UnitX * Width) : position;
		}

		public Actor(Level level, XmlElement xml, string name)
		{
			Level = level;
			Data = ActorData.Data[name];
			Width = Data.ResizeableX ? xml.AttrInt("width", Data.DefaultWidth) : Data.DefaultWidth;
			Height = Data.ResizeableY ? xml.AttrInt("height", Data.DefaultHeight) : Data.DefaultHeight;
			Position = xml.Position() - XMLOffset;
			Node = Data.HasNode && xml["node"] != null ? xml.FirstNode() - XMLOffset : Position;
		}

		#endregion

		#region Instance Methods

		public void Render()
		{
			if (Data == null)
			{
				Actor.DrawActor(Type, Position, 1f, 1f);
				return;
			}
			if (Data.HasNode && Node != Position)
			{
				Draw.Line(Position, Node, Color.White * 0.5f);
				DrawAt(Node, 0.5f);
			}
			DrawAt(Position, 1f);
		}

		private void DrawAt(Vector2 at, float alpha)
		{
			if (Data.Renderer != null)
				Data.Renderer(this, at, alpha);
			else
				Draw.TextureCentered(Data.Subtexture, at, Color.White * alpha);
		}

		/// <summary>
		/// Position is the centre of the actor's box; the saved x,y sit at the data's origin from it,
		/// the origin stretching with the actor's size.
		/// </summary>
		private Vector2 XMLOffset
		{
			get { return Data.Origin * new Vector2(Width / (float)Data.DefaultWidth, Height / (float)Data.DefaultHeight); }
		}

		/// <summary>
		/// Keeps a centre inside the 320x240 level; actors that may wrap only keep their centre inside.
		/// </summary>
		public Vector2 EnforceBounds(Vector2 at)
		{
			float halfW = Data.AllowScreenWrap ? 0f : Width / 2f;
			float halfH = Data.AllowScreenWrap ? 0f : Height / 2f;
			at.X = MathHelper.Clamp(at.X, halfW, 320f - halfW);
			at.Y = MathHelper.Clamp(at.Y, halfH, 240f - halfH);
			return at;
		}

		/// <summary>
		/// Whether a point inside the box lies on its right, or its lower, edge that resizes it.
		/// </summary>
		public bool OnResizeEdgeX(Vector2 at)
		{
			return Data.ResizeableX && at.X >= Position.X + Width / 2f - 4f;
		}

		public bool OnResizeEdgeY(Vector2 at)
		{
			return Data.ResizeableY && at.Y >= Position.Y + Height / 2f - 4f;
		}

		public MouseMode CheckPosition(Vector2 at)
		{
			float left = Position.X - Width / 2f;
			float top = Position.Y - Height / 2f;
			if (at.X >= left && at.Y >= top && at.X < left + Width && at.Y < top + Height)
			{
				if (OnResizeEdgeX(at) || OnResizeEdgeY(at))
					return MouseMode.Resize;
				return MouseMode.Move;
			}
			if (Data.HasNode && Math.Abs(at.X - Node.X) < Width / 2f && Math.Abs(at.Y - Node.Y) < Height / 2f)
				return MouseMode.Node;
			return MouseMode.None;
		}

		/// <summary>
		/// False for actors whose box crosses the middle line, as a mirrored copy would overlap them.
		/// </summary>
		public bool CanSymmetryClone
		{
			get { return Math.Abs(Position.X - 160f) >= Width / 2f; }
		}

		/// <summary>
		/// A copy mirrored across the level's middle line, onto the half the symmetry writes.
		/// </summary>
		public Actor SymmetryClone(SymmetryAgent.SymmetryType type)
		{
			Actor clone = new Actor(Level, Data, new Vector2(320f - Position.X, Position.Y));
			clone.Width = Width;
			clone.Height = Height;
			clone.Node = new Vector2(320f - Node.X, Node.Y);
			return clone;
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

		/// <summary>
		/// Team spawns are saved by side: TeamSpawnA on the left half, TeamSpawnB on the right.
		/// </summary>
		public XmlElement ToXML(XmlDocument doc)
		{
			string name = Data.Name;
			if (name == "TeamSpawn")
				name = Position.X <= 160f ? "TeamSpawnA" : "TeamSpawnB";
			XmlElement xml = doc.CreateElement(name);
			Vector2 offset = XMLOffset;
			xml.SetAttr("x", Position.X + offset.X);
			xml.SetAttr("y", Position.Y + offset.Y);
			xml.SetAttr("width", Width);
			xml.SetAttr("height", Height);
			if (Data.HasNode)
			{
				XmlElement node = xml.CreateChild("node");
				node.SetAttr("x", Node.X + offset.X);
				node.SetAttr("y", Node.Y + offset.Y);
			}
			return xml;
		}
	}
}
