/*
 * Shows a modal listing the money and gold bonus of one store item. The static Show resolves the
 * base model, finds the item by its store id, pushes this panel on the owner's stack and passes
 * the item to Set. Set writes both amounts and hides each line whose bonus is not positive.
 */
using DB.Meta;
using UnityEngine;
using UnityEngine.UI;
using DI;
using TMPro;
using UI.Animation.TweenedComponents;

public class UIFacebookLikedModalPanel : BaseContext
{
    /* Поля и методы */
    [Header("Bonus")]
    public TextMeshProUGUI   moneyText;
    public TextMeshProUGUI   goldText;

    /* Начальная инициализация */

    public override UI.Context.ContextPreferredOrder preferredDisplayOrder { get { return UI.Context.ContextPreferredOrder.ModalWindow; } }

    public void Set(StoreItemMetaMivatro storeItem)
    {
        if (storeItem == null)
        {
            return;
        }

        // A zero or negative bonus hides its line; the text is still written just before that.
        bool isMoneyValid = storeItem.moneyBonus > 0;
        bool isGoldValid = storeItem.goldBonus > 0;

        UIUtils.SetMoneyText(moneyText, storeItem.moneyBonus, false);
        UIUtils.SetMoneyText(goldText, storeItem.goldBonus, false);

        UIUtils.SetActive(moneyText, isMoneyValid);
        UIUtils.SetActive(goldText, isGoldValid);
    }

    public static void Show(ContextOwner owner, string storeItemId)
    {
        DB.BaseModel model = DependencyInjector.Resolve<DB.BaseModel>();

        // Linear search over every store item; the first one with a matching id wins.
        StoreItemMetaMivatro storeItem = model.QueryAll<StoreItemMetaMivatro>().Find(target => target.storeItemId == storeItemId);

        // Returning before Push means no modal opens for an unknown id.
        if (storeItem == null)
        {
            return;
        }

        UIFacebookLikedModalPanel panel = owner.Push<UIFacebookLikedModalPanel>();
        panel.Set(storeItem);
    }
}
