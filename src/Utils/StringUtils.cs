using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;

using Assets.Code.Utils.Serialization;

namespace Assets.Code.Utils
{
    public static class StringUtils
    {
        /// <summary>
        /// True when any source string contains any of the substrings; an empty list on either side
        /// gives false.
        /// </summary>
        public static bool ContainsAnySubStrings(this IReadOnlyList<string> sourceStrings, IReadOnlyList<string> checkSubStrings)
        {
            var containsAnySubStrings = false;
            var sourceStringsSize = sourceStrings.Count;
            for (var sourceStringIdx = 0; sourceStringIdx < sourceStringsSize; sourceStringIdx++)
            {
                if (ContainsAnySubStrings(sourceStrings[sourceStringIdx], checkSubStrings))
                {
                    containsAnySubStrings = true;
                    break;
                }
            }
            return containsAnySubStrings;
        }

        public static bool ContainsAnySubStrings(this string sourceString, IReadOnlyList<string> checkSubStrings)
        {
            var containsAnySubStrings = false;
            var checkSubStringsSize = checkSubStrings.Count;
            for (var checkSubStringIdx = 0; checkSubStringIdx < checkSubStringsSize; checkSubStringIdx++)
            {
                if (sourceString.Contains(checkSubStrings[checkSubStringIdx]))
                {
                    containsAnySubStrings = true;
                    break;
                }
            }
            return containsAnySubStrings;
        }

        public static char[] UNDERSCORE_CHARACTER = new [] {'_'};
        public static char[] COMMA_CHARACTER = new [] {','};
        public static string[] NEW_LINE_SEPERATORS = new [] {"\r\n", "\r", "\n"};

        // Windows and mac and unix implementation
        public static string[] Split(this string sourceString, string[] splitStrings)
        {
            return sourceString.Split(splitStrings, StringSplitOptions.None);
        }

        public static string[] SplitLines(this string sourceString)
        {
           // Empty entries are dropped, so blank lines vanish and "a\r\n\r\nb" gives two lines.
           return sourceString.Split(NEW_LINE_SEPERATORS, StringSplitOptions.RemoveEmptyEntries);
        }

        public static string[] SplitFirstLine(this string sourceString)
        {
           // At most two parts: the first line and the unsplit rest; leading blank lines are
           // skipped.
           return sourceString.Split(NEW_LINE_SEPERATORS, 2,StringSplitOptions.RemoveEmptyEntries);
        }
        
        // If the string is empty:
        // - no warning is printed.
        // - false is returned
        public static bool ToBoolOrDefault(this string sourceString)
        {
            // Only the first character is examined, so any string starting with a true character
            // counts as true.
            return (sourceString.Length > 0) && sourceString[0].IsTrue();
        }

        public static bool ToBoolOrDefault(this string sourceString, bool defaultVal)
        {
            if (sourceString.Length > 0)
            {
                return sourceString[0].IsTrue();
            }

            return defaultVal;
        }

        // If the string is empty:
        // - an error is printed.
        // - false is returned
        // If the string is neither empty, nor true or false:
        // - an error is printed
        // - false is returned
        // Otherwise:
        // - no error is printed
        // - true or false, whichever the first character in the string matches, is returned
        public static bool ToBool(this string sourceString)
        {
            if (sourceString.Length == 0)
            {
                Debug.LogError("No string to convert.");
                return false;
            }
            var sourceChar = sourceString[0];
            if (!sourceChar.IsBool())
            {
                Debug.LogError("Not a boolean: \"" + sourceString + "\"");
                return false;
            }
            return sourceChar.IsTrue();
        }

        public static bool TryToBool(this string sourceString, out bool value)
        {
            if (sourceString.Length == 0)
            {
                value = false;
                return false;
            }
            var sourceChar = sourceString[0];
            if (!sourceChar.IsBool())
            {
                value = false;
                return false;
            }
            value = sourceChar.IsTrue();
            return true;
        }

