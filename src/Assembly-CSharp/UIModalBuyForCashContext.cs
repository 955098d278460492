/*
 * Shows a modal purchase confirmation with a cost and a soft or hard currency icon. Show picks
 * ShowSoft or ShowHard by CostType. Each of these pushes a new instance onto the owner, localizes
 * the tags, and initializes the base window, the cost text and the cost sprite. ShowHard localizes
 * its message and hands off to ShowHardWithMessage, which takes message text that is already
 * localized.
 */
using System;
using DB.Meta;
using DI;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.UI;
using Utils;

public class UIModalBuyForCashContext : UIModalWindowContext
{
	public TextMeshProUGUI costText;

	[Header("Cost Image")]
	public Image costImage;

	public Sprite softSprite;

	public Sprite hardSprite;

	[Dependency]
	private MoneyManager m_moneyManager;

	public void SetPrice(int price)
	{
		// Sets the cost text with the same FormatCash formatting that the initializers use.
		costText.text = price.FormatCash();
	}

	public override void OnCancelButton()
	{
		// Replaces the base cancel handling: Back runs first, then the stored cancel callback is
		// invoked.
		Back();
		m_cancelCallbackAction.Call();
	}

	/// <summary>
	/// The soft and hard initializers differ only in the sprite placed in costImage.
	/// </summary>
	protected virtual void InitializeSoft(int costValue, string windowTitle, string windowMessage, string okButton, string cancelButton, Action okCallback, Action cancelCallback, bool showHideCross = true)
	{
		Initialize(windowTitle, windowMessage, okButton, cancelButton, okCallback, cancelCallback);
		UIUtils.SetText(costText, costValue.FormatCash());
		costImage.sprite = softSprite;
	}

	protected virtual void InitializeHard(int costValue, string windowTitle, string windowMessage, string okButton, string cancelButton, Action okCallback, Action cancelCallback, bool showHideCross = true)
	{
		Initialize(windowTitle, windowMessage, okButton, cancelButton, okCallback, cancelCallback);
		UIUtils.SetText(costText, costValue.FormatCash());
		costImage.sprite = hardSprite;
	}

	public static UIModalBuyForCashContext Show(CostType costType, int costValue, ContextOwner owner, string titleTag, string messageTag, string okButtonTag, string cancelButtonTag, Action okCallback, Action cancelCallback = null, bool showHideCross = true)
	{
		// Any value other than CostType.Soft takes the hard-currency path.
		if (costType == CostType.Soft)
		{
			return ShowSoft(costValue, owner, titleTag, messageTag, okButtonTag, cancelButtonTag, okCallback, cancelCallback, showHideCross);
		}
		return ShowHard(costValue, owner, titleTag, messageTag, okButtonTag, cancelButtonTag, okCallback, cancelCallback, showHideCross);
	}

	public static UIModalBuyForCashContext ShowSoft(int costValue, ContextOwner owner, string titleTag, string messageTag, string okButtonTag, string cancelButtonTag, Action okCallback, Action cancelCallback = null, bool showHideCross = true)
	{
		// Each call pushes a new window and returns it, so the caller can change it afterwards,
		// for example with SetPrice.
		UIModalBuyForCashContext uIModalBuyForCashContext = owner.Push<UIModalBuyForCashContext>();
		uIModalBuyForCashContext.InitializeSoft(costValue, LocDB.Get(titleTag), LocDB.Get(messageTag), LocDB.Get(okButtonTag), LocDB.Get(cancelButtonTag), okCallback, cancelCallback, showHideCross);
		return uIModalBuyForCashContext;
	}

	public static UIModalBuyForCashContext ShowHard(int costValue, ContextOwner owner, string titleTag, string messageTag, string okButtonTag, string cancelButtonTag, Action okCallback, Action cancelCallback = null, bool showHideCross = true)
	{
		// The message is localized here, and the title and buttons in ShowHardWithMessage, so
		// callers with ready message text can call that method directly.
		return ShowHardWithMessage(costValue, owner, titleTag, LocDB.Get(messageTag), okButtonTag, cancelButtonTag, okCallback, cancelCallback, showHideCross);
	}

	public static UIModalBuyForCashContext ShowHardWithMessage(int costValue, ContextOwner owner, string titleTag, string message, string okButtonTag, string cancelButtonTag, Action okCallback, Action cancelCallback = null, bool showHideCross = true)
	{
		UIModalBuyForCashContext uIModalBuyForCashContext = owner.Push<UIModalBuyForCashContext>();
		uIModalBuyForCashContext.InitializeHard(costValue, LocDB.Get(titleTag), message, LocDB.Get(okButtonTag), LocDB.Get(cancelButtonTag), okCallback, cancelCallback, showHideCross);
		return uIModalBuyForCashContext;
	}
}
