/*
 * Needs a Text on the same object, clears it in Awake and stores itself as the static instance, so
 * the last one to wake wins. OnGameTimeChanged shows a time change: the bonus text gets the
 * success or fail color, and the animator on the copy text is triggered.
 */
using DynamicModels;
using UnityEngine;
using UnityEngine.UI;
using Utils.CustomEvents;

[RequireComponent(typeof(Text))]
public class TrackCountdownTimer : MonoBehaviour
{
	public Animator textCopyAnimator;
	public Text textCopy;
	public Text bonusTime;
	private Text m_label;
	private RaceTimer m_raceTimerModel;

	public static TrackCountdownTimer instance { get; private set; }

	private void Awake()
	{
		m_label = GetComponent<Text>();
		m_label.text = string.Empty;
		instance = this;
	}

	private void OnGameTimeChanged(GameTimeChangedEvent gameTimeChangedEvent)
	{
		bonusTime.color = gameTimeChangedEvent.amountSec > 0f ? UIUtils.successColor : UIUtils.failColor;
		// Only a positive amount gets the plus sign and the success color, so zero shows as "0.0"
		// in the fail color. A negative amount carries its own minus from ToString("F1"), so 2.5
		// shows "+2.5" and -3 shows "-3.0".
		string sign = gameTimeChangedEvent.amountSec > 0f ? "+" : null;
		bonusTime.text = sign + gameTimeChangedEvent.amountSec.ToString("F1");
		textCopy.color = gameTimeChangedEvent.amountSec > 0f ? UIUtils.successColor : UIUtils.failColor;
		textCopyAnimator.SetTrigger(HashIDs.activateTrigger);
	}
}
