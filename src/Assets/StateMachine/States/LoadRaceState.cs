/*
 * Loads the level data for RaceContextData.lastStage, then the race scene through LoadSceneState,
 * and changes to RaceRootState once the scene is in if this state is still current. A missing
 * stage or level data, or a failed level load, logs an error and goes back to WorldMapState.
 */
using DynamicModels;
using UnityEngine;

public class LoadRaceState : BaseState
{
	[SerializeField] private string m_raceSceneName = "Race";

	public LoadRaceState()
	{
	}

	public void LoadRace()
	{
		States.Change(this);
	}

	public override void OnEnter()
	{
		base.OnEnter();

		var stage = RaceContextData.lastStage;
		var levelData = DynamicModelManager.Get<CurrentLevelData>();
		if (stage == null || levelData == null || !levelData.LoadLevel(stage.levelResourcePath, stage))
		{
			Debug.LogError("LoadRaceState: cannot load level " + (stage != null ? stage.levelResourcePath : "(no stage)"));
			States.Change<WorldMapState>();
			return;
		}

		var loadSceneState = parentState as LoadSceneState;
		// Uses the parent state when it is a LoadSceneState, else looks one up.
		if (loadSceneState == null)
			loadSceneState = States.State<LoadSceneState>();

		loadSceneState.LoadScene(m_raceSceneName, OnRaceSceneLoaded);
	}

	private void OnRaceSceneLoaded()
	{
		// If another change happened during the load, the callback does nothing.
		if (isCurrent)
			States.Change<RaceRootState>();
	}
}
