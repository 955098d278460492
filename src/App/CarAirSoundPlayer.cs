/*
 * Drives a car's air-rush sound from its speed. On enable it creates a silent, playing audio
 * source with the provider's air clip. Each update sets the volume to speed over 150 km/h, capped
 * at 1, and disabling destroys the source.
 */
using PelvaLix;
using UnityEngine;
using UnityEngine.Audio;

public class CarAirSoundPlayer : PELVALIXBaseScript
{
	[SerializeField]
	public AudioSource m_airSoundAudioSourcePrefab = default(AudioSource);

	AudioSource m_airSoundSource = default(AudioSource);
	Car m_linkedCar = default(Car);
	float m_oneOverMaxSpeedKmh;


	protected override bool OnEnableHandler()
	{
		if (CarResourceProvider.instance == null)
		{
			return false;
		}

		var crp = CarResourceProvider.instance;
		m_airSoundSource = CarUtils.AddAudioSource("Air", transform, m_airSoundAudioSourcePrefab, crp.airSoundClip, true);
		m_airSoundSource.volume = 0f;
		m_airSoundSource.Play();
		
		m_linkedCar = GetComponent<Car>();
		m_oneOverMaxSpeedKmh = 1f / 150f;
		return true;
	}

	protected override void OnDisableHandler()
	{
		CarUtils.DestroyAudioSource(ref m_airSoundSource);
	}

	protected override void UpdateHandler(float dt)
	{
		// For example, 75 km/h gives a volume of 0.5.
		var per = m_linkedCar.speedKMH * m_oneOverMaxSpeedKmh;
		per = per > 1f ? 1f : per;
		m_airSoundSource.volume = per;
	}
}
