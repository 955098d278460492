/*
 * Holds one race's results as plain settable values: time, finish rank, rewards, overtake, drift,
 * VIP and bonus figures, checkpoint counts and flags. The static current field is the shared slot
 * through which other code reaches one summary. The class computes nothing and checks no values,
 * so every total must be set by its callers.
 */
namespace DynamicModels.Data {
	using System.Collections.Generic;
	using UnityEngine;
	using Utils.CustomEvents;

	/// <summary>
	/// Статистика гонки. Заполняется во время гонки, потом выводится игроку
	/// </summary>
	public class RaceSummary {
		#region Fields
		/// <summary>
		/// Null until some caller assigns it; nothing in this class creates or clears it.
		/// </summary>
		public static RaceSummary current;
		#endregion

		#region Properties
		public float timeSpent { get; set; } // saveState

		public int finishRank { get; set; } // saveState
		public int totalCoinsReward { get; set; } // saveState
		public int goldReward { get; set; }

		public int experienceReward { get; set; }

		public List<InventoryItem> inventoryItems { get; set; } // saveState
		public int totalVIPScoreReward { get; set; }

		public int overtakesX2Count { get; set; }
		public int overtakesX2Value { get; set; }

		public int overtakesCount { get; set; } // saveState
		public int overtakesValue { get; set; }

		public int driftBonusSeconds { get; set; }
		public int driftBonusValue { get; set; }

		public int driftVIPBonusScore { get; set; }
		public int driftVIPBonusTargetSeconds;
		public VIPService.SpecRaceWinReward specRaceWinVIPBonus { get; set; }

		public int vipScore { get; set; }

		public int raceBonusValue { get; set; }

		public int cleanBonusValue { get; set; }

		public int nitroBonusValue { get; set; }

		public int racePointsValue { get; set; }

		public bool isCompletionSuccessful;

		/// <summary>
		/// Nullable, so null means no stage id was recorded, which is distinct from stage 0.
		/// </summary>
		public int? stageId; // saveState Для пропуска ввставки тюнинга()
		
		public int vipAdditionalCashBonus { get; set; }
		public float maxSpeedKph { get; set; }

		public int racePointsGathered { get; set; }
		public int checkpointsReachedCount { get; set; }
		public int checkpointsReachedValue { get; set; }

		public bool usedBoosters;

		public bool forceExit;

		#endregion
	}
}
