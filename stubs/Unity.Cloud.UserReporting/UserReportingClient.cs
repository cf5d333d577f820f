// Stand-in for Unity.Cloud.UserReporting: the reporting client. No network: screenshots are blank images of the
// screen's size (nothing is drawn here), and a sent report is written to a folder under the persistent data path.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Text.Json;

namespace Unity.Cloud.UserReporting.Client
{
    /// <summary>
    /// This configuration holds no settings, so no limit such as a maximum screenshot count ever
    /// applies, unlike the library's configuration.
    /// </summary>
    public class UserReportingClientConfiguration
    {
    }

    public class UserReportingClient
    {
        readonly List<UserReportScreenshot> m_Screenshots = new List<UserReportScreenshot>();
        int m_ScreenshotsInReports;

        public UserReportingClient(UserReportingClientConfiguration configuration, object platform)
        {
            Configuration = configuration ?? new UserReportingClientConfiguration();
            Platform = platform;
        }

        internal UserReportingClientConfiguration Configuration { get; }
        internal object Platform { get; }
        public bool IsSelfReporting { get; set; }
        public bool SendEventsToAnalytics { get; set; }

        public void TakeScreenshot(int maximumWidth, int maximumHeight, Action<UserReportScreenshot> callback)
        {
            // The callback runs before this method returns, whereas the library's client captures
            // the screen on a later frame.
            ReportingLocal.ScreenSize(out int width, out int height);
            double scale = Math.Min(1.0, Math.Min(maximumWidth / (double)width, maximumHeight / (double)height));
            var shot = new UserReportScreenshot
            {
                DataBase64 = Convert.ToBase64String(BlankPng(Math.Max(1, (int)(width * scale)), Math.Max(1, (int)(height * scale))))
            };
            m_Screenshots.Add(shot);
            callback?.Invoke(shot);
        }

        public void ClearScreenshots()
        {
            m_Screenshots.Clear();
            m_ScreenshotsInReports = 0;
        }

        /// <summary>Adds the screenshots taken since the report was made (none are ever outstanding here).</summary>
        public void WaitForOutstandingScreenshots(UserReport report, Action<UserReport> callback)
        {
            if (report != null)
            {
                for (int i = m_ScreenshotsInReports; i < m_Screenshots.Count; i++) report.Screenshots.Add(m_Screenshots[i]);
                m_ScreenshotsInReports = m_Screenshots.Count;
            }
            callback?.Invoke(report);
        }

        public void CreateUserReport(Action<UserReport> callback)
        {
            var report = new UserReport();
            foreach (var pair in ReportingLocal.DeviceMetadata()) report.DeviceMetadata.Add(new UserReportNamedValue(pair.Key, pair.Value));
            report.Screenshots.AddRange(m_Screenshots);
            report.ThumbnailList.AddRange(m_Screenshots);
            m_ScreenshotsInReports = m_Screenshots.Count;
            callback?.Invoke(report);
        }

        /// <summary>Writes the report (report.json, its attachments and screenshots) to a new local folder.</summary>
        public void SendUserReport(UserReport report, Action<float, float> progressCallback, Action<bool, UserReport> callback)
        {
            bool ok = false;
            try
            {
                string dir = Path.Combine(ReportingLocal.DataPath(), "UserReports", DateTime.UtcNow.ToString("yyyyMMdd-HHmmss") + "-" + Guid.NewGuid().ToString("N").Substring(0, 8));
                Directory.CreateDirectory(dir);
                var attachments = new List<object>();
                for (int i = 0; i < report.Attachments.Count; i++)
                {
                    var a = report.Attachments[i];
                    string file = i + "-" + string.Concat((a.FileName ?? "attachment").Split(Path.GetInvalidFileNameChars()));
                    File.WriteAllBytes(Path.Combine(dir, file), a.Data ?? Array.Empty<byte>());
                    attachments.Add(new { a.Name, a.FileName, a.ContentType, File = file, Bytes = a.Data?.Length ?? 0 });
                }
                for (int i = 0; i < report.Screenshots.Count; i++)
                    File.WriteAllBytes(Path.Combine(dir, "screenshot" + i + ".png"), Convert.FromBase64String(report.Screenshots[i].DataBase64 ?? ""));
                var json = new
                {
                    report.ProjectIdentifier, report.Summary, report.DeviceMetadata, report.Dimensions, report.Fields,
                    Screenshots = report.Screenshots.Count, Attachments = attachments, IsSelfReporting, SendEventsToAnalytics
                };
                File.WriteAllText(Path.Combine(dir, "report.json"), JsonSerializer.Serialize(json, new JsonSerializerOptions { WriteIndented = true }));
                // Progress is reported only once, as (1, 1), after everything is written, not
                // repeatedly during an upload as in the library. Any failure only makes the
                // callback report false.
                progressCallback?.Invoke(1f, 1f);
                ok = true;
            }
            catch (Exception) { ok = false; }
            callback?.Invoke(ok, report);
        }

        static byte[] BlankPng(int width, int height)
        {
            byte[] raw = new byte[(width * 3 + 1) * height]; // filter byte 0 and black RGB for every row
            var idat = new MemoryStream();
            using (var z = new ZLibStream(idat, CompressionLevel.Fastest, true)) z.Write(raw, 0, raw.Length);
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var ihdr = new byte[13];
            WriteBE(ihdr, 0, (uint)width); WriteBE(ihdr, 4, (uint)height);
            ihdr[8] = 8; ihdr[9] = 2; // 8-bit RGB
            Chunk(png, "IHDR", ihdr);
            Chunk(png, "IDAT", idat.ToArray());
            Chunk(png, "IEND", Array.Empty<byte>());
            return png.ToArray();
        }

        static void Chunk(Stream s, string type, byte[] data)
        {
            var head = new byte[8];
            WriteBE(head, 0, (uint)data.Length);
            Encoding.ASCII.GetBytes(type, 0, 4, head, 4);
            s.Write(head, 0, 8);
            s.Write(data, 0, data.Length);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < 8 + data.Length; i++)
            {
                crc ^= i < 8 ? head[i] : data[i - 8];
                for (int k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xEDB88320u & (uint)-(int)(crc & 1));
            }
            var tail = new byte[4];
            WriteBE(tail, 0, ~crc);
            s.Write(tail, 0, 4);
        }

        static void WriteBE(byte[] b, int at, uint v)
        {
            b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v;
        }
    }
}
