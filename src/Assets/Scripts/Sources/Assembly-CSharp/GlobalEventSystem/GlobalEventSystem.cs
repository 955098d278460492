/*
 * A static event channel for each type T: Raise passes one value to the handlers subscribed for
 * that exact T.
 */
using System;

namespace GlobalEventSystem
{
	public static class GlobalEventSystem<T>
	{
		public static event Action<T> EventHappened;

		public static void Raise(T e = default)
		{
			// Handlers are read into a local once, so the null check and the call see the same
			// delegate.
			Action<T> handler = EventHappened;
			if (handler != null)
			{
				handler(e);
			}
		}
	}
}
