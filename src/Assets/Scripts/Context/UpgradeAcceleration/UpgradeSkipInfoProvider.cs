/*
 * Adapts UpgradeService to the skip interface for one fixed car, upgrade type and level,
 * forwarding timer, cost and skip calls with those values.
 */
using DB.Meta;
using UnityEngine;

namespace UI.Skips.Impl
{
	public class UpgradeSkipInfoProvider : ISkipInfoProvider
	{
		private UpgradeName m_upgradeType;
		private int m_upgradeLevel;

		private int m_carId;

		private UpgradeService m_carUpgradeService;

		public UpgradeSkipInfoProvider(UpgradeService upgradeService, int carId, UpgradeName upgradeType, int upgradeLevel)
		{
			m_carUpgradeService = upgradeService;

			m_carId = carId;
			m_upgradeType = upgradeType;
			m_upgradeLevel = upgradeLevel;
		}

		public string SkipWithAdCaptionLocKey => "#ui_upgrades_process_skip_with_ad";
		public string SkipWithAdDescriptionLocKey => "#ui_upgrades_process_skip_with_ad_desc";

		public float GetSkipTimerValue()
		{
			return m_carUpgradeService.GetSetupTimer(m_carId, m_upgradeType, m_upgradeLevel);		
		}

		public int CalculateSkipCost()
		{
			return m_carUpgradeService.GetSkipCost(m_carId, m_upgradeType, m_upgradeLevel);
		}

		public int GetAdSkipTimeInMinutes()
		{
			// Whole minutes, rounded down from the global ad skip seconds: 90 s gives 1 and 59 s
			// gives 0.
			return Mathf.FloorToInt(DB.Globals.GlobalParams.instance.ads.upgradeSkipTimeSec / 60f);
		}

		public void ProcessAdShow()
		{
			m_carUpgradeService.SkipTimeForUpgradeWithAD(m_carId, m_upgradeType, m_upgradeLevel);
		}

		/// <summary>
		/// The given cost is subtracted first, then all remaining time on this upgrade is skipped.
		/// </summary>
		public void ProcessSkipWithGold(int goldCost, MoneyManager moneyMgr)
		{
			moneyMgr.SubGold(goldCost);
			m_carUpgradeService.SkipAllTimeForUpgradeInProcess(m_carId, m_upgradeType, m_upgradeLevel);
		}
	}
}
