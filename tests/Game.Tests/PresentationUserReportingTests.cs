using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Unity.Cloud.UserReporting;
using UnityEngine;
using Xunit;

namespace Game.Tests.Presentation
{
    /// <summary>What the user-report screen attaches to a report from local files (no upload is made here).</summary>
    public sealed class PresentationUserReportingTests : IDisposable
    {
        private readonly TempWorkingFolder m_folder = new TempWorkingFolder();

        public void Dispose() => m_folder.Dispose();

        [Fact]
        public void TheNewestRunLogInTheGameLogsFolderIsAttached()
        {
            string logs = Path.Combine(Application.persistentDataPath, "TalbeVikGameLogs");
            Directory.CreateDirectory(logs);
            void Write(string name, string text, int minutesAgo)
            {
                string file = Path.Combine(logs, name);
                File.WriteAllText(file, text);
                File.SetLastWriteTime(file, DateTime.Now.AddMinutes(-minutesAgo));
            }
            Write("run_log_1.txt", "older run", 10);
            Write("run_log_2.txt", "newest run", 5);
            Write("notes.txt", "not a run log", 1);
            var report = new UserReport();
            var jira = new List<JIRAReportAttachment>();

            UserReportingUiBhv.AttachMostRecentRunLog(report, jira);

            UserReportAttachment attached = Assert.Single(report.Attachments);
            Assert.Equal("RunLogFile.txt", attached.FileName);
            Assert.Equal("newest run", Encoding.UTF8.GetString(attached.Data));
            Assert.Single(jira);
        }
    }
}
