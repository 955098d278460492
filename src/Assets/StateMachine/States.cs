/*
 * Singleton that drives the state hierarchy. States are collected once, on first need, from child
 * objects, and each gets the nearest BaseState above it as parent. Change requests are queued, so
 * a change asked for while another runs, for example from OnEnter, waits until that one finishes.
 * A change exits the current path down to the ancestors it shares with the target and enters the
 * target's path. It then calls OnEntered and raises onEnterToNewState for each entered state that
 * is still current.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// Иерархический автомат: состояния - компоненты на дочерних объектах States, вложенность объектов задаёт вложенность состояний
public class States : MonoBehaviour
{
	public static States instance { get; private set; }

	public static event Action<BaseState> onEnterToNewState;

	public static BaseState current
	{
		get { return instance != null ? instance.m_current : null; }
	}

	internal static bool isChanging
	{
		get { return instance != null && instance.m_changing; }
	}

	private readonly List<BaseState> m_states = new List<BaseState>();
	private readonly Queue<BaseState> m_pending = new Queue<BaseState>();
	private BaseState m_current;
	private bool m_collected;
	private bool m_changing;
	private bool m_processing;

	private void Awake()
	{
		instance = this;
		// The root object is kept across scene loads, so the machine outlives LoadSceneState's
		// loads.
		DontDestroyOnLoad(transform.root.gameObject);
	}

	private void Start()
	{
		Collect();
		// Starts in the first collected state, in hierarchy order, unless a change has already
		// run.
		if (m_current == null && !m_processing && m_states.Count > 0)
		{
			ChangeTo(m_states[0]);
		}
	}

	private void OnDestroy()
	{
		if (instance == this)
			instance = null;
	}

	public static void Change<T>() where T : BaseState
	{
		Change(State<T>());
	}

	public static void Change(Type stateType)
	{
		if (instance == null)
			return;

		Change(instance.GetStateForType(stateType));
	}

	public static void Change(BaseState state)
	{
		if (instance == null)
		{
			Debug.LogError("States: no state machine in the scene");
			return;
		}

		if (state == null)
		{
			Debug.LogError("States: unknown state");
			return;
		}

		instance.ChangeTo(state);
	}

	public static T State<T>() where T : BaseState
	{
		return instance != null ? (T)instance.GetStateForType(typeof(T)) : null;
	}

	public static bool IsCurrent<T>() where T : BaseState
	{
		var state = State<T>();
		return state != null && state.isCurrent;
	}

	public static bool IsCurrent<T1, T2>() where T1 : BaseState where T2 : BaseState
	{
		return IsCurrent<T1>() || IsCurrent<T2>();
	}

	public BaseState GetStateForType(Type type)
	{
		Collect();

		// An exact type match wins; otherwise the first subclass in hierarchy order is returned,
		// so asking for a base type gives the first state that derives from it.
		for (int i = 0; i < m_states.Count; i++)
		{
			if (m_states[i].GetType() == type)
				return m_states[i];
		}

		for (int i = 0; i < m_states.Count; i++)
		{
			if (type.IsInstanceOfType(m_states[i]))
				return m_states[i];
		}

		return null;
	}

	private void Collect()
	{
		if (m_collected)
			return;

		m_collected = true;
		GetComponentsInChildren(true, m_states);
		for (int i = 0; i < m_states.Count; i++)
		{
			var state = m_states[i];
			// The search starts at the parent transform so a state cannot become its own parent;
			// GetComponentInParent then checks that object and each one above it.
			var parent = state.transform.parent != null ? state.transform.parent.GetComponentInParent<BaseState>() : null;
			state.Setup(parent);
		}
	}

	private void ChangeTo(BaseState target)
	{
		Collect();

		m_pending.Enqueue(target);
		// A request made during processing only waits in the queue; the outer loop below runs it
		// next.
		if (m_processing)
			return;

		m_processing = true;
		try
		{
			while (m_pending.Count > 0)
			{
				DoChange(m_pending.Dequeue());
			}
		}
		finally
		{
			// Cleared even if a transition throws, and requests left in the queue then wait for
			// the next ChangeTo.
			m_processing = false;
		}
	}

	private void DoChange(BaseState target)
	{
		var targetPath = GetPath(target);
		var currentPath = m_current != null ? GetPath(m_current) : new List<BaseState>();

		// Общие предки остаются, сама цель всегда входит заново
		int common = 0;
		// The target itself is never counted as shared. Example: from Root>Garage>Sub to
		// Root>Garage, common stops at 1, so Sub and then Garage exit and Garage enters again;
		// changing to the current state also re-enters it.
		while (common < currentPath.Count && common < targetPath.Count - 1 && currentPath[common] == targetPath[common])
			common++;

		var entered = new List<BaseState>();
		m_changing = true;
		try
		{
			for (int i = currentPath.Count - 1; i >= common; i--)
			{
				// Before each Exit, m_current already points to the parent, so during OnExit
				// current names the state being returned to.
				m_current = i > 0 ? currentPath[i - 1] : null;
				currentPath[i].Exit();
			}

			for (int i = common; i < targetPath.Count; i++)
			{
				// Set before Enter, so OnEnter sees its own state as current.
				m_current = targetPath[i];
				targetPath[i].Enter();
				entered.Add(targetPath[i]);
			}
		}
		finally
		{
			m_changing = false;
		}

		// Runs after m_changing is cleared, from parent to child, and skips any entered state that
		// is no longer current.
		for (int i = 0; i < entered.Count; i++)
		{
			if (!entered[i].isCurrent)
				continue;

			entered[i].OnEntered();
			if (onEnterToNewState != null)
				onEnterToNewState(entered[i]);
		}
	}

	private static List<BaseState> GetPath(BaseState state)
	{
		var path = new List<BaseState>();
		// Inserting at 0 while walking up puts the root first.
		for (var s = state; s != null; s = s.parentState)
			path.Insert(0, s);
		return path;
	}
}
