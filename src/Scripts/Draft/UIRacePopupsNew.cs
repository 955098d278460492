/*
 * Plays race-end and drop-out popups in response to global race events. Awake subscribes to
 * race-ended and racer-dropped-out events, plus violator-dropped-out events in police mode, and
 * OnDestroy removes the same set. Popups form two groups, finish and intermediate; showing one
 * kills every animator in its own group first, so only one popup per group plays at a time.
 */
using UI.Animation.TweenedComponents;
using UnityEngine;

using Utils.CustomEvents;

using Races;
public class UIRacePopupsNew : MonoBehaviour
{
	public AudioClip raceEndClip;
	[Space(15)]
	public FailedMessageAnimator failedMessage;
	public FinishMessageAnimator finishMessage;
	public RivalDroppedOutAnimator rivalDroppedOut;

	[Header("Police Mode")]
	public FinishMessageAnimator	policeFinishMessage;
	public RivalDroppedOutAnimator	policeRivalDamaged;
	public RivalDroppedOutAnimator	policeRivalNeutralized;

	/// <summary>
	/// Cached in Awake so OnDestroy removes exactly the handlers that were added.
	/// </summary>
	bool m_isPoliceMode;

	void Awake()
	{
		GlobalEventSystem.GlobalEventSystem<RacerCarDroppedOutEvent>.EventHappened += OnRacerCarDroppedOut;
		GlobalEventSystem.GlobalEventSystem<RaceEndedEvent>.EventHappened += OnRaceEnded;

		m_isPoliceMode = RaceGameCtx.IsPoliceMode();
		if (m_isPoliceMode)
		{
			GlobalEventSystem.GlobalEventSystem<ViolatorCarDroppedOutEvent>.EventHappened += OnViolatorCarDroppedOut;
		}
	}

	void OnDestroy()
	{
		GlobalEventSystem.GlobalEventSystem<RacerCarDroppedOutEvent>.EventHappened -= OnRacerCarDroppedOut;
		GlobalEventSystem.GlobalEventSystem<RaceEndedEvent>.EventHappened -= OnRaceEnded;

		if (m_isPoliceMode)
		{
			GlobalEventSystem.GlobalEventSystem<ViolatorCarDroppedOutEvent>.EventHappened -= OnViolatorCarDroppedOut;
		}

	}

	/// <summary>
	/// The outcome is read from the current race summary, not from the event.
	/// </summary>
	void OnRaceEnded(RaceEndedEvent ev)
	{
		//NOTE: It only supports single player finish atm.
		if (DynamicModels.Data.RaceSummary.current.isCompletionSuccessful)
		{
			ShowFinishMessage();
		}
		else
		{
			ShowFailedMessage();
		}
	}

	void OnRacerCarDroppedOut(RacerCarDroppedOutEvent ev)
	{
		// A player drop-out shows the failed popup; rival drop-outs show a popup only outside
		// police mode.
		if (ev.isPlayerCar)
		{
			ShowFailedMessage();
		}
		else if (!m_isPoliceMode)
		{
			//We should only show rival dropped out in non police mode
			ShowRivalDroppedOutMessage();
		}
	}


	void ShowFailedMessage()
	{
		DeactivateFinishPopups();
		failedMessage.PlaySequence();
		SoundFxManager.PlayUI(raceEndClip);
	}

	void ShowFinishMessage()
	{
		DeactivateFinishPopups();
		// Reads the police mode again instead of using the cached flag.
		FinishMessageAnimator targetPopup =  RaceGameCtx.IsPoliceMode() ? policeFinishMessage
																		: finishMessage;

		targetPopup.PlaySequence();
		SoundFxManager.PlayUI(raceEndClip);
	}

	void ShowRivalDroppedOutMessage()
	{
		DeactivateIntermediatePopups();
		rivalDroppedOut.PlaySequence();
	}

	void DeactivateAllPopups()
	{
		DeactivateFinishPopups();
		DeactivateIntermediatePopups();
	}

	void DeactivateFinishPopups()
	{
		failedMessage.Kill();
		finishMessage.Kill();
		policeFinishMessage.Kill();
	}

	void DeactivateIntermediatePopups()
	{
		rivalDroppedOut.Kill();
		policeRivalDamaged.Kill();
		policeRivalNeutralized.Kill();
	}

	void OnViolatorCarDroppedOut(ViolatorCarDroppedOutEvent ev)
	{
		ShowViolatorDroppedOutMessage(ev.carDroppedOutType);
	}

	void ShowViolatorDroppedOutMessage(CarDroppedOutType carDroppedOutType)
	{
		DeactivateIntermediatePopups();

		// Damaged shows policeRivalDamaged; every other drop-out type shows
		// policeRivalNeutralized.
		RivalDroppedOutAnimator targetPopup = carDroppedOutType == CarDroppedOutType.Damaged
												? policeRivalDamaged : policeRivalNeutralized;

		targetPopup.PlaySequence();
	}

}
