/*
 * Builds and sends Unity Cloud bug reports in two steps. CreateBugReport takes a screenshot and
 * asynchronously assembles a report in m_bugReport. The report holds device dimensions, a random
 * report id, user and progress fields, the save profile and any IAP error blob. SendReport then
 * fills in the summary, description and email and uploads it. IsCreatingReport stays true until
 * the creation callback stores the report, so callers can wait before sending. A single instance
 * is kept in the static instance property.
 */
using Unity.Cloud.BugReporting;
using Unity.Cloud.BugReporting.Plugin;
using UnityEngine;
using System;

using Response;
using Ton.Common;
using Ton.Utils;


using static Response.BugResponse;
using UI;
using Ton.Utils.Specialized.Dispatchers;
using DB.Meta;
using SaveData;
using DI;

public class BugReportingManager : MonoBehaviour
{
    public static BugReportingManager instance { get; private set; }

    public int reportId { get; private set; }

    public static bool IsEnabled()
    {
        return instance != null;
    }

    void Awake()
    {
        instance = this.InitInstance(instance);
    }

    void OnDestroy()
    {
        instance = this.ReleaseInstance(instance);
    }

    void Start()
    {
        m_unityBugReportingUpdater = new UnityBugReportingUpdater();
        UnityBugReporting.Configure();
        UnityBugReporting.CurrentClient.SendEventsToAnalytics = true;
    }

    void Update()
    {
        // The same updater object is reset and passed to StartCoroutine every frame.
        m_unityBugReportingUpdater.Reset();
        StartCoroutine(m_unityBugReportingUpdater);
    }

    public bool IsCreatingReport()
    {
        return m_isCreatingReport;
    }

    public enum Source
    {
        Common,
        Purchase,
        Sync
    }

    public void CreateBugReport(bool needFullScreenshot, Source source)
    {
        m_isCreatingReport = true;

        // The screenshot is square, either 2048 or 512 pixels per side.
        int res = needFullScreenshot ? 2048 : 512;
        UnityBugReporting.CurrentClient.TakeScreenshot(res, res, screenshot => { });

        // Range with int bounds excludes the upper bound, so ids run from 0 to 99999 and can
        // repeat.
        reportId = UnityEngine.Random.Range(0, 100000);

        UnityBugReporting.CurrentClient.CreateBugReport
        (
            (bugReport) =>
            {
                // Don't forget to add a cloud project identifier when creating your bug reports!
                if (string.IsNullOrEmpty(bugReport.ProjectIdentifier))
                {
                    Debug.LogWarning("The bug report's project identifier is not set. " +
                        "Please setup cloud services using the Services tab or " +
                        "manually specify a project identifier when calling UnityBugReporting.Configure().");
                }

                InitDimensons(bugReport, source);
                bugReport.Fields.Add(new BugReportNamedValue("ReportId", reportId.ToString()));

                SaveData.UserProfileSaveData userProfile = SaveData.SaveDataProxy.instance.Get<SaveData.UserProfileSaveData>();
                // User, progress and profile data are added only when a profile save exists.
                if (userProfile != null)
                {
                    bugReport.Fields.Add(new BugReportNamedValue("UserId", userProfile.hwUserId));
                    bugReport.Fields.Add(new BugReportNamedValue("FacebookId", userProfile.fbLoggedUserId));

                    var syncManager = DependencyInjector.Resolve<SyncManager>();
                    var currentProgressEssence = syncManager.GetLocalProgress();
                    if (currentProgressEssence != null)
                    {
                        bugReport.Fields.Add(new BugReportNamedValue("ProgressEssence", currentProgressEssence.ToString()));
                    }

                    AddProfileAsAttachment(bugReport, userProfile.hwUserId);
                }

                AddLastErrorBlob(bugReport);

                bugReport.Fields.Add(new BugReportNamedValue("Purchases", Statistics.GetPurchasesSummary()));
                bugReport.Fields.Add(new BugReportNamedValue("BugReports", Statistics.GetBugReportSummary()));

                // A newly created report replaces any earlier one.
                m_bugReport = bugReport;

                m_isCreatingReport = false;
            }
        );
    }

