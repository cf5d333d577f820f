// Stand-in for Unity.Timeline: markers on tracks and the signals they emit to receivers on the bound object.
using System;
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
