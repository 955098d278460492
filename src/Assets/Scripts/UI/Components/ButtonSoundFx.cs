/*
 * Plays the configured UI sound through SoundFxManager whenever the Button on the same GameObject
 * is clicked, listening only while enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonSoundFx : MonoBehaviour 
{
    public SoundFxType soundFxType;
    private Button   m_button;
    
    private void Awake () 
    {
        // Without a Button here, OnEnable and OnDisable attach nothing.
        m_button = GetComponent<Button>();
    }
    
    private void OnEnable () 
    {
        if (m_button != null) 
        {
            m_button.onClick.AddListener(OnClick);
        }
    }

    private void OnDisable () 
    {
        if (m_button != null) 
        {
            m_button.onClick.RemoveListener(OnClick);
        }
    }

    private void OnClick()
    {
        SoundFxManager.PlayUI(soundFxType);
    }
}
