/*
 * Plays the movie at the given index from the configured list, then reports the intro movie as
 * completed to the tutorial FSM. If still current, it then changes to WorldMapState. An
 * out-of-range index skips playback but still does both.
 */
using System.Collections;
using Tutors;
using UnityEngine;

public sealed class MovieState : BaseState
{
	[SerializeField] private string[] m_movies = { "intro.mp4" };

	private int m_movieIndex;

	public MovieState()
	{
	}

	public void PlayMovie(int index)
	{
		m_movieIndex = index;
		States.Change(this);
	}

	public override void OnEnter()
	{
		base.OnEnter();
		StartCoroutine(PlayMovieProcess());
	}

	private IEnumerator PlayMovieProcess()
	{
		if (m_movieIndex >= 0 && m_movieIndex < m_movies.Length)
		{
			Handheld.PlayFullScreenMovie(m_movies[m_movieIndex]);
		}

		yield return null; // the movie plays while the application is paused

		var fsm = TutorialHelper.GetFSM();
		if (fsm != null)
			fsm.ProcessIntroMovieCompleted();

		if (isCurrent)
			States.Change<WorldMapState>();
	}
}
