/*
 * A text badge that Set shows at full opacity and can fade out through its CanvasGroup after an
 * auto-hide time.
 */
using DG.Tweening;
using TMPro;
using UI;
using UI.SmallComponents;
using UnityEngine;
using UnityEngine.Serialization;

public class TextBadge : MonoBehaviour
{
	public GameObject container;

	[FormerlySerializedAs("countText")]
	public TextMeshProUGUI countText;

	public void Set(string value, bool logWarning = true)
	{
		SetActive(true);
		UIUtils.SetText(countText, value, logWarning);
		m_canvasGroup.alpha = 1f;
		
		// At the default of zero the badge stays visible. A positive SetAutoHideTime value fades
		// it to 0 over that many seconds.
		if (m_autoHideTime > 0f)
		{
			m_canvasGroup.DOFade(0f, m_autoHideTime);
		}
	}

	private float m_autoHideTime = 0f;
	
	private CanvasGroup m_canvasGroup;

	private void Awake()
	{
		container = container ?? gameObject;
		m_canvasGroup = gameObject.GetOrAddComponent<CanvasGroup>();
	}
	
	public void SetActive(bool value)
	{
		UIUtils.SetActive(container, value);
	}

	public void SetAutoHideTime(float value)
	{
		m_autoHideTime = value;
	}
}
