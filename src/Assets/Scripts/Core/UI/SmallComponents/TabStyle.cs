/*
 * Sets the visual selected state of a tab: button height, sprite and text colour. Awake records
 * the starting height of the child Selectable, so SetSelect can add addActiveHeight without the
 * change piling up.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace UI.SmallComponents
{
	public class TabStyle : MonoBehaviour
	{
		// Visual - Image
		[Header("Visual - Image")]
		public Image visualImage;
		public Sprite activeSprite;
		public Sprite inactiveSprite;
		public float addActiveHeight;
		
		// Visual - Text
		[Header("Visual - Text")]
		public Color activeColor = Color.yellow;
		public Color inactiveColor = Color.white;
		public TextMeshProUGUI visualText;

		[HideInInspector]
		public bool isActive = false;
		private Selectable m_selectable;

		private RectTransform m_buttonRectTransform;
		private float m_savedHeight = 100f;

		protected virtual void Awake()
		{
			m_selectable = GetComponentInChildren<Selectable>();

			if (m_selectable != null)
			{
				m_buttonRectTransform = m_selectable.transform as RectTransform;
				m_savedHeight = m_buttonRectTransform.GetHeight();
			}
		}

		public virtual void SetSelect(bool value)
		{
			isActive = value;
			if (m_buttonRectTransform != null)
			{
				// The height is worked out from the saved base each time. For example, a base of
				// 100 with addActiveHeight 12 gives 112 when active and 100 when inactive, however
				// often SetSelect is called.
				m_buttonRectTransform.SetHeight(m_savedHeight + (value ? addActiveHeight : 0f));
			}

			// The sprite is swapped only when all three references are set.
			if (visualImage != null && activeSprite != null && inactiveSprite != null)
			{
				visualImage.sprite = value ? activeSprite : inactiveSprite;
			}

			if (visualText != null)
			{
				visualText.color = value ? activeColor : inactiveColor;
			}
		}
	}
}
