/*
 * Shows an upgrade level as stars and tints the optional background with the level's color.
 */
using UnityEngine;
using UnityEngine.UI;

public class UpgradeLevelBadge : MonoBehaviour
{
	public StarsBar starsBar;
	public Image backgroundImage;

	public void Set(int level)
	{
		starsBar.Set(level);
		if (backgroundImage != null)
		{
			backgroundImage.color = InventoryUtils.GetItemLevelColor(level);
		}
	}
}
