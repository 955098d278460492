using System.Collections;
using DynamicModels;
using Tutors;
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
		StartCoroutine(GoToResults());
	}

	private IEnumerator GoToResults()
	{
		yield return new WaitForSecondsRealtime(m_resultsDelay);

		RaceScores scores = DynamicModelManager.Get<RaceScores>();
		bool isWin = scores != null && scores.raceSummary != null && scores.raceSummary.isCompletionSuccessful;

		// Туториал может сам увести игрока дальше (например, в гараж)
		var fsm = TutorialHelper.GetFSM();
		var owner = RaceGameCtx.instance != null ? RaceGameCtx.instance.contextOwner : null;
		if (fsm != null && fsm.ProcessEndRace(owner, isWin))
			yield break;

		States.Change<RaceResultState>();
	}
}
