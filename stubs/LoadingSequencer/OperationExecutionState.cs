// Stand-in for the maker's library LoadingSequencer: the state an operation returns while it still has pending tasks.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using static LoadingSequencer.Src.SequencerLog;

namespace LoadingSequencer.Src
{
    // Complete when no task is pending. An operation returning an incomplete state stays in flight until
    // its last task is removed.
    public class OperationExecutionState
    {
        private readonly object m_lock = new object();
        private readonly Dictionary<string, int> m_tasks = new Dictionary<string, int>(StringComparer.Ordinal);
        private int m_pending;
        private Action m_onCompleted;

        public static OperationExecutionState COMPLETED => new OperationExecutionState();

        public bool IsCompleted { get { lock (m_lock) return m_pending == 0; } }
        public IReadOnlyCollection<string> PendingTasks { get { lock (m_lock) return new List<string>(m_tasks.Keys); } }

        public void AddPendingTask(string taskName, [CallerFilePath] string callerFilePath = "")
        {
            lock (m_lock)
            {
                m_tasks.TryGetValue(taskName ?? "", out int n);
                m_tasks[taskName ?? ""] = n + 1;
                m_pending++;
            }
        }

        public void RemovePendingTask(string taskName, [CallerFilePath] string callerFilePath = "")
        {
            Action done = null;
            lock (m_lock)
            {
                if (!m_tasks.TryGetValue(taskName ?? "", out int n))
                {
                    Err($"OperationExecutionState: task \"{taskName}\" removed but not pending ({callerFilePath}).");
                    return;
                }
                if (n > 1) m_tasks[taskName ?? ""] = n - 1; else m_tasks.Remove(taskName ?? "");
                if (--m_pending == 0) { done = m_onCompleted; m_onCompleted = null; }
            }
            done?.Invoke();
        }

        // Calls back once, when the last pending task is removed (at once if none is pending).
        internal void WhenCompleted(Action callback)
        {
            lock (m_lock)
            {
                if (m_pending > 0) { m_onCompleted += callback; return; }
            }
            callback();
        }

        public override string ToString() => IsCompleted ? "COMPLETED" : "Pending(" + string.Join(", ", PendingTasks) + ")";
    }
}

namespace LoadingSequencer.Src
{
    internal static class SequencerLog
    {
        internal static void Err(string message) => UnityEngine.Debug.LogError(message);
    }
}
