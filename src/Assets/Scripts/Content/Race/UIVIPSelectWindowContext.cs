/*
 * A window that presents one VIP level: its bonuses, the current VIP score, and three ways to buy
 * it, which are 30 days for score, 30 days for real money, or permanently for real money. Show
 * pushes or reactivates the context and then calls Link. Link fills the fixed bonus texts, loads
 * the three delivery records and refreshes the parts that change. While the window is active,
 * changes to VIP score, level and duration redraw the score and the panels, and a
 * purchases-available event also reloads the store prices. A successful purchase closes the window
 * and opens the VIP get window.
 */
using DB;
using DB.Enums;
using DB.Meta;
using DI;
using GlobalEventSystem;
using TMPro;
using UI;
using UI.SmallComponents;
using Unity.Linq;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Utils.CustomEvents;

public class UIVIPSelectWindowContext : BaseContext
{
	public UnityEngine.UI.Image icon;
	public Sprite[] iconSprites;

	[Space]
	public TextMeshProUGUI vipLevelName;
	public TextMeshProUGUI vipCurScore;

	[Space]
	public TextMeshProUGUI mechBonus;
	public TextMeshProUGUI upgradeBonus;
	public TextMeshProUGUI fuelBonus;
	public TextMeshProUGUI casheBonus;
	public TextMeshProUGUI boostBonus;

	[Space]
	public Button vip30RealButton;
	public Button vipPermRealButton;

	[Space]
	public GameObject buyPanel;
	public GameObject alredyHavePanel;

	public TextMeshProUGUI vip30ScorePrice;

	public TextMeshProUGUI vip30RealPrice;
	public TextMeshProUGUI vipPermRealPrice;

	[Space]
	public float disableAlpha = 0.5f;
	public Color notEnoughPriceColor = Color.red;
	/// <summary>
	/// Tint for both real-money buttons while the store does not report itself ready.
	/// </summary>
	public Color disabledShopColor;
	/// <summary>
	/// Taken from the score price label in Awake, so an affordable price can go back to its normal
	/// color.
	/// </summary>
	private Color m_goodPriceColor;

	private const int PERMANENT_INDEX = 3;

	private VIPDeliveryMetaMivatro m_vip30ScoreDelivery;
	private VIPDeliveryMetaMivatro m_vip30RealDelivery;
	private VIPDeliveryMetaMivatro m_vipPermRealDelivery;
	private VIPLevelsMetaMivatro m_selectedVipLevel;

	/// <summary>
	/// Filled in by the MakeDependenciesInjected call in Awake.
	/// </summary>
	[Dependency]
	protected VIPService m_vipService;

	private void Awake()
	{
		DependencyInjector.MakeDependenciesInjected(this);

		m_goodPriceColor = vip30ScorePrice.color;
	}

	public override BackButtonDisplayMode backButtonDisplayMode { get { return BackButtonDisplayMode.Show; } }

	public static void Show(ContextOwner owner, VIPLevelsMetaMivatro vipLevel)
	{
		var ctx = owner.PushOrActivatFromStack<UIVIPSelectWindowContext>();
		ctx.Link(vipLevel);
	}

	public override void OnActivate()
	{
		base.OnActivate();

		m_vipService.VIPScoreChangedEvent += OnScoreChanged;
		m_vipService.VIPLevelChangedEvent += OnVIPLevelChanged;
		m_vipService.VIPDurationChangedEvent += OnVIPDurationUpdate;
		GlobalEventSystem<PurchasesNowAvailable>.EventHappened += OnPurchasesAvaliable;

		// No level may be linked on the first activation; in that case Link does the refresh
		// itself.
		if(m_selectedVipLevel != null)
			UpdateAll();
	}

	public override void OnDeactivate()
	{
		m_vipService.VIPScoreChangedEvent -= OnScoreChanged;
		m_vipService.VIPLevelChangedEvent -= OnVIPLevelChanged;
		m_vipService.VIPDurationChangedEvent -= OnVIPDurationUpdate;
		GlobalEventSystem<PurchasesNowAvailable>.EventHappened -= OnPurchasesAvaliable;
	}

	private void Link(VIPLevelsMetaMivatro vipLevel)
	{
		m_selectedVipLevel = vipLevel;

		// Sprites are indexed by level id minus one, so level 1 uses element 0; an id beyond the
		// array length throws here.
		icon.sprite = iconSprites[vipLevel.id - 1];
		vipLevelName.text = UIVIPInfoWindowContext.GetVIPLevelNameVIP(vipLevel);

		mechBonus.SetTextWithContentSizeFitter(vipLevel.maxMechanics.ToString());
		upgradeBonus.SetTextWithContentSizeFitter(string.Format("{0}%", vipLevel.upgradeDeliveryBoost));
		fuelBonus.SetTextWithContentSizeFitter(string.Format("{0}%", vipLevel.fuelRestoreBoost));
		casheBonus.SetTextWithContentSizeFitter(string.Format("{0}%", vipLevel.softIncomeBoost));
		boostBonus.SetTextWithContentSizeFitter(string.Format("{0}", vipLevel.maxFreeBoosters));

		// Loads the three delivery records that TryBuyForScore and TryBuyForReal read later; they
		// stay null until this runs.
		UpdatePrices();

		UpdateAll();
	}

	private void OnScoreChanged(int score)
	{
		UpdateAll();
	}

	private void OnVIPLevelChanged(VIPLevelsMetaMivatro arg1, VIPLevelsMetaMivatro arg2)
	{
		UpdateAll();
	}

	private void OnVIPDurationUpdate(long newDuration)
	{
		UpdateAll();
	}

