/*
 * Base class for Timeline signal markers whose subclasses do their work in Execute. It builds the
 * notification flags from the inherited emitOnce and retroactive settings plus the overridable
 * EmitInEditor. It logs only when a subclass overrides Verbose to true.
 */
using UnityEngine.Serialization;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using UnityEngine;

namespace Assets.Code
{
    public abstract class XMarker : SignalEmitter, INotification, INotificationOptionProvider
    {
        public abstract void Execute();
        protected virtual void Log(string msg, params object[] args)
        {
            if (Verbose)
                Debug.LogFormat(msg, args);
        }

        // Flag to prevent error on clicking on signal when Timeline animation isn't playing (E.G. inside cutscenes)
        public virtual bool Ready { get => true; }
        
        public virtual bool Verbose { get => false; }
        protected virtual bool EmitInEditor { get => true; }

        /// <summary>
        /// Each enabled option adds its flag bit, e.g. emitOnce plus EmitInEditor gives TriggerOnce
        /// | TriggerInEditMode.
        /// </summary>
        NotificationFlags INotificationOptionProvider.flags =>
            (emitOnce ? NotificationFlags.TriggerOnce : default) |
            (EmitInEditor ? NotificationFlags.TriggerInEditMode : default) |
            (retroactive ? NotificationFlags.Retroactive : default);
    }
}