    public bool SendReport(string summary, string email, string description, Action<bool> onEndSending)
    {
        if (m_bugReport == null)
        {
            // Without a created report, the callback gets false and nothing is sent.
            onEndSending?.Invoke(false);
            return false;
        }

        float startTime = Time.timeSinceLevelLoad;

        // Example: reportId 42, summary "Crash" and a 10-character description give "42: Crash
        // [10]".
        m_bugReport.Summary = string.Format("{0}: {1} [{2}]", reportId, summary, description.Length);
        UpdateField("Description", description);
        UpdateField("Email", email);

        // The true return only means the send started; the upload outcome arrives in onEndSending.
        UnityBugReporting.CurrentClient.SendBugReport(m_bugReport, (result, br2) =>
        {
            float elapsedTime = Time.timeSinceLevelLoad - startTime;
            if (result)
            {
                Statistics.OnSendBugReport(reportId);
            }

            onEndSending?.Invoke(result);
        });

        return true;
    }

    private void UpdateField(string fieldName, string text)
    {
        if (m_bugReport != null)
        {
            var emailField = new BugReportNamedValue(fieldName, text);
            // Replaces an existing field of the same name, otherwise appends one, so repeated
            // sends keep a single Description and a single Email.
            int emailFieldIndex = m_bugReport.Fields.FindIndex(f => f.Name == fieldName);
            if (emailFieldIndex == -1)
            {
                m_bugReport.Fields.Add(emailField);
            }
            else
            {
                m_bugReport.Fields[emailFieldIndex] = emailField;
            }
        }
    }

    public void ClearReport()
    {
        m_bugReport = null;
        Resources.UnloadUnusedAssets();
    }

    private void InitDimensons(BugReport bugReport, Source source)
    {
        string platform = "Unknown";
        string platformVersion = "0.0";
        // If a name appears more than once, the last value wins; missing entries keep "Unknown"
        // and "0.0". Example: Platform "Android", Version "11" and source Purchase give
        // "Android.11" and "Android.Purchase".
        foreach (var meta in bugReport.DeviceMetadata)
        {
            if (meta.Name == "Platform")
            {
                platform = meta.Value;
            }

            if (meta.Name == "Version")
            {
                platformVersion = meta.Value;
            }
        }

        bugReport.Dimensions.Add(new BugReportNamedValue("Platform.Version", string.Format("{0}.{1}", platform, platformVersion)));
        bugReport.Dimensions.Add(new BugReportNamedValue("ReportSource", string.Format("{0}.{1}", platform, source.ToString())));

    }

    private void AddProfileAsAttachment(BugReport bugReport, string hwUserId)
    {
        if (string.IsNullOrEmpty(hwUserId))
        {
            // An empty id is replaced so the attachment name never ends in an empty id.
            hwUserId = "emptyHwId";
        }

        string profileJson = DependencyInjector.Resolve<SaveData.SaveDataProxy>().saveDataManager.GetCurrentJsonProfile();
        string profileName = string.Format("Profile_{0}", hwUserId);
        bugReport.Attachments.Add(new BugReportAttachment(profileName, profileName + ".txt", "text/plain", System.Text.Encoding.UTF8.GetBytes(profileJson)));
    }

    private void AddLastErrorBlob(BugReport bugReport)
    {
        // Attached only when the last IAP error is not NoError and a blob was kept. The file name
        // carries the numeric error code.
        if (IAPManager.lastErrorCode != IAPManager.ErrorCode.NoError && !string.IsNullOrEmpty(IAPManager.lastBlob))
        {
            string blobName = string.Format("Blob_code_{0}", (int)IAPManager.lastErrorCode);
            bugReport.Attachments.Add(new BugReportAttachment(blobName, blobName + ".txt", "text/plain", System.Text.Encoding.UTF8.GetBytes(IAPManager.lastBlob)));
        }
    }

    public Sprite GetReportTumbinal()
    {
        if (m_bugReport != null)
        {
            byte[] rawData = Convert.FromBase64String(m_bugReport.Thumbnail.DataBase64);
            // LoadImage resizes this 1x1 texture to the decoded image. The sprite covers the whole
            // texture with its pivot at the centre.
            Texture2D tex = new Texture2D(1, 1);
            ImageConversion.LoadImage(tex, rawData);
            return Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
        }

        return null;
    }

    private UnityBugReportingUpdater m_unityBugReportingUpdater;
    private BugReport m_bugReport;
    private bool m_isCreatingReport;
}
