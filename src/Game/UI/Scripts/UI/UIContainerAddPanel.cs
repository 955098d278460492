/*
 * Expanded view for the container of a linked UIContainerShortPanel. Link stores the panel and
 * shows the buy rows only when the panel can buy. It reads the full description from the
 * container's description key with "_full" appended, then fills the item preview list. A buy press
 * goes back to the panel with the row's container count. Awake must run before Link, because
 * InitItemsList uses the infinite scroll that Awake finds.
 */
using System.Collections.Generic;
using DB.Meta;
using TMPro;
using UI.Menus.MenuComponents;
using UI.MenuSurface;
using UI.SmallComponents;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public class UIContainerAddPanel : MonoBehaviour
{
	public ContainerBuyLine buy1Line;
	public ContainerBuyLine buy5Line;
	public ContainerBuyLine buy10Line;
	public GameObject buyList;
	public TextMeshProUGUI fullDescription;
	public RectTransform itemsListContainer;
	public ItemsViewer itemsViewer;
	private UI_InfiniteScroll m_infiniteScroll;
	private UIContainerShortPanel m_panel;

	private void Awake()
	{
		m_infiniteScroll = GetComponentInChildren<UI_InfiniteScroll>(false);
		// With InitByUser set, the scroll waits for the explicit Init call in InitItemsList.
		m_infiniteScroll.InitByUser = true;
	}

	public void Link(UIContainerShortPanel panel)
	{
		m_panel = panel;
		bool flag = panel.IsCanBuy();
		UIUtils.SetActive(buyList, flag);
		fullDescription.text = LocDB.Get(panel.container.description + "_full");
		// All three rows get the same unit cost.
		if (flag)
		{
			int costValue = panel.storeItem.costValue;
			buy1Line.Link(costValue);
			buy5Line.Link(costValue);
			buy10Line.Link(costValue);
		}
		InitItemsList();
	}

	public void OnPressBuy(ContainerBuyLine line)
	{
		m_panel.OnPressBuy(line.containersCount);
	}

	private void InitItemsList()
	{
		List<InventoryItem> items = ContainerUtils.PreviewAllContainerItems(m_panel.container, false);
		itemsViewer.transform.localPosition = Vector3.zero;
		itemsViewer.Fill(items);
		itemsViewer.FillByGachaChances(items, false);
		// The layout group is enabled and the list rebuilt immediately, so the items have their
		// final layout before the infinite scroll is set up.
		VerticalLayoutGroup component = itemsViewer.GetComponent<VerticalLayoutGroup>();
		component.enabled = true;
		LayoutRebuilder.ForceRebuildLayoutImmediate(itemsListContainer);
		m_infiniteScroll.Init();
	}
}
