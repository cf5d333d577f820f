/*
 * Abstract ScriptableObject that maps string keys to prefab entries, which subclasses supply
 * through GetEntry and GetNumEntries. After Unity deserializes the asset, it rebuilds a
 * key-to-index dictionary. GetObject and GetEntryindex use that dictionary to find an entry and
 * start or reuse its Addressables load.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.Serialization;

namespace Assets.Code.CommonLogic
{
    public abstract class PrefabMapBase : ScriptableObject, ISerializationCallbackReceiver
    {
        // stores index of entry in the list
        Dictionary<string, int> m_Map = new Dictionary<string, int>();

        public abstract List<string> GetAvailableStrings();

        public abstract StringGameObjectMapEntry GetEntry(int index);
        public abstract int GetNumEntries();

        public AsyncOperationHandle<GameObject> GetObject(string key)
        {
            // A missing key returns this default handle, whose IsValid is false, so callers must
            // check it before waiting on it.
            AsyncOperationHandle<GameObject> ret = new AsyncOperationHandle<GameObject>();
            if (m_Map.ContainsKey(key))
            {
                var index = m_Map[key];
                ret = GetEntry(index).LoadPrefab();
            }

            return ret;
        }
        #region Map API
        public void PreloadPrefabs()
        {
            for (int i = GetNumEntries() - 1; i > -1; --i)
            {
                GetEntry(i).LoadPrefab();
            }
        }

        public void UnloadPrefabs()
        {
            for (int i = GetNumEntries() - 1; i > -1; --i)
            {
                GetEntry(i).Unload();
            }
        }

        public int GetEntryindex(string key)
        {
            if (m_Map.TryGetValue(key, out int result))
            {
                return m_Map[key];
            }

            return -1;
        }
        #endregion

        #region ISerializationCallbackReceiver
        public void OnBeforeSerialize()
        {
        }

        public void OnAfterDeserialize()
        {
            m_Map.Clear();
            // Walks from the last entry down, so with a duplicate key the highest index wins. Keys
            // A at 0 and A at 2 map A to 2 and log one warning.
            for (int i = GetNumEntries() - 1; i > -1; --i)
            {
                StringGameObjectMapEntry entry = GetEntry(i);
                if (!string.IsNullOrEmpty(entry.m_StringKey))
                {
                    if (!m_Map.ContainsKey(entry.m_StringKey))
                    {
                        m_Map.Add(entry.m_StringKey, i);
                    }
                    else
                    {
                        Debug.LogWarning("Duplicate Entry for " + entry.m_StringKey + " found");
                    }
                }
            }
        }
        #endregion
    }

    public abstract class PrefabMap<KeyType, EntryType> : PrefabMapBase
        where EntryType : StringGameObjectMapEntry
    {
        public EntryType GetEntry(KeyType key)
        {
            // Keys go through ToString, so an enum key matches an entry whose string key is the
            // member name, such as Bar for Color.Bar. A missing key gives null, and so does an
            // entry that is not an EntryType.
            int entryIndex = GetEntryindex(key.ToString());
            if (entryIndex == -1)
                return null;
            return GetEntry(entryIndex) as EntryType;
        }
    }
}
