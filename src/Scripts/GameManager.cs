/*
 * Pauses the game by setting the time scale to zero and pausing the audio listener, and resumes by
 * restoring the earlier speed capped at 1. Each change is announced through GamePausedEvent, and
 * any race end forces an unpause.
 */
using UnityEngine;
using DI;
using SaveData;
using Utils.CustomEvents;
using GlobalEventSystem;

[AddComponentMenu("Scripts/Custom/GameManager")]
public class GameManager : MonoBehaviour
{
    [Dependency]
    SoundManager m_soundManager;

    bool m_gamePaused;
    float m_storedTimeScale;

    void Awake()
    {
        // Fills the [Dependency] sound manager before Start or any pause call uses it.
        DI.DependencyInjector.MakeDependenciesInjected(this);
    }

    void Start()
    {
        GlobalEventSystem<RaceEndedEvent>.EventHappened += OnRaceEnded;
    }

    void OnDestroy()
    {
        GlobalEventSystem<RaceEndedEvent>.EventHappened -= OnRaceEnded;
    }

    void OnRaceEnded(RaceEndedEvent e)
    {
        SetGamePause(pause: false);
    }

    /// <summary>
    /// A call that asks for the current state does nothing and raises no event. On resume, a stored
    /// time scale of 2 comes back as 1, while 0.5 stays 0.5.
    /// </summary>
    public void SetGamePause(bool pause)
    {
        if (m_gamePaused != pause)
        {
            m_gamePaused = pause;
            if (m_gamePaused)
            {
                m_soundManager.audioListenerPause = true;
                m_storedTimeScale = Time.timeScale;
                Time.timeScale = 0.0f;
            }
            else
            {
                m_soundManager.audioListenerPause = false;
                Time.timeScale = Mathf.Min(1.0f, m_storedTimeScale);
            }

            GlobalEventSystem<GamePausedEvent>.Raise(new GamePausedEvent() { isPaused = pause });
        }
    }

    public bool gamePaused
    {
        get
        {
            return m_gamePaused;
        }
    }
}
