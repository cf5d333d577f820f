/*
 * Carries a new width and height through EventManager, and the private constructor means only
 * Trigger creates instances, dispatching each one immediately.
 */
using Assets.Code.Events;
using UnityEngine;

namespace Assets.Code.Rendering {
    public class EventResolutionChanged : EventBase {
        public readonly int m_newResolutionWidth;
        public readonly int m_newResolutionHeight;

        private EventResolutionChanged(int width, int height) {
            m_newResolutionWidth = width;
            m_newResolutionHeight = height;
        }

        public static void Trigger(int width, int height) {
            EventManager.TriggerEvent(new EventResolutionChanged(width, height));
        }
    }
}
