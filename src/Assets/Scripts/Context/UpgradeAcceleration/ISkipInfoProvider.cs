/*
 * Supplies timer, cost, localization keys and handlers for skipping a wait with an ad or gold.
 */
namespace UI.Skips.Impl
{
	public interface ISkipInfoProvider
	{
		string SkipWithAdCaptionLocKey { get; }
		string SkipWithAdDescriptionLocKey { get; }

		float GetSkipTimerValue();
		int CalculateSkipCost();
		int GetAdSkipTimeInMinutes();
		void ProcessAdShow();
		void ProcessSkipWithGold(int goldCost, MoneyManager moneyMgr);
	}
}
