// Stand-in for Unity.Timeline: markers on tracks, the signals they emit and the receivers on the bound object that react to them.
using System;
using System.Collections.Generic;
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
    public interface IMarker
    {
        double time { get; set; }
        TrackAsset parent { get; }
        void Initialize(TrackAsset parent);
    }

    [Serializable]
    public abstract class Marker : ScriptableObject, IMarker
    {
        [SerializeField] double m_Time;
        TrackAsset m_Parent;
        public double time { get => m_Time; set => m_Time = Math.Max(0, value); }
        public TrackAsset parent => m_Parent;
        public virtual void OnInitialize(TrackAsset aPent) { }
        void IMarker.Initialize(TrackAsset parent)
        {
            if (m_Parent != null) return;
            m_Parent = parent;
            OnInitialize(parent);
        }
    }

    [Serializable]
    public class SignalAsset : ScriptableObject { }

    [Serializable]
    public class SignalEmitter : Marker, INotification, INotificationOptionProvider
    {
        [SerializeField] bool m_Retroactive, m_EmitOnce;
        [SerializeField] SignalAsset m_Asset;
        public bool retroactive { get => m_Retroactive; set => m_Retroactive = value; }
        public bool emitOnce { get => m_EmitOnce; set => m_EmitOnce = value; }
        public SignalAsset asset { get => m_Asset; set => m_Asset = value; }
        PropertyName INotification.id => m_Asset != null ? new PropertyName(m_Asset.name) : new PropertyName(string.Empty);
        NotificationFlags INotificationOptionProvider.flags =>
            (m_Retroactive ? NotificationFlags.Retroactive : 0) | (m_EmitOnce ? NotificationFlags.TriggerOnce : 0);
    }
}

namespace UnityEngine.Timeline
{
    // A signal's receiver on the bound object: the reaction set for the signal's asset is invoked when the signal fires.
    public class SignalReceiver : MonoBehaviour, INotificationReceiver
    {
        [SerializeField] List<SignalAsset> m_Signals = new List<SignalAsset>();
        [SerializeField] List<Events.UnityEvent> m_Reactions = new List<Events.UnityEvent>();

        public void AddReaction(SignalAsset asset, Events.UnityEvent reaction)
        {
            // There is no check for a null asset or one already listed, unlike Timeline, which
            // throws in both cases. A duplicate added here never gets its reaction run, since
            // OnNotify invokes only the first match.
            m_Signals.Add(asset);
            m_Reactions.Add(reaction);
        }

        public void OnNotify(Playable origin, INotification notification, object context)
        {
            if (notification is SignalEmitter emitter && emitter.asset != null)
            {
                int index = m_Signals.IndexOf(emitter.asset);
                if (index >= 0) m_Reactions[index]?.Invoke();
            }
        }
    }
}
