/*
 * Runs a modal that lets the player pick local or server progress when a sync conflict occurs.
 * Show pushes the panel, and then Link sets the default choice to Cancel, stores the callback, and
 * loads both progress snapshots from SyncManager into the two sub-panels. Picking a side goes
 * through CheckProceedResolve. If the chosen progress compares lower than the other, a yes/no
 * warning appears first; otherwise the choice is stored and the panel goes Back. OnDeactivate
 * hands the stored choice to the callback once, then clears the callback.
 */
using DI;
using UnityEngine;
using UI.Context;
using Utils.UI.Context;

public class UISyncSelectProgressModalPanel : BaseContext
{
    public UISyncProgressPanel localProgressPanel;
    public UISyncProgressPanel serverProgressPanel;

    /// <summary>
    /// Cleared after its single call, so a later deactivation does not report again.
    /// </summary>
    private System.Action<SyncUserChoice> m_userChoiceActionToDownload;
    /// <summary>
    /// Stays Cancel until a selection is confirmed.
    /// </summary>
    private SyncUserChoice m_userChoice;
    private ProgressEssence m_localProgress;
    private ProgressEssence m_serverProgress;

    public override ContextPreferredOrder preferredDisplayOrder
    {
        get
        {
            return ContextPreferredOrder.ModalWindow;
        }
    }

    //==========================
    // PUBLIC
    //==========================  

    public override void OnActivate()
    {
        base.OnActivate();
    }

    public override void OnDeactivate()
    {
        base.OnDeactivate();
        if (m_userChoiceActionToDownload != null)
        {
            // On Cancel, the current modal window is also closed before the callback runs.
            if (m_userChoice == SyncUserChoice.Cancel)
            {
                UIModalWindowContext.CloseCurrentModalWindow();
            }
            m_userChoiceActionToDownload.Call<SyncUserChoice>(m_userChoice);
            m_userChoiceActionToDownload = null;
        }
    }

    //==========================
    // PRIVATE
    //==========================

    private void Link(System.Action<SyncUserChoice> userChoiceAction)
    {
        // Resets to Cancel for each showing, so closing without a confirmed pick reports Cancel.
        m_userChoice = SyncUserChoice.Cancel;
        m_userChoiceActionToDownload = userChoiceAction;
        var syncMngr = DependencyInjector.Resolve<SyncManager>();
        m_localProgress = syncMngr.GetLocalProgress();
        m_serverProgress = syncMngr.GetConflictProgress();
        localProgressPanel.Init(m_localProgress);
        serverProgressPanel.Init(m_serverProgress);
    }

    public void OnSelectLocalProfile()
    {
        CheckProceedResolve(SyncUserChoice.Local);
    }

    public void OnSelectServerProfile()
    {
        CheckProceedResolve(SyncUserChoice.Server);
    }

    private void CheckProceedResolve(SyncUserChoice choice)
    {
        // The choice is written only when this action runs, so answering no to the warning leaves
        // the stored choice unchanged.
        System.Action resolveDecisionAction = () =>
        {
            m_userChoice = choice;
            Back();
        };

        bool isSelectedProgressIsBad = IsSelectedProgressIsBad(choice);
        if (!isSelectedProgressIsBad)
        {
            resolveDecisionAction.Call();
            return;
        }
        UIModalWindowContext.Show(owner,
            "#ui_warning", 
            "#ui_sync_bad_progress_selected", 
            "#ui_yes", 
            "#ui_no", 
            resolveDecisionAction, 
            null);
    }

    private bool IsSelectedProgressIsBad(SyncUserChoice choice)
    {
        var selectedProgress = choice == SyncUserChoice.Local ? m_localProgress : m_serverProgress;
        var unSelectedProgress = choice == SyncUserChoice.Local ? m_serverProgress : m_localProgress;
        // Relies on ProgressEssence's < operator; choosing the side that compares lower triggers
        // the warning.
        return selectedProgress < unSelectedProgress;
    }

    //==========================
    // PUBLIC STATIC
    //==========================

    public static void Show(ContextOwner owner, System.Action<SyncUserChoice> userChoiceAction)
    {
        // Link must run after Push, because it fills the sub-panels of the pushed instance.
        var panel = owner.Push<UISyncSelectProgressModalPanel>();
        panel.Link(userChoiceAction);
    }
}
