/*
 * Sets up a race, runs it through later states, and tears it down when the state machine leaves.
 * OnEnter creates the race context from the current level data, prepares AI, rendering singletons,
 * the seeded track, the speed map, boosters and the race manager, and counts a stage attempt in
 * save data. It then switches music, raises BeforeRaceStartedEvent and moves to RaceStartState at
 * the end of the frame. OnExit undoes this and destroys the context. m_ctx holds
 * RaceGameCtx.instance between the two calls.
 */
using Cars;
using UnityEngine;
using System.Collections;
using Rendering;
using SaveData;
using DB.Meta;
using DB;
using DI;
using DynamicModels;
using GlobalEventSystem;
using Levels;
using Utils.CustomEvents;


public sealed class RaceRootState : BaseGameState
{
	[Dependency]
	private BaseModel m_baseModel;
	RaceGameCtx m_ctx;

	public RaceRootState()
	{

	}

	public override bool isNonReturnable { get { return true; } }

	public override void OnEnter()
	{
		base.OnEnter();
		CurrentLevelData levelData = DynamicModelManager.Get<CurrentLevelData>();

		RaceGameCtx.Create(contextOwner, levelData);
		m_ctx = RaceGameCtx.instance;

		m_ctx.aiManager.Init();

		TrackRender.CreateInstance();
		RealtimeReflections.CreateInstance();

		// A zero seed in a free race only logs an error; the track is still built with seed 0.
		if (RaceContextData.IsFreeRace() && m_ctx.levelData.seed == 0)
		{
			Debug.LogError("[Free Race] The value of 'seed' must be greater than 0 to ensure a stable run for the ghost. " +
				$"Current Stage:{m_ctx.stageMeta.id}, Path: {m_ctx.stageMeta.levelResourcePath}");
		}

		LevelTrackGenerator generator = new LevelTrackGenerator(m_ctx.levelData, m_ctx.stageMeta);
		m_ctx.trackBuilder.BuildTrack(TrackBuilder.WorkMode.LimitedLength, m_ctx.levelData.seed, generator);

		// The speed map reads the track builder, so it must be initialized after BuildTrack.
		m_ctx.speedMapCalculator.Init(m_ctx.trackBuilder);
		m_ctx.boostersManager.SwitchSelectedBoostersToActive();


		m_ctx.raceManager.Init(m_ctx.stageMeta);

		contextOwner.Preload<UIRaceWindowContext>();
		contextOwner.Preload<UITutorialEventListenerContext>();
		SaveDataProxy proxy = DependencyInjector.Resolve<SaveDataProxy>();
		StageStatisticsSaveData stageStat = proxy.Get<StageStatisticsSaveData>();
		// With no last stage, no attempt is counted, but a special-race attempt can still be added
		// below.
		if(RaceContextData.lastStage != null)
		{
			int stageId = RaceContextData.lastStage.id;
			stageStat.AddOneTry(stageId);
		}

		if (RaceContextData.IsLastRaceSpecial())
			stageStat.AddSpecialOneTry(RaceContextData.lastRaceType);

        DependencyInjector.Resolve<SoundManager>().SetMusicPlaylist("Race", true);
        GlobalEventSystem<BeforeRaceStartedEvent>.Raise(default);
        // The switch to RaceStartState waits for the end of the frame, so it does not happen
        // inside OnEnter.
        StartCoroutine(GoRaceStartState());
	}

	public override void OnExit()
	{
		base.OnExit();

		// The bool casts skip any manager that is missing instead of calling it.
		if ((bool)m_ctx.raceManager)
			m_ctx.raceManager.Cleanup();

		if ((bool)m_ctx.aiManager)
			m_ctx.aiManager.Shutdown();

		if ((bool)m_ctx.trackBuilder)
			m_ctx.trackBuilder.ClearTrack();

		TrackRender.DestroyInstance();
		RealtimeReflections.DeleteInstance();
		GlobalEventSystem<AfterRaceFinishedEvent>.Raise();
		DependencyInjector.Resolve<SoundManager>().SetMusicPlaylist("Garage", true);
		// The context is destroyed only after the managers taken from it are cleaned up.
		RaceGameCtx.Destroy();
		m_ctx = null;
	}

	/// <summary>
	/// Only a pause (true) is forwarded to the context owner; resuming does nothing here.
	/// </summary>
	private void OnApplicationPause(bool pauseState)
	{
		if (pauseState)
		{
			contextOwner.HandlePause();
		}
	}

	IEnumerator GoRaceStartState()
	{
		yield return new WaitForEndOfFrame();
		States.Change<RaceStartState>();
	}
}
