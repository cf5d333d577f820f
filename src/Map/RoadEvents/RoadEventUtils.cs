/*
 * Builds the addressable path of a road event prefab from a folder prefix, the road events folder,
 * the id and the prefab extension.
 */
using Assets.Code.Map.Generation.Biome;
using Assets.Code.Map.RoadEvents;
using System.Linq;
using System.Text;

namespace Assets.Code.Map.RoadEvents
{
    public static class RoadEventUtils
    {
        public const string SHARED_FOLDER_NAME = "Common";
        public const string BASE_ROADEVENT_FOLDER = "/Map/RoadEvents/";
        public const string ASSET_EXTENSION = ".prefab";
        /// <summary>
        /// Shared events use the common folder and ignore biomeType. Example: a shared event with
        /// id X gives Common/Map/RoadEvents/X.prefab.
        /// </summary>
        public static string GetPrefabAddressablePath(BiomeType biomeType, bool isShared, string roadEventId)
        {
            StringBuilder pathStr = new StringBuilder();
            if (isShared)
            {
                pathStr.Append(SHARED_FOLDER_NAME);
            }
            else
            {
                pathStr.Append(biomeType.GetName());
            }
            pathStr.Append(BASE_ROADEVENT_FOLDER);

            pathStr.Append(roadEventId);
            pathStr.Append(ASSET_EXTENSION);
            return pathStr.ToString();
        }

    }
}
