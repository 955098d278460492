/*
 * Asset that holds police-mode references: the car health bar, engine smoke, siren sounds, and the
 * detention, arrest and negotiation sounds.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "PoliceMode/AudioSettings")]
public class PoliceModeSettings : ScriptableObject {
    [Header("Car Health")]
    public CarHealthBar carHealthBar;
    public ParticleSystem carEngineSmoke;

    [Header("Audio")]
    public AudioSource policeSirenAudioSource;
    public AudioClip[] policeSirenClips; // must be sync with PoliceModeAudio.MIN_SIREN_DISTANCE constants

    public AudioClip[] policeRivalDetentionClips;
    public AudioClip policeRivalArrestClip;

    public AudioSource policeNegotationAudioSource;
    public AudioClip[] policeNegotationClips;
}
