/*
 * Shows or hides a CanvasGroup by setting its alpha to 1 or 0 to match a Toggle. Awake subscribes
 * to the Toggle and applies its current state at once.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.SmallComponents
{
	[RequireComponent(typeof(CanvasGroup))]
	public class ToggleCanvasGroupAlphaSetter : MonoBehaviour
	{
		public Toggle sourceToggle;

		//--
		
		private CanvasGroup m_canvasGroup;
		//--
		
		private void Awake()
		{
			m_canvasGroup = GetComponent<CanvasGroup>();
			sourceToggle.onValueChanged.AddListener(OnToggleValueChanged);
			OnToggleValueChanged(sourceToggle.isOn);
		}

		private void OnToggleValueChanged(bool isOn)
		{
			m_canvasGroup.alpha = isOn ? 1f : 0f;
		}
	}
}
