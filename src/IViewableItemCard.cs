/*
 * Card view bound by Set to an item and its ContextOwner, offering transforms, count, drop chance,
 * filtering and release.
 */
using UnityEngine;

public interface IViewableItemCard
{
    void Set(IViewableItemBase item, ContextOwner owner);

    Transform GetTransform();

    Transform GetMainView();

    void Release();

    bool IsFiltered(InventoryFilterType filterType);

    void SetCount(int value);

    void SetCountActive(bool value);

    void SetDropChance(int percent);

    string GetStringId();
}
