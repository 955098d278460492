/*
 * Shows the user's containers as a scrolling list of pooled short panels ordered by sortWeight.
 * Clicking a row expands it: either the buy panel or the description panel is placed in the layout
 * just below that row, and clicking the same row again collapses it. Awake caches the scroll rect
 * and the step height of one row, which SelectPanel uses to scroll the chosen row to the top.
 * Start subscribes to inventory changes, and OnDestroy unsubscribes. OnActivate rebuilds the list
 * from ContainerUtils.GetAllUserContainers and scrolls to the top.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;

using DB;
using DB.Meta;
using DB.Enums;

using RTGameObjectPool;

public class UIContainersMenuContext : BaseContext
{
    public UIContainerShortPanel panelTemplate;
    public UIContainerAddPanel descPanel;
    public UIContainerAddPanel buyPanel;

    /// <summary>
    /// Kept sorted by sortWeight, with each panel's list index equal to its sibling index in the
    /// scroll content; SelectPanel relies on that index for both placement and scroll offset.
    /// </summary>
    private List<UIContainerShortPanel> m_panels = new List<UIContainerShortPanel>();
    private ScrollRect m_scrollRect;
    /// <summary>
    /// The expanded row, or null when every row is collapsed.
    /// </summary>
    private UIContainerShortPanel m_curPanel;
    /// <summary>
    /// Height of one row plus the layout spacing. For example, a 120-unit template with 10 spacing
    /// gives 130, so the row at index 2 scrolls the content to y = 260.
    /// </summary>
    private float m_panelsHeight;

    /////////////////////////////////////

    public UIContainersMenuContext()
        : base()
    {
    }

    void Awake()
    {
        m_scrollRect = GetComponentInChildren<ScrollRect>(false);
        // Assumes every row is as tall as the template and that the content holds a
        // VerticalLayoutGroup; this must be cached before any SelectPanel call.
        m_panelsHeight = (this.panelTemplate.transform as RectTransform).sizeDelta.y + m_scrollRect.content.GetComponent<VerticalLayoutGroup>().spacing;
    }

    private void Start()
    {
        Inventory.instance.InventoryChangedEvent += OnInventoryChanged;
    }

    private void OnDestroy()
    {
        // The inventory singleton may be gone during teardown, so the handler is removed only when
        // it still exists.
        if (Inventory.instance != null)
        {
            Inventory.instance.InventoryChangedEvent -= OnInventoryChanged;
        }
    }

    public override BackButtonDisplayMode backButtonDisplayMode
    {
        get
        {
            return BackButtonDisplayMode.Show;
        }
    }

    public override void OnActivate()
    {
        base.OnActivate();

        UIUtils.SetActive(descPanel, false);
        UIUtils.SetActive(buyPanel, false);

        Init(ContainerUtils.GetAllUserContainers());
        // In a ScrollRect, 1 is the top of the vertical range.
        m_scrollRect.verticalNormalizedPosition = 1f;
    }

    public void OnInventoryChanged()
    {
        // Hidden menus skip the refresh, because OnActivate rebuilds the whole list anyway.
        if (isActive)
        {
            UpdateList();
        }
    }

    private void UpdateList()
    {
        for (int i = 0; i < m_panels.Count; i++)
        {
            m_panels[i].UpdatePanel();
        }
    }

    private void Init(List<ContainerMetaMivatro> containers)
    {

		// Pooled panels are relinked below, so the old selection and its open add-panel must not
		// carry over.
		m_curPanel = null;
        UIUtils.SetActive(descPanel, false);
        UIUtils.SetActive(buyPanel, false);

        // The loop below indexes m_panels up to containers.Count - 1, so the pool call has to
        // leave at least that many panels.
        GOPool.Allocate(this.gameObject, ref m_panels, containers.Count);

        for (int i = 0; i < containers.Count; ++i)
        {
            UIContainerShortPanel panel = m_panels[i];
            panel.Link(this, containers[i]);
        }

        SortPanels();
    }

    private void SortPanels()
    {
        // Subtraction gives ascending order, so the lower weight comes first; weights 3 and 7 give
        // -4, which puts 3 first.
        m_panels.Sort((a, b) => a.sortWeight - b.sortWeight);

        for (int i = 0; i < m_panels.Count; i++)
        {
            // Matching sibling order to list order makes the layout group draw rows sorted and
            // keeps index times m_panelsHeight equal to a row's offset.
            m_panels[i].transform.SetSiblingIndex(i);
        }
    }

    private int GetPanelIndex(UIContainerShortPanel panel)
    {
        return m_panels.IndexOf(panel);
    }

    public void OnClickContainerPanel(UIContainerShortPanel panel)
    {
        SelectPanel(panel);
    }

    public void SetAsCurrentOpened(ContainerType contType)
    {
        // Takes the first panel whose container has this type; the result is null if none matches.
        UIContainerShortPanel panel = m_panels.Find(p => p.container.type == contType);

        // An already open panel is skipped, because SelectPanel on the current panel would
        // collapse it.
        if (panel != null && !IsPanelOpened(panel))
        {
            // базовое поведение - разворачиваем панель переданного контейнера 
            SelectPanel(panel);
        }
    }

    public bool IsPanelOpened(UIContainerShortPanel panel)
    {
        return panel == m_curPanel;
    }

    private void SelectPanel(UIContainerShortPanel panel)
    {
        if (panel == null)
        {
            return;
        }

        // Remembered so that both the old and the new selection refresh their buttons at the end.
        UIContainerShortPanel prevPanel = m_curPanel;

        if (panel == m_curPanel)
        {
            // Если переключились на ту же панель, скрываем всё
            UIUtils.SetActive(descPanel, false);
            UIUtils.SetActive(buyPanel, false);

            // Hidden add-panels are parked at the start of the content so they no longer sit
            // between rows.
            descPanel.transform.SetSiblingIndex(0);
            buyPanel.transform.SetSiblingIndex(0);

            m_curPanel = null;
        }
        else
        {
            // Because of SortPanels, this list index is also the row's sibling index.
            int index = m_panels.IndexOf(panel);

            // Exactly one add-panel is shown: buy when the container can be bought, otherwise the
            // description.
            UIContainerAddPanel activePanel = panel.IsCanBuy() ? buyPanel : descPanel;
            UIContainerAddPanel inactivePanel = !panel.IsCanBuy() ? buyPanel : descPanel;

            UIUtils.SetActive(inactivePanel, false);
            // The unused add-panel is moved past all rows before the active one is placed, so it
            // cannot shift the rows' indices.
            inactivePanel.transform.SetSiblingIndex(m_panels.Count + 1);

            // index + 1 puts the add-panel directly under the chosen row; a row at index 2 gets
            // its panel at sibling 3.
            activePanel.transform.SetSiblingIndex(index + 1);
            UIUtils.SetActive(activePanel, true);

            activePanel.Link(panel);

            m_curPanel = panel;

            Vector2 pos = m_scrollRect.content.anchoredPosition;
            // Aligns the chosen row's top with the top of the viewport.
            pos.y = m_panelsHeight * index;

            // The signed distance of the jump, for example 260 when moving from 0 to the row at
            // index 2.
            float posDif = pos.y - m_scrollRect.content.anchoredPosition.y;

            m_scrollRect.content.anchoredPosition = pos;
            // Clears leftover inertia so the jump starts from rest.
            m_scrollRect.StopMovement();

            // Прикольно, но не обязательно
            if (Mathf.Abs(posDif) > 3f)
            {
                // For larger jumps, the content is set back to the halfway point and given
                // velocity equal to the jump. With a jump of 260 the content sits at 130 with
                // upward velocity 260, so the scroll rect's own motion covers the rest instead of
                // snapping.
                pos.y -= posDif * 0.5f;
                m_scrollRect.content.anchoredPosition = pos;
	            m_scrollRect.velocity = Vector2.up * posDif;
            }
        }

        // Applies the inserted or hidden add-panel within this frame, so the new positions take
        // effect at once.
        LayoutRebuilder.ForceRebuildLayoutImmediate(m_scrollRect.content);

        // In the collapse case prevPanel is the clicked panel itself and m_curPanel is null, so
        // only that one panel refreshes.
        if (prevPanel != null)
            prevPanel.UpdateButtons();

        if (m_curPanel != null)
            m_curPanel.UpdateButtons();
    }
}
