/*
 * A serializable holder for a chosen BiomeType, defaulting to CITY, that can be made implicitly
 * from a BiomeType and read back from JSON by name.
 */
using Newtonsoft.Json.Linq;
using Assets.Code.Utils.Serialization;
using UnityEngine;

namespace Assets.Code.Map.Generation.Biome
{
    [System.Serializable()]
    public class SelectionBiomeType :
    SelectionCustomEnum<BiomeType>
    {
        public SelectionBiomeType() : base(BiomeType.CITY)
        { }

        public SelectionBiomeType(BiomeType value) : base(value)
        { }

        //scriptable objects can only do implicit casting 
        public static implicit operator SelectionBiomeType(BiomeType enumVal)
        {
            return new SelectionBiomeType(enumVal);
        }


        /// <summary>
        /// Declared with "new", so it hides the base FromJson and calls through the base type still
        /// reach the base version. An unknown name makes Cast return null, which is logged and
        /// replaced by INVALID, so the holder never ends up with a null value.
        /// </summary>
        public static new SelectionBiomeType FromJson(JToken token)
        {
            string selectedName = token[SELECTED_NAME_ID].Value<string>();
            BiomeType value = BiomeType.Cast(selectedName);
            if (value == null)
            {
                Debug.LogError("SelectionBiomeType: Trying to load invalid BiomeType[" + selectedName + "] setting to INVALID");
                value = BiomeType.INVALID;
            }
            return new SelectionBiomeType(value);
        }
    }
}
