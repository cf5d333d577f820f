/*
 * Reports whether a biome title is being displayed. Each Trigger call builds a new event holding
 * that flag in a read-only field and hands it to EventManager.
 */
using Assets.Code.Events;
using UnityEngine;

namespace Assets.Code.Map.Events
{
    public class EventBiomeTitleStateChanged : EventBase
    {
        public readonly bool m_isDisplaying;

        private EventBiomeTitleStateChanged(bool isDisplaying)
        {
            m_isDisplaying = isDisplaying;
        }

        public static void Trigger(bool isDisplaying)
        {
            EventManager.TriggerEvent(new EventBiomeTitleStateChanged(isDisplaying));
        }
    }
}
