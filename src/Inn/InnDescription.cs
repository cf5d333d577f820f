/*
 * Builds localized inn and inn bonus strings from keys made of a fixed prefix, the element id and,
 * for bonuses, a suffix.
 */
using Assets.Code.Locale;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;

namespace Assets.Code.Inn {
    public static class InnDescription {
        /// <summary>
        /// When checkCharacterLimit is set, the limit is parsed as an integer from the
        /// inn_name_limit string. With a limit of 10, a 14-character title keeps its first 10
        /// characters and gains the localized ellipsis.
        /// </summary>
        public static string GetInnTitle(string innId, bool checkCharacterLimit = false) {
            var localizationKey = "inn_title_" + innId;
            var title = Localization.Instance.GetString(localizationKey, true);

            if (checkCharacterLimit) {
                ParseInvariantUtils.TryParse(Localization.Instance.GetString("inn_name_limit", true), out int maxLength);
                if (title.Length > maxLength) {
                    title = title.Remove(maxLength);
                    title += Localization.Instance.GetString("concatenated_ellipsis", true);
                }
            }

            return title;
        }

        /// <summary>
        /// Puts a sprite rich-text tag with a fixed colour in front of the localized bonus title.
        /// </summary>
        public static string GetInnBonusTitle(InnBonusDefinition bonusDefinition) => 
            $"<sprite name=\"icon_animal_part\" color=#9D8D55>" + Localization.Instance.GetString($"inn_bonus_{bonusDefinition.m_Id}_title", true);

        public static string GetInnBonusTravelogueDeliveryLabel(InnBonusDefinition bonusDefinition) => 
            Localization.Instance.GetString($"inn_bonus_{bonusDefinition.m_Id}_travelogue_delivery_label", true);

        public static string GetInnBonusTravelogueBonusesLabel(InnBonusDefinition bonusDefinition) => 
            Localization.Instance.GetString($"inn_bonus_{bonusDefinition.m_Id}_travelogue_bonuses_label", true);
    }
}
