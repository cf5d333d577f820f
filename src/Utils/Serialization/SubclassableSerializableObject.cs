/*
 * Lets an object held under this base type be saved and rebuilt as its concrete subclass. It keeps
 * two hidden serialized strings: the subclass's full type name and its JSON. DoSerialize fills
 * both. GetDeserializedObject resolves the type, deserializes the JSON into it, builds a fresh
 * instance when that yields nothing, then hands the result to
 * AdvancedSerializationUtils.Deserialize.
 */
using System;
using UnityEngine;

namespace Assets.Code.Utils.Serialization
{
    /// <summary>
    /// Serializable object for inheritting classes (allows dynamic binding).
    /// i.e. ConcreteClass : SubclassableSerializableObject
    /// SubclassableSerializableObject m_obj = new ConcreteClass();
    /// m_obj.DoSerialize();
    /// AdvancedSerializableField objDeserialized = m_obj.GetDeserializedObject();
    /// note that if you update your ConcreteClass you will need to redo the above
    /// to update the serialized data
    /// </summary>
    [Serializable]
    public class SubclassableSerializableObject : AdvancedSerializableField
    {
        public String GetSubclassName()
        {
            return m_subclassName;
        }

        /// <summary>
        /// Stores FullName only, so GetSubclassType can find the type only where Type.GetType
        /// searches for a name with no assembly.
        /// </summary>
        public void SetSubclassType(Type type)
        {
            m_subclassName = type.FullName;
        }

        public Type GetSubclassType()
        {
            // A missing or unresolvable name falls back to this object's own runtime type.
            if (m_subclassName != null)
            {
                Type subclassType = Type.GetType(m_subclassName);

                if (subclassType != null)
                {
                    return subclassType;
                }
            }

            return GetType();
        }

        public void SetSubclassData(String data)
        {
            m_subclassData = data;
        }

        public String GetSubclassData()
        {
            return m_subclassData;
        }

        public override void DoSerialize()
        {
            m_subclassName = GetSubclassType().FullName;
            // Cleared before serializing this object, so the old data string is not carried inside
            // the new JSON.
            m_subclassData = "";
            m_subclassData = AssetSerializationUtils.ToJson(this);
        }

        public override AdvancedSerializableField GetDeserializedObject(bool keepSerializedData)
        {
            Type subclassType = GetSubclassType();
            SubclassableSerializableObject deserialized = AssetSerializationUtils
                .FromJson(m_subclassData, subclassType) as SubclassableSerializableObject;

            // When the JSON does not yield this base type, a new instance of the subclass is
            // constructed in its place.
            if (deserialized == null)
            {
                deserialized = ReflectionUtils.Construct(subclassType) as SubclassableSerializableObject;
            }

            // Without keepSerializedData, the result keeps only what the JSON gave these two
            // fields.
            if (keepSerializedData)
            {
                deserialized.m_subclassName = m_subclassName;
                deserialized.m_subclassData = m_subclassData;
            }

            AdvancedSerializationUtils.Deserialize(deserialized, keepSerializedData);
            return deserialized;
        }

        [HideInInspector, SerializeField] private String m_subclassName;
        /// <summary>
        /// Starts as an empty JSON object, so a never-serialized instance still has parseable data.
        /// </summary>
        [HideInInspector, SerializeField] private String m_subclassData = "{}";
    }
}
