/*
 * Cheat panel context: on activation the ignore-stage-lock toggle is loaded from UserSettings and
 * writes every change back to it. Its buttons push the start-stage, difficulty-compensator and
 * story-hints tester contexts onto the owner.
 */
using UnityEngine;
using UnityEngine.UI;

public class UICheatPanelContext : BaseContext
{
	public Text trafficEnabledText;
	public Toggle ignoreStageLock;
	public GridLayoutGroup buttonsGrid;
	public InputField inputSpecialWinEdit;
	public Text xRaceWinCount, monoRaceWinCount, randomRaceWinCount;
	
	[Header("Groups")]
	public GameObject[] appLandscapeGroup;
	public GameObject[] vipGroup;
	public GameObject[] specialRacesGroup;

	public override void OnActivate()
	{
		base.OnActivate();
		ignoreStageLock.isOn = UserSettings.ignoreStageLock;
		ignoreStageLock.onValueChanged.AddListener(value => { UserSettings.ignoreStageLock = value; });
	}

	public override void OnDeactivate()
	{
		// Clearing the listeners here keeps repeated activations from stacking duplicate handlers.
		ignoreStageLock.onValueChanged.RemoveAllListeners();
		base.OnDeactivate();
	}

	public void OnStartStageButton()
	{
		owner.Push<UICheatStartStagePanelContext>();
	}

	public void OnDifficultyCompensatorButton()
	{
		owner.Push<UICheatSetupDifficultyCompensatorContext>();
	}

	public void OnStoryHintsTesterButton()
	{
		owner.Push<UICheatStoryHintsTesterContext>();
	}
}