        // If the string is empty:
        // - no warning is printed.
        // - zero is returned
        public static int ToIntOrDefault(this string sourceString)
        {
            // Invariant culture so "1,000" or locale-specific signs parse the same on every
            // machine; empty or malformed input gives 0.
            if (!int.TryParse(sourceString, NumberStyles.Integer, CultureInfo.InvariantCulture, out int valueToReturn))
            {
                return 0;
            }
            return valueToReturn;
        }

        public static int ToIntOrDefault(this string sourceString, int defaultVal)
        {
            if (!int.TryParse(sourceString, NumberStyles.Integer, CultureInfo.InvariantCulture, out int valueToReturn))
            {
                return defaultVal;
            }
            return valueToReturn;
        }

        // If the string is empty:
        // - an error is printed.
        // - zero is returned
        // If the string is neither empty, nor an integer:
        // - an error is printed
        // - zero is returned
        // Otherwise:
        // - no error is printed
        // - the integer the string matches is returned
        public static int ToInt(this string sourceString)
        {
            if (sourceString.Length == 0)
            {
                Debug.LogError("No string to convert.");
                return 0;
            }
            if (!int.TryParse(sourceString, NumberStyles.Integer, CultureInfo.InvariantCulture, out int valueToReturn))
            {
                Debug.LogError("Not an integer: \"" + sourceString + "\"");
                return 0;
            }
            return valueToReturn;
        }