	/// <summary>
	/// Store prices can change once purchases become available, so the real-money labels are
	/// rebuilt before the refresh.
	/// </summary>
	private void OnPurchasesAvaliable(PurchasesNowAvailable ev)
	{
		UpdatePrices();
		UpdateAll();
	}

	private void UpdateAll()
	{
		vipCurScore.SetTextWithContentSizeFitter(m_vipService.vipScore.ToString());
		UpdateButtons();
	}

	private void SetScorePrice(TextMeshProUGUI priceText, int price, int userHave)
	{
		priceText.SetTextWithContentSizeFitter(price.ToString());
		// A price equal to the score the user has counts as affordable; for example, price 100
		// with 100 score keeps the normal color.
		priceText.color = price <= userHave ? m_goodPriceColor : notEnoughPriceColor;
	}

	private void UpdatePrices()
	{
		m_vip30ScoreDelivery = VIPService.GetVIPDeliveryFromDB(m_selectedVipLevel.delivery30scoreId);
		SetScorePrice(vip30ScorePrice, m_vip30ScoreDelivery.price, m_vipService.vipScore);

		m_vip30RealDelivery = VIPService.GetVIPDeliveryFromDB(m_selectedVipLevel.delivery30realId);
		SetRealPrice(m_vip30RealDelivery, vip30RealPrice);

		m_vipPermRealDelivery = VIPService.GetVIPDeliveryFromDB(m_selectedVipLevel.deliveryPermRealId);
		SetRealPrice(m_vipPermRealDelivery, vipPermRealPrice);
	}

	private void SetRealPrice(VIPDeliveryMetaMivatro delivery, TextMeshProUGUI priceText)
	{
		// Stays empty when the store item is missing or has no localized price, and the label is
		// then hidden instead of left blank.
		string priceStr = string.Empty;

		StoreItemMetaMivatro storeItem = PurchaseService.instance.FindStoreItem(delivery.shopItemId, StoreItemType.VIP);
		if (storeItem != null) {
			priceStr = PurchaseService.instance.GetLocalizedPriceString(storeItem.storeItemId);
		}

		bool isOkPrice = !string.IsNullOrEmpty(priceStr);

		if(isOkPrice) {
			priceText.text = priceStr;
			UIUtils.SetActive(priceText, true);
		} else {
			UIUtils.SetActive(priceText, false);
		}
	}

	private void UpdateButtons()
	{
		// Levels at or below the highest permanent level the player owns show the already-have
		// panel, and higher levels show the buy panel. For example, with permanent level 2, level
		// 2 shows already-have and level 3 shows buy.
		int lastPermanentLevel = m_vipService.GetLastPermanentLevel();
		UIUtils.SetActive(buyPanel, m_selectedVipLevel.id > lastPermanentLevel);
		UIUtils.SetActive(alredyHavePanel, m_selectedVipLevel.id <= lastPermanentLevel);

		// The real-money buttons are only tinted, not disabled; TryBuyForReal checks the shop
		// again through CheckShopOrShowError.
		Color imageColor = PurchaseService.instance.IsStoreOk() ? Color.white : disabledShopColor;
		vip30RealButton.image.color = imageColor;
		vipPermRealButton.image.color = imageColor;
	}

	private void SetButtonAvaliability(Button btn, bool flag)
	{
		btn.interactable = flag;
		CanvasGroup cg = btn.GetComponentInChildren<CanvasGroup>();
		if (cg != null)
			cg.alpha = flag ? 1.0f : disableAlpha;
	}

	private void PingNoScoresEffect()
	{
		VIPService.PlayNoVIPScoreEffect(vipCurScore.rectTransform);
	}

	public void TryBuyForScore()
	{
		// When the score is short, the no-score effect plays on the score label and nothing is
		// bought.
		if (m_vip30ScoreDelivery.price > m_vipService.vipScore)
		{
			PingNoScoresEffect();
			return;
		}

		// These are read from the delivery before BuyVIPLevelForScore runs, and then passed to the
		// success window.
		int curDuration = m_vip30ScoreDelivery.durationDays;
		int curPrice = m_vip30ScoreDelivery.price;

		if (m_vipService.BuyVIPLevelForScore(m_selectedVipLevel, m_vip30ScoreDelivery))
		{
			OnSuccessBuy(VIPReasonForAdding.BuyForScores, curDuration, curPrice);
		}
	}

	public void TryBuyForReal(bool needPermanent)
	{
		// Stops here when CheckShopOrShowError returns false.
		if(!UIShopContext.CheckShopOrShowError(owner)) return;

		VIPDeliveryMetaMivatro delivery = needPermanent ? m_vipPermRealDelivery : m_vip30RealDelivery;
		var storeItem = GetStoreItem(delivery);

		// The callback passes a score price of 0 because this purchase is paid in real money.
		ShopManager.Buy(storeItem, si => OnSuccessBuy(VIPReasonForAdding.BuyForReal, delivery.durationDays, 0));
	}

	private void OnSuccessBuy(VIPReasonForAdding reason, int duration, int vipScoresPrice)
	{
		// This window goes back first; the get window then opens on the same owner with
		// RaceType.Race.
		Back();
		UIVIPGetWindowContext.Show(owner, m_selectedVipLevel, reason, duration, vipScoresPrice, RaceType.Race);
	}

	private StoreItemMetaMivatro GetStoreItem(VIPDeliveryMetaMivatro delivery)
	{
		return PurchaseService.instance.FindStoreItem(delivery.shopItemId, StoreItemType.VIP);
	}
}
