/*
 * Drives one selectable paint-colour card: it tints its swatches from a colour meta, previews that
 * colour on the visible car when selected, and switches among three panel states (other, current,
 * buy). The last painted colour is kept in the owner's UICarPaintPanelContext, which every card
 * reads through isLastPainted, so painting from one card changes how the others pick their state.
 * Buying goes through a confirmation dialog, then PaintCar applies the colour, records statistics,
 * saves it into the car prefs and raises ColorChangedEvent. Init must run after the owner is set,
 * because isLastPainted returns false while owner is null.
 */
using System;
using DB.Meta;
using Custom;
using Economy;
using DynamicModels;
using DI;
using UI;
using SaveData;
using Prefs;
using TMPro;
using UnityEngine;
using UI.Helpers.Wrappers;
using UI.SmallComponents;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class ColorCardTemplate : MonoBehaviour
{
	public Image currentImage;
	public Image otherImage;

	[Space(15)] 
	public GameObject currentColorPanel;
	public GameObject otherColorPanel;
	public GameObject buypaintColorPanel;

	[Space(15)] 
	public TextMeshProUGUI colorBuyPrice;
	
	public Action<ColorCardTemplate> SelectedEvent;
	public Action ColorChangedEvent;
	[Dependency]
	private MoneyManager m_moneyManager;
	private CarSelection m_carSelection;

	/// <summary>
	/// Nullable so that the first SetState call always applies the panels, even when the new state
	/// matches the enum's default value.
	/// </summary>
	private CardState? m_cardState;
	private CustomizeCar m_customizeCar;
	
	private CarColorMetaMivatro m_color = new CarColorMetaMivatro();
	public ContextOwner owner { get; set; }
	public CarColorMetaMivatro color => m_color;

	/// <summary>
	/// Compares with the colour currently on the car, which is changed by selection previews as
	/// well as by painting.
	/// </summary>
	public bool isCurrent => m_customizeCar.GetCarColor() == m_color.color;
	public bool isLastPainted
	{
		get
		{
			if (owner == null) return false;
			return owner.Get<UICarPaintPanelContext>().lastPaintedColor == color.color;
		}
	}

	private enum CardState
	{
		Other,
		Current,
		Buy,
	}

	private void Awake()
	{
		m_moneyManager = DI.DependencyInjector.Resolve<MoneyManager>();
		m_carSelection = DynamicModelManager.Get<CarSelection>();
	}

	private void OnEnable()
	{
		// Runs after Awake in Unity's order, so m_carSelection is already resolved here.
		m_customizeCar = m_carSelection.visibleCar.GetComponent<CustomizeCar>();
		SetSelect(false);
	}

	public void Init(CarColorMetaMivatro color)
	{
		m_color = color;
		currentImage.color = m_color.color;
		otherImage.color = m_color.color;
		// Activating an inactive object runs OnEnable, which also calls SetSelect(false); the
		// second call below then has no effect unless the state differs, because SetState ignores
		// repeats.
		gameObject.SetActive(true);
		SetSelect(false);
	}

	public void OnClick()
	{
		SetSelect(true);
	}

	public void SetSelect(bool value)
	{
		if (value)
		{
			// A card that is not the last painted shows its price and buy panel, while the last
			// painted card keeps its Current state; in both cases the colour is previewed on the
			// car.
			if(!isLastPainted) SetState(CardState.Buy);
			m_customizeCar.SetCarColor(m_color);
			SelectedEvent.Call(this);
		}
		else
		{
			// Deselecting only resets the panels and does not put back the car's colour.
			SetState(isLastPainted? CardState.Current : CardState.Other);
		}
	}

	public void OnPaintClick()
	{
		PaintCar();
	}

	private void PaintCar()
	{
		m_customizeCar.SetCarColor(m_color);
		// Shared through the panel context, so every card's isLastPainted now compares against
		// this colour.
		owner.Get<UICarPaintPanelContext>().lastPaintedColor = m_color.color;
		int carId = m_carSelection.currentCarId.Value;
		Statistics.SetCustomizationColor(carId, string.Format("{0}: {1}", m_color.id, m_color.color));
		SetState(CardState.Current);
		SaveData();
		ColorChangedEvent.Call();
	}

	public void OnSetupAndBuyClick()
	{
		int cost = m_cost;
		// Only the price check happens here; money is taken later, in BuyAndPaintCar, after the
		// player confirms.
		if (m_moneyManager.totalMoney >= cost)
		{
			UIModalBuyForCashContext.ShowSoft(cost, owner, "#ui_paint_painting", "#ui_paint_paintcar", "#ui_ok", "#ui_cancel", OnDialogBuyClick);
		}
		else
		{
			UIModalWindowContext.Show(owner, "#paint_paint", "#paint_not_enough_money", "#ui_ok", "#ui_cancel", OpenShop);
		}
	}
	
	private void SetState(CardState newState)
	{
		// Skips panel updates and the price refresh when the state has not changed.
		if (m_cardState.HasValue && m_cardState.Value == newState) return;
		m_cardState = newState;
		if (newState == CardState.Buy)
		{
			colorBuyPrice.text = m_cost.FormatCash();
		}
		// Other and Buy both keep otherColorPanel visible. For example, Buy gives other on,
		// current off, buy on, and Current gives only currentColorPanel.
		UIUtils.SetActive(otherColorPanel, newState != CardState.Current);
		UIUtils.SetActive(currentColorPanel, newState == CardState.Current);
		UIUtils.SetActive(buypaintColorPanel, newState == CardState.Buy);
	}

	private int m_cost
	{
		get
		{
			// Falls back to a cost of 0 when no car selection was resolved.
			return m_carSelection != null ? m_carSelection.GetCurrentCarColorCost(m_color) : 0;
		}
	}
	
	private void OpenShop()
	{
		UIShopContext.Show(owner, StoreItemType.Soft, UIShopContext.ShopEnteredReasonType.CarPaint, false);
	}

	private void BuyAndPaintCar(bool buy = false)
	{
		if (!buy) return;
		
		// The cost is read again at confirm time instead of reusing the value that was shown in
		// the dialog.
		int cost = m_carSelection.GetCurrentCarColorCost(color);
		m_moneyManager.SubMoney(cost);
		PaintCar();
	}
	
	private void SaveData()
	{
		var carId = m_carSelection.currentCarId.Value;
		var proxy = DependencyInjector.Resolve<SaveDataProxy>();
		var carsSaveData = proxy.Get<PlayerCarsSaveData>();
		// The prefs are read, the custom colour is changed, and the prefs are written back for the
		// same car id.
		var carPrefs = carsSaveData.GetCarPrefs(carId);
		carPrefs.SetCustomColor(m_color);
		carsSaveData.SetCarPrefs(carId, carPrefs);
	}
	
	private void OnDialogBuyClick()
	{
		BuyAndPaintCar(true);
	}
}
