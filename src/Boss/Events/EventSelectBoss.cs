/*
 * Carries a chosen BossDefinition through the EventManager, and Trigger builds and dispatches the
 * event in a single call.
 */
using Assets.Code.Events;
using UnityEngine;
using Assets.Code.Combat;

namespace Assets.Code.Boss.Events
{
    public class EventSelectBoss : EventBase
    {
        public readonly BossDefinition m_BossDefinition;

        public EventSelectBoss(BossDefinition bossDefinition)
        {
            m_BossDefinition = bossDefinition;
        }

        public static void Trigger(BossDefinition bossDefinition)
        {
            EventManager.TriggerEvent(new EventSelectBoss(bossDefinition));
        }
    }
}
