/*
 * Token strings for reading gettext .po lines, plus ParseLocLine, which returns the text between
 * the first pair of double quotes.
 */
using System.Text.RegularExpressions;

namespace Assets.Code.Locale
{
    public static class GettextUtil
    {
        public const string HEADER = "\"";
        public const string COMMENT = "#";
        public const string CONTINUED_MSG_LINE = "\"";
        public const string MSGCTXT = "msgctxt";
        public const string MSGID = "msgid";
        public const string MSGSTR = "msgstr";

        public const int NO_FIRST_LINE = -1;

        public static string ParseLocLine(string line)
        {
            // E.g. msgid "hello" gives hello; when there is no quoted text the group is empty and
            // an empty string comes back.
            Match match = Regex.Match(line, "\"([^\"]*)\"");
            return match.Groups[1].Value;
        }
    }
}
