/*
 * Plays this object's AudioSource when a trigger is entered by anything under a PlayerCar. If no
 * AudioSource is present, it logs an error naming the parent object instead.
 */
using UnityEngine;

public class PlayAudioOnTriggerEnter : MonoBehaviour
{
    public LayerMask collideWith = 1 << 8;

    private AudioSource m_audioSource;

    private void OnEnable()
    {
        m_audioSource = GetComponent<AudioSource>();
    }

    private void OnTriggerEnter(Collider other)
    {
        if (m_audioSource != null && other.GetComponentInParent<PlayerCar>() != null)
        {
            m_audioSource.Play();
        }

        if (m_audioSource == null)
        {
            Trace.LogError("There's no audio source on car " + transform.parent.name);
        }
    }

}
