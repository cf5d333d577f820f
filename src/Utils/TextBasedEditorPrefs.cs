/*
 * Loads editor preference values from text files of "key-value" lines into the
 * TextBasedEditorPrefsBaseType custom-enum entries, and exposes typed getters and setters over
 * those entries. ParseTextFile rereads a file only when its write time is newer than the time
 * remembered for that path. It then hands the lines to SetEditorPrefsFromStringArray, which strips
 * comments, splits on the first '-', matches the key against the enum names and sets the value.
 * Unless the load is additive, that method clears all values first. CreateEditorPrefsString works
 * in the other direction, rebuilding file text from non-default values while keeping existing
 * comments.
 */
using System;
using System.Text;
using System.IO;
using UnityEngine;
using UnityEngine.Assertions;
using System.Collections.Generic;

using Assets.Code.Analytics;
using Assets.Code.Utils.Serialization;
using Newtonsoft.Json.Linq;

namespace Assets.Code.Utils
{
    public static class TextBasedEditorPrefs
    {
        private delegate void SaveEditorPrefsDelegate(string key, string value);
        private delegate bool SaveEditorPrefsIfNotDefaultDelegate(string key);
        private delegate void SetEditorPrefsDelegate(string key, string value);

        /// <summary>
        /// Lines are split with a count of 2, so only the first dash separates key from value:
        /// "path-a-b" gives key "path" and value "a-b".
        /// </summary>
        private static readonly char[] KEY_VALUE_SEPERATORS = new [] {'-'};
        /// <summary>
        /// A line counts as commented if either marker appears anywhere in it, not only at the
        /// start; the text from the earliest marker onward is the comment.
        /// </summary>
        private static readonly string[] COMMENT_STRINGS = new [] {"#", "//"};
        /// <summary>
        /// Keys listed here are skipped silently on load, so old files that still contain them
        /// raise no unrecognized-key error.
        /// </summary>
        private static readonly string[] OBSOLETE_PREFS = new [] {"localization_use_csv_directly"};
        
        private static readonly string TEXT_FILENAME = "editor_prefs.txt";
        private static readonly string STASH_FILENAME = "editor_prefs_stash.txt";
        private static readonly string TEXT_FILE_PATH = Application.dataPath + "/Editor/" + TEXT_FILENAME;
        private static readonly string STASH_FILE_PATH = Application.dataPath + "/Editor/" + STASH_FILENAME;
        private static readonly string STANDALONE_BUILD_FILE_PATH = Application.streamingAssetsPath + "/" + TEXT_FILENAME;
        
        private static readonly string DEMO_TEXT_FILENAME = "demo_editor_prefs.txt";
        private static readonly string DEMO_BUILD_FILE_PATH = Application.dataPath + "/Editor/" + DEMO_TEXT_FILENAME;
        private static readonly string STANDALONE_DEMO_BUILD_FILE_PATH = Application.streamingAssetsPath + "/" + DEMO_TEXT_FILENAME;

        private static readonly int KEY_INDEX = 0;
        private static readonly int VALUE_INDEX = 1;

        /// <summary>
        /// Each field holds the last write time seen for its file; DateTime.MinValue makes the
        /// first parse of an existing file always read it.
        /// </summary>
        private static DateTime LastTextWriteTime = DateTime.MinValue;
        private static DateTime LastStashWriteTime = DateTime.MinValue;
        private static DateTime LastStandaloneWriteTime = DateTime.MinValue;

        static TextBasedEditorPrefs()
        {
            // This will only be called once (if the class is still static)
            TextBasedEditorPrefsBaseType.ClearAllInstanceValues();
            // The streaming-assets file is read only when the command-line check passes; otherwise
            // values stay cleared after the line above.
            if (CommandLineUtils.IsEditorPrefsEnabled())
            {
                ParseTextFile(STANDALONE_BUILD_FILE_PATH, ref LastStandaloneWriteTime, false);
            }

        }

