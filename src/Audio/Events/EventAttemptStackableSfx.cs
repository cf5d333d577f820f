/*
 * Builds a stackable SFX request from an FMOD event reference, a transform and an optional
 * positive or negative flag, and passes it to EventManager.TriggerEvent. The private constructor
 * leaves the static trigger methods as the only way to create one.
 */
using Assets.Code.Audio.Sfx;
using Assets.Code.Events;
using FMODUnity;
using UnityEngine;

namespace Assets.Code.Audio.Events
{
    public class EventAttemptStackableSfx : EventBase
    {
        public readonly StackableSfxType m_type;
        public readonly EventReference m_eventRef;
        public readonly Transform m_transform;
        public readonly bool? m_isPositive;

        private EventAttemptStackableSfx(EventReference eventRef, Transform transform, bool? isPositive)
        {
            m_eventRef = eventRef;
            m_transform = transform;
            m_isPositive = isPositive;

            // A non-null flag marks the event POSITIVE_NEGATIVE; null marks it GENERAL.
            if (m_isPositive != null)
                m_type = StackableSfxType.POSITIVE_NEGATIVE;
            else
                m_type = StackableSfxType.GENERAL;
        }

        public static void TriggerGeneral(EventReference eventRef, Transform transform)
        {
            TriggerAttemptStackableSfx(eventRef, transform, null);
        }

        public static void TriggerPositiveNegative(EventReference eventRef, Transform transform,
            bool isPositive, bool isNegative)
        {
            // isPositive wins when both flags are true. With neither set, the flag stays null and
            // the event becomes GENERAL even though this method was used.
            bool? isStackableSfxPositive = null;

            if (isPositive)
                isStackableSfxPositive = true;
            else if (isNegative)
                isStackableSfxPositive = false;

            TriggerAttemptStackableSfx(eventRef, transform, isStackableSfxPositive);
        }

        public static void TriggerAttemptStackableSfx(EventReference eventRef, Transform transform,
            bool? isStackableSfxPositive)
        {
            var evt = new EventAttemptStackableSfx(eventRef, transform, isStackableSfxPositive);
            EventManager.TriggerEvent(evt);
        }
    }
}
