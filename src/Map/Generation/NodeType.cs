/*
 * Declares the fixed set of map node types as static instances of a custom enum, each carrying
 * flags and localization keys read by map generation and UI. When hasUi is true, the constructor
 * also builds a resource id and a minimap tooltip key from the name. The static fields are
 * initialized in textual order. Other code sizes lists by SIZE.EnumValue and indexes them by each
 * type's EnumValue.
 */
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;
using UnityEngine;

namespace Assets.Code.Map.Generation 
{
    public class NodeType : CustomEnum<NodeType>
    {
        public readonly bool m_spawnedByGeneration = false;
        public readonly bool m_spawnPreview = false;
        public readonly NodeExitBarkType m_nodeExitBarkType;
        public readonly bool m_hasUi = false;
        /// <summary>
        /// Private; callers read it through GetNameOrOverride, so a null or empty value falls back
        /// to the real name.
        /// </summary>
        private readonly string m_nameOverride = null;
        /// <summary>
        /// Road indicator localization keys; types without an indicator pass an empty string.
        /// </summary>
        public readonly string m_roadIndicatorNameKey = null;
        public readonly string m_roadIndicatorDescKey = null;
        public readonly bool m_updateActiveShapeOnNodeExecution = false;
        /// <summary>
        /// Always equal to hasUi, so it is false only for DUMMY and SIZE.
        /// </summary>
        public readonly bool m_hasNodeTypeResource = false;
        /// <summary>
        /// Null when m_hasNodeTypeResource is false; otherwise it is the type's own name, not its
        /// override, in lower underscore form.
        /// </summary>
        public readonly string m_nodeTypeResourceId = null;
        public readonly string m_minimapIconTooltipLocKey = null;
        
        
        /// <summary>
        /// SIZE passes a null name. Because its hasUi is false, neither the resource id nor the
        /// tooltip key is built from that name.
        /// </summary>
        private NodeType(string name, bool spawnedByGeneration, bool spawnPreview, 
            NodeExitBarkType nodeExitBarkType, bool hasUi, string nameOverride, string roadIndicatorNameKey, 
            string roadIndicatorDescKey, bool updateActiveShapeOnNodeExecution) : base(name)
        {
            m_spawnedByGeneration = spawnedByGeneration;
            m_spawnPreview = spawnPreview;
            m_nodeExitBarkType = nodeExitBarkType;
            m_hasUi = hasUi;
            m_nameOverride = nameOverride;
            m_roadIndicatorNameKey = roadIndicatorNameKey;
            m_roadIndicatorDescKey = roadIndicatorDescKey;
            m_updateActiveShapeOnNodeExecution = updateActiveShapeOnNodeExecution;
            m_hasNodeTypeResource = hasUi;
            if (m_hasNodeTypeResource)
            {
                m_nodeTypeResourceId = StringUtils.ToLowerUnderscore(name);
            }

            if (m_hasUi)
            {
                // Built from the override when there is one, so STORY_CULTIST_MOUNTAIN_01 and _02
                // get the same tooltip key as STORY_CULTIST.
                m_minimapIconTooltipLocKey = "minimap_tooltip_" + StringUtils.ToLowerUnderscore(GetNameOrOverride());
            }
        }

        /// <summary>
        /// Only the two mountain cultist types set an override; every other type returns GetName.
        /// </summary>
        public string GetNameOrOverride()
        {
            if (!string.IsNullOrEmpty(m_nameOverride))
            {
                return m_nameOverride;
            }

            return GetName();
        }

