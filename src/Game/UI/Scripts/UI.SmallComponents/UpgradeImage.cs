/*
 * Shows an upgrade icon chosen by casting UpgradeName to a sprite index, with an optional
 * background sprite chosen by level.
 */
using DB.Meta;
using UnityEngine;
using UnityEngine.UI;

namespace UI.SmallComponents
{
	public class UpgradeImage : SpriteArrayComponent
	{
		[Header("Background")]
		public Image backgroundImage;
		public Sprite[] backgroundSprites;

		public void Set(UpgradeName type, int level)
		{
			Set(type);
			// Levels start at 1, so level 1 uses backgroundSprites[0].
			SetBackground(level - 1);
		}

		public void Set(UpgradeName type)
		{
			SetImageByIndex((int)type);
		}

		private void SetBackground(int index)
		{
			if (backgroundImage != null)
			{
				Sprite backgroundImageByIndex = GetBackgroundImageByIndex(index);
				// An index outside the array gives null, which disables the background image
				// instead of drawing an empty sprite.
				backgroundImage.enabled = backgroundImageByIndex != null;
				backgroundImage.sprite = backgroundImageByIndex;
			}
		}

		private Sprite GetBackgroundImageByIndex(int index)
		{
			return (index >= 0 && index < backgroundSprites.Length) ? backgroundSprites[index] : null;
		}
	}
}
