/*
 * Reward info cell that adds an icon Image to the caption and description texts.
 */
using UnityEngine;
using UnityEngine.UI;

public class RewardUpgradeItem : RewardInfoItem
{
    public Image iconImage;
    
    public void SetId(int id)
	{
	}
}
