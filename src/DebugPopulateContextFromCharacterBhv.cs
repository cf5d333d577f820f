/*
 * Waits, by polling, until the campaign reports it is initialized. It then fills the first
 * DataContextBhv found on this object or its children with stats from one party actor. The actor
 * is chosen by the serialized m_DebugRosterIndex.
 */
using Assets.Code.Campaign;
using Assets.Code.Data.Utils;
using UnityEngine;
using Assets.Code.Utils;
using Assets.Code.Data;

//================================================================
//! Populate a character stats context from the campaign roster.
//================================================================
public class DebugPopulateContextFromCharacterBhv : MonoBehaviour
{
  private DataContextBhv m_DataContextBhv;

  /// <summary>
  /// Index into the party actor list; it must be below the party size when the campaign finishes
  /// initializing.
  /// </summary>
  [SerializeField]
  private int m_DebugRosterIndex = 0;

  //================================================================
  //! MonoBehaviour.Start
  //================================================================
  public void Start()
  {
    // GetComponentInChildren also checks this object itself before its children.
    m_DataContextBhv = GetComponentInChildren<DataContextBhv>();

    // The coroutine re-checks the condition until it is true and then calls OnCampaignInitialized
    // once.
    StartCoroutine(CoroutineUtil.WaitForCondition(
                  // Wait condition:
                  () =>
                  {
                    return CampaignBhv.IsInitialized;
                  },
                  // Callback:
                  OnCampaignInitialized
    ));
  }

  //================================================================
  //================================================================
  public void OnCampaignInitialized()
  {
    var actorInstance = CampaignBhv.Instance.Roster.GetPartyActors()[m_DebugRosterIndex];
    ActorDataContextUtil.PopulateStatsDataContextFromActor(m_DataContextBhv, actorInstance);
  }
}
