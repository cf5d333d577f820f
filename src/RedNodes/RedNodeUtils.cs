using System.Text.RegularExpressions;

namespace Assets.Code.RedNodes {
    public static class RedNodeUtils {
        /// <summary>
        /// Returns the number of lines in a string.
        /// </summary>
        /// <param name="value">The string to check.</param>
        /// <returns>The number of lines.</returns>
        public static int GetNumberOfLinesInAString(string value) {
            // Null or empty counts as one line, so callers sizing a box always get at least one
            // row.
            if (string.IsNullOrEmpty(value)) { return 1; }
            // Counts only "\n"; "a\nb\n" gives 3, and a lone "\r" is not a break.
            return new Regex("(\n)").Matches(value).Count + 1;
        }
    }
}
