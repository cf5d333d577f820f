/*
 * Holds a keyed store of loosely typed values on a GameObject and passes changes down the
 * transform hierarchy. The lookup map is built from the serialized list on the first get or set.
 * At that point the component finds the nearest DataContextBhv above it and subscribes to its
 * any-change event. Reads fall back to ancestors when a key is missing or unset locally, while
 * writes always land locally and so shadow ancestors. Each LateUpdate in play mode, dirty values
 * go to per-key listeners and to child contexts, which forward them unless they hold their own set
 * value for that key.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Data
{
    /// <summary>
    /// A DataContext contains not necessarily validated or checked data values.
    /// </summary>
    [SelectionBase]
    public class DataContextBhv : MonoBehaviour
    {
        /// <summary>
        /// Shared by per-key listeners and the parent-to-child relay; the context passed is the one
        /// raising the notification, which for a relayed value is the relaying child.
        /// </summary>
        public delegate void OnDataContextChanged(DataContextBhv dataContext, DataContextValue value);

        /// <summary>
        /// Keeps track of GameObject instance ids with attached DataContextBhv.
        /// </summary>
        private static HashSet<int> s_DataContextInstancesIds = new HashSet<int>();

        /// <summary>
        /// Keeps track of GameObject instance ids with attached UiDataContextElement.
        /// </summary>
        private static HashSet<int> s_UiDataContextElementInstanceIds = new HashSet<int>();

        /// <summary>
        /// Serialized entries, copied into m_ContextMap by Initialize; AddNewValue adds new keys to
        /// both.
        /// </summary>
        [SerializeField]
        private List<DataContextValue> m_Values;

        /// <summary>
        /// Null until Initialize runs, which is what IsInitialized tests.
        /// </summary>
        private Dictionary<string, DataContextValue> m_ContextMap;

        private Dictionary<string, OnDataContextChanged> m_Subscribers = new Dictionary<string, OnDataContextChanged>();

        /// <summary>
        /// Nearest ancestor context, searched from the parent transform upward; null for a root
        /// context.
        /// </summary>
        private DataContextBhv m_ParentContext;
        /// <summary>
        /// Child contexts subscribe here to receive every value this context notifies.
        /// </summary>
        private event OnDataContextChanged OnAnyDataContextValueChanged;

        /// <summary>
        /// Set by inspector edits so the next LateUpdate renotifies every value, dirty or not.
        /// </summary>
        private bool m_ForceDirty;
        private bool IsInitialized => m_ContextMap != null;

        private void OnTransformParentChanged()
        {
            // Make sure all is well before we re-init the parent context.
            if (!IsInitialized)
                return;

            // Re-parenting can change the nearest ancestor, so the old subscription is dropped and
            // a new one made.
            UpdateParentContext();
        }

        private void OnValidate()
        {
            m_ForceDirty = true;
        }

        private bool CanSearchParent => m_ParentContext != null;


        private void LateUpdate()
        {
            if (!IsInitialized || !Application.IsPlaying(gameObject))
                return;

            // Iterates a copy because listeners may add map entries (a setter creating a key) or
            // remove them (a relay dropping an unset placeholder), which would break enumeration
            // of the live dictionary.
            foreach (var value in new List<DataContextValue>(m_ContextMap.Values))
            {
                if (value.IsDirty || m_ForceDirty)
                    NotifyChange(value);
            }

            m_ForceDirty = false;
        }

        /// <summary>
        /// Re-subscribing to the parent waits until the map exists, since Initialize binds the
        /// parent itself.
        /// </summary>
        private void OnEnable()
        {
            s_DataContextInstancesIds.Add(gameObject.GetInstanceID());
            if (IsInitialized)
                UpdateParentContext();
        }

        /// <summary>
        /// Unsubscribes so a disabled context receives no relays from its parent.
        /// </summary>
        private void OnDisable()
        {
            s_DataContextInstancesIds.Remove(gameObject.GetInstanceID());
            if (m_ParentContext != null)
                m_ParentContext.OnAnyDataContextValueChanged -= Handle_ParentOnAnyDataContextValueChange;
        }

        public static bool HasDataContextInstance(int gameObjectInstanceId)
        {
            return s_DataContextInstancesIds.Contains(gameObjectInstanceId);
        }

        public static bool HasUiDataContextElementInstance(int gameObjectInstanceId)
        {
            return s_UiDataContextElementInstanceIds.Contains(gameObjectInstanceId);
        }

        /// <summary>
        /// Creates an unset, dirty entry. A serialized entry with the same key is removed from the
        /// list first, but the map Add throws on a mapped key, so both callers use this only after
        /// a map miss.
        /// </summary>
        private DataContextValue AddNewValue(string key)
        {
            var newValue = new DataContextValue(key);
            m_Values.RemoveAll(v => v.Key == key);
            m_Values.Add(newValue);
            m_ContextMap.Add(newValue.Key, newValue);
            return newValue;
        }

        /// <summary>
        /// Walks up the context chain. A local entry wins unless it is missing or unset; then the
        /// parent is asked with creation off, and it asks its own parent the same way. Example: the
        /// child lacks "hp", the parent has it unset and the grandparent holds int 5, so the child
        /// gets 5. A local unset entry with no ancestor value is returned as is; on a full miss
        /// with createIfNotFound, a local unset entry is added.
        /// </summary>
        private bool GetValueInternal(string key, bool createIfNotFound, out DataContextValue foundValue)
        {
            Initialize();

            if ((!m_ContextMap.TryGetValue(key, out foundValue) || foundValue.CurrentDataType == DataContextValue.DataType.Unset)
                && CanSearchParent && m_ParentContext.GetValueInternal(key, false, out DataContextValue parentValue))
                foundValue = parentValue;

            if (foundValue == null && createIfNotFound)
                foundValue = AddNewValue(key);

            return foundValue != null;
        }

        /// <summary>
        /// Setters use this, so they never touch an ancestor's entry; the local entry they create
        /// then shadows the ancestor for reads and relays.
        /// </summary>
        private DataContextValue GetValueLocal(string key, bool createIfNotFound)
        {
            Initialize();

            DataContextValue foundValue = null;
            if (!m_ContextMap.TryGetValue(key, out foundValue) && createIfNotFound)
                foundValue = AddNewValue(key);

            return foundValue;
        }

        /// <summary>
        /// Duplicate keys in the serialized list make Dictionary.Add throw here.
        /// </summary>
        private void Initialize()
        {
            if (IsInitialized)
                return;

            m_ContextMap = new Dictionary<string, DataContextValue>(m_Values.Count);
            foreach (var value in m_Values)
            {
                m_ContextMap.Add(value.Key, value);
            }

            UpdateParentContext();
        }

        private void UpdateParentContext()
        {
            if (m_ParentContext != null)
                m_ParentContext.OnAnyDataContextValueChanged -= Handle_ParentOnAnyDataContextValueChange;

            m_ParentContext = null;
            if (transform.parent != null)
            {
                // Starting at the parent transform skips this GameObject, since
                // GetComponentInParent also checks the object it is called on.
                m_ParentContext = transform.parent.GetComponentInParent<DataContextBhv>();
                if (m_ParentContext != null)
                    m_ParentContext.OnAnyDataContextValueChanged += Handle_ParentOnAnyDataContextValueChange;
            }
        }

        /// <summary>
        /// Unsets each serialized entry in place; keys stay present, entries that held data turn
        /// dirty and are notified next LateUpdate, and reads then fall through to ancestors.
        /// </summary>
        public void Flush()
        {
            foreach (DataContextValue dataValue in m_Values)
            {
                dataValue.Unset();
            }
        }

        /// <summary>
        /// Getters create an unset local entry on a miss, and because new entries start dirty the
        /// key is notified next LateUpdate. An unset entry yields the field default (false, 0, null
        /// or an all-zero colour) without logging.
        /// </summary>
        public bool GetBoolValue(string key)
        {
            return GetValueInternal(key, true, out DataContextValue foundValue) && foundValue.BoolValue;
        }

        public Color GetColorValue(string key)
        {
            if (GetValueInternal(key, true, out DataContextValue foundValue))
                return foundValue.ColorValue;

            return Color.black;
        }

        public float GetFloatValue(string key)
        {
            if (GetValueInternal(key, true, out DataContextValue foundValue))
                return foundValue.FloatValue;

            return 0;
        }

        public GameObject GetGameObjectValue(string key)
        {
            if (GetValueInternal(key, true, out DataContextValue foundValue))
                return foundValue.GameObjectValue;

            return null;
        }

        public int GetIntValue(string key)
        {
            if (GetValueInternal(key, true, out DataContextValue foundValue))
                return foundValue.IntValue;

            return 0;
        }

        public Sprite GetSpriteValue(string key)
        {
            if (GetValueInternal(key, true, out DataContextValue foundValue))
                return foundValue.SpriteValue;

            return null;
        }

        public string GetStringValue(string key)
        {
            if (GetValueInternal(key, true, out DataContextValue foundValue))
                return foundValue.StringValue;

            return null;
        }

        public Texture2D GetTexture2D(string key)
        {
            if (GetValueInternal(key, true, out DataContextValue foundValue))
                return foundValue.Texture2DValue;

            return null;
        }

        /// <summary>
        /// A miss creates an unset local entry, so this never returns null.
        /// </summary>
        public IReadDataContextValue GetValue(string key)
        {
            GetValueInternal(key, true, out DataContextValue foundValue);
            return foundValue;
        }

        public void SetBoolValue(string key, bool value)
        {
            var foundValue = GetValueLocal(key, true);
            // The setter records the type and marks the value dirty; listeners hear of it at the
            // next LateUpdate.
            foundValue.BoolValue = value;
        }

        public void SetColorValue(string key, Color value)
        {
            var foundValue = GetValueLocal(key, true);
            foundValue.ColorValue = value;
        }

        public void SetFloatValue(string key, float value)
        {
            var foundValue = GetValueLocal(key, true);
            foundValue.FloatValue = value;
        }

        public void SetGameObjectValue(string key, GameObject value)
        {
            var foundValue = GetValueLocal(key, true);
            foundValue.GameObjectValue = value;
        }

        public void SetIntValue(string key, int value)
        {
            var foundValue = GetValueLocal(key, true);
            foundValue.IntValue = value;
        }

        public void SetSpriteValue(string key, Sprite value)
        {
            var foundValue = GetValueLocal(key, true);
            foundValue.SpriteValue = value;
        }

        public void SetStringValue(string key, string value)
        {
            var foundValue = GetValueLocal(key, true);
            foundValue.StringValue = value;
        }

        public void SetTexture2DValue(string key, Texture2D value)
        {
            var foundValue = GetValueLocal(key, true);
            foundValue.Texture2DValue = value;
        }

        /// <summary>
        /// Drops the key from the lookup map only; the value object is unchanged, so nothing is
        /// marked dirty or notified. Later reads fall through to ancestors or create a fresh entry.
        /// </summary>
        public void UnsetValue(string key)
        {
            if (!IsInitialized)
                return;

            if (m_ContextMap.ContainsKey(key))
            {
                m_ContextMap.Remove(key);
            }
        }

        /// <summary>
        /// Callbacks accumulate per key and are not called on registration; a null or empty key is
        /// ignored.
        /// </summary>
        public void AddListener(string key, OnDataContextChanged callback)
        {
            if (string.IsNullOrEmpty(key)) return;

            if (!m_Subscribers.ContainsKey(key))
            {
                m_Subscribers.Add(key, callback);
            }
            else
            {
                m_Subscribers[key] += callback;
            }
        }

        /// <summary>
        /// Removing the last callback leaves the key mapped to null, which NotifyChange checks for.
        /// </summary>
        public void RemoveListener(string key, OnDataContextChanged callback)
        {
            if (string.IsNullOrEmpty(key)) return;

            if (m_Subscribers.ContainsKey(key))
            {
                m_Subscribers[key] -= callback;
            }
        }

        /// <summary>
        /// Per-key listeners run first, then the any-change event that feeds child contexts, and
        /// the dirty flag is cleared last. Public, so a caller can push a value at once instead of
        /// waiting for LateUpdate.
        /// </summary>
        public void NotifyChange(DataContextValue value)
        {
            OnDataContextChanged subscriber;
            if (m_Subscribers.TryGetValue(value.Key, out subscriber) && subscriber != null)
            {
                subscriber.Invoke(this, value);
            }

            OnAnyDataContextValueChanged?.Invoke(this, value);
            value.IsDirty = false;
        }

        /// <summary>
        /// A locally set value for the same key shadows the parent, so the change stops here.
        /// </summary>
        private void Handle_ParentOnAnyDataContextValueChange(DataContextBhv parentDataContext, DataContextValue value)
        {
            if (m_ContextMap.ContainsKey(value.Key))
            {
                if (m_ContextMap[value.Key].CurrentDataType != DataContextValue.DataType.Unset)
                    return;
            }

            // Key listeners here are notified only when someone here listens on that key; child
            // contexts always get the relay.
            if (m_Subscribers.ContainsKey(value.Key))
            {
                // An unset local placeholder is removed, so LateUpdate no longer visits it while
                // reads still reach the ancestor.
                if (m_ContextMap != null && m_ContextMap.TryGetValue(value.Key, out DataContextValue myCurrentValue))
                {
                    if (myCurrentValue.CurrentDataType == DataContextValue.DataType.Unset)
                        m_ContextMap.Remove(value.Key);
                }

                // The parent's value object is passed on, so local listeners and children see the
                // parent's data.
                NotifyChange(value);
            }
            else
            {
                // With no local listener for the key, the value is only forwarded to child
                // contexts.
                OnAnyDataContextValueChanged?.Invoke(this, value);
            }
        }
    }
}
