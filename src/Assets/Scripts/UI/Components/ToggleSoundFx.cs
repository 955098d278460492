/*
 * Plays the configured sound, Toogle by default, through SoundFxManager when the required Toggle
 * on this GameObject turns on, listening only while enabled.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Toggle))]
public class ToggleSoundFx : MonoBehaviour 
{
    private Toggle m_selectable;

    public SoundFxType soundFxType = SoundFxType.Toogle;

    private void Awake()
    {
        m_selectable = GetComponent<Toggle>();
    }

    private void OnEnable()
    {
        m_selectable.onValueChanged.AddListener(OnChanged);
    }

    private void OnDisable()
    {
        m_selectable.onValueChanged.RemoveListener(OnChanged);
    }

    private void OnChanged(bool value)
    {
        // Turning the toggle off makes no sound.
        if (value)
        {
            SoundFxManager.PlayUI(soundFxType);
        }
    }
}
