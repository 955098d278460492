/*
 * Shows one category of shop items as a tab page. Cards placed under the items container with a
 * fixed item id are bound to their store entries in Awake, and Link rebuilds cards cloned from the
 * template for every other entry of the category. Selecting the page links all cards to the
 * current owner, deselects sibling pages under the same parent and points the description panel at
 * the category. m_shopItems holds both kinds of card and is the page's only record of what it
 * shows.
 */
using System.Collections.Generic;
using DB;
using DB.Meta;
using DI;
using TMPro;
using UI.SmallComponents;
using UnityEngine;
using UnityEngine.UI;

public class ShopContent : MonoBehaviour
{
    [Header("Type")]
    public StoreItemType type;
    [Header("Content")]
    public GameObject content;
    public ShopDescriptionPanel descriptionPanel;
    [Header("Items - Dynamic")]
    public Transform itemsContentainer;
    public ShopItemCard itemCardTemplate;

    [HideInInspector]
    public bool isSelected;

    /// <summary>
    /// Holds fixed and dynamic cards alike; ClearDynamicItems and IsFixedItem tell them apart by
    /// isFixed.
    /// </summary>
    readonly List<ShopItemCard> m_shopItems = new List<ShopItemCard>();
    ContextOwner m_owner;
    UI.SmallComponents.Tab m_tab;
    /// <summary>
    /// Sibling pages, looked up on the first DeselectOthers call and reused after that.
    /// </summary>
    ShopContent[] m_others;

    protected virtual void Awake()
    {
		DependencyInjector.MakeDependenciesInjected(this);

        if (content != null)
        {
            Image image = content.GetComponent<Image>();
            if (image != null)
            {
                // Lets the content background receive UI raycasts.
                image.raycastTarget = true;
            }
        }

        // The template stays in the hierarchy only as a source for Instantiate and must not show
        // as a card.
        UIUtils.SetActive(itemCardTemplate, false);

        BaseModel baseModel = DependencyInjector.Resolve<BaseModel>();
        ShopItemCard[] cards = itemsContentainer.GetComponentsInChildren<ShopItemCard>();
        foreach (var card in cards)
        {
            if (card != null && card.isFixed)
            {
                // A fixed card whose id matches no store entry gets null here, so Init fails and
                // the card is destroyed.
                StoreItemMetaMivatro gridItem = baseModel.QueryAll<StoreItemMetaMivatro>().Find(target => target.storeItemId == card.fixedItemId);
                bool inited = card.Init(gridItem, GetCardItemIndex(card), itemsContentainer);
                if (!inited)
                {
                    DestroyCard(card);
                }
                else if (!m_shopItems.Contains(card))
                {
                    m_shopItems.Add(card);
                }
            }
        }
    }

    /// <summary>
    /// Returns the card's position in m_shopItems, or the count when it is not listed yet, which is
    /// the index it takes once appended; with three cards listed, a new card gets 3.
    /// </summary>
    int GetCardItemIndex(ShopItemCard card)
    {
        int index = m_shopItems.IndexOf(card);
        if (index == -1)
        {
            index = m_shopItems.Count;
        }
        return index;
    }

	public void RegisterTab(Tab tab)
	{
		m_tab = tab;
	}

    public void Select(bool forced = false)
    {
        SetSelect(true, forced);
    }

	public void Deselect()
    {
        SetSelect(false);
    }

    public void SetSelect(bool value, bool forced = false)
    {
        if (m_tab != null)
        {
            m_tab.SetSelect(value);
        }
        // Tab state and content visibility are applied on every call, even when the early return
        // below skips the rest.
        UIUtils.SetActive(content, value);

        // Unless forced, repeating the current state stops here, so linking cards and deselecting
        // siblings run only on a change.
        if (isSelected == value && forced == false)
        {
            return;
        }

        isSelected = value;

        if (value == true)
        {
            LinkToRealStoreItems();

            DeselectOthers();

            descriptionPanel.Link(type);
        }
    }

