/*
 * Extension helpers that return altered copies of a UnityEngine.Color, plus a parser that turns
 * hex text into a colour. Color is a struct, so each helper edits its own parameter and returns
 * it, and the caller's value is left unchanged. When parsing fails, HexToColor logs an error and
 * returns magenta instead of throwing.
 */
using Assets.Code.Math;
using System;
using System.Globalization;
using UnityEngine;

namespace Assets.Code.Utils
{
    static class ColorUtils
    {
        public static Color AlphaCopy(this Color color, float alpha) 
        {
            color.a = alpha; 
            return color; 
        }

        /// <summary>
        /// Adds qty to red, green and blue and runs each result through Clamp01Copy, leaving alpha
        /// as it was; DarkenCopy below does the same with subtraction.
        /// </summary>
        public static Color LightenCopy(this Color color, float qty)
        {
            color.r = (color.r + qty).Clamp01Copy();
            color.g = (color.g + qty).Clamp01Copy();
            color.b = (color.b + qty).Clamp01Copy();
            return color;
        }

        public static Color DarkenCopy(this Color color, float qty)
        {
            color.r = (color.r - qty).Clamp01Copy();
            color.g = (color.g - qty).Clamp01Copy();
            color.b = (color.b - qty).Clamp01Copy();
            return color;
        }

        /// <summary>
        /// Removes every "0x" and "#", then reads the rest as RRGGBBAA (8 digits) or RRGGBB (6
        /// digits, alpha 255). For example, "#FF8000" gives 0xFF8000, so r=255, g=128, b=0 and
        /// a=255. Any other length, such as "F80", parses but still returns magenta.
        /// </summary>
        public static Color HexToColor(string hex)
        {
            hex = hex.Replace("0x", "");
            hex = hex.Replace("#", "");

            if (!uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint rawHex))
            {
                Debug.LogError("Couldn't convert hex string \"" + hex + "\" to integer.");
                return Color.magenta;
            }

            byte r, g, b, a;
            if (hex.Length == 8) // "FFFFFFFF"
            {
                r = (byte)(rawHex >> 24 & 0xFF);
                g = (byte)(rawHex >> 16 & 0xFF);
                b = (byte)(rawHex >> 8 & 0xFF);
                a = (byte)(rawHex & 0xFF);
            }
            else if (hex.Length == 6) // "FFFFFF"
            {
                r = (byte)(rawHex >> 16 & 0xFF);
                g = (byte)(rawHex >> 8 & 0xFF);
                b = (byte)(rawHex & 0xFF);
                a = (byte)255;
            }
            else
            {
                Debug.LogError("Hex string \"" + hex + "\" is wrong length for RGB or RGBA conversion.");
                return Color.magenta;
            }
            return new Color32(r, g, b, a);
        }
    }
}
