/*
 * Event asking for an actor at a team index and position. The actor is either a new one from a
 * class id or an existing one identified by guid, and the two Trigger overloads fill in exactly
 * one of those. Flags cover locked-position recording, spawn animation and summon waves.
 * ReuseExistingActor tells listeners which case they received. m_CreatedActorGuid is the only
 * writable field, and nothing in this class sets it, so it stays 0 unless code holding the event
 * assigns it.
 */
using Assets.Code.Combat.Summon;
using Assets.Code.Events;

namespace Assets.Code.Actor.Events
{
    public class EventCreateActor : EventBase
    {
        public readonly int m_TeamIndex;
        public readonly int m_TeamPosition;
        public readonly uint m_ExistingActorGuid;
        public readonly string m_NewActorClassId;
        public readonly bool m_RecordAndApplyLockedTeamPositionInfos;
        public readonly bool m_StartSpawnAnimation;
        public readonly bool m_IsSummonWave;
        /// <summary>
        /// Not readonly and never assigned here. Code that holds the event can write a value into
        /// it, and until then it reads 0.
        /// </summary>
        public uint m_CreatedActorGuid;
        
        private EventCreateActor(
            int teamIndex, 
            int teamPosition,
            uint existingActorGuid,
            string newActorClassId,
            bool recordAndApplyLockedTeamPositionInfos,
            bool startSpawnAnimation,
            bool isSummonWave)
        {
            m_TeamIndex = teamIndex;
            m_TeamPosition = teamPosition;
            m_ExistingActorGuid = existingActorGuid;
            m_NewActorClassId = newActorClassId;
            m_RecordAndApplyLockedTeamPositionInfos = recordAndApplyLockedTeamPositionInfos;
            m_StartSpawnAnimation = startSpawnAnimation;
            m_IsSummonWave = isSummonWave;
        }

        //Trigger Functions: It's recommended that code triggers events via calling the TriggerX static functions instead
        //of exposing constructors because this helps avoid typos and gives the developer easy to understand parameter names
        //to better know what the eventual message is being constructed with.
        public static void Trigger(
            int teamIndex, 
            int teamPosition,
            string newActorClassId, 
            bool recordAndApplyLockedTeamPositionInfos, 
            bool startSpawnAnimation,
            bool isSummonWave = false)
        {
            // Passes 0 as the existing guid, so ReuseExistingActor is false for events from this
            // overload, and m_NewActorClassId holds the given id.
            EventManager.TriggerEvent(new EventCreateActor(
                teamIndex, 
                teamPosition, 
                0,
                newActorClassId, 
                recordAndApplyLockedTeamPositionInfos, 
                startSpawnAnimation,
                isSummonWave));
        }
        
        /// <summary>
        /// This overload is chosen when the third argument is a uint guid instead of a class-id
        /// string. Unlike the other overload, isSummonWave has no default here.
        /// </summary>
        public static void Trigger(
            int teamIndex, 
            int teamPosition, 
            uint existingActorGuid,
            bool recordAndApplyLockedTeamPositionInfos, 
            bool startSpawnAnimation,
            bool isSummonWave)
        {
            // The class id is null in this case, so listeners must identify the actor from
            // m_ExistingActorGuid.
            EventManager.TriggerEvent(new EventCreateActor(
                teamIndex, 
                teamPosition, 
                existingActorGuid,
                null, 
                recordAndApplyLockedTeamPositionInfos, 
                startSpawnAnimation,
                isSummonWave));
        }

        /// <summary>
        /// True for any nonzero guid. For example, guid 12 gives true, while the class-id
        /// overload's 0 gives false.
        /// </summary>
        public bool ReuseExistingActor => m_ExistingActorGuid > 0;
    }
}
