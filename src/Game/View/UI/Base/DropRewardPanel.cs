/*
 * Shows a drop reward as badges for coins, gold, experience and VIP score, plus an optional item
 * list, and fades the panel in over half a second. A badge is shown only when its amount is
 * positive, and the optional caption follows the experience badge. The DropReward overload prefers
 * the special-race VIP score when there is one, then forwards to the value overload. A null reward
 * leaves the panel unchanged.
 */
using DB.Meta;
using DB.Meta.SmallSerializables;
using DG.Tweening;
using TMPro;
using UnityEngine;

public class DropRewardPanel : MonoBehaviour
{
	[Header("Rewards")]
	public TextBadge        rewardCoinsBadge;
	public TextBadge        rewardGoldBadge;
	public TextBadge        rewardExperienceBadge;
	public TextBadge        rewardVIPScoresBadge;
	public TextMeshProUGUI  rewardOptionalCaption;
	
	[Header("Gacha")]
	public ItemsViewer      itemsViewer;

	private CanvasGroup     m_canvasGroup;
	
	private void Awake()
	{
		m_canvasGroup = this.GetOrAddComponent<CanvasGroup>();
	}
	
	public void Link(ContextOwner owner, DropReward reward, RaceType raceType)
	{
		if (reward != null)
		{
			int vipScores = reward.specialRaceVIPReward != null ? reward.specialRaceVIPReward.vipScore : reward.vipScore;
			
			Link(owner, reward.actualCoins, reward.actualGold, reward.actualExperience, reward.GetInventoryItems(true), vipScores);
		}
	}
	
	public void Link(ContextOwner owner, int coins, int gold, int experience, System.Collections.Generic.List<InventoryItem> inventoryItems, int vipScore)
	{
		// Killing any running fade and resetting alpha to 0 lets repeated Link calls restart the
		// fade from transparent.
		DOTween.Kill(m_canvasGroup, false);
		m_canvasGroup.alpha = 0f;
		
		bool showCoins = coins      > 0;
		bool showGold = gold        > 0;
		bool showExp = experience   > 0;
		bool showVIP = vipScore     > 0;
		
		rewardCoinsBadge.Set(coins.FormatCash(), true);
		rewardGoldBadge.Set(gold.FormatCash(), true);
		rewardExperienceBadge.Set(experience.FormatExp(), true);
		rewardVIPScoresBadge.Set(vipScore.FormatVIPScores(), false);

		rewardCoinsBadge.SetActive(showCoins);
		rewardGoldBadge.SetActive(showGold);
		rewardExperienceBadge.SetActive(showExp);
		rewardVIPScoresBadge.SetActive(showVIP);
		
		if (rewardOptionalCaption != null)
		{
			rewardOptionalCaption.gameObject.SetActive(showExp);
		}
		
		if (itemsViewer != null)
		{
			itemsViewer.Link(owner, inventoryItems);
		}
		
		// SetUpdate(true) runs the fade on unscaled time, so it still plays when Time.timeScale is
		// 0.
		m_canvasGroup.DOFade(1f, 0.5f).SetUpdate(true);
	}
}
