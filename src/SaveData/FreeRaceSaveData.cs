/*
 * Keeps per-order free race preferences and purchase flags, plus a ghost toggle that starts on;
 * changes raise DataInvalidatedEvent.
 */
using System;
using System.Collections.Generic;

namespace SaveData
{
	[Serializable]
	public class FreeRaceSaveData : ISaveData
	{

		#region Serialized fields

		public Dictionary<int, FreeRacePrefs> savedData = new Dictionary<int, FreeRacePrefs>();
		public bool showGhost = true;

		#endregion

		#region ISaveData

		public event Action<ISaveData> DataInvalidatedEvent;

		#endregion

		#region Public API

		public bool IsPurchased(int order)
		{
			return GetOrCreatePrefs(order).isPurchased;
		}

		public FreeRacePrefs GetPrefs(int order)
		{
			return GetOrCreatePrefs(order);
		}

		public void SetPrefs(FreeRacePrefs prefs)
		{
			if (prefs != null)
			{
				// Null is ignored; otherwise any entry under prefs.order is replaced.
				savedData[prefs.order] = prefs;
				Save();
			}
		}

		public void SetPurchased(int order, bool isPurchased)
		{
			var prefs = GetOrCreatePrefs(order);
			if (prefs.isPurchased != isPurchased)
			{
				prefs.isPurchased = isPurchased;
				Save();
			}
		}

		#endregion


		/// <summary>
		/// Adds an empty entry for an unknown order without saving and calls Init(order) on every
		/// lookup, so even IsPurchased can grow the map.
		/// </summary>
		private FreeRacePrefs GetOrCreatePrefs(int order)
		{
			FreeRacePrefs prefs;
			if (!savedData.TryGetValue(order, out prefs))
			{
				prefs = new FreeRacePrefs();
				savedData[order] = prefs;
			}
			prefs.Init(order);
			return prefs;
		}

		public void Save()
		{
			DataInvalidatedEvent?.Invoke(this);
		}
	}
}
