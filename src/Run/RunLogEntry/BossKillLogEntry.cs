/*
 * Writes the journal line for a boss kill from saved actor data: the boss, the actors credited
 * with the kill, and the damage source type and id. Names come from the saved log data, can be
 * replaced by a live ActorInstance for killers, and fall back to the localized class id.
 * Localization genders come from the ActorDataClass library, defaulting to "male". A single killer
 * gets either a self-death line or a gendered kill line. Several killers are joined into one
 * localized list.
 */
using System.Collections.Generic;
using Assets.Code.Actor;
using Assets.Code.Data;
using Assets.Code.Library;
using Assets.Code.Locale;
using Assets.Code.Source;
using Assets.Code.UI.Tooltips;
using Assets.Code.Utils.Serialization;
using Newtonsoft.Json.Linq;

namespace Assets.Code.Run.RunLogEntry
{
    public class BossKillLogEntry : RunLogEntryBase
    {
        private ActorLogData m_bossLogData;
        /// <summary>
        /// Validation requires this list to be non-null; PopulateDataContext also reads the boss
        /// data and this list without null checks.
        /// </summary>
        private List<ActorLogData> m_killerLogDatas;
        private SourceType m_sourceType;
        /// <summary>
        /// Compared only when the source type is DOT, against "blight", "burn" and "bleed".
        /// </summary>
        private string m_sourceId;

        public BossKillLogEntry()
            : base(RunLogEntryType.BOSS_KILL)
        {
            
        }

        public BossKillLogEntry(ActorLogData bossLogData, List<ActorLogData> actorLogDatas, SourceType source, string sourceId)
            : this()
        {            
            m_bossLogData = bossLogData;
            m_killerLogDatas = actorLogDatas;
            m_sourceType = source;
            m_sourceId = sourceId;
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
            bool isValid = true;

            if (m_bossLogData == null || m_killerLogDatas == null)
            {
                UnityEngine.Debug.LogError("BossKillLogEntry: Missing Data");
                isValid = false;
            }

            return isValid;
        }

