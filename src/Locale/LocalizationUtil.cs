/*
 * Holds the localization folder paths and file names, and converts between Unity SystemLanguage
 * values and ISO codes using a fixed lookup table. It also builds plural loc keys.
 * GetPluralizationKey first tries a "+plural" variant of a key through
 * LocalizationCascadingLookup. For Polish, Russian, Czech and Ukrainian it then tries a
 * language-specific suffix on top, keeping the less specific key whenever the more specific one
 * has no string.
 */
using System;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Locale
{
    public class LocalizationUtil
    {
        public const string ENGLISH_SOURCE_FOLDER_NAME = "Sources/";
        public const string FOREIGN_SOURCE_FOLDER_NAME = "Poedit/";
        public const string FOREIGN_BINSOURCE_FOLDER_NAME = "Binary/";
        
        /// <summary>
        /// Each path ends in '/', so file names can be appended directly. For example,
        /// ENGLISH_SOURCE_PATH is the streaming-assets path plus "/Localization/Sources/".
        /// </summary>
        public static readonly string ROOT_PATH = Application.streamingAssetsPath + "/Localization/";
        public static readonly string ENGLISH_SOURCE_PATH = ROOT_PATH + ENGLISH_SOURCE_FOLDER_NAME;
        public static readonly string FOREIGN_SOURCE_PATH = ROOT_PATH + FOREIGN_SOURCE_FOLDER_NAME;
        public static readonly string FOREIGN_BINSOURCE_PATH = ROOT_PATH + FOREIGN_BINSOURCE_FOLDER_NAME;
        public const string MENU_ITEM_PATH = "Tools/TalbeVik/Localization/";
        public const string FALLBACK_LANGUAGE_FILENAME = "fallback_language.txt";
        public const string POEDIT_POT_FILENAME = "iron_crown.pot";
        public const char DUPLICATE_LOC_KEY_SYMBOL = '@';

        /// <summary>
        /// Pairs one Unity language with its code. Codes mix plain two-letter forms with region
        /// forms such as "zh_CN".
        /// </summary>
        class UnityLanguage
        {
            public readonly SystemLanguage m_systemLanguage;
            public readonly string m_iso;

            public UnityLanguage(SystemLanguage systemLanguage, string iso)
            {
                m_systemLanguage = systemLanguage;
                m_iso = iso;
            }
        }
        
        // Table of all Unity systems languages. Don't know if there's a built in way to convert ISO to system language.
        static readonly UnityLanguage[] UnityLanguages =
        {
            new UnityLanguage(SystemLanguage.Afrikaans, "af"),
            new UnityLanguage(SystemLanguage.Arabic, "ar"),
            new UnityLanguage(SystemLanguage.Basque, "eu"),
            new UnityLanguage(SystemLanguage.Belarusian, "be"),
            new UnityLanguage(SystemLanguage.Bulgarian, "bg"),
            new UnityLanguage(SystemLanguage.Catalan, "ca"),
            new UnityLanguage(SystemLanguage.Chinese, "zh"), 
            new UnityLanguage(SystemLanguage.ChineseSimplified, "zh_CN"),
            new UnityLanguage(SystemLanguage.ChineseTraditional, "zh_TW"),
            new UnityLanguage(SystemLanguage.Czech, "cs"),
            new UnityLanguage(SystemLanguage.Danish, "da"),
            new UnityLanguage(SystemLanguage.Dutch, "nl"),
            new UnityLanguage(SystemLanguage.English, "en"),
            new UnityLanguage(SystemLanguage.Estonian, "et"),
            new UnityLanguage(SystemLanguage.Faroese, "fo"),
            new UnityLanguage(SystemLanguage.Finnish, "fi"),
            new UnityLanguage(SystemLanguage.French, "fr"),
            new UnityLanguage(SystemLanguage.German, "de"),
            new UnityLanguage(SystemLanguage.Greek, "el"),
            new UnityLanguage(SystemLanguage.Hebrew, "he"),
            new UnityLanguage(SystemLanguage.Hungarian, "hu"),
            new UnityLanguage(SystemLanguage.Icelandic, "is"),
            new UnityLanguage(SystemLanguage.Indonesian, "id"),
            new UnityLanguage(SystemLanguage.Italian, "it"),
            new UnityLanguage(SystemLanguage.Japanese, "ja"),
            new UnityLanguage(SystemLanguage.Korean, "ko"),
            new UnityLanguage(SystemLanguage.Latvian, "lv"),
            new UnityLanguage(SystemLanguage.Lithuanian, "lt"),
            new UnityLanguage(SystemLanguage.Norwegian, "no"),
            new UnityLanguage(SystemLanguage.Polish, "pl"),
            new UnityLanguage(SystemLanguage.Portuguese, "pt"),
            new UnityLanguage(SystemLanguage.Romanian, "ro"),
            new UnityLanguage(SystemLanguage.Russian, "ru"),
            new UnityLanguage(SystemLanguage.SerboCroatian, "hr"),
            new UnityLanguage(SystemLanguage.Slovak, "sk"),
            new UnityLanguage(SystemLanguage.Slovenian, "sl"),
            new UnityLanguage(SystemLanguage.Spanish, "es"),
            new UnityLanguage(SystemLanguage.Swedish, "sv"),
            new UnityLanguage(SystemLanguage.Thai, "th"),
            new UnityLanguage(SystemLanguage.Turkish, "tr"),
            new UnityLanguage(SystemLanguage.Ukrainian, "uk"),
            new UnityLanguage(SystemLanguage.Vietnamese, "vi"),
        };
        
        public static string SystemLanguageToISO(SystemLanguage language)
        {
            // Linear search over the table. A language missing from it logs a warning and gives an
            // empty string.
            int idx = Array.FindIndex(UnityLanguages, unityLang => unityLang.m_systemLanguage == language);
            if (idx >= 0)
            {
                return UnityLanguages[idx].m_iso;
            }
            RedExternal.RedDebug.LogWarning((string)TextBasedEditorPrefsBaseType.LOCALE_TAG, $"Unrecognized language \"{language}\".");
            return string.Empty;
        }

        public static SystemLanguage ISOToSystemLanguage(string iso)
        {
            // Needs an exact, case-sensitive match, so "zh-CN" or "EN" gives
            // SystemLanguage.Unknown.
            int idx = Array.FindIndex(UnityLanguages, unityLang => unityLang.m_iso == iso);
            if (idx >= 0)
            {
                return UnityLanguages[idx].m_systemLanguage;
            }
            RedExternal.RedDebug.LogWarning((string)TextBasedEditorPrefsBaseType.LOCALE_TAG, "Unrecognized ISO \"" + iso + "\".");
            return SystemLanguage.Unknown;
        }

        /// <summary>
        /// Needs a current language, since GetLanguage() is dereferenced without a null check.
        /// Example: key "item" with qty 3 in Polish tries "item+plural", falling back to "item". It
        /// then tries that result plus "+pl", falling back again if absent.
        /// </summary>
        public static string GetPluralizationKey(string locKey, int qty)
        {
            locKey = LocalizationCascadingLookup.GetLocKey(locKey, "plural");

            if (Localization.Instance.GetLanguage().IsPolish)
            {
                locKey = GetPolishPluralizationVariant(locKey, qty);
            }
            
            if (Localization.Instance.GetLanguage().IsRussian)
            {
                locKey = GetRussianPluralizationVariant(locKey, qty);
            }
            
            if (Localization.Instance.GetLanguage().IsCzech)
            {
                locKey = GetCzechPluralizationVariant(locKey, qty);
            }
            
            if (Localization.Instance.GetLanguage().IsUkrainian)
            {
                locKey = GetUkrainianPluralizationVariant(locKey, qty);
            }

            return locKey;
        }

        public static bool IsNumberAndPercentageSpaced(LanguageDefinition language)
        {
            // These five languages put a space between a number and its percent sign. Every other
            // language returns false.
            if (language.IsGerman || language.IsCzech || language.IsFrench || language.IsSpanish || language.IsRussian)
            {
                return true;
            }

            return false;
        }
        
        public static string GetPolishPluralizationVariant(string locKey, int qty)
        {
            // 2, 3, 4? -yes | 12, 13, 14 -no | all else see above
            string qtyStr = qty.ToString();
            // Tests the last decimal digit. Example: 3 and 23 take the variant, while 13 does not
            // because it lies between 10 and 20.
            var lastChar = qtyStr[qtyStr.Length - 1];
            if ((lastChar == '2' ||
                lastChar == '3' ||
                lastChar == '4') && (qty < 10 || qty > 20))
            {
                locKey = LocalizationCascadingLookup.GetLocKey(locKey, "pl");
            }

            return locKey;
        }

        public static string GetRussianPluralizationVariant(string locKey, int qty)
        {
            // Quantities ending in 2 to 4, except 12 to 14, take the variant. Other quantities keep the plural key.
            if (qty % 10 >= 2 && qty % 10 <= 4 && (qty % 100 < 12 || qty % 100 > 14))
            {
                locKey = LocalizationCascadingLookup.GetLocKey(locKey, "ru");
            }

            return locKey;
        }

        public static string GetCzechPluralizationVariant(string locKey, int qty)
        {
            // Only exact quantities 2, 3 and 4 match, so 22 keeps the plain plural key.
            if (qty >= 2 && qty <= 4)
            {
                locKey = LocalizationCascadingLookup.GetLocKey(locKey, "cz");
            }

            return locKey;
        }
        
        public static string GetUkrainianPluralizationVariant(string locKey, int qty)
        {
            // Only 2, 3 and 4 match, as in the Czech rule, here using the "ukr" suffix.
            if (qty >= 2 && qty <= 4)
            {
                locKey = LocalizationCascadingLookup.GetLocKey(locKey, "ukr");
            }

            return locKey;
        }
    }
}
