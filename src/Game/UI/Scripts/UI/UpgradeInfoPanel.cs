/*
 * Fills five stat bars that compare a car's current specs with its specs after an upgrade. Set and
 * UpdateSpecs store the target specs and call UpdateInfo. UpdateInfo finds the car selection on
 * first use and reads the current specs for the visible car. Each bar gets the global range from
 * GlobalParams, the current value, and the difference to the target specs as its delta. When isMax
 * is set, every delta is zero.
 */
using DB;
using DB.Globals;
using DB.Meta;
using DynamicModels;
using DynamicModels.Details;
using UI.SmallComponents;
using UnityEngine;

public class UpgradeInfoPanel : MonoBehaviour
{
	public CarStateProgressBar ratingBar;
	public CarStateProgressBar speedBar;
	public CarStateProgressBar accelerationBar;
	public CarStateProgressBar powerBar;
	public CarStateProgressBar handlingBar;
	private CarSelection m_carSelection;
	private UpgradeMetaMivatro m_upgrade;
	private CarSpecs m_currSpecs;
	private CarSpecs m_newSpecs;
	private bool m_isMax;

	public void UpdateSpecs(CarSpecs newSpecs)
	{
		m_newSpecs = newSpecs;
		UpdateInfo();
	}

	public void Set(UpgradeMetaMivatro upgrade, CarSpecs newSpecs, bool isMax)
	{
		m_upgrade = upgrade;
		m_newSpecs = newSpecs;
		m_isMax = isMax;
		UpdateInfo();
	}

	private void UpdateInfo()
	{
		m_carSelection = m_carSelection ?? DynamicModelManager.Get<CarSelection>();
		GlobalParams.CarParams car = GlobalParams.instance.car;
		PlayerCar visibleCar = m_carSelection.visibleCar;
		// With no visible car, a warning is logged and every bar keeps its previous state.
		if (visibleCar == null)
		{
			Debug.LogWarning("UpgradeInfoPanel -> UpdateInfo: car is NULL! ");
			return;
		}
		int currentCarId;
		int? num = m_carSelection.currentCarId;
		// A missing car id becomes -1. That skips the rating bar, while the other bars still use
		// the visible car's specs.
		currentCarId = (num.HasValue ? num.Value : -1);
		m_currSpecs = UpgradeService.instance.GetCarSpecs(visibleCar, currentCarId);
		if (m_upgrade != null && currentCarId != -1)
		{
			int rating = m_currSpecs.rating;
			// For example, a current rating of 300 and a new one of 320 give a delta of +20 on a
			// bar from 0 to the car's maximum rating.
			float addValue = m_isMax ? 0f : ((float)m_newSpecs.rating - (float)rating);
			int maxCarRating = UpgradeService.instance.GetMaxCarRating(currentCarId);
			ratingBar.Set(0f, maxCarRating, rating, addValue);
		}
		float topSpeed = m_currSpecs.topSpeed;
		float maxTopSpeed = car.maxTopSpeed;
		float minTopSpeed = car.minTopSpeed;
		float addValue2 = m_isMax ? 0f : (m_newSpecs.topSpeed - m_currSpecs.topSpeed);
		bool isMph = UserSettings.isSpeedMph;
		// The value, both bounds and the delta are converted to mph when the user setting asks for
		// it, then rounded. With an empty format the bar shows whole numbers.
		float value = Mathf.Round(GenericMathUtils.ConvertToMphIfNeeded(topSpeed, isMph));
		float minValue = Mathf.Round(GenericMathUtils.ConvertToMphIfNeeded(minTopSpeed, isMph));
		float maxValue = Mathf.Round(GenericMathUtils.ConvertToMphIfNeeded(maxTopSpeed, isMph));
		float addValue3 = Mathf.Round(GenericMathUtils.ConvertToMphIfNeeded(addValue2, isMph));
		speedBar.unitsTag = ((!isMph) ? "#ui_setSpeedUnitKMH" : "#ui_setSpeedUnitMPH");
		speedBar.formatType = string.Empty;
		speedBar.Set(minValue, maxValue, value, addValue3);
		float value2 = Mathf.Round(m_currSpecs.horsePower);
		float minValue2 = Mathf.Round(car.minHorsePower);
		float maxValue2 = Mathf.Round(car.maxHorsePower);
		float addValue4 = m_isMax ? 0f : Mathf.Round(m_newSpecs.horsePower - m_currSpecs.horsePower);
		powerBar.formatType = string.Empty;
		powerBar.Set(minValue2, maxValue2, value2, addValue4);
		float accel = m_currSpecs.accel100;
		float maxZeroToHundred = car.maxZeroToHundred;
		float minZeroToHundred = car.minZeroToHundred;
		float addValue5 = (!m_isMax) ? (m_newSpecs.accel100 - m_currSpecs.accel100) : 0f;
		accelerationBar.formatType = ".##";
		// The range is passed reversed, with maxZeroToHundred as the bar's min and
		// minZeroToHundred as its max.
		accelerationBar.Set(maxZeroToHundred, minZeroToHundred, accel, addValue5);
		float sideAccel = m_currSpecs.sideAccel;
		float maxSideAccel = car.maxSideAccel;
		float addValue6 = (!m_isMax) ? (m_newSpecs.sideAccel - m_currSpecs.sideAccel) : 0f;
		handlingBar.formatType = ".###";
		handlingBar.Set(car.minSideAccel, maxSideAccel, sideAccel, addValue6);
	}
}
