/*
 * Holds the current language and turns loc keys into display text. Initialize subscribes to
 * language-changed and profile-changed events, builds the selectable language list, then raises a
 * language-changed event for the startup language. HandleEventLanguageChanged answers that event
 * by calling SetLanguage, which loads the translation data. A lookup tries a gamepad-prefixed key
 * first, then a platform-prefixed key, then the plain key, and picks one string at random when a
 * key holds several. The result passes through GetSubstitutedText, which expands caller-supplied
 * ${...} pairs, nested #{...} loc keys, @{...} input-button tokens and a few fixed tokens.
 */
using System;
using System.Collections.Generic;
using Assets.Code.Events;
using Assets.Code.Inputs;
using Assets.Code.Locale.Events;
using Assets.Code.Math;
using Assets.Code.Profile;
using Assets.Code.Profile.Events;
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;
using JetBrains.Annotations;
using LoadingSequencer.Src;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Assets.Code.Locale
{
    [AutoInitialize]
    public class Localization : Singleton<Localization>
    {
        public static readonly System.Text.Encoding DefaultEncoding = System.Text.Encoding.UTF8;
        /// <summary>
        /// Prepended to a key only while the active input device is a controller, so "confirm" is
        /// first looked up as "gamepad_confirm".
        /// </summary>
        private const string GamepadPrefix = "gamepad_";
        
        /// <summary>
        /// Null while nothing is loaded. SetLanguage always sets it together with m_loadedLocData,
        /// so a non-null language implies loaded data.
        /// </summary>
        LanguageDefinition m_languageDef;
        ILocalizationData m_loadedLocData;
        /// <summary>
        /// Built once in Initialize and null before that.
        /// </summary>
        LanguageDefinition[] m_validLanguages;
        /// <summary>
        /// Keys already warned about, so each missing key is logged once per language. It is
        /// cleared on every language change.
        /// </summary>
        HashSet<string> m_loggedMissingKeys;

        public Localization()
        {
            m_loggedMissingKeys = new HashSet<string>();
        }
        
        [SystemStart]
        [RunInMainThread]
        protected void Initialize()
        {
            EventManager.AddListener<EventLanguageChanged>(HandleEventLanguageChanged, priority:EventManager.PRIORITY_VERY_HIGH);
            // A profile change re-resolves the startup language and broadcasts it again through
            // the same event path.
            EventManager.AddListener<EventCurrentProfileChanged>(HandleEventCurrentProfileChanged);
            CreateValidLanguages();
            InitializeStartupLanguage();
        }

        protected override void Shutdown()
        {
            base.Shutdown();
            EventManager.RemoveListener<EventLanguageChanged>(HandleEventLanguageChanged);
            EventManager.RemoveListener<EventCurrentProfileChanged>(HandleEventCurrentProfileChanged);
        }

        void HandleEventLanguageChanged(EventLanguageChanged evt)
        {
            // The cache is cleared even when SetLanguage fails, so missing keys may be warned
            // again under the old language.
            SetLanguage(evt.m_languageDef);
            m_loggedMissingKeys.Clear();
        }

        void HandleEventCurrentProfileChanged(EventCurrentProfileChanged currentProfileChanged)
        {
            InitializeStartupLanguage();
        }
        
        /// <summary>
        /// Sets no language itself. It raises EventLanguageChanged, and HandleEventLanguageChanged
        /// does the loading. If no start language is found, it logs and the current language stays.
        /// </summary>
        public void InitializeStartupLanguage()
        {
            var startupLanguage = LanguageUtils.GetValidApplicationStartLanguage();
            if (startupLanguage == null)
            {
                Debug.LogError("Couldn't get a valid start-up language.");
                return;
            }

            EventLanguageChanged.Trigger(startupLanguage, true);
        }

        /// <summary>
        /// The order is fixed: system default, then English, then the foreign languages in the
        /// order LanguageUtils returns them. Duplicates are not removed.
        /// </summary>
        void CreateValidLanguages()
        {
            LanguageDefinition sysDefLang = LanguageDefinition.CreateSystemDefault();
            LanguageDefinition englishLang = LanguageDefinition.CreateISO(SystemLanguage.English);

            var validLangs = new List<LanguageDefinition>
            {
                sysDefLang,
                englishLang,
            };
            
            LanguageDefinition[] validForeignLangs = LanguageUtils.GetValidForeignLanguages();

            validLangs.AddRange(validForeignLangs);
            m_validLanguages = validLangs.ToArray();
        }

        /// <summary>
        /// Returns the stored array itself, so changes made by a caller alter the list every other
        /// caller sees.
        /// </summary>
        public LanguageDefinition[] GetValidLanguages()
        {
            return m_validLanguages;
        }

        [CanBeNull]
        public LanguageDefinition GetLanguage()
        {
            return m_languageDef;
        }

        /// <summary>
        /// Returns false and keeps the previous language and data when the translation is invalid
        /// or fails to load. Only a null argument clears both.
        /// </summary>
        public bool SetLanguage([CanBeNull] LanguageDefinition languageDef)
        {
            // Null means nothing is loaded.
            if (languageDef == null)
            {
                m_languageDef = null;
                m_loadedLocData = null;
                return true;
            }
            if (!languageDef.IsActual)
            {
                // A definition that is not actual is swapped for the one GetActual returns and
                // checked again by recursion.
                return SetLanguage(languageDef.GetActual());
            }
            if (!languageDef.HasValidTranslation)
            {
                Debug.LogError($"Language \"{languageDef}\" does not have a valid translation available.");
                return false;
            }

            ILocalizationData locData = languageDef.LoadTranslation();
            if (locData == null)
            {
                Debug.LogError($"Couldn't load loc data for language \"{languageDef}\".");
                return false;
            }
                    
            // Set the language props.
            m_languageDef = languageDef;
            m_loadedLocData = locData;
                    
            Debug.Log($"Successfully set language to \"{languageDef}\".");
            return true;
        }

        public int GetUniqueLocKeyCount()
        {
            if (m_loadedLocData == null)
            {
                return 0;
            }
            // This can throw for data sources without key enumeration, such as
            // LocalizationAssetReference.
            return m_loadedLocData.GetUniqueLocKeyCount();
        }

        public string GetUniqueLocKey(int index)
        {
            if (m_loadedLocData == null)
            {
                return null;
            }
            return m_loadedLocData.GetUniqueLocKey(index);
        }

        /// <summary>
        /// Needs loaded data. Any non-null array, even an empty one, stops the fallback chain.
        /// Example on a console with a controller and key "confirm": prefix+"gamepad_confirm", then
        /// "gamepad_confirm", then prefix+"confirm", then "confirm".
        /// </summary>
        string[] GetLocalizedString(string key)
        {
            string[] locStrings = null;
            locStrings = GetLocalizedStringForGamepad(key);
            if (locStrings != null)
            {
                return locStrings;
            }

            locStrings = GetLocalizedStringForPlatform(key);
            if (locStrings != null)
            {
                return locStrings;
            }

            return m_loadedLocData.GetLocalizedStrings(key);
        }

        string[] GetLocalizedStringForGamepad(string key)
        {
            if (SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.CONTROLLER)
            {
                key = GamepadPrefix + key;
                // The platform prefix goes in front of the gamepad prefix, e.g. LocalePrefix +
                // "gamepad_" + key.
                string[] locStrings = GetLocalizedStringForPlatform(key);
                if (locStrings != null)
                {
                    return locStrings;
                }

                return m_loadedLocData.GetLocalizedStrings(key);
            }

            return null;
        }

        string[] GetLocalizedStringForPlatform(string key)
        {
            // Returns null off console so that GetLocalizedString moves on to the plain key.
            if (Platform.PlatformMgr.Instance.IsConsole)
            {
                return m_loadedLocData.GetLocalizedStrings(Platform.PlatformMgr.Instance.LocalePrefix + key);
            }
            
            return null;
        }

        public int GetLocKeyValueCount(string locKey)
        {
            if (m_loadedLocData == null)
            {
                Debug.LogError("No loaded localization data.");
                return 0;
            }

            var locStrings = GetLocalizedString(locKey);
            return locStrings == null ? 0 : locStrings.Length;
        }

        /// <summary>
        /// A null or empty key is shown as "EMPTY KEY". Rich-text color tags make placeholders
        /// stand out in the UI.
        /// </summary>
        string GetColoredMissingKey(string missingKey)
        {
            if (string.IsNullOrEmpty(missingKey))
            {
                missingKey = "EMPTY KEY";
            }
            return "<color=#00FFFF>" + missingKey + "</color>";
        }

        bool ShouldLogMissingKey(string missingKey)
        {
            return !m_loggedMissingKeys.Contains(missingKey);
        }
        
        static int NextRandomStringsIndex(int stringCount)
        {
            return RandomContainer.Range(Game.RandomIdentifier.LOCALIZATION, 0, stringCount);
        }

        /// <summary>
        /// Returns null for a null or empty array. Otherwise a key with several strings can give a
        /// different variant on each call.
        /// </summary>
        static string GetRandomString([CanBeNull] string[] locStrings)
        {
            if (locStrings.IsNullOrEmpty())
            {
                return null;
            }

            int subsetIdx = NextRandomStringsIndex(locStrings.Length);
            return locStrings[subsetIdx];
        }

        /// <summary>
        /// Reads m_loadedLocData without a check. Public callers guard with m_languageDef, which
        /// SetLanguage sets together with the data.
        /// </summary>
        string GetLocalizedString(string key, bool canShowMissingKey, bool showMissingLocWarning)
        {
            if (string.IsNullOrEmpty(key))
            {
                return GetColoredMissingKey(key);
            }

            var locStrings = GetLocalizedString(key);

            if (locStrings.IsNullOrEmpty())
            {
                // Warns only on the first miss of each key since the last language change.
                if (showMissingLocWarning && ShouldLogMissingKey(key))
                {
                    Debug.LogWarning("Missing localization key \"" + key + "\".");
                    m_loggedMissingKeys.Add(key);
                }

                if (canShowMissingKey)
                {
                    return GetColoredMissingKey(key);
                }
                else
                {
                    return null;
                }
            }
            else
            {
                // This goes to the params overload with no substitutions, so ${...} tokens stay as
                // written. Only #{...}, @{...} and the fixed tokens are expanded.
                return GetSubstitutedText(GetRandomString(locStrings));
            }
        }
        
        /// <summary>
        /// Returns null, not a colored placeholder, when there is no language or no string. That
        /// makes it usable as an existence probe, which the cascading lookup relies on.
        /// </summary>
        [CanBeNull]
        public string TryGetString(string key, bool showMissingLocWarning = false)
        {
            if (m_languageDef == null)
            {
                return null;
            }

            return GetLocalizedString(key, false, showMissingLocWarning);
        }
        
        /// <summary>
        /// A missing key comes back as the colored key text and warns by default.
        /// </summary>
        public string GetString(string key, bool showMissingLocWarning = true)
        {
            if (m_languageDef == null)
            {
                return "<color=EBC012>key</color>";
            }

            return GetLocalizedString(key, true, showMissingLocWarning);
        }

        /// <summary>
        /// Falls back to the literal Text when there is no key or the key is missing; otherwise a
        /// random variant is used. It does not check m_languageDef, so a non-empty LocKey needs
        /// loaded data.
        /// </summary>
        public string GetSubstitutedString(LocalizedString locString, List<string> substitutionsKVList, bool showMissingLocWarning)
        {
            string locStr;
            if (string.IsNullOrEmpty(locString.LocKey))
            {
                locStr = locString.Text;
            }
            else
            {
                var locStrings = GetLocalizedString(locString.LocKey);
                
                if (locStrings.IsNullOrEmpty())
                {
                    if (showMissingLocWarning && ShouldLogMissingKey(locString.LocKey))
                    {
                        Debug.LogWarning("Missing localization key for substituted text: \"" + locString.LocKey + "\".");
                        m_loggedMissingKeys.Add(locString.LocKey);
                    }
                    
                    locStr = locString.Text;
                }
                else
                {
                    locStr = GetRandomString(locStrings);
                }
            }
            
            return GetSubstitutedText(locStr, substitutionsKVList);
        }

        /// <summary>
        /// substitutionsKVList is a flat pair list: each even index is a full token with braces,
        /// such as "${dmg}", and the next entry is its replacement. Each pass handles the earliest
        /// token in the text. Example: "Deal ${dmg} to #{foe}" with ["${dmg}","5"] becomes "Deal 5
        /// to #{foe}", and the next pass replaces #{foe} with GetString("foe").
        /// </summary>
        public string GetSubstitutedText(string sourceText, List<string> substitutionsKVList)
        {
            string text = sourceText;

            // Keep on subbing through the string while the input list has elements and there are substitutable text.
            while ((!substitutionsKVList.IsNullOrEmpty() && text.Contains("${"))
                   || text.Contains("#{")    // Loc Key
                   || text.Contains("@{"))   // Skill button
            {
                int substitutionIdx = text.IndexOf("${");
                int locKeyIdx = text.IndexOf("#{");
                int skillButtonIdx = text.IndexOf("@{");

                // ${ wins only when the list is non-empty and it comes before every #{ and @{.
                // With an empty list, ${ tokens are never chosen.
                bool isInputListSub = !substitutionsKVList.IsNullOrEmpty() && substitutionIdx >= 0 && ((locKeyIdx < 0 || substitutionIdx < locKeyIdx) && ((skillButtonIdx < 0 || substitutionIdx < skillButtonIdx)));
                // If neither ${ nor #{ applies, the pass falls through to the @{ token.
                bool isLocKeySub = locKeyIdx >= 0 && ((skillButtonIdx < 0 || locKeyIdx < skillButtonIdx));
                int startIdx = isInputListSub ? substitutionIdx : (isLocKeySub ? locKeyIdx : skillButtonIdx);

                // The token ends at the first '}' after its opener, so nested braces are not
                // paired. Example: "#{ab}" gives start 0, end 4 and length 5.
                int substitutionEnd = text.IndexOf('}', startIdx);
                int substitutionLength = substitutionEnd - startIdx + 1;
                
                // The shortest valid substitution is the two-character opener, one character of text and the closing brace.
                if (startIdx < 0 ||
                    substitutionLength < 4)
                {
                    // Returns the untouched source, dropping any substitutions already made in
                    // earlier passes.
                    Debug.LogError($"Found invalid substitution text. Probably missing {{ or }} in \"{sourceText}\".");
                    return sourceText;
                }

                string substitutionText = text.Substring(startIdx, substitutionLength);
                // This is an input list [kv] lookup.
                if (isInputListSub && !substitutionsKVList.IsNullOrEmpty())
                {
                    string replacementText = substitutionText;
                    bool found = false; // To check for a purposeful nada substitution like ""
                    // Only even indices are compared, and against the whole token, braces
                    // included.
                    for (int i = 0; i < substitutionsKVList.Count; i += 2)
                    {
                        if (substitutionsKVList[i].Equals(substitutionText))
                        {
                            replacementText = substitutionsKVList[i+1];
                            found = true;
                            break;
                        }
                    }
                    
                    // Fall back if not found. In case there is a valid loc key that is special cased like a skill hover token which may not be subbed through this method, or that the item count is not present. 
                    if (!found)
                    {
                        // An unmatched "${foo}" becomes "foo". This removes the opener, so the
                        // loop cannot keep finding the same token.
                        replacementText = substitutionText.Substring(2, substitutionText.Length - 3) ?? "";
                    }

                    // Replace swaps every occurrence of the identical token in one pass.
                    text = text.Replace(substitutionText, replacementText);
                }
                else if (isLocKeySub)
                {
                    string locKey = substitutionText.Substring(2, substitutionText.Length - 3);
                    // Through GetString, a missing nested key shows as colored text and warns.
                    // Tokens inside the nested result are expanded on later passes, because the
                    // loop rescans the whole text.
                    string recursedText = GetString(locKey);
                    text = text.Replace(substitutionText, recursedText);
                }
                else
                {
                    string buttonActionName = substitutionText.Substring(2, substitutionText.Length - 3);
                    // If no button is bound, the action name itself is shown.
                    string replacementText = SingletonMonoBehaviour<InputSystemBhv>.Instance.GetFirstButton(buttonActionName);
                    if (string.IsNullOrEmpty(replacementText))
                    {
                        replacementText = buttonActionName;
                    }

                    if (SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.CONTROLLER)
                    {
                        // With a controller active, the button becomes a sprite tag from the
                        // platform's controller asset, named by the button.
                        text = text.Replace(substitutionText, $"<sprite=\"{Platform.PlatformMgr.Instance.ControllerAsset}\" name=\"{replacementText}\">"); 
                    }
                    else
                    {
                        text = text.Replace(substitutionText, replacementText);
                    }
                }
            }

            // Substitute non-braced handled substitution.
            text = text.Replace("\\n", "\n");
            text = text.Replace("{q}", "\"");

            // {faction} is replaced only while an active biome is valid, using the key
            // "biome_enemy_faction_" plus the biome's name. Otherwise the token stays in the text.
            if (text.Contains("{faction}") && Run.RunBhv.ActiveBiome.IsValid())
            {
                var biomeName = Run.RunBhv.ActiveBiome.ToString();
                text = text.Replace("{faction}", GetString("biome_enemy_faction_" + biomeName));
            }
                
            if (text.Contains("{version}"))
            {
                var versionStr = Utils.Version.VersionInfoUtils.GetVersionNumber().ToString();
                text = text.Replace("{version}", versionStr);
            }

            return text;
        }

        public string GetSubstitutedText(string sourceText, params string[] substitutions)
        {
            // With no arguments the list is empty, so ${...} tokens stay as written.
            return GetSubstitutedText(sourceText, new List<string>(substitutions));
        }
    }
}
