/*
 * Gives the struct its own static EventHappened, whose add and remove forward to GlobalEventSystem
 * for this type. Subscribing here is therefore the same as subscribing to that channel directly.
 */
using System;

namespace Utils.CustomEvents
{
	public struct PlayerDataHasAppliedFromServerEvent
	{
		public static event Action<PlayerDataHasAppliedFromServerEvent> EventHappened
		{
			add { GlobalEventSystem.GlobalEventSystem<PlayerDataHasAppliedFromServerEvent>.EventHappened += value; }
			remove { GlobalEventSystem.GlobalEventSystem<PlayerDataHasAppliedFromServerEvent>.EventHappened -= value; }
		}
	}
}
