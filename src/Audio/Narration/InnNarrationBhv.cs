/*
 * Queues inn narration for the next biome choice and for stagecoach equipment changes. Listeners
 * are active only while in the INN game mode. Biome selection is tagged with the biome group tag.
 * An item quantity change counts only for the stagecoach inventory while the stagecoach sheet is
 * open, and its direction picks equip or unequip narration.
 */
using UnityEngine;
using RedExternal;

using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Item;
using Assets.Code.Item.Events;
using Assets.Code.Library;
using Assets.Code.Map.Events;
using Assets.Code.Map.Generation.Biome;
using Assets.Code.Map.Generation.Biome.Events;
using Assets.Code.Run;
using Assets.Code.UI.Managers;
using Assets.Code.Utils;

namespace Assets.Code.Audio.Narration
{
    public class InnNarrationBhv : MonoBehaviour, IGameModeEnterStart, IGameModeExitComplete
    {
        private void AddListeners()
        {
            EventManager.AddListener<EventNextBiomeSelected>(HandleEventNextBiomeSelected, priority: -1000);

            EventManager.AddListener<EventInventoryItemQtyChange>(HandleEventInventoryItemQtyChange, priority: -1000);
        }

        private void RemoveListeners()
        {
            EventManager.RemoveListener<EventNextBiomeSelected>(HandleEventNextBiomeSelected);

            EventManager.RemoveListener<EventInventoryItemQtyChange>(HandleEventInventoryItemQtyChange);
        }

        public void OnGameModeEnterStart(GameModeType enteringGameMode, bool isLoad)
        {
            if (ReferenceEquals(enteringGameMode, GameModeType.INN))
            {
                AddListeners();
            }
        }

        public void OnGameModeExitComplete(GameModeType exitingGameMode)
        {
            if (ReferenceEquals(exitingGameMode, GameModeType.INN))
            {
                RemoveListeners();
            }
        }

        /// <summary>
        /// The biome definition is looked up by the biome's name, and its group tag is the only
        /// tag.
        /// </summary>
        private void HandleEventNextBiomeSelected(EventNextBiomeSelected evt)
        {
            BiomeType biomeType = evt.m_biomeType;
            var biomeDef = SingletonMonoBehaviour<Library<string, BiomeDefinition>>.Instance.GetLibraryElement(biomeType.GetName());
            var biomeGroupTag = biomeDef.m_BiomeGroupTag;
            var narrationTags = new System.Collections.Generic.List<string>()
            {
                biomeGroupTag
            };
            NarrationMgr.Instance.Queue(NarrationType.BIOME_SELECT, narrationTags);
        }

        private void HandleEventInventoryItemQtyChange(EventInventoryItemQtyChange evt)
        {
            // Changes to any other inventory, or while the stagecoach sheet is closed, are
            // ignored.
            if (!SingletonMonoBehaviour<RunBhv>.Instance.StageCoach.GetIsStageCoachInventory(evt.m_inventory))
            {
                return;
            }

            if (!SingletonMonoBehaviour<CommonUiBhv>.Instance.IsStageCoachSheetActive)
            {
                return;
            }

            ItemDefinition itemDef = evt.m_itemDef;
            string itemDefId = itemDef.m_id;
            ResourceItem resource = Singleton<ResourceDatabaseItem>.Instance.GetResource(itemDefId, true, null);

            // A rise in quantity counts as equip and a fall as unequip. For example, 0 to 1 is an
            // equip, 1 to 0 is an unequip, and an unchanged quantity queues nothing.
            bool isEquip = evt.m_newQty > evt.m_prevQty;
            bool isUnequip = evt.m_newQty < evt.m_prevQty;

            if (isEquip)
            {
                // A resource can disable equip narration entirely; the skip is logged.
                if (resource.m_disableStagecoachEquipNarration)
                {
                    RedDebug.Log(TextBasedEditorPrefsBaseType.NARRATION_TAG, $"Ignoring stagecoach equip narration because {itemDefId} disables it.", gameObject);
                    return;
                }

                NarrationType narrationType;
                var narrationTags = new System.Collections.Generic.List<string>();
                // Items with unique narration are tagged by their own id. Others use the
                // lower-cased slot name, and items in the FLAME slot also add their lower-cased
                // subtype key.
                if (resource.m_hasUniqueStagecoachEquipNarration)
                {
                    narrationType = NarrationType.STAGECOACH_ITEM_EQUIP_UNIQUE;
                    narrationTags.Add(itemDefId);
                }
                else
                {
                    narrationType = NarrationType.STAGECOACH_ITEM_EQUIP;

                    ItemSlotType slotType = itemDef.m_slot;
                    narrationTags.Add(slotType.GetName().ToLowerInvariant());

                    if (ReferenceEquals(slotType, ItemSlotType.FLAME))
                    {
                        ItemSubType artifactType = itemDef.SubType;
                        narrationTags.Add(artifactType.GetKey().ToLowerInvariant());
                    }
                }

                NarrationMgr.Instance.Queue(narrationType, narrationTags);
            }
            else if (isUnequip)
            {
                // Unequip narration carries no tags, whichever item was removed.
                NarrationMgr.Instance.Queue(NarrationType.STAGECOACH_ITEM_UNEQUIP, null);
            }
        }
    }
}
