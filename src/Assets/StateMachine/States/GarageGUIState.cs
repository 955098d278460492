/*
 * Garage screen state. On enter it raises GarageLoadedEvent, pushes the garage panels, links
 * UpgradeService to this state's context owner, raises GarageEnteredEvent, runs any pending
 * substate and finally raises GameStateViewReadyEvent. The Go methods act at once when the garage
 * is current; otherwise they store the action and change to this state, so OnEnter runs it after
 * the panels exist. On exit the pending action is dropped and UpgradeService is unlinked.
 */
using System;
using DB.Meta;
using DI;
using DynamicModels;
using UI.Context;
using Utils.CustomEvents;

public class GarageGUIState : BaseGameState
{
	/// <summary>
	/// Runs at most once, on the next OnEnter, after the panels are pushed and UpgradeService is
	/// linked.
	/// </summary>
	private Action m_pendingSubstate;

	public GarageGUIState()
	{
	}

	public override void OnEnter()
	{
		base.OnEnter();

		GlobalEventSystem.GlobalEventSystem<GarageLoadedEvent>.Raise(default(GarageLoadedEvent));

		PushInitialGarageContexts();
		DependencyInjector.Resolve<UpgradeService>().Link(contextOwner);

		GlobalEventSystem.GlobalEventSystem<GarageEnteredEvent>.Raise(default(GarageEnteredEvent));

		if (m_pendingSubstate != null)
		{
			var substate = m_pendingSubstate;
			// Cleared before the call, so the action does not run again even if it throws.
			m_pendingSubstate = null;
			substate();
		}

		// notify views to update
		var evt = default(GameStateViewReadyEvent);
		evt.stateType = GetType();
		GlobalEventSystem.GlobalEventSystem<GameStateViewReadyEvent>.Raise(evt);
	}

	public override void OnExit()
	{
		base.OnExit();
		m_pendingSubstate = null;
		DependencyInjector.Resolve<UpgradeService>().Link(null);
	}

	private void PushInitialGarageContexts()
	{
		contextOwner.Push<UIGradientPanelContext>();
		contextOwner.Push<UIGarageCarLockPanelContext>();
		contextOwner.Push<UISelectCarContext>();
		contextOwner.Push<UICarSpecsPanelContext>();
		contextOwner.Push<UIBottomGarageRowContext>();
		contextOwner.Push<UITopGarageRowContext>();
		contextOwner.Push<UISellerContext>();
	}

	public void ToCarViewSubstate()
	{
		BaseContext top;
		// Removes the top context until none is left, and stops if a removal leaves the same
		// context on top, so the loop cannot spin.
		while ((top = contextOwner.GetTopContextItem(true)) != null)
		{
			contextOwner.UnsafeRemove(top.GetType());
			if (contextOwner.GetTopContextItem(true) == top)
				break;
		}
	}

	public void GoToCarImmediately()
	{
		if (isCurrent)
		{
			var carSelection = DynamicModelManager.Get<CarSelection>();
			// When already in the garage, switches back to the last selected car before clearing
			// the panels.
			if (carSelection != null)
				carSelection.SetCurrentCar(carSelection.GetLastSelectedCarId());
			ToCarViewSubstate();
		}
		else
		{
			// Otherwise a plain enter, which pushes the default panels.
			States.Change(this);
		}
	}

	public void GoToUpgradeImmediately(int carId, UpgradeName upgradeName)
	{
		EnterWithSubstate(() => OpenUpgrade(carId, upgradeName), carId);
	}

	public void GoToServiceImmediately()
	{
		EnterWithSubstate(() =>
		{
			ToCarViewSubstate();
			contextOwner.PushOrActivatFromStack<UIMechanicsWorkshopContext>();
		}, null);
	}

	private void EnterWithSubstate(Action substate, int? carId)
	{
		if (isCurrent)
		{
			substate();
			return;
		}

		// Only the upgrade path passes a car id, so that CarSelection starts on that car; the
		// service path passes null.
		if (carId.HasValue)
			CarSelection.PreferStartWithCar(carId);

		m_pendingSubstate = substate;
		States.Change(this);
	}

	private void OpenUpgrade(int carId, UpgradeName upgradeName)
	{
		ToCarViewSubstate();

		var carSelection = DynamicModelManager.Get<CarSelection>();
		if (carSelection != null)
			carSelection.SetCurrentCar(carId);

		// Replaces the bottom row, specs and car-select panels with the upgrade type list.
		var typeList = contextOwner.SubstituteMultipleAndPush<UICarUpgradeTypeListPanel>(typeof(UIBottomGarageRowContext), typeof(UICarSpecsPanelContext), typeof(UISelectCarContext));

		var upgradeService = DependencyInjector.Resolve<UpgradeService>();
		int index = 0;
		// The index counts only upgrades for which UpgradeService reports a count above 0. With A,
		// B and C available and B at 0, asking for C selects index 1; an upgrade that is not found
		// selects nothing.
		foreach (UpgradeName upgrade in UpgradeMetaMivatro.currentlyAvailableUpgrades)
		{
			if (upgradeService.GetUpgradesCount(upgrade) <= 0)
				continue;

			if (upgrade == upgradeName)
			{
				typeList.Select(index);
				break;
			}
			index++;
		}
	}
}
