/*
 * Event payload naming the state type whose view is ready.
 */
using System;

namespace Utils.CustomEvents
{
	public struct GameStateViewReadyEvent
	{
		public Type stateType;
	}
}
