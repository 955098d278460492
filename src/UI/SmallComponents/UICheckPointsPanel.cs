/*
 * Builds the checkpoint track for one free race. Each Link first runs Init, then looks up the race
 * info by order and, for each non-null checkpoint, takes a pooled UICheckPoint, links it with a
 * state derived from the player's progress and parents it under the container. It then fills the
 * finish distance, progress count and total distance texts, scrolls to the progress position and
 * sets the free-race stage description. When no race info exists for the order, nothing past Init
 * runs.
 */
using System.Collections.Generic;
using Assets.Scripts.UI.SmallComponents;
using DB.Meta;
using DB.Meta.SmallSerializables;
using TMPro;
using UI.SmallComponents;
using Unity.Linq;
using UnityEngine;
using UnityEngine.UI;
using Utils.UI;

public class UICheckPointsPanel : MonoBehaviour
{
    [Header("Descriptions")]
    public TextMeshProUGUI checkpointsProgressText;
    public TextMeshProUGUI totalDistanceText;
    public StageTypeDetails stageTypeDescription;

    [Header("Checkpoints")]
    public UICheckPoint checkPointTemplate;
    public ScrollRect scrollRect;
    public RectTransform container;

    [Header("Finish")]
    public TextMeshProUGUI finishDistanceText;

    private FreeRaceInfo m_freeRaceInfo;
    
    private TemplatePool<UICheckPoint>        m_checkPointsPool;
    private List<UICheckPoint> m_checkPoints;

    void Init()
    {
        // Hides the template itself so it is not shown as a checkpoint.
        checkPointTemplate.gameObject.SetActive(false);

        // The list and the pool are created once and reused on every later Link.
        m_checkPoints = m_checkPoints ?? new List<UICheckPoint>();
        m_checkPoints.Clear();

        m_checkPointsPool = m_checkPointsPool ?? new TemplatePool<UICheckPoint>(checkPointTemplate);
        m_checkPointsPool.DisableAllAndMarkAsReusable();
    }

    public void Link(int order)
    {
        Init();

        m_freeRaceInfo = FreeRaceManager.GetFreeRaceInfo(order);

        if (m_freeRaceInfo != null)
        {
            int progressValue = m_freeRaceInfo.progressValue;

            foreach (CheckPointInfo checkPoint in m_freeRaceInfo.GetCheckPoints())
            {
                if (checkPoint != null)
                {
                    UICheckPoint cp = m_checkPointsPool.Get();
                    UICheckPoint.State state = GetState(checkPoint, progressValue);
                    cp.Link(checkPoint, state, m_freeRaceInfo);
                    cp.transform.SetParent(this.container);
                    cp.ResetPRS();
                    m_checkPoints.Add(cp);
                }
            }

            UIUtils.SetText(finishDistanceText, m_freeRaceInfo.finishDistanceAsString, true);
            // The localized format gets the completed count and the maximum, for example 3 and 10.
            UIUtils.SetText(checkpointsProgressText, string.Format(LocDB.Get("#ui_stage_checkpoints_progress"), progressValue, m_freeRaceInfo.progressMax), true);
            UIUtils.SetText(totalDistanceText, string.Format(LocDB.Get("#ui_stage_distance"), m_freeRaceInfo.finishDistanceAsString), true);

            scrollRect.ScrollTo(progressValue);

            stageTypeDescription.SetByStageType(StageType.Free);
        }
    }

    /// <summary>
    /// With progress 3, checkpoints numbered below 3 are Completed, 3 is Current, 4 is Next, and 5
    /// and above are Locked; a null checkpoint is Locked.
    /// </summary>
    public UICheckPoint.State GetState(CheckPointInfo checkPointInfo, int progressValue)
    {
        if (checkPointInfo != null)
        {
            if (checkPointInfo.number < progressValue)
            {
                return UICheckPoint.State.Completed;
            }
            if (checkPointInfo.number == progressValue)
            {
                return UICheckPoint.State.Current;
            }
            if (checkPointInfo.number == progressValue + 1)
            {
                return UICheckPoint.State.Next;
            }
        }

        return UICheckPoint.State.Locked;
    }
}