        public static void ParseDemoBuildEditorPrefs()
        {
            var timeStamp = DateTime.MinValue;
            // A fresh timestamp makes every call reread the file, and the additive load layers
            // demo values over the current ones.
            ParseTextFile(STANDALONE_DEMO_BUILD_FILE_PATH, ref timeStamp, true);
        }

        public static void ClearDemoBuildEditorPrefs()
        {
            var timeStamp = DateTime.MinValue;
            // The explicit clear resets values even when the standalone file is missing, in which
            // case ParseTextFile does nothing.
            TextBasedEditorPrefsBaseType.ClearAllInstanceValues();
            ParseTextFile(STANDALONE_BUILD_FILE_PATH, ref timeStamp, false);
        }

        public static void ParseWorkingTextFile()
        {
            ParseTextFile(TEXT_FILE_PATH, ref LastTextWriteTime, false);
        }

        public static void ParseStashTextFile()
        {
            ParseTextFile(STASH_FILE_PATH, ref LastStashWriteTime, false);
        }

        public static void ParseTextFile(string filePath, bool isAdditive)
        {
            // The throwaway timestamp means an existing file is always read, whatever was loaded
            // before.
            var timeStamp = DateTime.MinValue;
            ParseTextFile(filePath, ref timeStamp, isAdditive);
        }

        private static void ParseTextFile(string filePath, ref DateTime lastWriteTime, bool isAdditive)
        {
            // The stored time is updated before parsing, so a file left unchanged since its last
            // parse is skipped on later calls.
            if (File.Exists(filePath) && (lastWriteTime < File.GetLastWriteTime(filePath)))
            {
                lastWriteTime = File.GetLastWriteTime(filePath);
                SetEditorPrefsFromStringArray(File.ReadAllLines(filePath), isAdditive);
            }
        }

        public static void SetEditorPrefsFromStringArray(string[] textFileLines, bool isAdditive = false)
        {
            var valueHasBeenSet = false;
            if (!isAdditive)
            {
                // Clearing first keeps values from an earlier load from carrying over into a
                // non-additive load.
                TextBasedEditorPrefsBaseType.ClearAllInstanceValues();
            }
            for (int lineIndex = 0; lineIndex < textFileLines.Length; lineIndex++)
            {
                string line = textFileLines[lineIndex];
                // "speed-5 # note" is parsed as "speed-5 ", while a line that holds only a comment
                // is skipped.
                if (IsComment(line))
                {
                    line = RemoveComment(line);
                    if (line.Length == 0)
                    {
                        continue;
                    }
                }
                var lineSplit = line.Split(KEY_VALUE_SEPERATORS, 2);
                // Lines without a '-' are ignored without any error.
                if (lineSplit.Length > VALUE_INDEX)
                {
                    // Every whitespace character is removed from the key, so " my key -1" yields
                    // "mykey".
                    var key = lineSplit[KEY_INDEX].RemoveWhitespace();
                    if (!OBSOLETE_PREFS.Contains(key))
                    {
                        TextBasedEditorPrefsBaseType newEditorPref;
                        if (CustomEnum<TextBasedEditorPrefsBaseType>.TryToCast(key, out newEditorPref))
                        {
                            var val = lineSplit[VALUE_INDEX];
                            // Folder URL values keep their internal spaces; all other values have
                            // every whitespace character stripped.
                            if (!(newEditorPref is TextBasedEditorPrefsFolderUrlType))
                            {
                                val = val.RemoveWhitespace();
                            }
                            newEditorPref.SetValue(val);
                            valueHasBeenSet = true;
                        }
                        else
                        {
                            Debug.LogError("Unrecognized key \"" + key + "\" while setting editor prefs.");
                        }
                    }
                }
            }
            // The flag is set only when at least one recognized key was applied; comment-only,
            // malformed, obsolete or unknown lines do not count.
            if (!Debug.isDebugBuild && valueHasBeenSet)
            {
                //Attempt to disable analytics. DOES NOT SET EditorPrefs - this is a one way operation
                AnalyticsBhv.Instance?.DisableAnalyticsInRelease();
            }
        }

