/*
 * Event describing one actor's death: the guids of the killing actors, the dying actor's guid,
 * data id and team index, how it died, the source type and ids, the damage of the killing blow,
 * and a death-class validity flag. Trigger is the only way to build it and takes every value with
 * no defaults. It passes the event to EventManager.TriggerEvent, and all fields stay readonly from
 * then on.
 */
using System.Collections.Generic;
using Assets.Code.Events;
using Assets.Code.Source;

namespace Assets.Code.Actor.Events
{
    public class EventActorDeath : EventBase
    {
        /// <summary>
        /// The constructor assigns the caller's list reference without copying it. If the caller's
        /// underlying collection is mutable and changes after Trigger, listeners see the change.
        /// IReadOnlyList only blocks writes made through this field.
        /// </summary>
        public readonly IReadOnlyList<uint> m_KillingActorGuids;
        public readonly uint m_DyingActorGuid;
        public readonly string m_DyingActorDataId;
        public readonly DeathType m_DeathType;
        public readonly SourceType m_SourceType;
        /// <summary>
        /// Stored by reference in the same way as m_KillingActorGuids, so the same caveat about
        /// later changes to the caller's collection applies.
        /// </summary>
        public readonly IReadOnlyList<string> m_SourceIds;
        public readonly float m_KillDamage;
        public readonly bool m_IsDeathClassValid;
        public readonly int m_DyingActorTeamIndex;
        
        private EventActorDeath(
            IReadOnlyList<uint> killingActorGuids,
            uint dyingActorGuid,
            string dyingActorDataId,
            DeathType deathType,
            SourceType sourceType,
            IReadOnlyList<string> sourceIds,
            float killDamage,
            bool isDeathClassValid,
            int dyingActorTeamIndex)
        {
            m_KillingActorGuids = killingActorGuids;
            m_DyingActorGuid = dyingActorGuid;
            m_DyingActorDataId = dyingActorDataId;
            m_DeathType = deathType;
            m_SourceType = sourceType;
            m_SourceIds = sourceIds;
            m_KillDamage = killDamage;
            m_IsDeathClassValid = isDeathClassValid;
            m_DyingActorTeamIndex = dyingActorTeamIndex;
        }

        public static void Trigger(
            IReadOnlyList<uint> killingActorGuids,
            uint dyingActorGuid,
            string dyingActorDataId,
            DeathType deathType,
            SourceType sourceType,
            IReadOnlyList<string> sourceIds,
            float killDamage,
            bool isDeathClassValid,
            int dyingActorTeamIndex)
        {
            EventManager.TriggerEvent(new EventActorDeath(
                killingActorGuids, 
                dyingActorGuid, 
                dyingActorDataId, 
                deathType,
                sourceType,
                sourceIds, 
                killDamage, 
                isDeathClassValid,
                dyingActorTeamIndex));
        }
    }
}
