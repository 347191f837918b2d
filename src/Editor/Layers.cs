/*
 * Holds the per-level layer data. Each layer keeps its owning level and declares XML save and
 * load. The background and solids layers are 32x24 boolean cell grids, read by coordinates or by
 * Point, where Flip toggles one cell. The actors layer keeps a list of actors, which the actors
 * editor draws in list order; the tiles layer holds no data of its own.
 */
using System.Collections.Generic;
using System.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Monocle;

namespace TowerFall.Editor
{
	public abstract class Layer
	{
		public Level Level 
		{
			get; 
			private set;
		}
		
		public Layer(Level level)
		{
			Level = level;
		}

		public abstract XmlElement ToXML();
		public abstract void FromXML(XmlElement xml);
	}

	public class ActorsLayer : Layer
	{
		public List<Actor> Actors;
	
		public ActorsLayer(Level level) : base(level)
		{
			Actors = new List<Actor>();
		}

		// Instance Methods
		public override XmlElement ToXML()
		{
			return null;
		}

		public override void FromXML(XmlElement xml)
		{
			return;
		}
	}

	public class BGLayer : Layer
	{
		public bool[,] BitData;

		public BGLayer(Level level)
			: base(level)
		{
			// Indexed [x, y], with 32 columns and 24 rows to match the clamp in MouseOnGrid; a
			// cell outside that range throws.
			BitData = new bool[32, 24];
		}

		public bool this[int x, int y]
		{
			get { return BitData[x, y]; }
			set { BitData[x, y] = value; }
		}

		public bool this[Point at]
		{
			get { return BitData[at.X, at.Y]; }
			set { BitData[at.X, at.Y] = value; }
		}

		/// <summary>
		/// Toggles a single cell by reading it and writing back its inverse.
		/// </summary>
		public void Flip(int x, int y)
		{
			this[x, y] = !this[x, y];
		}

		public void Flip(Point at)
		{
			this[at] = !this[at];
		}

		#region Io

		public override XmlElement ToXML()
		{
			return null;
		}

		public override void FromXML(XmlElement xml)
		{
			return;
		}

		#endregion
	}

	public class SolidsLayer : Layer
	{
		public bool[,] BitData;

		public SolidsLayer(Level level)
			: base(level)
		{
			// Same 32x24 [x, y] layout as the background grid, with no bounds check beyond the
			// array's own.
			BitData = new bool[32, 24];
		}

		public bool this[int x, int y]
		{
			get { return BitData[x, y]; }
			set { BitData[x, y] = value; }
		}

		public bool this[Point at]
		{
			get { return BitData[at.X, at.Y]; }
			set { BitData[at.X, at.Y] = value; }
		}

		public void Flip(int x, int y)
		{
			this[x, y] = !this[x, y];
		}

		public void Flip(Point at)
		{
			this[at] = !this[at];
		}

		// Instance Methods
		public override XmlElement ToXML()
		{
			return null;
		}

		public override void FromXML(XmlElement xml)
		{
			return;
		}
	}

	public class TilesLayer : Layer
	{
		public TilesLayer(Level level) : base(level)
		{
		}

		// Instance Methods
		public override XmlElement ToXML()
		{
			return null;
		}

		public override void FromXML(XmlElement xml)
		{
			return;
		}
	}
}
