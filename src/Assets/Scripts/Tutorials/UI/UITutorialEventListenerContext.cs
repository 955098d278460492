/*
 * Waits for the first CopActivatedEvent after Awake, then unsubscribes and tells the tutorial FSM
 * to run its police-meeting step for this context's owner.
 */
using GlobalEventSystem;
using UI;
using UnityEngine.Assertions;
using Utils.CustomEvents;

public class UITutorialEventListenerContext : BaseContext
{
    #region Unity lifecycle

    private void Awake()
    {
        GlobalEventSystem.GlobalEventSystem<CopActivatedEvent>.EventHappened += OnCopActivated;
    }

    #endregion

    #region Callbacks

    private void OnCopActivated(CopActivatedEvent copActivatedEvent)
    {
        GlobalEventSystem.GlobalEventSystem<CopActivatedEvent>.EventHappened -= OnCopActivated;
        Tutors.TutorialHelper.GetFSM().ProcessMeetPolice(owner);
    }

    private void OnDestroy()
    {
        // Drops the subscription if the context is destroyed before any cop activates.
        GlobalEventSystem.GlobalEventSystem<CopActivatedEvent>.EventHappened -= OnCopActivated;
    }
    #endregion
}
