/*
 * Declares ShopTab, a Tab subclass that adds no members of its own.
 */
namespace UI
{
    using SmallComponents;

    using UnityEngine;
    using UnityEngine.UI;

    public class ShopTab : Tab
    {
    }
}