        #region Nodes
        /// <summary>
        /// The last positional argument of each declaration is updateActiveShapeOnNodeExecution;
        /// GATE is the only type that passes false.
        /// </summary>
        [StaticInitializer]
        public static readonly NodeType CACHE = new NodeType(name: "Cache", spawnedByGeneration: true, spawnPreview: true, 
            nodeExitBarkType: NodeExitBarkType.Basic, hasUi: true, nameOverride: null,
            roadIndicatorNameKey: "road_indicator_cache_title", roadIndicatorDescKey: "road_indicator_cache_desc", true);
        /// <summary>
        /// Not spawned by generation, and has empty road indicator keys. It has no slot assigned in
        /// NodeBankLimitsBiome, so its limits read as RangeI.ZERO.
        /// </summary>
        public static readonly NodeType GATE = new NodeType(name: "Gate", spawnedByGeneration: false, spawnPreview: true,
            nodeExitBarkType: NodeExitBarkType.Basic, hasUi: true, nameOverride: null,
            roadIndicatorNameKey: "", roadIndicatorDescKey: "", false);
        public static readonly NodeType HOSPITAL = new NodeType(name: "Hospital", spawnedByGeneration: true, spawnPreview: true, 
            nodeExitBarkType: NodeExitBarkType.Basic, hasUi: true, nameOverride: null,
            roadIndicatorNameKey: "road_indicator_hospital_title", roadIndicatorDescKey: "road_indicator_hospital_desc", true);
        /// <summary>
        /// Has its own range field in NodeBankLimitsBiome, although spawnedByGeneration is false
        /// and its exit bark type is None.
        /// </summary>
        public static readonly NodeType INN = new NodeType(name: "Inn", spawnedByGeneration: false, spawnPreview: true, 
            nodeExitBarkType: NodeExitBarkType.None, hasUi: true, nameOverride: null,
            roadIndicatorNameKey: "", roadIndicatorDescKey: "", true);
        public static readonly NodeType STORE = new NodeType(name: "Store", spawnedByGeneration: true, spawnPreview: true, 
            nodeExitBarkType: NodeExitBarkType.Basic, hasUi: true, nameOverride: null,
            roadIndicatorNameKey: "road_indicator_store_title", roadIndicatorDescKey: "road_indicator_store_desc", true);
        /// <summary>
        /// CACHE, HOSPITAL, STORE and WATCH_TOWER are all generated, use the Basic exit bark and
        /// have a title and desc road indicator key pair.
        /// </summary>
        public static readonly NodeType WATCH_TOWER = new NodeType(name: "WatchTower", spawnedByGeneration: true, spawnPreview: true, 
            nodeExitBarkType: NodeExitBarkType.Basic, hasUi: true, nameOverride: null, 
            roadIndicatorNameKey: "road_indicator_watch_tower_title", roadIndicatorDescKey: "road_indicator_watch_tower_desc", true);

        /// <summary>
        /// Must stay above the two mountain variants. Their initializers call
        /// STORY_CULTIST.GetName(), and static fields initialize in textual order, so that call
        /// needs this field already set.
        /// </summary>
        public static readonly NodeType STORY_CULTIST = new NodeType(name: "StoryCultist", spawnedByGeneration: true, spawnPreview: true,
            nodeExitBarkType: NodeExitBarkType.SuccessFailure, hasUi: true, nameOverride: null, 
            roadIndicatorNameKey: "road_indicator_cultist_territory_title", roadIndicatorDescKey: "road_indicator_cultist_territory_desc", true);
        /// <summary>
        /// Takes STORY_CULTIST's name for display and tooltip, and shares its road indicator keys
        /// and count range in NodeBankLimitsBiome. Its resource id still comes from its own name.
        /// </summary>
        public static readonly NodeType STORY_CULTIST_MOUNTAIN_01 = new NodeType(name: "StoryCultistMountain01", spawnedByGeneration: false, spawnPreview: true,
            nodeExitBarkType: NodeExitBarkType.SuccessFailure, hasUi: true, nameOverride: STORY_CULTIST.GetName(), 
            roadIndicatorNameKey: "road_indicator_cultist_territory_title", roadIndicatorDescKey: "road_indicator_cultist_territory_desc", true);
        public static readonly NodeType STORY_CULTIST_MOUNTAIN_02 = new NodeType(name: "StoryCultistMountain02", spawnedByGeneration: false, spawnPreview: true,
            nodeExitBarkType: NodeExitBarkType.SuccessFailure, hasUi: true, nameOverride: STORY_CULTIST.GetName(), 
            roadIndicatorNameKey: "road_indicator_cultist_territory_title", roadIndicatorDescKey: "road_indicator_cultist_territory_desc", true);
        /// <summary>
        /// Exit barks differ among the stories: ASSIST and COSMIC use Basic, RESIST and the cultist
        /// types use SuccessFailure, and STORY_HERO uses HeroSpecificMaybeSuccessFailure.
        /// </summary>
        public static readonly NodeType STORY_ASSIST = new NodeType(name: "StoryAssist", spawnedByGeneration: true, spawnPreview: true, 
            nodeExitBarkType: NodeExitBarkType.Basic, hasUi: true, nameOverride: null,
            roadIndicatorNameKey: "road_indicator_story_assist_title", roadIndicatorDescKey: "road_indicator_story_assist_desc", true);
        public static readonly NodeType STORY_RESIST = new NodeType(name: "StoryResist", spawnedByGeneration: true, spawnPreview: true, 
            nodeExitBarkType: NodeExitBarkType.SuccessFailure, hasUi: true, nameOverride: null,
            roadIndicatorNameKey: "road_indicator_story_resist_title", roadIndicatorDescKey: "road_indicator_story_resist_desc", true);
        public static readonly NodeType STORY_COSMIC = new NodeType(name: "StoryCosmic", spawnedByGeneration: true, spawnPreview: true, 
            nodeExitBarkType: NodeExitBarkType.Basic, hasUi: true, nameOverride: null,
            roadIndicatorNameKey: "road_indicator_story_cosmic_title", roadIndicatorDescKey: "road_indicator_story_cosmic_desc", true);
        public static readonly NodeType STORY_HERO = new NodeType(name: "StoryHero", spawnedByGeneration: true, spawnPreview: true,
            nodeExitBarkType: NodeExitBarkType.HeroSpecificMaybeSuccessFailure, hasUi: true, nameOverride: null,
            roadIndicatorNameKey: "road_indicator_hero_story_title", roadIndicatorDescKey: "road_indicator_hero_story_desc", true);
        /// <summary>
        /// Not spawned by generation, yet it has road indicator keys and its own range field in
        /// NodeBankLimitsBiome.
        /// </summary>
        public static readonly NodeType STORY_HERO_REPLACEMENT = new NodeType(name: "StoryHeroReplacement", spawnedByGeneration: false, spawnPreview: true,
            nodeExitBarkType: NodeExitBarkType.Basic, hasUi: true, nameOverride: null, 
            roadIndicatorNameKey: "road_indicator_story_hero_replacement_title", roadIndicatorDescKey: "road_indicator_story_hero_replacement_desc", true);

