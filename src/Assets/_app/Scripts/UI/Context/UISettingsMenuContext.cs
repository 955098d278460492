/*
 * Main settings menu. On activation it fills the version and user id texts, shows the sync button
 * only while the world map state is current, and shows the bug report button only when bug
 * reporting is enabled. Its handlers hide the shown stack and push a settings sub-screen, or open
 * the bug report, and reset asks for confirmation first. UISettingsMenuDebugContext, declared
 * alongside, holds only toggle, input and label references.
 */
using DI;
using TMPro;
using UnityEngine;
using SaveData;

public class UISettingsMenuContext : BaseSettingsContext
{
    public TextMeshProUGUI versionText;
    public TextMeshProUGUI userGuid;
    public GameObject syncButton;
    public GameObject bugreportButton;

    public override void OnActivate()
    {
        base.OnActivate();
        
        versionText.text = GameVersion.versionAsString;

        UIUtils.SetActive(syncButton, States.State<WorldMapState>().isCurrent);

        var profile = DependencyInjector.Resolve<SaveDataProxy>().Get<UserProfileSaveData>();
        // The id shown is hwUserId from the saved UserProfileSaveData, resolved through
        // SaveDataProxy.
        UIUtils.SetText(userGuid, profile.hwUserId, true);

        UIUtils.SetActive(bugreportButton, BugReportingManager.IsEnabled());
    }

    public override BackButtonDisplayMode backButtonDisplayMode
    {
        get { return BackButtonDisplayMode.Show; }
    }

    public void OnSoundAndDisplayClick()
    {
        owner.HideStackAndPush<UISettingsMenuSoundAndDisplayContext>();
    }

    public void OnControlsClick()
    {
        owner.HideStackAndPush<UISettingsMenuControlsContext>();
    }


    public void OnSyncClick()
    {
        owner.HideStackAndPush<UISettingsMenuSyncContext>();
    }

    public void OnBugreportClick()
    {
        UIBugReportContext.Show (owner, false, null, BugReportingManager.Source.Common);
    }

    public void OnInformationClick()
    {
        owner.HideStackAndPush<UISettingsMenuInformationContext>();
    }

    public void OnDebugClick()
    {
    }

    public void OnResetClick()
    {
        // ResetAll runs only when the confirmation's yes button invokes OnResetProgress; choosing
        // no leaves progress untouched.
        UIModalWindowContext.Show(owner, "#ui_reset", "#really_reset", "#ui_yes", "#ui_no", OnResetProgress);
    }

    void OnResetProgress()
    {
        var resetController = DependencyInjector.Resolve<ResetAllController>();
        resetController.ResetAll();
    }
}

namespace UI.Context
{
    public class UISettingsMenuDebugContext : BaseSettingsContext
    {
        public UnityEngine.UI.Toggle fpsToggle;
        public UnityEngine.UI.Toggle debugInfoToggle;
        
        public UnityEngine.UI.InputField remoteEditorIpAddressInput;
        public UnityEngine.UI.InputField remoteEditorPortInput;
        public UnityEngine.UI.Text remoteEditorConnetButtonLabel;
    }
}
