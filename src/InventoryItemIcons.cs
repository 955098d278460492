/*
 * Loads inventory item icons from Resources by string id and caches them per id; a cached null is
 * reloaded on the next call, so a missing icon is looked up each time.
 */
using System.Collections.Generic;
using UnityEngine;

public static class InventoryItemIcons
{
    public const string ResourcesPathToItemIcons = "UI/InventoryItems/";

    private static readonly Dictionary<string, Sprite> s_sprites = new Dictionary<string, Sprite>();

    public static Sprite GetSprite(string stringId)
    {
        if (stringId.IsNullOrEmtpy())
        {
            return null;
        }

        Sprite sprite;
        if (!s_sprites.TryGetValue(stringId, out sprite) || sprite == null)
        {
            sprite = Resources.Load<Sprite>(ResourcesPathToItemIcons + stringId);
            s_sprites[stringId] = sprite;
        }
        return sprite;
    }
}
