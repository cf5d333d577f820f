/*
 * Describes a UI language either as a fixed ISO code or as "system default", which resolves to an
 * ISO code from Application.systemLanguage each time it is asked. Every language query on a
 * system-default instance first calls GetActual and then repeats the query on the result, so both
 * kinds answer the same way. From the resolved code it checks for a usable translation file
 * (binary .mo first, then .po), builds the display-name key and creates the matching
 * ILocalizationData: English data for "en", foreign .po data for any other code.
 * LanguageDefinitionType is the two-value enum that tells the kinds apart.
 */
using Assets.Code.Utils;
using RedExternal;
using System;
using System.IO;
using UnityEngine;

namespace Assets.Code.Locale
{
    [Serializable]
    public class LanguageDefinition
    {
        /// <summary>
        /// Kind of definition; only ISO instances carry a language code.
        /// </summary>
        private readonly LanguageDefinitionType m_type;

        /// <summary>
        /// ISO code that the Is* getters compare exactly; null for system default.
        /// </summary>
        private readonly string m_language;

        public LanguageDefinition() { }

        private LanguageDefinition(LanguageDefinitionType type, string language)
        {
            m_type = type;
            m_language = language;
        }

        public static LanguageDefinition CreateISO(string iso)
        {
            // An empty code gives null with a warning rather than an instance.
            if (string.IsNullOrEmpty(iso))
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.LOCALE_TAG, 
                    "Can't create LanguageDefinition with an empty ISO string.");
                return null;
            }