    public virtual void DeselectOthers()
    {
        // Searching from the parent also returns this page, which the loop skips, and by default
        // leaves out pages that are inactive at the time of the first call.
        m_others = m_others ?? transform.parent.GetComponentsInChildren<ShopContent>();
        foreach (ShopContent item in m_others)
        {
            if (item != null && item != this)
            {
                item.Deselect();
            }
        }
    }

    /// <summary>
    /// Cards are only rebuilt here; they are linked to the owner later, when the page is selected.
    /// </summary>
    public void Link(ContextOwner owner)
    {
        m_owner = owner;
        AddDynamicItems();
    }

    void AddDynamicItems()
    {
        // Destroying the old dynamic cards first keeps repeated Link calls from stacking duplicate
        // cards.
        ClearDynamicItems();

        if (itemCardTemplate != null)
        {
            List<StoreItemMetaMivatro> storeItems = GetStoreItems(type);
            foreach (StoreItemMetaMivatro storeItem in storeItems)
            {
                // An entry already shown by a fixed card gets no dynamic copy.
                if (IsFixedItem(storeItem.storeItemId) == true)
                {
                    continue;
                }

                ShopItemCard card = CreateItemCard(storeItem);
                if (card != null)
                {
                    // Init parents the unparented clone under the container; a null entry makes
                    // Init fail and the clone is destroyed.
                    bool inited = card.Init(storeItem, GetCardItemIndex(card), itemsContentainer);
                    if (!inited)
                    {
                        DestroyCard(card);
                    }
                    else if (!m_shopItems.Contains(card))
                    {
                        m_shopItems.Add(card);
                    }
                }
            }
        }
    }

    protected virtual ShopItemCard CreateItemCard(StoreItemMetaMivatro storeItem)
    {
        ShopItemCard itemCard = Instantiate(itemCardTemplate);
        return itemCard;
    }

    bool IsFixedItem(string storeItemId)
    {
        ShopItemCard fixedItem = m_shopItems.Find(target => target.fixedItemId == storeItemId && target.isFixed == true);
        return fixedItem != null;
    }

    void ClearDynamicItems()
    {
        // FindAll returns a separate list, so DestroyCard can remove entries from m_shopItems
        // during this loop.
        List<ShopItemCard> dynamicItems = m_shopItems.FindAll(target => !target.isFixed);
        foreach (ShopItemCard dynamicItem in dynamicItems)
        {
            DestroyCard(dynamicItem);
        }
    }

    void DestroyCard(ShopItemCard item)
    {
        if (item != null)
        {
            // Unity destroys the object at the end of the frame, but the card leaves the list
            // right away.
            Destroy(item.gameObject);
        }
        m_shopItems.Remove(item);
    }

    public void LinkToRealStoreItems()
    {
        foreach (ShopItemCard item in m_shopItems)
        {
            if (item != null)
            {
                item.Link(m_owner);
            }
        }
    }

    /// <summary>
    /// Special offers come sorted from the offers manager; any other category is filtered from the
    /// store metadata in its stored order.
    /// </summary>
    public static List<StoreItemMetaMivatro> GetStoreItems(StoreItemType itemType)
    {
        if (itemType == StoreItemType.Special)
        {
            return SpecialOffersManager.instance.GetSortedAvailableOffersAsStoreItems();
        }
        else
        {
            BaseModel baseModel = DependencyInjector.Resolve<BaseModel>();
            return baseModel.QueryAll<StoreItemMetaMivatro>().FindAll(target => target.itemType == itemType);
        }
    }

    public void TryFocusItem(StoreItemMetaMivatro storeItem)
    {
        // Matches by reference, so the entry must be the same object the card was initialized
        // with.
        ShopItemCard itemToFocus = m_shopItems.Find(c => ReferenceEquals(c.GetStoreItem(), storeItem));
        if (itemToFocus != null && itemToFocus.gameObject.activeInHierarchy == true)
        {
            ScrollRect scrollRect = GetComponentInChildren<ScrollRect>();
            if (scrollRect != null)
            {
                // The view is reset to the left edge before scrolling to the card.
                scrollRect.horizontalNormalizedPosition = 0;
                scrollRect.ScrollTo(itemToFocus.gameObject, 0.5f, 1.35f);
            }
        }
    }
}
