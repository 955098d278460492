/*
 * Looks up a car preset by exact name among all CarPresetsMetaMivatro records, returning null for
 * an empty name or a missing model.
 */
using UnityEngine;

using DB.Meta;
public static class CarPresetsUtils
{
	public static CarPresetsMetaMivatro GetPresets(string presetName, DB.BaseModel baseModel)
	{
		if (presetName.IsNullOrEmtpy() || baseModel == null)
			return null;

		var presetsArray = baseModel.QueryAll<CarPresetsMetaMivatro>();
		var preset = presetsArray.Find((item) => item.name == presetName);
		return preset;
	}
}
