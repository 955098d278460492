/*
 * Every frame, and in edit mode too, sets the CanvasScaler to match height on cameras at least as
 * wide as the reference resolution and to match width on narrower ones. The reference aspect is
 * read from the scaler in OnEnable.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Utils
{
	[RequireComponent(typeof(CanvasScaler))]
	[ExecuteInEditMode]
	public class CanvasScaleSmartSwitcher : MonoBehaviour
	{
		private CanvasScaler m_canvasScaler;

		private Camera m_anyCamera;

		private float m_referenceAspectValue = 1.666048f;

		private void OnEnable()
		{
			m_canvasScaler = GetComponent<CanvasScaler>();
			m_referenceAspectValue = m_canvasScaler.referenceResolution.x / m_canvasScaler.referenceResolution.y;
			m_anyCamera = Object.FindObjectOfType<Camera>();
			CheckWidthOrHeightMatching();
		}

		private void Update()
		{
			CheckWidthOrHeightMatching();
		}

		private void CheckWidthOrHeightMatching()
		{
			// With a 1920x1080 reference (about 1.78), a 4:3 camera (1.33) gives 0, meaning match
			// width, and a 2:1 camera gives 1, meaning match height.
			m_canvasScaler.matchWidthOrHeight = ((!(m_anyCamera.aspect < m_referenceAspectValue)) ? 1 : 0);
		}
	}
}
