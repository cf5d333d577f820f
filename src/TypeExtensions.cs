using System;
using System.Collections.Generic;

/// <summary>
/// Lightweight Extenstion to cache a Type name without needing to the creation of a new instance of the class to retreive the value.
/// Call .Cache() from a Type.
/// 
/// Example:
/// class Foo { }
/// Debug.Log(typeof(Foo).Cache().FullName);
/// </summary>
public static class TypeExtensions
{
    public struct CacheData
    {
        public readonly string Name;
        public readonly string FullName;

        public CacheData(string name, string fullName)
        {
            Name = name;
            FullName = fullName;
        }
    }
    private static Dictionary<Type, CacheData> s_cache = new Dictionary<Type, CacheData>(128);
    private static object s_lock = new object();

    public static CacheData Cache<T>() => Cache(typeof(T));
    public static CacheData Cache(this Type type)
    {
        CacheData cache;
        // The lock allows calls from several threads. Entries are never removed, so the cache
        // grows with each distinct type queried.
        lock (s_lock)
        {
            if (!s_cache.TryGetValue(type, out cache))
            {
                s_cache.Add(type, cache = new CacheData(type.Name, type.FullName));
            }
        }
        return cache;
    }
}
