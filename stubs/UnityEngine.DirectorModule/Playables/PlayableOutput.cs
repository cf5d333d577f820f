// Stand-in for UnityEngine.DirectorModule: graph outputs, their targets and the notification receivers they deliver to.
using System;
using System.Collections.Generic;

namespace UnityEngine.Playables
{
    internal sealed class OutputData
    {
        internal string name;
        internal Type type;
        internal GraphData graph;
        internal PlayableNode source;
        internal int port;
        internal Object userData, referenceObject;
        internal bool bindsOwner, destroyed;
        internal readonly List<INotificationReceiver> receivers = new List<INotificationReceiver>();
        readonly List<(Playable, INotification, object)> pending = new List<(Playable, INotification, object)>();

        internal void Push(Playable origin, INotification n, object context)
        {
            pending.Add((origin, n, context));
            if (graph == null || !graph.evaluating) Deliver();
        }

        internal void Deliver()
        {
            while (pending.Count > 0)
            {
                var (o, n, c) = pending[0];
                pending.RemoveAt(0);
                foreach (var r in receivers.ToArray())
                {
                    if (r is Object u && u == null) continue;
                    r.OnNotify(o, n, c);
                }
            }
        }
    }

    public struct PlayableOutputHandle : IEquatable<PlayableOutputHandle>
    {
        internal readonly OutputData data;
        internal PlayableOutputHandle(OutputData d) { data = d; }
        public bool Equals(PlayableOutputHandle other) => data == other.data;
        public override bool Equals(object obj) => obj is PlayableOutputHandle h && Equals(h);
        public override int GetHashCode() => data?.GetHashCode() ?? 0;
        public static bool operator ==(PlayableOutputHandle a, PlayableOutputHandle b) => a.data == b.data;
        public static bool operator !=(PlayableOutputHandle a, PlayableOutputHandle b) => a.data != b.data;
    }

    public interface IPlayableOutput { PlayableOutputHandle GetHandle(); }

    public struct PlayableOutput : IPlayableOutput, IEquatable<PlayableOutput>
    {
        readonly PlayableOutputHandle m_Handle;
        internal PlayableOutput(OutputData d) { m_Handle = new PlayableOutputHandle(d); }
        public static PlayableOutput Null => default;
        public PlayableOutputHandle GetHandle() => m_Handle;
        public bool IsOutputNull() => m_Handle.data == null;
        public bool Equals(PlayableOutput other) => m_Handle == other.m_Handle;
        public override bool Equals(object obj) => obj is PlayableOutput p && Equals(p);
        public override int GetHashCode() => m_Handle.GetHashCode();
    }

    public struct ScriptPlayableOutput : IPlayableOutput
    {
        readonly PlayableOutputHandle m_Handle;
        internal ScriptPlayableOutput(OutputData d) { m_Handle = new PlayableOutputHandle(d); }
        public PlayableOutputHandle GetHandle() => m_Handle;
        public static ScriptPlayableOutput Create(PlayableGraph graph, string name) => new ScriptPlayableOutput(graph.AddOutput(name, typeof(ScriptPlayableOutput)));
    }

    public static class PlayableOutputExtensions
    {
        static OutputData D<U>(U o) where U : struct, IPlayableOutput => o.GetHandle().data ?? throw new InvalidOperationException("This output is not valid.");

        public static Object GetReferenceObject<U>(this U output) where U : struct, IPlayableOutput => D(output).referenceObject;
        /// <summary>
        /// These are internal here, while Unity's SetReferenceObject, SetSourcePlayable and
        /// PushNotification are public extension methods. So in this stub only this assembly can
        /// set an output's reference object or source, or push notifications to its receivers.
        /// </summary>
        internal static void SetReferenceObject<U>(this U output, Object value) where U : struct, IPlayableOutput => D(output).referenceObject = value;
        internal static void SetSourcePlayable<U, V>(this U output, V value, int port = 0) where U : struct, IPlayableOutput where V : struct, IPlayable
        {
            var d = D(output); d.source = value.GetHandle().node; d.port = port;
        }
        internal static void PushNotification<U>(this U output, Playable origin, INotification notification, object context = null) where U : struct, IPlayableOutput => D(output).Push(origin, notification, context);
        public static INotificationReceiver[] GetNotificationReceivers<U>(this U output) where U : struct, IPlayableOutput => D(output).receivers.ToArray();
        public static void RemoveNotificationReceiver<U>(this U output, INotificationReceiver receiver) where U : struct, IPlayableOutput => D(output).receivers.Remove(receiver);
    }
}
