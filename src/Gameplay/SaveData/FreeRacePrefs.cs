using System;
using DB.Meta.SmallSerializables;

/// <summary>
/// Директоря для хранения информации о "вечной" гонке
/// </summary>
[Serializable]
public class FreeRacePrefs {
	public int order;
	public bool isPurchased;
	/// <summary>
	/// Highest checkpoint number already rewarded. 0 means none, and numbers start at 1.
	/// </summary>
	public int lastRewardedCheckpoint;

	public void Init(int order) {
		this.order = order;
	}
}
