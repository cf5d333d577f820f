// Stand-in for the maker's library LoadingSequencer: registers the systems' operations by reflection and runs named groups of them in dependency order.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using RedExternal;
using static LoadingSequencer.Src.SequencerLog;

namespace LoadingSequencer.Src
{
    public interface ILoadSequencer
    {
        void AddOtherLoadSequencer(ILoadSequencer other);
        void Run(string group);
    }

    // Operations are the methods of a registered object marked with a group attribute (SystemStart, ...).
    // RunGroups runs groups one after the other; inside a group an operation starts when the operations
    // the DependencyMap makes it wait for (here or in linked sequencers) are no longer pending, in
    // registration order otherwise. An operation returning an incomplete OperationExecutionState stays in
    // flight until its tasks are removed. Everything runs on the thread that drives the sequencer (the
    // main thread: the one that last called RunGroups or StartAnyUnblockedOperations), so [RunInMainThread]
    // always holds; tasks removed on other threads are taken up there. With AutoStartNextOperations the sequencer starts
    // follow-up operations and triggers completion by itself; otherwise the owner calls
    // StartAnyUnblockedOperations (each call starts up to MaxSimultaneousOperations minus those in flight)
    // and TriggerCompletion once State is Finished.
    public class LoadSequencer : ILoadSequencer
    {
        public const string LOAD_SEQUENCER_TAG = "LoadSequencer";

        // Idle: no run. Staged: the run has operations not started yet. Deployed: all started, some still
        // in flight. Finished: every operation of the run has ended; stays until the next run or Reset.
        public enum LoaderState { Idle, Staged, Deployed, Finished }

        private enum Status { Idle, Waiting, Running, Done, Failed }

        private sealed class Operation
        {
            public LoadSequencer Owner;
            public object Target;
            public MethodInfo Method;
            public string System, Name, Group;
            public bool MainThread, Concurrent;
            public int Stage;
            public Status Status;
            public readonly List<Operation> WaitsFor = new List<Operation>();
            public string FullName => System + "." + Name;
        }

        private readonly List<Operation> m_operations = new List<Operation>();
        private readonly HashSet<object> m_targets = new HashSet<object>(ReferenceEqualityComparer.Instance);
        private readonly List<LoadSequencer> m_others = new List<LoadSequencer>();
        private readonly List<string> m_runGroups = new List<string>();
        private readonly List<int> m_stagePending = new List<int>();
        private readonly HashSet<string> m_reported = new HashSet<string>();
        private readonly ConcurrentQueue<Action> m_fromOtherThreads = new ConcurrentQueue<Action>();
        private int m_mainThread = Thread.CurrentThread.ManagedThreadId;
        private DependencyMap m_map;
        private Action<string> m_started, m_finished;
        private Action<bool> m_finishCallbacks;
        private LoaderState m_state = LoaderState.Idle;
        private int m_inFlight, m_generation;
        private bool m_failed, m_pumping, m_exclusiveRunning, m_paused, m_triggered;

        public LoadSequencer() { }
        public LoadSequencer(DependencyMap dependencyMap) { m_map = dependencyMap; }

        public LoaderState State { get { DrainOtherThreads(); return m_state; } }
        public bool AutoStartNextOperations { get; set; } = true;
        public int MaxSimultaneousOperations { get; set; } = int.MaxValue;
        public bool OperationsPaused
        {
            get => m_paused;
            set { m_paused = value; if (!value && AutoStartNextOperations && m_state == LoaderState.Staged) Pump(false); }
        }
        public int TotalCount { get; private set; }
        public int CompletedCount { get; private set; }
        public int RemainingCount => TotalCount - CompletedCount;

        public void SetDependencyMap(DependencyMap dependencyMap) => m_map = dependencyMap;

        public void AddOtherLoadSequencer(ILoadSequencer other)
        {
            if (other is LoadSequencer s && s != this && !m_others.Contains(s)) m_others.Add(s);
        }

