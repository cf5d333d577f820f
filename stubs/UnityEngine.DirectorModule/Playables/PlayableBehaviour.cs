// Stand-in for UnityEngine.DirectorModule: the callbacks a graph makes on its script playables, and notifications.
using System;
using System.Collections.Generic;

namespace UnityEngine.Playables
{
    public interface IPlayableBehaviour
    {
        void OnGraphStart(Playable playable);
        void OnGraphStop(Playable playable);
        void OnPlayableCreate(Playable playable);
        void OnPlayableDestroy(Playable playable);
        void OnBehaviourPlay(Playable playable, FrameData info);
        void OnBehaviourPause(Playable playable, FrameData info);
        void PrepareFrame(Playable playable, FrameData info);
        void ProcessFrame(Playable playable, FrameData info, object playerData);
    }

    [Serializable]
    public abstract class PlayableBehaviour : IPlayableBehaviour, ICloneable
    {
        public virtual void OnGraphStart(Playable playable) { }
        public virtual void OnGraphStop(Playable playable) { }
        public virtual void OnPlayableCreate(Playable playable) { }
        public virtual void OnPlayableDestroy(Playable playable) { }
        public virtual void OnBehaviourPlay(Playable playable, FrameData info) { }
        public virtual void OnBehaviourPause(Playable playable, FrameData info) { }
        public virtual void PrepareFrame(Playable playable, FrameData info) { }
        public virtual void ProcessFrame(Playable playable, FrameData info, object playerData) { }
        public virtual object Clone() => MemberwiseClone();
    }

    public struct FrameData
    {
        public enum EvaluationType { Evaluate, Playback }
        public float deltaTime { get; internal set; }
        public float weight { get; internal set; }
        public float effectiveWeight { get; internal set; }
        public EvaluationType evaluationType { get; internal set; }
        public bool timeHeld { get; internal set; }
        public PlayableOutput output { get; internal set; }
        public PlayState effectivePlayState { get; internal set; }
    }

    public interface INotification { PropertyName id { get; } }
    public interface INotificationReceiver { void OnNotify(Playable origin, INotification notification, object context); }

    [Flags]
    public enum NotificationFlags { TriggerInEditMode = 1, Retroactive = 2, TriggerOnce = 4 }
    public interface INotificationOptionProvider { NotificationFlags flags { get; } }

    public class Notification : INotification
    {
        /// <summary>
        /// The id is never set, because this stub has no constructor taking a name, so every
        /// Notification carries the default PropertyName. Unity's Notification(string name) sets
        /// the id from that name.
        /// </summary>
        readonly PropertyName m_Id;
        public PropertyName id => m_Id;
    }
}
