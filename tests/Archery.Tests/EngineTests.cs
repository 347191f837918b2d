using System.Collections.Generic;
using System.Xml;
using Microsoft.Xna.Framework;
using Monocle;
using Xunit;

namespace Archery.Tests
{
	public class EngineTests
	{
		private class Probe : Entity
		{
			public List<string> Calls = new List<string>();

			public Probe(Vector2 position) : base(position)
			{
			}

			public override void Added()
			{
				base.Added();
				Calls.Add("added");
			}

			public override void Removed()
			{
				base.Removed();
				Calls.Add("removed");
			}
		}

		private static Scene NewScene()
		{
			Scene scene = new Scene();
			scene.SetLayer(0, new Layer());
			return scene;
		}

		[Fact]
		public void HitboxesCollideOnlyWhenTheyOverlap()
		{
			Entity a = new Entity(new Vector2(10, 10)) { Collider = new Hitbox(10, 10) };
			Entity b = new Entity(new Vector2(19, 10)) { Collider = new Hitbox(10, 10) };
			Assert.True(a.Collider.Collide((Hitbox)b.Collider));
			b.X = 20;
			Assert.False(a.Collider.Collide((Hitbox)b.Collider));
			Assert.True(a.Collider.Collide(new Vector2(15, 19)));
			Assert.False(a.Collider.Collide(new Vector2(15, 20)));
		}

		[Fact]
		public void GridCollidesWithTheCellsThatAreSet()
		{
			bool[,] cells = Calc.GetBitData("000\n111\n000", 3, 3);
			Entity grid = new Entity(Vector2.Zero) { Collider = new Grid(10, 10, cells) };
			Entity box = new Entity(new Vector2(12, 12)) { Collider = new Hitbox(4, 4) };
			Assert.True(grid.Collider.Collide((Hitbox)box.Collider));
			box.Position = new Vector2(2, 16);
			Assert.True(grid.Collider.Collide((Hitbox)box.Collider));
			box.Position = new Vector2(2, 20);
			Assert.False(grid.Collider.Collide((Hitbox)box.Collider));
			Assert.True(((Grid)grid.Collider).CheckRow(1));
			Assert.False(((Grid)grid.Collider).CheckRow(0));
		}

		[Fact]
		public void WrapHitboxCollidesAcrossThePlayfieldEdge()
		{
			Entity wrapping = new Entity(new Vector2(316, 100)) { Collider = new WrapHitbox(8, 8) };
			Entity other = new Entity(new Vector2(0, 100)) { Collider = new Hitbox(4, 8) };
			Assert.True(wrapping.Collider.Collide((Hitbox)other.Collider));
			other.X = 10;
			Assert.False(wrapping.Collider.Collide((Hitbox)other.Collider));
		}

		[Fact]
		public void SceneAppliesAddsAndRemovesAndKeepsTagLists()
		{
			Scene scene = NewScene();
			Probe probe = new Probe(Vector2.Zero);
			probe.Tag(GameTags.Player);
			scene.Add(probe);
			Assert.Empty(scene[GameTags.Player]);
			scene.UpdateEntityLists();
			Assert.Same(probe, Assert.Single(scene[GameTags.Player]));

			probe.Untag(GameTags.Player);
			probe.Tag(GameTags.Enemy);
			Assert.Empty(scene[GameTags.Player]);
			Assert.Single(scene[GameTags.Enemy]);

			scene.Remove(probe);
			Assert.True(probe.MarkedForRemoval);
			scene.UpdateEntityLists();
			Assert.Empty(scene[GameTags.Enemy]);
			Assert.Null(probe.Scene);
			Assert.Equal(new[] { "added", "removed" }, probe.Calls);
		}

		[Fact]
		public void EntityCollideChecksFindTaggedEntities()
		{
			Scene scene = NewScene();
			Entity solid = new Entity(new Vector2(0, 100)) { Collider = new Hitbox(320, 10) };
			solid.Tag(GameTags.Solid);
			Entity mover = new Entity(new Vector2(50, 90)) { Collider = new Hitbox(8, 10) };
			scene.Add(solid, mover);
			scene.UpdateEntityLists();
			Assert.False(mover.CollideCheck(GameTags.Solid));
			Assert.Same(solid, mover.CollideFirst(GameTags.Solid, new Vector2(50, 91)));
			solid.Collidable = false;
			Assert.False(mover.CollideCheck(GameTags.Solid, new Vector2(50, 91)));
		}

		[Fact]
		public void XmlHelpersReadAttributesChildrenAndDefaults()
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml("<tower x=\"12\" on=\"true\" color=\"FF8000\"><name>Moon</name><arrows>4</arrows><pos x=\"3\" y=\"7\"/></tower>");
			XmlElement xml = doc.DocumentElement;
			Assert.Equal(12, xml.AttrInt("x"));
			Assert.Equal(5, xml.AttrInt("missing", 5));
			Assert.True(xml.AttrBool("on"));
			Assert.Equal(new Color(255, 128, 0), xml.AttrHexColor("color"));
			Assert.Equal("Moon", xml.ChildText("name"));
			Assert.Equal(4, xml.ChildInt("arrows"));
			Assert.Equal(3, xml.ChildInt("lives", 3));
			Assert.True(xml.HasChild("pos"));
			Assert.False(xml.HasChild("theme"));
			Assert.Equal(new Vector2(3, 7), xml.ChildPosition("pos"));

			xml.SetAttr("x", 40);
			xml.CreateChild("theme").InnerText = "Sky";
			Assert.Equal(40, xml.AttrInt("x"));
			Assert.Equal("Sky", xml.ChildText("theme"));
		}

		[Fact]
		public void GridTextReadsRowsIntoColumnsAndRows()
		{
			bool[,] bits = Calc.GetBitData("10\n01\n11", 2, 3);
			Assert.True(bits[0, 0]);
			Assert.False(bits[1, 0]);
			Assert.True(bits[1, 1]);
			Assert.True(bits[0, 2] && bits[1, 2]);
			Assert.Equal("10\n01\n11", Calc.FormatBitData(bits));

			int[,] tiles = Calc.ReadCSVIntGrid("1,2\n-1,4", 2, 2);
			Assert.Equal(2, tiles[1, 0]);
			Assert.Equal(-1, tiles[0, 1]);
		}

		[Fact]
		public void ConsoleDispatchesTypedCommandsWithTheirArguments()
		{
			Commands commands = new Commands();
			string[] got = null;
			commands.RegisterCommand("arrows", args => got = args);
			commands.Execute("ARROWS bomb 3");
			Assert.Equal(new[] { "bomb", "3" }, got);
			Assert.Equal(3, Commands.ParseInt(got, 1, 0));
			Assert.Equal(7, Commands.ParseInt(got, 0, 7));

			got = null;
			commands.Execute("nosuch 1");
			Assert.Null(got);
		}
	}
}
