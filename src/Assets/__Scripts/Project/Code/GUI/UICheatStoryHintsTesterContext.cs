/*
 * Modal cheat panel that lists every story hint by name. On test it finds the selected hint, goes
 * back twice, and on the next frame queues a GameEvent_GameStoryHint for that hint with
 * GameNotifyManager.
 */
using DB.Meta;
using GlobalE3DEffect;
using GlobalEventSystem;
using UI;
using UI.Context;
using UnityEngine;
using UnityEngine.UI;
using UnityToolbag;
using Utils.Timers;

public class UICheatStoryHintsTesterContext : BaseContext
{
	public Dropdown hintsDropdown;

	private GameStoryManager m_gameStoryManager;

	#region Callbacks

	public override ContextPreferredOrder preferredDisplayOrder { get { return ContextPreferredOrder.ModalWindow; } }

	private void Awake()
	{
		m_gameStoryManager = DI.DependencyInjector.Resolve<GameStoryManager>(); ;
	}

	public override void OnActivate()
	{
		base.OnActivate();

		var allStoryHints = m_gameStoryManager.QueryAllStoryHints();

		hintsDropdown.options =
			allStoryHints.Map( hint => new Dropdown.OptionData( hint.name ) );
		
	}

	public void OnTestStoryHint()
	{
		if( hintsDropdown.options.Count == 0 )
		{
			return;
		}

		var allStoryHints = m_gameStoryManager.QueryAllStoryHints();

		var selectedHintItem = hintsDropdown.options[ hintsDropdown.value ];
		// The hints are queried again and matched on the option's text, so the selection depends
		// on hint names, not on their positions.
		var hint = allStoryHints.Find( item => item.name == selectedHintItem.text );
		if( hint != null )
		{
			Back();
			Back();

			TimeController.RunCoroutine( CoroutineUtilities.CallOnNextFrame( () =>
			{
				GameEvent_GameStoryHint gameEvent = new GameEvent_GameStoryHint();
				gameEvent.Init( hint );
				GameNotifyManager.instance.AddGameEvent( gameEvent );
			} ) );
		}
	}
	#endregion
}