        /// <summary>
        /// DUNGEON, GUARDIAN, CREATURE_DEN and OASIS are all generated, and their range fields in
        /// NodeBankLimitsBiome default to (0,0).
        /// </summary>
        public static readonly NodeType DUNGEON         = new NodeType(name: "Dungeon",         spawnedByGeneration: true, spawnPreview: true, 
            nodeExitBarkType: NodeExitBarkType.SuccessFailure, hasUi: true, nameOverride: null,
            roadIndicatorNameKey: "road_indicator_dungeon_title", roadIndicatorDescKey: "road_indicator_dungeon_desc", true);
        public static readonly NodeType GUARDIAN        = new NodeType(name: "Guardian",        spawnedByGeneration: true, spawnPreview: true, 
            nodeExitBarkType: NodeExitBarkType.SuccessFailure, hasUi: true, nameOverride: null,
            roadIndicatorNameKey: "road_indicator_guardian_title", roadIndicatorDescKey: "road_indicator_guardian_desc", true);
        public static readonly NodeType CREATURE_DEN    = new NodeType(name: "CreatureDen",     spawnedByGeneration: true, spawnPreview: true, 
            nodeExitBarkType: NodeExitBarkType.SuccessFailure, hasUi: true, nameOverride: null,
            roadIndicatorNameKey: "road_indicator_creature_den_title", roadIndicatorDescKey: "road_indicator_creature_den_desc", true);
        /// <summary>
        /// The only one of these four with the Basic exit bark; the other three use SuccessFailure.
        /// </summary>
        public static readonly NodeType OASIS           = new NodeType(name: "Oasis",           spawnedByGeneration: true, spawnPreview: true, 
            nodeExitBarkType: NodeExitBarkType.Basic, hasUi: true, nameOverride: null,
            roadIndicatorNameKey: "road_indicator_oasis_title", roadIndicatorDescKey: "road_indicator_oasis_desc", true);

