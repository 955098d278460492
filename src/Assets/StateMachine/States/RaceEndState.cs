/*
 * Post-race state. It hides the input controls and applies drop bonuses and stage unlocks through
 * RaceScores. After a delay, 2 seconds by default, it changes to RaceResultState.
 */
using System.Collections;
using UnityEngine;

public sealed class RaceEndState : BaseState
{
	[SerializeField] private float m_resultsDelay = 2f;

	public RaceEndState()
	{
	}

	public override void OnEnter()
	{
		base.OnEnter();
		UIInputControl.Show(false);
		DynamicModels.DynamicModelManager.Get<DynamicModels.RaceScores>().AddDropBonusesAndUnlockStagesIfPossible();
		StartCoroutine(GoToResults());
	}

	private IEnumerator GoToResults()
	{
		// The wait uses real time, so a paused or slowed time scale does not stretch it.
		yield return new WaitForSecondsRealtime(m_resultsDelay);

		States.Change<RaceResultState>();
	}
}
