using UnityEngine;
using System.Collections.Generic;
using Assets.Code.Events;

namespace Assets.Code.UI.Queries
{
  /// <summary>
  /// Each listener that wants the pause menu held closed adds itself; any one blocker is enough.
  /// </summary>
  public class QueryIsPauseMenuBlocked : QueryBase
  {
    /// <summary>
    /// A set, so a component that adds itself twice counts once.
    /// </summary>
    HashSet<MonoBehaviour> m_Blockers = new HashSet<MonoBehaviour>();
    public bool IsBlocked => m_Blockers.Count > 0;
    public IReadOnlyCollection<MonoBehaviour> Blockers => m_Blockers;

    /// <summary>
    /// Trigger the query, but catch the hashset it modified in order to see whether the pause menu should be blocked.
    /// </summary>
    /// <param name="blockers"></param>
    /// <returns></returns>
    public static bool Trigger(out IReadOnlyCollection<MonoBehaviour> blockers)
    {
      QueryIsPauseMenuBlocked query = new QueryIsPauseMenuBlocked();
      EventManager.TriggerEvent(query);

      // The returned collection is the query's own set, not a copy.
      blockers = query.m_Blockers;
      return query.IsBlocked;
    }

    public void AddBlocker(MonoBehaviour component)
    {
      m_Blockers.Add(component);
    }
  }
}
