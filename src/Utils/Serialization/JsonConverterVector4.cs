/*
 * Writes a Unity Vector4 as a JSON object with "m_x", "m_y", "m_z" and "m_w" keys and reads the
 * four components back from those keys in the same order.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Assets.Code.Utils.Serialization
{
    public class JsonConverterVector4 : JsonConverter
    {
        /// <summary>
        /// Holds the four components so that JObject.FromObject writes them under the field names.
        /// For example, (1, 0, 0, 1) becomes {"m_x":1.0,"m_y":0.0,"m_z":0.0,"m_w":1.0}.
        /// </summary>
        private class Vector4Data
        {
            public float m_x = 0.0f;
            public float m_y = 0.0f;
            public float m_z = 0.0f;
            public float m_w = 0.0f;
            
            public Vector4Data(Vector4 vector)
            {
                m_x = vector.x;
                m_y = vector.y;
                m_z = vector.z;
                m_w = vector.w;
            }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            JObject.FromObject(new Vector4Data((Vector4) value)).WriteTo(writer);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // A JSON null or any other token that is not an object is read as the zero vector.
            JObject jsonObj = JToken.ReadFrom(reader) as JObject;

            if (jsonObj == null)
            {
                return new Vector4();
            }

            return new Vector4(jsonObj["m_x"].Value<float>(),
                               jsonObj["m_y"].Value<float>(),
                               jsonObj["m_z"].Value<float>(),
                               jsonObj["m_w"].Value<float>());
        }
        
        public override bool CanConvert(Type objectType)
        {
            // Only exact equality is checked, so only Vector4 itself goes through this converter.
            return typeof(Vector4) == objectType;
        }

        public override bool CanRead => true;
    }
}
