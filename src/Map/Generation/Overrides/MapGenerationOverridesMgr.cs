/*
 * Reads map generation override data from the text-based editor prefs when the system starts on
 * the main thread, and caches it in m_overrides. Each query checks the MAP_GENERATION_OVERRIDES
 * bool pref, usually along with a field of the cached data, and the matching getters read that
 * data directly, so a getter should follow a true result from its Has check. The narration panel
 * queries scan the boss definition library for the first definition whose condition type for the
 * stored event id is not NONE.
 */
using Assets.Code.Boss;
using Assets.Code.Library;
using Assets.Code.Loot;
using Assets.Code.Map.Generation.Biome;
using Assets.Code.Map.Generation.Row;
using Assets.Code.Rendering.Lighting;
using Assets.Code.Run;
using Assets.Code.Source;
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;
using LoadingSequencer.Src;
using RedExternal;
using UnityEngine;
using UnityEngine.Events;

namespace Assets.Code.Map.Generation.Overrides
{
    public class MapGenerationOverridesMgr : Singleton<MapGenerationOverridesMgr>
    {
        /// <summary>
        /// Replaced as a whole by ParseOverrides and read by every query below.
        /// </summary>
        MapGenerationOverrides m_overrides;
        
        [SystemStart]
        [RunInMainThread]
        protected void Initialize()
        {
            ParseOverrides();
        }

        /// <summary>
        /// Calling this again picks up changes to the prefs made since start.
        /// </summary>
        public void ParseOverrides()
        {
            m_overrides =
                TextBasedEditorPrefs.GetComplexType<MapGenerationOverrides>(TextBasedEditorPrefsBaseType
                    .MAP_GENERATION_OVERRIDES_DATA);
        }

        /// <summary>
        /// The three getters below read m_testNode without checks, so they depend on this returning
        /// true.
        /// </summary>
        public bool HasSpecificTileNodeOverride()
        {
            return TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.MAP_GENERATION_OVERRIDES) && m_overrides != null && m_overrides.m_testNode != null;
        }

        public NodeType GetSpecificTileNodeOverrideNodeType()
        {
            return m_overrides.m_testNode.GetNodeType();
        }
        
        public GameObject GetSpecificTileNodePrefab()
        {
            return GameObjectUtils.GetTopParent(m_overrides.m_testNode.gameObject);
        }
        
        public TileNodeBhv GetSpecificTileNode()
        {
            return m_overrides.m_testNode;
        }
        
        /// <summary>
        /// Only row 0 is checked for the simple-row mode, so a SIMPLE_LINEAR override with an empty
        /// node list does not count. Lighting, seed, route, road event and test node overrides are
        /// not included.
        /// </summary>
        public bool HasOverrides()
        {
            return HasMapOverride() || HasBiomeOverride() ||  HasSimpleRowOverride(0) || HasFirstNodeOverride() || HasNodesOverride() ||
                   SkipValleyBiome() || HasNarrationPanelOverride();
        }

