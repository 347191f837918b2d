/*
 * Runs one coroutine on an invisible entity and removes the entity from its scene once that
 * coroutine reports finished.
 */
using System.Collections;
using Microsoft.Xna.Framework;

namespace Monocle
{
	public class CoroutineEntity : Entity
	{
		private Coroutine coroutine;

		public CoroutineEntity(IEnumerator funcCall) : base()
		{
			Visible = false;
			Add(coroutine = new Coroutine(funcCall));
		}

		public override void Update()
		{
			base.Update();
			if (coroutine.Finished)
				RemoveSelf();
		}
	}
}
