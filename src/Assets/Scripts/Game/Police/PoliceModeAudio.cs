/*
 * Plays police-mode audio attached to the player car. The constructor starts the low siren. Each
 * UpdateState call picks the siren clip from the nearest rival's track distance and counts down to
 * the next random negotiation clip. Kill destroys both audio sources and drops the player
 * reference.
 */
using UnityEngine;

public class PoliceModeAudio {

    /// <summary>
    /// Thresholds in distanceFromStart units. The index constants select entries of the settings'
    /// siren clip array.
    /// </summary>
    private const int MIN_SIREN_DISTANCE_LOW = 100;
    private const int MIN_SIREN_DISTANCE_MIDDLE = 20;
    private const int MIN_SIREN_DISTANCE_HIGH = 0;

    private const int INDEX_LOW = 0;
    private const int INDEX_MIDDLE = 1;
    private const int INDEX_HIGH = 2;

    private const string PREFIX_SIREN = "Siren";
    private const string PREFIX_NEGOTATION = "Negotation";

    private AudioSource m_sirensSudioSource;
    private AudioSource m_negotationsAudioSource;
    private PlayerCar m_playerCar;
    private float m_timeSecondsToNextNegotation;
    private PoliceModeSettings m_settings;
    /// <summary>
    /// These defaults are replaced by the global police-mode params in the constructor.
    /// </summary>
    private readonly float m_negotationRangeMinSeconds = 5f;
    private readonly float m_negotationRangeMaxSeconds = 25f;

    public PoliceModeAudio(PlayerCar playerCar, PoliceModeSettings settings) {
        m_playerCar = playerCar;
        m_settings = settings;
        m_negotationRangeMinSeconds = DB.Globals.GlobalParams.instance.policeModeParams.negotationRangeMinSeconds;
        m_negotationRangeMaxSeconds = DB.Globals.GlobalParams.instance.policeModeParams.negotationRangeMaxSeconds;

        AudioClip clip = GetSirenAudioClip(INDEX_LOW);
        PlaySiren(clip);
    }
    
    public void Kill() {
       CarUtils.DestroyAudioSource(ref m_sirensSudioSource);
       m_sirensSudioSource = null;

       CarUtils.DestroyAudioSource(ref m_negotationsAudioSource);
       m_negotationsAudioSource = null;

       m_playerCar = null;
    }

    /// <summary>
    /// The countdown drops by updatePeriod on each call, so it runs in real seconds only if that is
    /// the time between calls.
    /// </summary>
    public void UpdateState(CarsManager carsManager, float updatePeriod) {
        int minDistanceIndex = 0;
        if(carsManager != null) {
            // The 200 start value means that with no rivals, or all rivals farther than 200, the
            // low siren is chosen.
            float minDistance = 200f;
            float playerDistanceFromStart = m_playerCar.baseCar.positionOnTrack.distanceFromStart;
            carsManager.ForRivalCars(delegate(RivalCar rivalCar) {
                float distance = Mathf.Abs(rivalCar.baseCar.positionOnTrack.distanceFromStart - playerDistanceFromStart);
                if(distance < minDistance) {
                    minDistance = distance;
                }
            });
            // Example: 15 gives high, 60 middle and 150 low. A rival at exactly 0 fails the first
            // test and gets middle.
            if(minDistance > 0f && minDistance < MIN_SIREN_DISTANCE_MIDDLE) {
                minDistanceIndex = INDEX_HIGH;
            } else if(minDistance < MIN_SIREN_DISTANCE_LOW) {
                minDistanceIndex = INDEX_MIDDLE;
            }
        }

        AudioClip sirenClip = GetSirenAudioClip(minDistanceIndex);
        // Play restarts only on a clip change, so calling this every update keeps the current
        // siren running.
        PlaySiren(sirenClip);

        // The countdown starts at zero, so the first update plays a negotiation at once and then
        // waits a random min–max number of seconds.
        if(m_timeSecondsToNextNegotation <= 0f) {
            PlayRandomNegotation();
            m_timeSecondsToNextNegotation = (Random.Range(m_negotationRangeMinSeconds, m_negotationRangeMaxSeconds));
        } else {
            m_timeSecondsToNextNegotation -= updatePeriod;
        }
    }

    private AudioClip GetSirenAudioClip(int index) {
        // An index past the array yields a null clip.
        if(index < m_settings.policeSirenClips.Length) {
            return m_settings.policeSirenClips[index];
        }

        return null;
    }

    private void PlaySiren(AudioClip clip) {
        if(m_sirensSudioSource == null) {
            // Created lazily on first use and parented to the player car's transform.
            m_sirensSudioSource = (CarUtils.AddAudioSource(PREFIX_SIREN, m_playerCar.transform, m_settings.policeSirenAudioSource, clip, true));
        }
        Play(m_sirensSudioSource, clip);        
    }

    private void PlayRandomNegotation() {
        AudioClip clip = GetRandomNegotationAudioClip();

        if(clip != null) {
            if(m_negotationsAudioSource == null) {
                m_negotationsAudioSource = (CarUtils.AddAudioSource(PREFIX_NEGOTATION, m_playerCar.transform, m_settings.policeNegotationAudioSource, clip, false));
                m_negotationsAudioSource.volume = 1.0f;
            }
            Play(m_negotationsAudioSource, clip);
        }
    }

    private AudioClip GetRandomNegotationAudioClip() {
        // The int overload of Random.Range excludes the upper bound, so every index of the array
        // can be drawn.
        int randomIndex = Random.Range(0, m_settings.policeNegotationClips.Length);
        return m_settings.policeNegotationClips[randomIndex];
    }

    private static void Play(AudioSource audioSource, AudioClip clip) {
        if(audioSource == null) {
            return;
        }

        // Asking for the clip already assigned does nothing, even if it has stopped playing.
        if(audioSource.clip != clip) {
            audioSource.clip = clip;
            audioSource.Play();
        }
    }
}
