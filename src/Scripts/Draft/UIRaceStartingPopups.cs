/*
 * Shows the result of a race-start countdown as one of four popups, then slides the popup group to
 * a smaller spot. Awake records the starting local position and scale; Reset kills tweens on the
 * transform, restores those values and hides every popup, and ShowResult calls it before each new
 * message.
 */
using PelvaLix.InputControl;
using PelvaLix.InputControl.Enums;
using DI;

using DG.Tweening;
using Gameplay.Common;
using Gameplay.GameModes;
using Gameplay.Race;

using LevelMechanics;

using Racers;
using Races.TutorialScenarios;

using UI.Animation.TweenedComponents;

using UnityEngine;

using Utils.CustomEvents;

using Vehicles;
using Vehicles.Classes;

public class UIRaceStartingPopups : MonoBehaviour
{
	public RaceStartingAnimator falseMessage;
	public RaceStartingAnimator successMessage;
	public RaceStartingAnimator normalMessage;
	public RaceStartingAnimator slowMessage;

	Vector3 m_startingPosition;
	Vector3 m_startingScale;

	void Awake()
	{
		// Captured before any tween can move the transform, so Reset always returns to the layout
		// from scene load.
		m_startingPosition = transform.localPosition;
		m_startingScale = transform.localScale;

		Reset();
	}

	void ShowMessage(RaceStartingAnimator messageAnimator, string postfix)
	{
		HideAll();
		if (messageAnimator != null)
		{
			messageAnimator.PlaySequence(postfix, MoveToBottom);
		}
	}

	/// <summary>
	/// False picks falseMessage with the false-start delay to one decimal; Slow keeps slowMessage
	/// with an empty postfix; Success and Normal use the start time to three decimals, so 0.4567
	/// shows as 0.457. Any other type gets the time postfix but keeps slowMessage.
	/// </summary>
	public void ShowResult(Races.RaceStartingInfo resultInfo)
	{
		RaceStartingAnimator targetMessageAnimator = slowMessage;
		string postfix = string.Empty;
		if (resultInfo.type == RaceCountDownResultType.False)
		{
			postfix = string.Format(LocDB.Get("#race_starting_postfix_false"), Races.DragRace.falseStartDelay.ToString("0.0"));
			targetMessageAnimator = falseMessage;
		}
		else if (resultInfo.type != RaceCountDownResultType.Slow)
		{
			postfix = string.Format(LocDB.Get("#race_starting_postfix_start"), resultInfo.time.ToString("0.000"));

			if (resultInfo.type == RaceCountDownResultType.Success)
			{
				targetMessageAnimator = successMessage;
			}
			else if (resultInfo.type == RaceCountDownResultType.Normal)
			{
				targetMessageAnimator = normalMessage;
			}
		}

		Reset();
		ShowMessage(targetMessageAnimator, postfix);
	}

	public void Reset()
	{
		DOTween.Kill(transform, false);
		transform.localPosition = m_startingPosition;
		transform.localScale = m_startingScale;
		HideAll();
	}

	public void HideAll()
	{
		falseMessage.Kill();
		successMessage.Kill();
		normalMessage.Kill();
		slowMessage.Kill();
	}

	/// <summary>
	/// Passed to PlaySequence as its callback; moves to local y 245 while scaling to 0.6, both over
	/// 0.5 seconds because Join runs them together.
	/// </summary>
	void MoveToBottom()
	{
		DOTween.Kill(transform, false);
		DOTween.Sequence()
			.Append(transform.DOLocalMoveY(245.0f, 0.5f))
			.Join(transform.DOScale(0.6f,0.5f));
	}
}
