/*
 * A shop tab: it registers with its ShopContent on Awake, sends clicks to that ShopContent while
 * enabled, and shows its selected state with a checkmark and a text colour.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace UI.SmallComponents
{
	public class Tab : MonoBehaviour
	{
		public ShopContent shopContent;

		// Visual - Image
		[Header("Visual - Image")]
		public Image checkmark;
		[HideInInspector]
		public bool isActive = false;
		private Button m_button;

		// Visual - Text
		[Header("Visual - Text")]
		public Color activeColor = Color.white;
		public Color inactiveColor = Color.white;
		private TextMeshProUGUI m_visualText;

		protected virtual void Awake()
		{
			// This runs before the button lookup, so shopContent must be assigned in the
			// inspector. Otherwise Awake throws before the click handling is set up.
			shopContent.RegisterTab(this);

			m_button = GetComponentInChildren<Button>();
			if (m_button != null)
			{
				m_visualText = m_button.GetComponentInChildren<TextMeshProUGUI>();
			}
		}

		protected virtual void OnEnable()
		{
			if (m_button != null)
			{
				m_button.onClick.AddListener(OnClick);
			}
		}

		protected virtual void OnDisable()
		{
			if (m_button != null)
			{
				m_button.onClick.RemoveListener(OnClick);
			}
		}

		protected virtual void OnClick()
		{
			shopContent.Select(false);
		}

		public virtual void SetSelect(bool value)
		{
			isActive = value;

			// Selecting a tab also activates its GameObject. Deselecting leaves the object active
			// and only clears the checkmark and the colour.
			if (value)
			{
				gameObject.SetActive(true);
			}

			UIUtils.SetActive(checkmark, value);

			if (m_visualText != null)
			{
				m_visualText.color = value ? activeColor : inactiveColor;
			}
		}

	}
}
