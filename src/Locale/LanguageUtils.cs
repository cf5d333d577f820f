/*
 * Chooses the language the application starts in and lists the foreign languages that have .po
 * files. The start language is picked by trying candidates in a fixed order: the language saved in
 * the current profile, the system default, a language named in a fallback text file, and finally
 * English, taking the first whose translation validates. Foreign languages are found by scanning
 * the top level of the foreign source folder for .po files and turning each filename into an ISO
 * definition.
 */
using Assets.Code.Profile;
using Assets.Code.Utils;
using RedExternal;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Assets.Code.Locale
{
    public static class LanguageUtils
    {
        private static LanguageDefinition StreamingAssetsLanguageDefinition
        {
            get
            {
                // Reads an ISO code from a text file under the localization root; a missing file,
                // empty text or whitespace-only text each give null with its own warning.
                string path = LocalizationUtil.ROOT_PATH + "fallback_language.txt";
                if (!File.Exists(path))
                {
                    RedDebug.LogWarning(TextBasedEditorPrefsBaseType.LOCALE_TAG,
                        string.Format("Couldn't find fallback language file \"{0}\".", path));
                    return null;
                }

                string fileText = FileUtils.ReadAllText(path, true);
                if (string.IsNullOrEmpty(fileText))
                {
                    RedDebug.LogWarning(TextBasedEditorPrefsBaseType.LOCALE_TAG,
                        string.Format("No text in fallback language file \"{0}\".", path));
                    return null;
                }

                // E.g. " fr\n" becomes "fr" before the definition is created.
                string trimmedText = fileText.Trim();
                if (string.IsNullOrEmpty(trimmedText))
                {
                    RedDebug.LogWarning(TextBasedEditorPrefsBaseType.LOCALE_TAG,
                        string.Format("No ISO in fallback language file \"{0}\".", path));
                    return null;
                }

                return LanguageDefinition.CreateISO(trimmedText);
            }
        }

        public static LanguageDefinition[] GetValidForeignLanguages()
        {
            // EnumerateFiles without a search option scans only the top folder, not its
            // subfolders.
            IEnumerable<string> filePaths = Directory.EnumerateFiles(
                LocalizationUtil.FOREIGN_SOURCE_PATH, "*.po");

            List<LanguageDefinition> validLanguages = new List<LanguageDefinition>();
            foreach (string filePath in filePaths)
            {
                string[] pathChunks = filePath.Split('/', '\\');
                string endingChunk = pathChunks.Last();
                // The ISO is the filename up to its first dot: "de_DE.po" gives "de_DE", while
                // "de.old.po" gives "de", and the "de.po" check below then decides whether it is
                // kept.
                string isoChunk = endingChunk.Split(new char[] { '.' }).First();

                if (string.IsNullOrEmpty(isoChunk))
                {
                    Debug.LogError(string.Format("Invalid .po filename \"{0}\".", filePath));
                    continue;
                }

                LanguageDefinition language = LanguageDefinition.CreateISO(isoChunk);
                // Only the existence of the matching .po is checked here, not whether it
                // validates.
                if (!language.TranslationFileExists)
                {
                    Debug.LogError(string.Format("Foreign language \"{0}\" has an invalid .po file \"{1}\".",
                        isoChunk, filePath));
                    continue;
                }

                validLanguages.Add(language);
            }

            return validLanguages.ToArray();
        }

        /// <summary>
        /// Returns the first candidate with a valid translation, or null when none qualifies.
        /// </summary>
        public static LanguageDefinition GetValidApplicationStartLanguage()
        {
            // Try the saved profile language.
            if (ProfileBhv.HasInstance(false))
            {
                if (ProfileBhv.Instance.GetCurrentProfile() != null)
                {
                    // The saved override is considered only when a profile instance and a current
                    // profile both exist.
                    LanguageDefinition savedLanguage = Options.OptionsGame.Instance.LanguageOverride;
                    if (savedLanguage != null)
                    {
                        LanguageDefinition[] validLanguages = Localization.Instance.GetValidLanguages();
                        foreach (LanguageDefinition foreignLanguage in validLanguages)
                        {
                            // Matched by ToString against the list of valid languages, and the
                            // list's own instance is returned, not the saved one.
                            if (string.Compare(savedLanguage.ToString(), foreignLanguage.ToString()) == 0
                                && foreignLanguage.HasValidTranslation)
                            {
                                Debug.Log(string.Format("Choosing saved language \"{0}\" as start-up language.",
                                    foreignLanguage.GetActual()));
                                return foreignLanguage;
                            }
                        }
                    }
                }
            }
            else
            {
                // A missing profile instance is logged, but selection goes on with the remaining
                // candidates.
                Debug.LogError("Locale: ProfileBhv missing when choosing application start up language, will not be able to load it from profile");
            }

            // Try the System Default language.
            LanguageDefinition systemLanguage = LanguageDefinition.CreateSystemDefault();
            if (systemLanguage.HasValidTranslation)
            {
                Debug.Log(string.Format("Choosing system default \"{0}\" as start-up language.",
                    systemLanguage.GetActual()));
                // Returned unresolved, so the concrete language is worked out again from the
                // system setting whenever it is queried.
                return systemLanguage;
            }

            // Try the StreamingAssets fallback language.
            LanguageDefinition fallbackLanguage = StreamingAssetsLanguageDefinition;
            // Null when the fallback file is missing or blank, which skips this step.
            if (fallbackLanguage != null && fallbackLanguage.HasValidTranslation)
            {
                Debug.Log(string.Format("Choosing StreamingAssets language \"{0}\" as start-up language.",
                    fallbackLanguage));
                return fallbackLanguage;
            }

            // Try the English language.
            LanguageDefinition englishLanguage = LanguageDefinition.CreateISO(SystemLanguage.English);
            if (englishLanguage.HasValidTranslation)
            {
                Debug.Log(string.Format("Choosing last resort language \"{0}\" as start-up language.",
                    englishLanguage));
                // English passes HasValidTranslation without any file check whenever its mapped
                // code is exactly "en".
                return englishLanguage;
            }

            // Seems that every language is invalid.
            return null;
        }
    }
}
