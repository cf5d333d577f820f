/*
 * Stores one keyed value as a tagged union: a DataType tag says which typed field is current. Each
 * setter writes its field, switches the tag and marks the value dirty. Each getter logs an error
 * when the tag names a different type but still returns its own field. DataContextBhv reads the
 * dirty flag in LateUpdate and clears it after notifying.
 */
using System;
using UnityEngine;

namespace Assets.Code.Data
{
    [Serializable]
    public class DataContextValue : IDisposable, IReadDataContextValue
    {
        /// <summary>
        /// Unset is 0, so a zero-initialized tag counts as empty.
        /// </summary>
        public enum DataType
        {
            Unset = 0,
            Int,
            Float,
            String,
            GameObject,
            Sprite,
            Texture2D,
            Bool,
            Colour,
        }

        [Tooltip("The unique key used for identifying this instance.")]
        [SerializeField]
        private string m_Key;

        [Tooltip("The type of data in use, if any.")]
        [SerializeField]
        private DataType m_DataType;

        /// <summary>
        /// Setters do not clear the other fields: after IntValue = 5 then StringValue = "a", the
        /// tag is String, and reading IntValue logs an error yet returns 5.
        /// </summary>
        [SerializeField] private bool m_BoolValue;
        [SerializeField] private int m_IntValue;
        [SerializeField] private float m_FloatValue;
        [SerializeField] private string m_StringValue;
        [SerializeField] private GameObject m_GameObjectValue;
        [SerializeField] private Sprite m_SpriteValue;
        [SerializeField] private Texture2D m_Texture2DValue;
        [SerializeField] private Color m_ColourValue;

        /// <summary>
        /// Raised by every setter and by Unset; cleared by DataContextBhv.NotifyChange.
        /// </summary>
        public bool IsDirty { get; set; }

        /// <summary>
        /// Every public constructor chains here, so new values start dirty.
        /// </summary>
        private DataContextValue()
        {
            IsDirty = true; // Mark it immediately as dirty.
        }

        public DataContextValue(string key) : this() // Used when just a key is specified.
        {
            m_Key = key;

            m_DataType = DataType.Unset;
        }

        /// <summary>
        /// The key constructor sets Unset first, then the property setter switches the tag and
        /// marks it dirty.
        /// </summary>
        public DataContextValue(string key, int value) : this(key) // Used when setting an int value.
        {
            IntValue = value;
        }

        public DataContextValue(string key, float value) : this(key) // Used when setting a float value.
        {
            FloatValue = value;
        }

        public DataContextValue(string key, string value) : this(key) // Used when setting a string value.
        {
            StringValue = value;
        }

        public DataContextValue(string key, bool value) : this(key) // Used when setting a bool value.
        {
            BoolValue = value;
        }

        public void Dispose()
        {
        }

        public void NotifyChanged()
        {
            IsDirty = true;
        }

        public override string ToString()
        {
            return ToString(null);
        }

        /// <summary>
        /// Only Bool, Int, Float and String print their data; every other tag, Unset included,
        /// prints the key in a purple rich-text tag. The format applies to Int and Float only; null
        /// gives the default format.
        /// </summary>
        public string ToString(string formatting)
        {
            switch (m_DataType)
            {
                case DataType.Bool:
                    return m_BoolValue.ToString();
                case DataType.Int:
                    return m_IntValue.ToString(formatting);
                case DataType.Float:
                    return m_FloatValue.ToString(formatting);
                case DataType.String:
                    return m_StringValue;
                default:
                    return "<color=purple>" + Key + "</color>";
            }
        }

        public string Key { get { return m_Key; } }

        public DataType CurrentDataType
        {
            get { return m_DataType; }
        }

        public bool BoolValue
        {
            get
            {
                CheckUnionType(DataType.Bool);
                return m_BoolValue;
            }

            set
            {
                m_BoolValue = value;
                m_DataType = DataType.Bool;
                NotifyChanged();
            }
        }

        public int IntValue
        {
            get
            {
                CheckUnionType(DataType.Int);
                return m_IntValue;
            }

            set
            {
                m_IntValue = value;
                m_DataType = DataType.Int;
                NotifyChanged();
            }
        }

        public float FloatValue
        {
            get
            {
                CheckUnionType(DataType.Float);
                return m_FloatValue;
            }

            set
            {
                m_FloatValue = value;
                m_DataType = DataType.Float;
                NotifyChanged();
            }
        }

        public string StringValue
        {
            get
            {
                CheckUnionType(DataType.String);
                return m_StringValue;
            }

            set
            {
                m_StringValue = value;
                m_DataType = DataType.String;
                NotifyChanged();
            }
        }

        public GameObject GameObjectValue
        {
            get
            {
                CheckUnionType(DataType.GameObject);
                return m_GameObjectValue;
            }

            set
            {
                m_GameObjectValue = value;
                m_DataType = DataType.GameObject;
                NotifyChanged();
            }
        }

        public Sprite SpriteValue
        {
            get
            {
                CheckUnionType(DataType.Sprite);
                return m_SpriteValue;
            }

            set
            {
                m_SpriteValue = value;
                m_DataType = DataType.Sprite;
                NotifyChanged();
            }
        }

        public Texture2D Texture2DValue
        {
            get
            {
                CheckUnionType(DataType.Texture2D);
                return m_Texture2DValue;
            }
            set
            {
                m_Texture2DValue = value;
                m_DataType = DataType.Texture2D;
                NotifyChanged();
            }
        }

        public Color ColorValue
        {
            get
            {
                CheckUnionType(DataType.Colour);
                return m_ColourValue;
            }
            set
            {
                m_ColourValue = value;
                m_DataType = DataType.Colour;
                NotifyChanged();
            }
        }

        /// <summary>
        /// Reading from an Unset value passes silently and returns the field as is; only a
        /// different set type logs.
        /// </summary>
        private void CheckUnionType(DataType dataType)
        {
            if (m_DataType != dataType && m_DataType != DataType.Unset)
            {
                Debug.LogError(string.Format("Requested {0} from {1} data.", dataType, m_DataType));
            }
        }

        /// <summary>
        /// A no-op when already Unset, so repeated calls flag the change once; otherwise every
        /// field is reset.
        /// </summary>
        public void Unset()
        {
            if (m_DataType != DataType.Unset)
            {
                m_DataType = DataType.Unset;
                m_IntValue = 0;
                m_FloatValue = 0;
                m_StringValue = null;
                m_GameObjectValue = null;
                m_SpriteValue = null;
                m_Texture2DValue = null;
                m_BoolValue = false;
                m_ColourValue = new Color();
                NotifyChanged();
            }
        }
    }
}
