// Stand-in for UnityEngine.DirectorModule: playables (nodes of a graph) with inputs, weights, time, speed and play state.
using System;
using System.Collections.Generic;

namespace UnityEngine.Playables
{
    public enum PlayState { Paused, Playing }
    internal enum PlayableTraversalMode { Mix, Passthrough }

    internal sealed class PlayableNode
    {
        internal GraphData graph;
        internal IPlayableBehaviour behaviour;
        internal readonly List<PlayableNode> inputs = new List<PlayableNode>();
        internal readonly List<float> weights = new List<float>();
        internal readonly List<PlayableNode> outputs = new List<PlayableNode>();
        internal double time, previousTime, duration = double.MaxValue, speed = 1;
        internal bool propagateSetTime, destroyed, notifiedPlay, timeDriven;
        /// <summary>
        /// Nothing in this stub ever changes playState, so every node stays Playing. In Unity, the
        /// Pause and Play extensions on a playable set this state, and this stub offers neither.
        /// </summary>
        internal PlayState playState = PlayState.Playing;
        internal PlayableTraversalMode traversal;
        internal int preparedFrame = -1;
        internal Playable AsPlayable => new Playable(new PlayableHandle(this));

        internal void SetTime(double t)
        {
            previousTime = time; time = t;
            if (propagateSetTime) foreach (var i in inputs) i?.SetTime(t);
        }

        internal void SetInputCount(int n)
        {
            while (inputs.Count > n) { Disconnect(inputs.Count - 1); inputs.RemoveAt(inputs.Count - 1); weights.RemoveAt(weights.Count - 1); }
            while (inputs.Count < n) { inputs.Add(null); weights.Add(0f); }
        }

        internal void Disconnect(int port)
        {
            if (port < 0 || port >= inputs.Count || inputs[port] == null) return;
            inputs[port].outputs.Remove(this);
            inputs[port] = null;
        }

        internal void Pause(FrameData info)
        {
            if (!notifiedPlay) return;
            notifiedPlay = false;
            behaviour?.OnBehaviourPause(AsPlayable, info);
            foreach (var i in inputs) i?.Pause(info);
        }
    }

    public struct PlayableHandle : IEquatable<PlayableHandle>
    {
        internal readonly PlayableNode node;
        internal PlayableHandle(PlayableNode n) { node = n; }
        public bool IsValid() => node != null && !node.destroyed;
        public bool Equals(PlayableHandle other) => node == other.node;
        public override bool Equals(object obj) => obj is PlayableHandle h && Equals(h);
        public override int GetHashCode() => node?.GetHashCode() ?? 0;
        public static bool operator ==(PlayableHandle a, PlayableHandle b) => a.node == b.node;
        public static bool operator !=(PlayableHandle a, PlayableHandle b) => a.node != b.node;
    }

    public interface IPlayable { PlayableHandle GetHandle(); }

    public struct Playable : IPlayable, IEquatable<Playable>
    {
        readonly PlayableHandle m_Handle;
        internal Playable(PlayableHandle h) { m_Handle = h; }
        public static Playable Null => default;
        public PlayableHandle GetHandle() => m_Handle;
        public static Playable Create(PlayableGraph graph, int inputCount = 0) => new Playable(new PlayableHandle(graph.CreateNode(null, inputCount)));
        public bool Equals(Playable other) => m_Handle == other.m_Handle;
        public override bool Equals(object obj) => obj is Playable p && Equals(p);
        public override int GetHashCode() => m_Handle.GetHashCode();
    }

    public struct ScriptPlayable<T> : IPlayable, IEquatable<ScriptPlayable<T>> where T : class, IPlayableBehaviour, new()
    {
        readonly PlayableHandle m_Handle;
        internal ScriptPlayable(PlayableHandle h) { m_Handle = h; }
        public static ScriptPlayable<T> Null => default;
        public PlayableHandle GetHandle() => m_Handle;

        public static ScriptPlayable<T> Create(PlayableGraph graph, int inputCount = 0) => Create(graph, null, inputCount);
        public static ScriptPlayable<T> Create(PlayableGraph graph, T template, int inputCount = 0)
        {
            T b = template == null ? new T() : template is ICloneable c ? (T)c.Clone() : template;
            var node = graph.CreateNode(b, inputCount);
            var p = new ScriptPlayable<T>(new PlayableHandle(node));
            b.OnPlayableCreate(node.AsPlayable);
            return p;
        }

        public T GetBehaviour() => m_Handle.node?.behaviour as T;

