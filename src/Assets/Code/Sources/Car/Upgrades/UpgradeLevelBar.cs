/*
 * Shows an upgrade level as a row of segment images. The first activeSegments use the active
 * sprite, the rest up to countSegments use the inactive sprite, and any left over are hidden.
 * Counts out of range leave the bar unchanged.
 */
using UnityEngine;
using UnityEngine.UI;

public class UpgradeLevelBar : MonoBehaviour 
{
	public Sprite inactiveUpgradeLevel;
	public Sprite activeUpgradeLevel;
	[Space(15)]
	public Image[] segments;

	public void Init(int countSegments, int activeSegments)
	{
		if (countSegments <= 0 || countSegments > segments.Length)
			return;
		if (activeSegments < 0 || activeSegments > countSegments)
			return;

		// With five segments, Init(3, 1) shows one active segment and two inactive ones, and hides
		// the last two.
		for (int i = 0; i < segments.Length; i++)
		{
			if (i < activeSegments)
			{
				segments[i].sprite = activeUpgradeLevel;
				segments[i].gameObject.SetActive(true);
			}
			else if (i < countSegments)
			{
				segments[i].sprite = inactiveUpgradeLevel;
				segments[i].gameObject.SetActive(true);
			}
			else
			{
				segments[i].gameObject.SetActive(false);
			}
		}
	}
}
