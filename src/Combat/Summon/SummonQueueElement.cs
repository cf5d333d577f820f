/*
 * Plain record describing one pending summon: an actor class id, a location type and whether the
 * entry is dropped after processing.
 */
using Assets.Code.Actor;

namespace Assets.Code.Combat.Summon
{
    public class SummonQueueElement
    {
        public readonly string m_ActorClassId;
        /// <summary>
        /// The parameterless constructor leaves the location at COUNT and the class id null.
        /// </summary>
        public readonly SummonLocationType m_LocationType = SummonLocationType.COUNT;
        public readonly bool m_RemoveAfterProcess;

        public SummonQueueElement()
        {

        }

        public SummonQueueElement(string actorClassId, SummonLocationType locationType, bool removeAfterProcess)
        {
            m_ActorClassId = actorClassId;
            m_LocationType = locationType;
            m_RemoveAfterProcess = removeAfterProcess;
        }
    }
}
