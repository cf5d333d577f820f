/*
 * Writes the journal line for a hero's death from the hero's log data, the killers' log data and
 * the source that caused it. PopulateDataContext chooses one of four cases in order: the bounty
 * hunter class, a quirk source, a damage-over-time source, or a kill by other actors. Each case
 * resolves a key gendered for the hero, and the kill case also uses the killer's gender, before
 * formatting the body text.
 */
using System.Collections.Generic;
using Assets.Code.Actor;
using Assets.Code.Data;
using Assets.Code.Library;
using Assets.Code.Score;
using Assets.Code.Quirk;
using Assets.Code.Source;
using Assets.Code.Locale;
using Assets.Code.UI.Tooltips;
using Assets.Code.Utils.Serialization;
using Newtonsoft.Json.Linq;

namespace Assets.Code.Run.RunLogEntry
{
    public class HeroDeathLogEntry : RunLogEntryBase
    {
        private ActorLogData m_heroLogData;
        /// <summary>
        /// Not checked by validation; only the kill-by-actor case reads it.
        /// </summary>
        private List<ActorLogData> m_killerLogDatas;
        private SourceType m_sourceType;
        private string m_sourceId;

        public HeroDeathLogEntry()
            : base(RunLogEntryType.HERO_DEATH)
        {
            
        }

        public HeroDeathLogEntry(ActorLogData heroLogData, List<ActorLogData> killerLogDatas, SourceType source, string sourceId)
            : this()
        {
            m_heroLogData = heroLogData;
            m_killerLogDatas = killerLogDatas;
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

            if (m_heroLogData == null)
            {
                UnityEngine.Debug.LogError("HeroDeathLogEntry: Missing Data");
                isValid = false;
            }

            return isValid;
        }

        public override void PopulateDataContext(DataContextBhv dataContext)
        {
            string heroName = m_heroLogData.ActorName;
            if (string.IsNullOrEmpty(heroName))
            {
                heroName = Localization.Instance.GetString(m_heroLogData.ActorDataClassId);
            }

            ActorDataClass data = Library<string, ActorDataClass>.Instance.GetLibraryElement(m_heroLogData.ActorDataClassId);
            // The hero's gender is used without a "male" default here, unlike the killer's.
            string gender = data.m_LocalizationGender;

            string bodyText;
            // The class check comes before the source checks, so a bounty hunter always gets this
            // line whatever killed it.
            if (data.Id == "bounty_hunter")
			{
				string locKey = "inn_bounty_hunter_death_travelogue_label";

				locKey = LocalizationCascadingLookup.GetLocKey(locKey, gender);
				locKey = Localization.Instance.GetString(locKey);
				// The HEROES_HIRED score is negated before being shown; a score of -2, for
				// example, is displayed as 2.
				bodyText = string.Format(locKey, heroName, -RunBhv.Instance.GameManager.GetGameScore().GetScore(ScoreType.HEROES_HIRED));
			}
			else if (m_sourceType == SourceType.QUIRK)
			{
                string locKey = "inn_hero_quirk_self_death_travelogue_label";
                // For quirk deaths the source id is a quirk definition id; its gendered name plus
                // an inline sprite tag fill {1}.
                QuirkDefinition quirkDef = Library<string, QuirkDefinition>.Instance.GetLibraryElement(m_sourceId);

                locKey = LocalizationCascadingLookup.GetLocKey(locKey, gender);
				locKey = Localization.Instance.GetString(locKey);
				bodyText = string.Format(locKey, heroName, QuirkDescription.GetNameString(quirkDef, gender) + "<sprite name=\"icon_run_log_quirk\">");
			}
			else if (m_sourceType == SourceType.DOT)
			{
                // DOT ids other than "blight", "burn" and "bleed" keep the generic self-death key.
                string locKey = "inn_hero_self_death_travelogue_generic_label";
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

                locKey = LocalizationCascadingLookup.GetLocKey(locKey, gender);
                locKey = Localization.Instance.GetString(locKey);

                bodyText = string.Format(locKey, heroName);
			}
			else
			{
				string killerName = string.Empty;
				string killerGender = string.Empty;

                // Each pass overwrites the name and gender, so only the last killer in the list
                // appears in the line; with an empty list both stay empty strings.
                foreach (ActorLogData killerLogData in m_killerLogDatas)
                {
					killerName = killerLogData.ActorName;
					if (string.IsNullOrEmpty(killerName))
					{
						killerName = Localization.Instance.GetString(killerLogData.ActorDataClassId);
					}

					killerGender = Library<string, ActorDataClass>.Instance.GetLibraryElement(killerLogData.ActorDataClassId).m_LocalizationGender;
					if (string.IsNullOrEmpty(killerGender))
					{
						killerGender = "male";
                    }                 
                }

                // Both the hero's and the killer's genders feed the cascade, and the line takes
                // {0} hero and {1} killer.
                string locKey = LocalizationCascadingLookup.GetLocKey("inn_hero_death_travelogue_kill_label", new[] { gender, killerGender });
				bodyText = string.Format(Localization.Instance.GetString(locKey), heroName, killerName);
			}

            dataContext.SetStringValue(DATA_KEY_BODY_TEXT, bodyText);
        }
        
        public override void PopulateTooltipBhv(TooltipUiBhv tooltip)
        {
        }
    }
}
