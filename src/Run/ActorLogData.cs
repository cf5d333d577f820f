/*
 * Captures an actor's name, data id and guid into read-only values. Create reads them once from an
 * ActorInstance, so the record keeps those values even if the actor's properties later change.
 */
using Assets.Code.Actor;

namespace Assets.Code.Run
{
    public class ActorLogData
    {
        private string m_ActorName;
        private string m_ActorDataClassId;
        private uint m_ActorGuid;

        /// <summary>
        /// Leaves every field at its default: null name, null data class id and guid 0.
        /// </summary>
        public ActorLogData()
        {
        }

        public ActorLogData(string actorName, string actorDataClassId, uint actorGuid) : this()
        {
            m_ActorName = actorName;
            m_ActorDataClassId = actorDataClassId;
            m_ActorGuid = actorGuid;
        }

        /// <summary>
        /// A null actor throws NullReferenceException.
        /// </summary>
        public static ActorLogData Create(ActorInstance actor)
        {
            return new ActorLogData(actor.ActorName, actor.ActorDataId, actor.ActorGuid);
        }

        public string ActorName => m_ActorName;
        public string ActorDataClassId => m_ActorDataClassId;
        public uint ActorGuid => m_ActorGuid;
    }
}