        public LoadSequencer RegisterOperationStarted(Action<string> callback) { m_started += callback; return this; }
        public LoadSequencer RegisterOperationFinished(Action<string> callback) { m_finished += callback; return this; }
        // Called once with success (no operation threw) when the current run has finished.
        public LoadSequencer RegisterFinishLoadCallback(Action<bool> callback) { m_finishCallbacks += callback; return this; }

        public void RegisterOperations(object target)
        {
            if (target == null || !m_targets.Add(target)) return;
            Type type = target.GetType();
            var chain = new List<Type>();
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType) chain.Insert(0, t);

            // Base classes first, in declaration order; an override takes its base method's place.
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            var order = new List<(Type, int)>();
            var latest = new Dictionary<(Type, int), MethodInfo>();
            foreach (Type t in chain)
                foreach (MethodInfo m in t.GetMethods(flags).OrderBy(m => m.MetadataToken))
                {
                    MethodInfo b = m.GetBaseDefinition();
                    var key = (b.DeclaringType, b.MetadataToken);
                    if (!latest.ContainsKey(key)) order.Add(key);
                    latest[key] = m;
                }

            foreach (var key in order)
            {
                MethodInfo m = latest[key];
                foreach (LoadSequencerAttribute a in m.GetCustomAttributes(typeof(LoadSequencerAttribute), true))
                {
                    if (m.GetParameters().Length > 0 || m.ContainsGenericParameters)
                    {
                        Err($"LoadSequencer: {type.Name}.{m.Name} has parameters and cannot be a [{a.Group}] operation.");
                        continue;
                    }
                    m_operations.Add(new Operation
                    {
                        Owner = this, Target = target, Method = m, System = type.Name, Name = a.Name ?? m.Name,
                        Group = a.Group, Concurrent = a.Concurrent,
                        MainThread = m.IsDefined(typeof(RunInMainThreadAttribute), true),
                    });
                }
            }
        }

        public void UnregisterOperations(object target)
        {
            if (!m_targets.Remove(target)) return;
            foreach (Operation op in m_operations.Where(o => ReferenceEquals(o.Target, target)).ToList())
            {
                if (op.Status == Status.Waiting || op.Status == Status.Running)
                {
                    if (op.Status == Status.Running) { m_inFlight--; if (!op.Concurrent) m_exclusiveRunning = false; }
                    m_stagePending[op.Stage]--;
                    TotalCount--;
                }
                op.Status = Status.Idle;
                m_operations.Remove(op);
            }
            UpdateState();
        }

        // True when every operation of the target in the group has completed successfully.
        public bool HasOperationGroupCompletedForTarget(object target, string group)
        {
            return m_operations.Where(o => ReferenceEquals(o.Target, target) && o.Group == group).All(o => o.Status == Status.Done);
        }

        public void Run(string group) => RunGroups(group);

        // Groups run in the order given. While a run is in progress the new groups are appended to it.
        public void RunGroups(params string[] groups)
        {
            m_mainThread = Thread.CurrentThread.ManagedThreadId;
            DrainOtherThreads();
            if (m_state != LoaderState.Staged && m_state != LoaderState.Deployed)
            {
                m_runGroups.Clear();
                m_stagePending.Clear();
                TotalCount = CompletedCount = 0;
                m_failed = false;
            }
            m_triggered = false;
            var added = new List<Operation>();
            foreach (string g in groups)
            {
                if (g == null || m_runGroups.Contains(g)) continue;
                int stage = m_runGroups.Count;
                m_runGroups.Add(g);
                m_stagePending.Add(0);
                foreach (Operation op in m_operations)
                    if (op.Group == g) { op.Stage = stage; op.Status = Status.Waiting; m_stagePending[stage]++; added.Add(op); }
            }
            TotalCount += added.Count;
            ResolveDependencies(added);
            RedDebug.Log(LOAD_SEQUENCER_TAG, $"Run [{string.Join("], [", groups)}]: {added.Count} operations.");
            m_state = LoaderState.Staged;
            UpdateState();
            if (m_state == LoaderState.Finished) { if (AutoStartNextOperations) TriggerCompletion(); }
            else Pump(!AutoStartNextOperations);
        }

