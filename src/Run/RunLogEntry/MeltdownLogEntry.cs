/*
 * Builds a log line naming the heroes who suffered meltdowns. It stores a count of meltdowns per
 * actor guid plus snapshots of actor log data. PopulateDataContext matches each guid to its
 * snapshot, resolves a display name and a localization gender, and collects them in two parallel
 * lists. It then picks a localized string by how many heroes were named, from one to four, and by
 * whether any hero melted down more than once. Validation checks only the count map.
 */
using Assets.Code.Locale;
using Assets.Code.Library;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using Assets.Code.Data;
using Assets.Code.UI.Tooltips;
using Assets.Code.Actor;
using System.Text;

namespace Assets.Code.Run.RunLogEntry
{
    public class MeltdownLogEntry : RunLogEntryBase
    {
        /// <summary>
        /// Keyed by actor guid, with each value counting that actor's meltdowns. Any value above 1
        /// switches the text to the plural variants.
        /// </summary>
        private Dictionary<uint, int> m_meltdownCounts;
        /// <summary>
        /// Snapshots supplying the name and class id for the guids in the count map.
        /// </summary>
        private List<ActorLogData> m_actorLogDatas;

        public MeltdownLogEntry()
            : base(RunLogEntryType.MELTDOWN)
        {
        }

        public MeltdownLogEntry(Dictionary<uint, int> meltdownCounts, List<ActorLogData> logDatas)
            : this()
        {
            m_meltdownCounts = meltdownCounts;
            m_actorLogDatas = logDatas;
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
            bool valid = true;

            // Check if we don't have definition set
            if (m_meltdownCounts == null)
            {
                UnityEngine.Debug.LogError("MeltdownLogEntry: Missing Data");
                valid = false;
            }

            return valid;
        }

        public override void PopulateDataContext(DataContextBhv dataContext)
        {
            // Stays null when the number of named heroes is not 1 to 4, for example 0 or 5, and is
            // then written as is.
            string formattedString = null;

            // The two lists are parallel: index i in each refers to the same hero, in the
            // dictionary's iteration order.
            List<string> actorNames = new List<string>();
            List<string> actorGenders = new List<string>();
            // True as soon as any hero's count exceeds one. For example, counts {a:1, b:2} give
            // true and select the plural strings.
            bool pluralNeeded = false;
            // Reset for each guid so a match from the previous guid cannot carry over.
            ActorLogData logDataToReference = null;
            foreach (var meltdownCountPair in m_meltdownCounts)
            {
                // get log data for guid
                logDataToReference = null;
                // Linear search in which the first snapshot with a matching guid wins.
                foreach (ActorLogData logData in m_actorLogDatas)
                {
                    // If no log data matches a guid, logDataToReference stays null and the guid is
                    // skipped.
                    if (logData.ActorGuid == meltdownCountPair.Key)
                    {
                        logDataToReference = logData;
                        break;
                    }
                }

                // A skipped guid also adds no entry to the name list, so it does not count toward
                // the hero total that selects the string.
                if (logDataToReference == null)
                {
                    continue;
                }

                // get gender from data class
                string actorGender = SingletonMonoBehaviour<Assets.Code.Library.Library<string, ActorDataClass>>.Instance.GetLibraryElement(logDataToReference.ActorDataClassId).m_LocalizationGender;

                // get actor name
                string actorName = logDataToReference.ActorName;
                // The live actor's current name is preferred when it exists and is non-empty.
                // Otherwise the logged name is used, and if that is empty too, the localized class
                // id.
                ActorInstance instance = SingletonMonoBehaviour< Library<uint, ActorInstance>>.Instance.GetLibraryElement(logDataToReference.ActorGuid);
                if (instance != null && !string.IsNullOrEmpty(instance.ActorName))
                {
                    actorName = instance.ActorName;
                }
                if (string.IsNullOrEmpty(actorName))
                {
                    actorName = Singleton<Localization>.Instance.GetString(logDataToReference.ActorDataClassId);
                }

                // add name and gender to lists
                actorNames.Add(actorName);
                // Added together with the name so both lists stay the same length.
                actorGenders.Add(actorGender);

                // check for plural
                pluralNeeded |= meltdownCountPair.Value > 1;
            }

            // select localized string based on actor name and gender list length
            switch (actorNames.Count)
            {
                // One hero: the key is resolved with that hero's gender and the name fills {0}.
                case 1:
                    if (pluralNeeded)
                    {
                        string locKey = LocalizationCascadingLookup.GetLocKey("inn_meltdown_travelogue_one_hero_plural_label", actorGenders[0]);
                        formattedString = string.Format(Singleton<Localization>.Instance.GetString(locKey), actorNames[0]);
                    }
                    else
                    {
                        string locKey = LocalizationCascadingLookup.GetLocKey("inn_meltdown_travelogue_one_hero_single_label", actorGenders[0]);
                        formattedString = string.Format(Singleton<Localization>.Instance.GetString(locKey), actorNames[0]);
                    }
                    break;

                // Two heroes: the key is resolved from both genders in list order, and the names
                // fill {0} and {1}.
                case 2:
                    if (pluralNeeded)
                    {
                        string locKey = LocalizationCascadingLookup.GetLocKey("inn_meltdown_travelogue_two_heroes_plural_label", actorGenders.ToArray());
                        formattedString = string.Format(Singleton<Localization>.Instance.GetString(locKey), actorNames[0], actorNames[1]);
                    }
                    else
                    {
                        string locKey = LocalizationCascadingLookup.GetLocKey("inn_meltdown_travelogue_two_heroes_single_label", actorGenders.ToArray());
                        formattedString = string.Format(Singleton<Localization>.Instance.GetString(locKey), actorNames[0], actorNames[1]);
                    }
                    break;

                // Three heroes: all three genders go to the key lookup, and the names fill {0} to
                // {2}.
                case 3:
                    if (pluralNeeded)
                    {
                        string locKey = LocalizationCascadingLookup.GetLocKey("inn_meltdown_travelogue_three_heroes_plural_label", actorGenders.ToArray());
                        formattedString = string.Format(Singleton<Localization>.Instance.GetString(locKey), actorNames[0], actorNames[1], actorNames[2]);
                    }
                    else
                    {
                        string locKey = LocalizationCascadingLookup.GetLocKey("inn_meltdown_travelogue_three_heroes_single_label", actorGenders.ToArray());
                        formattedString = string.Format(Singleton<Localization>.Instance.GetString(locKey), actorNames[0], actorNames[1], actorNames[2]);
                    }
                    break;

                // Four heroes: fixed keys with no gender lookup, and no names are passed to the
                // format.
                case 4:
                    if (pluralNeeded)
                    {
                        formattedString = string.Format(Singleton<Localization>.Instance.GetString("inn_meltdown_travelogue_four_heroes_plural_label"));
                    }
                    else
                    {
                        formattedString = string.Format(Singleton<Localization>.Instance.GetString("inn_meltdown_travelogue_four_heroes_single_label"));
                    }
                    break;
            }

            // The result goes under the shared body-text key.
            dataContext.SetStringValue(DATA_KEY_BODY_TEXT, formattedString);
        }

        public override void PopulateTooltipBhv(TooltipUiBhv tooltip)
        {
        }
    }
}
