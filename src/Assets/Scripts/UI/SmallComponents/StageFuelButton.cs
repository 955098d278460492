/*
 * A race start button that charges fuel. Set works out the fuel cost from the race type and stores
 * the start callback and context owner. UpdateInfo shows the cost, using UIUtils.failColor when
 * the player has too little. A click deducts the fuel at once, disables the button and locks the
 * UI for 0.7 real seconds before calling the start callback. If the component is disabled during
 * that wait, OnDisable unlocks the UI and refunds the fuel. With too little fuel, the click first
 * tries the inventory and then offers the shop.
 */
using System;
using System.Collections;
using DB.Globals;
using DB.Meta;
using DI;
using TMPro;
using UI;
using UI.SmallComponents;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.SmallComponents
{
	public class StageFuelButton : MonoBehaviour
	{
		public TextMeshProUGUI stageFuelText;
		public RectTransform btnLabelRectTransform;

		public Action overrideOnClick;

		[Dependency] protected FuelService m_fuelService;

		//--

		private   Button      m_button;
		private   Color       m_savedOkColor;
		private   ContextOwner m_owner;
		private bool m_waitingStartRace;

		/// <summary>
		/// This stays -1 until Set runs, and SpendFuelAndTryStart does nothing while it is
		/// negative.
		/// </summary>
		private int     m_needFuel = -1;
		private Action  m_onStartRace;
		private float   m_labelSavedTextY;

		//--

		private void Awake()
		{
			DependencyInjector.MakeDependenciesInjected(this);
			
			if (stageFuelText == null)
			{
				stageFuelText = GetComponentInChildren<TextMeshProUGUI>();
			}

			m_savedOkColor = stageFuelText.color;
			m_button       = GetComponentInChildren<Button>();

			// Listeners added at runtime are cleared, so OnButtonClick is the only runtime
			// listener this component leaves on the button.
			m_button.onClick.RemoveAllListeners();
			m_button.onClick.AddListener(OnButtonClick);
		
			m_labelSavedTextY = btnLabelRectTransform.anchoredPosition.y;
		}

		private void OnEnable()
		{
			m_button.interactable = true;
			m_fuelService.FuelStateUpdatedEvent += OnUpdateFuelState;

			// Skipped before the first Set, when there is no start callback or owner yet.
			if (m_onStartRace != null && m_owner != null)
			{
				UpdateInfo();
			}
		}

		private void OnDisable()
		{
			m_fuelService.FuelStateUpdatedEvent -= OnUpdateFuelState;
			
			// restore taken fuel if diable before race start
			if (m_waitingStartRace)
			{
				m_waitingStartRace = false;
				global::UI.GameUI.Unlock(m_owner);
				if (m_needFuel > 0)
				{
					m_fuelService.ChangeFuel(m_needFuel, false);
				}
			}
		}

		private void OnDestroy()
		{
			m_button.onClick.RemoveListener(OnButtonClick);
		}

		//--
		
		public void Set(int campaignId, RaceType raceType, Action onStartRace, ContextOwner owner)
		{
			m_needFuel = GetNeedFuel(campaignId, raceType);

			m_owner       = owner;
			m_onStartRace = onStartRace;
			
			UpdateInfo();
		}

		private int GetNeedFuel(int campaignId, RaceType raceType)
		{
			var p = GlobalParams.instance;
			switch (raceType)
			{
				case RaceType.XRace:
					return p.fuelParams.fuelForXRace;
				case RaceType.MonoRace:
					return p.fuelParams.fuelForMonoRace;
				case RaceType.RandomRace:
					return p.fuelParams.fuelForRandomRace;
				case RaceType.FreeRace:
					return p.fuelParams.fuelForFreeRace;
				default:
					// Ordinary stages, and any race type not listed above, use fuelForRace.
					return p.fuelParams.fuelForRace;
			}
		}

		//--

		protected void UpdateInfo()
		{
			var labelPos = btnLabelRectTransform.anchoredPosition;
			// A cost of zero or less hides the fuel text and moves the label to y 0. A positive
			// cost puts the label back at its saved y.
			if (m_needFuel > 0)
			{
				UIUtils.SetActive(stageFuelText, true);
				labelPos.y = m_labelSavedTextY;

				stageFuelText.text = $"x{m_needFuel}";

				// The cost is shown as too low only while the button is interactable, so during
				// the start delay the text keeps its normal colour.
				stageFuelText.color = m_button.interactable && m_fuelService.currentFuel < m_needFuel
					? UIUtils.failColor
					: m_savedOkColor;
			}
			else
			{
				UIUtils.SetActive(stageFuelText, false);
				labelPos.y = 0;
			}
			
			btnLabelRectTransform.anchoredPosition = labelPos;
		}

		// BUTTON HANDLER //

		private void OnButtonClick()
		{
			if (overrideOnClick != null)
			{
				overrideOnClick.Call();
				return;
			}

			SpendFuelAndTryStart();
		}

		public void SpendFuelAndTryStart()
		{
			if (m_needFuel < 0)
			{
				Trace.LogError("Wrong fuel needs: " + m_needFuel);
				return;
			}
			
			if (m_fuelService.currentFuel < m_needFuel)
			{
				bool fuelRestored = InventoryUtils
					.TryRestoreFuelFromInventoryWithSpendDialog(m_owner, () =>
						{
							UIShopContext.Show(
								m_owner, StoreItemType.Fuel, UIShopContext.ShopEnteredReasonType.None, true);
						}, showDialogIsFull: false);
				
				// When fuel comes back from the inventory, the click ends here and the player must
				// press again to start.
				if (fuelRestored)
				{
					return;
				}

				ShowNoFuelWindow();
			}
			else
			{
				// Fuel is deducted before the delay. OnDisable gives it back if the delay is cut
				// short.
				m_button.interactable = false;

				m_fuelService.ChangeFuel(-m_needFuel, false);

				StartCoroutine(ShowFuelUseAndStartRace());

				if (m_OnClick != null)
					m_OnClick.Invoke();
			}
		}

		private IEnumerator ShowFuelUseAndStartRace()
		{
			global::UI.GameUI.Lock(m_owner);
			m_waitingStartRace = true;
			// The wait uses real time, so it is not affected by the time scale.
			yield return Utils.Timers.CoroutineUtilities.WaitForRealTime(0.7f);
			m_waitingStartRace = false;
			
			SoundFxManager.PlayUI(SoundFxType.RaceButton);
			m_onStartRace.Call();
			
			m_button.interactable = true;
			global::UI.GameUI.Unlock(m_owner);
		}

		//--

		private void OnUpdateFuelState(int curFuel, int maxFuel)
		{
			UpdateInfo();
		}

		private void ShowNoFuelWindow()
		{
			UIModalWindowContext.Show(
				m_owner,
				"#ui_low_fuel",
				"#ui_low_fuel_ask_to_shop",
				"#ui_yes",
				"#ui_no",
				OnConfirmOpenShop,
				null);
		}

		private void OnConfirmOpenShop()
		{
			UIShopContext.Show(m_owner, StoreItemType.Fuel, UIShopContext.ShopEnteredReasonType.FuelNotEnough, false);
		}

		//--

		[SerializeField]
		private Button.ButtonClickedEvent m_OnClick = new Button.ButtonClickedEvent();
	}
}
