/*
 * Wraps a choice of one CustomEnum value and persists it by name. The live value sits in
 * m_definition, which is hidden and excluded from JSON. The name in the inherited m_selectedName
 * is what Unity and ToJson store. After Unity deserialization, OnAfterDeserialize turns the name
 * back into a definition through CustomEnum.TryToCast. FromJson reads the same "name" key that
 * ToJson writes. SelectionCustomEnumUtils converts arrays of selections to plain values through
 * the implicit operator.
 */
#pragma warning disable CS0649

using Assets.Code.Utils.Interfaces;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Code.Utils.Serialization
{
    public class SelectionCustomEnum<EnumType> : SelectionSerializableObject,
        IComparable<SelectionCustomEnum<EnumType>>,
        INamed,
        IJsonSerializable
        where EnumType : CustomEnum<EnumType>
    {
        /// <summary>
        /// Never written to JSON; it is rebuilt from m_selectedName, so the name is the only
        /// persisted form of the selection.
        /// </summary>
        [DontSerializeToJson, HideInInspector] protected EnumType m_definition;
        protected static String SELECTED_NAME_ID = "name";

        protected SelectionCustomEnum(EnumType defaultValue)
        {
            m_definition = defaultValue;

            // A null default leaves the name empty, and OnAfterDeserialize then skips lookup, so
            // m_definition stays null.
            if (defaultValue != null)
            {
                m_selectedName = defaultValue.GetName();
            }
            else
            {
                m_selectedName = "";
            }
        }

        public override void OnBeforeSerialize()
        {

        }

        public override void OnAfterDeserialize()
        {
            // In edit mode, an empty name with a known definition takes the definition's name, so
            // the stored name is filled in from the default value.
            if (EditorApplicationUtils.IN_EDIT_MODE && StringUtils.IsNullOrEmpty(m_selectedName) && m_definition != null)
            {
                m_selectedName = m_definition.GetName();
            }
            else
            if (!StringUtils.IsNullOrEmpty(m_selectedName) && CustomEnum<EnumType>.GetInstanceCount() > 0)
            {
                // TryToCast writes m_definition directly through the out parameter; a failed
                // lookup is only logged, not thrown.
                if (!CustomEnum<EnumType>.TryToCast(m_selectedName, out m_definition))
                {
                    Debug.LogError("Could not find custom enum named " + m_selectedName + " of type " + typeof(EnumType).Name);
                }
            }
        }

        public override List<String> GetSelectionNames()
        {
            return CustomEnum<EnumType>.GetNames();
        }

        public EnumType GetSelection()
        {
            return m_definition;
        }

        public void SetSelection(EnumType value)
        {
            m_definition = value;
            // value must not be null, since its name is read to keep m_selectedName in step.
            m_selectedName = value.GetName();
        }

        public int CompareTo(SelectionCustomEnum<EnumType> o)
        {
            // Ordering comes from the definitions, not the names; this side's m_definition must
            // not be null.
            return m_definition.CompareTo(o.m_definition);
        }

        public static implicit operator EnumType(SelectionCustomEnum<EnumType> selection)
        {
            // A null selection converts to default(EnumType), that is null, instead of throwing.
            return (selection != null) ? selection.GetSelection() : default(EnumType);
        }
        
        public String GetName()
        {
            return m_selectedName;
        }

        public override string ToString()
        {
            return m_selectedName;
        }

        public override bool Equals(object obj)
        {
            SelectionCustomEnum<EnumType> selection = obj as SelectionCustomEnum<EnumType>;
            // Equality follows the definitions alone, so two selections with different stored
            // names but the same definition are equal; null or another type gives false.
            return (selection != null) ? (selection.GetSelection() == GetSelection()) : false;
        }

        public override int GetHashCode()
        {
            // Hashes the definition so equal selections hash alike; a null definition throws here.
            return GetSelection().GetHashCode();
        }

        /// <summary>
        /// Converts selection to Json
        /// </summary>
        public virtual JToken ToJson()
        {
            // Only the name is written, keyed by SELECTED_NAME_ID, for FromJson to read back.
            return new JObject()
            {
                { SELECTED_NAME_ID , m_selectedName },
            };
        }

        /// <summary>
        /// Constructor from Json
        /// </summary>
        public static SelectionCustomEnum<EnumType> FromJson(JToken token)
        {
            String selectedName = token[SELECTED_NAME_ID].Value<String>();
            // Always builds a plain SelectionCustomEnum, never a subclass; the name is resolved
            // with CustomEnum.Cast before construction.
            return new SelectionCustomEnum<EnumType>(CustomEnum<EnumType>.Cast(selectedName));
        }
    }

    public static class SelectionCustomEnumUtils
    {
        /// <summary>
        /// Each element goes through the implicit operator, so a null entry becomes a null value in
        /// the result array.
        /// </summary>
        public static EnumType[] ToCustomEnumArray<EnumType>(this SelectionCustomEnum<EnumType>[] selections) where EnumType : CustomEnum<EnumType>
        {
            EnumType[] enumValues = new EnumType[selections.Length];

            for (int i = 0; i < selections.Length; ++i)
            {
                enumValues[i] = selections[i];
            }

            return enumValues;
        }
    }
}
