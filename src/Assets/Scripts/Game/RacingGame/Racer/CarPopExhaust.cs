/*
 * Plays exhaust pops, a sound and flame bursts, when the engine is above 3000 rpm and its load
 * drops after being high. The flames and the sound source are created when the script is enabled
 * and destroyed when it is disabled. A small timer armed under high load decides whether and when
 * the pop fires, and the pop volume follows rpm.
 */
using UnityEngine;

[AddComponentMenu("Car/PopExhaust")]
public class CarPopExhaust : PELVALIXBaseScript
{
	public float volume { get { return m_volume; } set { m_volume = value; } }

	[SerializeField] AudioSource m_audioPrefab;
	[SerializeField] AudioClip m_enginePopClip;
	[SerializeField] Transform[] m_exhaustPoints;
	[SerializeField] float m_volume = 1f;


	ParticleSystem[] m_exhaustFlameInstances;

	PelvaLix.Car m_car;
	float m_popTimer;
	AudioSource m_enginePopSnd;
	float m_prefabVolume;

	protected override bool OnEnableHandler()
	{
		// Enabling fails, returning false, without a car above this object or without the resource
		// provider.
		if (!m_car)
		{
			m_car = GetComponentInParent<PelvaLix.Car>();
			if (!m_car) return false;
		}

		if (!CarResourceProvider.instance) return false;

		int count = 0;
		for (int i = 0; i < m_exhaustPoints.Length; i++)
		{
			if (m_exhaustPoints[i] != null)
			{
				count++;
			}
		}
		m_exhaustFlameInstances = new ParticleSystem[count];
		int index = 0;
		for (int i = 0; i < m_exhaustPoints.Length; i++)
		{
			if(m_exhaustPoints[i] != null)
			{
				m_exhaustFlameInstances[index++] = CarUtils.AddParticleSystem(CarResourceProvider.instance.exhaustFlame, m_exhaustPoints[i]);
			}
		}

		// The prefab's own volume is kept so that the rpm-based volume below scales it rather than
		// replacing it.
		m_prefabVolume = m_audioPrefab ? m_audioPrefab.volume : 1f;
		m_enginePopSnd = CarUtils.AddAudioSource("EnginePop", transform, m_audioPrefab, m_enginePopClip, playOnAwake: false);
		return true;
	}

	protected override void OnDisableHandler()
	{
		for (int i = 0; i < m_exhaustFlameInstances.Length; i++)
		{
			CarUtils.DestroyParticleSystem(ref m_exhaustFlameInstances[i]);
		}
		m_exhaustFlameInstances = null;

		CarUtils.DestroyAudioSource(ref m_enginePopSnd);
	}

	protected override void UpdateHandler(float dt)
	{
		float rpm = m_car.rpm;
		float load = m_car.load;
		float revLimit = m_car.engineRevLimiter;
		if (rpm > 3000f)
		{
			if (load < 0.7f)
			{
				// The timer counts down only while load is below 0.7. A value still above 2 is the
				// cancel marker (10), and it is cleared without a pop.
				if (m_popTimer > 0f)
				{
					m_popTimer -= dt;
					if (m_popTimer > 2f)
					{
						m_popTimer = 0f;
					}
				}

				// Once the countdown passes zero, a pop fires unless rpm is within 2% of the
				// limiter, and the timer is cleared either way.
				if (m_popTimer < 0f)
				{
					if (rpm < revLimit * 0.98f)
					{
						m_enginePopSnd.Stop();
						m_enginePopSnd.Play();

						for(int i = 0, iLen = m_exhaustFlameInstances.Length; i < iLen; i++)
						{
							if (m_exhaustFlameInstances[i])
							{
								m_exhaustFlameInstances[i].Stop(true);
								m_exhaustFlameInstances[i].Play(true);
							}
						}
					}

					m_popTimer = 0f;
				}
			}

			if (load > 0.7f)
			{
				// Under high load the timer is armed once: with a limit of 7000 at 3500 rpm the
				// delay is 0.1 s, and higher rpm gives a shorter delay.
				if (m_popTimer == 0f)
				{
					m_popTimer = 0.05f * revLimit / rpm;

					// Random roll: below 98% of the limit, the pop is cancelled when rpm is under
					// twice a random value from 0 to the limit, at 3500 of 7000 about three times
					// in four.
					float rndLim = UnityEngine.Random.Range(0f, revLimit);
					if ((rpm < revLimit * 0.98f) && (rpm < rndLim * 2f))
					{
						m_popTimer = 10f;
					}
				}
			}
		}
		if (rpm > 2000f)
		{
			// Volume rises with rpm from 0 at 2000: at 4000 rpm it is 0.5 times the script and
			// prefab volumes.
			m_enginePopSnd.volume = (rpm - 2000f) / 4000f * m_volume * m_prefabVolume;
		}
	}

}
