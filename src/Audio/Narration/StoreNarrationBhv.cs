/*
 * Turns store and hospital purchase events into narration requests while the component is alive.
 * Listeners are added in Start and removed in OnDestroy. Each handler picks a narration type and a
 * tag list and queues them on NarrationMgr. Item purchases choose based on which store UI is open
 * and on the item's data, while hospital treatments always use the service narration.
 */
using Assets.Code.Events;
using Assets.Code.Game.Events;
using Assets.Code.Item;
using Assets.Code.Item.Events;
using Assets.Code.UI.Managers;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Audio.Narration {
  public class StoreNarrationBhv : MonoBehaviour {
    private void Start() {
      AddListeners();
    }

    private void OnDestroy() {
      RemoveListeners();
    }

    private void AddListeners() {
      EventManager.AddListener<EventInventoryItemPurchased>(HandleEventInventoryItemPurchased, false, -1000);
      EventManager.AddListener<EventHospitalDiseaseTreated>(HandleEventHospitalDiseaseTreated, false, -1000);
      EventManager.AddListener<EventHospitalQuirkTreated>(HandleEventHospitalQuirkTreated, false, -1000);
    }

    private void RemoveListeners() {
      // These must use the same handler methods as AddListeners so that a destroyed component
      // stops receiving the events.
      EventManager.RemoveListener<EventInventoryItemPurchased>(HandleEventInventoryItemPurchased);
      EventManager.RemoveListener<EventHospitalDiseaseTreated>(HandleEventHospitalDiseaseTreated);
      EventManager.RemoveListener<EventHospitalQuirkTreated>(HandleEventHospitalQuirkTreated);
    }

    private void HandleEventInventoryItemPurchased(EventInventoryItemPurchased evt) {
      ItemDefinition itemDef = evt.m_itemDefinition;
      string itemId = itemDef.m_id;
      ItemType itemType = itemDef.m_type;

      NarrationType narrationType = null;
      System.Collections.Generic.List<string> tags = null;

      // The driving or inn store is checked before the hospital. If none of the three UIs is
      // active, nothing is queued.
      if (SingletonMonoBehaviour<CommonUiBhv>.Instance.IsDrivingStoreActive ||
          SingletonMonoBehaviour<CommonUiBhv>.Instance.IsInnStoreActive         ) {
        // The item's unique-narration flag takes priority over its type, and the narration is then
        // tagged with the item id itself.
        bool isUniqueItem = Singleton<ResourceDatabaseItem>.Instance.GetResource(itemId)
                                                           .m_hasUniqueStorePurchaseNarration;

        // Any other item type bought in a store leaves narrationType null, so that purchase gets
        // no narration.
        bool isItemType = itemType == ItemType.REST ||
                          itemType == ItemType.COMBAT ||
                          itemType == ItemType.STAGE_COACH_UPGRADE ||
                          itemType == ItemType.TRINKET;

        if (isUniqueItem) {
          narrationType = NarrationType.HOARDER_BUY_ITEM_UNIQUE;
          tags = new System.Collections.Generic.List<string> { itemId };
        } else if (isItemType) {
          narrationType = NarrationType.HOARDER_BUY_ITEM;

          if (itemType == ItemType.REST) {
            tags = new System.Collections.Generic.List<string> { "rest" };
          } else if (itemType == ItemType.COMBAT ) {
            tags = new System.Collections.Generic.List<string> { "combat" };
          } else if (itemType == ItemType.STAGE_COACH_UPGRADE) {
            tags = new System.Collections.Generic.List<string> { "sc_upgrade" };
          } else if (itemType == ItemType.TRINKET) {
            tags = new System.Collections.Generic.List<string> { "trinket" };
          }
        }
      } else if (SingletonMonoBehaviour<CommonUiBhv>.Instance.IsHospitalActive) {
        // Hospital item purchases are queued with null tags.
        narrationType = NarrationType.HOSPITAL_BUY_ITEM;
      }

      // narrationType stays null when no branch set it, and then nothing is queued.
      if (narrationType != null) {
        SingletonMonoBehaviour<NarrationMgr>.Instance.Queue(narrationType, tags);
      }
    }

    private void HandleEventHospitalDiseaseTreated(EventHospitalDiseaseTreated evt) {
      // Every disease treatment uses the same single tag, disease.
      NarrationType narrationType = NarrationType.HOSPITAL_BUY_SERVICE;

      System.Collections.Generic.IReadOnlyList<string> tags =
          new System.Collections.Generic.List<string> { "disease" };

      SingletonMonoBehaviour<NarrationMgr>.Instance.Queue(narrationType, tags);
    }

    private void HandleEventHospitalQuirkTreated(EventHospitalQuirkTreated evt) {
      NarrationType narrationType = NarrationType.HOSPITAL_BUY_SERVICE;
      // m_IsLock decides whether the single tag is quirk_lock or quirk_remove.
      System.Collections.Generic.IReadOnlyList<string> tags = new System.Collections.Generic.List<string> {
          evt.m_IsLock ? "quirk_lock" : "quirk_remove"
      };
      SingletonMonoBehaviour<NarrationMgr>.Instance.Queue(narrationType, tags);
    }
  }
}
