/*
 * Asks handlers whether hero select is currently choosing a path. The answer stays false when no
 * handler sets it.
 */
using Assets.Code.Events;
using Assets.Code.UI;

namespace Assets.Code.UI.Queries
{
  // New query
  public class QueryHeroSelectPathSelecting : QueryBase
  {
    public bool m_pathSelecting;

    private QueryHeroSelectPathSelecting()
    {
      m_pathSelecting = false;
    }

    public static QueryHeroSelectPathSelecting Trigger()
    {
      QueryHeroSelectPathSelecting query = new QueryHeroSelectPathSelecting();
      EventManager.TriggerEvent(query);
      return query;
    }
  }
}
