/*
 * Holds one level's four layers, a random load seed and the undo stack that edits go through.
 * IsDirty is true whenever the stack's LastID differs from the ID recorded by the last Save, and a
 * new level's recorded ID starts at 0.
 */
using System;
using System.Xml;
using Microsoft.Xna.Framework;

namespace TowerFall.Editor
{
	public class Level
	{
		// Level data
		public int LoadSeed
		{
			get;
			private set;
		}

		// Editor data
		public AgentStack AgentStack
		{
			get;
			private set;
		}

		// Layers
		public BGLayer BGLayer
		{
			get;
			private set;
		}

		public TilesLayer TilesLayer
		{
			get;
			private set;
		}

		public SolidsLayer SolidsLayer
		{
			get;
			private set;
		}

		public ActorsLayer ActorsLayer
		{
			get;
			private set;
		}

		public Level()
		{
			// Each level draws its own seed when it is created.
			LoadSeed = new Random().Next();

			AgentStack = new AgentStack(this);

			this.BGLayer = new BGLayer(this);
			this.TilesLayer = new TilesLayer(this);
			this.SolidsLayer = new SolidsLayer(this);
			this.ActorsLayer = new ActorsLayer(this);
		}

		// Instance Methods

		#region Save/Load
		private ulong lastSavedID;
		public bool IsDirty
		{
			get { return AgentStack.LastID != lastSavedID; }
		}
		#endregion
		#region Io

		public XmlElement ToXML()
		{
			return null;
		}

		public XmlElement Save()
		{
			// Records the stack ID before serialising, so the level reads as clean right after a
			// save.
			lastSavedID = AgentStack.LastID;
			return ToXML();
		}

		#endregion
	}
}
