/*
 * Plays named playlists of clips one after another through the attached AudioSource. SetPlaylist
 * picks a list and starts its first track; Update starts the next track whenever nothing is
 * playing, which relies on Awake turning looping off. While custom user music is enabled, no track
 * is started.
 */
using System;
using UnityEngine;

[AddComponentMenu("Scripts/Custom/MusicPlayer")]
[RequireComponent(typeof(AudioSource))]
public class MusicPlayer : MonoBehaviour
{
    [Serializable]
    public class Playlist
    {
        public string name;
        public AudioClip[] clips;
    }

    public void SetPlaylist(string playlistName, bool restart)
    {
        // The same playlist without restart keeps the current track going.
        if (!restart && m_currentPlaylist != null && m_currentPlaylist.name == playlistName)
            return;

        // An unknown name gives null, so the music stops and Update stays idle.
        m_currentPlaylist = Array.Find(m_playlists, p => p.name == playlistName);
        m_trackIndex = -1;
        m_audioSource.Stop();

        // Пока играет музыка пользователя, своя молчит
        if (m_currentPlaylist != null && !UserSettings.isCustomMusicEnabled)
            PlayNext();
    }

    // AudioListener.pause глушит и музыку: она не должна вставать на паузе игры
    public void IgnoreListenerPauseBugWorkAround()
    {
        m_audioSource.ignoreListenerPause = true;
    }

    void Awake()
    {
        m_audioSource = GetComponent<AudioSource>();
        m_audioSource.loop = false;
    }

    void Update()
    {
        if (m_currentPlaylist != null && !m_audioSource.isPlaying && !UserSettings.isCustomMusicEnabled)
            PlayNext();
    }

    void PlayNext()
    {
        if (m_currentPlaylist.clips == null || m_currentPlaylist.clips.Length == 0)
            return;

        // Starting from -1 the first track is 0; with 3 clips, index 2 wraps to 0.
        m_trackIndex = (m_trackIndex + 1) % m_currentPlaylist.clips.Length;
        m_audioSource.clip = m_currentPlaylist.clips[m_trackIndex];
        m_audioSource.Play();
    }

    [SerializeField]
    Playlist[] m_playlists = new Playlist[0];

    AudioSource m_audioSource;
    Playlist m_currentPlaylist;
    int m_trackIndex = -1;
}
