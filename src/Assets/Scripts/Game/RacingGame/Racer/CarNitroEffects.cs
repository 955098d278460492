/*
 * Shows the nitro boost on a car by attaching trail particles to its taillight flares, flame
 * animators to its exhaust points and, inside a race, a sound source. The effects are created in
 * OnEnable and destroyed in OnDisable. In between, the car's nitro toggle event starts or stops
 * all of them and picks the start or end sound from the current nitro setup.
 */
using System.Collections.Generic;
using UnityEngine;

public class CarNitroEffects : MonoBehaviour
{
	public float volume { get { return m_volume; } set { m_volume = value; } }

	[SerializeField] Transform[] m_exhaustPoints;

	ParticleSystem[] m_trailInstances;
	Animator[] m_flameInstances;
	AudioSource m_audioSource;
	RacerCar m_car;

	bool m_isNitroActivated;
	[SerializeField] float m_volume = 1f;

	void Awake()
	{
		m_car = GetComponentInParent<RacerCar>();
	}

	void OnEnable()
	{
		// Taillights are found by searching the parent's children for Flare components whose name
		// contains "taillight"; one trail is attached to each.
		Flare[] flares = transform.parent.GetComponentsInChildren<Flare>();

		List<Transform> taillights = new List<Transform>();
		for(int i = 0; i < flares.Length; i++)
		{
			Flare flare = flares[i];
			if(flare.name.Contains("taillight"))
			{
				taillights.Add(flare.transform);
			}
		}

		m_trailInstances = new ParticleSystem[taillights.Count];
		for(int i = 0; i < taillights.Count; i++)
		{
			m_trailInstances[i] = CarUtils.AddParticleSystem(CarResourceProvider.instance.nitroTrail, taillights[i]);
		}

		// Counts the set exhaust points first, so the flame array holds no gaps for null slots.
		int count = 0;
		for (int i = 0; i < m_exhaustPoints.Length; i++)
		{
			if (m_exhaustPoints[i] != null)
			{
				count++;
			}
		}

		m_flameInstances = new Animator[count];
		int index = 0;
		for(int i = 0; i < m_exhaustPoints.Length; i ++)
		{
			if(m_exhaustPoints[i] != null)
			{
				m_flameInstances[index++] = CarUtils.AddAnimator(CarResourceProvider.instance.nitroFlame, m_exhaustPoints[i]);
			}
		}

		// The sound source exists only when a race context is present, and one left over from
		// earlier is kept rather than duplicated.
		if (RaceGameCtx.instance != null)
		{
			if (m_audioSource == null)
			{
				m_audioSource = CarUtils.AddAudioSource("NitroAudioSource", transform, 
					CarResourceProvider.instance.nitroAudioSource, null, playOnAwake: false);
			}	
		}

		// Starts from off, so the first toggle that reports the boost on plays the effects.
		m_isNitroActivated = false;
		m_car.nitro.NitroToggleChangedEvent += OnNitroToggled;
	}

	protected void Start()
	{
		if (m_audioSource != null)
		{
			// The player's own car gets a 2D sound (blend 0); other cars get a fully 3D,
			// positional sound (blend 1).
			m_audioSource.spatialBlend = RaceGameCtx.IsPlayerCar(m_car) ? 0 : 1;
		}
	}

	void OnDisable()
	{
		m_isNitroActivated = false;
		m_car.nitro.NitroToggleChangedEvent -= OnNitroToggled;

		if(m_audioSource != null)
			CarUtils.DestroyAudioSource(ref m_audioSource);
		
		if(m_trailInstances != null)
		{
			for(int i = 0; i < m_trailInstances.Length; i++)
			{
				CarUtils.DestroyParticleSystem(ref m_trailInstances[i]);
			}
			m_trailInstances = null;
		}

		if (m_flameInstances != null)
		{
			for (int i = 0; i < m_flameInstances.Length; i++)
			{
				CarUtils.DestroyAnimator(ref m_flameInstances[i]);
			}
			m_flameInstances = null;
		}
	}

	void OnNitroToggled(CarNitro carNitro)
	{
		// Compares against the state seen last time, so repeated notifications with an unchanged
		// state trigger nothing.
		if (carNitro.activated != m_isNitroActivated)
		{
			m_isNitroActivated = carNitro.activated;

			if (!m_isNitroActivated)
			{
				for (int i = 0; i < m_flameInstances.Length; i++)
				{
					Animator flame = m_flameInstances[i];
					if (flame != null)
					{
						flame.SetTrigger("Stop");
					}
				}

				for(int i = 0; i < m_trailInstances.Length; i++)
				{
					ParticleSystem trail = m_trailInstances[i];
					if (trail != null)
					{
						trail.Stop();
					}
				}

				if (m_audioSource != null)
				{
					// The end sound is picked by the index that the current nitro setup gives into
					// the provider's end-clip array.
					m_audioSource.clip = CarResourceProvider.instance.nitroEndClips[m_car.nitro.GetCurNitroSetup().endClipIndex];
					m_audioSource.Play();
				}
			}
			else
			{
				for(int i = 0; i < m_flameInstances.Length; i++)
				{
					Animator flame = m_flameInstances[i];
					if (flame != null)
					{
						flame.SetTrigger("Play");
					}
				}

				for(int i = 0; i < m_trailInstances.Length; i++)
				{
					ParticleSystem trail = m_trailInstances[i];
					if (trail != null)
					{
						trail.Play();
					}
				}

				if (m_audioSource != null)
				{
					m_audioSource.clip = CarResourceProvider.instance.nitroStartClips[m_car.nitro.GetCurNitroSetup().startClipIndex];
					m_audioSource.Play();
				}
			}
		}
	}
}