        public static bool GetBool(TextBasedEditorPrefsBoolType textBasedEditorPrefsBoolType)
        {
            return textBasedEditorPrefsBoolType.GetValue();
        }

        /// <summary>
        /// An int pref reads as true when its value is non-zero.
        /// </summary>
        public static bool GetBool(TextBasedEditorPrefsIntType textBasedEditorPrefsIntType)
        {
            return (textBasedEditorPrefsIntType.GetValue() != 0);
        }

        /// <summary>
        /// A string pref reads as true when its value is non-empty.
        /// </summary>
        public static bool GetBool(TextBasedEditorPrefsStringType textBasedEditorPrefsStringType)
        {
            return !string.IsNullOrEmpty(textBasedEditorPrefsStringType.GetValue());
        }

        public static bool GetLogFilterTag(TextBasedEditorPrefsLogFilterTagType textBasedEditorPrefsLogFilterTagType)
        {
            return textBasedEditorPrefsLogFilterTagType.GetValue();
        }

        public static string GetString(TextBasedEditorPrefsStringType textBasedEditorPrefsStringType)
        {
            return textBasedEditorPrefsStringType.GetValue();
        }

        public static string GetString(TextBasedEditorPrefsLibrarySearchableStringType textBasedEditorPrefsStringType)
        {
            return textBasedEditorPrefsStringType.GetValue();
        }

        /// <summary>
        /// Returns null rather than an empty array when the string is empty; "a, b" splits into "a"
        /// and " b", because nothing is trimmed.
        /// </summary>
        public static string[] GetStrings(TextBasedEditorPrefsStringType textBasedEditorPrefsStringType)
        {
            string[] valueToReturn = null;
            if (GetBool(textBasedEditorPrefsStringType))
            {
                valueToReturn = GetString(textBasedEditorPrefsStringType).Split(',');
            }
            return valueToReturn;
        }

        public static T GetComplexType<T>(TextBasedEditorPrefsStringType textBasedEditorPrefsStringType)
        {
            // Serialize complex object with NewtonSoft
            string jsonText = textBasedEditorPrefsStringType.GetValue();
            if (jsonText.IsNullOrEmpty())
            {
                // An empty pref deserializes as an empty JSON object, which gives a T with only
                // default field values.
                jsonText = "{}";
            }
            return JObject.Parse(jsonText).FromJson<T>();
        }

        public static string GetFileUrl(TextBasedEditorPrefsFolderUrlType fileUrlType)
        {
            return fileUrlType.GetValue();
        }

        /// <summary>
        /// Returns the first non-empty value; if every value is empty it returns the last one, and
        /// it returns null for an empty list.
        /// </summary>
        public static string GetFirstString(List<TextBasedEditorPrefsStringType> textBasedEditorPrefsStringTypes)
        {
            string foundString = null;
            foreach (var regionHub in textBasedEditorPrefsStringTypes)
            {
                foundString = GetString(regionHub);
                if (foundString.Length > 0)
                {
                    break;
                }
            }
            return foundString;
        }

        public static int GetInt(TextBasedEditorPrefsIndexType textBasedEditorPrefsIndexType)
        {
            return textBasedEditorPrefsIndexType.GetValue();
        }

        public static int GetInt(TextBasedEditorPrefsIntType textBasedEditorPrefsIntType)
        {
            return textBasedEditorPrefsIntType.GetValue();
        }

        public static float GetFloat(TextBasedEditorPrefsFloatType textBasedEditorPrefsFloatType)
        {
            return textBasedEditorPrefsFloatType.GetValue();
        }

        public static T GetCustomEnum<T>(TextBasedEditorPrefsStringType textBasedEditorPrefsStringType) where T : CustomEnum<T>
        {
            T castedValToReturn = null;
            var valToReturn = GetString(textBasedEditorPrefsStringType);
            // An empty string returns null without calling Cast.
            if (valToReturn.Length > 0)
            {
                castedValToReturn = CustomEnum<T>.Cast(valToReturn);
            }
            return castedValToReturn;
        }

