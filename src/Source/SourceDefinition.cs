/*
 * Pairs a library definition with the source type and source id it came from, so one definition
 * can be tracked per origin. Two instances are equal only when source type, source id and
 * definition all match. ToJson writes the per-field values and stores the definition only by its
 * library key. FromJson first resolves that key through the singleton library, then applies the
 * per-field values such as the source. SetSource always takes the new values, but first logs an
 * error when a non-replaceable source would have its id or type changed.
 */
using System;
using Assets.Code.Library;
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;
using Assets.Code.Utils.Interfaces;
using Assets.Code.Utils.Serialization;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Assets.Code.Source
{
    public class SourceDefinition<DefinitionType> : ISourceSetable, IContentContainer<DefinitionType>, IEquatable<SourceDefinition<DefinitionType>>, IJsonSerializable  where DefinitionType : IEquatable<DefinitionType>, ILibraryElement<string>
    {
        private const string JSON_KEY_DEFINITION_ID = "definition_id";

        private SourceType m_SourceType;
        private string m_SourceId;

        /// <summary>
        /// Kept out of per-field JSON. ToJson writes its key under JSON_KEY_DEFINITION_ID instead,
        /// and FromJson looks the element up again from that key.
        /// </summary>
        [DontSerializeToJson] private DefinitionType m_Definition;

        public SourceDefinition()
        {
        }

        public SourceDefinition(DefinitionType definition)
            : this()
        {
            m_Definition = definition;
        }
        
        public SourceDefinition(DefinitionType definition, SourceType sourceType, string sourceId)
            : this(definition)
        {
            m_SourceType = sourceType;
            m_SourceId = sourceId;
        }

        public DefinitionType GetContent()
        {
            return Definition;
        }

        public bool Equals(SourceDefinition<DefinitionType> sourceDefinition)
        {
            bool result = true;
            result &= SourceType == sourceDefinition.SourceType;
            result &= SourceId == sourceDefinition.SourceId;
            result &= Definition.Equals(sourceDefinition.Definition);
            return result;
        }
        
        public JToken ToJson()
        {
            JObject json = JsonSerializationUtils.PerFieldToJson(this) as JObject;
            json.Add(JSON_KEY_DEFINITION_ID, m_Definition.GetKey());
            return json;
        }

        public static SourceDefinition<DefinitionType> FromJson(JToken data)
        {
            string definitionKey = data[JSON_KEY_DEFINITION_ID].ToString();
            // The definition must be resolved before construction because no setter exists for it.
            // PerFieldApplyTo then fills in source type and id from the same data.
            SourceDefinition<DefinitionType> sourceDefinition = new SourceDefinition<DefinitionType>(SingletonMonoBehaviour<Library<string, DefinitionType>>.Instance.GetLibraryElement(definitionKey));

            JsonSerializationUtils.PerFieldApplyTo(sourceDefinition, data);
            return sourceDefinition;
        }

        public void SetSource(SourceType sourceType, string sourceId)
        {
            // There are three cases. If the type is the same, only an id change on a
            // non-replaceable type is logged. If both types are non-null and differ, the change is
            // logged when the current type is non-replaceable. If either type is null, as on a
            // first assignment, nothing is logged.
            if (m_SourceType == sourceType)
            {
                if (!m_SourceType.m_IsSourceDefinitionReplacable &&
                    m_SourceId != sourceId)
                {
                    Debug.LogErrorFormat("SourceDefinition: [{0}] of Type [{1}] is getting its source id changed from [{2}] to [{3}]",
                        Definition.GetKey(), m_SourceType.GetName(), m_SourceId, sourceId);
                }
            }
            else if (m_SourceType != null && sourceType != null)
            {
                if (!m_SourceType.m_IsSourceDefinitionReplacable)
                {
                    Debug.LogErrorFormat(
                        "SourceDefinition: [{0}] of Type [{1}] is getting its type changed to [{2}]]",
                        Definition.GetKey(), m_SourceType.GetName(), sourceType.GetName());
                }
            }

            // The assignment happens whatever was logged above, so the errors are reports only and
            // never block the change.
            m_SourceType = sourceType;
            m_SourceId = sourceId;
        }

        public SourceType SourceType
        {
            get { return m_SourceType; }
        }

        public string SourceId
        {
            get { return m_SourceId; }
        }

        public DefinitionType Definition
        {
            get { return m_Definition; }
        }
    }
}
