/*
 * Pre-race countdown panel. Each activation preloads the race window, race debug panel and
 * tutorial listener contexts, while the controls banner, race type badge animation and stage sound
 * play only on the first activation. The controls banner pauses the game and swaps in the controls
 * settings screen, resuming play once this panel is back on top.
 */
using DB.Meta;
using Rendering;
using UI.SmallComponents.Animations;
using UI.SmallComponents.Banners;
using UnityEngine;

public class UIStartCountdownPanelContext : BaseContext
{
    [Header("Animations")]
    public RaceTypeBadgeAnimator raceTypeBadgeAnimator;
    
    [Header("Banners")]
    public GameBannerBase controllSettingsBanner;
    
    [Header("SoundFXs")] 
    public stageSfxInfo[] stageSfxInfos;

    [System.Serializable]
    public class stageSfxInfo
    {
        public StageType stageType;
        public AudioClip audioClip;
    }
    
    /// <summary>
    /// Keeps the intro effects from replaying when the panel becomes active again, for example
    /// after returning from controls settings.
    /// </summary>
    private bool m_isOneTimeActivated = false;

    public override void OnActivate()
    {
        base.OnActivate();

        owner.Preload<UIRaceWindowContext>();
        owner.Preload<Utils.UI.Context.UIRaceDebugPanelContext>();
        owner.Preload<UITutorialEventListenerContext>();

        if (!m_isOneTimeActivated)
        {
            m_isOneTimeActivated = true;

            controllSettingsBanner.Show(showFlag: true, delay: 0.5f);
            raceTypeBadgeAnimator.Animate();

            // PlaySFx is invoked by name after 0.1 s, so renaming the method requires changing
            // this string as well.
            Invoke("PlaySFx", 0.1f);
        }
    }

    private void PlaySFx()
    {
        foreach(stageSfxInfo ssi in stageSfxInfos)
        {
            // Every entry matching the last stage type is played, so duplicate entries play
            // together.
            if (ssi.stageType == RaceContextData.lastStageType)
            {
                SoundFxManager.PlayWorld(ssi.audioClip, Vector3.zero);
            }
        }
    }

    public void OnBannerControllSettings()
    {
        var rm = DI.DependencyInjector.Resolve<GameManager>();
        rm.SetGamePause(true);
        
        owner.SubstituteTopAndPush<UISettingsMenuControlsContext>();
        var uisc = DI.DependencyInjector.Resolve<UISettingsMenuControlsContext>();

        owner.ShownStackChangedEvent += OnShownOrderStackChanged;        
    }

    private void OnShownOrderStackChanged()
    {
        // The listener stays attached through stack changes until this panel is the top context
        // again, then detaches itself and unpauses the game.
        if (owner.GetTopContextItem(false) is UIStartCountdownPanelContext)
        {
            owner.ShownStackChangedEvent -= OnShownOrderStackChanged;

            var rm = DI.DependencyInjector.Resolve<GameManager>();
            rm.SetGamePause(false);
        }
    }
}
