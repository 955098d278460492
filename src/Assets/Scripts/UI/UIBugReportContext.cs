/*
 * Runs a modal bug-report form. The static Show returns false and passes false to the callback
 * when reporting is disabled. Otherwise it starts a coroutine that waits a frame, creates a report
 * (optionally with a screenshot), polls until creation ends, then pushes this context and stores
 * the callback. OnSubmit checks that the summary has at least two characters and that the email is
 * plausible, sends the report, and shows a working dialog. The result handler shows either the
 * report ID or an error. The callback receives true after the success dialog closes and false on
 * cancel, and the report is cleared in both cases.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UI.Context;
using Utils.UI.Context;

public class UIBugReportContext : BaseContext
{
    public override ContextPreferredOrder preferredDisplayOrder
    {
        get
        {
            return ContextPreferredOrder.ModalWindow;
        }
    }

    public Image screenShotPreview;
    public TMP_InputField summary;
    public TMP_InputField email;
    public TMP_InputField description;
    public TextMeshProUGUI reportId;

    /// <summary>
    /// The tint and duration of the flash applied to an invalid field; the summary and email fields
    /// share them.
    /// </summary>
    public Color emailPingColor = Color.red;
    public float emailPingTime = 0.3f;

    /// <summary>
    /// Set by Show; invoked with true once the success dialog closes, or with false when the form
    /// is cancelled.
    /// </summary>
    private System.Action<bool> m_onEndAction;

    //==========================
    // PUBLIC STATIC
    //==========================  

    public static bool Show(
        ContextOwner owner, 
        bool needScreenshot, 
        System.Action<bool> onEndAction, 
        BugReportingManager.Source source)
    {
        if (!BugReportingManager.IsEnabled())
        {
            onEndAction.Call(false);
            return false;
        }
        TimeController.RunCoroutine(ShowCoroutine(owner, needScreenshot, onEndAction, source));
        return true;
    }

    //==========================
    // PRIVATE STATIC
    //==========================
    private static System.Collections.IEnumerator ShowCoroutine(
        ContextOwner owner, 
        bool needScreenshot, 
        System.Action<bool> onEndAction, 
        BugReportingManager.Source source)
    {
        // Defers the report work to the next frame.
        yield return null;
        
        BugReportingManager mngr = BugReportingManager.instance;
        // If a report is already being built, the coroutine ends without pushing a window and
        // without invoking onEndAction.
        if (mngr.IsCreatingReport())
        {
            yield break;
        }
        BugReportingManager.instance.CreateBugReport(needScreenshot, source);
        // Polled once per frame until the manager reports that creation has finished.
        while (mngr.IsCreatingReport())
        {
            yield return null;
        }
        UIBugReportContext window = owner.Push<UIBugReportContext>();
        window.Show(onEndAction);
    }

    //==========================
    // PROTECTED
    //==========================

    protected void Show(System.Action<bool> onEndAction)
    {
        m_onEndAction = onEndAction;
        // The ID is shown on the form as soon as the callback is stored.
        reportId.text = GetReportIDString();
    }

    //==========================
    // PUBLIC
    //==========================

    public override void OnActivate()
    {
        base.OnActivate();
        ClearForm();
        screenShotPreview.sprite = BugReportingManager.instance.GetReportTumbinal();
        // The preview stays hidden when the report has no thumbnail.
        screenShotPreview.SetActive(screenShotPreview.sprite != null);
        
        // Clears any leftover flash from an earlier failed submit.
        UnityUIExtensions.ResetPingFX(summary.image);
        UnityUIExtensions.ResetPingFX(email.image);
    }

    public override void OnDeactivate()
    {
        base.OnDeactivate();
    }

    private bool CheckEmail()
    {
        string emailText = email.text;
        if (string.IsNullOrEmpty(emailText))
        {
            return false;
        }
        int atSignIndex = emailText.IndexOf('@');
        int periodSignIndex = emailText.LastIndexOf('.');
        return atSignIndex != -1 && periodSignIndex != -1 && atSignIndex < periodSignIndex;
    }

    public void OnSubmit()
    {
        // A summary shorter than two characters flashes that field and stops before the email
        // check.
        if (summary.text.Length < 2)
        {
            PingFX(summary.image);
            return;
        }
        
        if (!CheckEmail())
        {
            PingFX(email.image);
            return;
        }

        // The outcome arrives later through OnEndSending.
        BugReportingManager.instance.SendReport(summary.text, email.text, description.text, OnEndSending);

        // A working dialog covers the form while sending, and only its button can close it.
        UIModalWindowContext.Show(owner, "#shop_working_title", "#shop_working_message")
            .SetCancelableByButtonOnly(true);
    }
    
    private void PingFX(Image image)
    {
        image.PingFX(emailPingColor, emailPingTime);
    }

    private void OnEndSending(bool result)
    {
        if (result)
        {
            string reportIdString = GetReportIDString();
            // The title is the report ID, and both dialog actions run the same close handler.
            UIModalWindowContext.Show(owner, reportIdString, "#vipThanks",
                "#ui_ok", string.Empty, OnFinalSendigDialogClose, OnFinalSendigDialogClose);
        }
        else
        {
            UIModalWindowContext.Show(owner, "#shop_something_went_wrong_title", "#shop_something_went_wrong_message",
                "#ui_ok",string.Empty,
                null);
        }
    }

    private void OnFinalSendigDialogClose()
    {
        // Closes the form, reports success, and then discards the report.
        Back();
        m_onEndAction.Call(true);
        BugReportingManager.instance.ClearReport();
    }

    private string GetReportIDString()
    {
        // Produces text such as "ID: 42" from the manager's current reportId.
        return string.Format("ID: {0}",BugReportingManager.instance.reportId);
    }

    public void OnCancel()
    {
        m_onEndAction.Call(false);
        BugReportingManager.instance.ClearReport();
        Back();
    }

    void ClearForm()
    {
        // The email field is left as the player typed it, so it carries over to the next report.
        summary.text = string.Empty;
        description.text = string.Empty;
        screenShotPreview.sprite = null;
    }
}
