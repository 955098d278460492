// Stand-in for Unity Cloud Bug Reporting's plug-in (Unity.Cloud.BugReporting.Plugin): screenshots are blank images of the screen's size (there is no renderer); sent reports are recorded and printed.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Unity.Cloud.BugReporting.Plugin
{
    public static class UnityBugReporting
    {
        public static UnityBugReportingClient CurrentClient { get; private set; }

        public static void Configure()
        {
            Configure(null);
        }

        public static void Configure(string projectIdentifier)
        {
            CurrentClient = new UnityBugReportingClient(projectIdentifier ?? "");
            Debug.Log("[BugReporting] configured");
        }
    }

    public class UnityBugReportingClient
    {
        private static readonly List<BugReport> s_sentReports = new List<BugReport>();

        private readonly string m_projectIdentifier;
        private readonly List<BugReportScreenshot> m_screenshots = new List<BugReportScreenshot>();

        internal UnityBugReportingClient(string projectIdentifier)
        {
            m_projectIdentifier = projectIdentifier;
        }

        public bool SendEventsToAnalytics { get; set; }

        /// <summary>Every report sent so far.</summary>
        public static List<BugReport> sentReports
        {
            get { return new List<BugReport>(s_sentReports); }
        }

        public void TakeScreenshot(int maxWidth, int maxHeight, Action<BugReportScreenshot> callback)
        {
            float scale = Mathf.Min(1f, Mathf.Min((float)maxWidth / Screen.width, (float)maxHeight / Screen.height));
            int width = Mathf.Max(1, Mathf.RoundToInt(Screen.width * scale));
            int height = Mathf.Max(1, Mathf.RoundToInt(Screen.height * scale));
            var texture = new Texture2D(width, height);
            var screenshot = new BugReportScreenshot
            {
                FrameNumber = Time.frameCount,
                Width = width,
                Height = height,
                DataBase64 = Convert.ToBase64String(texture.EncodeToPNG()),
            };
            m_screenshots.Add(screenshot);
            if (callback != null)
            {
                // The callback runs at once, inside this call, with the screenshot already in
                // m_screenshots; the Unity Cloud Bug Reporting client captures at the end of a
                // frame and calls back later.
                callback(screenshot);
            }
        }

        public void CreateBugReport(Action<BugReport> callback)
        {
            var report = new BugReport { ProjectIdentifier = m_projectIdentifier };
            report.DeviceMetadata.Add(new BugReportNamedValue("Platform", Application.platform.ToString()));
            report.DeviceMetadata.Add(new BugReportNamedValue("Version", Application.version));
            report.DeviceMetadata.Add(new BugReportNamedValue("OperatingSystem", SystemInfo.operatingSystem));
            report.DeviceMetadata.Add(new BugReportNamedValue("DeviceModel", SystemInfo.deviceModel));
            report.DeviceMetadata.Add(new BugReportNamedValue("UnityVersion", Application.unityVersion));
            report.Screenshots.AddRange(m_screenshots);
            m_screenshots.Clear();
            if (report.Screenshots.Count == 0)
            {
                TakeScreenshot(512, 512, null);
                report.Screenshots.AddRange(m_screenshots);
                m_screenshots.Clear();
            }
            report.Thumbnail = report.Screenshots[report.Screenshots.Count - 1];
            if (callback != null)
            {
                callback(report);
            }
        }

        public void SendBugReport(BugReport bugReport, Action<bool, BugReport> callback)
        {
            s_sentReports.Add(bugReport);
            Debug.Log("[BugReporting] sent report: " + bugReport.Summary);
            foreach (BugReportNamedValue field in bugReport.Fields)
            {
                Debug.Log("[BugReporting]   field " + field);
            }
            foreach (BugReportNamedValue dimension in bugReport.Dimensions)
            {
                Debug.Log("[BugReporting]   dimension " + dimension);
            }
            foreach (BugReportAttachment attachment in bugReport.Attachments)
            {
                Debug.Log("[BugReporting]   attachment " + attachment.FileName + " (" + attachment.ContentType + ")");
            }
            if (callback != null)
            {
                // Every report counts as sent, so the queued answer is always true and comes on
                // the next Update; the Unity Cloud Bug Reporting client uploads the report and
                // answers false when the upload fails.
                m_answers.Add(() => callback(true, bugReport));
            }
        }

        private readonly List<Action> m_answers = new List<Action>();

        // The upload's answer comes on the main thread when the updater runs the client, as the real client's does.
        internal void Update()
        {
            List<Action> answers = new List<Action>(m_answers);
            m_answers.Clear();
            foreach (Action answer in answers)
            {
                answer();
            }
        }
    }

    // Runs the client's work once a frame: the answers of the reports sent since.
    public class UnityBugReportingUpdater : IEnumerator
    {
        private int m_step;

        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            if (m_step == 0 && UnityBugReporting.CurrentClient != null)
            {
                UnityBugReporting.CurrentClient.Update();
            }
            return m_step++ == 0;
        }

        public void Reset()
        {
            m_step = 0;
        }
    }
}
