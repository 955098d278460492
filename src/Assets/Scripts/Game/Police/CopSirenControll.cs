/*
 * Mirrors a cop car's pursuit state onto child siren lights and a siren audio source. On enable it
 * subscribes to the pursuit event, stops any lights and creates the audio source if there is none.
 * On disable it unsubscribes, turns the siren off and destroys the source.
 */
using UnityEngine;

[RequireComponent(typeof(CopCar))]
public class CopSirenControl: MonoBehaviour {
    private CopCar m_car;
    private CopSirenLights m_light;
    private AudioSource m_audioSource;
    private bool m_sirenActive;

    private void Awake() {
        m_car = this.GetExistingComponent<CopCar>();
    }
    private void OnEnable() {
        m_car.OnPursuitStateChagnedEvent += OnPursuitStateChagnedEventHandler;

        m_light = GetComponentInChildren<CopSirenLights>();
        if(m_light != null) {
            m_light.StopBlinking();
        }
        if(!m_audioSource) {
            m_audioSource = CarUtils.AddAudioSource("Siren", transform, CarResourceProvider.instance.sirenAudioSource, CarResourceProvider.instance.sirenAudioClip, true);
        }

    }

    private void OnDisable() {
        m_car.OnPursuitStateChagnedEvent -= OnPursuitStateChagnedEventHandler;
        // Turned off before the source is destroyed, so Stop is still called on a live source.
        SetSirenActive(false);
		CarUtils.DestroyAudioSource(ref m_audioSource);
    }

    void OnPursuitStateChagnedEventHandler(CopCar car) {
        SetSirenActive(car.pursuitActive);
    }

    private void SetSirenActive(bool value) {
        // Acts only on a change, and the flag starts false, so an initial false request does
        // nothing.
        if(m_sirenActive != value) {
            m_sirenActive = value;

            if(m_light) {
                m_light.SetPlaying(m_sirenActive);
			}
            
            if(m_audioSource) {
                if(m_sirenActive) {
                    m_audioSource.Play();
                } else {
                    m_audioSource.Stop();
                }
            }
        }
    }
}
