/*
 * Serializable upgrade preset holding one integer for each upgradeable part, from turbo and ECU to
 * dampers and anti-roll.
 */
using System;
using ZalviRel;
using UnityEngine;

namespace DB.Meta.SmallSerializables
{
	[Serializable]
	[CustomType]
	public class UpgradePresetsData
	{
		public int turbo;
		public int ecu;
		public int pistonBlock;
		public int exhaust;
		public int crankshaft;
		public int clutch;
		public int differential;
		public int gearbox;
		public int dampers;
		public int antiRoll;
    }
}
