/*
 * Wraps one free race's metadata together with the player's progress. progressValue is the number
 * of the highest rewarded checkpoint, and UpdateStats turns it into a ratio plus current and next
 * distances in kilometres, formatted as one-decimal strings. The constructor numbers the metadata
 * checkpoints from 1 in place, and the number-based lookups here and in FreeRaceManager rely on
 * that. Progress arrives through TryRestoreFrom from saved prefs or through TrySetProgressValue
 * after a race, and both recompute the stats.
 */
using DB.Globals;
using DB.Meta;
using DB.Meta.SmallSerializables;
using System.Collections.Generic;
using UI;
using UI.Windows.Lootboxes;
using UnityEngine;
using Log = ZalreVo.Log;
using UIConstants = UI.Constants;

public class FreeRaceInfo {
	#region Variables
	public readonly int progressMax;
	readonly FreeRaceMetaMivatro m_raceMeta;
	#endregion


	#region Public properties
	public bool isNewRecord;
	public int order;
	public string stringId;
	public bool isPurchased;
	public int progressValue;
	public float progressRatio { get; private set; }
	public int finishDistance { get; private set; }
	public string finishDistanceAsString { get; private set; }
	public float currentDistance { get; private set; }
	public string currentDistanceAsString { get; private set; }
	public float nextDistance { get; private set; }
	public string nextDistanceAsString { get; private set; }

	public FreeRaceMetaMivatro raceMeta {
		get { return m_raceMeta; }
	}
	#endregion

	#region Public methods
	public FreeRaceInfo(FreeRaceMetaMivatro meta) {
		m_raceMeta = meta;
		order = m_raceMeta.order;
		stringId = m_raceMeta.stringId;
		progressMax = m_raceMeta.checkPoints.Count;
		List<CheckPointInfo> checkpoints = m_raceMeta.checkPoints;
		for (int i = 0; i < m_raceMeta.checkPoints.Count; i++) {
			CheckPointInfo cp = checkpoints[i];
			// This writes into the shared checkpoint objects, so every holder of the same metadata
			// list sees these numbers.
			cp.number = i + 1; // first item has a number 1
		}
		finishDistance = GetStageMeta().finishDistance;
		finishDistanceAsString = (finishDistance / 1000f).ToString("F1");
		UpdateStats();

	}

	public void ResetForRace() {
		isNewRecord = false;
	}

	public List<CheckPointInfo> GetCheckPoints() {
		return m_raceMeta.checkPoints;
	}

	public CheckPointInfo GetCurrentCheckPoint() {
		List<CheckPointInfo> checkpoints = GetCheckPoints();
		// Progress 0 still maps to the first checkpoint, and progress above the count maps to the
		// last; with 5 checkpoints, progress 3 gives index 2, the checkpoint numbered 3.
		return checkpoints[Mathf.Clamp(progressValue - 1, 0, checkpoints.Count - 1)];
	}

	public CheckPointInfo GetNextOrLastCheckPoint() {
		List<CheckPointInfo> checkpoints = GetCheckPoints();
		// This is the first checkpoint whose number is above progressValue; when all are rewarded,
		// it falls back to the last one.
		CheckPointInfo checkpoint = checkpoints.Find((item)=> { return !IsCheckpointRewarded(item.number); });
		return checkpoint ?? checkpoints.Last();
	}

	public bool IsCheckpointRewarded(int value) {
		return value <= progressValue;
	}

	public CheckPointInfo GetCheckPoint(int number) {
		List<CheckPointInfo> checkpoints = GetCheckPoints();
		return checkpoints.Find((item) => { return item.number == number; });
	}

	public bool TrySetProgressValue(int value) {
		// Only strictly higher progress counts, so an equal or shorter run neither lowers progress
		// nor marks a record.
		if (value > progressValue) {
			progressValue = value;
			isNewRecord = true;
			UpdateStats();
			return true;
		}
		return false;
	}

	public void UpdateStats() {
		progressRatio = (float)progressValue / (float)progressMax;

		CheckPointInfo currentCheckPoint = GetCurrentCheckPoint();
		CheckPointInfo nextCheckPoint = GetNextOrLastCheckPoint();
		currentDistance = currentCheckPoint.distanceRatio * finishDistance;
		currentDistanceAsString = (currentDistance / 1000f).ToString("F1");

		// They coincide at progress 0 (both are the first checkpoint) and once every checkpoint is
		// rewarded (both are the last); in those cases the next distance just copies the current
		// one.
		if (currentCheckPoint != nextCheckPoint) {
			nextDistance = GetNextOrLastCheckPoint().distanceRatio * finishDistance;
			nextDistanceAsString = (nextDistance / 1000f).ToString("F1");
		} else {
			nextDistance = currentDistance;
			nextDistanceAsString = currentDistanceAsString;
		}
	}

	public StageMetaMivatro GetStageMeta() {
		return FreeRaceManager.GetStageMeta(order);
	}

	public void TryRestoreFrom(FreeRacePrefs prefs) {
		this.order = prefs.order;
		this.isPurchased = prefs.isPurchased;
		this.progressValue = prefs.lastRewardedCheckpoint;
		UpdateStats();
	}

	public bool IsLocked() {
		return !(m_raceMeta.costType == CostType.Free || isPurchased);
	}
	#endregion
}
