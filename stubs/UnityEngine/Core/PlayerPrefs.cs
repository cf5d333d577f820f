// Stand-in for UnityEngine (CoreModule): PlayerPrefs kept in a text file in persistentDataPath (read at first use, written by Save and on quit).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{

    public class PlayerPrefs
    {
        static Dictionary<string, object> s_values;
        /// <summary>
        /// Prefs live in a tab-separated text file named PlayerPrefs.txt under
        /// Application.persistentDataPath in this stub, unlike Unity, which keeps them in a
        /// platform store such as the registry on Windows.
        /// </summary>
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");

        static Dictionary<string, object> Values
        {
            get
            {
                if (s_values != null) return s_values;
                s_values = new Dictionary<string, object>();
                try
                {
                    if (File.Exists(FilePath))
                        foreach (var line in File.ReadAllLines(FilePath))
                        {
                            var p = line.Split('\t');
                            if (p.Length != 3) continue;
                            string key = Unescape(p[1]), v = Unescape(p[2]);
                            s_values[key] = p[0] switch
                            {
                                "i" => int.Parse(v, CultureInfo.InvariantCulture),
                                "f" => float.Parse(v, CultureInfo.InvariantCulture),
                                _ => (object)v
                            };
                        }
                }
                catch (Exception ex) { Debug.LogWarning("PlayerPrefs could not be read: " + ex.Message); }
                return s_values;
            }
        }
        static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
        static string Unescape(string s)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] != '\\' || i + 1 >= s.Length) { sb.Append(s[i]); continue; }
                char c = s[++i];
                sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
            }
            return sb.ToString();
        }

        public static void SetInt(string key, int value) => Values[key] = value;
        public static void SetFloat(string key, float value) => Values[key] = value;
        public static void SetString(string key, string value) => Values[key] = value ?? "";
        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) => Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key) => GetFloat(key, 0f);
        public static float GetFloat(string key, float defaultValue) => Values.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) => Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteKey(string key) => Values.Remove(key);
        public static void Save()
        {
            if (s_values == null) return;
            var sb = new StringBuilder();
            foreach (var kv in s_values)
            {
                string t = kv.Value is int ? "i" : kv.Value is float ? "f" : "s";
                string v = kv.Value is float f ? f.ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(kv.Value, CultureInfo.InvariantCulture);
                sb.Append(t).Append('\t').Append(Escape(kv.Key)).Append('\t').Append(Escape(v)).Append('\n');
            }
            try { File.WriteAllText(FilePath, sb.ToString()); }
            catch (Exception ex) { Debug.LogWarning("PlayerPrefs could not be saved: " + ex.Message); }
        }
    }
}
