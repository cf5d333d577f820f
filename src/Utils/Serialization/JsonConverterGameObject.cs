/*
 * Reads a GameObject reference from a JSON object that holds an asset path and a guid. The asset
 * is loaded through AddressableUtils, using its path relative to the Resources folder. WriteJson
 * only logs an error and writes nothing.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Assets.Code.Utils.Serialization
{
    public class JsonConverterGameObject : JsonConverter
    {
        private class GameObjectData
        {
            public string m_path = null;
            public string m_guid = null;

            public GameObjectData(string path, string guid)
            {
                this.m_path = path;
                this.m_guid = guid;
            }
            
            /// <summary>
            /// Takes the values under the "m_path" and "m_guid" keys of the object being read.
            /// </summary>
            public GameObjectData(JObject jsonObj)
            {
                this.m_path = jsonObj["m_path"].Value<string>();
                this.m_guid = jsonObj["m_guid"].Value<string>();
            }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            Debug.LogError("Can't write GameObject to json from within game");
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // A token that is not a JSON object, such as null, gives a null reference.
            JObject jsonObj = JToken.ReadFrom(reader) as JObject;

            if (jsonObj == null)
            {
                return null;
            }
            
            GameObjectData goData = new GameObjectData(jsonObj);

            // An empty guid means no reference, so nothing is loaded. A guid that is not empty is
            // only used for this check.
            if (goData.m_guid == "")
            {
                return null;
            }

            // need to find via asset path instead of guid
            GameObject target = AddressableUtils.LoadAsset<GameObject>(AssetSerializationUtils.GetResourcesPathFromAssetPath(goData.m_path));
            // A failed load is logged, and null is returned so that reading the rest of the JSON
            // goes on.
            if (target == null)
            {
                Debug.LogError("Couldn't find GameObject at : " + goData.m_path);
            }

            return target;
        }

        public override bool CanRead => true;

        public override bool CanConvert(Type objectType)
        {
            // IsAssignableFrom also accepts types derived from GameObject.
            return typeof(GameObject).IsAssignableFrom(objectType);
        }
    }
}
