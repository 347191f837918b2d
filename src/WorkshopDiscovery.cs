/*
 * Empty entity that the discovery button adds to the map scene.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class WorkshopDiscovery : Entity
	{

		public WorkshopDiscovery()
            : base(0)
		{

		}
	}
}
