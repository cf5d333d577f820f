/*
 * Converts between enum values and single-bit flags, and wraps Enum's reflection helpers for
 * listing and parsing values.
 */
using System;
using System.Collections.Generic;

public static class EnumUtils {
    public static uint Flag(this int enumVal) {
        // Value 3 gives 8; the member's value is used as a bit position.
        return (1u << enumVal);
    }

    public static uint Flag<T>(this T enumVal) where T : Enum {
        int val = (int)Convert.ChangeType(enumVal, typeof(int));
        return (1u << val);
    }

    public static List<T> ToFlagEnumList<T>(this int flags) where T : Enum {
        Type enumType = typeof(T);
        List<T> enumList = new List<T>();
        // Only bits 0 to 30 are read, and each set bit i becomes the member whose value is i,
        // matching Flag.
        for (int i = 0; i < 31; ++i) {
            if ((flags & 0x1) == 1) {
                enumList.Add((T)Enum.ToObject(enumType, i));
            }
            flags = flags >> 1;
        }
        return enumList;
    }

    public static uint AllFlags<T>() where T : Enum {
        uint allFlagsCollected = 0;
        foreach (T flag in GetValues<T>()) {
            // With member values 0, 1 and 2 this collects 1 | 2 | 4 = 7.
            allFlagsCollected |= flag.Flag();
        }
        return allFlagsCollected;
    }

    public static T[] GetValues<T>() where T : Enum {
        return (T[])Enum.GetValues(typeof(T));
    }

    public static int GetNumberOfValues<T>() where T : Enum {
        return Enum.GetNames(typeof(T)).Length;
    }

    public static T ToEnum<T>(this string value) {
        // Matches names ignoring case and throws for a name that is not a member.
        return (T)Enum.Parse(typeof(T), value, true);
    }
}
