/*
 * Keeps a car's live particles in place when the floating world origin shifts, by moving every
 * particle back by the shift. The emitters and one shared read buffer are gathered once on the
 * first spawn; before that, shifts are ignored.
 */
using UnityEngine;

public sealed class CarParticlesWorldHandler : FloatingObject
{
	private ParticleSystem[] m_emitters;
	private ParticleSystem.Particle[] m_buffer;
	private bool m_inited;

	void OnSpawn()
	{
		Init();
	}

	public override void OnChangeWorldOrigin(Vector3 originOffset)
	{
		if (!m_inited) return;

		ParticleSystem.Particle particleInfo;
		for (int i = 0, iLen = m_emitters.Length; i < iLen; i++)
		{
			var emitter = m_emitters[i];
			if (emitter == null) continue;

			// The buffer is sized to the largest emitter's maxParticles, so one array serves every
			// emitter in turn.
			int count = emitter.GetParticles(m_buffer);
			for(int p = 0; p < count; p++)
			{
				particleInfo = m_buffer[p];
				particleInfo.position -= originOffset;
				m_buffer[p] = particleInfo;
			}

			emitter.SetParticles(m_buffer, count);
		}
	}

	void Init()
	{
		if (!m_inited)
		{
			m_emitters = GetComponentsInChildren<ParticleSystem>();
			int maxParticles = 0;
			for (int i = 0, iLen = m_emitters.Length; i < iLen; i++)
			{
				maxParticles = Mathf.Max(maxParticles, m_emitters[i].main.maxParticles);
			}
			m_buffer = new ParticleSystem.Particle[maxParticles];
			m_inited = true;
		}
	}
}
