/*
 * Plays UI and positional sound effects through a static instance set in Awake. Awake maps
 * SoundFxType values to inspector clips in a static dictionary and builds two AudioSourcePools
 * from the UI and world templates. PlayUI and PlayWorld take a pooled source, configure it and
 * play it, and every state change releases both pools. Update also plays a sound when a touch
 * begins on a selected UI control, chosen by control type and name, then clears the selection.
 */
using System.Collections.Generic;
using System.Linq;
using DB.Globals;
using UnityEngine;
using Utils.UI;

public class SoundFxManager : MonoBehaviour 
{
    public AudioSource audioSourceUITemplate;
    public AudioSource audioSourceWorldTemplate;

    [Header("Buttons")]
    public AudioClip buttonOkClip;
    public AudioClip buttonBackClip;
    public AudioClip buttonRace;

    [Header("Toogles")]
    public AudioClip toogleClip;

    [Header("Slider")]
    public AudioClip sliderClip;

    /// <summary>
    /// Static and filled in Awake, so PlayUI(SoundFxType) uses the clips of whichever instance woke
    /// last.
    /// </summary>
    private static Dictionary<SoundFxType, AudioClip> m_clips = new Dictionary<SoundFxType, AudioClip>();
    private List<AudioSource> m_audioSources;
    private AudioSourcePool m_audioSourcesUI;
    private AudioSourcePool m_audioSourcesWorld;

    //============================================================
    public static SoundFxManager instance { get; private set; }

    private enum SoundType
    {
        UI,
        World
    }

    //============================================================
    private void Awake()
    {
        instance = this;
        m_clips[SoundFxType.Button] = buttonOkClip;
        m_clips[SoundFxType.ButtonBack] = buttonBackClip;
        m_clips[SoundFxType.Toogle] = toogleClip;
        m_clips[SoundFxType.Slider] = sliderClip;
        m_clips[SoundFxType.RaceButton] = buttonRace;

        // UI sounds ignore AudioListener pause, so they still play while the listener is paused;
        // their priority comes from GlobalParams.
        audioSourceUITemplate.ignoreListenerPause = true;
        audioSourceUITemplate.priority = GlobalParams.instance.general.soundFXPriority;
        m_audioSourcesUI = new AudioSourcePool(audioSourceUITemplate, transform);
        m_audioSourcesWorld = new AudioSourcePool(audioSourceWorldTemplate, transform);

        States.onEnterToNewState += OnEnterToNewState;
    }

    private void OnDestroy()
    {
        States.onEnterToNewState -= OnEnterToNewState;
    }

    /// <summary>
    /// Every state transition releases all sources of both pools.
    /// </summary>
    private void OnEnterToNewState(BaseState state)
    {
        Clear();
    }

    private void Clear()
    {
        m_audioSourcesUI.ReleaseAll();
        m_audioSourcesWorld.ReleaseAll();
    }

    /// <summary>
    /// Reacts only to a touch that begins while a UI control is selected.
    /// </summary>
    private void Update()
    {
        if (InputUtils.IsTouch(TouchPhase.Began) && 
            UnityEngine.EventSystems.EventSystem.current != null &&
            UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject != null)
        {
            DefineAndPlaySound(UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject.GetComponent<UnityEngine.UI.Selectable>());
        }
    }

    /// <summary>
    /// A null clip returns null without taking a source. Position is applied only to world sources.
    /// A delay of zero or less plays at once, otherwise through PlayDelayed. The returned source
    /// lets callers stop or adjust a looping sound.
    /// </summary>
    private AudioSource PlayInstance(SoundType type, AudioClip clip, Vector3 position, bool loop = false,
        float volume = 1.0f, float delay = 0)
    {
        if (clip == null)
        {
            return null;
        }

        var source = GeAudioSourceByType(type);
        if (type == SoundType.World)
        {
            source.transform.position = position;
        }

        source.clip = clip;
        source.loop = loop;
        source.volume = volume;

        if (delay <= 0)
        {
            source.Play();
        }
        else
        {
            source.PlayDelayed(delay);
        }

        return source;
    }

    private AudioSource GeAudioSourceByType(SoundType type)
    {
        return type == SoundType.UI ? m_audioSourcesUI.Get() : m_audioSourcesWorld.Get();
    }

    //============================================================
    public static AudioSource PlayUI(AudioClip clip, bool loop = false, float volume = 1.0f)
    {
        return instance.PlayInstance(SoundType.UI, clip, Vector3.zero, loop, volume);
    }


    /// <summary>
    /// Null for a type with no mapped clip; a mapped but unassigned clip also gives null through
    /// PlayInstance.
    /// </summary>
    public static AudioSource PlayUI(SoundFxType type)
    {
        if (m_clips.ContainsKey(type))
        {
            return PlayUI(m_clips[type]);
        }

        return null;
    }

    public static AudioSource PlayWorld(AudioClip clip, Vector3 position, bool loop = false, float volume = 1.0f, float delay = 0)
    {
        return instance.PlayInstance(SoundType.World, clip, position, loop, volume, delay);
    }

    /// <summary>
    /// Button names are matched in lower case: back, cancel or close plays ButtonBack; a name
    /// without "race" plays Button, as does one containing both "race" and "chain"; other race
    /// buttons stay silent here. Example: "RaceButton" gives no sound, "RaceChainButton" gives
    /// Button, and "CloseRace" gives ButtonBack.
    /// </summary>
    private static void DefineAndPlaySound(UnityEngine.UI.Selectable m_selectableObject)
    {
        if (m_selectableObject == null)
        {
            return;
        }

        if (m_selectableObject is UnityEngine.UI.Button)
        {
            string name = m_selectableObject.name.ToLower();
            if (name.Contains("back") || name.Contains("cancel") || name.Contains("close"))
            {
                PlayUI(SoundFxType.ButtonBack);
            }
            else if (!name.Contains("race") || name.Contains("chain"))
            {
                PlayUI(SoundFxType.Button);
            }
        }
        else if (m_selectableObject is UnityEngine.UI.Toggle)
        {
            PlayUI(SoundFxType.Toogle);
        }
        else if (m_selectableObject is UnityEngine.UI.Slider)
        {
            PlayUI(SoundFxType.Slider);
        }

        // Without clearing, a control that stayed selected would sound again on every new touch,
        // since Update checks the selected object.
        UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
    }
}
