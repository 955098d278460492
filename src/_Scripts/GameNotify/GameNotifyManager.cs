/*
 * Keeps a priority-sorted queue of notification events for a singleton, writes it to
 * GameNotifySaveData after every change, and shows one event at a time. Awake injects the
 * dependencies that Load in Start needs, then a coroutine loops: it waits while the current
 * event's IsShowDone is false, then retries TryShowNextEvent, idling between tries. Each try maps
 * the active game state and top UI context to a GameNotifyEvent.State and shows the first queued
 * event that accepts it. The queue is reloaded from save data when player data arrives from the
 * server.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using DG.Tweening;
using DI;
using JetBrains.Annotations;
using SaveData;
using UI;
using UnityEngine;
using Utils;
using Diagnostics = System.Diagnostics;

public class GameNotifyManager : MonoBehaviour
{
	/// <summary>
	/// Idle time between show attempts in real seconds; it is cut into intermediatePeriodSteps
	/// slices so the wait can end early.
	/// </summary>
	public float updatePeriod = 1.0f;
	public int intermediatePeriodSteps = 8;
	private GameNotifySaveData m_noticeSaveData;
	private List<GameNotifyEvent> m_events = new List<GameNotifyEvent>();

	public GameNotifyEvent currentEvent
	{
		get { return m_currentEvent; }
	}
	private GameNotifyEvent m_currentEvent;

	[Dependency]
	protected SaveDataProxy m_saveDataProxy;

	[Dependency]
	protected NavigationHistoryManager m_navigationHistoryManager;

	private float m_leftWaitTime;

	#region Unity

	public static GameNotifyManager instance
	{
		get;
		private set;
	}

	private void Awake()
	{
		instance = this.InitInstance(instance);

		DependencyInjector.MakeDependenciesInjected(this);

		Utils.CustomEvents.PlayerDataHasAppliedFromServerEvent.EventHappened += OnPlayerDataDownloaded;
	}

	private void Start()
	{
		Load();

		StartCoroutine(GameNotifyEventCoroutine());

		States.onEnterToNewState += OnEnterToNewState;
	}

	public static bool IsBusy()
	{
		return instance.m_currentEvent != null;
	}

	private void OnEnterToNewState(BaseState state)
	{
		// Entering any state other than scene loading or a race zeroes the remaining wait, which
		// ends the idle wait after its current slice.
		var needDehileWaitState = (state is LoadSceneState || state is RacePlayState);
		if (!needDehileWaitState)
		{
			this.m_leftWaitTime = 0.0f;
		}
	}

	private void OnDestroy()
	{
		Utils.CustomEvents.PlayerDataHasAppliedFromServerEvent.EventHappened -= OnPlayerDataDownloaded;
		instance = this.ReleaseInstance(instance);
	}

	#endregion

	#region SaveLoadStorage

	private void Load()
	{
		m_noticeSaveData = m_saveDataProxy.Get<GameNotifySaveData>();

		// Queued events are released before clearing so none is left inited; the current event is
		// not touched.
		for (int i = 0; i < m_events.Count; i++)
		{
			m_events[i].Release();
		}
		m_events.Clear();
		RestoreEventListFromSaveData();
	}

	private void SerializeEventsToSaveData()
	{
		if (m_noticeSaveData == null)
			m_noticeSaveData = m_saveDataProxy.Get<GameNotifySaveData>();

		// Save data always mirrors the whole queue: blocks are rebuilt from scratch, then
		// ForceSave raises DataInvalidatedEvent.
		m_noticeSaveData.dataBlocks.Clear();
		for (int i = 0; i < m_events.Count; ++i)
		{
			GameNotifyEvent gameEvent = m_events[i];

			// элемент списка мог оказаться null если некоторое время назад
			// экземпляр события убил сам себя по GameObject == null
			// поэтмоу нужно симулировать "рекурсивное нажатие" Del в Inspector
			// я просто убираю из списка элемент (slow, but ok)
			if (gameEvent == null)
			{
				// The i-- keeps the loop from skipping the element that shifts into slot i.
				m_events.RemoveAt(i--);
				continue;
			}

			var block = gameEvent.GetSaveData();
			// Events whose GetSaveData returns null are left out of save data but stay in the
			// queue.
			if (block != null)
				m_noticeSaveData.dataBlocks.Add(block);
		}
		m_noticeSaveData.ForceSave();
	}

	private void RestoreEventListFromSaveData()
	{
		for (int i = 0; i < m_noticeSaveData.dataBlocks.Count; ++i)
		{
			GameNotifyEvent gameEvent = RestoreEvent(m_noticeSaveData.dataBlocks[i]);
			if (gameEvent != null)
			{
				CheckEventForInitedStatus(gameEvent);
				m_events.Add(gameEvent);
			}
		}

		SortEvents();
	}

	private GameNotifyEvent RestoreEvent(GameEventSaveData dataBlock)
	{
		GameNotifyEvent gameEvent = GameNotifyEventFabric.Create(dataBlock.eventType);
		// Unknown type names and blocks rejected by RestoreFromData yield null, so they are
		// skipped and vanish from save data at the next serialization.
		if (gameEvent != null && gameEvent.RestoreFromData(dataBlock))
		{
			return gameEvent;
		}
		return null;
	}

	#endregion

	public bool ContansEvent<T>(Predicate<T> pred = null)
		where T : GameNotifyEvent
	{
		var eventType = typeof(T);
		for (var index = 0; index < m_events.Count; index++)
		{
			var gameEvent = m_events[index];
			// Types are matched exactly, so subclasses of T are not counted; a null pred accepts
			// any match.
			if (gameEvent.GetType() == eventType)
			{
				if (pred == null || pred((T) gameEvent))
				{
					return true;
				}
			}
		}
		return false;
	}

	#region EventList TasksHandle

	public void AddGameEvent(GameNotifyEvent gameEvent)
	{
		List<GameNotifyEvent> listToRemove;
		// The new event names which queued events it replaces; those are removed and released
		// whether or not it is itself added, and a rejected event is released.
		var needAdd = gameEvent.IsNeedAddToQueue(m_events.AsReadOnly(), out listToRemove);
		if (listToRemove != null)
		{
			for (int i = 0; i < listToRemove.Count; i++)
			{
				var item = listToRemove[i];
				m_events.Remove(item);
				item.Release();
			}
		}
		if (needAdd)
		{
			CheckEventForInitedStatus(gameEvent);
			m_events.Add(gameEvent);
		}
		else
		{
			gameEvent.Release();
		}
		// Sorting by GetPriority happens before saving, so the saved order matches the order
		// TryShowNextEvent scans.
		SortEvents();
		SerializeEventsToSaveData();
	}

	[Diagnostics.Conditional("ENABLE_TRACING")]
	private void LogEvent(string message, GameNotifyEvent gameEvent)
	{
		var sb = new StringBuilder();
		for (int i = 0; i < m_events.Count; ++i)
		{
			var tq = m_events[i];
			sb.AppendFormat("({1}) {0}\n", tq.ToString(), tq.GetPriority());
		}
		sb.AppendLine();

		var evetDesr = gameEvent != null ? gameEvent.ToString() : string.Empty;
	}

	private void CheckEventForInitedStatus(GameNotifyEvent gameEvent)
	{
		if (!gameEvent.isInited)
		{
			Trace.LogError("Event " + gameEvent.GetType() + " is not inited!");
		}
	}

	private void SortEvents()
	{
		m_events = m_events.GetStableSorted(e => e.GetPriority());
	}

	private void Save()
	{
		if (m_noticeSaveData == null)
			m_noticeSaveData = m_saveDataProxy.Get<GameNotifySaveData>();

		SerializeEventsToSaveData();
	}

	#endregion

	#region Coroutine

	private void OnPlayerDataDownloaded(Utils.CustomEvents.PlayerDataHasAppliedFromServerEvent eventData)
	{
		Load();
	}

	private IEnumerator GameNotifyEventCoroutine()
	{
		yield return null;

		while (true)
		{
			while (IsCurrentEventExist())
			{
				yield return null;
			}

			while (!TryShowNextEvent())
			{
				yield return StartCoroutine(WaitUpdatePeriodAndLeftStates());
			}
		}
	}

	private IEnumerator WaitUpdatePeriodAndLeftStates()
	{
		RacePlayState raceState = States.State<RacePlayState>();
		LoadSceneState loadState = States.State<LoadSceneState>();

		// Если нам нужно подождать текущее состояние, то сейчас оно не применимо
		// нужно ждать перехода в другое состояние
		bool waitStates = false;
		// While a race or scene load is active, this polls every full updatePeriod and then skips
		// the sliced wait, so a try follows right after leaving those states.
		while (raceState.isActiveAndEnabled || loadState.isActiveAndEnabled)
		{
			yield return new WaitForSecondsRealtime(updatePeriod);
			waitStates = true;
		}

		if (!waitStates)
		{
			m_leftWaitTime = updatePeriod;
			// Example: updatePeriod 1.0 and 8 steps give 0.125-second slices; the measured real
			// time of each slice is subtracted, so ForceUpdateEvents or a state change that zeroes
			// m_leftWaitTime ends the wait after the current slice.
			float intermediatePeriod = updatePeriod / intermediatePeriodSteps;
			while (m_leftWaitTime > 0f)
			{
				float prevTime = Time.realtimeSinceStartup;
				yield return new WaitForSecondsRealtime(intermediatePeriod);
				float deltaTime = Time.realtimeSinceStartup - prevTime;
				m_leftWaitTime -= deltaTime;
			}
		}
	}

	public void ForceUpdateEvents()
	{
		m_leftWaitTime = 0f;
	}

	private bool IsCurrentEventExist()
	{
		if (m_currentEvent != null)
		{
			// Once IsShowDone reports true, the event is released and cleared here, which lets the
			// coroutine move on.
			if (!m_currentEvent.IsShowDone())
			{
				return true;
			}
			else
			{
				ReleaseCurrentEvent();
			}
		}
		return false;
	}

	private void ReleaseCurrentEvent()
	{
		m_currentEvent.Release();
		m_currentEvent = null;
	}

	private bool TryShowNextEvent()
	{
		// Сначало проверяем может есть вообще задачи
		if (m_events.Count == 0)
		{
			return false;
		}

		BaseContext topContext;
		var curStateNow = GetCurrentStateForShow(out topContext);

		// Потом проверяем отвечает ли наша стадия игры запросу
		if (curStateNow == GameNotifyEvent.State.Invalid)
		{
			return false;
		}

		for (int i = 0; i < m_events.Count; ++i)
		{
			GameNotifyEvent gameEvent = m_events[i];

			// Events are tried in queue order; the chosen event leaves the queue and save data
			// before StartShow, so one whose StartShow returns false is released and not retried.
			if (gameEvent.IsCanShowNow(curStateNow, topContext))
			{
				m_events.RemoveAt(i);
				SerializeEventsToSaveData();

				if (gameEvent.StartShow())
				{
					m_currentEvent = gameEvent;
				}
				else
				{
					gameEvent.Release();
					continue;
				}
				return m_currentEvent != null;
			}
		}
		return false;
	}

	#endregion

	private GameNotifyEvent.State GetCurrentStateForShow(out BaseContext topContext)
	{
		topContext = null;
		// A locked UI, or any state other than world map, garage or race result, yields Invalid,
		// and nothing is shown.
		if (GameUI.isLocked)
		{
			return GameNotifyEvent.State.Invalid;
		}
		var curStateNow = GameNotifyEvent.State.Invalid;

		if (States.IsCurrent<WorldMapState>())
		{
			curStateNow = GameNotifyEvent.State.WorldMap;
		}
		else if (States.IsCurrent<GarageGUIState>())
		{
			curStateNow = GameNotifyEvent.State.Garage;
		}
		else if (States.IsCurrent<RaceResultState>())
		{
			curStateNow = GameNotifyEvent.State.RaceResult;
		}

		if (curStateNow != GameNotifyEvent.State.Invalid)
		{
			topContext = UpdateCurStateByTopContext(ref curStateNow);
		}
		return curStateNow;
	}

	[CanBeNull]
	private BaseContext UpdateCurStateByTopContext(ref GameNotifyEvent.State curState)
	{
		var topContext = m_navigationHistoryManager.contextOwner.GetTopContextItem(false);
		// The base state gets its WithContext variant whenever the top context is not the screen's
		// own: UIMapContext for the world map, UITopGarageRowContext for garage and race result.
		if (curState == GameNotifyEvent.State.WorldMap && !(topContext is UIMapContext))
		{
			curState = GameNotifyEvent.State.WorldMapWithContext;
		}
		if (curState == GameNotifyEvent.State.Garage && !(topContext is UITopGarageRowContext))
		{
			curState = GameNotifyEvent.State.GarageWithContext;
		}
		if (curState == GameNotifyEvent.State.RaceResult && !(topContext is UITopGarageRowContext))
		{
			curState = GameNotifyEvent.State.RaceResultWithContext;
		}
		return topContext;
	}

	public bool OnEventQuietlyDie(GameNotifyEvent gameEvent)
	{
		// The event being shown cannot be removed this way and false is returned; an event absent
		// from the queue logs an error.
		if (gameEvent == m_currentEvent)
		{
			return false;
		}
		else if (m_events.Remove(gameEvent))
		{
			gameEvent.Release();
			SerializeEventsToSaveData();
			return true;
		}
		Trace.LogError("Cannot remove event: " + gameEvent);
		return false;
	}

	public ContextOwner CurrentContextOwner()
	{
		return m_navigationHistoryManager.contextOwner;
	}

	public void ClearAllEvents(Type typeOfEvent)
	{
		int removedCount = 0;
		for (int i = 0; i < m_events.Count; i++)
		{
			var gameEvent = m_events[i];
			// Types are matched exactly; RemoveAt with i-- keeps the scan aligned, and save data
			// is rewritten only if something was removed.
			if (gameEvent.GetType() == typeOfEvent)
			{
				gameEvent.Release();
				removedCount++;
				m_events.RemoveAt(i--);
			}
		}
		if (removedCount > 0)
		{
			SerializeEventsToSaveData();
		}
	}
}
