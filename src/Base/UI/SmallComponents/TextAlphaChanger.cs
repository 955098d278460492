/*
 * Fades a TextMeshPro's alpha toward shown or hidden. SetVisible sets the start, target and
 * duration, and Update steps the blend until it passes 1, then snaps to the target.
 */
using TMPro;
using UnityEngine;

namespace Utils.UI.SmallComponents
{
	[RequireComponent(typeof(TextMeshPro))]
	public class TextAlphaChanger : MonoBehaviour
	{
		/// <summary>
		/// Null when no fade is running. Otherwise it holds the direction of the fade: true for
		/// showing, false for hiding.
		/// </summary>
		private bool? m_isChanging;
		private float m_from;
		private float m_to;
		private float m_lerpTime;
		private float m_changeTime;
		
		private TextMeshPro m_textMesh;
		
		public float hideTime = 0.25f;
		public float showTime = 0.5f;
		
		//--
		
		private void Awake()
		{
			m_textMesh = GetComponent<TextMeshPro>();
		}
		
		private void Update()
		{
			bool? isChanging = m_isChanging;
			if (!isChanging.HasValue)
				return;

			float alpha = Mathf.Lerp(m_from, m_to, m_lerpTime);
			SetAlpha(alpha);
			// Example: with hideTime 0.25 at 60 fps, each frame adds about 0.067, so the fade ends
			// after roughly 16 frames.
			m_lerpTime += Time.deltaTime / m_changeTime;

			if (m_lerpTime > 1f)
			{
				SetAlpha(m_to);
				m_isChanging = null;
			}
		}

		private void SetAlpha(float value)
		{
			m_textMesh.alpha = value;
		}

		public void SetVisible(bool value)
		{
			if (m_isChanging.HasValue && value == m_isChanging) 
			{
				return;
			}
			
			m_from = m_textMesh.alpha;
			m_to = value ? 1f : 0f;

			if (m_from == m_to)
			{
				return;
			}
			
			m_changeTime = value ? showTime : hideTime;
			m_lerpTime = 0;
			m_isChanging = value;
		}
	}
}
