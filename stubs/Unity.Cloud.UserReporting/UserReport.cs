// Stand-in for Unity.Cloud.UserReporting: the user report and its parts, as the game fills and reads them.
using System.Collections.Generic;

namespace Unity.Cloud.UserReporting
{
    public class UserReportNamedValue
    {
        public string Name { get; set; }
        public string Value { get; set; }

        public UserReportNamedValue() { }
        public UserReportNamedValue(string name, string value) { Name = name; Value = value; }
    }

    public class UserReportScreenshot
    {
        public string DataBase64 { get; set; }
    }

    public class UserReportAttachment
    {
        public string Name { get; set; }
        public string FileName { get; set; }
        public string ContentType { get; set; }
        public byte[] Data { get; set; }

        /// <summary>
        /// Keeps the byte array as given in Data, whereas the library's attachment holds its data
        /// as Base64 text in DataBase64.
        /// </summary>
        public UserReportAttachment(string name, string fileName, string contentType, byte[] data)
        {
            Name = name; FileName = fileName; ContentType = contentType; Data = data;
        }
    }

    public class UserReport
    {
        public string ProjectIdentifier { get; set; }
        public string Summary { get; set; }
        public List<UserReportNamedValue> DeviceMetadata { get; set; } = new List<UserReportNamedValue>();
        public List<UserReportNamedValue> Dimensions { get; set; } = new List<UserReportNamedValue>();
        public List<UserReportNamedValue> Fields { get; set; } = new List<UserReportNamedValue>();
        public List<UserReportScreenshot> Screenshots { get; set; } = new List<UserReportScreenshot>();
        public List<UserReportScreenshot> ThumbnailList { get; set; } = new List<UserReportScreenshot>();
        public List<UserReportAttachment> Attachments { get; set; } = new List<UserReportAttachment>();
    }
}
