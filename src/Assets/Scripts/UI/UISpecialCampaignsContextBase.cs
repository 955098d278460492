/*
 * Serves as the shared base for special-campaign screens: the main render is paused and the back
 * button is shown while open, and a scroll view holds the campaign cards. Preload calls
 * PrepareTemplatesPool, an empty hook that subclasses override to set up their card pools.
 */
using DI;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
using Utils.UI;
using Utils.UI.Context;
using DB;
using DB.Meta;
using Custom;

public class UISpecialCampaignsContextBase : BaseContext
{
    public override bool shouldPauseMainRender
    {
        get { return true; }
    }
    
    public override BackButtonDisplayMode backButtonDisplayMode
    {
        get { return BackButtonDisplayMode.Show; }
    }

    [Space(10)]
    public ScrollRect scrollRect;
    public Transform scrollViewContent;

    public override void Preload()
    {
        base.Preload();
        PrepareTemplatesPool();
    }

    /// <summary>
    /// Empty by default; subclasses fill in their own pool setup.
    /// </summary>
    protected virtual void PrepareTemplatesPool()
    {
    }
}
