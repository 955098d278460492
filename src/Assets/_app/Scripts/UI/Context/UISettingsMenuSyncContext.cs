/*
 * Sync settings screen whose login, Facebook and sync controls follow the online state, the
 * private server login and the Facebook login. It subscribes to SyncManager state changes in
 * OnActivate and unsubscribes in OnDeactivate, rebuilding the whole view through UpdateContent on
 * each change. Login and sync requests are passed to SocialManager and SyncManager together with
 * owner. Unavailable buttons stay visible but are greyed through their CanvasGroup.
 */
using TMPro;
using SocialPlatforms;
using DI;
using GameServices;
using SaveData;
using UnityEngine;
using UnityEngine.UI;


public class UISettingsMenuSyncContext : BaseSettingsContext
{
    public TextMeshProUGUI errorMessage;
    public CanvasGroup platformLoginButton;
    public CanvasGroup fbButton;
    public CanvasGroup syncButton;
    public CanvasGroup dbgConflictButton;
    public CanvasGroup dbgFBlogoffButton;
    public CanvasGroup dbgLogMergedButton;
    public CanvasGroup dbgDeleteProfileButton;
    public GameObject dbgLoadProfileButton;

    public GameObject dbgPanel;
    public InputField dbgInputHwID;

    public TextMeshProUGUI fbName;
    public TextMeshProUGUI dbgText;

    public Image serviceIcon;
    public Sprite googlePlaySprite;
    public Sprite gameCenterSprite;

    [DependencyAttribute]
    SyncManager m_syncManager;

    public override void OnActivate()
    {
        base.OnActivate();

        DependencyInjector.MakeDependenciesInjected(this);

        serviceIcon.sprite = googlePlaySprite;
        UpdateContent();
        UIUtils.SetActive(dbgLoadProfileButton, false);
        OnClosePanel();

        m_syncManager.OnSyncStateChanged += OnChangedSyncState;
    }

    public override void OnDeactivate()
    {
        base.OnDeactivate();
        m_syncManager.OnSyncStateChanged -= OnChangedSyncState;
    }

    void OnChangedSyncState(SyncManager.SyncState newState)
    {
        UpdateContent();
    }

    public void OnFacebookAuthClick()
    {
        // Already logged in to Facebook: the click does nothing.
        if (m_syncManager.IsFBLogged())
        {
            return;
        }

        var socialManager = DependencyInjector.Resolve<SocialManager>();
        // A working message window is shown before login. Both callbacks call Back() first;
        // success then refreshes the view and starts sync, and failure shows an error dialog.
        SyncManager.ShowWorkingMessageWindow(owner);

        socialManager.LoginToFacebookPlatform((data) =>
           {
               Back();
               OnLoggedInToFacebook();
           },
           (str) =>
           {
               Back();
               UIModalWindowContext.Show(owner, "#something_went_wrong_title", "#something_went_wrong_message", "#ui_ok", null);
           });
    }

    public void OnLoggedInToFacebook()
    {
        UpdateContent();
        m_syncManager.StartSyncProcess(owner);
    }

    public void OnSynchronizeClick()
    {
        // In AutoSync the progress is pushed to the server directly; any other state starts the
        // sync process with its second argument set to true.
        if (m_syncManager.currentSyncState == SyncManager.SyncState.AutoSync)
        {
            m_syncManager.ForceSaveProgressToServer(owner);
        }
        else
        {
            m_syncManager.StartSyncProcess(owner, true); 
        }
    }

    public void OnDBGConflict()
    {
        OnClosePanel();
        m_syncManager.InitiateConflict();
    }

    public void OnDBGLoadWork()
    {
        OnClosePanel();
        Debug.LogError("Not implemented!");
    }

    public void OnDBGWork1()
    {
        OnClosePanel();
    }

    public void OnDBGWork2()
    {
        OnClosePanel();
    }

    public void OnDBGShowPanel()
    {
    }

    public void OnDBGLoadWork3()
    {
    }


    public void OnClosePanel()
    {
        ShowDebugPanel(false);
    }

    void ShowDebugPanel(bool flag)
    {
    }

    public void OnPlatformLoginClick()
    {
        var socialManager = DependencyInjector.Resolve<SocialManager>();
        socialManager.InitAuthenticateToSocialPlatform();
    }

    public void OnDBGFBOff()
    {
        m_syncManager.InitiateFBLogoff();
    }

    void UpdateContent()
    {
        var curState = m_syncManager.currentSyncState;

        var isOnline = SocialProtocol.Protocol.GetProtocol().IsOnline();
        var isLogged = m_syncManager.IsLoggedToPrivateServer();
        var isFBLogged = m_syncManager.IsFBLogged();
        var userSaveData = DependencyInjector.Resolve<SaveDataProxy>().Get<SaveData.UserProfileSaveData>();
        var socialManager = DependencyInjector.Resolve<SocialManager>();

        UpdateErrorMessage(isOnline, isLogged);

        // The platform login button appears only when online but not logged in to the private
        // server; otherwise the Facebook button shows, interactive only when logged in. Example:
        // offline gives a greyed Facebook button and no platform login.
        bool activateLogButton = isOnline && !isLogged;
        
        // Once logged in to Facebook, the button is replaced by fbName's parent, which shows the
        // saved fbName.
        if (isFBLogged)
        {
            fbButton.gameObject.SetActive(false);
            fbName.transform.parent.gameObject.SetActive(true);
            fbName.text = userSaveData.fbName;
        }
        else
        {
            fbButton.gameObject.SetActive(!activateLogButton);
            fbName.transform.parent.gameObject.SetActive(false);

            SetButtonState(fbButton, isLogged);
        }

        platformLoginButton.gameObject.SetActive(activateLogButton);
        SetButtonState(platformLoginButton, !socialManager.IsConnectingToSocial());

        // Sync is usable only when logged in to the private server and the sync state is not
        // Offline.
        SetButtonState(syncButton, isLogged && curState != SyncManager.SyncState.Offline);
        SetButtonState(dbgConflictButton, isLogged && curState == SyncManager.SyncState.AutoSync);

        SetButtonState(dbgFBlogoffButton, isFBLogged);
        SetButtonState(dbgLogMergedButton, isOnline);
        SetButtonState(dbgDeleteProfileButton, isOnline);
    }

    void UpdateErrorMessage(bool isOnline, bool isServerLogged)
    {
        // A missing connection takes priority over a missing server login; when both are fine the
        // message is hidden.
        if (!isOnline)
        {
            errorMessage.gameObject.SetActive(true);
            errorMessage.text = LocDB.Get("#no_internet_connection");
        }
        else if (!isServerLogged)
        {
            errorMessage.gameObject.SetActive(true);
            errorMessage.text = LocDB.Get("#ui_need_authorization_to_server");
        }
        else
        {
            errorMessage.gameObject.SetActive(false);
        }
    }

    void SetButtonState(CanvasGroup button, bool flag)
    {
        button.interactable = flag;
        // Unavailable buttons are dimmed to 30% opacity instead of being hidden.
        button.alpha = flag ? 1f : 0.3f;
    }
}
