/*
 * Writes a Unity Vector2 as a JSON object with "m_x" and "m_y" keys and reads it back from those
 * same keys.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Assets.Code.Utils.Serialization
{
    public class JsonConverterVector2 : JsonConverter
    {
        /// <summary>
        /// Serialized with JObject.FromObject, where the public field names become the JSON keys.
        /// For example, (1.5, -2) becomes {"m_x":1.5,"m_y":-2.0}.
        /// </summary>
        private class Vector2Data
        {
            public float m_x = 0.0f;
            public float m_y = 0.0f;
            
            public Vector2Data(Vector2 vector)
            {
                m_x = vector.x;
                m_y = vector.y;
            }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            JObject.FromObject(new Vector2Data((Vector2) value)).WriteTo(writer);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Any token that is not an object, such as null, is read as the zero vector.
            JObject jsonObj = JToken.ReadFrom(reader) as JObject;

            if (jsonObj == null)
            {
                return new Vector2();
            }

            return new Vector2(jsonObj["m_x"].Value<float>(),
                               jsonObj["m_y"].Value<float>());
        }

        public override bool CanRead => true;
        
        public override bool CanConvert(Type objectType)
        {
            // Only exact type equality is checked, so only Vector2 itself is handled.
            return typeof(Vector2) == objectType;
        }
    }
}
