/*
 * Scales the screen resolution by a ratio that a slider nudges up or down, always working from the
 * resolution read on the first call.
 */
using TMPro;
using UnityEngine;

public class ResolutionSlider : MonoBehaviour
{
	public TextMeshProUGUI factorValue;

	private float m_currentRatio = 1;
	private Resolution? m_nativeResolution;

	public void SliderValueChanged(float relativeValue)
	{
		// The slider value is a delta added to the ratio, not a new ratio; the result is clamped
		// to 0.05..1, so 0.9 + 0.3 gives 1 and 0.1 - 0.2 gives 0.05.
		float newValue = m_currentRatio + relativeValue;
		m_currentRatio = Mathf.Min(1, newValue);
		m_currentRatio = Mathf.Max(0.05f, m_currentRatio);

		// Read only once, so later calls scale from the first value seen rather than from a
		// resolution this method already reduced.
		m_nativeResolution = m_nativeResolution ?? Screen.currentResolution;

		factorValue.text = m_currentRatio.ToString("F2");

		// For example, 1920 x 1080 at ratio 0.5 becomes 960 x 540.
		int newWidth = Mathf.RoundToInt(m_nativeResolution.Value.width * m_currentRatio);
		int newHeight = Mathf.RoundToInt(m_nativeResolution.Value.height * m_currentRatio);

		Screen.SetResolution(newWidth, newHeight, true, 60);
	}
}
