/*
 * Heuristic recursion check: true once the current call stack is deeper than 100 frames.
 */
using System.Diagnostics;

namespace Assets.Code.Utils
{
    public static class StackTraceUtils
    {
        public static bool IsRecursingInfinitely => new StackTrace().FrameCount > 100;
    }
}