        public static void SetBool(TextBasedEditorPrefsBoolType boolType, bool val)
        {
            // Each setter changes the in-memory value and then calls UpdateWorkingTextFile.
            boolType.SetValue(val);
            UpdateWorkingTextFile();
        }

        public static void SetLogFilterTag(TextBasedEditorPrefsLogFilterTagType logFilterTagType, bool val)
        {
            logFilterTagType.SetValue(val);
            UpdateWorkingTextFile();
        }

        public static void SetInt(TextBasedEditorPrefsIntType intType, int val)
        {
            intType.SetValue(val);
            UpdateWorkingTextFile();
        }

        public static void SetInt(TextBasedEditorPrefsIndexType indexType, int val)
        {
            indexType.SetValue(val);
            UpdateWorkingTextFile();
        }

        public static void SetFloat(TextBasedEditorPrefsFloatType floatType, float val)
        {
            floatType.SetValue(val);
            UpdateWorkingTextFile();
        }

        public static void SetString(TextBasedEditorPrefsStringType stringType, string val)
        {
            stringType.SetValue(val);
            UpdateWorkingTextFile();
        }

        public static void SetString(TextBasedEditorPrefsLibrarySearchableStringType stringType, string val)
        {
            stringType.SetValue(val);
            UpdateWorkingTextFile();
        }

        public static void SetComplexType<ObjT>(TextBasedEditorPrefsStringType stringType, ObjT val)
        {
            // Using NewtonSoft.Json to serialize this comple class
            var valueString = val.ToJson().ToString(Newtonsoft.Json.Formatting.None);
            stringType.SetValue(valueString);
            UpdateWorkingTextFile();
        }

        public static void SetFileUrl(TextBasedEditorPrefsFolderUrlType fileUrlType, string val)
        {
            fileUrlType.SetValue(val);
            UpdateWorkingTextFile();
        }

        public static void UpdateWorkingTextFile()
        {
        }

        public static void UpdateStashTextFile()
        {
        }
        
        public static void UpdateTextFile(string filePath, bool createFileIfItDoesNotExist=false, bool isDemoBuild = false)
        {
            // A missing file is created empty first, so the read below gets no lines and the
            // output holds only non-default values.
            if ((!File.Exists(filePath)) )
            {
                File.CreateText(filePath).Close();
            }
            if (File.Exists(filePath))
            {
                var textFileLines = File.ReadAllLines(filePath);
                StringBuilder stringBuilder = new StringBuilder();
                // For demo builds a single "demo_build-True" line is written first, and the
                // generated text has that same line, followed by CRLF, removed so it does not
                // appear twice.
                stringBuilder.AppendLine("demo_build-True");
                var editorPrefsString = CreateEditorPrefsString(textFileLines);
                if (isDemoBuild)
                {
                    editorPrefsString = editorPrefsString.Replace("demo_build-True\r\n", "");
                }
                File.WriteAllText(filePath, isDemoBuild ? stringBuilder.ToString() + editorPrefsString : editorPrefsString);
            }
        }

