using System;
using System.IO;
using Assets.Code.Analytics;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests.Presentation
{
    /// <summary>AnalyticsBhv signing in and writing events through the PlayFab stand-in's local files.</summary>
    public sealed class PresentationAnalyticsTests : IDisposable
    {
        private readonly TempWorkingFolder m_folder = new TempWorkingFolder();
        private readonly SystemsUnderTest m_systems = new SystemsUnderTest();
        private readonly LogCapture m_log = new LogCapture();

        public void Dispose()
        {
            m_systems.Dispose();
            m_log.Dispose();
            m_folder.Dispose();
        }

        private string LocalFile(string name) => Path.Combine(Application.persistentDataPath, "PlayFabLocal", name);

        [Fact]
        public void SignInCreatesOneLocalAccountAndIsNotRepeatedOnceAuthenticated()
        {
            AnalyticsBhv analytics = m_systems.Start<AnalyticsBhv>();
            int successes = 0;
            Application.LogCallback count = (text, stack, type) => { if (text.Contains("Analytics authentication successful")) successes++; };
            Application.logMessageReceived += count;
            try
            {
                analytics.AttemptSignin();
                Assert.Equal(0, successes);
                Player.RunFrame(0.02f);
                Assert.Equal(1, successes);

                analytics.AttemptSignin();
                Player.RunFrame(0.02f);
                Assert.Equal(1, successes);
                Assert.Single(File.ReadAllLines(LocalFile("accounts.txt")));
            }
            finally { Application.logMessageReceived -= count; }
        }
    }
}
