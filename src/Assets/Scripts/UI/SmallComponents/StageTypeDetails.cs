/*
 * Shows localized details text for a stage type. SetByStageType passes the stage type and the
 * configured info kind to StageUtils to get the localization tag.
 */
using DB.Meta;
using TMPro;
using UnityEngine;

namespace Assets.Scripts.UI.SmallComponents
{
	[RequireComponent(typeof(TextMeshProUGUI))]
	public class StageTypeDetails : MonoBehaviour
	{
		public StageTypeInfo         type;
		public LocalizedTextMeshPro detailsText;

		private void Awake()
		{
			detailsText = detailsText ?? GetComponentInChildren<LocalizedTextMeshPro>(true);
		}

		public void SetByStageType(StageType stageType)
		{
			detailsText.SetTag(StageUtils.GetStageTypeInfoTag(stageType, type));
		}

		public void SetActive(bool value)
		{
			gameObject.SetActive(value);
		}
	}
}
