// Stand-in for UnityEngine (CoreModule): layer masks and the project's layer name table.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        int m_Mask;

        // Unity's built-in layers, then the user layers the game names in code.
        static readonly string[] s_Names = BuildNames();
        static string[] BuildNames()
        {
            var n = new string[32];
            n[0] = "Default"; n[1] = "TransparentFX"; n[2] = "Ignore Raycast"; n[4] = "Water"; n[5] = "UI";
            n[8] = "Characters"; n[9] = "CharacterInteraction"; n[10] = "Foreground";
            return n;
        }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

        public static int NameToLayer(string layerName)
        {
            for (int i = 0; i < 32; i++) if (s_Names[i] != null && s_Names[i] == layerName) return i;
            return -1;
        }
        public static int GetMask(params string[] layerNames)
        {
            if (layerNames == null) throw new ArgumentNullException(nameof(layerNames));
            int mask = 0;
            foreach (var n in layerNames)
            {
                int l = NameToLayer(n);
                if (l != -1) mask |= 1 << l;
            }
            return mask;
        }
    }

    public static class ColorUtility
    {
        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = new Color(0f, 0f, 0f, 1f);
            if (string.IsNullOrEmpty(htmlString)) return false;
            string s = htmlString.Trim();
            if (s[0] != '#')
            {
                Color? named = s.ToLowerInvariant() switch
                {
                    "red" => Color.red, "cyan" => Color.cyan, "blue" => Color.blue, "darkblue" => new Color(0f, 0f, 160f / 255f),
                    "lightblue" => new Color(173f / 255f, 216f / 255f, 230f / 255f), "purple" => new Color(128f / 255f, 0f, 128f / 255f),
                    "yellow" => new Color(1f, 1f, 0f), "lime" => new Color(0f, 1f, 0f), "fuchsia" => Color.magenta, "magenta" => Color.magenta,
                    "white" => Color.white, "silver" => new Color(192f / 255f, 192f / 255f, 192f / 255f), "grey" => new Color(128f / 255f, 128f / 255f, 128f / 255f),
                    "gray" => new Color(128f / 255f, 128f / 255f, 128f / 255f), "black" => Color.black, "orange" => new Color(1f, 165f / 255f, 0f),
                    "brown" => new Color(165f / 255f, 42f / 255f, 42f / 255f), "maroon" => new Color(128f / 255f, 0f, 0f), "green" => new Color(0f, 128f / 255f, 0f),
                    "olive" => new Color(128f / 255f, 128f / 255f, 0f), "navy" => new Color(0f, 0f, 128f / 255f), "teal" => new Color(0f, 128f / 255f, 128f / 255f),
                    "aqua" => Color.cyan,
                    _ => null
                };
                if (named == null) return false;
                color = named.Value;
                return true;
            }
            string hex = s.Substring(1);
            foreach (char ch in hex) if (!Uri.IsHexDigit(ch)) return false;
            int H(char c) => Convert.ToInt32(c.ToString(), 16);
            switch (hex.Length)
            {
                case 3: case 4:
                    color = new Color(H(hex[0]) * 17 / 255f, H(hex[1]) * 17 / 255f, H(hex[2]) * 17 / 255f, hex.Length == 4 ? H(hex[3]) * 17 / 255f : 1f);
                    return true;
                case 6: case 8:
                    int B(int i) => Convert.ToInt32(hex.Substring(i, 2), 16);
                    color = new Color(B(0) / 255f, B(2) / 255f, B(4) / 255f, hex.Length == 8 ? B(6) / 255f : 1f);
                    return true;
            }
            return false;
        }
    }
}
