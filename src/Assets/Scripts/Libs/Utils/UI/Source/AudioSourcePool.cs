/*
 * Reuses cloned AudioSources. Get returns the first pooled source that is not playing, and only
 * instantiates a new clone under the parent when every pooled source is busy. Clones stay in the
 * list until ReleaseAll stops each one, removes its clip, destroys its GameObject and empties the
 * list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Utils.UI
{
	public class AudioSourcePool
	{
		private readonly AudioSource m_template;

		private readonly List<AudioSource> m_templatesPool;

		private Transform m_parent;

		public AudioSourcePool(AudioSource template, Transform parent)
		{
			m_template = template;
			m_parent = parent;
			m_templatesPool = new List<AudioSource>();
		}

		public AudioSource Get()
		{
			int count = m_templatesPool.Count;
			for (int i = 0; i < count; i++)
			{
				AudioSource audioSource = m_templatesPool[i];
				// Nothing marks a source as taken, so two Get calls before Play return the same
				// source.
				if (!audioSource.isPlaying)
				{
					return audioSource;
				}
			}
			return Create();
		}

		private AudioSource Create()
		{
			AudioSource audioSource = UnityEngine.Object.Instantiate(m_template, m_parent);
			audioSource.gameObject.name = m_template.name + "(Clone)";
			m_templatesPool.Add(audioSource);
			return audioSource;
		}

		public void ReleaseAll()
		{
			int count = m_templatesPool.Count;
			for (int i = 0; i < count; i++)
			{
				AudioSource audioSource = m_templatesPool[i];
				// A source destroyed elsewhere compares equal to null under Unity's object rules,
				// so it is skipped here.
				if (audioSource != null)
				{
					audioSource.Stop();
					audioSource.clip = null;
					UnityEngine.Object.Destroy(audioSource.gameObject);
				}
			}
			m_templatesPool.Clear();
		}

		public AudioSource Find(Predicate<AudioSource> match)
		{
			return m_templatesPool.Find(match);
		}

		public int GetCount()
		{
			return m_templatesPool.Count;
		}
	}
}
