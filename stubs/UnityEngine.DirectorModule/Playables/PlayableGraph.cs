// Stand-in for UnityEngine.DirectorModule: a graph of playables and outputs, evaluated in PrepareFrame/ProcessFrame passes.
using System;
using System.Collections.Generic;

namespace UnityEngine.Playables
{
    internal sealed class GraphData
    {
        internal string name;
        internal readonly List<PlayableNode> nodes = new List<PlayableNode>();
        internal readonly List<OutputData> outputs = new List<OutputData>();
        internal IExposedPropertyTable resolver;
        internal bool playing, started, destroyed, evaluating;
        internal int frame;

        internal void Start()
        {
            if (started) return;
            started = true;
            foreach (var n in nodes.ToArray()) if (!n.destroyed) n.behaviour?.OnGraphStart(n.AsPlayable);
        }

        internal void PauseAll(PlayState state)
        {
            var info = new FrameData { effectivePlayState = state };
            foreach (var n in nodes.ToArray())
                if (n.notifiedPlay && !n.destroyed) { n.notifiedPlay = false; n.behaviour?.OnBehaviourPause(n.AsPlayable, info); }
        }

        internal void Evaluate(float dt, bool advance, FrameData.EvaluationType type)
        {
            if (destroyed || evaluating) return;
            evaluating = true;
            try
            {
                Start();
                frame++;
                if (advance)
                    foreach (var n in nodes)
                        if (!n.destroyed && !n.timeDriven && n.playState == PlayState.Playing && dt != 0) n.SetTime(n.time + dt * n.speed);
                var roots = new List<PlayableNode>();
                foreach (var o in outputs) if (o.source != null && !roots.Contains(o.source)) roots.Add(o.source);
                foreach (var r in roots) Prepare(r, 1f, 1f, dt, type, default);
                foreach (var o in outputs.ToArray())
                {
                    if (destroyed) break;
                    if (o.source == null || o.source.destroyed) continue;
                    var po = new PlayableOutput(o);
                    var src = o.source;
                    if (src.traversal == PlayableTraversalMode.Passthrough)
                    {
                        if (o.port >= 0 && o.port < src.inputs.Count && src.inputs[o.port] != null)
                            Process(src.inputs[o.port], src.weights[o.port], 1f, dt, type, po, o.userData);
                    }
                    else Process(src, 1f, 1f, dt, type, po, o.userData);
                }
                foreach (var o in outputs.ToArray()) o.Deliver();
            }
            finally { evaluating = false; }
        }

        static FrameData Info(float w, float ew, float dt, FrameData.EvaluationType type, PlayableOutput o) =>
            new FrameData { weight = w, effectiveWeight = ew, deltaTime = dt, evaluationType = type, output = o, effectivePlayState = PlayState.Playing };

        void Prepare(PlayableNode n, float w, float ew, float dt, FrameData.EvaluationType type, PlayableOutput o)
        {
            if (n == null || n.destroyed || n.playState != PlayState.Playing || n.preparedFrame == frame) return;
            n.preparedFrame = frame;
            var info = Info(w, ew, dt, type, o);
            if (!n.notifiedPlay) { n.notifiedPlay = true; n.behaviour?.OnBehaviourPlay(n.AsPlayable, info); }
            n.behaviour?.PrepareFrame(n.AsPlayable, info);
            for (int i = 0; i < n.inputs.Count; i++) Prepare(n.inputs[i], n.weights[i], ew * n.weights[i], dt, type, o);
        }

        void Process(PlayableNode n, float w, float ew, float dt, FrameData.EvaluationType type, PlayableOutput o, object playerData)
        {
            if (n == null || n.destroyed || n.playState != PlayState.Playing) return;
            for (int i = 0; i < n.inputs.Count; i++) Process(n.inputs[i], n.weights[i], ew * n.weights[i], dt, type, o, playerData);
            n.behaviour?.ProcessFrame(n.AsPlayable, Info(w, ew, dt, type, o), playerData);
        }

