/*
 * While in the inn mode, plays a sound when the next biome is selected and, when the player's
 * inventory consumes a REST item, plays a food, drink or general use sound chosen from the item's
 * resource material type. Listeners are added on inn enter start and removed on inn exit complete,
 * so these events make no sound in other modes. Items consumed from other inventories, and items
 * of other types, are ignored.
 */
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Item;
using Assets.Code.Item.Events;
using Assets.Code.Map.Generation.Biome.Events;
using Assets.Code.Run;
using Assets.Code.Utils;
using FMODUnity;
using RedExternal;
using UnityEngine;

namespace Assets.Code.Audio.Sfx {

  public class InnSfxBhv : MonoBehaviour, IGameModeEnterStart, IGameModeExitComplete {
    #region EVENT LISTENERS
    private void AddListeners() {
      EventManager.AddListener<EventNextBiomeSelected>(HandleEventNextBiomeSelected);
      EventManager.AddListener<EventInventoryItemConsumed>(HandleEventInventoryItemConsumed);
    }


    private void RemoveListeners() {
      EventManager.RemoveListener<EventNextBiomeSelected>(HandleEventNextBiomeSelected);
      EventManager.RemoveListener<EventInventoryItemConsumed>(HandleEventInventoryItemConsumed);
    }

    public void OnGameModeEnterStart(GameModeType enteringGameMode, bool isLoad) {
      if (enteringGameMode == GameModeType.INN) {
        AddListeners();
      }
    }

    public void OnGameModeExitComplete(GameModeType exitingGameMode) {
      if (exitingGameMode == GameModeType.INN) {
        RemoveListeners();
      }
    }

    private void HandleEventNextBiomeSelected(EventNextBiomeSelected evt) {
      AudioMgr.Instance.Play(AudioPathsBhv.InnBiomeSelect, 8, null);
    }

    private void HandleEventInventoryItemConsumed(EventInventoryItemConsumed evt) {
      ItemDefinition itemDef = evt.m_itemDefinition;
      // Only consumption from the run's player inventory counts, and only for REST items.
      if (evt.m_inventory == SingletonMonoBehaviour<RunBhv>.Instance.PlayerInventory && itemDef.m_type == ItemType.REST) {
        var itemDb = Singleton<ResourceDatabaseItem>.Instance;
        ResourceItem resourceItem = itemDb.GetResource(itemDef.m_id, true);
        // Without a resource entry no material type is available, so an error is logged and no
        // sound plays.
        if (resourceItem == null) {
          Debug.LogError("Couldn't get ResourceItem for item \"" + itemDef.m_id + "\".", gameObject);
          return;
        }

        // The stored material value is cast to ItemMaterialType to choose the sound.
        ItemMaterialType materialType = (ItemMaterialType)resourceItem.m_materialType;

        EventReference sfxEventRef;
        if (materialType == ItemMaterialType.FOOD) {
          sfxEventRef = AudioPathsBhv.RestItemUseFood;
        } else if (materialType == ItemMaterialType.LIQUID) {
          sfxEventRef = AudioPathsBhv.RestItemUseDrink;
        } else {
          if (materialType == null) {
            RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, "Missing ItemMaterialType for ResourceItem \"" + resourceItem.name + "\", defaulting to general.", gameObject);
          }
          // Any material other than FOOD or LIQUID falls through to the general use sound.
          sfxEventRef = AudioPathsBhv.RestItemUseGeneral;
        }

        AudioMgr.Instance.Play(sfxEventRef, 8, null);
      }
    }
    #endregion
  }
}
