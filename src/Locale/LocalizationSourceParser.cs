/*
 * Parses key=value lines into LocalizedString pairs, skipping blank and comment lines. Each line
 * is split at its first separator. Invalid lines are logged with their 1-based line number and
 * make the overall result false, but parsing continues. Every valid pair is still returned, in
 * file order, duplicates included.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Locale {
    public static class LocalizationSourceParser
    {
        public const char KEY_VALUE_SEPARATOR = '=';
        public const char COMMENT_CHAR = '#';

        static bool IsCommentLine(string line)
        {
            // Leading whitespace before '#' still marks a comment. A line of only spaces is not a
            // comment and goes on to parsing.
            var trimmed = line.TrimStart();
            return trimmed.Length > 0 && trimmed[0] == COMMENT_CHAR;
        }

        static bool IsIgnoredLine(string line)
        {
            return string.IsNullOrEmpty(line) || IsCommentLine(line);
        }
        
        static bool TryParseLine (string line, out string key, out string value)
        {
            int kvSepIdx = StringUtils.FindFirstIndex(line, KEY_VALUE_SEPARATOR);
            // The separator must leave at least one character on each side, so "a=" and "=b" are
            // rejected. Key and value are not trimmed.
            if (kvSepIdx > 0 && kvSepIdx < line.Length-1)
            {
                key = line.Substring(0, kvSepIdx);
                // Everything after the first '=' is the value, so "t=A=B" gives key "t" and value
                // "A=B".
                value = line.Substring(kvSepIdx+1, line.Length - kvSepIdx - 1);
                return true;
            }
            else
            {
                key = null;
                value = null;
                return false;
            }
        }

        public static bool TryParseLines(string[] lines, out LocalizedString[] data)
        {
            var dataList = new List<LocalizedString>();
            var success = true;
            for (int i = 0; i < lines.Length; ++i)
            {
                string line = lines[i];
                
                if (IsIgnoredLine(line))
                {
                    continue;
                }
                
                string key, value;
                if (TryParseLine(line, out key, out value))
                {
                    dataList.Add(new LocalizedString(key, value));
                }
                else
                {
                    Debug.LogError($"Invalid line {i + 1} \"{line}\".");
                    success = false;
                }
            }

            // Filled even when success is false, so callers get every line that did parse.
            data = dataList.ToArray();
            return success;
        }
    }
}
