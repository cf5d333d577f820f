/*
 * Adds every consume buff of a token to a buff container, recording the token id as the source and
 * the container's actor as the source actor.
 */
using Assets.Code.Buff;
using Assets.Code.Data;

namespace Assets.Code.Token
{
    public static class TokenApply
    {
        /// <summary>
        /// Does nothing when buffContainer is null; otherwise tokenContainer is dereferenced for
        /// each buff.
        /// </summary>
        public static void Apply( TokenContainer tokenContainer, BuffContainer buffContainer, DataContainer actorData, TokenDefinition token )
        {
            if ( buffContainer != null )
            {
                foreach ( BuffDefinition buffDefinition in token.ConsumeBuffs )
                {
                    buffContainer.Add( buffDefinition, false, Source.SourceType.TOKEN, token.m_Id, tokenContainer.m_ActorGuid );
                }
            }
        }
    }
}