        /// <summary>
        /// Full-line comments move to the top, and recognized keys follow in file order with their
        /// trailing comments. Keys absent from the file come last. Example: with "# head", "a-1 //
        /// n" and "b-0", where a is non-default and b is default, the output is "# head", then a's
        /// line ending in "// n", and nothing for b.
        /// </summary>
        public static string CreateEditorPrefsString(string[] existingTextFileLines = null)
        {
            StringBuilder newTextBuilder = new StringBuilder();
            AppendFullLineComments(existingTextFileLines, newTextBuilder);
            // Each key found in the file is removed from this set, and the keys left over are the
            // ones appended at the end.
            HashSet<string> allEditorPrefsLeft = new HashSet<string>(CustomEnum<TextBasedEditorPrefsBaseType>.GetNames());
            if (existingTextFileLines != null)
            {
                for (int lineIndex = 0; lineIndex < existingTextFileLines.Length; lineIndex++)
                {
                    string line = existingTextFileLines[lineIndex];
                    string lineComment = "";
                    if (IsComment(line))
                    {
                        line = RemoveComment(line, out lineComment);
                        if (line.Length == 0)
                        {
                            continue;
                        }
                    }
                    var lineSplit = line.Split(KEY_VALUE_SEPERATORS, 2);
                    if (lineSplit.Length > VALUE_INDEX)
                    {
                        var key = lineSplit[KEY_INDEX].RemoveWhitespace();
                        TextBasedEditorPrefsBaseType newEditorPref;
                        if (CustomEnum<TextBasedEditorPrefsBaseType>.TryToCast(key, out newEditorPref))
                        {
                            allEditorPrefsLeft.Remove(key);
                            // The comment closes the pref's line, so it stays on the same line as
                            // the value; if nothing was appended, a non-empty comment is kept on a
                            // line of its own.
                            if (newEditorPref.AppendIfNotDefault(key, newTextBuilder))
                            {
                                newTextBuilder.AppendLine(lineComment);
                            }
                            else if (lineComment != "")
                            {
                                newTextBuilder.AppendLine(lineComment);
                            }
                        }
                    }
                }
            }
            foreach (var textBasedEditorPrefsObject in allEditorPrefsLeft)
            {
                TextBasedEditorPrefsBaseType newEditorPref;
                if (CustomEnum<TextBasedEditorPrefsBaseType>.TryToCast(textBasedEditorPrefsObject, out newEditorPref))
                {
                    if (newEditorPref.AppendIfNotDefault(textBasedEditorPrefsObject, newTextBuilder))
                    {
                        // Ends the line that AppendIfNotDefault wrote.
                        newTextBuilder.AppendLine();
                    }
                }
            }
            return newTextBuilder.ToString();
        }

        /// <summary>
        /// Only lines with nothing before the marker count as full-line comments; " # x", with a
        /// leading space, is written by neither this method nor the main loop.
        /// </summary>
        private static void AppendFullLineComments(string[] textFileLines, StringBuilder newTextFileLines)
        {
            if (textFileLines != null)
            {
                for (int lineIndex = 0; lineIndex < textFileLines.Length; lineIndex++)
                {
                    string line = textFileLines[lineIndex];
                    string lineComment = "";
                    if (IsComment(line))
                    {
                        line = RemoveComment(line, out lineComment);
                        if (line.Length == 0)
                        {
                            newTextFileLines.AppendLine(lineComment);
                        }
                    }
                }
            }
        }

        private static bool IsEditorPref(string key)
        {
            TextBasedEditorPrefsBaseType result;
            return CustomEnum<TextBasedEditorPrefsBaseType>.TryToCast(key, out result);
        }

        private static bool IsComment(string line)
        {
            bool isComment = false;
            // An empty line is never a comment, which lets the callers' empty-line checks skip it.
            if (line.Length > 0)
            {
                foreach (var commentString in TextBasedEditorPrefs.COMMENT_STRINGS)
                {
                    if (line.Contains(commentString))
                    {
                        isComment = true;
                        break;
                    }
                }
            }
            return isComment;
        }

        private static string RemoveComment(string line)
        {
            string comment;
            return TextBasedEditorPrefs.RemoveComment(line, out comment);
        }

        private static string RemoveComment(string line, out string comment)
        {
            // The earliest marker wins: "a-1 // x # y" has "//" at 4 and "#" at 9, so the line
            // becomes "a-1 " and the comment "// x # y".
            var lowestIndex = int.MaxValue;
            foreach (var commentString in TextBasedEditorPrefs.COMMENT_STRINGS)
            {
                var index = line.IndexOf(commentString);
                if (index >= 0 && index < lowestIndex)
                {
                    lowestIndex = index;
                }
            }
            // No marker was found, so the line is returned whole with an empty comment.
            if (lowestIndex == int.MaxValue)
            {
                comment = "";
                return line;
            }
            comment = line.Substring(lowestIndex);
            return line.Substring(0, lowestIndex);
        }
    }
}
