/*
 * Writes a Unity Vector3 as a JSON object with "m_x", "m_y" and "m_z" keys and rebuilds it from
 * those keys when reading.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Assets.Code.Utils.Serialization
{
    public class JsonConverterVector3 : JsonConverter
    {
        /// <summary>
        /// Its public fields give the JSON key names. For example, (0, 2, -1) is written as
        /// {"m_x":0.0,"m_y":2.0,"m_z":-1.0}.
        /// </summary>
        private class Vector3Data
        {
            public float m_x = 0.0f;
            public float m_y = 0.0f;
            public float m_z = 0.0f;
            
            public Vector3Data(Vector3 vector)
            {
                m_x = vector.x;
                m_y = vector.y;
                m_z = vector.z;
            }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            JObject.FromObject(new Vector3Data((Vector3) value)).WriteTo(writer);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Null or any other token that is not an object is read as (0, 0, 0) rather than
            // failing.
            JObject jsonObj = JToken.ReadFrom(reader) as JObject;

            if (jsonObj == null)
            {
                return new Vector3();
            }

            return new Vector3(jsonObj["m_x"].Value<float>(),
                jsonObj["m_y"].Value<float>(),
                jsonObj["m_z"].Value<float>());
        }
        
        public override bool CanConvert(Type objectType)
        {
            // Only an exact type match counts, so Vector2 and Vector4 values go to their own
            // converters.
            return typeof(Vector3) == objectType;
        }

        public override bool CanRead => true;
    }
}
