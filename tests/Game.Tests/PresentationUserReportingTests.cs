using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Assets.Code.Events;
using Assets.Code.Game.Events;
using Assets.Code.Utils;
using Assets.Code.Utils.Behaviors;
using Game.Tests.Core;
using RedExternal;
using Unity.Cloud.UserReporting;
using Unity.Cloud.UserReporting.Plugin;
using UnityEngine;
using Xunit;

namespace Game.Tests.Presentation
{
    // The game's installer with the run log's system alone, in place of the whole game's.
    public class RunLogInstaller : GameInstaller
    {
        public override void SetupSystemResolvers()
        {
            m_systems.RegisterSingleton<EventManager>();
            SetupMonoBehaviourSystemResolver<RedDebugBhv>();
        }
    }

    /// <summary>What the user-report screen attaches to a report from the files the run wrote (no upload is made here).</summary>
    public sealed class PresentationUserReportingTests : IDisposable
    {
        private readonly TempWorkingFolder m_folder = new TempWorkingFolder();
        private readonly InstallerFixture m_fixture;

        public PresentationUserReportingTests()
        {
            File.WriteAllText(Application.consoleLogPath, "last run"); // the engine keeps it until this run's first line
            m_fixture = new InstallerFixture();
        }

        public void Dispose()
        {
            m_fixture.Dispose();
            RedDebug.Shutdown();
            m_folder.Dispose();
        }

        [Fact]
        public void AReportAfterARunThatLoggedCarriesThePlayerLogAndTheNewestRunLog()
        {
            // RedDebugBhv, installed as the game installs it, opens the run log's file source on Windows players only;
            // elsewhere the test opens that same source.
            GameInstaller installer = m_fixture.Install<RunLogInstaller>("{ \"RedDebugBhv\": [\"EventManager\"] }");
            InstallerFixture.RunFrames(2);
            Assert.Equal(InstallerState.Loaded, installer.State);
            if (Application.platform != RuntimePlatform.WindowsPlayer) RedDebug.Initialize(new FileExternalLogSource(), false, null, null);
            RedDebug.Log(TextBasedEditorPrefsBaseType.RUN_TAG, "older run");
            string[] olderLogs = Directory.GetFiles(Path.Combine(Application.persistentDataPath, "TalbeVikGameLogs"));
            EventGameOver.Trigger(null, null, new List<uint>()); // out of combat, RedDebugBhv starts the next run's log at once
            foreach (string log in olderLogs) File.SetLastWriteTime(log, DateTime.Now.AddMinutes(-1));
            RedDebug.Log(TextBasedEditorPrefsBaseType.RUN_TAG, "newest run");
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
