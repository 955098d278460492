/*
 * Carries two save-data sets, the local one and the one from the server, each keyed by its
 * save-data type, so handlers can work on one type at a time. MigrateSaveData hands both values to
 * the action only when both sets hold that type. OnNullServerData hands over the local value only
 * when the server set lacks it.
 */
using System;
using System.Collections.Generic;
using SaveData;

namespace Utils.CustomEvents
{
	public struct PlayerDataWillBeUpdatedFromServerEvent
	{
		public Dictionary<Type, ISaveData> curData;

		public Dictionary<Type, ISaveData> newData;

		public PlayerDataWillBeUpdatedFromServerEvent(Dictionary<Type, ISaveData> oldKeyData, Dictionary<Type, ISaveData> newKeyData)
		{
			curData = oldKeyData;
			newData = newKeyData;
		}

		public void MigrateSaveData<TSaveData>(Action<TSaveData, TSaveData> saveAction) where TSaveData : ISaveData
		{
			ISaveData curValue;
			// If the type is absent, TryGetValue leaves the out value null, and the null checks
			// below then skip the action.
			curData.TryGetValue(typeof(TSaveData), out curValue);
			ISaveData newValue;
			newData.TryGetValue(typeof(TSaveData), out newValue);
			TSaveData current = (TSaveData)curValue;
			TSaveData server = (TSaveData)newValue;
			if (current != null && server != null)
			{
				saveAction.Call(current, server);
			}
		}

		public void OnNullServerData<TSaveData>(Action<TSaveData> localDataAction) where TSaveData : ISaveData
		{
			ISaveData curValue;
			curData.TryGetValue(typeof(TSaveData), out curValue);
			ISaveData newValue;
			newData.TryGetValue(typeof(TSaveData), out newValue);
			TSaveData current = (TSaveData)curValue;
			TSaveData server = (TSaveData)newValue;
			if (current != null && server == null)
			{
				localDataAction.Call(current);
			}
		}
	}
}
