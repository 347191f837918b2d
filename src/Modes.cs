/*
 * Names ten play and editor modes; Quest, value zero, is the default.
 */
using Monocle;

namespace TowerFall
{
	public enum Modes
	{
		Quest,
		DarkWorld,
		Trials,
		LastManStanding,
		HeadHunters,
		TeamDeathmatch,
		Warlord,
		EditorTest,
		EditorPreview,
		LevelTest
	}
}
