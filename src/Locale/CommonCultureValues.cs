/*
 * Shared number-parsing settings: a NumberStyles mask that accepts surrounding whitespace, a sign,
 * a decimal point, thousands separators and an exponent, plus invariant-culture number formatting.
 */
using System.Globalization;

namespace Assets.Code.Locale
{
    public static class CommonCultureValues
    {
        public const NumberStyles NUMBER_STYLES_FLOAT_PARSE =
            NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign |
            NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands | NumberStyles.AllowExponent;

        public static readonly NumberFormatInfo s_InvariantNumberFormatInfo = NumberFormatInfo.InvariantInfo;
    }
}
