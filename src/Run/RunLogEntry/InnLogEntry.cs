/*
 * Builds the travel-log text shown when the party reaches an inn, and stores only the inn
 * definition, which is saved and restored field by field through the JSON helpers. When a campaign
 * instance exists, PopulateDataContext sums the party's stress and displayed health into two
 * high/low flags and uses them to pick one of four localized strings. A solo party gets a
 * gender-aware key and the hero's name, while larger parties get only the inn title. Without a
 * campaign it falls back to a generic string. The chosen text is written under the shared
 * body-text key.
 */
using Assets.Code.Locale;
using Assets.Code.Inn;
using Assets.Code.Actor;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Assets.Code.Campaign;
using Assets.Code.Data;
using Assets.Code.UI.Tooltips;

namespace Assets.Code.Run.RunLogEntry
{
    public class InnLogEntry : RunLogEntryBase
    {
        /// <summary>
        /// The only saved state. PopulateDataContext reads its id for the inn title, so a null
        /// value must fail ValidateJson.
        /// </summary>
        private InnDefinition m_InnDefinition;

        /// <summary>
        /// Parameterless constructor used by RunLogEntryBase.FromJson, which creates entries
        /// through Activator.CreateInstance before applying saved fields.
        /// </summary>
        public InnLogEntry()
            : base(RunLogEntryType.INN)
        {
        }

        public InnLogEntry(InnDefinition innDef)
            : this()
        {
            m_InnDefinition = innDef;
        }

        public override JToken SaveToJson()
        {
            return JsonSerializationUtils.PerFieldToJson(this);
        }

        public override void LoadFromJson(JToken data)
        {
            JsonSerializationUtils.PerFieldApplyTo(this, data);
        }

        /// <summary>
        /// A missing inn definition logs an error and returns false, which makes FromJson discard
        /// the entry.
        /// </summary>
        public override bool ValidateJson()
        {
            bool valid = true;

            // Check if we don't have definition set
            if (m_InnDefinition == null)
            {
                Debug.LogError("InnLogEntry: Missing inn");
                valid = false;
            }

            return valid;
        }

