/*
 * Starts the game flow: keeps the screen awake, resets the music playlists and, one frame later,
 * starts the tutorial state machine or changes to WorldMapState. OnInit injects its dependencies.
 */
using DI;
using Tutors;
using UnityEngine;
using System.Collections;

[AddComponentMenu("Scripts/States/Start")]
public class StartState : BaseState
{
	public StartState()
	{

	}

	public override void OnEnter()
	{
		base.OnEnter();
        GlobalInitialization();
        DependencyInjector.Resolve<SoundManager>().ResetPlaylists();
        StartCoroutine(GoToWorldMap());
	}

    private void GlobalInitialization()
    {
        Screen.sleepTimeout = ((int)SleepTimeout.NeverSleep); // This is for any scene
    }

    private IEnumerator GoToWorldMap()
    {
        yield return null;
        // When StartFSM returns true, this state makes no change itself.
        if (!TutorialHelper.StartFSM())
        {
            States.Change<WorldMapState>();
        }
    }

    public override void OnInit()
    {
	    base.OnInit();
        DependencyInjector.MakeDependenciesInjected(this);
    }
}
