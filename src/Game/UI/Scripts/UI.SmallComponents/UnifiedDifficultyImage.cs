/*
 * Picks a sprite from the inherited array by casting the difficulty enum to an index. The meta
 * overload forwards its unifiedDifficulty.
 */
using DB.Enums;
using DB.Meta;

namespace UI.SmallComponents
{
	public class UnifiedDifficultyImage : SpriteArrayComponent
	{
		public void SetImageByDifficulty(StageDifficultyMeta meta)
		{
			SetImageByDifficulty(meta.unifiedDifficulty);
		}

		public void SetImageByDifficulty(UnifiedDifficulty difficulty)
		{
			SetImageByIndex((int)difficulty);
		}
	}
}
