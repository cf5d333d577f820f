/*
 * Asks handlers whether the rest screen is presenting. m_isPresenting stays false unless some
 * handler sets it during TriggerEvent.
 */
using Assets.Code.Events;
using Assets.Code.UI;

namespace Assets.Code.UI.Queries
{
  // New query
  public class QueryIsRestPresenting : QueryBase
  {
    public bool m_isPresenting;

    private QueryIsRestPresenting()
    {
      m_isPresenting = false;
    }

    public static QueryIsRestPresenting Trigger()
    {
      QueryIsRestPresenting query = new QueryIsRestPresenting();
      EventManager.TriggerEvent(query);
      return query;
    }
  }
}
