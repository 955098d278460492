/*
 * Draws one stat as a bar with a filled value and an optional signed delta (addValue), plus value
 * text and a delta label. Callers use Set, which either writes all four numbers at once through
 * ForceSet or starts a coroutine that moves them from the stored values to the targets one step
 * per frame. Both routes redraw through UpdateFills and UpdateValueAndAddValueText. fillImage
 * shows the value, and fillAddImage reaches to value plus delta, both remapped from the min..max
 * range to 0..1. Awake zeroes everything, and OnDisable stops any running animation.
 */
using System.Collections;
using DG.Tweening;
using TMPro;
using UI;
using UI.MenuOverlaySurface;
using UI.SmallComponents;
using UnityEngine;
using UnityEngine.UI;

public class CarStateProgressBar : MonoBehaviour
{
	[Header("Filling")]
	public Image backgrounImage;

	public Image fillImage;
	public Image fillAddImage;
	public TextMeshProUGUI valueText;
	public string formatType = "#.##";
	[Header("Info")]
	public Image iconImage;
	public TextMeshProUGUI nameText;
	[Header("Other")]
	public string unitsTag;
	[Header("Additional")]
	public TextMeshProUGUI addText;
	public GameObject addSign;
	private const float ANIMATION_CLAMPED_STEP = 0.05f;

	private float m_maxValue;
	private float m_minValue;
	private float m_value;
	private float m_addValue;

	/// <summary>
	/// The property setters store the new number and redraw at once, with no animation. value and
	/// addValue refresh the text and the fills, while minValue and maxValue refresh only the fills.
	/// </summary>
	public float value
	{
		get
		{
			return m_value;
		}
		set
		{
			m_value = value;
			UpdateAllValues();
		}
	}

	public float maxValue
	{
		get
		{
			return m_maxValue;
		}
		set
		{
			m_maxValue = value;
			UpdateFills();
		}
	}

	public float minValue
	{
		get
		{
			return m_minValue;
		}
		set
		{
			m_minValue = value;
			UpdateFills();
		}
	}

	public float addValue
	{
		get
		{
			return m_addValue;
		}
		set
		{
			m_addValue = value;
			UpdateAllValues();
		}
	}

	private void Awake()
	{
		ForceSet(0f, 0f, 0f, 0f);
	}

	private void OnDisable()
	{
		// A disabled bar keeps whatever in-between numbers the animation had reached.
		StopAllCoroutines();
	}

	private void UpdateAllValues()
	{
		UpdateFills();
		UpdateValueAndAddValueText();
	}

	/// <summary>
	/// A null image is skipped, so either fill layer may be left unassigned.
	/// </summary>
	private static void SetFill(Image image, float k1)
	{
		if (image != null)
		{
			image.fillAmount = k1;
		}
	}

	private void UpdateFills()
	{
		float num = GeneralExtensions.Remap(value, minValue, maxValue, 0f, 1f);
		float num2 = GeneralExtensions.Remap(addValue + value, minValue, maxValue, 0f, 1f);
		float num3 = num2 - num;
		// A nonzero delta narrower than 0.05 of the range is scaled by 7 and kept at least 0.05
		// wide so it stays visible. If Remap is linear, value 50 and delta 2 on 0..100 give 0.5
		// and 0.52. The gap of 0.02 becomes 0.14, so the add fill ends at 0.64.
		if (addValue != 0f && num3 < 0.05f)
		{
			num3 = Mathf.Clamp(num3 * 7f, 0.05f, 1000f);
		}
		num2 = num + num3;
		if (num2 < num)
		{
			float num4 = num2;
			num2 = num;
			num = num4;
		}
		// When the add fill would pass the end, both fills are scaled down to fit. For example,
		// 0.9 and 1.2 become 0.75 and 1.
		if (num2 > 1f)
		{
			num /= num2;
			num2 = 1f;
		}
		SetFill(fillImage, num);
		SetFill(fillAddImage, num2);
	}

