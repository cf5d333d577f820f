/*
 * Reads a gettext template into header lines and entries of comments, context and id, and writes
 * it back with an empty msgstr for every entry. Load makes one pass that ignores blank lines. It
 * tracks whether a msgid is still being continued and emits an entry once context and id are both
 * non-empty and the id is complete. Each msgstr line discards any half-built entry left over.
 * Results are sorted by context, and Add keeps that order.
 */
using System.Collections.Generic;
using System.IO;

namespace Assets.Code.Locale
{
    public class PotFile
    {
        private string[] m_header;
        private LocalizationData[] m_data;
        private int m_firstLocLine;
        
        public string[] Header { get { return m_header; } }
        public LocalizationData[] Data { get { return m_data; } }

        private PotFile(string[] header,
                        LocalizationData[] data)
        {
            m_header = header;
            m_data = data;
        }

        public class LocalizationData
        {
            public string[] comments { get; private set; }
            public string msgctxt { get; private set; }
            public string msgid { get; private set; }

            public LocalizationData(string[] comments,
                                    string msgctxt,
                                    string msgid)
            {
                this.comments = comments;
                this.msgctxt = msgctxt;
                this.msgid = msgid;
            }

            public static int Comparer(LocalizationData a, LocalizationData b)
            {
                return a.msgctxt.CompareTo(b.msgctxt);
            }
        }

        public static PotFile Load(string filename)
        {
            if (!File.Exists(filename))
            {
                RedExternal.RedDebug.LogWarning(Utils.TextBasedEditorPrefsBaseType.LOCALE_TAG, "Couldn't find .pot file \"" + filename + "\".", null);
                return null;
            }

            string[] lines = File.ReadAllLines(filename, Localization.DefaultEncoding);

            List<string> headers = new List<string>();
            List<LocalizationData> locDatas = new List<LocalizationData>();
            List<string> comments = new List<string>();

            string msgctxt = null;
            string msgid = null;
            // True from a msgid line until the next unquoted line, so only quoted lines directly
            // after a msgid are appended to the id.
            bool inMsgid = false;

            for (int i = 0; i < lines.Length; ++i)
            {
                string line = lines[i];

                if (!line.StartsWith("\""))
                {
                    // Any unquoted line, including blank lines and comments, ends the id
                    // continuation before that line is handled.
                    inMsgid = false;
                }

                // Quoted lines that follow a msgid continue its value; other quoted lines
                // are taken as header lines.
                if (line.StartsWith("\""))
                {
                    if (inMsgid)
                    {
                        msgid += GettextUtil.ParseLocLine(line);
                    }
                    else
                    {
                        headers.Add(line);
                    }
                }
                else if (line.StartsWith("#"))
                {
                    // Comments collect until the next entry is emitted or a msgstr line clears
                    // them, so comments written above an entry attach to it.
                    comments.Add(line);
                }
                else if (line.StartsWith("msgctxt"))
                {
                    msgctxt = GettextUtil.ParseLocLine(line);
                }
                else if (line.StartsWith("msgid"))
                {
                    msgid = GettextUtil.ParseLocLine(line);
                    inMsgid = true;
                }
                else if (line.StartsWith("msgstr"))
                {
                    // We're not trying to parse localized strings, different langs will have different Plural forms, completely unhandled here
                    string ignoredMsgStr = GettextUtil.ParseLocLine(line);
                }

                // An entry is emitted as soon as both context and id are non-empty and the id is
                // complete, so the order of msgctxt and msgid in the file does not matter.
                if (!string.IsNullOrEmpty(msgctxt) && !string.IsNullOrEmpty(msgid) && !inMsgid)
                {
                    // Trace: after msgctxt "a", the line msgid "Hello " and a quoted line "world"
                    // both keep inMsgid true, so nothing is emitted until the msgstr line resets
                    // it; at that point context and the joined id are stored, and the msgstr
                    // branch below is skipped.
                    locDatas.Add(new LocalizationData(comments.ToArray(), msgctxt, msgid));
                    comments.Clear();
                    msgctxt = null;
                    msgid = null;
                }
                else if (line.StartsWith("msgstr"))
                {
                    // A msgstr closes the entry, so one still missing its context or id is dropped
                    // here rather than paired with the next entry's.
                    comments.Clear();
                    // The header block msgid "" / msgstr "" never has a context, so it is never
                    // emitted and is reset here; the quoted lines after it become headers because
                    // inMsgid is already false.
                    msgctxt = null;
                    msgid = null;
                }
            }

            // List.Sort is unstable, so entries sharing a context may come out in any order.
            locDatas.Sort(LocalizationData.Comparer);

            return new PotFile(headers.ToArray(), locDatas.ToArray());
        }

        public bool IsValid()
        {
            return !Utils.ArrayUtils.IsNullOrEmpty(m_data);
        }

        public string[] ToLines()
        {
            // Same layout as the .po output, except every msgstr is written empty because
            // templates hold no translations.
            List<string> retVal = new List<string>();

            foreach (string headerLine in Header)
            {
                retVal.Add(headerLine);
            }

            retVal.Add(System.Environment.NewLine);

            foreach (LocalizationData locData in Data)
            {
                // Iterated directly, so every entry needs a non-null comments array; Load always
                // supplies one.
                foreach (string comment in locData.comments)
                {
                    retVal.Add(comment);
                }

                retVal.Add("msgctxt \"" + locData.msgctxt + "\"");
                retVal.Add("msgid \"" + locData.msgid + "\"");
                retVal.Add("msgstr \"\"" + System.Environment.NewLine);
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
