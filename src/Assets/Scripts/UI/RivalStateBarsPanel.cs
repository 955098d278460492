/*
 * Builds one state bar per rival car in police races and refreshes the bars periodically. Outside
 * police mode, Start removes the panel. Otherwise it hides the template, takes a pooled bar for
 * every non-player car and links it with a 1-based order number. LateUpdate updates the bars only
 * on frames when m_rareUpdate reports ready, and OnDestroy returns every bar to the pool.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Utils.Timers;
using Utils.UI;

public class RivalStateBarsPanel : MonoBehaviour
{
    public RectTransform barsContainer;
    public RivalStateBar rivalStateBarTemplate;
    RaceManager m_raceManager;
    readonly List<RivalStateBar> m_rivalStateBars = new List<RivalStateBar>();

    TemplatePool<RivalStateBar> m_templatePool;
    readonly RareUpdate m_rareUpdate = new RareUpdate(0.1f);

    void Start()
    {
        if (!RaceGameCtx.IsPoliceMode())
        {
            Destroy(gameObject);
            return;
        }

        UIUtils.SetActive(rivalStateBarTemplate, false);
        m_templatePool = new TemplatePool<RivalStateBar>(rivalStateBarTemplate);

        m_raceManager = m_raceManager ?? RaceGameCtx.instance.raceManager;
        if (m_raceManager != null)
        {
            var counter = 0;

            m_raceManager.ForEach(car =>
            {
                if (car != null && !CarUtils.IsPlayerCar(car.racerCar))
                {
                    var rivalStateBar = m_templatePool.Get();
                    if (rivalStateBar != null)
                    {
                        rivalStateBar.transform.SetParent(barsContainer);
                        rivalStateBar.transform.ResetPRS();

                        // The counter increments only for added rivals, so the numbers run 1, 2, 3
                        // with the player skipped.
                        rivalStateBar.Link(car, ++counter);

                        m_rivalStateBars.Add(rivalStateBar);
                    }
                }

            }, false);
        }

        //fix: framework fix in very particular case
        LayoutRebuilder.ForceRebuildLayoutImmediate(barsContainer);

        var layoutGroup = barsContainer.GetComponent<LayoutGroup>();
        if (layoutGroup != null)
        {
            // The layout was just built, so disabling the group keeps bar positions from being
            // recomputed afterward.
            layoutGroup.enabled = false;
        }
    }

    void OnDestroy()
    {
        if (m_templatePool != null)
        {
            m_templatePool.ReleaseAll();
            m_templatePool = null;
        }

        m_rivalStateBars.Clear();
    }

    public void LateUpdate()
    {
        if (m_rareUpdate.IsReady(Time.deltaTime))
        {
            UpdateState();
        }
    }

    void UpdateState()
    {
        foreach (var bar in m_rivalStateBars)
        {
            // Bars that Unity has destroyed compare equal to null and are skipped.
            if (bar != null)
            {
                bar.UpdateState();
            }
        }
    }
}
