/*
 * Holds one queued event's saved type name plus generic int and string slots.
 */
using System;
using UnityEngine;

namespace SaveData
{
	[Serializable]
	public class GameEventSaveData
	{
		public string eventType;
		public int intData1;
		public int intData2;
		public string stringData1;
		public string stringData2;
	}
}