        internal void Destroy()
        {
            if (destroyed) return;
            PauseAll(PlayState.Paused);
            if (started) { foreach (var n in nodes.ToArray()) n.behaviour?.OnGraphStop(n.AsPlayable); }
            started = false;
            foreach (var n in nodes.ToArray()) { n.behaviour?.OnPlayableDestroy(n.AsPlayable); n.destroyed = true; }
            nodes.Clear();
            foreach (var o in outputs) o.destroyed = true;
            outputs.Clear();
            destroyed = true; playing = false;
        }
    }

    public struct PlayableGraph
    {
        internal readonly GraphData m_Data;
        internal PlayableGraph(GraphData d) { m_Data = d; }
        internal GraphData Data => m_Data != null && !m_Data.destroyed ? m_Data : throw new InvalidOperationException("The PlayableGraph is invalid. It may have been destroyed.");

        /// <summary>
        /// PlayableGraph.Create is public in Unity; here it is internal, so only code in this
        /// assembly, such as the director, can make a graph.
        /// </summary>
        internal static PlayableGraph Create(string name) => new PlayableGraph(new GraphData { name = name });
        public bool IsValid() => m_Data != null && !m_Data.destroyed;
        public void Destroy() { if (IsValid()) m_Data.Destroy(); }
        /// <summary>
        /// Play here only sets the playing flag and sends OnGraphStart, and nothing advances the
        /// graph afterwards unless the director's Tick or an explicit Evaluate runs. In Unity a
        /// playing graph is updated every frame on its own.
        /// </summary>
        public void Play() { var d = Data; d.playing = true; d.Start(); }
        public bool IsPlaying() => IsValid() && m_Data.playing;
        public void Evaluate() => Evaluate(0f);
        public void Evaluate(float deltaTime) => Data.Evaluate(deltaTime, true, FrameData.EvaluationType.Evaluate);
        public IExposedPropertyTable GetResolver() => m_Data?.resolver;

        internal PlayableNode CreateNode(IPlayableBehaviour b, int inputCount)
        {
            var n = new PlayableNode { graph = Data, behaviour = b };
            n.SetInputCount(inputCount);
            m_Data.nodes.Add(n);
            return n;
        }

        public Playable GetRootPlayable(int index)
        {
            if (IsValid()) foreach (var n in m_Data.nodes) if (n.outputs.Count == 0 && index-- == 0) return n.AsPlayable;
            return Playable.Null;
        }

        public bool Connect<U, V>(U source, int sourceOutputPort, V destination, int destinationInputPort) where U : struct, IPlayable where V : struct, IPlayable
        {
            var s = source.GetHandle().node; var d = destination.GetHandle().node;
            if (s == null || d == null || s.destroyed || d.destroyed) return false;
            if (destinationInputPort < 0) return false;
            if (destinationInputPort >= d.inputs.Count) d.SetInputCount(destinationInputPort + 1);
            d.Disconnect(destinationInputPort);
            d.inputs[destinationInputPort] = s;
            s.outputs.Add(d);
            return true;
        }
        internal OutputData AddOutput(string name, Type type)
        {
            var o = new OutputData { name = name, type = type, graph = Data };
            m_Data.outputs.Add(o);
            return o;
        }
        public int GetOutputCount() => IsValid() ? m_Data.outputs.Count : 0;
        public PlayableOutput GetOutput(int index) => IsValid() && index >= 0 && index < m_Data.outputs.Count ? new PlayableOutput(m_Data.outputs[index]) : PlayableOutput.Null;
        public int GetOutputCountByType<T>() where T : struct, IPlayableOutput
        {
            int c = 0;
            if (IsValid()) foreach (var o in m_Data.outputs) if (o.type == typeof(T)) c++;
            return c;
        }
        public PlayableOutput GetOutputByType<T>(int index) where T : struct, IPlayableOutput
        {
            if (IsValid()) foreach (var o in m_Data.outputs) if (o.type == typeof(T) && index-- == 0) return new PlayableOutput(o);
            return PlayableOutput.Null;
        }
        public void DestroyOutput<U>(U output) where U : struct, IPlayableOutput
        {
            var o = output.GetHandle().data;
            if (o == null || !IsValid()) return;
            o.destroyed = true;
            m_Data.outputs.Remove(o);
        }
    }
}
