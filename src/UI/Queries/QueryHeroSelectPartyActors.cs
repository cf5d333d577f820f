/*
 * Asks handlers for the actor guids in the hero-select party. The list is left null unless a
 * handler assigns it, so callers must check for null.
 */
using Assets.Code.Events;
using Assets.Code.UI;
using System.Collections.Generic;

namespace Assets.Code.UI.Queries
{
  // New query
  public class QueryHeroSelectPartyActors : QueryBase
  {
    public List<uint> m_heroSelectPartyActors;

    private QueryHeroSelectPartyActors()
    {
    }

    public static QueryHeroSelectPartyActors Trigger()
    {
      QueryHeroSelectPartyActors query = new QueryHeroSelectPartyActors();
      EventManager.TriggerEvent(query);
      return query;
    }
  }
}