            return new LanguageDefinition(LanguageDefinitionType.ISO, iso);
        }

        public static LanguageDefinition CreateISO(SystemLanguage language)
        {
            // Maps the Unity enum to a code first, so any language the mapping turns into an empty
            // string also gives null.
            return CreateISO(LocalizationUtil.SystemLanguageToISO(language));
        }

        public static LanguageDefinition CreateSystemDefault()
        {
            return new LanguageDefinition(LanguageDefinitionType.SYSTEM_DEFAULT, null);
        }

        /// <summary>
        /// True only for ISO; a system default has to be resolved through GetActual.
        /// </summary>
        public bool IsActual { get { return m_type == LanguageDefinitionType.ISO; } }

        public LanguageDefinition GetActual()
        {
            if (m_type == LanguageDefinitionType.ISO)
            {
                return this;
            }
            else if (m_type == LanguageDefinitionType.SYSTEM_DEFAULT)
            {
                // Read on every call, so the result follows the current system language instead of
                // a cached value.
                SystemLanguage systemLanguage = Application.systemLanguage;
                if (systemLanguage != SystemLanguage.Unknown)
                {
                    return CreateISO(systemLanguage);
                }
                else
                {
                    RedDebug.LogWarning(TextBasedEditorPrefsBaseType.LOCALE_TAG,
                        "SystemLanguage is unknown, defaulting to English.");
                    // An unknown system language maps to English rather than to null.
                    return CreateISO(SystemLanguage.English);
                }
            }

            Debug.LogError(string.Format("Unsupported {0} \"{1}\".", "LanguageDefinitionType", m_type));
            return null;
        }

        // Language Getters

        public bool IsEnglish
        {
            get
            {
                if (!IsActual)
                {
                    return GetActual().IsEnglish;
                }

                // string.Equals here is ordinal and case-sensitive, so "EN" or "en_US" do not
                // count as English.
                return string.Equals(m_language, "en");
            }
        }

        public bool IsGerman
        {
            get
            {
                if (!IsActual)
                {
                    return GetActual().IsGerman;
                }

                // The codes take different forms: some are bare ("ru"), others carry a region
                // ("de_DE", "es_lat", "zh_CN"), and each one must match exactly.
                return string.Equals(m_language, "de_DE");
            }
        }

        public bool IsRussian
        {
            get
            {
                if (!IsActual)
                {
                    return GetActual().IsRussian;
                }

                return string.Equals(m_language, "ru");
            }
        }

        public bool IsCzech
        {
            get
            {
                if (!IsActual)
                {
                    return GetActual().IsCzech;
                }

                return string.Equals(m_language, "cs");
            }
        }

        public bool IsPolish
        {
            get
            {
                if (!IsActual)
                {
                    return GetActual().IsPolish;
                }

                return string.Equals(m_language, "pl");
            }
        }

        public bool IsFrench
        {
            get
            {
                if (!IsActual)
                {
                    return GetActual().IsFrench;
                }

                return string.Equals(m_language, "fr");
            }
        }

        public bool IsSpanish
        {
            get
            {
                if (!IsActual)
                {
                    return GetActual().IsSpanish;
                }

                return string.Equals(m_language, "es_lat");
            }
        }

        public bool IsItalian
        {
            get
            {
                if (!IsActual)
                {
                    return GetActual().IsItalian;
                }

                return string.Equals(m_language, "it");
            }
        }

        public bool IsChinese
        {
            get
            {
                if (!IsActual)
                {
                    return GetActual().IsChinese;
                }

                return string.Equals(m_language, "zh_CN");
            }
        }

        public bool IsJapanese
        {
            get
            {
                if (!IsActual)
                {
                    return GetActual().IsJapanese;
                }

                return string.Equals(m_language, "ja");
            }
        }

        public bool IsKorean
        {
            get
            {
                if (!IsActual)
                {
                    return GetActual().IsKorean;
                }

                return string.Equals(m_language, "ko");
            }
        }

        public bool IsUkrainian
        {
            get
            {
                if (!IsActual)
                {
                    return GetActual().IsUkrainian;
                }

                return string.Equals(m_language, "uk");
            }
        }

        /// <summary>
        /// CJK covers Chinese, Japanese and Korean; fallback reliance adds Ukrainian to that set.
        /// </summary>
        public bool IsCJK { get { return IsChinese || IsJapanese || IsKorean; } }
        public bool IsFallbackReliant { get { return IsChinese || IsJapanese || IsKorean || IsUkrainian; } }

        // Validity

        public bool HasValidTranslation
        {
            get
            {
                if (!IsActual)
                {
                    return GetActual().HasValidTranslation;
                }

                if (IsEnglish)
                {
                    // English needs no translation file, so it counts as valid without any file
                    // check.
                    return true;
                }

                string poFilePath = LocalizationUtil.FOREIGN_SOURCE_PATH + m_language + ".po";
                string moFilePath = LocalizationUtil.FOREIGN_BINSOURCE_PATH + m_language + ".mo";
                // The .mo binary sits under a separate root from the .po source; the .po is read
                // only when loading the .mo gives null.
                PoFile file = PoFile.LoadBin(moFilePath);

                //if we didnt set the MO file (not there or invalid) we should default back to PO
                if (file == null)
                {
                    file = PoFile.Load(poFilePath);
                }
                
                // A file that loads but fails IsValid still counts as having no valid translation.
                return file != null && file.IsValid();
            }
        }

        /// <summary>
        /// Checks only that the .po source exists, without loading or validating it.
        /// </summary>
        public bool TranslationFileExists { get { return File.Exists(LocalizationUtil.FOREIGN_SOURCE_PATH + m_language + ".po");
            } }

        // Display Name
        public string DisplayNameLocKey
        {
            get
            {
                const string baseDisplayNameLanguageKey = "language_display_name_";

                if (m_type == LanguageDefinitionType.ISO)
                {
                    // E.g. ISO "de_DE" gives "language_display_name_de_de"; a system default gets
                    // the "system_default" suffix without being resolved.
                    return baseDisplayNameLanguageKey + m_language.ToLowerInvariant();
                }
                else if (m_type == LanguageDefinitionType.SYSTEM_DEFAULT)
                {
                    return baseDisplayNameLanguageKey + "system_default";
                }

                Debug.LogError(string.Format("Unsupported {0} \"{1}\".", "LanguageDefinitionType", m_type));
                return null;
            }
        }

        public override string ToString()
        {
            if (m_type == LanguageDefinitionType.ISO)
            {
                // Returns the raw code; the start-up selection compares saved and available
                // languages through this string.
                return m_language;
            }
            else if (m_type == LanguageDefinitionType.SYSTEM_DEFAULT)
            {
                return "System Default";
            }

            Debug.LogError(string.Format("Unsupported {0} \"{1}\".", "LanguageDefinitionType", m_type));
            return null;
        }

        /// <summary>
        /// Resolves a system default first, then picks the English loader for "en" and the foreign
        /// .po loader for any other code; neither loader reads anything until it is queried.
        /// </summary>
        public ILocalizationData LoadTranslation()
        {
            if (!IsActual)
            {
                return GetActual().LoadTranslation();
            }

            if (IsEnglish)
            {
                return new EnglishLocalizationData();
            }
            else
            {
                return new ForeignLocalizationData(m_language);
            }
        }
    }

    /// <summary>
    /// Two-value kind enum; the names are lowercased, giving "iso" and "system_default".
    /// </summary>
    public class LanguageDefinitionType : CustomEnum<LanguageDefinitionType>
    {
        [Assets.Code.Utils.Attributes.StaticInitializer]
        public static readonly LanguageDefinitionType ISO = new LanguageDefinitionType("ISO".ToLowerInvariant());
        public static readonly LanguageDefinitionType SYSTEM_DEFAULT = new LanguageDefinitionType("SYSTEM_DEFAULT".ToLowerInvariant());
        public LanguageDefinitionType(string name) : base(name) { }
    }
}
