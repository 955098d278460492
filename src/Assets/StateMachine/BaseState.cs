/*
 * Base component for the states that States drives. Setup, Enter and Exit set parentState,
 * isCurrent and enabled around the OnInit, OnEnter and OnExit hooks, and the base OnExit stops the
 * state's coroutines.
 */
using UnityEngine;

public abstract class BaseState : MonoBehaviour
{
	public bool isCurrent { get; private set; }

	public BaseState parentState { get; private set; }

	public virtual void OnInit()
	{
	}

	public virtual void OnEnter()
	{
	}

	public virtual void OnExit()
	{
		StopAllCoroutines();
	}

	public virtual void OnEntered()
	{
	}

	internal void Setup(BaseState parent)
	{
		parentState = parent;
		isCurrent = false;
		enabled = false;
		OnInit();
	}

	internal void Enter()
	{
		isCurrent = true;
		enabled = true;
		OnEnter();
	}

	internal void Exit()
	{
		OnExit();
		isCurrent = false;
		enabled = false;
	}
}
