/*
 * Keeps one collection record for the current profile and fills it from game events. It records
 * items that reach a tracked inventory during a started campaign run, skills whose results are
 * finalized, and run goals completed. Each change is handed to
 * SaveUtils.SavePlayerCollectionManager. On a profile switch, the previous profile's record is
 * written to its own collection_<guid>.json file, the live record is cleared, and SaveUtils loads
 * the new profile's data. The live PlayerCollectionSaveInstance object keeps its identity across
 * loads. LoadFromJson replaces its contents rather than the reference, so holders of SaveInstance
 * keep a valid object until shutdown nulls it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Assets.Code.Campaign;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Item;
using Assets.Code.Item.Events;
using Assets.Code.Profile.Events;
using Assets.Code.Run;
using Assets.Code.Run.Events;
using Assets.Code.Skill.Events;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using LoadingSequencer.Src;
using Newtonsoft.Json.Linq;
using RedExternal;
using UnityEngine;

namespace Assets.Code.Profile
{
    public class PlayerCollectionMgr : SingletonMonoBehaviour<PlayerCollectionMgr>
    {
        public const string SAVE_PREFIX = @"collection_";
        public const string SAVE_SUFFIX = @".json";

        public PlayerCollectionSaveInstance SaveInstance => m_saveInst;

        private PlayerCollectionSaveInstance m_saveInst;

        [SystemStart]
        [RunInMainThread]
        protected override void Initialize()
        {
            base.Initialize();
            // The record must exist before listeners are added, because every handler dereferences
            // it.
            m_saveInst = new PlayerCollectionSaveInstance();
            AddListeners();
        }

        protected override void DoShutdown()
        {
            m_saveInst = null;
            RemoveListeners();
            base.DoShutdown();
        }

        private void AddListeners()
        {
            // All handlers register at very low priority, so other listeners of the same events
            // run first.
            EventManager.AddListener<EventCurrentProfileChanged>(HandleEventCurrentProfileChanged, priority: EventManager.PRIORITY_VERY_LOW);
            EventManager.AddListener<EventInventoryItemQtyChange>(HandleEventInventoryItemQtyChange, priority: EventManager.PRIORITY_VERY_LOW);
            EventManager.AddListener<EventSkillFinalizeResults>(HandleEventSkillFinalizeResults, priority: EventManager.PRIORITY_VERY_LOW);
            EventManager.AddListener<EventRunGoalCompleted>(HandleEventRunGoalCompleted, priority: EventManager.PRIORITY_VERY_LOW);
        }

        private void RemoveListeners()
        {
            EventManager.RemoveListener<EventCurrentProfileChanged>(HandleEventCurrentProfileChanged);
            EventManager.RemoveListener<EventInventoryItemQtyChange>(HandleEventInventoryItemQtyChange);
            EventManager.RemoveListener<EventSkillFinalizeResults>(HandleEventSkillFinalizeResults);
            EventManager.RemoveListener<EventRunGoalCompleted>(HandleEventRunGoalCompleted);
        }

        private void HandleEventCurrentProfileChanged(EventCurrentProfileChanged evt)
        {
            // The previous profile is saved only if it was valid and can still be found by GUID. A
            // profile that no longer exists is not written back.
            if (evt.IsPreviousProfileValid)
            {
                uint prevGuid = evt.m_PreviousProfileGuid;

                if (ProfileBhv.Instance.GetProfileByGUID(prevGuid) != null)
                {
                    // This save has to come before Clear below, or the outgoing profile's record
                    // would be wiped before it was written.
                    SaveToJson(SaveUtils.PROFILES_SAVE_ROOT_PATH, prevGuid);
                }
            }

            m_saveInst.Clear();

            SaveUtils.LoadPlayerCollectionForProfile(ProfileBhv.Instance.GetProfileByGUID(evt.m_CurrentProfileGuid));
        }

        private void HandleEventInventoryItemQtyChange(EventInventoryItemQtyChange evt)
        {
            // NOTE: Since we're currently relying on the inventories, don't track collected items outside of campaigns.
            if (!CampaignBhv.HasInstance() || !CampaignBhv.Instance.IsCampaignStarted)
            {
                return;
            }

            if (!RunBhv.HasInstance() || !RunBhv.Instance.IsRunStarted)
            {
                return;
            }

            var roster = CampaignBhv.Instance.Roster;
            var targetInventory = evt.m_inventory;
            var itemId = evt.m_itemDef.m_id;

            // NOTE: Only check actor inventories if we haven't collected the item before.
            if (!m_saveInst.HasCollectedItem(itemId))
            {
                var partyInventorySource = false;

                // NOTE: Check if changed inventory is the party inventory.
                if (RunBhv.Instance.PlayerInventory == targetInventory)
                {
                    partyInventorySource = true;
                }

                var skillInventorySource = false;
                var trinketInventorySource = false;
                var memoryInventorySource = false;

                // The stagecoach test runs for every change, separately from the party actor loop.
                var stagecoachInventorySource = RunBhv.Instance.StageCoach.GetIsStageCoachInventory(targetInventory);

                // NOTE: Check if changed inventory is one of the actor inventories.
                foreach (var partyActor in roster.GetPartyActors())
                {
                    if (partyActor.GetCombatSkillInventory() == targetInventory)
                    {
                        skillInventorySource = true;
                        break;
                    }

                    if (partyActor.GetTrinketInventory() == targetInventory)
                    {
                        trinketInventorySource = true;
                        break;
                    }
                    
                    if (partyActor.GetMemoryInventory() == targetInventory)
                    {
                        memoryInventorySource = true;
                        break;
                    }
                }

                // Inventories outside the party, stagecoach and party actors' skill, trinket and
                // memory inventories are not counted as collection sources.
                if (partyInventorySource || skillInventorySource || trinketInventorySource || memoryInventorySource || stagecoachInventorySource)
                {
                    m_saveInst.OnItemCollected(itemId);
                    SaveUtils.SavePlayerCollectionManager();
                }
            }
        }

        private void HandleEventSkillFinalizeResults(EventSkillFinalizeResults obj)
        {
            // OnSkillShown ignores ids already recorded, but a save is requested on every finalize
            // event regardless.
            m_saveInst.OnSkillShown(obj.m_SkillId);
            SaveUtils.SavePlayerCollectionManager();
        }

        private void HandleEventRunGoalCompleted(EventRunGoalCompleted evt)
        {
            // Each completion adds one to that goal's count, so repeated completions accumulate.
            m_saveInst.IncrementRunGoalCompleted(evt.m_RunGoalId);
            SaveUtils.SavePlayerCollectionManager();
        }

        public static string GetSaveFilename(uint profileGuid)
        {
            // Example: GUID 42 gives "collection_42.json".
            return string.Format("{0}{1}{2}", SAVE_PREFIX, profileGuid, SAVE_SUFFIX);
        }

        public void LoadFromJson(string loadFolder, uint profileGuid)
        {
            var loadFile = loadFolder + "/" + GetSaveFilename(profileGuid);

            // A missing file only logs. The live record keeps whatever it held, which after a
            // profile switch is the cleared state.
            if (!File.Exists(loadFile))
            {
                RedDebug.Log(TextBasedEditorPrefsBaseType.GAME_TAG, "No collection save file \"" + loadFile + "\" exists.", gameObject);
                return;
            }

            string jsonString = FileUtils.ReadAllText(loadFile);

            var parsedObj = JsonSerializationUtils.TryParse(jsonString);

            // Unparseable content logs an error and leaves the live record unchanged.
            if (parsedObj == null)
            {
                Debug.LogError("Couldn't obtain valid JObject from collection save file \"" + loadFile + "\".", gameObject);
                return;
            }

            var newSave = PlayerCollectionSaveInstance.FromJson(parsedObj);

            // Clear then copy, because CopyTo appends to the target rather than replacing it.
            m_saveInst.Clear();
            newSave.CopyTo(m_saveInst);
        }

        public void SaveToJson(string saveFolder, uint profileGuid)
        {
            var saveFile = saveFolder + "/" + GetSaveFilename(profileGuid);
            // Writes to saveFolder/collection_<guid>.json, next to the other profile files when
            // called with the profiles root.
            var json = m_saveInst.ToJson() as JObject;
            FileUtils.SaveTextToFile(saveFile, json.ToString());
        }
    }
}
