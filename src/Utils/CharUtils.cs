using RedExternal;
using System;

namespace Assets.Code.Utils {
    /// <summary>
    /// Utilities for working with Chars. 
    /// <para/>
    /// This was made due to severe error using <see cref="Convert"/> in scripting in version 2021.3.17f1
    /// <para/>
    /// See Documentation <see href="https://learn.microsoft.com/en-us/dotnet/api/system.convert?view=net-7.0">Convert</see>
    /// </summary>
    public static class CharUtils {

        /// <summary>
        /// Checks the char value for True representations.
        /// </summary>
        /// <returns>True, if the <see cref="char"/> is 'T', '1', or their respective lower-casings.</returns>
        public static bool IsTrue(this char c) {
            // Uppercase and lowercase letters are matched, and only the digit '1' counts among
            // digits.
            switch(c) {
                case 'T':
                case 't':
                case '1':
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Checks the char value for False representations.
        /// </summary>
        /// <returns>
        /// True, if the <see cref="char"/> is 'F', '0', or their respective lower-casings.
        /// </returns>
        public static bool IsFalse(this char c) {
            switch(c) {
                case 'F':
                case 'f':
                case '0':
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Checks <see cref="IsTrue(char)"/> first, then <see cref="IsFalse(char)"/>
        /// </summary>
        public static bool IsBool(this char c) => c.IsTrue() || c.IsFalse();

        /// <summary>
        /// See <see cref="IsTrue(char)"/>
        /// </summary>
        public static bool ToBoolOrDefault(this char c) => c.IsTrue();

        /// <summary>
        /// See <see cref="IsBool(char)"/>
        /// </summary>
        /// <returns>True when a valid <see cref="bool"/> value, with default of false</returns>
        public static bool ToBool(this char c) => c.IsBool() && c.IsTrue();

        /// <summary>
        /// See <see cref="IsBool(char)"/>
        /// </summary>
        /// <param name="value">Out value to contain return</param>
        /// <returns>True when a valid <see cref="bool"/> value, where value is the output value</returns>
        public static bool TryToBool(this char c, out bool value) {
            // Any character other than T, t, 1, F, f or 0 returns false with value false.
            if(c.IsBool()) {
                value = c.IsTrue();
                return true;
            }

            value = false;
            return false;
        }
    }
}