        public override void PopulateDataContext(DataContextBhv dataContext)
        {
            string bossName = m_bossLogData.ActorName;
            // An empty saved name means the boss has no personal name, so the class id is
            // localized instead.
            if (string.IsNullOrEmpty(bossName))
            {
                bossName = Localization.Instance.GetString(m_bossLogData.ActorDataClassId);
            }
            string bossGender = Library<string, ActorDataClass>.Instance.GetLibraryElement(m_bossLogData.ActorDataClassId).m_LocalizationGender;
            if (string.IsNullOrEmpty(bossGender))
            {
                bossGender = "male";
            }

            string bodyText = null;
            // Zero killers also falls through to the list branch below, which then builds an empty
            // name list.
            if (m_killerLogDatas.Count == 1)
            {
                bool isSelfKilled = false;
                ActorLogData killerLogData = m_killerLogDatas[0];
                // A killer with the boss's own guid means the boss died by its own hand, such as
                // from a damage-over-time effect.
                if (m_bossLogData.ActorGuid == killerLogData.ActorGuid)
                {
                    string locKey = "inn_hero_self_death_travelogue_generic_label";

                    // Non-DOT sources, and DOT ids other than the three listed, keep the generic
                    // self-death key.
                    if (m_sourceType == SourceType.DOT)
                    {
                        if (string.Compare(m_sourceId, "blight") == 0)
                        {
                            locKey = "inn_hero_self_death_travelogue_blight_label";
                        }
                        else if (string.Compare(m_sourceId, "burn") == 0)
                        {
                            locKey = "inn_hero_self_death_travelogue_burn_label";
                        }
                        else if (string.Compare(m_sourceId, "bleed") == 0)
                        {
                            locKey = "inn_hero_self_death_travelogue_bleed_label";
                        }
                    }

                    // The cascading lookup picks a gender-specific variant of the key; the result
                    // is then resolved to the format string that receives the boss name.
                    locKey = LocalizationCascadingLookup.GetLocKey(locKey,bossGender);
                    locKey = Localization.Instance.GetString(locKey);

                    bodyText = string.Format(locKey, bossName);
                    isSelfKilled = true;
                }
                

                if (isSelfKilled == false)
                {
                    string killerName = killerLogData.ActorName;
                    // A live actor with a non-empty name overrides the saved name, so later
                    // renames show up.
                    ActorInstance killerInstance = Library<uint, ActorInstance>.Instance.GetLibraryElement(killerLogData.ActorGuid);
                    if (killerInstance != null && string.IsNullOrEmpty(killerInstance.ActorName) == false)
                    {
                        killerName = killerInstance.ActorName;
                    }
                    if (string.IsNullOrEmpty(killerName))
                    {
                        killerName = Localization.Instance.GetString(killerLogData.ActorDataClassId);
                    }
                    
                    string killerGender = Library<string, ActorDataClass>.Instance.GetLibraryElement(killerLogData.ActorDataClassId).m_LocalizationGender;
                    if (string.IsNullOrEmpty(killerGender))
                    {
                        killerGender = "male";
                    }

                    // Checks whether this boss class has its own kill key; TryGetString returns
                    // empty when it does not, and the generic key is used.
                    if (string.IsNullOrEmpty(Localization.Instance.TryGetString("inn_boss_kill_travelogue_" + m_bossLogData.ActorDataClassId + "_label")))
                    {
                        // The generic line needs both genders for the cascade and takes {0} boss
                        // name and {1} killer name.
                        string locKey = LocalizationCascadingLookup.GetLocKey("inn_boss_kill_travelogue_generic_label", new[] { bossGender, killerGender });
                        bodyText = string.Format(Localization.Instance.GetString(locKey), bossName, killerName);
                    }
                    else
                    {
                        // The boss-specific line already names the boss, so only the killer's
                        // gender and name are passed.
                        string locKey = LocalizationCascadingLookup.GetLocKey("inn_boss_kill_travelogue_" + m_bossLogData.ActorDataClassId + "_label", killerGender);
                        bodyText = string.Format(Localization.Instance.GetString(locKey), killerName);
                    }
                }
            }
            else
            {
                string killerNames = string.Empty;
                for (int i = 0; i < m_killerLogDatas.Count; i++)
                {
                    ActorLogData actorLogData = m_killerLogDatas[i];
                    string killerName = actorLogData.ActorName;

                    ActorInstance instance = Library<uint, ActorInstance>.Instance.GetLibraryElement(actorLogData.ActorGuid);
                    if (instance != null && string.IsNullOrEmpty(instance.ActorName) == false)
                    {
                        killerName = instance.ActorName;
                    }

                    if (string.IsNullOrEmpty(killerName))
                    {
                        killerName = Localization.Instance.GetString(actorLogData.ActorDataClassId);
                    }
                    // Separators are added before each name: with killers A, B and C the loop
                    // builds "A", then ", B", then " and C", giving "A, B and C"; with two killers
                    // it gives "A and B".
                    if(i == m_killerLogDatas.Count - 1)
                    {
                        killerNames += Localization.Instance.GetString("and_spaced_before_and_after_label");
                    }
                    else if(i > 0)
                    {
                        killerNames += Localization.Instance.GetString("comma_spaced_after_label");
                    }
                    killerNames += killerName;
                }

                if (string.IsNullOrEmpty(Localization.Instance.TryGetString("inn_boss_kill_travelogue_" + m_bossLogData.ActorDataClassId + "_label")))
                {
                    // Unlike the single-killer path, the list path uses the keys without any
                    // gender cascade.
                    bodyText = string.Format(Localization.Instance.GetString("inn_boss_kill_travelogue_generic_label"), bossName, killerNames);
                }
                else
                {
                    bodyText = string.Format(Localization.Instance.GetString("inn_boss_kill_travelogue_" + m_bossLogData.ActorDataClassId + "_label"), killerNames);
                }
            }
            dataContext.SetStringValue(DATA_KEY_BODY_TEXT, bodyText);
        }
        
        public override void PopulateTooltipBhv(TooltipUiBhv tooltip)
        {
        }
    }
}
