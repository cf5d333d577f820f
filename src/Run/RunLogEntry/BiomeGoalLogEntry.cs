/*
 * Records whether a biome goal was met and, if so, which reward it gave. The goal definition,
 * completion flag and reward instance are saved and loaded field by field. At display time,
 * Populate shows or hides a check mark on the entry's GameObject. PopulateDataContext fills the
 * body text plus the "show_bonus" and "bonus_text" values from the goal's localized name and the
 * first loot reward.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Assets.Code.Actor;
using Assets.Code.Data;
using Assets.Code.Library;
using Assets.Code.Loot;
using Assets.Code.Locale;
using Assets.Code.Quirk;
using Assets.Code.Map.Generation.Biome;
using Assets.Code.Source;
using Assets.Code.UI.Tooltips;
using Assets.Code.Utils.Serialization;

namespace Assets.Code.Run.RunLogEntry
{
    public class BiomeGoalLogEntry : RunLogEntryBase
    {
        private BiomeGoalDefinition m_BiomeGoalDefinition;
        private bool m_DidComplete;
        /// <summary>
        /// Can be null when the completed goal gave no reward; PopulateDataContext checks for this.
        /// </summary>
        private BiomeGoalRewardInstance m_biomeGoalReward;

        public BiomeGoalLogEntry()
            : base(RunLogEntryType.BIOME_GOAL)
        {
            
        }

        public BiomeGoalLogEntry(BiomeGoalDefinition biomeGoalDefinition, bool didComplete, BiomeGoalRewardInstance biomeGoalReward)
            : this()
        {            
            m_BiomeGoalDefinition = biomeGoalDefinition;
            m_DidComplete = didComplete;
            
            m_biomeGoalReward = biomeGoalReward;
        }
        public override JToken SaveToJson()
        {
            return JsonSerializationUtils.PerFieldToJson(this);
        }

        public override void LoadFromJson(JToken data)
        {
            JsonSerializationUtils.PerFieldApplyTo(this, data);
        }

        public override bool ValidateJson()
        {
            // A missing goal definition is logged and fails validation; the completion flag and
            // reward are not checked.
            bool isValid = true;

            if (m_BiomeGoalDefinition == null)
            {
                UnityEngine.Debug.LogError("BiomeGoalLogEntry: Missing biome goal");
                isValid = false;
            }

            return isValid;
        }

        public override void Populate(GameObject gameObject)
        {
            base.Populate(gameObject);

            // Treats the third child of the entry's transform as the check mark, so this depends
            // on the prefab's child order.
            var checkMarkIcon = gameObject.transform.GetChild(2);
            checkMarkIcon.gameObject.SetActive(m_DidComplete);
        }

        public override void PopulateDataContext(DataContextBhv dataContext)
        {
            // With no definition, nothing is written to the data context.
            if (m_BiomeGoalDefinition != null)
            {
                // The goal's display name key is "biome_goal_" followed by the definition id.
                var goalName = Localization.Instance.GetString("biome_goal_" + m_BiomeGoalDefinition.m_Id);
                string bodyText = null;
                if (m_DidComplete)
                {
                    bodyText = string.Format(Localization.Instance.GetString("inn_log_entry_biome_goal_complete"), goalName);
                    string rewardString = string.Empty;
                    if(m_biomeGoalReward != null)
                    {
                        // "show_bonus" is set only when a reward exists; a completed goal without
                        // a reward leaves it untouched but still clears "bonus_text".
                        dataContext.SetBoolValue("show_bonus", true);
                        // Reads only the first pre-rolled loot reward and assumes the list has at
                        // least one entry.
                        Reward<LootType> reward = m_biomeGoalReward.LootPreRoll.LootRewards[0];
                        // PROVISION shows the quantity and ITEM shows the item's localized name;
                        // any other loot type keeps the empty string while the bonus stays
                        // visible.
                        if(reward.m_type == LootType.PROVISION)
                        {
                            rewardString = string.Format(Localization.Instance.GetString("loot_rewards_hero_points_label"), reward.m_qty);
                        }
                        else if(reward.m_type == LootType.ITEM)
                        {
                            rewardString = string.Format(Localization.Instance.GetString("loot_reward_item_text_rewarded_label"), Localization.Instance.GetString("item_name_" + reward.m_id));
                        }
                    }
                    dataContext.SetStringValue("bonus_text", rewardString);
                }
                else
                {
                    bodyText = string.Format(Localization.Instance.GetString("inn_log_entry_biome_goal_incomplete"), goalName);
                    // An incomplete goal hides the bonus and leaves "bonus_text" unset.
                    dataContext.SetBoolValue("show_bonus", false);
                }

                dataContext.SetStringValue(DATA_KEY_BODY_TEXT, bodyText);
            }
        }
        
        public override void PopulateTooltipBhv(TooltipUiBhv tooltip)
        {
        }
    }
}
