/*
 * Tracks special X races: which race chains and cars belong to them, how many tries a stage has
 * left, and one shared lock timer. Chain ids are taken from the meta model through CampaignsIds
 * and cached, and so are the cars derived from them. ProcessRaceResult starts the lock timer for
 * the next stage after a win, or for the same stage once a loss leaves no tries. UpdateTimers, run
 * at Start, on ForceUpdateTimers and periodically while the world map is active, reports the time
 * left; once it runs out, it removes the timer and resets the tries.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using DB;
using DB.Globals;
using DB.Meta;
using DI;
using SaveData;
using UnityEngine;

public class XRace : MonoBehaviour
{
	/// <summary>
	/// One timer name serves every stage, so the stage a timer belongs to is the save's current
	/// stage id.
	/// </summary>
	private const string LOCK_TIMER_NAME = "x_race_lock_timer";

	public event Action<int, long> LockTimerChangedEvent;
	public event Action<int> LockTimerRemovedEvent;

	public static int xRaceMaxAttempts
	{
		get { return GlobalParams.instance.specialRacesParams.xRaceAttempts; }
	}

	private static long xRaceLockTime
	{
		get { return GlobalParams.instance.specialRacesParams.xRaceLockTime; }
	}

	private BaseModel m_model;
	private SaveDataProxy m_saveDataProxy;
	private TimeTracker m_timeTracker;

	private readonly Utils.Timers.RareUpdate m_rareUpdate = new Utils.Timers.RareUpdate(0.3f);
	private bool m_timersEnabled;

	private List<int> m_orderedChainIds;
	private List<int> m_carIds;
	private ReadOnlyCollection<PlayerCarMetaMivatro> m_cars;

	private XRacesSaveData saveData
	{
		get { return m_saveDataProxy.Get<XRacesSaveData>(); }
	}

	private void Awake()
	{
		m_model = DependencyInjector.Resolve<BaseModel>();
		m_saveDataProxy = DependencyInjector.Resolve<SaveDataProxy>();
		m_timeTracker = DependencyInjector.Resolve<TimeTracker>();
	}

	private void Start()
	{
		UpdateTimers(true);
	}

	private void Update()
	{
		// Timers are updated only between ProcessEnterWorldMap and ProcessExitWorldMap, apart from
		// forced updates.
		if (m_timersEnabled && m_rareUpdate.IsReady(Time.deltaTime))
		{
			UpdateTimers(false);
		}
	}

	public void ProcessEnterWorldMap()
	{
		m_rareUpdate.Reset(-1f);
		m_timersEnabled = true;
	}

	public void ProcessExitWorldMap()
	{
		m_timersEnabled = false;
	}

	public void ForceUpdateTimers()
	{
		UpdateTimers(true);
	}

	public List<int> GetOrderedChainIds()
	{
		if (m_orderedChainIds == null)
		{
			m_orderedChainIds = new List<int>();
			foreach (var chain in m_model.QueryAll<RaceChainMetaMivatro>())
			{
				// Duplicate chain ids are skipped; the list is then sorted ascending and cached
				// for the component's life.
				if (CampaignsIds.IsValidXId(chain.id) && !m_orderedChainIds.Contains(chain.id))
				{
					m_orderedChainIds.Add(chain.id);
				}
			}
			m_orderedChainIds.Sort();
		}

		return m_orderedChainIds;
	}

	public List<int> GetXRaceCarIds()
	{
		if (m_carIds == null)
		{
			// There is one car id per chain, in chain order; GetXRaceCars drops ids that have no
			// car meta, so the two lists can differ in length.
			m_carIds = GetOrderedChainIds().ConvertAll(CampaignsIds.CarIdFromXId);
		}

		return m_carIds;
	}

	public ReadOnlyCollection<PlayerCarMetaMivatro> GetXRaceCars()
	{
		if (m_cars == null)
		{
			var cars = new List<PlayerCarMetaMivatro>();
			foreach (int carId in GetXRaceCarIds())
			{
				var car = m_model.FindById<PlayerCarMetaMivatro>(carId);
				if (car != null)
				{
					cars.Add(car);
				}
			}
			m_cars = cars.AsReadOnly();
		}

		return m_cars;
	}

	public int GetAttemptsLeftForStage(StageMetaMivatro stage)
	{
		if (stage == null)
		{
			return xRaceMaxAttempts;
		}

		var save = saveData;
		// Tries are saved only for the current stage; any other stage, like a null one, gets the
		// full count.
		return save.GetCurrentStageId() == stage.id ? save.GetAttemptsLeft() : xRaceMaxAttempts;
	}

	public bool DoesLockTimerExist(int stageId)
	{
		return saveData.GetCurrentStageId() == stageId && m_timeTracker.DoesTimerExist(LOCK_TIMER_NAME);
	}

	public long GetLockTimerSecondsLeft()
	{
		return m_timeTracker.DoesTimerExist(LOCK_TIMER_NAME) ? m_timeTracker.GetTimeLeft(LOCK_TIMER_NAME) : 0;
	}

	public bool IsStageInitiallyLocked(int stageId)
	{
		var save = saveData;
		// True only for a stage that was marked after a win, is still current and whose timer
		// still runs.
		return save.initiallyLocked && save.GetCurrentStageId() == stageId && DoesLockTimerExist(stageId);
	}

	public void ProcessRaceResult(StageMetaMivatro stage, bool isWin)
	{
		// Null stages and chains outside the X ids are ignored.
		if (stage == null || !CampaignsIds.IsValidXId(stage.raceChainId))
		{
			return;
		}

		var save = saveData;

		if (isWin)
		{
			// следующий этап открывается с блокировкой по таймеру
			var nextStage = m_model.QueryAll<StageMetaMivatro>().Find(s => s.raceChainId == stage.raceChainId && s.order == stage.order + 1);
			// A stage without a next one by order locks nothing.
			if (nextStage != null)
			{
				save.SetInitiallyLocked(nextStage.id);
				StartLockTimer(nextStage.id);
			}
			return;
		}

		int attemptsLeft = save.DecreaseAttempts(stage.id);
		// The stage locks when the returned count reaches zero or below.
		if (attemptsLeft <= 0)
		{
			StartLockTimer(stage.id);
		}
	}

	private void StartLockTimer(int stageId)
	{
		long lockTime = xRaceLockTime;
		m_timeTracker.SetupTimer(LOCK_TIMER_NAME, lockTime);
		// Listeners get the full lock time at once rather than at the next update.
		LockTimerChangedEvent.SafeCall(stageId, lockTime);
	}

	private void UpdateTimers(bool force)
	{
		// Unforced calls stop once the world map is left.
		if (!force && !m_timersEnabled)
		{
			return;
		}

		if (!m_timeTracker.DoesTimerExist(LOCK_TIMER_NAME))
		{
			return;
		}

		int stageId = saveData.GetCurrentStageId();
		long timeLeft = m_timeTracker.GetTimeLeft(LOCK_TIMER_NAME);

		// On expiry the timer is removed and the tries are reset before listeners are told, so
		// handlers see the reset state.
		if (timeLeft <= 0)
		{
			m_timeTracker.RemoveTimer(LOCK_TIMER_NAME);
			saveData.ResetAttempts();
			LockTimerRemovedEvent.SafeCall(stageId);
		}
		else
		{
			LockTimerChangedEvent.SafeCall(stageId, timeLeft);
		}
	}
}
