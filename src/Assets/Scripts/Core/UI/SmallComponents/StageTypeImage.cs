/*
 * Uses the StageType's integer value as the sprite index.
 */
using DB.Meta;
using UnityEngine;
using UnityEngine.UI;

namespace UI.SmallComponents
{
	public class StageTypeImage : SpriteArrayComponent
	{
		public void SetImageByStageType(StageType stageType)
		{
			SetImageByIndex((int)stageType);
		}
	}
}
