/*
 * Base class for every run log entry. It defines the serialization, validation and display
 * contract that each entry implements, plus a polymorphic JSON round trip. ToJson adds the runtime
 * type name to the subclass's JSON. FromJson reads that name back, creates the type through its
 * parameterless constructor, applies the saved fields and validates them. It returns null when the
 * type is unknown or validation fails.
 */
using Assets.Code.UI.RunLog;
using Assets.Code.Utils.Serialization;
using UnityEngine;
using System;
using Assets.Code.Data;
using Assets.Code.UI.Tooltips;
using Newtonsoft.Json.Linq;

namespace Assets.Code.Run.RunLogEntry
{
    public abstract class RunLogEntryBase
    {
        public const string COLOR_SUFFIX = "</color>";

        public const string JSON_KEY_TYPE = "type";

        public const string DATA_KEY_BODY_TEXT = "body_text";
        public const string DATA_KEY_ACTOR_CLASS_ID = "actor_class_id";
        public const string DATA_KEY_ACTOR_NAME = "actor_name";

        /// <summary>
        /// Excluded from JSON; each subclass's parameterless constructor restores it.
        /// </summary>
        [DontSerializeToJson]
        public readonly RunLogEntryType m_RunLogEntryType;

        public RunLogEntryBase(RunLogEntryType runLogEntryType)
        {
            m_RunLogEntryType = runLogEntryType;
        }

        public JToken ToJson()
        {
            // Relies on SaveToJson returning a JObject, because the as cast yields null for any
            // other token.
            JObject data = SaveToJson() as JObject;
            // A namespace-qualified name without an assembly, which Type.GetType resolves only in
            // the calling assembly or mscorlib.
            string typeName = GetType().ToString();
            data.Add(JSON_KEY_TYPE, typeName);
            return data;
        }

        public static RunLogEntryBase FromJson(JToken data)
        {
            RunLogEntryBase result = null;

            string typeName = data[JSON_KEY_TYPE].Value<string>();
            Type runLogEntryType = Type.GetType(typeName);
            if (runLogEntryType != null)
            {
                // Needs a public parameterless constructor on the concrete type, which is why
                // every entry class declares one.
                result = (RunLogEntryBase)Activator.CreateInstance(runLogEntryType);
            }

            if (result != null)
            {
                result.LoadFromJson(data);
            }
            else
            {
                Debug.LogError("Runlog: Invalid RunLogEntry type " + typeName + " not loading");
            }

            // Subclass validation logs its own error, and the entry is dropped here by returning
            // null.
            if (result != null && !result.ValidateJson())
            {
                result = null;
            }

            return result;
        }

        public abstract JToken SaveToJson();

        public abstract void LoadFromJson(JToken data);

        public abstract bool ValidateJson();

        /// <summary>
        /// Optional hook; entries that drive a behaviour on a game object override it.
        /// </summary>
        public virtual void Populate(GameObject gameObject)
        {
        }
        
        public abstract void PopulateDataContext(DataContextBhv dataContext);

        public abstract void PopulateTooltipBhv(TooltipUiBhv tooltip);
    }
}
