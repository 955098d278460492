/*
 * Shows one campaign's chapters as pages of a horizontal snap scroller, reusing pooled chapter
 * views and pooled race and boss point views. Link is the entry point: it stores the chapter and
 * campaign ids, resets the point pools, resizes the pages to the chapter count, activates only the
 * target page and its neighbours, and tells the chapter manager which chapter is shown. The scroll
 * to the target page waits for the next LateUpdate through m_setCurrentChapterIndex.
 * Chapter-completed events and UpdateState both run Link again, but only while the object is
 * active.
 */
using System;
using System.Collections.Generic;
using GlobalEventSystem;
using UI.SmallComponents;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public class UICampaignMapContext : BaseContext
{
    [HeaderAttribute("Point templates")]
    [SerializeField]
    private UIRacePoint m_racePointTemplate;
    [SerializeField]
    private UIRacePoint m_bossPointTemplate;
    [HeaderAttribute("Buttons")]
    public GameObject buttonPrevChapter;
    public GameObject buttonNextChapter;
    [SpaceAttribute] 
    public GameObject commingSoonPanel;
    
    
    /// <summary>
    /// Point pools are created once, and each Link disables all their items so that chapters take
    /// fresh points through GetNextPointFromPool.
    /// </summary>
    private Utils.UI.TemplatePool<UIRacePoint> m_racePointsPool;
    private Utils.UI.TemplatePool<UIRacePoint> m_bossPointsPool;
    private Utils.UI.TemplatePool<UIChapter> m_chaptersPool;
    public Custom.ChapterManager chapterManager { get; private set; }
    private int m_campaignId;
    private int m_chapterId;
    private HorizontalScrollSnap m_scrollSnap;
    private UIChapter[] m_chapters;
    public override BackButtonDisplayMode backButtonDisplayMode
    {
        get { return BackButtonDisplayMode.Show; }
    }

    /// <summary>
    /// Page index to snap to in the next LateUpdate; -1 means nothing is pending.
    /// </summary>
    private int m_setCurrentChapterIndex = -1;
    
    void Awake()
    {
        chapterManager = DI.DependencyInjector.Resolve<Custom.ChapterManager>();
        m_scrollSnap = GetComponentInChildren<HorizontalScrollSnap>();
    }

    void InitPools()
    {
        if (m_racePointsPool == null)
        {
            m_racePointsPool = new Utils.UI.TemplatePool<UIRacePoint>(m_racePointTemplate);
        }

        if (m_bossPointsPool == null)
        {
            m_bossPointsPool = new Utils.UI.TemplatePool<UIRacePoint>(m_bossPointTemplate);
        }

        // On first creation the first chapter view found under this object, inactive ones
        // included, becomes the pool template, and child 0 is removed from the scroller so the
        // template is not kept as a page.
        if (m_chaptersPool == null)
        {            
            var template = GetComponentInChildren<UIChapter>(true);
            GameObject _;
            m_scrollSnap.RemoveChild(0,out _);
            
            m_chaptersPool = new Utils.UI.TemplatePool<UIChapter>(template);
        }
        
        m_racePointsPool.DisableAllAndMarkAsReusable();
        m_bossPointsPool.DisableAllAndMarkAsReusable();
    }
    
    private void OnEnable()
    {
        GlobalEventSystem<Utils.CustomEvents.ChapterCompletedEvent>.EventHappened += OnCompleteChapter;
    }

    private void OnDisable()
    {
        GlobalEventSystem<Utils.CustomEvents.ChapterCompletedEvent>.EventHappened -= OnCompleteChapter;
    }

    private void OnCompleteChapter(Utils.CustomEvents.ChapterCompletedEvent ev)
    {
        // This check uses activeSelf, while UpdateState checks activeInHierarchy; the reload goes
        // to the campaign's last unlocked chapter.
        if(gameObject.activeSelf)
            Link(chapterManager.GetLastUnlockedChapterId(m_campaignId));
    }
        
    public void Link(int chapterId)
    {
        m_chapterId = chapterId;
        m_campaignId = CampaignsIds.ChapterIdToCampaignId(chapterId);
        InitPools();
        InitChapters();
        // Gives -1 when the id is not on any page; InitChaptersByIndex then activates only page 0
        // (distance 1), and LateUpdate treats -1 as nothing to scroll to.
        int chapterIndex = GetChapterIndex(chapterId);
        m_setCurrentChapterIndex = chapterIndex;
        InitChaptersByIndex(chapterIndex);
        
        DB.BaseModel model = DI.DependencyInjector.Resolve<DB.BaseModel>();
        // The order within the campaign is looked up through the model, not taken from the page
        // index.
        int orderInCampaign = CampaignsIds.ChapterIdToOrderInCampaign(chapterId, model);
        chapterManager.OnShowChapter(m_campaignId, orderInCampaign);
    }

    private void LateUpdate()
    {
        // The index is applied once, as both the current screen and StartingScreen, then cleared
        // so later frames leave the scroll alone.
        if (m_setCurrentChapterIndex != -1)
        {
            m_scrollSnap.GoToScreen(m_setCurrentChapterIndex);
            m_scrollSnap.StartingScreen = m_setCurrentChapterIndex;
            m_setCurrentChapterIndex = -1;
        }
    }

    public void UpdateState()
    {
        if(gameObject.activeInHierarchy)
            Link(m_chapterId);
    }

    int GetChapterIndex(int chapterId)
    {
        return Array.FindIndex(m_chapters, c => c.chapterId == chapterId);
    }
    

    void InitChaptersByIndex(int chapterIndex)
    {
        for (int i = 0; i < m_chapters.Length; i++)
        {
            int distance = Mathf.Abs(chapterIndex - i);

            // Only the given page and its direct neighbours stay active; for index 2 that is pages
            // 1, 2 and 3, and pages 0, 4 and above are deactivated.
            if (distance <= 1)
                m_chapters[i].Activate();
            else
                m_chapters[i].Deactivate();
        }
    }

    public void OnClickToGarage()
    {
        States.Change<GarageGUIState>();
    }

    /// <summary>
    /// Uses the campaign id stored by the last Link, so results are only meaningful after Link has
    /// run.
    /// </summary>
    public List<DB.Meta.StageMetaMivatro> GetStages(int chapterId)
    {
        return chapterManager.GetStages(m_campaignId, chapterId);
    }

    public UIRacePoint GetNextPointFromPool(bool isBoss)
    {
        UIRacePoint point = isBoss ? m_bossPointsPool.Get() : m_racePointsPool.Get();
        // Activated here because the pools disable every item on each Link.
        point.gameObject.SetActive(true);
        return point;
    }

    int GetSiblingChapter(int chapterId, bool needNextChapter)
    {
        return needNextChapter ? chapterManager.GetNextChapterId(m_campaignId, chapterId) 
                                : chapterManager.GetPrevChapterId(m_campaignId, chapterId);
    }

    public void OnChangedCurrentPage(int pageNum)
    {
        // The page number is used directly as an index into m_chapters, so the same three-page
        // window follows the page in view.
        InitChaptersByIndex(pageNum);
    }

    void InitChapters()
    {
        int chapterCount = chapterManager.GetChaptersCount(m_campaignId);
        // The coming-soon panel is taken out first so that ChildObjects.Length counts only chapter
        // pages in the loops below.
        int comingSoonIndex = Array.IndexOf(m_scrollSnap.ChildObjects, commingSoonPanel);
        
        if (comingSoonIndex != -1)
        {
            GameObject tmpGo;
            m_scrollSnap.RemoveChild(comingSoonIndex, false, out tmpGo);
        }
        
        while (m_scrollSnap.ChildObjects.Length < chapterCount)
        {
            m_scrollSnap.AddChild(m_chaptersPool.Get().gameObject, false);
        }

        // Extra trailing pages are removed, and those that carry a UIChapter go back to the pool
        // for reuse.
        while (m_scrollSnap.ChildObjects.Length > chapterCount)
        {
            GameObject li;
            m_scrollSnap.RemoveChild(m_scrollSnap.ChildObjects.Length - 1, false, out li);
            UIChapter chapter = li.GetComponent<UIChapter>();

            if (chapter != null)
                m_chaptersPool.Release(chapter);
        }

        // Pages and ids are matched by position, so chapterIds[i] assumes the id list has at least
        // as many entries as there are pages.
        m_chapters = Array.ConvertAll(m_scrollSnap.ChildObjects, go => go.GetComponent<UIChapter>());

        var chapterIds = chapterManager.GetChapterIds(m_campaignId);
        
        for (int i = 0; i < m_chapters.Length; i++)
        {
            m_chapters[i].Prepare(chapterIds[i], this);
        }
        
        // Added back after the chapters, so it is always the last page, at index chapterCount,
        // outside m_chapters.
        UIUtils.SetActive(commingSoonPanel, true);
        m_scrollSnap.AddChild(commingSoonPanel);
    }
    
}
