/*
 * Base for states that own a ContextOwner for their UI and may need a scene. The owner is taken
 * from the children on first access, or created as a child named after the state. It is hidden at
 * init, shown on enter and hidden on exit, and released in both cases. If a scene is set and is
 * not active, it is loaded on enter. After entering, the state and its owner go to
 * NavigationHistoryManager when one is resolved.
 */
using DI;
using UnityEngine;
using UnityEngine.SceneManagement;

public abstract class BaseGameState : BaseState
{
	// The scene the state is shown in (none: any scene): entered from another scene, it loads in place of that one.
	[SerializeField] protected string m_sceneName;
	private ContextOwner m_contextOwner;

	public ContextOwner contextOwner
	{
		get
		{
			if (m_contextOwner == null)
				m_contextOwner = CreateContextOwner();
			return m_contextOwner;
		}
	}

	public virtual bool isSemanticRoot { get { return false; } }

	public virtual bool isNonReturnable { get { return false; } }

	public override void OnInit()
	{
		base.OnInit();
		SetContextOwnerActive(false);
	}

	public override void OnEnter()
	{
		base.OnEnter();
		if (!string.IsNullOrEmpty(m_sceneName) && SceneManager.GetActiveScene().name != m_sceneName)
			States.State<LoadSceneState>().LoadScene(m_sceneName, LoadingScreen.Hide);
		SetContextOwnerActive(true);
		contextOwner.Release();
	}

	public override void OnExit()
	{
		base.OnExit();
		contextOwner.Release();
		SetContextOwnerActive(false);
	}

	// Вызывается после входа: история навигации получает состояние и его экраны
	public override void OnEntered()
	{
		base.OnEntered();
		var navigation = DependencyInjector.Resolve<NavigationHistoryManager>();
		if (navigation != null)
			navigation.StateLoadedWithContext(this, contextOwner);
	}

	private void SetContextOwnerActive(bool value)
	{
		// An owner on the state's own object is left alone, since deactivating it would also
		// disable the state.
		if (contextOwner.gameObject != gameObject)
			contextOwner.gameObject.SetActive(value);
	}

	private ContextOwner CreateContextOwner()
	{
		var owner = GetComponentInChildren<ContextOwner>(true);
		if (owner == null)
		{
			// A RectTransform is included so the new owner can sit in a UI hierarchy.
			var go = new GameObject(name + " UI", typeof(RectTransform));
			go.transform.SetParent(transform, false);
			owner = go.AddComponent<ContextOwner>();
		}
		return owner;
	}
}
