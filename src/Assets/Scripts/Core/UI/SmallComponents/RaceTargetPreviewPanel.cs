/*
 * Fills a description text with a stage's target info for the given finish rank, car and race
 * type, as built by StageUtils.GetStageTargetInfo.
 */
using DB.Meta;
using TMPro;
using UnityEngine;
using UnityEngine.Assertions;

namespace UI.SmallComponents
{
    public class RaceTargetPreviewPanel : MonoBehaviour
    {
        public TextMeshProUGUI descriptionText;

        public void Link(StageMetaMivatro stageMeta, int finishRank, int carId, RaceType raceType)
        {
            UIUtils.SetText(descriptionText, StageUtils.GetStageTargetInfo(stageMeta, finishRank, carId, raceType), true);
        }
    }
}
