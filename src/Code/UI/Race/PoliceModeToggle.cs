/*
 * Police mode toggle on car selection. Link shows the toggle only if a police stage exists under
 * id 5000 or id 0, and tints it white when unlocked or black when locked. It then applies the
 * selection's saved mode. While unlocked, toggling writes the mode to CarSelection. While locked,
 * turning it on snaps it back off and opens a modal whose text includes the first police stage's
 * raceChainId.
 */
using DB.Meta;
using DynamicModels;
using UnityEngine;
using UnityEngine.UI;

public class PoliceModeToggle : MonoBehaviour
{
    public Toggle policeModeToggle;

    private bool m_isPoliceModeUnlocked;
    private CarSelection m_carSelection;
    private ContextOwner m_owner;

    public void Link(ContextOwner owner, CarSelection carSelection)
    {
        m_owner = owner;
        m_carSelection = carSelection;

        var isStageTypeExist = StageUtils.IsStageTypeExist(5000, StageType.Police) ||
                               StageUtils.IsStageTypeExist(0, StageType.Police);
        UIUtils.SetActive(policeModeToggle, isStageTypeExist);

        m_isPoliceModeUnlocked = StageUtils.IsStageTypeUnlocked(5000, StageType.Police) ||
                                 StageUtils.IsStageTypeUnlocked(0, StageType.Police);
        SetPoliceModeEnable(m_isPoliceModeUnlocked);
        // Must run after m_isPoliceModeUnlocked is set, because TogglePoliceMode branches on it.
        TogglePoliceMode(m_carSelection.isPoliceMode);
    }

    public void OnDestroy()
    {
        m_owner = null;
        m_carSelection = null;
    }
    
    public void TogglePoliceMode(bool value)
    {
        if (m_isPoliceModeUnlocked)
        {
            UIUtils.SetActive(policeModeToggle, true);
            m_carSelection.SetPoliceMode(value);

            if (policeModeToggle != null && policeModeToggle.isOn != value)
                policeModeToggle.isOn = value;
        }
        else if (value)
        {
            var stage = StageUtils.GetFirstStage(5000, StageType.Police) ??
                        StageUtils.GetFirstStage(0, StageType.Police);

            if (stage != null)
            {
                // Resetting to false may call back here with false, which matches neither branch
                // while locked.
                policeModeToggle.isOn = false;
                var policeModeDescription = string.Format(LocDB.Get("#ui_police_mode_description"), stage.raceChainId);
                var policeModeCaption = LocDB.Get("#ui_police_mode_caption");
                UIModalWindowContext.ShowLocalized(m_owner, policeModeCaption, policeModeDescription,
                    LocDB.Get("#ui_ok"));
            }
        }
    }

    private void SetPoliceModeEnable(bool value)
    {
        var toggleImages = policeModeToggle.GetComponentsInChildren<Image>();
        foreach (var img in toggleImages)
        {
            // Every image under the toggle gets the same tint.
            img.color = m_isPoliceModeUnlocked ? Color.white : Color.black;
        }
    }
}
