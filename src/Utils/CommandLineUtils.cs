/*
 * Scans the process command line for switches that start with '-' and can read the value that goes
 * with one. TryGetArgValue rescans the arguments on every call and caches nothing. The Is...
 * helpers are thin wrappers that only check whether their switch is present and ignore any value.
 */
using System;
using UnityEngine;

namespace Assets.Code.Utils
{
    public static class CommandLineUtils
    {
        /// <summary>
        /// Switch names are stored without the leading '-', so the command line carries them as,
        /// for example, "-consoleEnabled".
        /// </summary>
        private static string EXPERIMENTAL_BUILD_COMMAND_LINE_ARG = "experimental";
        private static readonly string EDITOR_PREF_COMMAND_LINE_ARG = "allowEditorPrefs";
        private static readonly string CONSOLE_ENABLED_COMMAND_LINE_ARG = "consoleEnabled";

        public enum ArgsDelimiter
        {
            Space,
            Equals
        }

        /// <summary>
        /// Returns true at the first argument whose text after the '-' begins with argName. The
        /// comparison covers only argName.Length characters, so "-experimentalX" also matches
        /// "experimental". When it returns false, argValue stays null.
        /// </summary>
        public static bool TryGetArgValue(string argName, ArgsDelimiter delimiter, out string argValue)
        {
            argValue = null;

            string[] args = Environment.GetCommandLineArgs();

            for (int i = 0; i < args.Length; ++i)
            {
                // All args must start with the switch symbol '-'
                if (args[i][0] == '-')
                {
                    // Only care about the reqested arg
                    if (String.Compare(args[i], 1, argName, 0, argName.Length, StringComparison.InvariantCulture) == 0)
                    {
                        switch (delimiter)
                        {
                            case ArgsDelimiter.Space:
                                // With Space, the value is the next argument whatever it holds,
                                // even another switch, or "" when the switch is the last argument.
                                argValue = (i + 1 < args.Length) ? args[i + 1] : "";
                                break;
                            case ArgsDelimiter.Equals:
                                // With Equals, "-name=value" gives "value"; an argument without
                                // that exact prefix, such as a bare "-name", comes back unchanged.
                                argValue = args[i].Replace("-" + argName + "=", "");
                                break;
                        }

                        return true;
                    }
                }

            }

            return false;

        }

        /// <summary>
        /// Used to enable/disable certain available experimental features in the build
        /// </summary>
        /// <returns></returns>
        public static bool IsExperimentalBuildArgSet()
        {
            string experimentalBuild;
            return TryGetArgValue(EXPERIMENTAL_BUILD_COMMAND_LINE_ARG, ArgsDelimiter.Space, out experimentalBuild);
        }

        public static bool IsEditorPrefsEnabled()
        {
            string detectedArgument;
            return TryGetArgValue(EDITOR_PREF_COMMAND_LINE_ARG, ArgsDelimiter.Space, out detectedArgument);
        }

        public static bool IsConsoleEnabled()
        {
            string detectedArgument;
            return TryGetArgValue(CONSOLE_ENABLED_COMMAND_LINE_ARG, ArgsDelimiter.Space, out detectedArgument);
        }

        public static void LogAllArguments()
        {
            string[] args = Environment.GetCommandLineArgs();

            for (int i = 0; i < args.Length; ++i)
            {
                Debug.Log(string.Format("Arg[{0}] = [{1}]", i, args[i]));
            }
        }
    }
}
