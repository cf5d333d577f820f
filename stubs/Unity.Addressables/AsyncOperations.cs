// Stand-in for Unity.Addressables: operation handles that finish on a later frame, with status, result, callbacks and tasks.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus { None, Succeeded, Failed }

    // One loading operation; handles point at it with a version so that a released operation reads as invalid.
    internal sealed class AsyncOp
    {
        internal object Result;
        internal AsyncOperationStatus Status;
        internal Exception Error;
        internal bool Done, Started;
        internal float Progress;
        internal string Name;
        internal int Version = 1, RefCount = 1, Frame;
        internal Action<AsyncOp> Start;      // begins the work; may finish at once
        internal Func<AsyncOp, bool> Poll;   // when set, the work finishes when it returns true
        internal Action<AsyncOp> OnRelease;  // frees what the operation made (instances)
        private readonly List<(Delegate key, Action<AsyncOp> call)> m_Callbacks = new List<(Delegate, Action<AsyncOp>)>();
        private TaskCompletionSource<object> m_Tcs;

        internal void AddCallback(Delegate key, Action<AsyncOp> call)
        {
            if (key == null) return;
            if (Done) OperationQueue.Defer(this, call); else m_Callbacks.Add((key, call));
        }

        internal void RemoveCallback(Delegate key)
        {
            int i = m_Callbacks.FindIndex(c => Equals(c.key, key));
            if (i >= 0) m_Callbacks.RemoveAt(i);
        }

        internal void Succeed(object result) => Finish(result, AsyncOperationStatus.Succeeded, null);
        internal void Fail(Exception error) => Finish(null, AsyncOperationStatus.Failed, error);

        private void Finish(object result, AsyncOperationStatus status, Exception error)
        {
            if (Done) return;
            Result = result; Status = status; Error = error; Done = true; Progress = 1f; Started = true;
            if (error != null) Debug.LogError(error.Message);
            var calls = m_Callbacks.ToArray();
            m_Callbacks.Clear();
            foreach (var c in calls) Call(c.call, this);
            m_Tcs?.TrySetResult(Result);
        }

        internal static void Call(Action<AsyncOp> call, AsyncOp op)
        {
            try { call(op); }
            catch (Exception ex) { Debug.LogException(ex); }
        }

        internal Task<object> GetTask()
        {
            if (m_Tcs == null)
            {
                m_Tcs = new TaskCompletionSource<object>();
                if (Done) m_Tcs.TrySetResult(Result);
            }
            return m_Tcs.Task;
        }

        internal void RunNow()
        {
            try
            {
                if (!Started) { Started = true; Start?.Invoke(this); }
                if (!Done && Poll != null && Poll(this)) Poll = null;
            }
            catch (Exception ex) { Fail(ex); }
        }

        internal void Release()
        {
            if (--RefCount > 0) return;
            Version++;
            OperationQueue.Remove(this);
            OnRelease?.Invoke(this);
        }
    }

    public struct AsyncOperationHandle : IEnumerator, IEquatable<AsyncOperationHandle>
    {
        internal readonly AsyncOp m_Op;
        internal readonly int m_Version;

        internal AsyncOperationHandle(AsyncOp op) { m_Op = op; m_Version = op?.Version ?? 0; }
        internal AsyncOperationHandle(AsyncOp op, int version) { m_Op = op; m_Version = version; }

        internal AsyncOp Op => IsValid() ? m_Op : throw new Exception("Attempting to use an invalid operation handle");

        public bool IsValid() => m_Op != null && m_Op.Version == m_Version;
        public bool IsDone => !IsValid() || m_Op.Done;
        public AsyncOperationStatus Status => Op.Status;
        public object Result => Op.Result;
        public Exception OperationException => Op.Error;


        public AsyncOperationHandle<T> Convert<T>() => new AsyncOperationHandle<T>(m_Op, m_Version);

        /// <summary>
        /// This makes a single pass, running the start and one poll. If that does not finish the
        /// operation, it logs a warning, returns with the operation still pending, and reads the
        /// result early, which may be null. Addressables instead blocks until the operation
        /// completes.
        /// </summary>
        public object WaitForCompletion()
        {
            OperationQueue.Complete(Op);
            return Result;
        }

        object IEnumerator.Current => null;
        bool IEnumerator.MoveNext() => !IsDone;
        void IEnumerator.Reset() { }

        public bool Equals(AsyncOperationHandle other) => m_Op == other.m_Op && m_Version == other.m_Version;
        public override bool Equals(object obj) => obj is AsyncOperationHandle h && Equals(h);
        public override int GetHashCode() => (m_Op?.GetHashCode() ?? 0) * 17 + m_Version;
    }

    public struct AsyncOperationHandle<TObject> : IEnumerator, IEquatable<AsyncOperationHandle<TObject>>
    {
        internal readonly AsyncOp m_Op;
        internal readonly int m_Version;

        internal AsyncOperationHandle(AsyncOp op) { m_Op = op; m_Version = op?.Version ?? 0; }
        internal AsyncOperationHandle(AsyncOp op, int version) { m_Op = op; m_Version = version; }

        private AsyncOp Op => IsValid() ? m_Op : throw new Exception("Attempting to use an invalid operation handle");

        public bool IsValid() => m_Op != null && m_Op.Version == m_Version;
        public bool IsDone => !IsValid() || m_Op.Done;
        public AsyncOperationStatus Status => Op.Status;
        public TObject Result => Op.Result is TObject t ? t : default;
        public Exception OperationException => Op.Error;
        public float PercentComplete => Op.Progress;
        public string DebugName => IsValid() ? m_Op.Name : "InvalidHandle";

        public Task<TObject> Task
        {
            get
            {
                Task<object> task = Op.GetTask();
                return task.ContinueWith(t => t.Result is TObject r ? r : default, TaskContinuationOptions.ExecuteSynchronously);
            }
        }

        public event Action<AsyncOperationHandle<TObject>> Completed
        {
            add { var d = value; Op.AddCallback(d, o => d(new AsyncOperationHandle<TObject>(o))); }
            remove { Op.RemoveCallback(value); }
        }

        /// <summary>
        /// This runs the operation's start and a single poll, then returns. If that does not finish
        /// it, a warning is logged, the result comes back as default and the operation stays queued
        /// for later frames. Addressables instead keeps the caller waiting until the operation
        /// completes.
        /// </summary>
        public TObject WaitForCompletion()
        {
            OperationQueue.Complete(Op);
            return Result;
        }


        public static implicit operator AsyncOperationHandle(AsyncOperationHandle<TObject> h) => new AsyncOperationHandle(h.m_Op, h.m_Version);

        object IEnumerator.Current => null;
        bool IEnumerator.MoveNext() => !IsDone;
        void IEnumerator.Reset() { }

        public bool Equals(AsyncOperationHandle<TObject> other) => m_Op == other.m_Op && m_Version == other.m_Version;
        public override bool Equals(object obj) => obj is AsyncOperationHandle<TObject> h && Equals(h);
        public override int GetHashCode() => (m_Op?.GetHashCode() ?? 0) * 17 + m_Version;
    }

    // Runs the operations: each one starts on the frame after it was asked for, from the engine's player loop.
    internal static class OperationQueue
    {
        private static readonly List<AsyncOp> s_Pending = new List<AsyncOp>();
        private static readonly List<(AsyncOp op, Action<AsyncOp> call)> s_Deferred = new List<(AsyncOp, Action<AsyncOp>)>();
        internal static Action EnsureRunner;

        internal static AsyncOp Add(AsyncOp op)
        {
            op.Frame = Time.frameCount;
            if (!op.Done) s_Pending.Add(op);
            EnsureRunner?.Invoke();
            return op;
        }

        internal static void Defer(AsyncOp op, Action<AsyncOp> call) { s_Deferred.Add((op, call)); EnsureRunner?.Invoke(); }
        internal static void Remove(AsyncOp op) => s_Pending.Remove(op);

        internal static void Complete(AsyncOp op)
        {
            op.RunNow();
            s_Pending.Remove(op);
            if (!op.Done) Debug.LogWarning($"{op.Name} cannot finish within this frame; it finishes on a later one.");
            if (!op.Done) s_Pending.Add(op);
        }

        // Called once a frame.
        internal static void Tick()
        {
            int frame = Time.frameCount;
            foreach (AsyncOp op in s_Pending.ToArray())
            {
                if (op.Frame >= frame && !op.Started) continue;
                op.RunNow();
                if (op.Done) s_Pending.Remove(op);
            }
            var deferred = s_Deferred.ToArray();
            s_Deferred.Clear();
            foreach (var d in deferred) if (d.op.Done) AsyncOp.Call(d.call, d.op);
        }
    }
}
