/*
 * Shows the lane radar that fits the stage type: the point radar for Points stages and the rival
 * radar for Police stages. Both are hidden first, so any other type leaves neither visible.
 */
using UI.SmallComponents.RacePoints;
using UnityEngine;

public class LaneRadarsPanel : MonoBehaviour
{
    [Header("Race Points")]
    public LanePointRadar lanePointRadar;
    [Header("Race For Cop")]
    public LaneRivalRadar laneRivalRadar;

    public void Link(DB.Meta.StageType stageType)
    {
        lanePointRadar.SetActive(false);
        laneRivalRadar.SetActive(false);

        UI.SmallComponents.RacePoints.LaneRadarBase panel = null;
        if (stageType == DB.Meta.StageType.Points)
        {
            panel = lanePointRadar;
        }
        else if (stageType == DB.Meta.StageType.Police)
        {
            panel = laneRivalRadar;
        }

        if (panel != null)
        {
            panel.SetActive(true);
        }
    }
}
