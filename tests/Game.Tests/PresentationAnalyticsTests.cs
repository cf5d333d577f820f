/*
 * Checks that analytics sign-in completes a frame after it is requested and is never repeated. The
 * constructor subscribes to the engine log before anything starts, so every line AnalyticsBhv
 * writes is collected in m_log. AnalyticsBhv is started through SystemsUnderTest inside a
 * temporary working folder. Dispose unsubscribes first, then stops the systems and removes the
 * folder.
 */
using System;
using System.Collections.Generic;
using Assets.Code.Analytics;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests.Presentation
{
    /// <summary>AnalyticsBhv signing in through the PlayFab stand-in, as the game's own log reports it.</summary>
    public sealed class PresentationAnalyticsTests : IDisposable
    {
        private readonly TempWorkingFolder m_folder = new TempWorkingFolder();
        private readonly SystemsUnderTest m_systems = new SystemsUnderTest();
        private readonly List<string> m_log = new List<string>();

        public PresentationAnalyticsTests() => Application.logMessageReceived += OnLog;

        private void OnLog(string text, string stack, LogType type) => m_log.Add(text);

        public void Dispose()
        {
            Application.logMessageReceived -= OnLog;
            m_systems.Dispose();
            m_folder.Dispose();
        }

        [Fact]
        public void SignInCompletesOnALaterFrameAndIsNotRepeatedOnceAuthenticated()
        {
            AnalyticsBhv analytics = m_systems.Start<AnalyticsBhv>();

            analytics.AttemptSignin();
            Assert.DoesNotContain("Analytics authentication successful", m_log);
            // The success line must be missing until a frame runs. After that, the second
            // AttemptSignin must add no second line, which Assert.Single checks by counting exact
            // matches.
            Player.RunFrame(0.02f);
            analytics.AttemptSignin();
            Player.RunFrame(0.02f);

            Assert.Single(m_log, l => l == "Analytics authentication successful");
        }
    }
}