        public bool HasNarrationPanelOverride()
        {
            // Like the other queries here, this one requires the MAP_GENERATION_OVERRIDES pref and
            // stored override data.
            return TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.MAP_GENERATION_OVERRIDES) && m_overrides != null && !m_overrides.m_narrationPanelEventId.IsNullOrEmpty();
        }

        /// <summary>
        /// Returns the first boss definition in library order whose condition type for the stored
        /// event id is not NONE, or null when none matches.
        /// </summary>
        public BossDefinition GetNarrationPanelOverrideBossDefinition()
        {
            foreach (var bossDefinition in Library<string, BossDefinition>.Instance.GetLibraryElements())
            {
                if (bossDefinition.GetNarrationPanelOverrideConditionType(m_overrides.m_narrationPanelEventId) != MapOverrideConditionType.NONE)
                {
                    return bossDefinition;
                }
            }

            return null;
        }
        
        /// <summary>
        /// Pairs the matching boss definition's prefab subdirectory id with the stored event id, so
        /// a matching definition must exist.
        /// </summary>
        public NarrationPanelInfo GetNarrationPanelOverrideEventId()
        {
            return new NarrationPanelInfo(GetNarrationPanelOverrideBossDefinition().m_PrefabSubdirectoryId, m_overrides.m_narrationPanelEventId);;
        }

        /// <summary>
        /// Same scan as GetNarrationPanelOverrideBossDefinition, returning the first non-NONE
        /// condition type instead.
        /// </summary>
        public MapOverrideConditionType GetNarrationPanelOverrideMapConditionType()
        {
            foreach (var bossDefinition in Library<string, BossDefinition>.Instance.GetLibraryElements())
            {
                MapOverrideConditionType type =
                    bossDefinition.GetNarrationPanelOverrideConditionType(m_overrides.m_narrationPanelEventId);
                if (type != MapOverrideConditionType.NONE)
                {
                    return type;
                }
            }

            return MapOverrideConditionType.NONE;
        }
        
        /// <summary>
        /// The loop does not stop at a match, so when several definitions match, the biome of the
        /// last one wins. The first-match lookups above stop at the first.
        /// </summary>
        public BiomeType GetNarrationPanelOverrideBiomeType()
        {
            BiomeType returnBiomeType = null;
            
            foreach (var bossDefinition in Library<string, BossDefinition>.Instance.GetLibraryElements())
            {
                MapOverrideConditionType type =
                    bossDefinition.GetNarrationPanelOverrideConditionType(m_overrides.m_narrationPanelEventId);
                if (type != MapOverrideConditionType.NONE)
                {
                    returnBiomeType = bossDefinition.m_SelectBiomeType;
                }
            }

            return returnBiomeType;
        }

        /// <summary>
        /// The null check runs before the event id lookup, so when no definition matches, the
        /// result is false.
        /// </summary>
        public bool IsNarrationPanelOverrideAnOutroEvent()
        {
            BossDefinition definition = GetNarrationPanelOverrideBossDefinition();
            return definition != null && definition.m_OutroNarrationId == GetNarrationPanelOverrideEventId().m_eventId;
        }

        /// <summary>
        /// Null when the pref is off; otherwise the stored road event id as it is.
        /// </summary>
        public string GetRoadEventIdOverride()
        {
            if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.MAP_GENERATION_OVERRIDES))
            {
                return m_overrides.m_testRoadEventId;
            }
            
            return null;
        }
        
        public string GetRouteIdOverride()
        {
            string id = null;
            
            if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.MAP_GENERATION_OVERRIDES))
            {
                id = m_overrides.m_testRouteId;
            }

            return id;
        }
        
        public bool HasLightingOverride()
        {
            return TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.MAP_GENERATION_OVERRIDES) && m_overrides != null && m_overrides.m_testLighting != null;
        }


        public EnvironmentLightingContainer GetLightingOverride()
        {
            return m_overrides.m_testLighting;
        }
        
        /// <summary>
        /// Both the pref and the stored seed generation flag must be set before GetSeedOverride is
        /// used.
        /// </summary>
        public bool HasSeedOverride()
        {
            return TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.MAP_GENERATION_OVERRIDES) && m_overrides.m_seedGeneration;
        }

        public int GetSeedOverride()
        {
            return m_overrides.m_seed;
        }
        
        /// <summary>
        /// Depends only on the two prefs and not on the cached data.
        /// </summary>
        public bool SkipValleyBiome()
        {
            return TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.MAP_GENERATION_OVERRIDES) && TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.MAP_GENERATION_SKIP_VALLEY);
        }
        
        /// <summary>
        /// Grants the stored skip-valley loot to the run's player inventory with the DEBUG loot
        /// reason and the DRIVING source type.
        /// </summary>
        public void ApplySkipValleyLoot()
        {
            RunBhv.Instance.LootManager.AddAndShowLoot(m_overrides.m_skipValleyLoot, RunBhv.Instance.PlayerInventory, LootReason.DEBUG, null, SourceType.DRIVING, null);
        }
        
        public bool HasNodeOverride()
        {
            return HasFirstNodeOverride() || HasNodesOverride();
        }

        public bool HasFirstNodeOverride()
        {
            return TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.MAP_GENERATION_OVERRIDES) && m_overrides.m_overrideType == NodeOverrideType.FIRST_NODE;
        }

        /// <summary>
        /// Counts any listed nodes regardless of override type, so a SIMPLE_LINEAR list also makes
        /// this true.
        /// </summary>
        public bool HasNodesOverride()
        {
            return TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.MAP_GENERATION_OVERRIDES) && m_overrides.m_nodes.Count > 0;
        }

        public NodeType GetFirstNodeOverride()
        {
            return m_overrides.m_nodeOverride.GetSelection();
        }
        
        /// <summary>
        /// The row must fall inside the node list. With three nodes, rows 0 to 2 return true and
        /// row 3 returns false.
        /// </summary>
        public bool HasSimpleRowOverride(int rowIndex = 0)
        {
            return TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.MAP_GENERATION_OVERRIDES) && m_overrides.m_overrideType == NodeOverrideType.SIMPLE_LINEAR && rowIndex < m_overrides.m_nodes.Count;
        }

        /// <summary>
        /// No bounds check; call it after HasSimpleRowOverride returns true for the same row.
        /// </summary>
        public NodeType GetRowNodeOverride(int rowIndex)
        {
            return m_overrides.m_nodes[rowIndex];
        }
        
        public bool HasMapOverride()
        {
            return TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.MAP_GENERATION_OVERRIDES) && m_overrides.m_overrideType == NodeOverrideType.MAP_OVERRIDE;
        }
        
        /// <summary>
        /// Zero when the biome override is inactive.
        /// </summary>
        public int GetNumberOfOverridenBiomes()
        {
            int override_numTerrains = 0;

            if (HasBiomeOverride())
            {
                override_numTerrains = m_overrides.m_biomeGenOverride.GetNumberOfOverridenBiomes();
            }

            return override_numTerrains;
        }
        
        /// <summary>
        /// Null when the biome override is inactive.
        /// </summary>
        public BiomeGenerationData GetOverridenBiome(int index)
        {
            BiomeGenerationData overrideBiome = null;

            if (HasBiomeOverride())
            {
                overrideBiome = m_overrides.m_biomeGenOverride.GetOverriddenBiome(index);
            }

            return overrideBiome;
        }

        public bool HasBiomeOverride()
        {
            return TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.MAP_GENERATION_OVERRIDES) && m_overrides.m_testBiome;
        }

        /// <summary>
        /// The scan reads the stored event id from the cached data, so it runs only after the pref
        /// check passes.
        /// </summary>
        public bool HasConditionOverride()
        {
            return TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.MAP_GENERATION_OVERRIDES) && GetNarrationPanelOverrideMapConditionType() != MapOverrideConditionType.NONE;
        }
        
        public BiomeGenerationOverride GetBiomeGenerationOverride()
        {
            return m_overrides.m_biomeGenOverride;
        }
    }
}
