/*
 * Converts objects to and from compact JSON with one shared set of Unity-aware converters and a
 * shared contract resolver. It also turns file paths into paths relative to a folder named
 * "Resources". ToJson and both FromJson overloads build new settings on each call but reuse the
 * same static converter list and resolver, so JSON written here reads back under the same rules.
 * The GameObject converter uses the path helper, which walks up the folder chain, to find assets.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Assets.Code.Utils.Serialization
{
    public static class AssetSerializationUtils
    {
        public static readonly string UNITY_RESOURCES_FOLDER_NAME = "Resources";
        
        /// <summary>
        /// This list is shared by every call. The GameObject and Transform converters do not claim
        /// the same type, because a Transform is not a GameObject.
        /// </summary>
        public static readonly List<JsonConverter> JSON_CONVERTERS = new List<JsonConverter>()
        {
            new JsonConverterGameObject(),
            new JsonConverterVector2(),
            new JsonConverterVector3(),
            new JsonConverterVector4(),
            new JsonConverterTransform(),
        };

        public static readonly UnityContractResolver JSON_CONTRACT_RESOLVER = new UnityContractResolver();

        /// <summary>
        /// Returns true when any folder above the file is named exactly "Resources", with case
        /// counting. The loop stops at that folder or at the root.
        /// </summary>
        public static bool ContainsResourceFolder(string assetPath)
        {
            DirectoryInfo curDir = new FileInfo(assetPath).Directory;

            while (curDir.Parent != null && curDir.Name != UNITY_RESOURCES_FOLDER_NAME)
            {
                curDir = curDir.Parent;
            }

            return curDir.Name == UNITY_RESOURCES_FOLDER_NAME;
        }

        /// <summary>
        /// Each folder name between the file and the Resources folder is put in front of the file
        /// name. For example, "Assets/Art/Resources/Units/Tank.prefab" gives "Units/Tank.prefab",
        /// and the extension is kept. If there is no Resources folder, every folder below the root
        /// is included.
        /// </summary>
        public static string GetResourcesPathFromAssetPath(string assetPath)
        {
            DirectoryInfo curDir = new FileInfo(assetPath).Directory;
            string subFoldersStr = Path.GetFileName(assetPath);

            while (curDir.Parent != null && curDir.Name != UNITY_RESOURCES_FOLDER_NAME)
            {
                subFoldersStr = $"{curDir.Name}/{subFoldersStr}";
                curDir = curDir.Parent;
            }

            return subFoldersStr;
        }

        public static string ToJson(object target)
        {
            // Formatting.None writes the JSON without indentation or line breaks.
            return JsonConvert.SerializeObject(target, new JsonSerializerSettings
            {
                Formatting = Formatting.None,
                Converters = JSON_CONVERTERS,
                ContractResolver = JSON_CONTRACT_RESOLVER,
            });
        }

        public static T FromJson<T>(string jsonString)
        {
            return JsonConvert.DeserializeObject<T>(jsonString, new JsonSerializerSettings
            {
                Converters = JSON_CONVERTERS,
                ContractResolver = JSON_CONTRACT_RESOLVER,
            });
        }

        public static object FromJson(string jsonString, Type objectType)
        {
            return JsonConvert.DeserializeObject(jsonString, objectType, new JsonSerializerSettings
            {
                Converters = JSON_CONVERTERS,
                ContractResolver = JSON_CONTRACT_RESOLVER,
            });
        }
    }
}
