using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Assets.Code.Utils.Behaviors;
using RedExternal;
using Unity.Cloud.UserReporting;
using Unity.Cloud.UserReporting.Plugin;
using UnityEngine;
using Xunit;

namespace Game.Tests.Presentation
{
    /// <summary>What the user-report screen attaches to a report from the files the run wrote (no upload is made here).</summary>
    public sealed class PresentationUserReportingTests : IDisposable
    {
        private readonly TempWorkingFolder m_folder = new TempWorkingFolder();

        public void Dispose()
        {
            RedDebug.Shutdown();
            m_folder.Dispose();
        }

        [Fact]
        public void AReportAfterARunThatLoggedCarriesThePlayerLogAndTheNewestRunLog()
        {
            File.WriteAllText(Application.consoleLogPath, "last run"); // the engine keeps it until this run's first line
            // RedDebugBhv opens the file source on Windows players only; elsewhere the test opens that same source.
            if (Application.platform == RuntimePlatform.WindowsPlayer) RedDebugBhv.DoRedDebugInitialization();
            else RedDebug.Initialize(new FileExternalLogSource(), false, null, null);
            RedDebug.Log("Run", "older run");
            Thread.Sleep(50);
            RedDebug.StartNewLog(); // what RedDebugBhv does after a game over
            RedDebug.Log("Run", "newest run");
            UserReport report = null;
            UnityUserReporting.CurrentClient.CreateUserReport(r => report = r);
            var jira = new List<JIRAReportAttachment>();

            UserReportingUiBhv.AttachLogFileToReport(report, jira);
            UserReportingUiBhv.AttachMostRecentRunLog(report, jira);

            Assert.Equal(new[] { "LogFile.txt", "PrevLogFile.txt", "RunLogFile.txt" }, report.Attachments.Select(a => a.FileName));
            string Text(int i) => Encoding.UTF8.GetString(report.Attachments[i].Data);
            Assert.Contains("[Run] older run", Text(0));
            Assert.Contains("[Run] newest run", Text(0));
            Assert.Equal("last run", Text(1));
            Assert.Contains("[Run] newest run", Text(2));
            Assert.DoesNotContain("older run", Text(2));
            Assert.Equal(3, jira.Count);
        }
    }
}
