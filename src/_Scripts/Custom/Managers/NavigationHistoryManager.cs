/*
 * Tracks a back stack of game states, and for each state the context actions run while it was
 * current. Escape or GoBack first lets the context close its own items, and otherwise returns to
 * the previous state. StateLoadedWithContext is the entry point on each state load: it swaps the
 * context subscription, then pushes or clears stack entries and replays the actions recorded for a
 * revisited state. GoBackAvailabilityChangedEvent is raised after each load, after each back step
 * and on each change to the context's shown stack.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UI;
using UnityEngine;

public class NavigationHistoryManager : MonoBehaviour
{
    public event Action<bool> GoBackAvailabilityChangedEvent;
    public event Action PreBackEvent;
    public event Action BackEvent;
    public ContextOwner contextOwner
    {
        get { return m_contextOwner; }
    }
    
    /// <summary>
    /// One stack entry holds the state to return to, plus the actions run against the context while
    /// that state was on top, kept in order so they can be replayed.
    /// </summary>
    private class StateChangeInteraction
    {
        public StateChangeInteraction(BaseGameState state)
        {
            gameState = state;
            stackActionsList = new List<Action<ContextOwner>>();
        }
        
        public BaseGameState gameState
        { get; private set; }
        public List<Action<ContextOwner>> stackActionsList
        { get; private set; }
        
        public void TryToGoBack()
        {
            // On game state change
            if (gameState != null)
            {
                States.Change(gameState);
            }
        }

        public void AddActionToStackList(Action<ContextOwner> action)
        {
            stackActionsList.Add(action);
        }

        public void RemoveLastAction()
        {
            // Pairs with a back step that the context handled itself, keeping this list in step
            // with the items the context has shown.
            stackActionsList.PopLast();
        }

        public void RemoveAllActions()
        {
            stackActionsList.Clear();
        }
    }
    
    private ContextOwner                        m_contextOwner;
    private List<StateChangeInteraction>        m_interactionStack = new List<StateChangeInteraction>();
    
    public void GoBack()
    {
        // Passes isPhysicalKey as false, so a blocked back from here never calls OnEscape on the
        // top context item.
        OnProcessEscape();
    }
    
    public void StateLoadedWithContext(BaseGameState state, ContextOwner contextOwner)
    {
        // The context is set first because the availability check and the replayed actions in
        // HandleNewState act on the new context.
        HandleNewContext(contextOwner);
        HandleNewState(state);
    }

    public void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            OnProcessEscape(true);
        }
    }

    public void AddAndExecuteStackActionToCurrentState(Action<ContextOwner> action)
    {
        // The action runs even when there is no entry; it is recorded only when the last entry is
        // non-null.
        action.Call(m_contextOwner);
        var last = m_interactionStack.Last();
        if (last != null)
        {
            last.AddActionToStackList(action);
        }
    }

    private bool IsUILockedOrTutorialDisablesBack()
    {
        return GameUI.isLocked || !Tutors.TutorialHelper.CanBack(m_contextOwner);
    }

    public bool CanGoBack()
    {
        if (IsUILockedOrTutorialDisablesBack())
        {
            return false;
        }
        
        // Back is allowed when the context has something to close or at least two states are
        // stacked; one state with nothing shown gives false.
        return (m_contextOwner != null && m_contextOwner.CanGoBack()) || m_interactionStack.Count >= 2;
    }

    public void ClearActionStackFor<T>() where T: BaseGameState
    {
        // Matches the exact runtime type, so a state that derives from T is not cleared, and only
        // the first match is cleared.
        var stateInteraction = m_interactionStack.Find(item => item.gameState.GetType() == typeof(T));
        if (stateInteraction != null)
        {
            stateInteraction.RemoveAllActions();
        }
    }

    [ContextMenu("Log top context")]
    void LogTopContext()
    {
        Debug.Log(contextOwner.GetTopContextItem());
    }

    [ContextMenu("Log top context (skip non user)")]
    void LogTopContextSkipNonUser()
    {
        Debug.Log(contextOwner.GetTopContextItem(true));
    }

    [ContextMenu("Log Stack")]
    void LogContextStack()
    {
    }

    void TryNotifyEscapePressedToTopContext(bool isPhysicalKey)
    {
        // Only a real Escape key press, with the UI unlocked and the tutorial allowing back,
        // reaches the top context item.
        if (!isPhysicalKey || IsUILockedOrTutorialDisablesBack())
            return;

        var topContextItem = m_contextOwner.GetTopContextItem();
        if (topContextItem != null)
        {
            topContextItem.OnEscape();
        }
    }

    private void OnProcessEscape(bool isPhysicalKey = false)
    {
        var canGoBack = CanGoBack();
        if (!canGoBack)
        {
            TryNotifyEscapePressedToTopContext(isPhysicalKey);
            return;
        }

        PreBackEvent.Call();

        // If handled by context
        var handledByContext = m_contextOwner != null && m_contextOwner.HandleEscape(isPhysicalKey);
        if (handledByContext)
        {
            // Return
            var last = m_interactionStack.Last();
            if (last != null)
            {
                // A handled escape removes the newest recorded action of the current state, so
                // that action is not replayed on return.
                last.RemoveLastAction();
            }
        }
        // If not handled by context
        else if(m_interactionStack.Count >= 2)
        {
            // Kill current
            m_interactionStack.PopLast();
            
            // Go back to prev
            var last = m_interactionStack.Last();
            last.TryToGoBack();
        }
  
        if (canGoBack)
        {
            BackEvent.Call();
        }

        GoBackAvailabilityChangedEvent.Call(CanGoBack());
    }

    private void HandleNewState(BaseGameState state)
    {
        // Taken before the stack changes. A revisited state's entry is removed here so it is added
        // again at the top; for example, loading A, B, then A leaves [B, A], with A's actions
        // replayed.
        var pendingActions = GetPendingActions(state);
        // A non-returnable state empties the stack and is not added, so nothing below it can be
        // reached with back.
        if (state.isNonReturnable)
        {
            m_interactionStack.Clear();
        }
        else
        {
            // If this is root semantic then - drop all interactions
            if (state.isSemanticRoot)
            {
                m_interactionStack.Clear();
            }

            // Add item to the stack
            m_interactionStack.Add(new StateChangeInteraction(state));
        }
        
        GoBackAvailabilityChangedEvent.Call(CanGoBack());

        // Replay goes through AddAndExecuteStackActionToCurrentState, so each action runs again
        // and is recorded on the new top entry.
        for (var i = 0; i < pendingActions.Count; i++)
        {
            AddAndExecuteStackActionToCurrentState(pendingActions[i]);
        }
    }
    
    private List<Action<ContextOwner>> GetPendingActions(BaseGameState state)
    {
        // Matched by reference to the state object, not by type.
        var item = m_interactionStack.Find(i => i.gameState == state);
        if (item != null)
        {
            m_interactionStack.Remove(item);
            return item.stackActionsList;
        }
        return new List<Action<ContextOwner>>();
    }

    private void HandleNewContext(ContextOwner contextOwner)
    {
        // Kill old manager
        if (m_contextOwner != null)
        {
            // Unsubscribing the old context stops its stack changes from raising availability
            // events once the new context is set.
            m_contextOwner.ShownStackChangedEvent -= OnShownOrderStackChanged;
        }
        
        // Set new one
        m_contextOwner = contextOwner;
        // contextOwner must be non-null here.
        m_contextOwner.ShownStackChangedEvent += OnShownOrderStackChanged;
    }
    
    private void OnShownOrderStackChanged()
    {
        GoBackAvailabilityChangedEvent.Call(CanGoBack());
    }
}
