/*
 * Carries a new full-screen mode through EventManager, and only Trigger creates and dispatches an
 * instance, because the constructor is private.
 */
using Assets.Code.Events;
using UnityEngine;

namespace Assets.Code.Rendering
{

    public class EventWindowModeChanged : EventBase
    {
        public readonly FullScreenMode m_NewMode;

        private EventWindowModeChanged(FullScreenMode newMode)
        {
            m_NewMode = newMode;
        }

        public static void Trigger(FullScreenMode newMode) 
        {
            EventManager.TriggerEvent(new EventWindowModeChanged(newMode));
        }
    }
}