        public void StartAnyUnblockedOperations()
        {
            m_mainThread = Thread.CurrentThread.ManagedThreadId;
            Pump(!AutoStartNextOperations);
        }

        // Calls the finish-load callbacks once, when the run has finished.
        public void TriggerCompletion()
        {
            if (m_state != LoaderState.Finished || m_triggered) return;
            m_triggered = true;
            Action<bool> callbacks = m_finishCallbacks;
            m_finishCallbacks = null;
            RedDebug.Log(LOAD_SEQUENCER_TAG, $"Run [{string.Join("], [", m_runGroups)}] finished: {CompletedCount}/{TotalCount} operations{(m_failed ? ", some failed" : "")}.");
            if (callbacks == null) return;
            foreach (Action<bool> cb in callbacks.GetInvocationList())
                Guard(() => cb(!m_failed), "finish-load callback");
        }

        // Forgets the current run (operations stay registered); results of operations in flight are ignored.
        public void Reset()
        {
            m_generation++;
            foreach (Operation op in m_operations) op.Status = Status.Idle;
            m_runGroups.Clear();
            m_stagePending.Clear();
            m_inFlight = 0;
            m_exclusiveRunning = false;
            TotalCount = CompletedCount = 0;
            m_failed = m_triggered = false;
            m_finishCallbacks = null;
            m_state = LoaderState.Idle;
        }

        private void ResolveDependencies(List<Operation> ops)
        {
            var pool = m_operations.Concat(m_others.SelectMany(o => o.m_operations)).ToList();
            var known = new HashSet<string>(m_targets.Concat(m_others.SelectMany(o => o.m_targets)).Select(t => t.GetType().Name));
            known.UnionWith(pool.Select(o => o.FullName));
            foreach (Operation x in ops)
            {
                x.WaitsFor.Clear();
                bool reverse = x.Group.EndsWith("Stop", StringComparison.Ordinal);
                foreach (Operation y in pool)
                    if (y != x && y.Group == x.Group && (reverse ? Depends(y, x) : Depends(x, y)))
                        x.WaitsFor.Add(y);
                foreach (string dep in DependenciesOf(x))
                    if (!known.Contains(dep) && m_reported.Add(x.System + ">" + dep))
                        Err($"LoadSequencer: {x.FullName} depends on unknown system or operation \"{dep}\"; the dependency is ignored.");
            }

            // Cycles among this run's operations: report and drop the edge that closes the cycle.
            var inRun = new HashSet<Operation>(ops);
            var color = new Dictionary<Operation, int>();
            var path = new List<Operation>();
            void Visit(Operation op)
            {
                color[op] = 1;
                path.Add(op);
                for (int i = 0; i < op.WaitsFor.Count; i++)
                {
                    Operation d = op.WaitsFor[i];
                    if (!inRun.Contains(d)) continue;
                    color.TryGetValue(d, out int c);
                    if (c == 1)
                    {
                        var cycle = path.Skip(path.IndexOf(d)).Select(o => o.FullName).Append(d.FullName);
                        Err($"LoadSequencer: dependency cycle in [{op.Group}]: {string.Join(" -> ", cycle)}; ignoring {op.FullName} -> {d.FullName}.");
                        op.WaitsFor.RemoveAt(i--);
                    }
                    else if (c == 0) Visit(d);
                }
                color[op] = 2;
                path.RemoveAt(path.Count - 1);
            }
            foreach (Operation op in ops) if (!color.ContainsKey(op)) Visit(op);
        }

        private IEnumerable<string> DependenciesOf(Operation a)
        {
            DependencyMap map = a.Owner.m_map;
            if (map == null) yield break;
            if (map.TryGetValue(a.System, out var l1) && l1 != null) foreach (string s in l1) yield return s;
            if (map.TryGetValue(a.FullName, out var l2) && l2 != null) foreach (string s in l2) yield return s;
        }

        private bool Depends(Operation a, Operation b)
        {
            foreach (string d in DependenciesOf(a)) if (d == b.System || d == b.FullName) return true;
            return false;
        }

