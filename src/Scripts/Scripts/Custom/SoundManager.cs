/*
 * Unity component that holds the audio mixer and music player. OnEnable stores it as a static
 * instance, which the static volume setters use. The playlist methods keep the current default
 * playlist name and always reapply it with a restart.
 */
using UnityEngine;
using UnityEngine.Audio;
using DI;

[AddComponentMenu("Scripts/Custom/SoundManager")]
public class SoundManager : MonoBehaviour
{
    public MusicPlayer musicPlayer
    {
        get
        {
            // Unity's bool conversion treats a destroyed player as missing, so it is resolved
            // again.
            if (!m_musicPlayer)
            {
                m_musicPlayer = DependencyInjector.Resolve<MusicPlayer>();
            }
            return m_musicPlayer;
        }
    }

    public bool audioListenerPause
    {
        get
        {
            return AudioListener.pause;
        }
        set
        {
            // Acts only on a real change, and calls the music player's workaround only when
            // pausing.
            if (AudioListener.pause != value)
            {
                AudioListener.pause = value;

                if (musicPlayer && AudioListener.pause)
                {
                    musicPlayer.IgnoreListenerPauseBugWorkAround();
                }
            }
        }
    }

    public void SetMusicPlaylist(string playlistName, bool restart)
    {
        // Kept so ResetPlaylists and the custom-music toggles can reapply the same playlist.
        m_currentDefaultPlaylistName = playlistName;
        musicPlayer.SetPlaylist(m_currentDefaultPlaylistName, true);
    }

    public void ResetPlaylists()
    {
        SetMusicPlaylist(m_currentDefaultPlaylistName, true);
    }

    public void EnableCustomMusicPlayer()
    {
        UserSettings.isCustomMusicEnabled = true;
        musicPlayer.SetPlaylist(m_currentDefaultPlaylistName, true);
    }

    public void DisableCustomMusicPlayer()
    {
        UserSettings.isCustomMusicEnabled = false;
        musicPlayer.SetPlaylist(m_currentDefaultPlaylistName, true);
    }

	public static void SetSoundFxVolume(float ratio)
	{
		SetVolume("Sound Volume", ratio);
	}

	public static void SetMusicVolume(float ratio)
	{
		SetVolume("Music Volume", ratio);
	}

	public static void SetVolume(string parameterName, float ratio)
	{
		// Converts a linear ratio to decibels: 1 gives 0 dB and 0.5 gives about -6.02 dB. Zero is
		// mapped to -80 because Log10(0) is negative infinity. This needs s_instance, which is set
		// by OnEnable.
		float value = ratio == 0f ? -80.0f : 20.0f * Mathf.Log10(ratio);
		s_instance.m_audioMixer.SetFloat(parameterName, value);
	}

    void OnEnable()
    {
        DependencyInjector.MakeDependenciesInjected(this);

        // The most recently enabled instance becomes the one the static volume methods use.
        s_instance = this;
    }

    private static SoundManager s_instance = null;

    [SerializeField]
    AudioMixer m_audioMixer;

    private MusicPlayer m_musicPlayer;
    /// <summary>
    /// Default playlist used until SetMusicPlaylist is called.
    /// </summary>
    private string m_currentDefaultPlaylistName = "Garage";
}
