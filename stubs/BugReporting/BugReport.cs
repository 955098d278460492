// Stand-in for Unity Cloud Bug Reporting's report model (Unity.Cloud.BugReporting): BugReport, its named values, attachments and screenshots.
using System.Collections.Generic;

namespace Unity.Cloud.BugReporting
{
    public struct BugReportNamedValue
    {
        public BugReportNamedValue(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; set; }
        public string Value { get; set; }

        public override string ToString()
        {
            return Name + " = " + Value;
        }
    }

    public struct BugReportAttachment
    {
        public BugReportAttachment(string name, string fileName, string contentType, byte[] data)
        {
            Name = name;
            FileName = fileName;
            ContentType = contentType;
            DataBase64 = System.Convert.ToBase64String(data ?? new byte[0]);
        }

        public string Name { get; set; }
        public string FileName { get; set; }
        public string ContentType { get; set; }
        public string DataBase64 { get; set; }
    }

    public class BugReportScreenshot
    {
        public int FrameNumber { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public string DataBase64 { get; set; }
    }

    public class BugReport
    {
        public BugReport()
        {
            Fields = new List<BugReportNamedValue>();
            Dimensions = new List<BugReportNamedValue>();
            Attachments = new List<BugReportAttachment>();
            DeviceMetadata = new List<BugReportNamedValue>();
            Screenshots = new List<BugReportScreenshot>();
        }

        public string ProjectIdentifier { get; set; }
        public string Summary { get; set; }
        public List<BugReportNamedValue> Fields { get; set; }
        public List<BugReportNamedValue> Dimensions { get; set; }
        public List<BugReportAttachment> Attachments { get; set; }
        public List<BugReportNamedValue> DeviceMetadata { get; set; }
        public List<BugReportScreenshot> Screenshots { get; set; }
        public BugReportScreenshot Thumbnail { get; set; }
    }
}
