/*
 * Main world-map state. OnEnter preloads the shop, campaign and car-selection contexts, pushes the
 * background, top-row and map contexts, and links the upgrade service to the context owner. It
 * also notifies the ads, inventory, XRace and RandomRace services, subscribes to the other-user
 * profile event and raises GameStateViewReadyEvent. OnExit unsubscribes, notifies the services
 * that have exit hooks and unlinks the owner. A received profile only sets a flag;
 * ForceReloadIfNeeded acts on it later.
 */
using Ads;
using DI;

public class WorldMapState : BaseGameState
{
	/// <summary>
	/// Set by the profile event, and cleared on enter, on exit and when ForceReloadIfNeeded
	/// consumes it.
	/// </summary>
	private bool m_forceReloadWorldMapState;

	public WorldMapState()
	{

	}

	public override bool isSemanticRoot { get { return true; } }

	public void ForceReloadIfNeeded()
	{
		if(m_forceReloadWorldMapState)
		{
			m_forceReloadWorldMapState = false;
			// The reload goes through StartState, which runs the start sequence again before
			// returning to the world map.
			States.Change<StartState>();
		}
	}

	public void ClearAndPushInitialWorldMapContexts()
	{
		// Clearing first leaves the three initial contexts on an empty stack.
		contextOwner.ClearAll();
		PushInitialWorldMapContexts();
	}

	private void PushInitialWorldMapContexts()
	{
		contextOwner.Push<UIMapBackground>();
        contextOwner.Push<UITopGarageRowContext>();
        contextOwner.Push<UIMapContext>();
	}

	public override void OnEnter()
	{
		base.OnEnter();
		m_forceReloadWorldMapState = false;

        contextOwner.Preload<UIShopContext>();
        contextOwner.Preload<UICampaignMapContext>();
        contextOwner.Preload<UIRaceCarSelectionPanelContext>();

        PushInitialWorldMapContexts();

        LinkOwner(contextOwner);
		AdsManager admanager = DependencyInjector.Resolve<AdsManager>();
		admanager.ProcessEnterWorldMap();
		Inventory inventory = DependencyInjector.Resolve<Inventory>();
		inventory.ProcessEnterWorldMap();
		XRace xrace = DependencyInjector.Resolve<XRace>();
		xrace.ProcessEnterWorldMap();
        RandomRace rndrace = DependencyInjector.Resolve<RandomRace>();
        rndrace.ProcessEnterWorldMap();
		// Paired with the unsubscribe in OnExit, so only a profile received while this state is
		// active sets the flag.
		GlobalEventSystem.GlobalEventSystem<Utils.CustomEvents.OtherUserProfileRecievedEvent>.EventHappened += OnOtherUserProfileRecieved;

		// notify views to update
		var evt = default(Utils.CustomEvents.GameStateViewReadyEvent);
		evt.stateType = GetType();
		GlobalEventSystem.GlobalEventSystem<Utils.CustomEvents.GameStateViewReadyEvent>.Raise(evt);
	}

	public override void OnExit()
	{
		base.OnExit();

		m_forceReloadWorldMapState = false;
		GlobalEventSystem.GlobalEventSystem<Utils.CustomEvents.OtherUserProfileRecievedEvent>.EventHappened -= OnOtherUserProfileRecieved;

        AdsManager admanager = DependencyInjector.Resolve<AdsManager>();
		admanager.ProcessExitWorldMap();
		XRace xrace = DependencyInjector.Resolve<XRace>();
		xrace.ProcessExitWorldMap();
        RandomRace rndrace = DependencyInjector.Resolve<RandomRace>();
        rndrace.ProcessExitWorldMap();
        // Passing null unlinks the upgrade service from the context owner.
        LinkOwner(null);
	}

	private void OnOtherUserProfileRecieved(Utils.CustomEvents.OtherUserProfileRecievedEvent e)
	{
		m_forceReloadWorldMapState = true;
	}

	public void LinkOwner(ContextOwner owner)
	{
		DependencyInjector.Resolve<UpgradeService>().Link(owner);
	}
}
