/*
 * Reads gettext translation catalogs into header lines plus flat entries holding context, id,
 * translation and comments, and writes them back as .po text lines. Load walks a text .po file
 * with a small state machine that moves NONE → MSGCTXT → MSGID → MSGSTR as keywords appear,
 * appends quoted continuation lines to the current field, closes an entry at each blank line, and
 * finally sorts entries by context. LoadBin reads a compiled .mo file through its two offset
 * tables instead and keeps table order. Add and AddRange re-sort by context after every insertion.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using RedExternal;

namespace Assets.Code.Locale
{
    public class PoFile
    {
        /// <summary>
        /// Load stores header lines exactly as read, quotes included, while LoadBin stores the
        /// decoded header entry split into unquoted lines; ToLines writes either form back
        /// unchanged. LoadBin leaves this null when the catalog has no empty-key entry.
        /// </summary>
        private string[] m_header;
        private LocalizationData[] m_data;

        public string[] Header { get { return m_header; } }
        public LocalizationData[] Data { get { return m_data; } }

        private PoFile(string[] header, LocalizationData[] data)
        {
            m_header = header;
            m_data = data;
        }

        /// <summary>
        /// Tracks which field the next quoted continuation line belongs to in Load; NONE means no
        /// entry is open.
        /// </summary>
        private enum ParseMode : int
        {
            NONE,
            MSGCTXT,
            MSGID,
            MSGSTR
        }

        /// <summary>
        /// One translation; LoadBin creates one per plural form, so several may share the same
        /// context and id.
        /// </summary>
        public class LocalizationData
        {
            public string[] comments { get; private set; }
            public string msgctxt { get; private set; }
            public string msgid { get; private set; }
            public string msgstr { get; private set; }

            public LocalizationData(string[] comments,
                                    string msgctxt,
                                    string msgid,
                                    string msgstr)
            {
                this.comments = comments;
                this.msgctxt = msgctxt;
                this.msgid = msgid;
                this.msgstr = msgstr;
            }

            public static int Comparer(LocalizationData a, LocalizationData b)
            {
                // Culture-sensitive comparison by context; because the sorts that use it are
                // unstable, entries with equal context have no guaranteed order.
                return a.msgctxt.CompareTo(b.msgctxt);
            }
        }

        private static string[] _ReadStrings(BinaryReader reader, int offset, int length, Encoding encoding)
        {
            // Seeks to the absolute offset, decodes exactly length bytes and splits on NUL, so a
            // .mo string holding several NUL-separated plural forms yields one element per form
            // and a plain string yields a single element.
            reader.BaseStream.Seek(offset, System.IO.SeekOrigin.Begin);
            byte[] bytes = reader.ReadBytes(length);
            return encoding.GetString(bytes, 0, bytes.Length).Split('\0');
        }

        private struct StringOffsetTable
        {
            /// <summary>
            /// One row of a .mo string table: the string's byte length, then its file offset, read
            /// in that order.
            /// </summary>
            public int Length;
            public int Offset;
        }

        public static PoFile LoadBin(string filename)
        {
            if (!File.Exists(filename))
                return null;

            string[] header = null;
            List<LocalizationData> locData = new List<LocalizationData>();

            using (var fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                using (BinaryReader reader = new BinaryReader(fileStream))
                {
                    uint magic = reader.ReadUInt32();
                    // Rejects anything but the .mo magic number; BinaryReader reads little-endian,
                    // so only catalogs written in that byte order pass.
                    if (magic != 0x950412DE)
                        return null;

                    reader.ReadInt32(); // version
                    // The header continues with the entry count and the file offsets of the
                    // original and translated tables; both tables are read in full before any
                    // string, so the reader can seek freely afterwards.
                    int keyCount = reader.ReadInt32();
                    int originalStringTableOffset = reader.ReadInt32();
                    int translatedStringTableOffset = reader.ReadInt32();

                    StringOffsetTable[] originalStringTable = new StringOffsetTable[keyCount];
                    StringOffsetTable[] translatedStringTable = new StringOffsetTable[keyCount];

                    reader.BaseStream.Seek(originalStringTableOffset, SeekOrigin.Begin);
                    for (int i = 0; i < keyCount; ++i)
                    {
                        originalStringTable[i].Length = reader.ReadInt32();
                        originalStringTable[i].Offset = reader.ReadInt32();
                    }

                    reader.BaseStream.Seek(translatedStringTableOffset, SeekOrigin.Begin);
                    for (int i = 0; i < keyCount; ++i)
                    {
                        translatedStringTable[i].Length = reader.ReadInt32();
                        translatedStringTable[i].Offset = reader.ReadInt32();
                    }

                    for (int i = 0; i < keyCount; ++i)
                    {
                        // Both strings are decoded as UTF-8, whatever charset the catalog header
                        // declares.
                        string[] keys = _ReadStrings(reader, originalStringTable[i].Offset, originalStringTable[i].Length, Encoding.UTF8);
                        string[] values = _ReadStrings(reader, translatedStringTable[i].Offset, translatedStringTable[i].Length, Encoding.UTF8);

                        if (keys.Length == 0 || values.Length == 0)
                            continue;

                        // The entry with an empty original string carries the catalog header; its
                        // first translation is split into lines, and empty lines are dropped.
                        if (keys[0].Length == 0)
                        {
                            header = values[0].Split(new char[] { '\n', '\r' }, System.StringSplitOptions.RemoveEmptyEntries);
                        }
                        else
                        {
                            // Compiled keys join context and id with U+0004, so contextAndId[0] is
                            // the context and contextAndId[1] the id; a key without that separator
                            // has no contextAndId[1] and throws.
                            string[] contextAndId = keys[0].Split('\u0004');
                            // Everything from the first '@' in the context is dropped, e.g.
                            // context "menu.title@2" becomes "menu.title".
                            int suffixIndex = Utils.StringUtils.FindFirstIndex(contextAndId[0], '@');
                            if (suffixIndex != -1)
                            {
                                contextAndId[0] = contextAndId[0].Substring(0, suffixIndex);
                            }

                            // Each translated form becomes its own entry with the same context and
                            // id and null comments.
                            for (int j = 0; j < values.Length; ++j)
                            {
                                locData.Add(new LocalizationData(null, contextAndId[0], contextAndId[1], values[j]));
                            }
                        }
                    }

                    // Unlike Load, entries are not sorted here and stay in the file's table order.
                    return new PoFile(header, locData.ToArray());
                }
            }
        }

        /// <summary>
        /// Returns null with a warning when the file is missing; otherwise always returns a PoFile,
        /// possibly with no entries.
        /// </summary>
        public static PoFile Load(string filename)
        {
            if (!File.Exists(filename))
            {
                RedDebug.LogWarning(Utils.TextBasedEditorPrefsBaseType.LOCALE_TAG, "Couldn't find .po file \"" + filename + "\".", null);
                return null;
            }

            string[] lines = File.ReadAllLines(filename, Localization.DefaultEncoding);

            List<string> headers = new List<string>();
            List<LocalizationData> locDatas = new List<LocalizationData>();
            List<string> comments = new List<string>();

            string msgctxt = null;
            string msgid = null;
            string msgstr = null;

            ParseMode mode = ParseMode.NONE;

            // Closes the open entry: it is kept only if its translation is non-empty, so
            // untranslated entries are dropped, and its context is cut at the first '@' as in
            // LoadBin. State and pending comments are reset either way, so a dropped entry's
            // comments do not carry over to the next one.
            void flushMsgState()
            {
                if (!string.IsNullOrEmpty(msgstr))
                {
                    int suffixIndex = Utils.StringUtils.FindFirstIndex(msgctxt, '@');
                    if (suffixIndex != -1)
                    {
                        msgctxt = msgctxt.Substring(0, suffixIndex);
                    }

                    locDatas.Add(new LocalizationData(comments.ToArray(), msgctxt, msgid, msgstr));
                }
                comments.Clear();
                msgctxt = null;
                msgid = null;
                msgstr = null;
            }

            void parseAsNoneLine(string line)
            {
                // Outside an entry, only msgctxt opens one. The standard header block msgid "" /
                // msgstr "" has no msgctxt, so both keyword lines are ignored and the quoted lines
                // after them go into headers; quoted continuation lines of any entry without
                // msgctxt end up there too.
                if (line.StartsWith("\""))
                {
                    headers.Add(line);
                }
                else if (line.StartsWith("#"))
                {
                    comments.Add(line);
                }
                else if (line.StartsWith("msgctxt"))
                {
                    msgctxt = GettextUtil.ParseLocLine(line);
                    mode = ParseMode.MSGCTXT;
                }
            }

            void parseAsMsgctxtLine(string line)
            {
                // Quoted lines extend the context and a msgid line moves on; anything else, such
                // as a comment, is ignored in this state.
                if (line.StartsWith("\""))
                {
                    msgctxt += GettextUtil.ParseLocLine(line);
                }
                else if (line.StartsWith("msgid"))
                {
                    msgid = GettextUtil.ParseLocLine(line);
                    mode = ParseMode.MSGID;
                }
            }

            void parseAsMsgidLine(string line)
            {
                // A msgid_plural line matches neither branch and is skipped; any line starting
                // with msgstr, including an indexed one, switches to MSGSTR.
                if (line.StartsWith("\""))
                {
                    msgid += GettextUtil.ParseLocLine(line);
                }
                else if (line.StartsWith("msgstr"))
                {
                    msgstr = GettextUtil.ParseLocLine(line);
                    mode = ParseMode.MSGSTR;
                }
            }

            void parseAsMsgstrLine(string line)
            {
                // Only quoted continuations are taken here, so a later msgstr line of the same
                // entry, such as a second plural form, is ignored and only the first translation
                // is kept.
                if (line.StartsWith("\""))
                {
                    msgstr += GettextUtil.ParseLocLine(line);
                }
            }

            for (int i = 0; i < lines.Length; ++i)
            {
                string line = lines[i];

                // A blank line ends the current entry; an entry still open at end of file is
                // flushed after the loop.
                if (string.IsNullOrEmpty(line))
                {
                    if (mode != ParseMode.NONE)
                    {
                        flushMsgState();
                        mode = ParseMode.NONE;
                    }
                    continue;
                }

                switch (mode)
                {
                    case ParseMode.NONE:
                        {
                            parseAsNoneLine(line);
                            break;
                        }
                    case ParseMode.MSGCTXT:
                        {
                            parseAsMsgctxtLine(line);
                            break;
                        }
                    case ParseMode.MSGID:
                        {
                            parseAsMsgidLine(line);
                            break;
                        }
                    case ParseMode.MSGSTR:
                        {
                            parseAsMsgstrLine(line);
                            break;
                        }
                }
            }

            if (mode != ParseMode.NONE)
            {
                flushMsgState();
            }

            // List.Sort is unstable, so entries sharing a context may come out in any order.
            locDatas.Sort(LocalizationData.Comparer);

            return new PoFile(headers.ToArray(), locDatas.ToArray());
        }

        public bool IsValid()
        {
            // True only when at least one entry was loaded or added.
            return !Utils.ArrayUtils.IsNullOrEmpty(m_data);
        }

        public string[] ToLines()
        {
            // Header lines come first, then a lone Environment.NewLine element, then for each
            // entry its comments, msgctxt, msgid and msgstr. The msgstr element carries its own
            // trailing NewLine, which leaves a gap between entries when each element is written as
            // a line. Values are wrapped in quotes exactly as stored.
            List<string> retVal = new List<string>();

            foreach (string headerLine in Header)
            {
                retVal.Add(headerLine);
            }

            retVal.Add(System.Environment.NewLine);

            foreach (LocalizationData locData in Data)
            {
                // Entries from LoadBin carry null comments, which are treated as none.
                foreach (string comment in locData.comments ?? new string[0])
                {
                    retVal.Add(comment);
                }

                retVal.Add("msgctxt \"" + locData.msgctxt + "\"");
                retVal.Add("msgid \"" + locData.msgid + "\"");
                retVal.Add("msgstr \"" + locData.msgstr + "\"" + System.Environment.NewLine);
            }

            return retVal.ToArray();
        }

        public void Add(LocalizationData data)
        {
            // Appends and then re-sorts the whole array, so AddRange with n items performs n full
            // sorts.
            Utils.ArrayUtils.Append(ref m_data, data);
            System.Array.Sort(m_data, LocalizationData.Comparer);
        }

        public void AddRange(LocalizationData[] data)
        {
            foreach (LocalizationData locData in data)
            {
                Add(locData);
            }
        }
    }
}
