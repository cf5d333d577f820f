/*
 * Checks that a listener registered while a dispatch is running is skipped by that dispatch and is
 * called from the next dispatch onward.
 */
using System.Collections.Generic;
using Assets.Code.Utils;
using Xunit;

namespace Game.Tests
{
    public class EventDispatcherTests
    {
        [Fact]
        public void ListenerAddedDuringDispatchRunsFromTheNextDispatch()
        {
            var dispatcher = new EventDispatcher<int, string>();
            var seen = new List<string>();
            dispatcher.AddListener((n, s) =>
            {
                seen.Add("first " + n + s);
                dispatcher.AddListener((m, t) => seen.Add("late " + m + t));
            });

            dispatcher.DispatchEvent(1, "a");
            Assert.Equal(new[] { "first 1a" }, seen);

            // This dispatch registers a second late listener and skips it too, so only one late
            // entry appears.
            dispatcher.DispatchEvent(2, "b");
            Assert.Equal(new[] { "first 1a", "first 2b", "late 2b" }, seen);
        }
    }
}
