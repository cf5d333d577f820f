/*
 * Provides comparison functions that order game-mode receivers by priority for four phases: enter
 * start, enter complete, exit start and exit complete. Each method gives both receivers NORMAL
 * priority unless a receiver also implements that phase's override interface, in which case the
 * override supplies its priority. It then returns the result of comparing the two priorities.
 * Receivers without an override therefore tie with each other, and with any override that returns
 * NORMAL.
 */
namespace Assets.Code.Game
{
    public static class GameModeReceiverUtils
    {
        /// <summary>
        /// Returns a negative, zero or positive value as lhs's priority is below, equal to or above
        /// rhs's, which matches the Comparison&lt;T&gt; delegate shape.
        /// </summary>
        public static int CompareEnterStart(IGameModeEnterStart lhs, IGameModeEnterStart rhs)
        {
            var priorityLhs = GameModeReceiverPriority.NORMAL;
            var priorityRhs = GameModeReceiverPriority.NORMAL;
            // A null receiver fails this type test and so counts as NORMAL, the same as a receiver
            // that lacks the override interface.
            if (lhs is IGameModeEnterStartPriorityOverride lhsOverride)
            {
                priorityLhs = lhsOverride.GetGameModeEnterStartPriority();
            }
            if (rhs is IGameModeEnterStartPriorityOverride rhsOverride)
            {
                priorityRhs = rhsOverride.GetGameModeEnterStartPriority();
            }
            // For example, if only lhs overrides, its priority is compared with NORMAL; if neither
            // overrides, the result is zero.
            return priorityLhs.CompareTo(priorityRhs);
        }

        public static int CompareEnterComplete(IGameModeEnterComplete lhs, IGameModeEnterComplete rhs)
        {
            var priorityLhs = GameModeReceiverPriority.NORMAL;
            var priorityRhs = GameModeReceiverPriority.NORMAL;
            if (lhs is IGameModeEnterCompletePriorityOverride lhsOverride)
            {
                priorityLhs = lhsOverride.GetGameModeEnterCompletePriority();
            }
            if (rhs is IGameModeEnterCompletePriorityOverride rhsOverride)
            {
                priorityRhs = rhsOverride.GetGameModeEnterCompletePriority();
            }
            return priorityLhs.CompareTo(priorityRhs);
        }

        public static int CompareExitStart(IGameModeExitStart lhs, IGameModeExitStart rhs)
        {
            var priorityLhs = GameModeReceiverPriority.NORMAL;
            var priorityRhs = GameModeReceiverPriority.NORMAL;
            if (lhs is IGameModeExitStartPriorityOverride lhsOverride)
            {
                priorityLhs = lhsOverride.GetGameModeExitStartPriority();
            }
            if (rhs is IGameModeExitStartPriorityOverride rhsOverride)
            {
                priorityRhs = rhsOverride.GetGameModeExitStartPriority();
            }
            return priorityLhs.CompareTo(priorityRhs);
        }

        public static int CompareExitComplete(IGameModeExitComplete lhs, IGameModeExitComplete rhs)
        {
            var priorityLhs = GameModeReceiverPriority.NORMAL;
            var priorityRhs = GameModeReceiverPriority.NORMAL;
            if (lhs is IGameModeExitCompletePriorityOverride lhsOverride)
            {
                priorityLhs = lhsOverride.GetGameModeExitCompletePriority();
            }
            if (rhs is IGameModeExitCompletePriorityOverride rhsOverride)
            {
                priorityRhs = rhsOverride.GetGameModeExitCompletePriority();
            }
            return priorityLhs.CompareTo(priorityRhs);
        }
    }
}
