/*
 * A race-chain list screen keeps a pool of RaceChainTemplate rows that it places under the scroll
 * view content. The pool is created by Preload or OnActivate, whichever runs first. During
 * Preload, a subclass fills rows through OnPreload and GetNextTemplate, and then the pool's
 * DisableAllAndMarkAsReusable is called.
 */
using TMPro;
using UI.Templates;
using UnityEngine;
using UnityEngine.UI;
using Utils.UI;

public class BaseChainContext : BaseContext
{
    [Space(10)]
    public ScrollRect scrollRect;

    public Transform scrollViewContent;

    [Space(10)]
    public RaceChainTemplate raceChainTemplate;

    [Header("Race Info")]
    public TextMeshProUGUI raceName;

    public TextMeshProUGUI raceDescription;

    protected TemplatePool<RaceChainTemplate> m_raceChainTemplates;


    public override bool shouldPauseMainRender
    {
        get { return true; }
    }

    public override BackButtonDisplayMode backButtonDisplayMode
    {
        get
        {
            return BackButtonDisplayMode.Show;
        }
    }

    public override void Preload()
    {
        base.Preload();

        // The null-coalescing keeps the existing pool when Preload runs again, and OnActivate
        // repeats it, so either call can come first.
        m_raceChainTemplates = m_raceChainTemplates ?? new TemplatePool<RaceChainTemplate>(this.raceChainTemplate);

        OnPreload();

        m_raceChainTemplates.DisableAllAndMarkAsReusable();
    }

    protected virtual void OnPreload()
    {

    }

    /// <summary>
    /// Takes a row from the pool and parents it without keeping its world position, so it lays out
    /// under the scroll content. The row is then switched on.
    /// </summary>
    protected RaceChainTemplate GetNextTemplate()
    {
        var chainTemplate = m_raceChainTemplates.Get();
        chainTemplate.transform.SetParent(this.scrollViewContent, false);
        chainTemplate.gameObject.SetActive(true);
        return chainTemplate;
    }

    public override void OnActivate()
    {
        base.OnActivate();

        m_raceChainTemplates = m_raceChainTemplates ?? new TemplatePool<RaceChainTemplate>(this.raceChainTemplate);
    }

    public virtual bool IsAnimating()
    {
        return false;
    }
}
