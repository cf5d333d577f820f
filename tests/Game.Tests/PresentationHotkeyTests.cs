using System;
using System.Collections;
using Game.Tests.Core;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace Game.Tests.Presentation
{
    // The game's installer with the debug key system alone, in place of the whole game's.
    public class DebugKeysInstaller : GameInstaller
    {
        public override void SetupSystemResolvers()
        {
            SetupMonoBehaviourSystemResolver<DebugMgr>();
        }
    }

    /// <summary>DebugMgr's key handling on the stand-in keyboard, with the system installed as the game installs it.</summary>
    public sealed class PresentationHotkeyTests : IDisposable
    {
        private readonly InstallerFixture m_fixture = new InstallerFixture();
        private readonly Keyboard m_keyboard = Keyboard.current;

        public PresentationHotkeyTests()
        {
            DebugKeysInstaller installer = m_fixture.Install<DebugKeysInstaller>("{}");
            InstallerFixture.RunFrames(2);
            Assert.Equal(InstallerState.Loaded, installer.State);
        }

        public void Dispose()
        {
            InputSystem.QueueDeltaStateEvent(m_keyboard[Key.Space], 0f);
            InputSystem.Update();
            m_fixture.Dispose();
            Time.timeScale = 1f;
        }

        private void Press(Key key, bool down)
        {
            InputSystem.QueueDeltaStateEvent(m_keyboard[key], down ? 1f : 0f);
            InstallerFixture.RunFrames(1);
        }

        private static IEnumerator CountSteps(int[] steps, int length)
        {
            for (steps[0] = 1; steps[0] < length; steps[0]++) yield return null;
        }

        [Fact]
        public void ABoundKeyStepsOncePerPressAndAgainWhileHeldOnRealTimeWhenPaused()
        {
            Time.timeScale = 0f; // paused, as a screen on the Pause layer leaves the game
            var steps = new int[1];
            DebugMgr.Instance.IterateOnKeyPressed(CountSteps(steps, 4), Key.Space);
            InstallerFixture.RunFrames(2);
            Assert.Equal(0, steps[0]);

            Press(Key.Space, true);
            Press(Key.Space, false);
            Press(Key.Space, true);
            Assert.Equal(2, steps[0]);
            // Held: nothing more before REPEAT_TIME (0.5 s of real time), then a step each time it passes.
            InstallerFixture.RunFrames(29);
            Assert.Equal(2, steps[0]);
            InstallerFixture.RunFrames(2);
            Assert.Equal(3, steps[0]);
            InstallerFixture.RunFrames(31);
            Assert.Equal(4, steps[0]);
        }
    }
}
