/*
 * Serializable pairing of a stage type with a car rule: class acceptance, a hardcoded car id and a
 * total upgrade level.
 */
using System;
using DB.Data.RaceTrack;
using DB.Enums;
using ZalviRel;
using UnityEngine;

namespace DB.Meta.SmallSerializables
{
	[Serializable]
	[CustomType]
	public class StageAndCarData
	{
		public StageType stageType;
		public DB.Enums.CarClassAcceptance carClassAcceptance;
		public int hardcodedCarId;

        public TotalUpgradeLevel carTotalUpgradeLevel;

        /// <summary>
        /// Ignores carTotalUpgradeLevel, and a null other throws. object.Equals is not overridden,
        /// so collections still compare these by reference.
        /// </summary>
        public bool Equals(StageAndCarData other)
		{
            return stageType == other.stageType && carClassAcceptance == other.carClassAcceptance && hardcodedCarId == other.hardcodedCarId;
		}
    }
}
