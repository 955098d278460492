/*
 * Sound and display settings screen. On activation it injects dependencies, copies music volume,
 * effects volume and the speed unit from UserSettings into its controls, and sets up an inverted
 * graphics quality slider. UI callbacks write volumes and the chosen speed unit straight back to
 * UserSettings. Quality changes, whether picked on the slider or auto-detected, go through a
 * coroutine that shows a clock icon around the QualityManager call.
 */
using DI;
using Rendering;
using System.Collections;
using UI;
using UI.MessageWindows;
using UI.SmallComponents.Banners;
using UI.Utils;
using UnityEngine;
using UnityEngine.UI;
using GlobalEventSystem;
using Utils.CustomEvents;

public class UISettingsMenuSoundAndDisplayContext : BaseSettingsContext
{
    [Header("Audio")]
    public Slider musicSlider;
    public Slider soundSlider;
    
    [Header("Speed Units")]
    public Toggle speedUnitKMHToggle;
    public Toggle speedUnitMPHToggle;
    
    [Header("Effects")]
    public Slider graphicsQualitySlider;
    public GameObject firstSeparator;
    public GameObject clockIcon;
    
    [DependencyAttribute]
    private SaveData.SaveDataProxy m_saveDataProxy;
    
    /// <summary>
    /// Number of quality levels from QualityManager. Slider value and level are related as value =
    /// count - level, so slider values 1..count map to levels count-1..0; with 4 levels, current
    /// level 1 shows as 3.
    /// </summary>
    private int m_qualityLevelsCount;

    /// <summary>
    /// Guards separator cloning so repeated activations don't add more copies.
    /// </summary>
    private bool m_graphicsSeparatorsInited = false;

    public override void OnActivate()
    {
        base.OnActivate();

        DependencyInjector.MakeDependenciesInjected(this);

        // audio
        musicSlider.value = UserSettings.musicVolume;
        soundSlider.value = UserSettings.soundFXVolume;
        
        // Speed Units
        speedUnitKMHToggle.isOn = UserSettings.isSpeedKmh;
        speedUnitMPHToggle.isOn = !UserSettings.isSpeedKmh;
        
        // quality
        m_qualityLevelsCount = QualityManager.GetLevelsCount();

        graphicsQualitySlider.interactable = false;
        graphicsQualitySlider.minValue = 1;
        graphicsQualitySlider.maxValue = m_qualityLevelsCount;
        UpdateQualityLevelSlider();
        graphicsQualitySlider.interactable = true;

        if (!m_graphicsSeparatorsInited)
        {
            m_graphicsSeparatorsInited = true;

            // count - 2 clones plus the original give count - 1 separators, one between each pair
            // of the count slider stops; with 4 levels, 2 clones make 3 separators.
            for (int i = 0; i < m_qualityLevelsCount - 2; i++)
            {
                Instantiate(firstSeparator, firstSeparator.transform.parent);
            }
        }

        UIUtils.SetActive(clockIcon, false);
    }
    
    void UpdateQualityLevelSlider()
    {
        graphicsQualitySlider.value = m_qualityLevelsCount - QualityManager.GetCurrentLevel();
    }

    // sound and display -> audio

        public void OnMusicVolumeChanged(float value)
    {
        UserSettings.musicVolume = value;
    }

    public void OnSoundVolumeChanged(float value)
    {
        UserSettings.soundFXVolume = value;
    }

    // sound and display -> quality level
    
    public void OnQualityLevelHandleUp()
    {
        // The slider value is snapped to a whole stop and converted to a level; with 4 levels, 2.6
        // rounds to 3 and gives level 1.
        int newValue = Mathf.RoundToInt(graphicsQualitySlider.value);
        int newQuality = m_qualityLevelsCount - newValue;

        graphicsQualitySlider.value = newValue;
        
        StartCoroutine(DoQualityChange(newQuality));
    }
    
    // sound and display -> speed Units
    public void OnToogleSpeedKMH(bool value)
    {
        // Only the toggle turning on writes the setting, so the other toggle switching off cannot
        // overwrite it.
        if(value)
        {
            UserSettings.speedUnit = SpeedUnit.KMH;
        }
    }

    public void OnToogleSpeedMPH(bool value)
    {
        if(value)
        {
            UserSettings.speedUnit = SpeedUnit.MPH;
        }
    }

    // ---------------------------------------------------------------------------

    IEnumerator DoQualityChange(int level, bool autoDetection = false)
    {
        UIUtils.SetActive(clockIcon, true);

        // Waiting a frame lets the clock icon be drawn before the quality switch runs, and the
        // second wait keeps it visible for the frame after.
        yield return null;

        QualityManager.SetQualitySettingsLevel(level, autoDetection, autoDetection);

        yield return null;

        UIUtils.SetActive(clockIcon, false);
    }

    public void OnAutoQualityClick()
    {
        int level = QualityManager.GetAutodetectedLevel();

        graphicsQualitySlider.value = m_qualityLevelsCount - level;
        StartCoroutine(DoQualityChange(level, true));
    }
}
