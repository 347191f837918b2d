/*
 * Per-type pools of reusable objects. Init fills a type's pool with fresh instances; Create takes
 * one from the pool, or builds a new one when the pool is empty or was never set up; Store puts an
 * object back for later reuse.
 */
using System.Collections.Generic;

namespace Monocle
{
	public static class Cache
	{
		private const int INIT_AMOUNT = 10;

		private static class Pool<T> where T : class, new()
		{
			public static Stack<T> Items;
		}

		public static void Init<T>() where T : class, new()
		{
			Pool<T>.Items = new Stack<T>();
			for (int i = 0; i < INIT_AMOUNT; i++)
				Pool<T>.Items.Push(new T());
		}

		public static T Create<T>() where T : class, new()
		{
			if (Pool<T>.Items != null && Pool<T>.Items.Count > 0)
				return Pool<T>.Items.Pop();
			return new T();
		}

		public static void Store<T>(T obj) where T : class, new()
		{
			if (Pool<T>.Items == null)
				Pool<T>.Items = new Stack<T>();
			Pool<T>.Items.Push(obj);
		}
	}
}