        public override void PopulateDataContext(DataContextBhv dataContext)
        {
            string formattedString;

            // Without a campaign instance there is no roster to read, so the generic string in the
            // else branch is used.
            if (SingletonMonoBehaviour<Assets.Code.Campaign.CampaignBhv>.HasInstance())
            {
                var partyActorsList = SingletonMonoBehaviour<Assets.Code.Campaign.CampaignBhv>.Instance.Roster.GetPartyActors();

                bool isRosterStressLevelHigh = IsRosterStressLevelHigh();
                bool isRosterHealthLevelHigh = IsRosterHealthLevelHigh();

                // Select text based on boolean results
                if (partyActorsList.Count == 1) // solo
                {
                    // Flag combinations map to keys as follows: high stress and high health gives
                    // hihp_histr, high stress and low health gives lohp_histr, and both low gives
                    // lohp_lostr. The key is resolved with the hero's localization gender, and the
                    // format receives the hero name as {0} and the inn title as {1}.
                    if (isRosterStressLevelHigh && isRosterHealthLevelHigh)
                    {
                        string locKey = LocalizationCascadingLookup.GetLocKey("inn_travelogue_reached_hihp_histr_solo_label", partyActorsList[0].ActorDataClass.m_LocalizationGender);
                        formattedString = string.Format(Singleton<Localization>.Instance.GetString(locKey), partyActorsList[0].ActorName, InnDescription.GetInnTitle(m_InnDefinition.m_Id));
                    }
                    else if (isRosterStressLevelHigh && !isRosterHealthLevelHigh)
                    {
                        string locKey = LocalizationCascadingLookup.GetLocKey("inn_travelogue_reached_lohp_histr_solo_label", partyActorsList[0].ActorDataClass.m_LocalizationGender);
                        formattedString = string.Format(Singleton<Localization>.Instance.GetString(locKey), partyActorsList[0].ActorName, InnDescription.GetInnTitle(m_InnDefinition.m_Id));
                    }
                    else if (!isRosterStressLevelHigh && !isRosterHealthLevelHigh)
                    {
                        string locKey = LocalizationCascadingLookup.GetLocKey("inn_travelogue_reached_lohp_lostr_solo_label", partyActorsList[0].ActorDataClass.m_LocalizationGender);
                        formattedString = string.Format(Singleton<Localization>.Instance.GetString(locKey), partyActorsList[0].ActorName, InnDescription.GetInnTitle(m_InnDefinition.m_Id));
                    }
                    else
                    {
                        // The only remaining combination: low stress with high health.
                        string locKey = LocalizationCascadingLookup.GetLocKey("inn_travelogue_reached_hihp_lostr_solo_label", partyActorsList[0].ActorDataClass.m_LocalizationGender);
                        formattedString = string.Format(Singleton<Localization>.Instance.GetString(locKey), partyActorsList[0].ActorName, InnDescription.GetInnTitle(m_InnDefinition.m_Id));
                    }
                }
                else
                {
                    // Any party size other than one, including zero, uses keys without gender and
                    // passes only the inn title as {0}.
                    if (isRosterStressLevelHigh && isRosterHealthLevelHigh)
                    {
                        formattedString = string.Format(Singleton<Localization>.Instance.GetString("inn_travelogue_reached_hihp_histr_label"), InnDescription.GetInnTitle(m_InnDefinition.m_Id));
                    }
                    else if (isRosterStressLevelHigh && !isRosterHealthLevelHigh)
                    {
                        formattedString = string.Format(Singleton<Localization>.Instance.GetString("inn_travelogue_reached_lohp_histr_label"), InnDescription.GetInnTitle(m_InnDefinition.m_Id));
                    }
                    else if (!isRosterStressLevelHigh && !isRosterHealthLevelHigh)
                    {
                        formattedString = string.Format(Singleton<Localization>.Instance.GetString("inn_travelogue_reached_lohp_lostr_label"), InnDescription.GetInnTitle(m_InnDefinition.m_Id));
                    }
                    else
                    {
                        formattedString = string.Format(Singleton<Localization>.Instance.GetString("inn_travelogue_reached_hihp_lostr_label"), InnDescription.GetInnTitle(m_InnDefinition.m_Id));
                    }
                }
            }
            else
            {
                // Fallback text when no campaign exists; it carries the inn title only.
                formattedString = string.Format(Singleton<Localization>.Instance.GetString("inn_travelogue_reached_label"), InnDescription.GetInnTitle(m_InnDefinition.m_Id));
            }
            dataContext.SetStringValue(DATA_KEY_BODY_TEXT, formattedString);
        }

        /// <summary>
        /// Tests the party's combined stress ratio rather than each hero separately. For example,
        /// 30/100 and 80/100 give 110/200 = 0.55, which counts as high. An empty party gives 0/0 =
        /// NaN, and NaN &gt;= 0.5 is false.
        /// </summary>
        private bool IsRosterStressLevelHigh()
        {
            float totalCurrentStress = 0;
            float totalMaxStress = 0;
            foreach (ActorInstance actor in SingletonMonoBehaviour<Assets.Code.Campaign.CampaignBhv>.Instance.Roster.GetPartyActors())
            {
                totalCurrentStress += actor.Stress;
                totalMaxStress += actor.StressMax;
            }

            return totalCurrentStress / totalMaxStress >= 0.5f;
        }

        /// <summary>
        /// Same ratio test as stress, but on displayed HP. For example, 10/40 and 5/20 give 15/60 =
        /// 0.25, which counts as low.
        /// </summary>
        private bool IsRosterHealthLevelHigh()
        {
            float totalCurrentHealth = 0;
            float totalMaxHealth = 0;
            foreach (ActorInstance actor in SingletonMonoBehaviour<Assets.Code.Campaign.CampaignBhv>.Instance.Roster.GetPartyActors())
            {
                totalCurrentHealth += actor.DisplayedHp;
                totalMaxHealth += actor.DisplayedHpMax;
            }

            return totalCurrentHealth / totalMaxHealth >= 0.5f;
        }

        /// <summary>
        /// Inn entries add nothing to tooltips.
        /// </summary>
        public override void PopulateTooltipBhv(TooltipUiBhv tooltip)
        {
        }
    }
}
