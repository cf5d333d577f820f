/*
 * Holds an enum value that Unity serializes twice: as the value itself in m_value and as its name
 * in m_selectedName. EnumSelectionBase lets code that does not know EnumType read the value and
 * the two field names. After deserialization the name, if it still parses, overrides the stored
 * value. A selection therefore follows its member by name when enum numbers shift.
 */
using System;
using UnityEngine;

namespace Assets.Code.Utils.Serialization
{
	[Serializable]
    public abstract class EnumSelectionBase
    {
        public abstract String GetEnumPath();
		public abstract Enum GetEnumValue();
        public abstract String GetSerializedStringPath();
    }
    
	[Serializable]
    public class SelectionEnum<EnumType> :
        EnumSelectionBase,
		IComparable<EnumType>,
		ISerializationCallbackReceiver
		where EnumType : struct, IConvertible, IComparable
	{
        public SelectionEnum()
        {
            m_value = default(EnumType);

            // Keeps m_selectedName matching the default value from the start.
            UpdateSerialization();
        }

        protected SelectionEnum(EnumType defaultValue)
        {
            m_value = defaultValue;

            UpdateSerialization();
        }

        public void OnBeforeSerialize()
        {
            
        }

        public  void OnAfterDeserialize()
        {
            // The parse ignores case, so "fire" matches Fire; when the name no longer parses, the
            // deserialized m_value is kept.
            if(Enum.TryParse(m_selectedName, true, out EnumType parsedValue))
            {
                m_value = parsedValue;
            }
        }
        
        public override String GetEnumPath()
        {
            // Must match the private field name m_value below; renaming that field breaks any
            // lookup by this path.
            return "m_value";
        }
		
		public override Enum GetEnumValue()
		{
			// The constraint also admits non-enum structs, for which this cast yields null.
			return m_value as Enum;
		}

        public override String GetSerializedStringPath()
        {
            // Must match the private field name m_selectedName below.
            return "m_selectedName";
        }

        /// <summary>
        /// Recomputes the stored name from m_value; SetSelection does the same step itself.
        /// </summary>
        public void UpdateSerialization()
        {
			m_selectedName = m_value.ToString();
        }

        public EnumType GetValue()
        {
            return m_value;
        }

        public void SetSelection(EnumType value)
        {
            m_value = value;
            m_selectedName = m_value.ToString();
        }

        public int CompareTo(EnumType o)
        {
            return m_value.CompareTo(o);
        }

        public static implicit operator EnumType(SelectionEnum<EnumType> selection)
        {
            // A null selection converts to default(EnumType), the member with value 0.
            return (selection != null) ? selection.m_value : default(EnumType);
        }
        
        public static explicit operator SelectionEnum<EnumType>(EnumType enumValue)
        {
            // Goes through the protected constructor, so the name is filled in at once.
            return new SelectionEnum<EnumType>(enumValue);
        }
        
        public override string ToString()
        {
            return m_value.ToString();
        }
		
		[SerializeField, HideInInspector]
		private String m_selectedName;

		[SerializeField]
        private EnumType m_value;
    }
}