        /// <summary>
        /// HERO_SELECT through UNKNOWN are never spawned by generation and all have empty road
        /// indicator keys. BRIDGE is the only one of them that sets spawnPreview and uses the Basic
        /// exit bark; the rest use None.
        /// </summary>
        public static readonly NodeType HERO_SELECT = new NodeType(name: "HeroSelect", spawnedByGeneration: false, spawnPreview: false,
            nodeExitBarkType: NodeExitBarkType.None, hasUi: true, nameOverride: null,
            roadIndicatorNameKey: "", roadIndicatorDescKey: "", true);
        public static readonly NodeType ALTAR_OF_HOPE = new NodeType(name: "AltarOfHope", spawnedByGeneration: false, spawnPreview: false,
            nodeExitBarkType: NodeExitBarkType.None, hasUi: true, nameOverride: null,
            roadIndicatorNameKey: "", roadIndicatorDescKey: "", true);
        public static readonly NodeType BRIDGE = new NodeType(name: "Bridge", spawnedByGeneration: false, spawnPreview: true,
            nodeExitBarkType: NodeExitBarkType.Basic, hasUi: true, nameOverride: null,
            roadIndicatorNameKey: "", roadIndicatorDescKey: "", true);
        public static readonly NodeType GAME_RESULTS = new NodeType(name: "GameResults", spawnedByGeneration: false, spawnPreview: false,
            nodeExitBarkType: NodeExitBarkType.None, hasUi: true, nameOverride: null,
            roadIndicatorNameKey: "", roadIndicatorDescKey: "", true);
        public static readonly NodeType BOSS_SELECT = new NodeType(name: "BossSelect", spawnedByGeneration: false, spawnPreview: false,
            nodeExitBarkType: NodeExitBarkType.None, hasUi: true, nameOverride: null,
            roadIndicatorNameKey: "", roadIndicatorDescKey: "", true);
        public static readonly NodeType LANDMARK = new NodeType(name: "Landmark", spawnedByGeneration: false, spawnPreview: false,
            nodeExitBarkType: NodeExitBarkType.None, hasUi: true, nameOverride: null,
            roadIndicatorNameKey: "", roadIndicatorDescKey: "", true);
        public static readonly NodeType CATHEDRAL = new NodeType(name: "Cathedral", spawnedByGeneration: false, spawnPreview: false,
            nodeExitBarkType: NodeExitBarkType.None, hasUi: true, nameOverride: null,
            roadIndicatorNameKey: "", roadIndicatorDescKey: "", true);
        /// <summary>
        /// The only type besides SIZE with hasUi false, so it gets neither a resource id nor a
        /// tooltip key.
        /// </summary>
        public static readonly NodeType DUMMY = new NodeType(name: "Dummy", spawnedByGeneration: false, spawnPreview: false,
            nodeExitBarkType: NodeExitBarkType.None, hasUi: false, nameOverride: null,
            roadIndicatorNameKey: "", roadIndicatorDescKey: "", true);
        public static readonly NodeType MOUNTAIN = new NodeType(name: "Mountain", spawnedByGeneration: false, spawnPreview: false,
            nodeExitBarkType: NodeExitBarkType.None, hasUi: true, nameOverride: null,
            roadIndicatorNameKey: "", roadIndicatorDescKey: "", true);
        public static readonly NodeType LANDMARK_TREES_DENSE = new NodeType(name: "LandmarkTreesDense", spawnedByGeneration: false, spawnPreview: false,
            nodeExitBarkType: NodeExitBarkType.None, hasUi: true, nameOverride: null,
            roadIndicatorNameKey: "", roadIndicatorDescKey: "", true);
        public static readonly NodeType LANDMARK_TREES_SPARSE = new NodeType(name: "LandmarkTreesSparse", spawnedByGeneration: false, spawnPreview: false,
            nodeExitBarkType: NodeExitBarkType.None, hasUi: true, nameOverride: null,
            roadIndicatorNameKey: "", roadIndicatorDescKey: "", true);

        public static readonly NodeType LANDMARK_INKFIRE_FIELD = new NodeType(name: "LandmarkInkfireField", spawnedByGeneration: false, spawnPreview: false,
            nodeExitBarkType: NodeExitBarkType.None, hasUi: true, nameOverride: null, 
            roadIndicatorNameKey: "", roadIndicatorDescKey: "", true);

        public static readonly NodeType UNKNOWN = new NodeType(name: "Unknown", spawnedByGeneration: false, spawnPreview: false, 
            nodeExitBarkType: NodeExitBarkType.None, hasUi: true, nameOverride: null,
            roadIndicatorNameKey: "", roadIndicatorDescKey: "", true);
        /// <summary>
        /// GAUNT_CHIRURGEON and WARLORD are generated types with their own (0,0)-default range
        /// fields in NodeBankLimitsBiome.
        /// </summary>
        public static readonly NodeType GAUNT_CHIRURGEON = new NodeType(name: "GauntChirurgeon", spawnedByGeneration: true, spawnPreview: true, 
            nodeExitBarkType: NodeExitBarkType.SuccessFailure, hasUi: true, nameOverride: null,
            roadIndicatorNameKey: "road_indicator_gaunt_chirurgeon_title", roadIndicatorDescKey: "road_indicator_gaunt_chirurgeon_desc", true);
        public static readonly NodeType WARLORD = new NodeType(name: "Warlord", spawnedByGeneration: true, spawnPreview: true, 
            nodeExitBarkType: NodeExitBarkType.SuccessFailure, hasUi: true, nameOverride: null,
            roadIndicatorNameKey: "road_indicator_warlord_title", roadIndicatorDescKey: "road_indicator_warlord_desc", true);

        //DO NOT ADD AFTER THIS LINE
        public static readonly NodeType SIZE = new NodeType(name: null, spawnedByGeneration: false, spawnPreview: false, 
            nodeExitBarkType: NodeExitBarkType.None, hasUi: false, nameOverride: null, 
            roadIndicatorNameKey:"", roadIndicatorDescKey: "", true);

        #endregion
    }
}
