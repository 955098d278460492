/*
 * Drives the traffic-light countdown overlay at the start of a drag race. On activation it
 * subscribes to the DragRace countdown, complete and starting-result events, then shows the panel
 * for the current step and the help panel. Each step activates the panel with the same index. At
 * MAX_STEPS the light fades out and the help switches to its tap-to-start text. A starting result
 * may mark a false start, which changes the final sound and hides the help, and countdown
 * completion calls Hide after one second.
 */
using PelvaLix.InputControl.Enums;
using DB.Meta;
using DG.Tweening;
using DI;
using Gameplay.Race;
using Races;
using SaveData;
using SimpleUI;
using UnityEngine;

public class UIRaceCountDown : BaseContext
{
	/// <summary>
	/// The step index at which the race starts, the "go" step.
	/// </summary>
	private const int MAX_STEPS = 4;

	public CanvasGroup trafficLight;
	public GameObject touchZone;
	public GameObject[] countDownPanels;

	[Header("Starting Popups")]
	public UIRaceStartingPopups startingPopups;

	[Header("Help")]
	public CanvasGroup helpPanel;
	public LocalizedTextMeshPro helpText;

	[Header("SoundFXs")]
	public AudioClip prepareAudioClip;
	public AudioClip trafficLightBeepAudioClip;
	public AudioClip trafficLightGoAudioClip;
	public AudioClip falseStartAudioClip;

    /// <summary>
    /// Set by OnRaceStartingResult. A false start replaces the go sound with a beep.
    /// </summary>
    private bool m_isFalseStart = false;
	private int m_currentStep = 0;

	[Dependency]
	protected SaveDataProxy m_saveDataProxy = null;

    public override bool IsBlockingGoingBack(bool isPhysicalKey) { return true; }

    /// <summary>
    /// Reads the save data each time it is accessed.
    /// </summary>
    private InputControlSaveData inputControl => m_saveDataProxy.Get<InputControlSaveData>();
    private InputControlProfile m_inputControlProfile;

    public override void OnActivate()
	{
		base.OnActivate();

		// Injection happens here, before SetHelpActive reads inputControl through m_saveDataProxy.
		DependencyInjector.MakeDependenciesInjected(this);

		DragRace.instance.RaceCountDownChangedEvent += OnRaceCountDownChanged;
		DragRace.instance.RaceCountDownCompleteEvent += OnRaceCountDownComplete;
		DragRace.instance.RaceStartingResultEvent += OnRaceStartingResult;
		
		SetSteps(m_currentStep, false);
		SetHelpActive(m_helpActive);

		// Fading in and resetting the popups only at step 0 keeps a reactivation mid-countdown
		// from restarting them.
		if (m_currentStep == 0)
        {
            trafficLight.alpha = 0;
            trafficLight.DOFade(1, 1f);
            startingPopups.Reset();
        }
	}

	public override void OnDeactivate()
	{
		base.OnDeactivate();

		DragRace.instance.RaceCountDownChangedEvent -= OnRaceCountDownChanged;
		DragRace.instance.RaceCountDownCompleteEvent -= OnRaceCountDownComplete;
		DragRace.instance.RaceStartingResultEvent -= OnRaceStartingResult;
	}

	void OnDestroy()
	{
		SetHelpActive(false);
		trafficLight.DOKill();
	}

	void SetSteps(int step, bool playSFx = true)
	{
		m_currentStep = step;
		// Only the panel whose index equals the step is active. A step past the array's end leaves
		// every panel off.
		for(int i = 0, n = countDownPanels.Length; i < n; i++)
		{
			UIUtils.SetActive(countDownPanels[i], i == step);
		}

		bool isStart = step == MAX_STEPS;
		if(isStart)
		{
			UpdateHelp();
			trafficLight.DOKill();
			trafficLight.DOFade(0, 1f).SetDelay(1f);
		}

		if(playSFx)
		{
			// The go clip plays only at MAX_STEPS without a false start. Every other step,
			// including a false-start finish, plays the beep.
			SoundFxManager.PlayWorld(isStart && !m_isFalseStart ? trafficLightGoAudioClip : trafficLightBeepAudioClip, Vector3.zero);
		}
	}

    /// <summary>
    /// Starts true so that the first activation shows the help.
    /// </summary>
    private bool m_helpActive = true;
	private void SetHelpActive(bool value)
	{
		m_helpActive = value;
		helpPanel.gameObject.SetActive(m_helpActive);
		helpPanel.DOKill();

		if(m_helpActive)
		{
            m_inputControlProfile = inputControl.GetSelectedProfile();
            UpdateHelp();

			helpPanel.alpha = 0f;
			// Pulses forever in yoyo loops until the DOKill in the next call or in OnDestroy.
			helpPanel.DOFade(1f, 0.5f).SetLoops(-1, LoopType.Yoyo);
		}
	}

	void UpdateHelp()
	{
        m_inputControlProfile = inputControl.GetSelectedProfile();

        string tag;
		if (m_inputControlProfile.acceleration == AccelerationType.Pedal)
		{
			// The text tag depends on the pedal acceleration type and on whether the countdown has
			// reached the start step.
			tag = m_currentStep == MAX_STEPS ? "#race_starting_help_pedal_tap_to_start" : "#race_starting_help_pedal";
		}
		else
		{
			tag = m_currentStep == MAX_STEPS ? "#race_starting_help_tap_to_start" : "#race_starting_help";
		}

		helpText.SetTag(tag);
	}

    void OnRaceStartingResult(RaceStartingInfo resultInfo)
	{
		m_isFalseStart = resultInfo.type == RaceCountDownResultType.False;
        // Help stays visible only when the start was not false and the player's car has not
        // started yet.
        SetHelpActive(!m_isFalseStart && !resultInfo.playerCarStarted);
        startingPopups.ShowResult(resultInfo);
        if (m_isFalseStart)
        {
            SoundFxManager.PlayWorld(falseStartAudioClip, new Vector3(8,0,0));
        }
    }

    void OnRaceCountDownChanged(int step, int maxSteps)
	{
		SetSteps(step, true);
	}

	void OnRaceCountDownComplete()
	{
		// Invoke looks the method up by name, so it only works while the method is named Hide.
		Invoke("Hide", 1f);
	}

	void Hide()
	{
		// Only two events are removed here. RaceStartingResultEvent stays subscribed until
		// OnDeactivate.
		DragRace.instance.RaceCountDownChangedEvent -= OnRaceCountDownChanged;
        DragRace.instance.RaceCountDownCompleteEvent -= OnRaceCountDownComplete;
        // Forces the start step without sound, which also fades the light and updates the help
        // text.
        SetSteps(MAX_STEPS, false);
	}

    public void Link(StageMetaMivatro stage, PlayerCarMetaMivatro carReward)
    {
    }

    public void OnTouchBegan()
    {
        DragRace.instance.TouchBegan();
    }
}
