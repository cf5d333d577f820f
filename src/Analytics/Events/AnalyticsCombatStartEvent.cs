/*
 * Builds the combat start analytics event. Each Log method flattens the party into one body entry.
 * That entry's value is an array string of actor id and skill or item id pairs, which
 * LogActorValues produces from a per-actor selector.
 */
using System.Collections.Generic;
using Assets.Code.Actor;
using Assets.Code.Item;
using Assets.Code.Utils;

namespace Assets.Code.Analytics.Events
{
    public class AnalyticsCombatStartEvent : AnalyticsTitleEvent
    {
        public const string SKILLS_EQUIPPED_ID = "SkillsEquipped";
        public const string COMBAT_ITEMS_EQUIPPED_ID = "CombatItemsEquipped";
        public const string MODIFIED_SKILLS_ID = "ModifiedSkills";

        public AnalyticsCombatStartEvent() : base("CombatStart")
        {
        }

        public void LogEquippedSkills(IReadOnlyList<ActorInstance> partyActors)
        {
            LogActorValues(SKILLS_EQUIPPED_ID, "SkillID", partyActors, actor => actor.GetEquippedCombatSkillIds());
        }

        public void LogModifiedSkills(IReadOnlyList<ActorInstance> partyActors)
        {
            LogActorValues(MODIFIED_SKILLS_ID, "SkillID", partyActors, actor => actor.GetActorPathUpgradedSkillIds());
        }

        public void LogEquippedCombatItems(IReadOnlyList<ActorInstance> partyActors)
        {
            LogActorValues(COMBAT_ITEMS_EQUIPPED_ID, "ItemID", partyActors, actor =>
            {
                List<string> itemIds = new List<string>();
                foreach (IReadOnlyItemInstance item in actor.GetCombatSkillInventory().GetItems())
                {
                    // Inventory entries whose IsValid is false are left out of the list.
                    if (item.IsValid())
                    {
                        itemIds.Add(item.GetItemDefinition().m_id);
                    }
                }
                return itemIds;
            });
        }

        private void LogActorValues(string entryName, string valueName, IReadOnlyList<ActorInstance> partyActors, System.Func<ActorInstance, IReadOnlyList<string>> getValues)
        {
            // Builds one object per actor and value. An actor "A" with skills "s1" and "s2" gives
            // [{ActorID:"A", SkillID:"s1"},{ActorID:"A", SkillID:"s2"}], and an empty party or no
            // values gives [].
            string jsonString = "[";
            bool multipleArrayEntries = false;
            foreach (ActorInstance partyActor in partyActors)
            {
                foreach (string value in getValues(partyActor))
                {
                    // The comma goes before every entry except the first.
                    if (multipleArrayEntries)
                    {
                        jsonString += ",";
                    }
                    jsonString += "{ActorID:\"" + partyActor.ActorDataId + "\", " + valueName + ":\"" + value + "\"}";
                    multipleArrayEntries = true;
                }
            }
            jsonString += "]";
            AddBodyData(entryName, jsonString);
        }
    }
}
