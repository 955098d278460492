/*
 * Persisted list of queued notification events; ForceSave raises DataInvalidatedEvent through Call
 * so the save system stores it.
 */
using System;
using System.Collections.Generic;

namespace SaveData
{
	[Serializable]
	public class GameNotifySaveData : ISaveData
	{
		public List<GameEventSaveData> dataBlocks = new List<GameEventSaveData>();

		#region ISaveData Implement

		public event Action<ISaveData> DataInvalidatedEvent;

		public void ForceSave()
		{
			DataInvalidatedEvent.Call(this);
		}

		#endregion
	}
}
