/*
 * Turns text into doubles, floats, ints, uints, dates and time spans using invariant-culture
 * formatting, so a value written as "1.5" reads back the same whatever the machine's regional
 * settings. Each member forwards to the framework's Parse or TryParse with a fixed NumberStyles
 * set and the shared invariant NumberFormatInfo. Parse forms throw on bad text and TryParse
 * overloads return false instead, while ParseDateTime substitutes DateTime.Now when parsing fails.
 */
using System;
using System.Globalization;
using UnityEngine;

namespace Assets.Code.Utils.Serialization
{
    public static class ParseInvariantUtils
    {
        // DOUBLE/FLOAT ----------------------------------------------------------------------------

        public const NumberStyles DEFAULT_NUMBER_STYLES_FLOAT = NumberStyles.Float | NumberStyles.AllowThousands;

        /// <summary>
        /// Float plus AllowThousands accepts surrounding whitespace, a sign, a decimal point, an
        /// exponent and comma group separators, so "1,234.5" gives 1234.5 and "-2e3" gives -2000.
        /// </summary>
        public static double ParseDouble(string s) => Double.Parse(s, DEFAULT_NUMBER_STYLES_FLOAT, s_InvariantNumberFormatInfo);

        public static bool TryParse(string s, out double result) => Double.TryParse(s, DEFAULT_NUMBER_STYLES_FLOAT, s_InvariantNumberFormatInfo, out result);

        public static float ParseFloat(string s) => Single.Parse(s, DEFAULT_NUMBER_STYLES_FLOAT, s_InvariantNumberFormatInfo);

        public static bool TryParse(string s, out float result) => Single.TryParse(s, DEFAULT_NUMBER_STYLES_FLOAT, s_InvariantNumberFormatInfo, out result);

        // INT ------------------------------------------------------------------------------------

        public const NumberStyles DEFAULT_NUMBER_STYLES_INT = NumberStyles.Integer;

        /// <summary>
        /// Declared with this, so it can also be called as "42".ParseInteger().
        /// </summary>
        public static int ParseInteger(this string s) => Int32.Parse(s, DEFAULT_NUMBER_STYLES_INT, s_InvariantNumberFormatInfo);

        /// <summary>
        /// Integer style allows whitespace and a leading sign but no separators or decimals, so
        /// "1,000" and "3.0" both return false.
        /// </summary>
        public static bool TryParse(string s, out int result) => Int32.TryParse(s, DEFAULT_NUMBER_STYLES_INT, s_InvariantNumberFormatInfo, out result);

        // UINT -----------------------------------------------------------------------------------

        public static uint ParseUInt(string s) => UInt32.Parse(s, DEFAULT_NUMBER_STYLES_INT, s_InvariantNumberFormatInfo);

        /// <summary>
        /// A negative value such as "-5" is out of range for uint, so this returns false where
        /// ParseUInt would throw.
        /// </summary>
        public static bool TryParse(string s, out uint result) => UInt32.TryParse(s, DEFAULT_NUMBER_STYLES_INT, s_InvariantNumberFormatInfo, out result);

        // DATETIME -------------------------------------------------------------------------------

        public static DateTime ParseDateTime(string s, DateTimeStyles dateTimeStyles = DateTimeStyles.None) => !TryParse(s, dateTimeStyles, out DateTime result) ? DateTime.Now : result;

        /// <summary>
        /// Passing the invariant DateTimeFormatInfo as the format provider means dates are parsed with
        /// invariant conventions rather than the current culture's.
        /// </summary>
        public static bool TryParse(string s, DateTimeStyles dateTimeStyles, out DateTime result) => DateTime.TryParse(s, DateTimeFormatInfo.InvariantInfo, dateTimeStyles, out result);

        // TIMESPAN -------------------------------------------------------------------------------

        public static TimeSpan ParseTimeSpan(string s) => TimeSpan.Parse(s, s_InvariantNumberFormatInfo);
        /// <summary>
        /// Invariant TimeSpan text has the shape [-][d.]hh:mm[:ss[.fffffff]], so "1.02:03:04" reads
        /// as one day, two hours, three minutes and four seconds.
        /// </summary>
        public static bool TryParse(string s, out TimeSpan result) => TimeSpan.TryParse(s, s_InvariantNumberFormatInfo, out result);

        // REFERENCE ------------------------------------------------------------------------------

        public static readonly NumberFormatInfo s_InvariantNumberFormatInfo = NumberFormatInfo.InvariantInfo;
    }
}
