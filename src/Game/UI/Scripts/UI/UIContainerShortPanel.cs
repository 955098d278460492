/*
 * Card for one container. Link fills in the name, description and icon from the container meta and
 * looks up its store item. UpdatePanel then refreshes the owned count, the timer and the buttons,
 * in that order, because the buttons read the count. A store item with a timeout makes the
 * container free-timed: while time is left, a coroutine redraws the countdown every
 * timerUpdatePeriod real seconds. When the time runs out, the coroutine stops and the buttons
 * refresh so Open can claim the container. Gold-priced items can be bought in batches through
 * OnPressBuy, and a failed gold purchase opens the hard-currency shop.
 */
using System.Collections;
using DB.Meta;
using TMPro;
using UI.MenuSurface;
using UI.SmallComponents;
using UnityEngine;
using UnityEngine.UI;

public class UIContainerShortPanel : MonoBehaviour
{
	public float timerUpdatePeriod = 1f;
	public Button openButton;
	public GameObject buyFakeButton;
	public GameObject openIcon;
	public GameObject closeIcon;
	public Image icon;
	public TextMeshProUGUI containerName;
	public TextMeshProUGUI timerHint;
	public TextMeshProUGUI timerText;
	public TextMeshProUGUI containerDesc;
	public TextMeshProUGUI containerCount;
	private UIContainersMenuContext m_parent;
	private Coroutine m_timerCoroutine;
	private int m_count;

	public ContainerMetaMivatro container { get; private set; }

	public StoreItemMetaMivatro storeItem { get; private set; }

	/// <summary>
	/// Owned containers get large negative weights. For example, id 5 gives 5 with count 0 but
	/// -9995 with count 2.
	/// </summary>
	public int sortWeight => container.id - 1000 * container.id * m_count;

	public void Link(UIContainersMenuContext parent, ContainerMetaMivatro container)
	{
		this.container = container;
		m_parent = parent;
		name = "Panel " + container.stringId;
		containerName.text = LocDB.Get(container.name);
		containerDesc.text = LocDB.Get(container.description);
		icon.sprite = InventoryItemIcons.GetSprite(container.stringId);
		storeItem = ContainerUtils.FindStoreItem(container);
		UpdatePanel();
	}

	public void UpdatePanel()
	{
		UpdateCounter();
		InitTimer();
		UpdateButtons();
	}

	private bool IsStoreContainer()
	{
		return storeItem != null;
	}

	private bool IsFreeTimedContainer()
	{
		return storeItem != null && storeItem.HasTimeout();
	}

	private void UpdateCounter()
	{
		m_count = Inventory.instance.GetCount(container.stringId);
		containerCount.text = "x" + m_count;
		UIUtils.SetActive(containerCount, m_count > 0);
	}

	public void UpdateButtons()
	{
		bool flag = m_parent.IsPanelOpened(this);
		// Once the free timeout is over, Open shows even with zero owned and Buy hides. Otherwise
		// Open needs at least one owned container. The fake Buy button needs none owned, a gold
		// price and a closed panel.
		if (IsFreeTimeOutOver())
		{
			UIUtils.SetActive(openButton, true);
			UIUtils.SetActive(buyFakeButton, false);
		}
		else
		{
			UIUtils.SetActive(openButton, m_count > 0);
			UIUtils.SetActive(buyFakeButton, m_count == 0 && IsCanBuy() && !flag);
		}
		UIUtils.SetActive(openIcon, !flag);
		UIUtils.SetActive(closeIcon, flag);
	}

	public bool IsCanBuy()
	{
		return storeItem != null && storeItem.costType == CostType.Gold;
	}

	private void InitTimer()
	{
		if (!IsFreeTimedContainer())
		{
			UIUtils.SetActive(timerHint, false);
			UIUtils.SetActive(timerText.transform.parent, false);
		}
		else
		{
			UIUtils.SetActive(timerHint, true);
			timerHint.text = LocDB.Get(storeItem.name);
			UpdateTimer();
		}
	}

	private void UpdateTimer()
	{
		int timerRemaining = GetTimerRemaining();
		bool timerIsActive = timerRemaining > 0;
		// UpdateTimerCoroutine returns true only when it has just stopped a running coroutine,
		// meaning the countdown ended, so the buttons refresh.
		bool flag = UpdateTimerCoroutine(timerIsActive);
		if (timerIsActive)
		{
			UIUtils.SetText(timerText, UIUtils.TimeToString(timerRemaining), true);
		}
		if (flag)
		{
			UpdateButtons();
		}
	}

	private void OnDisable()
	{
		// Clears the handle so a later UpdateTimer can start a new coroutine.
		UpdateTimerCoroutine(false);
	}

	private bool UpdateTimerCoroutine(bool needTimer)
	{
		UIUtils.SetActive(timerText.transform.parent, needTimer);
		// Acts only on a change of state: it starts a coroutine when one is needed and none runs,
		// and stops it when it is no longer needed. The timer's parent is shown or hidden on every
		// call.
		if ((m_timerCoroutine == null) == needTimer)
		{
			if (needTimer)
			{
				m_timerCoroutine = StartCoroutine(TimerUpdateCoroutine());
			}
			else
			{
				StopCoroutine(m_timerCoroutine);
				m_timerCoroutine = null;
				return true;
			}
		}
		return false;
	}

	private IEnumerator TimerUpdateCoroutine()
	{
		while (true)
		{
			// Realtime waiting ignores Time.timeScale. The first redraw comes one period after
			// UpdateTimer has already drawn the starting value.
			yield return new WaitForSecondsRealtime(timerUpdatePeriod);
			UpdateTimer();
		}
	}

	protected int GetTimerRemaining()
	{
		return storeItem.GetTimeoutLeft();
	}

	private bool IsFreeTimeOutOver()
	{
		return IsFreeTimedContainer() && GetTimerRemaining() == 0;
	}

	public void OnOpenButton()
	{
		if (IsFreeTimeOutOver())
		{
			// A free container is claimed through Buy with no callbacks, and the panel refreshes
			// before the container opens.
			ShopManager.Buy(storeItem, null, null, false);
			UpdatePanel();
		}
		ContainerUtils.OpenContainer(m_parent.owner, container);
	}

	public void OnPressBuy(int count)
	{
		if (IsCanBuy())
		{
			// The batch count is written onto the store item meta before Buy runs.
			storeItem.countToBuy = count;
			ShopManager.Buy(storeItem, OnBuySuccess, OnBuyForGoldFail, false);
		}
	}

	private void OnBuySuccess(StoreItemMetaMivatro storeItem)
	{
		UpdatePanel();
	}

	private void OnBuyForGoldFail(StoreItemMetaMivatro storeItem)
	{
		UIShopContext.Show(m_parent.owner, StoreItemType.Hard, UIShopContext.ShopEnteredReasonType.ContainersBuy);
	}
}
