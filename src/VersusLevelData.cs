/*
 * One versus level file and the player and team spawn counts it offers.
 */
using System;
using Monocle;


namespace TowerFall
{
	public class VersusLevelData
	{
		public string Path;
		public int PlayerSpawns;
		public int TeamSpawns;

		public VersusLevelData(string path)
		{
			Path = path;
			var doc = Calc.LoadXML(path);
			var entities = doc["level"]["Entities"];
			PlayerSpawns = entities.GetElementsByTagName("PlayerSpawn").Count;
			// Spawns usable by both teams are limited by the smaller side: 4 A spawns and 3 B
			// spawns give 3.
			TeamSpawns = Math.Min(entities.GetElementsByTagName("TeamSpawnA").Count, entities.GetElementsByTagName("TeamSpawnB").Count);
		}
	}
}
