/*
 * Base for queued notification pop-ups: each subclass decides whether it joins the queue, when it
 * may show, its priority and how it starts. The manager polls IsShowDone while it is shown and
 * calls Release when the event leaves. Queue helpers let subclasses replace or reject queued
 * peers, and GetSaveData and RestoreFromData round-trip the event through GameNotifyEventFabric.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

public abstract class GameNotifyEvent
{
	public bool isInited { get; private set; }
	public enum State
	{
		Invalid,
		WorldMap,
		Garage,
		WorldMapWithContext,
		GarageWithContext,
		RaceResult,
		RaceResultWithContext,
	}

	private GameObject m_targetActiveGameObject;

	public string GetEventType()
	{
		// The runtime type name is written into save data and later matched against the string
		// cases in GameNotifyEventFabric.Create to rebuild the event.
		return GetType().ToString();
	}

	protected virtual void InnerInit()
	{
		// Subclasses call this once set up; the manager logs an error for any event it queues
		// while isInited is false.
		isInited = true;
	}


	public virtual bool IsNeedAddToQueue(ReadOnlyCollection<GameNotifyEvent> currentQueue,
		out List<GameNotifyEvent> listToRemove)
	{
		listToRemove = null;
		return true;
	}

	protected bool NeedOnlyMe<MyType>(ReadOnlyCollection<GameNotifyEvent> currentQueue,
		out List<GameNotifyEvent> listToRemove)
		where MyType : GameNotifyEvent
	{
		listToRemove = null;
		// Matching uses as, so subclasses of MyType count too; only the first match is replaced,
		// and the new event is still added.
		var sameTypes = FindFirstInQueue<MyType>(currentQueue);
		if (sameTypes != null)
		{
			listToRemove = new List<GameNotifyEvent> { sameTypes };
		}
		return true;
	}

	protected bool NeedOnlyOneInstance(ReadOnlyCollection<GameNotifyEvent> currentQueue)
	{
		// Runtime types are compared exactly: if one is already queued, the new instance is
		// rejected and the manager releases it.
		if (currentQueue.HasAny(v => v.GetType() == GetType()))
		{
			return false;
		}
		return true;
	}

	protected static T FindFirstInQueue<T>(ReadOnlyCollection<GameNotifyEvent> currentQueue) where T : GameNotifyEvent
	{
		return FindFirstInQueue<T>(currentQueue, item => true);
	}

	protected static T FindFirstInQueue<T>(ReadOnlyCollection<GameNotifyEvent> currentQueue, Predicate<T> match)
		where T : GameNotifyEvent
	{
		for (int i = 0; i < currentQueue.Count; i++)
		{
			var gameEvent = currentQueue[i];
			var typedEvent = gameEvent as T;
			if (typedEvent != null)
			{
				if (match(typedEvent))
				{
					return typedEvent;
				}
			}
		}
		// Null when no queued event is a T that satisfies match.
		return default(T);
	}

	public virtual SaveData.GameEventSaveData GetSaveData()
	{
		var saveData = new SaveData.GameEventSaveData
		{
			eventType = GetEventType()
		};
		return saveData;
	}

	public virtual bool RestoreFromData(SaveData.GameEventSaveData dataBlock)
	{
		return true;
	}

	public virtual void Merge(GameNotifyEvent previousEvent)
	{
	}

	protected virtual GameObject GetTargetGameObject()
	{
		return null;
	}

	protected void SetDoneShowTargetGameObject(GameObject gameObject)
	{
		m_targetActiveGameObject = gameObject;
	}

	public virtual bool IsShowDone()
	{
		// Unity's object test is false for an unset or destroyed target, so that case logs and
		// reports the show as finished.
		if (m_targetActiveGameObject)
		{
			return !m_targetActiveGameObject.activeInHierarchy;
		}
		Trace.LogError("Target GameObject is not set or overrided IsShowDone");
		return true;
	}

	public virtual void Release()
	{
		isInited = false;
	}

	protected void DieQuietly()
	{
		// The manager ignores this while the event is the one being shown.
		GameNotifyManager.instance.OnEventQuietlyDie(this);
	}

	protected ContextOwner CurrentContextOwner()
	{
		return GameNotifyManager.instance.CurrentContextOwner();
	}

	public abstract bool IsCanShowNow(State curState,
		BaseContext topContext);

	public abstract int GetPriority();

	public abstract bool StartShow();
}
