/*
 * Shows the timer and skip options for one running upgrade: a gold price, an ad-based skip and a
 * VIP bonus text. OnEnable resolves the services, creates a throttle for gold price refreshes, and
 * subscribes to gold, VIP and upgrade timer events; OnDisable unsubscribes. Link builds the skip
 * info provider for one car upgrade and draws once right away. Until Link runs, timer ticks are
 * ignored because the provider is null.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Ads;
using UI.Skips.Impl;
using Utils.Timers;
using DB.Meta;
using Utils.CustomEvents;

namespace UI.SmallComponents
{
public class UpgradeSkipPanel : MonoBehaviour
{
   
	public TextMeshProUGUI timer;
	public TextMeshProUGUI vipBonusText;

	[Header("Gold")]
	public TextMeshProUGUI skipGoldCost;

	[Header("Ads")]
	public Button skipWithAdButton;
	public TextMeshProUGUI skipWithAdCaption;

    private AdsManager m_ads;
    private MoneyManager m_moneyManager;
    private VIPService m_vipService;
    private UpgradeService m_carUpgradeService;

    /// <summary>
    /// Limits how often the gold skip cost is recomputed. It is created again on each enable, with
    /// the period taken from the global ad settings.
    /// </summary>
    private RareUpdate m_goldSkipUpdate;

    private ISkipInfoProvider m_skip;
    private ContextOwner m_owner;

    void OnEnable()
    {
        // Resolved only while still null, so later enables keep the instances resolved the first
        // time.
        m_ads = m_ads ?? DI.DependencyInjector.Resolve<AdsManager>();
        m_moneyManager = m_moneyManager ?? DI.DependencyInjector.Resolve<MoneyManager>();
        m_vipService = m_vipService ?? DI.DependencyInjector.Resolve<VIPService>();
        m_carUpgradeService = m_carUpgradeService ?? DI.DependencyInjector.Resolve<UpgradeService>();

        m_goldSkipUpdate = new RareUpdate(DB.Globals.GlobalParams.instance.ads.goldSkipUpdatePeriod);

        m_moneyManager.OnGoldChanged += OnGoldChanged;
        m_vipService.VIPLevelChangedEvent += OnVIPChanged;
        m_carUpgradeService.UpgradeTimerChangeEvent += TickUpdate;
    }

    private void OnDisable()
    {
        m_moneyManager.OnGoldChanged -= OnGoldChanged;
        m_vipService.VIPLevelChangedEvent -= OnVIPChanged;
        m_carUpgradeService.UpgradeTimerChangeEvent -= TickUpdate;
    }

    private void TickUpdate(float dt)
    {
        if (m_skip != null)
        {
            UpdateSubviews(dt);
            UpgradeButton.UpdateVIPBonusText(vipBonusText);
        }
    }

    private void OnGoldChanged(int gold)
    {
        // Gold changes reset the price throttle, and VIP level changes do the same below.
        m_goldSkipUpdate.Reset(-1);
    }

    private void OnVIPChanged(VIPLevelsMetaMivatro newLevel, VIPLevelsMetaMivatro oldLevel)
    {
        m_goldSkipUpdate.Reset(-1);
    }

    protected void UpdateSubviews(float dt)
    {
		UIUtils.SetTimerText(timer, m_skip.GetSkipTimerValue());

        // A dt of zero, as passed by Link, computes the cost no matter what the throttle says.
        if (dt == 0 || m_goldSkipUpdate.IsReady(dt))
		{
			int cost = m_skip.CalculateSkipCost();
			skipGoldCost.text = cost.FormatCash();
		}

		int adSkipTime = m_skip.GetAdSkipTimeInMinutes();
		UIUtils.SetTextLocTagFormat(skipWithAdCaption, m_skip.SkipWithAdCaptionLocKey, adSkipTime);

		// The ad button is optional. When present, it is enabled and its texts coloured only while
		// a rewarded video is ready.
		if (skipWithAdButton != null)
        {
            bool available = m_ads.IsRewardedVideoAdReady();
			skipWithAdButton.interactable = available;
			HighlightTexts(skipWithAdButton, available);
        }
	}

    private static void HighlightTexts(Button btn, bool enabled)
	{
		var texts = btn.GetComponentsInChildren<TextMeshProUGUI>();
        foreach(var txt in texts)
        {
			UIUtils.SetInteractibleColor(txt, enabled);
        }
	}
	
	public void Link(ContextOwner owner, int carId, UpgradeName upgradeType, int upgradeLevel)
	{
        m_owner = owner;
		m_skip = new UpgradeSkipInfoProvider(m_carUpgradeService, carId, upgradeType, upgradeLevel);

		// Draws once with dt 0 so the gold cost is filled in before the first timer tick.
		TickUpdate(0);
		GlobalEventSystem.GlobalEventSystem<ShowingSomeCostEvent>.Raise(new ShowingSomeCostEvent()
        {
            storeItemType = StoreItemType.Hard,
			costValue = m_skip.CalculateSkipCost(),
			availableForSale = true
        });
	}

    public void OnSkipWithADButton()
    {
		m_skip.ProcessAdShow();
    }
    
	public void ShowShop()
    {
        UIShopContext.Show(m_owner, StoreItemType.Hard, UIShopContext.ShopEnteredReasonType.UpgradeSkipDelivery);
    }
    
    public void OnSkipWithGoldButton()
    {
        // Ignored before Link. With enough gold, the skip is paid and any no-free-mechanics panel
        // is removed from the owner; otherwise the hard-currency shop opens.
        if(m_skip != null)
        {
            int cost = m_skip.CalculateSkipCost();
            if(m_moneyManager.totalGold >= cost)
            {
                m_skip.ProcessSkipWithGold(cost, m_moneyManager);
                m_owner.UnsafeRemove<UINoFreeMechanicsPanelContext>();
            }
            else
            {
                ShowShop();
            }
		}
    }
}
}
