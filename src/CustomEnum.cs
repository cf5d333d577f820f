/*
 * Turns each subclass T into a closed, self-registering set of object-valued enum members. Every
 * constructor call appends the new instance to a per-T list, gives it the next integer value, and
 * registers its name plus lower-underscore and camel-case variants in a case-insensitive map. The
 * static Cast, TryToCast, GetIsName and filter methods then find instances by value, name or
 * predicate, and ParseCsv lets CsvUtils turn a cell into an instance by name.
 */
using Assets.Code.Utils;
using Assets.Code.Utils.Interfaces;
using System;
using System.Collections.Generic;
using UnityEngine;

public class CustomEnum<T> : IComparable<T>, INamed where T : CustomEnum<T> {
    /// <summary>
    /// Statics belong to each closed generic type, so every T has its own list, map and counter.
    /// </summary>
    private static List<T> InstanceList = new List<T>();
    private static Dictionary<string, T> InstanceMap = new Dictionary<string, T>(StringComparer.OrdinalIgnoreCase);
    private static int NextVal = 0;
    /// <summary>
    /// Field initializers run before the constructor body appends the instance, so m_val equals the
    /// instance's index in InstanceList and Cast(int) maps the value back to it.
    /// </summary>
    private int m_val = NextVal++;
    private string m_name;

    public delegate bool FilterPredicate(T customEnum);

    //  This is called through reflection from CsvUtils
    public static object ParseCsv(string csvString)
    {
        return Cast(csvString);
    }

    public static T Cast(int i) {
        return InstanceList[i];
    }

    public static T Cast(string name) {
        // Uses the DictionaryUtils extension, so an unknown name returns null instead of throwing.
        return InstanceMap.TryGetValue(name);
    }

    public static bool TryToCast(string name, out T returnVal)
    {
        // The null check comes first because Dictionary throws on a null key.
        if (name != null && InstanceMap.ContainsKey(name))
        {
            returnVal = InstanceMap[name];
            return true;
        }
        else
        {
            returnVal = default(T);
            return false;
        }
    }
    
    public static bool GetIsName(string name) {
        bool isName = false;
        foreach (T instance in InstanceList) {
            // Unlike Cast, this compares only the stored names, case-sensitively, so an alias or a
            // differently cased name returns false.
            if (instance.m_name == name) {
                isName = true;
                break;
            }
        }
        return isName;
    }

    public static List<string> GetNames() {
        List<string> names = new List<string>();
        foreach (T instance in InstanceList) {
            if (instance.m_name != null && instance.m_name != "") {
                names.Add(instance.m_name);
            }
        }
        return names;
    }

    public static IReadOnlyList<T> GetInstances(){
        return InstanceList;
    }

    public static int GetInstanceCount() {
        return InstanceList.Count;
    }

    public CustomEnum(string name) {
        T enumInstance = this as T;

        InstanceList.Add(enumInstance);

        if (!name.IsNullOrEmpty()) {
            // A later instance with the same name or alias overwrites the map entry, while the
            // list keeps both instances.
            InstanceMap[name] = enumInstance;

            string lowerUnderscoreCase = name.ToLowerUnderscore();
            string camelCase = name.ToCamelCase();

            if (lowerUnderscoreCase != name) {
                InstanceMap[lowerUnderscoreCase] = enumInstance;
            }

            if (camelCase != name) {
                InstanceMap[camelCase] = enumInstance;
            }

            m_name = name;
        }
    }

    public string GetName() {
        return m_name;
    }

    public virtual int CompareTo(T o) {
        return m_val - o.m_val;
    }

    public override string ToString() {
        return m_name;
    }

    public int EnumValue {
        get { return m_val; }
    }

    public int BitfieldValue {
        // EnumValue 3 gives 8; C# uses only the low five bits of the shift count, so value 32
        // gives 1 again.
        get { return (1 << m_val); }
    }

    public static implicit operator T(CustomEnum<T> obj) {
        return obj as T;
    }

    public static explicit operator int(CustomEnum<T> obj) {
        return obj.m_val;
    }

    public static int GetFilteredCount(FilterPredicate filterPredicate) {
        int filteredCount = 0;
        foreach (T customEnum in InstanceList) {
            if (filterPredicate(customEnum)) {
                ++filteredCount;
            }
        }
        return filteredCount;
    }

    /// <summary>
    /// Returns the index-th match in registration order, counting from zero: with instances A, B,
    /// C, D and a predicate matching B and D, index 1 gives D, and too few matches give null.
    /// </summary>
    public static T GetFilteredTypeFromIndex(FilterPredicate filterPredicate, int index) {
        T fristInstanceOfFilteredType = default(T);
        for (int i = 0; i < InstanceList.Count; ++i) {
            T customEnum = InstanceList[i];
            if (filterPredicate(InstanceList[i])) {
                if (index == 0) {
                    fristInstanceOfFilteredType = customEnum;
                    break;
                }
                --index;
            }
        }
        return fristInstanceOfFilteredType;
    }
}
