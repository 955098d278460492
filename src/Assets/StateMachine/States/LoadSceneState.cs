/*
 * Parent state for loading: it shows the loading screen on enter, hides it on exit, and runs scene
 * loads as coroutines. Once a load is done, transient DI entities are dropped and one frame passes
 * before the callback.
 */
using System;
using System.Collections;
using DI;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadSceneState : BaseState
{
	public LoadSceneState()
	{
	}

	public override void OnEnter()
	{
		base.OnEnter();
		LoadingScreen.Show();
	}

	public override void OnExit()
	{
		base.OnExit();
		LoadingScreen.Hide();
	}

	public void LoadScene(string sceneName, Action onLoaded)
	{
		// Leaving this state stops the coroutine through the base OnExit, and then onLoaded is not
		// called.
		StartCoroutine(LoadSceneProcess(sceneName, onLoaded));
	}

	private IEnumerator LoadSceneProcess(string sceneName, Action onLoaded)
	{
		AsyncOperation operation = SceneManager.LoadSceneAsync(sceneName);
		if (operation != null)
		{
			while (!operation.isDone)
			{
				yield return null;
			}
		}

		DependencyInjector.ForgetTransientEntities();
		yield return null;
		onLoaded.Call();
	}
}
