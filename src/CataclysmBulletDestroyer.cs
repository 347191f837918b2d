/*
 * Kills every tagged boss bullet in random order, four per step, then sets Finished and removes
 * itself. The bullet list is copied when the coroutine starts, so bullets spawned later are not
 * affected.
 */
using System.Collections;
using System.Collections.Generic;
using Monocle;
namespace TowerFall
{
	public class CataclysmBulletDestroyer : Entity
	{
		private const int PER_FRAME = 4;
		public bool Finished { get; private set; }
		public CataclysmBulletDestroyer()
			: base(0)
		{
			this.Add(new Coroutine(this.Sequence(), true));
		}
		private IEnumerator Sequence()
		{
			var entities = new List<Entity>(this.Scene[GameTags.CataBullet]);
			// Waits one frame after taking the snapshot, before any bullet is killed.
			yield return null;
			Calc.Shuffle(entities);
			int i = 0;
			foreach (CataclysmBullet cataclysmBullet in entities)
			{
				cataclysmBullet.Die();
				i++;
				if (i >= 4)
				{
					i = 0;
					yield return 1;
				}
			}
			this.Finished = true;
			this.RemoveSelf();
		}
	}
}
