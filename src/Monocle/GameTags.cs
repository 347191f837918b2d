/*
 * Names the tags that group game and editor entities; members take values from zero in declared
 * order, so inserting one shifts every later value.
 */
namespace Monocle
{
	public enum GameTags
	{
		Player,
		Corpse,
		PlayerGhost,

		Solid,
		SolidOnly,
		JumpThru,
		Actor,
		Arrow,
		JumpPad,
		Target,
		Chain,
		Climbable,
		TreasureChest,

		PlayerCollider,
		PlayerCollectible,
		ExplosionCollider,
		LavaCollider,
		LavaDash,
		PlayerGhostCollider,
		ShockCollider,

		Orb,
		Enemy,
		Brambles,
		Dummy,
		TeamReviver,
		CataBullet,

		LightSource,
		PlayerOnlySolid,
		Moonglass,
		Ice,
		HotCoals,
		Mud,
		Hat,
		BGTorch,
		Granite,
		RespawnStatue,
		DarkWorldBoss,
		
		EditorUI,
		EditorOverlayUI,
		EditorActorPalette
	}
}
