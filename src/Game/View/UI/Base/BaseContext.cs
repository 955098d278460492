/*
 * Base class for UI contexts held by a ContextOwner. Initialize stores the owner, Activate and
 * Deactivate set isActive and call the virtual hooks, and Back goes through a
 * NavigationHistoryManager resolved from DependencyInjector. OnActivate records whether the top
 * panel's back button was visible, injects dependencies and applies backButtonDisplayMode;
 * Deactivate hides the GameObject and restores the recorded visibility. Initialize must run before
 * Activate, Deactivate or Exit, because they read owner. Overrides of OnActivate skip the
 * recording and injection unless they call base.
 */
using DG.Tweening;
using DI;
using UI;
using UnityEngine;

public abstract class BaseContext : MonoBehaviour
{
	public ContextOwner       owner { get; private set; }
	public bool               isActive { get; private set; }
	public virtual UI.Context.ContextPreferredOrder preferredDisplayOrder => UI.Context.ContextPreferredOrder.Default;
	public virtual bool       isAnimatedBack => false;
	public virtual bool       shouldPauseMainRender => false;
	public virtual BackButtonDisplayMode backButtonDisplayMode => BackButtonDisplayMode.DontCare;
	/// <summary>
	/// Captured in OnActivate so that Deactivate can restore the back-button state that was shown
	/// before this context.
	/// </summary>
	private bool m_topPanelBackButtonVisible;
	
	public System.Action<int> StateChangedEvent;

	public virtual bool IsBlockingGoingBack(bool isPhysicalKey)
	{
		return false;
	}
	
	public void Initialize(ContextOwner contextOwner)
	{
		owner = contextOwner;
	}

	public void Back()
	{
		var navHistoryManager = DependencyInjector.Resolve<NavigationHistoryManager>();
		navHistoryManager.GoBack();
	}

	public virtual void AnimatedBack()
	{
		Back();
	}

	public void BringForwardByDepth()
	{
		gameObject.transform.SetAsLastSibling();
	}

	protected void UpdateBackButtonState()
	{
		UpdateBackButtonState(backButtonDisplayMode);
	}

	protected void UpdateBackButtonState(BackButtonDisplayMode mode)
	{
		var topPanel = owner.Get<UITopGarageRowContext>();
		if (topPanel == null) return;

		// DontCare and any other mode leave the button as it is.
		switch (mode)
		{
			case BackButtonDisplayMode.Show:
				topPanel.SetBackButtonVisible(true);
				break;
			case BackButtonDisplayMode.Hide:
				topPanel.SetBackButtonVisible(false);
				break;
		}
	}
	
	public virtual void OnActivate()
	{
		var topPanel = owner.Get<UITopGarageRowContext>();
		if (topPanel != null)
		{
			m_topPanelBackButtonVisible = topPanel.IsBackButtonVisible();
		}
		
		DependencyInjector.MakeDependenciesInjected(this);
		UpdateBackButtonState();
	}

	public void Activate()
	{
		isActive = true;
		OnActivate();
	}
	
	public virtual void OnDeactivate()
	{
	}
	
	public void Deactivate()
	{
		OnDeactivate();
		gameObject.SetActive(false);
		isActive = false;
		
		var topPanel = owner.Get<UITopGarageRowContext>();
		if (topPanel != null)
		{
			topPanel.SetBackButtonVisible(m_topPanelBackButtonVisible);
		}
	}

	public virtual void Preload()
	{
	}
	
	public virtual void OnPause()
	{
	}
	
	public virtual void OnResume()
	{
	}

	public virtual bool OnEscape()
	{
		return false;
	}

	public virtual void Exit()
	{
		owner.Pop();
	}
}
