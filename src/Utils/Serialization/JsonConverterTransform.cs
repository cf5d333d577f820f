/*
 * Handles Transform references by reusing the GameObject converter. Reading loads the referenced
 * GameObject and returns its transform. Writing passes the Transform's GameObject, or null, to the
 * base WriteJson, which only logs an error.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

namespace Assets.Code.Utils.Serialization
{
    public class JsonConverterTransform : JsonConverterGameObject
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            Transform target = value as Transform;

            GameObject targetGO = null;
            
            if (target != null)
            {
                targetGO = target.gameObject;
            }
            
            base.WriteJson(writer, targetGO, serializer);
        }
        
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Passes typeof(GameObject) so the base class reads the stored asset reference. If
            // nothing is loaded, the result is null.
            GameObject target = base.ReadJson(reader, typeof(GameObject), existingValue, serializer) as GameObject;

            if (target != null)
            {
                return target.transform;
            }

            return null;
        }

        public override bool CanRead => true;
        
        /// <summary>
        /// Replaces the base check, so this converter claims Transform and its subclasses but not
        /// GameObject.
        /// </summary>
        public override bool CanConvert(Type objectType)
        {
            return typeof(Transform).IsAssignableFrom(objectType);
        }
    }
}
