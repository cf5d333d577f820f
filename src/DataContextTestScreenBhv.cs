/*
 * Runs once the scenes have loaded. For each party member in the campaign roster it spawns a
 * pooled copy of the pool's template. Each copy is filled with that character's name and portrait
 * through its own DataContextBhv. Each roster guid is resolved through the actor instance library,
 * and the actor's data id then selects the portrait resource.
 */
using Assets.Code.Actor;
using Assets.Code.Campaign;
using Assets.Code.Library;
using Assets.Code.CommonLogic.Pooling;
using Assets.Code.Data;
using Assets.Code.Loading;
using Assets.Code.Utils;
using UnityEngine;
using UnityEngine.UI;

//================================================================
//! Populate a screen data context with campaign roster data.
//================================================================
[RequireComponent(typeof(DataContextBhv), typeof(GameObjectPoolBhv))]
public class DataContextTestScreenBhv : MonoBehaviour, IScenesLoadedStart
{
  private DataContextBhv m_DataContextBhv;
  private GameObjectPoolBhv m_GameObjectPoolBhv;

  //================================================================
  //! Implementation of IScenesLoadedStart.
  //! Create a number of child context roots for each character in the roster, referencing relevant data.
  //================================================================
  public void OnScenesLoadedStart()
  {
    m_DataContextBhv = GetComponent<DataContextBhv>() as DataContextBhv;
    m_GameObjectPoolBhv = GetComponent<GameObjectPoolBhv>() as GameObjectPoolBhv;
    // The template object is switched off, while spawned copies are parented under the template's
    // own parent (see the Spawn call), so they appear as its siblings.
    m_GameObjectPoolBhv.prefab.SetActive(false);

    // Only actors with PARTY status are listed, in the order the roster returns them.
    var rosterIds = CampaignBhv.Instance.Roster.GetActorGuids(RosterStatusType.PARTY);
    for (var currentRosterIndex = 0; currentRosterIndex < rosterIds.Count; currentRosterIndex++)
    {
      var actorInstance = Library<uint, ActorInstance>.Instance.GetLibraryElement(rosterIds[currentRosterIndex]);
      var resourceActor = ResourceDatabaseActors.Instance.GetResource(actorInstance.ActorDataId);
      var instanceContextBhv = m_GameObjectPoolBhv.Spawn(m_GameObjectPoolBhv.prefab.transform.parent).GetComponent<DataContextBhv>();
      // The name value is the actor data class Id string, not a localized display name.
      instanceContextBhv.SetStringValue("character_name", actorInstance.ActorDataClass.Id);
      instanceContextBhv.SetSpriteValue("character_portrait", resourceActor.m_PortraitIcon);
    }
  }
}
