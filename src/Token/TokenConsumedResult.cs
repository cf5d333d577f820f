/*
 * Immutable record of one token consumption: the affected actor, a chance value, and the source's
 * type, id and actor guid.
 */
using Assets.Code.Source;

namespace Assets.Code.Token
{
    public class TokenConsumedResult
    {
        public readonly uint                m_ActorGuid;
        /// <summary>
        /// Stored as given; no range is enforced here.
        /// </summary>
        public readonly float               m_Chance;
        public readonly SourceType          m_SourceType;
        public readonly string              m_SourceId;
        public readonly uint                m_SourceActorGuid;

        public TokenConsumedResult( uint actorGuid, float chance, SourceType sourceType, string sourceId, uint sourceActorGuid )
        {
            m_ActorGuid = actorGuid;
            m_Chance = chance;
            m_SourceType = sourceType;
            m_SourceActorGuid = sourceActorGuid;
            m_SourceId = sourceId;
        }
    }
}
