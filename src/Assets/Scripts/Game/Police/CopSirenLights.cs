/*
 * Starts or stops siren light blinking by firing the Animator's Play or Stop trigger. It remembers
 * the last requested state, so repeating a request fires no trigger.
 */
using UnityEngine;

/// <summary>
/// Start/Stop Polise Siren
/// </summary>
public class CopSirenLights : MonoBehaviour {
    private int m_playTrigger;
    private int m_stopTrigger;
    
    private Animator m_animator;
    private bool m_isPlaying;

    void OnEnable() {
        m_animator = GetComponent<Animator>();
        // Trigger names are hashed once here, so SetTrigger can use the int overload.
        m_playTrigger = Animator.StringToHash("Play");
        m_stopTrigger = Animator.StringToHash("Stop");
    }

    public void StartBlinking() {
        SetPlaying(true);
    }

    public void StopBlinking() {
        SetPlaying(false);
    }

    public void SetPlaying(bool value) {
        if(m_isPlaying == value) {
            return;
        }

        m_isPlaying = value;
        // With no initialised animator the state is still recorded, so a later identical request
        // will not fire the trigger either.
        if(m_animator != null && m_animator.isInitialized) {
            m_animator.SetTrigger(m_isPlaying ? m_playTrigger : m_stopTrigger);
        }
    }
}