        public static implicit operator Playable(ScriptPlayable<T> p) => new Playable(p.m_Handle);
        public static explicit operator ScriptPlayable<T>(Playable p)
        {
            var n = p.GetHandle().node;
            if (n != null && !(n.behaviour is T)) throw new InvalidCastException($"Can't cast a playable of type {n.behaviour?.GetType().Name ?? "Playable"} to ScriptPlayable<{typeof(T).Name}>");
            return new ScriptPlayable<T>(p.GetHandle());
        }
        public bool Equals(ScriptPlayable<T> other) => m_Handle == other.m_Handle;
        public override bool Equals(object obj) => obj is ScriptPlayable<T> p && Equals(p);
        public override int GetHashCode() => m_Handle.GetHashCode();
    }

    public static class PlayableExtensions
    {
        static PlayableNode N<U>(U p) where U : struct, IPlayable
        {
            var n = p.GetHandle().node;
            if (n == null || n.destroyed) throw new InvalidOperationException("This playable is not valid.");
            return n;
        }

        public static bool IsNull<U>(this U playable) where U : struct, IPlayable => playable.GetHandle().node == null;
        public static bool IsValid<U>(this U playable) where U : struct, IPlayable => playable.GetHandle().IsValid();
        public static double GetTime<U>(this U playable) where U : struct, IPlayable => N(playable).time;
        public static void SetTime<U>(this U playable, double value) where U : struct, IPlayable => N(playable).SetTime(value);
        public static double GetDuration<U>(this U playable) where U : struct, IPlayable => N(playable).duration;
        public static void SetSpeed<U>(this U playable, double value) where U : struct, IPlayable => N(playable).speed = value;
        /// <summary>
        /// N throws for a null or destroyed playable and otherwise returns a node, so IsDone is
        /// never true here. In Unity it reports a done flag that SetDone can set.
        /// </summary>
        public static bool IsDone<U>(this U playable) where U : struct, IPlayable => N(playable) == null;
        public static void SetPropagateSetTime<U>(this U playable, bool value) where U : struct, IPlayable => N(playable).propagateSetTime = value;
        public static int GetInputCount<U>(this U playable) where U : struct, IPlayable => N(playable).inputs.Count;
        public static void SetInputCount<U>(this U playable, int value) where U : struct, IPlayable => N(playable).SetInputCount(value);
        public static Playable GetInput<U>(this U playable, int inputPort) where U : struct, IPlayable
        {
            var n = N(playable);
            return inputPort >= 0 && inputPort < n.inputs.Count && n.inputs[inputPort] != null ? n.inputs[inputPort].AsPlayable : Playable.Null;
        }
        public static float GetInputWeight<U>(this U playable, int inputIndex) where U : struct, IPlayable
        {
            var n = N(playable);
            return inputIndex >= 0 && inputIndex < n.weights.Count ? n.weights[inputIndex] : 0f;
        }
        public static void SetInputWeight<U>(this U playable, int inputIndex, float weight) where U : struct, IPlayable
        {
            var n = N(playable);
            if (inputIndex >= 0 && inputIndex < n.weights.Count) n.weights[inputIndex] = weight;
        }
        public static void SetInputWeight<U, V>(this U playable, V input, float weight) where U : struct, IPlayable where V : struct, IPlayable
        {
            var n = N(playable);
            int i = n.inputs.IndexOf(input.GetHandle().node);
            if (i >= 0) n.weights[i] = weight;
        }

        // Used by the timeline and camera stand-ins.
        internal static double GetPreviousTime<U>(this U playable) where U : struct, IPlayable => N(playable).previousTime;
        /// <summary>
        /// GetPreviousTime, SetDuration, GetPlayState, SetTraversalMode and AddInput are public in
        /// Unity. Here they are internal, so code outside this assembly cannot call them.
        /// </summary>
        internal static void SetDuration<U>(this U playable, double value) where U : struct, IPlayable => N(playable).duration = value;
        internal static PlayState GetPlayState<U>(this U playable) where U : struct, IPlayable => N(playable).playState;
        internal static void SetTraversalMode<U>(this U playable, PlayableTraversalMode mode) where U : struct, IPlayable => N(playable).traversal = mode;
        internal static int AddInput<U, V>(this U playable, V source, float weight) where U : struct, IPlayable where V : struct, IPlayable
        {
            var n = N(playable);
            int i = n.inputs.Count;
            new PlayableGraph(n.graph).Connect(source, 0, playable, i);
            n.weights[i] = weight;
            return i;
        }
    }
}
