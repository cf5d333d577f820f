/*
 * Query for the actor guids of a team, given a team index and a same-team flag, dispatched by
 * Trigger; the guid list starts empty.
 */
using Assets.Code.Events;
using System.Collections.Generic;

namespace Assets.Code.Actor.Queries
{
    public class QueryTeamActors : QueryBase
    {
        public readonly int m_TeamIndex;
        public readonly bool m_IsSameTeam;
        public List<uint> m_TeamActorGuids;

        private QueryTeamActors(int teamIndex, bool isSameTeam)
        {
            m_TeamActorGuids = new List<uint>();

            m_TeamIndex = teamIndex;
            m_IsSameTeam = isSameTeam;
        }

        /// <summary>
        /// The isFriendly argument is stored as m_IsSameTeam.
        /// </summary>
        public static QueryTeamActors Trigger(int teamIndex, bool isFriendly)
        {
            var instance = new QueryTeamActors(teamIndex, isFriendly);
            EventManager.TriggerEvent(instance);
            return instance;
        }
    }
}