        private void Pump(bool oneBatch)
        {
            if (Thread.CurrentThread.ManagedThreadId != m_mainThread) return;
            DrainOtherThreads();
            if (m_pumping || m_state == LoaderState.Idle) return;
            m_pumping = true;
            try
            {
                int max = Math.Max(1, MaxSimultaneousOperations);
                int budget = max - m_inFlight;
                Operation op;
                while (!m_paused && (oneBatch ? budget > 0 : m_inFlight < max) && (op = NextStartable()) != null)
                {
                    budget--;
                    Start(op);
                }
            }
            finally { m_pumping = false; }
            UpdateState();
            if (m_state == LoaderState.Finished && AutoStartNextOperations) TriggerCompletion();
        }

        private Operation NextStartable()
        {
            if (m_exclusiveRunning) return null;
            foreach (Operation op in m_operations)
            {
                if (op.Status != Status.Waiting || (!op.Concurrent && m_inFlight > 0)) continue;
                bool blocked = false;
                for (int s = 0; s < op.Stage && !blocked; s++) blocked = m_stagePending[s] > 0;
                foreach (Operation d in op.WaitsFor)
                    if (blocked || d.Status == Status.Waiting || d.Status == Status.Running) { blocked = true; break; }
                if (!blocked) return op;
            }
            return null;
        }

        private void Start(Operation op)
        {
            op.Status = Status.Running;
            m_inFlight++;
            if (!op.Concurrent) m_exclusiveRunning = true;
            int generation = m_generation;
            RedDebug.Log(LOAD_SEQUENCER_TAG, $"Start [{op.Group}] {op.FullName}{(op.MainThread ? " (main thread)" : "")}");
            Guard(() => m_started?.Invoke(op.FullName), "operation-started callback");
            object result;
            try { result = op.Method.Invoke(op.Target, null); }
            catch (Exception e)
            {
                Exception inner = e is TargetInvocationException t && t.InnerException != null ? t.InnerException : e;
                Err($"LoadSequencer: [{op.Group}] {op.FullName} failed: {inner}");
                End(op, generation, false);
                return;
            }
            if (result is OperationExecutionState state)
                state.WhenCompleted(() =>
                {
                    if (Thread.CurrentThread.ManagedThreadId == m_mainThread) End(op, generation, true);
                    else m_fromOtherThreads.Enqueue(() => End(op, generation, true));
                });
            else End(op, generation, true);
        }

        private void End(Operation op, int generation, bool success)
        {
            if (generation != m_generation || op.Status != Status.Running) return;
            op.Status = success ? Status.Done : Status.Failed;
            m_inFlight--;
            if (!op.Concurrent) m_exclusiveRunning = false;
            m_stagePending[op.Stage]--;
            CompletedCount++;
            m_failed |= !success;
            RedDebug.Log(LOAD_SEQUENCER_TAG, $"{(success ? "Finished" : "Failed")} [{op.Group}] {op.FullName} ({CompletedCount}/{TotalCount})");
            Guard(() => m_finished?.Invoke(op.FullName), "operation-finished callback");
            UpdateState();
            foreach (LoadSequencer other in m_others)
                if (other.AutoStartNextOperations && other.m_state == LoaderState.Staged) other.Pump(false);
            if (AutoStartNextOperations) Pump(false);
        }

        private void UpdateState()
        {
            if (m_state == LoaderState.Idle) return;
            int pending = m_stagePending.Sum();
            m_state = pending > m_inFlight ? LoaderState.Staged : m_inFlight > 0 ? LoaderState.Deployed : LoaderState.Finished;
        }

        private void DrainOtherThreads()
        {
            if (Thread.CurrentThread.ManagedThreadId != m_mainThread) return;
            while (m_fromOtherThreads.TryDequeue(out Action a)) a();
        }

        private static void Guard(Action action, string what)
        {
            try { action(); }
            catch (Exception e) { Err($"LoadSequencer: {what} threw: {e}"); }
        }
    }
}
