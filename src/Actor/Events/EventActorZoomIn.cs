/*
 * Event adding or removing a combat actor for a zoom-in of a given type. It exposes get-only
 * properties set once in the constructor, rather than readonly fields, and it is raised only
 * through Trigger.
 */
using Assets.Code.Combat;
using Assets.Code.Events;
using UnityEngine;

namespace Assets.Code.Actor.Events
{
    public class EventActorZoomIn : EventBase
    {
        public CombatActorBhv Actor { get; }
        public bool IsAdd { get; }
        public CombatActorBhv.ZoomInType zoomInType { get; }

        private EventActorZoomIn(CombatActorBhv actorBhv, bool isAdd, CombatActorBhv.ZoomInType zoomInType)
        {
            Actor = actorBhv;
            IsAdd = isAdd;
            // The this. qualifier is required because the parameter has the same name as the
            // property.
            this.zoomInType = zoomInType;
        }

        public static void Trigger(CombatActorBhv actorBhv, bool isAdd, CombatActorBhv.ZoomInType zoomInType)
        {
            EventManager.TriggerEvent(new EventActorZoomIn(actorBhv, isAdd, zoomInType));
        }
    }
}
