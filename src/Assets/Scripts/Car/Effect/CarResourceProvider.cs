/*
 * Holds shared particle systems, audio clips, shadow and driver prefabs, wheel effect data, nitro
 * effects and a position marker, reached by other scripts through a static instance.
 */
using UnityEngine;

public class CarResourceProvider : MonoBehaviour
{
	public static CarResourceProvider instance { get; private set; }

	public ParticleSystem collisionSparks, exhaustFlame, exhaustSmoke;

	public AudioClip frictionClip, easyCrashClip, heavyCrashClip, airSoundClip, sirenAudioClip;
	public AudioClip[] sideCloseClip;

	public Projector dynamicShadowProjector;

	public GameObject shadowPlanePrefab, driverPrefab, blobShadowPrefab;

	public WheelBurnoutData wheelBurnoutData;
	public WheelsParticlesData[] wheelsParticlesData;

	public AudioSource sirenAudioSource;

	[Header("Nitro")]
	public ParticleSystem nitroTrail;
	public Animator nitroFlame;
	public AudioClip[] nitroStartClips, nitroEndClips;
	public AudioSource nitroAudioSource;
	[Header("Car Markers")]
	public CarPositionMarker carPositionMarker;


	public WheelsParticlesData[] GetWheelsParticlesData()
	{
		return wheelsParticlesData;
	}
	void Awake()
	{
		// The provider that woke most recently becomes the instance.
		instance = this;
	}
	void OnDestroy()
	{
		// Cleared only if no other provider has replaced it, so destroying an older one keeps the
		// newer.
		if(instance == this)
			instance = null;
	}
}
