/*
 * Keeps a running tally for one action type and optional subtype, keyed by an id built from the
 * two. GetIsMatchingTypes decides whether a query hits this tally; Increment and Reset change the
 * count.
 */
using Assets.Code.Utils;
using System;

namespace Assets.Code.Actor
{
    /// <summary>
    /// Action count tallies for a single actor or group of actors.
    /// </summary>
    public class ActorCountInstance
    {
        public const string ACTOR_COUNT_SUB_TYPE_SEPERATOR = "_";

        /// <summary>
        /// Left null by the parameterless constructor, as are the subtype and id.
        /// </summary>
        public readonly ActorCountType m_ActorCountType;
        public readonly string m_ActorCountSubType;
        public readonly string m_Id;
        private int m_Count;

        public ActorCountInstance() { }

        public ActorCountInstance(ActorCountType actorCountType, string actorCountSubType)
        {
            m_ActorCountType = actorCountType;
            m_ActorCountSubType = actorCountSubType;

            // The id is the type name, plus the separator and the subtype when a subtype is given.
            // For example, type "kill_actor_id" with subtype "x" gives "kill_actor_id_x", and with
            // a null subtype gives just "kill_actor_id".
            m_Id = actorCountType.GetName();
            if (m_ActorCountSubType != null)
            {
                m_Id += ACTOR_COUNT_SUB_TYPE_SEPERATOR + actorCountSubType;
            }
        }

        /// <summary>
        /// The type must always match. The subtype is skipped only when
        /// includeNullSubTypeAsMatching is true and the queried subtype is null, so a null query
        /// then matches every subtype of that type.
        /// </summary>
        public bool GetIsMatchingTypes(ActorCountType actorCountType, string actorCountSubType, bool includeNullSubTypeAsMatching)
        {
            bool isMatchingTypes = true;

            isMatchingTypes &= m_ActorCountType == actorCountType;

            if (!includeNullSubTypeAsMatching || actorCountSubType != null)
            {
                isMatchingTypes &= m_ActorCountSubType == actorCountSubType;
            }

            return isMatchingTypes;
        }

        public void Increment(int incrementValue)
        {
            m_Count += incrementValue;
        }

        public void Reset()
        {
            m_Count = 0;
        }

        public int Count
        {
            get { return m_Count; }
        }
    }
}
