/*
 * ScriptableObject holding developer map-generation settings: a forced node type, a test biome
 * layout, test road event, route, node and lighting, a narration panel event, a fixed seed and
 * loot for skipping the valley. ToJson writes an explicit, named list of fields. FromJson creates
 * a fresh instance and applies the JSON to it field by field. The scene references m_testNode and
 * m_testLighting are not written; their path strings are written instead.
 */
using System;
using System.Collections.Generic;
using Assets.Code.Library;
using Assets.Code.Loot;
using Assets.Code.Map.Generation.Biome;
using Assets.Code.Map.Generation.Node;
using Assets.Code.Map.Generation.Route;
using Assets.Code.Map.RoadEvents;
using Assets.Code.Profile;
using Assets.Code.Rendering.Lighting;
using Assets.Code.Run;
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;
using Assets.Code.Utils.Serialization;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Assets.Code.Map.Generation.Overrides
{
    [Serializable]
    public class MapGenerationOverrides : ScriptableObject, IJsonSerializable
    {
        public NodeOverrideType m_overrideType;
        public SelectionNodeType m_nodeOverride;
        public bool m_testBiome = false;
	    
        /// <summary>
        /// SearchableText ties the string to ids from LibraryRoadEvent; m_testRouteId and
        /// m_skipValleyLoot do the same for their libraries.
        /// </summary>
        [SearchableText(typeof(LibraryRoadEvent))]
        public string m_testRoadEventId;
        
        [SearchableText(typeof(LibraryRoute))]
        public string m_testRouteId;

        [DontSerializeToJson]
        public TileNodeBhv m_testNode = null;
        
        /// <summary>
        /// Private with no SerializeField, so Unity does not save it; it persists only through the
        /// JSON written by ToJson.
        /// </summary>
        private string m_testNodePath;
        
        [DontSerializeToJson]
        public EnvironmentLightingContainer m_testLighting = null;
        
        private string m_testLightingPath;

        public string m_narrationPanelEventId = "";
        
        public bool m_seedGeneration = false;
        public int m_seed = 42;

        public List<SelectionNodeType> m_nodes = new List<SelectionNodeType>();
        public BiomeGenerationOverride m_biomeGenOverride = new BiomeGenerationOverride();

        public bool m_skipValleyFoldout = true;

        [SearchableText(typeof(LibraryLoot))]
        public List<string> m_skipValleyLoot = new List<string>();

        /// <summary>
        /// Instances come from ScriptableObject.CreateInstance, as in FromJson.
        /// </summary>
        private MapGenerationOverrides()
        {
		    
        }

        /// <summary>
        /// The property list is written by hand, so a new field reaches JSON only if it is added
        /// here. A null node path is stored as "", while the lighting path is written unchanged.
        /// </summary>
        public JToken ToJson()
        {
            // A missing node path is written as an empty string.
            m_testNodePath = m_testNodePath ?? "";
            return new JObject(
                new JProperty("m_narrationPanelEventId", JsonSerializationUtils.ToJson(m_narrationPanelEventId)),
                new JProperty("m_overrideType", JsonSerializationUtils.ToJson(m_overrideType)),
                new JProperty("m_nodeOverride", JsonSerializationUtils.ToJson(m_nodeOverride)),
                new JProperty("m_nodes", JsonSerializationUtils.ToJson(m_nodes)),
                new JProperty("m_testBiome", JsonSerializationUtils.ToJson(m_testBiome)),
                new JProperty("m_biomeGenOverride", JsonSerializationUtils.ToJson(m_biomeGenOverride)),
                new JProperty("m_testRoadEventId", JsonSerializationUtils.ToJson(m_testRoadEventId)),
                new JProperty("m_testRouteId", JsonSerializationUtils.ToJson(m_testRouteId)),
                new JProperty("m_testNodePath", JsonSerializationUtils.ToJson(m_testNodePath)),
                new JProperty("m_testLightingPath", JsonSerializationUtils.ToJson(m_testLightingPath)),
                new JProperty("m_seedGeneration", JsonSerializationUtils.ToJson(m_seedGeneration)),
                new JProperty("m_seed", JsonSerializationUtils.ToJson(m_seed)),
                new JProperty("m_skipValleyLoot", JsonSerializationUtils.ToJson(m_skipValleyLoot)),
                new JProperty("m_skipValleyFoldout", JsonSerializationUtils.ToJson(m_skipValleyFoldout))
           );
        }

        public static MapGenerationOverrides FromJson(JToken data)
        {
		 
            // A ScriptableObject has to be created through CreateInstance rather than a
            // constructor before fields can be applied to it.
            MapGenerationOverrides selection = ScriptableObject.CreateInstance<MapGenerationOverrides>();
            JsonSerializationUtils.PerFieldApplyTo(selection, data);
            return selection;
        }
        
    }
}
