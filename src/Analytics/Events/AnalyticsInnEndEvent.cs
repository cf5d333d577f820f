/*
 * Collects what happened during an inn stop into the InnEnd event: skills upgraded, items
 * acquired, items consumed, and stagecoach items equipped or removed. Each Add method turns its
 * input into bracketed list text and stores it under its own key, so each may be called only once
 * per event. The stagecoach method compares a snapshot supplied by the caller against the
 * stagecoach's current items.
 */
using Assets.Code.Item;
using Assets.Code.Run;
using Assets.Code.Utils;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Code.Analytics.Events
{
    public class AnalyticsInnEndEvent : AnalyticsTitleEvent
    {
        public const string UPGRADED_SKILLS_ID = "UpgradedSkills";
        public const string PURCHAED_ITEMS_ID = "PurchasedItems";
        public const string INN_ITEMS_CONSUMED_ID = "InnItemsConsumed";
        public const string STAGECOACH_ITEMS_EQUIPPED_ID = "StagecoachItemsEquipped";
        public const string STAGECOACH_ITEMS_UNEQUIPPED_ID = "StagecoachItemsUnequipped";

        public AnalyticsInnEndEvent() : base("InnEnd")
        {
        }

        /// <summary>
        /// Flattens a map from actor to skills into one entry per skill. For example
        /// {"H":["s1","s2"]} becomes [{ActorID:"H", SkillID:"s1"},{ActorID:"H", SkillID:"s2"}], and
        /// an actor with an empty list adds nothing.
        /// </summary>
        public void AddSkillUpgradedInfo(Dictionary<string, List<string>> skillDictionary)
        {
            string jsonString = "[";
            bool multipleArrayEntries = false;
            foreach (var kvp in skillDictionary)
            {
                string actorId = kvp.Key;
                List<string> skillIds = kvp.Value;
                foreach (string skillId in skillIds)
                {
                    // The flag is declared outside both loops, so commas separate entries across
                    // actors as well as within one actor's list.
                    if (multipleArrayEntries)
                    {
                        jsonString += ",";
                    }

                    jsonString += "{ActorID:\"" + actorId + "\", SkillID:\"" + skillId + "\"}";

                    multipleArrayEntries = true;
                }
            }
            jsonString += "]";
            AddBodyData(UPGRADED_SKILLS_ID, jsonString);
        }

        /// <summary>
        /// Only the dictionary keys are written and the int counts are ignored, so {"a":2,"b":1}
        /// gives ["a","b"].
        /// </summary>
        public void AddAcquiredItemsInfo(Dictionary<string, int> purchaseDict)
        {
            string jsonString = "[";
            bool multipleArrayEntries = false;
            foreach (var kvp in purchaseDict)
            {
                if (multipleArrayEntries)
                {
                    jsonString += ",";
                }
                jsonString += "\"" + kvp.Key + "\"";
                multipleArrayEntries = true;
            }
            jsonString += "]";
            AddBodyData(PURCHAED_ITEMS_ID, jsonString);
        }

        /// <summary>
        /// Writes one object per consumption record, holding the actor id, rest item id and
        /// quantity; an empty list gives [].
        /// </summary>
        public void AddInnItemsConsumedInfo(List<AnalyticsBhv.InnItemConsumptionData> consumptionList)
        {
            string bodyString = "[";
            bool multipleArrayEntries = false;
            foreach (AnalyticsBhv.InnItemConsumptionData consumptionData in consumptionList)
            {
                if (multipleArrayEntries)
                {
                    bodyString += ",";
                }
                bodyString += string.Format("{{ActorID:\"{0}\", ItemID:\"{1}\", ItemQty:{2}}}",
                    consumptionData.m_actorId,
                    consumptionData.m_restItemId,
                    consumptionData.m_quantity);
                multipleArrayEntries = true;
            }
            bodyString += "]";
            AddBodyData(INN_ITEMS_CONSUMED_ID, bodyString);
        }

        /// <summary>
        /// Uses LINQ Except, which compares item instances by their default equality and drops
        /// duplicates, so each distinct instance appears at most once in each list.
        /// </summary>
        public void AddStagecoachItemChanges(IReadOnlyList<IReadOnlyItemInstance> innStartSnapshot)
        {
            // A null snapshot is logged and replaced with an empty list. Every current item is
            // then reported as equipped and none as unequipped.
            if (innStartSnapshot == null)
            {
                Debug.LogWarning("Empty snapshot passed to AnalyticsBhv.AddStagecoachItemChanges");
                innStartSnapshot = (new List<IReadOnlyItemInstance>()).AsReadOnly();
            }

            // Except is deferred, so both differences are computed during the loops below, against
            // this list as it stands at that moment.
            var finalState = SingletonMonoBehaviour<RunBhv>.Instance.StageCoach.GetStageCoachItems();

            // Which items exist in the final state, but not in the initial snapshot?
            var itemsEquipped = finalState.Except(innStartSnapshot);
            // Which items exist in the initial snapshot, but not in the final state?
            var itemsUnequipped = innStartSnapshot.Except(finalState);

            // Items equipped should include new items.
            {
                string jsonString = "[";
                bool multipleArrayEntries = false;
                foreach (IReadOnlyItemInstance instance in itemsEquipped)
                {
                    if (multipleArrayEntries)
                    {
                        jsonString += ",";
                    }
                    // Only the definition id is recorded, so two different instances of the same
                    // item show up as two identical entries.
                    jsonString += "{ItemID:\"" + instance.GetItemDefinition().m_id + "\"}";
                    multipleArrayEntries = true;
                }
                jsonString += "]";
                AddBodyData(STAGECOACH_ITEMS_EQUIPPED_ID, jsonString);
            } 

            {
                string jsonString = "[";
                bool multipleArrayEntries = false;
                foreach (IReadOnlyItemInstance instance in itemsUnequipped)
                {
                    if (multipleArrayEntries)
                    {
                        jsonString += ",";
                    }
                    jsonString += "{ItemID:\"" + instance.GetItemDefinition().m_id + "\"}";
                    multipleArrayEntries = true;
                }
                jsonString += "]";
                AddBodyData(STAGECOACH_ITEMS_UNEQUIPPED_ID, jsonString);
            }
        }
    }
}