        public static bool TryToInt(this string sourceString, out int value)
        {
            return int.TryParse(sourceString, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
        }

        // If the string is empty:
        // - no warning is printed.
        // - zero is returned
        public static float ToFloatOrDefault(this string sourceString)
        {
            float valueToReturn;
            // Invariant culture means the decimal point is always '.', e.g. "1.5" parses as 1.5
            // regardless of system locale.
            if (!float.TryParse(sourceString, NumberStyles.Float, CultureInfo.InvariantCulture, out valueToReturn))
            {
                return 0;
            }
            return valueToReturn;
        }

        public static float ToFloatOrDefault(this string sourceString, float defaultVal)
        {
            float valueToReturn;
            if (!float.TryParse(sourceString, NumberStyles.Float, CultureInfo.InvariantCulture, out valueToReturn))
            {
                return defaultVal;
            }
            return valueToReturn;
        }

        // If the string is empty:
        // - an error is printed.
        // - zero is returned
        // If the string is neither empty, nor a float:
        // - an error is printed
        // - zero is returned
        // Otherwise:
        // - no error is printed
        // - the float the string matches is returned
        public static float ToFloat(this string sourceString)
        {
            if (sourceString.Length == 0)
            {
                Debug.LogError("No string to convert.");
                return 0;
            }
            float valueToReturn;
            if (!float.TryParse(sourceString, NumberStyles.Float, CultureInfo.InvariantCulture, out valueToReturn))
            {
                Debug.LogError("Not a float: \"" + sourceString + "\"");
                return 0;
            }
            return valueToReturn;
        }

        public static bool TryToFloat(this string sourceString, out float value)
        {
            return float.TryParse(sourceString, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        public static string ToString(this string sourceString)
        {
            return sourceString;
        }

        public static int FindFirstIndex(this string sourceString, char target)
        {
            return sourceString.IndexOf(target);
        }

        /// <summary>
        /// Returns the index of the first character differing from avoided, or -1 when the string
        /// is empty or made only of that character.
        /// </summary>
        public static int FindFirstNotIndex(this string sourceString, char avoided)
        {
            var result = -1;
            for (var currentCharIndex = 0; currentCharIndex < sourceString.Length; currentCharIndex++)
            {
                if (sourceString[currentCharIndex] != avoided)
                {
                    result = currentCharIndex;
                    break;
                }
            }
            return result;
        }

        // Use this in a case like this:
        // ghost_cards[0].graphics
        // You are only concerned with getting this peice of data out of this key:
        // ghost_cards[0]
        // Like this:
        //      GetFirstArrayIndex(ghost_cards[0])   
        public static int GetFirstArrayIndex(this string sourceString)
        {
            // "ghost_cards[0]" splits to "ghost_cards", "0", "", so index 1 holds the number; a
            // key without '[' has no element 1 and throws.
            var keySplit = sourceString.Split('[', ']');
            return keySplit[1].ParseInteger();
        }
        
        public static string RemoveWhitespace(this string sourceString)
        {
            return new string(sourceString.ToCharArray().Where(c => !Char.IsWhiteSpace(c)).ToArray());
        }

        // Can't use string.Any(char.IsUpper) because JIT on iOS doesn't like it.
        public static bool HasUpper(this string sourceString)
        {
            for (var chrIdx = 0; chrIdx < sourceString.Length; chrIdx++)
            {
                if (char.IsUpper(sourceString[chrIdx]))
                {
                    return true;
                }
            }
            return false;
        }
        // example: "HelloTextPass" -> "hello_text_pass"
        public static string ToLowerUnderscore(this string sourceString)
        {
            var result = sourceString;
            // Starts at 1 and stops before the last character, so neither the first nor the final
            // character gets a separator.
            for (var charIdx = 1; charIdx < result.Length - 1; charIdx++)
            {
                var isCurrentCharUpper = char.IsUpper(result[charIdx]);
                var isPrevCharLower = char.IsLower(result[charIdx - 1]);
                // Only a lower-to-upper transition gets a separator, so runs of capitals stay
                // together: "HTTPServer" -> "httpserver".
                if (isCurrentCharUpper && isPrevCharLower)
                {
                    result = result.Insert(charIdx, " ");
                    // Skips past the inserted space so the same upper-case character is not
                    // checked again.
                    charIdx++;
                }
            }

            result = result.ToLowerInvariant();
            // Existing spaces in the input also become underscores, since they are
            // indistinguishable from inserted ones.
            result = result.Replace(" ", "_");
            return result;
        }
        
        //      "Hello_Text_Pass" -> "HelloTextPass"
        public static string ToCamelCase(this string sourceString)
        {
            // Empty pieces are dropped, so doubled or leading underscores do not produce empty
            // words or an index error below.
            var underscoreSplitted = sourceString.Split(UNDERSCORE_CHARACTER, StringSplitOptions.RemoveEmptyEntries);
            var stringBuilder = new StringBuilder();
            foreach (var word in underscoreSplitted)
            {
                var builderOldLength = stringBuilder.Length;
                stringBuilder.Append(word);
                // Only each word's first letter is raised; the rest keeps its case, so
                // "hello_text" -> "HelloText".
                stringBuilder[builderOldLength] = char.ToUpperInvariant(stringBuilder[builderOldLength]);
            }
            return stringBuilder.ToString();
        }
        
        // Returns true if string is null or empty.
        // Technically stagnlendy unneeded but more explicit if in calling code.
        public static bool IsNullOrEmpty(this string str)
        {
            return string.IsNullOrEmpty(str);
        }

        // ("a", "b", "c") -> "abc"; null parts count as empty.
        public static string Concat(params string[] parts)
        {
            return string.Concat(parts);
        }

        // "example" -> "    example"
        public static void PrepadWithSpacesUpto(this StringBuilder builder, int minNumbOfChars)
        {
            while (builder.Length < minNumbOfChars)
            {
                // Pads on the left until the length is reached; already longer builders are left
                // unchanged.
                builder.Insert(0, " ");
            }
        }

        public static string[] SplitAndRemoveTailingEmptyEntries(this string str, params char[] seperatingCharacters)
        {
            var splitLines = str.Split(seperatingCharacters);
            var splitLinesLength = splitLines.Length;
            var subsetSize = splitLinesLength;
            // Walks back from the end while entries are empty; e.g. "a,b,," with ',' keeps
            // "a","b". Inner empty entries stay.
            for (var splitLineIndex = splitLinesLength - 1; splitLineIndex >= 0; splitLineIndex--)
            {
                if (!splitLines[splitLineIndex].IsNullOrEmpty())
                {
                    break;
                }

                subsetSize = splitLineIndex;
            }

            return splitLines.Subset(0, subsetSize);
        }
    }
}
