/*
 * Shows a price as text with a currency icon. Soft and gold costs use the assigned sprites and
 * formatted cash. Real-money prices use the localized price string from PurchaseService and hide
 * the icon.
 */
using DB.Meta;
using DG.Tweening;
using TMPro;
using UI;
using UI.MenuPopUpSurface;
using UI.SmallComponents;
using UnityEngine;
using UnityEngine.UI;

public class UICost : MonoBehaviour
{
	public Sprite softSprite;
	public Sprite hardSprite;
	public TextMeshProUGUI costText;
	public Image moneyIcon;

	public void SetActive(bool value)
	{
		UIUtils.SetActive(gameObject, value);
	}

	public void SetSoft(int cost)
	{
		Set(cost, softSprite);
	}

	public void SetHard(int cost)
	{
		Set(cost, hardSprite);
	}

	public void SetReal(int cost)
	{
		// A null sprite hides the icon, leaving only the formatted number.
		Set(cost, null);
	}

	/// <summary>
	/// Cost types other than Soft and Gold leave the display unchanged.
	/// </summary>
	public void Set(CostType costType, int costValue)
	{
		if (costType == CostType.Soft)
		{
			SetSoft(costValue);
		}
		else if (costType == CostType.Gold)
		{
			SetHard(costValue);
		}
	}

	public void Set(CostType costType, int costValue, string storeItemId)
	{
		if (costType == CostType.Real)
		{
			SetReal(storeItemId);
		}
		else
		{
			Set(costType, costValue);
		}
	}

	public void SetReal(string storeItemId)
	{
		costText.text = PurchaseService.instance.GetLocalizedPriceString(storeItemId);
		UIUtils.SetActive(moneyIcon, false);
	}

	public void UseAvailabilityColors(bool isEnough)
	{
		UIUtils.SetMoneyColor(costText, isEnough);
		UIUtils.SetMoneyIconColor(moneyIcon, isEnough);
	}

	private void Set(int costValue, Sprite costIcon)
	{
		costText.text = GeneralExtensions.FormatCash(costValue);
		// Unity treats a missing or destroyed moneyIcon as false, so the icon is optional on this
		// path.
		if (moneyIcon)
		{
			moneyIcon.gameObject.SetActive(costIcon != null);
			moneyIcon.sprite = costIcon;
		}
	}
}