	private void UpdateValueAndAddValueText()
	{
		UIUtils.SetText(valueText, string.Format("{0} {1}", GeneralExtensions.FormatLocalizedNumberWithK(value, formatType), LocDB.Get(unitsTag)));
		// The delta label is optional. The sign object is flipped vertically for a negative delta
		// and hidden for zero.
		if (!(addText == null))
		{
			if (addValue > 0f)
			{
				addText.text = GeneralExtensions.FormatLocalizedNumberWithK(addValue, formatType);
				UIUtils.SetActive(addSign, true);
				addSign.transform.localScale = Vector3.one;
			}
			else if (addValue < 0f)
			{
				addText.text = GeneralExtensions.FormatLocalizedNumberWithK(addValue, formatType);
				UIUtils.SetActive(addSign, true);
				addSign.transform.localScale = new Vector3(1f, -1f, 1f);
			}
			else
			{
				addText.text = string.Empty;
				UIUtils.SetActive(addSign, false);
			}
		}
	}

	public void Set(float minValue, float maxValue, float value, float addValue, bool animate = true)
	{
		// Deltas smaller than 0.001 in size count as zero, which hides the delta label and the
		// sign.
		if (Mathf.Abs(addValue) < 0.001f)
		{
			addValue = 0f;
		}
		if (animate)
		{
			// Stopping the previous animation keeps two coroutines from writing the same fields.
			// The text is then refreshed from the stored numbers, for example after unitsTag or
			// formatType changed.
			StopAllCoroutines();
			UpdateValueAndAddValueText();
			StartCoroutine(SetAnimatedValue(minValue, maxValue, value, addValue));
		}
		else
		{
			ForceSet(minValue, maxValue, value, addValue);
		}
		// StartCoroutine runs the first step at once, so on the animated path m_value has already
		// moved toward the target. On the ForceSet path it already equals value, so the pulse
		// plays only when animating.
		if (m_value != value)
		{
			ShowFXs();
		}
	}

	private void ForceSet(float minValue, float maxValue, float value, float addValue)
	{
		m_minValue = minValue;
		m_maxValue = maxValue;
		m_value = value;
		m_addValue = addValue;
		UpdateAllValues();
	}

	private IEnumerator SetAnimatedValue(float minValue, float maxValue, float value, float addValue)
	{
		// Nothing animates when all four stored numbers already match the targets.
		if (!Equals(minValue, maxValue, value, addValue))
		{
			float valueFrom = m_value;
			float minValueFrom = m_minValue;
			float maxValueFrom = m_maxValue;
			float addValueFrom = m_addValue;
			float time = 0f;
			while (time < 1f)
			{
				time += 0.05f;
				bool needUpdateFills = false;
				bool needUpdatesTextValue = false;
				// Min and max move together whenever the value or either bound still differs from
				// its target.
				if (m_value != value || m_maxValue != maxValue || m_minValue != minValue)
				{
					m_minValue = Mathf.Lerp(minValueFrom, minValue, time);
					m_maxValue = Mathf.Lerp(maxValueFrom, maxValue, time);
					needUpdateFills = true;
				}
				if (m_value != value)
				{
					m_value = Mathf.Lerp(valueFrom, value, time);
					needUpdateFills = true;
					needUpdatesTextValue = true;
				}
				if (m_addValue != addValue)
				{
					m_addValue = Mathf.Lerp(addValueFrom, addValue, time);
					needUpdatesTextValue = true;
				}
				// A text change also redraws the fills, because the delta changes the add fill.
				if (needUpdatesTextValue)
				{
					UpdateValueAndAddValueText();
					needUpdateFills = true;
				}
				if (needUpdateFills)
				{
					UpdateFills();
				}
				// Each frame advances time by 0.05. Mathf.Lerp clamps t to 0..1, so the last step
				// lands exactly on the targets.
				yield return null;
			}
		}
	}

	private void ShowFXs()
	{
		if (backgrounImage != null)
		{
			Sequence sequence = DOTween.Sequence();
			// Briefly stretches the background to 1.2 of its height over 0.5 s, then returns it
			// over 0.2 s.
			sequence.Append(backgrounImage.transform.DOScale(new Vector3(1f, 1.2f, 1f), 0.5f)).SetEase(Ease.InSine);
			sequence.Append(backgrounImage.transform.DOScale(Vector3.one, 0.2f)).SetEase(Ease.OutSine);
		}
	}

	/// <summary>
	/// Compares the four stored numbers exactly, without tolerance. SetAnimatedValue uses it to
	/// skip animations that would change nothing.
	/// </summary>
	public bool Equals(float minValue, float maxValue, float value, float addValue)
	{
		return m_minValue == minValue && m_maxValue == maxValue && m_value == value && m_addValue == addValue;
	}
}
