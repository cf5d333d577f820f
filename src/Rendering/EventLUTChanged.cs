/*
 * Carries a new LUT texture through EventManager, and the private constructor means only Trigger
 * creates instances, dispatching each one at once.
 */
using Assets.Code.Events;
using UnityEngine;

namespace Assets.Code.Rendering {
    public class EventLUTChanged : EventBase {
        public readonly Texture2D m_newLUTTexture;

        private EventLUTChanged(Texture2D LUTTexture) {
            m_newLUTTexture = LUTTexture;
        }

        public static void Trigger(Texture2D LUTTexture) {
            EventManager.TriggerEvent(new EventLUTChanged(LUTTexture));
        }
    }
}
