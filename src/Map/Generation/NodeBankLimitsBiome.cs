/*
 * Holds a biome's count ranges for each generated node type, and a weighted list of filler node
 * types. GetRange builds a lookup on first use that maps each NodeType.EnumValue to one of the
 * range fields. Roll, GetLowerBound and GetUpperBound all read through that lookup.
 * GetFillerRandomizer turns the filler list into a weighted die scaled by run stats, and IsFiller
 * reports whether a type appears in that list.
 */
using System.Collections.Generic;
using Assets.Code.Game;
using Assets.Code.Math;
using Assets.Code.Math.Randomizer;
using Assets.Code.Run;
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;
using UnityEngine;
using UnityEngine.Serialization;

namespace Assets.Code.Map.Generation
{
    [System.Serializable]
    public class NodeBankLimitsBiome
    {
        [Header("If these are considered fillers at the game level, their values won't matter :")]
        [SerializeField, RangeBounds(0, 1000)] private RangeI m_inns = new RangeI(0,0);
        [SerializeField, RangeBounds(0, 1000)] private RangeI m_watchtowers = new RangeI(1, 3);
        [SerializeField, RangeBounds(0, 1000)] private RangeI m_stores = new RangeI(1,3);
        [SerializeField, RangeBounds(0, 1000)] private RangeI m_heroStories = new RangeI(1,3);
        [SerializeField, RangeBounds(0, 1000)] private RangeI m_hospitals = new RangeI(1, 3);
        [SerializeField, RangeBounds(0, 1000)] private RangeI m_caches = new RangeI(1,3);
        [SerializeField, RangeBounds(0, 1000)] private RangeI m_guardians = new RangeI(0, 0);
        [SerializeField, RangeBounds(0, 1000)] private RangeI m_oasis = new RangeI(0, 0);
        [SerializeField, RangeBounds(0, 1000)] private RangeI m_creatureDen = new RangeI(0, 0);
        [SerializeField, RangeBounds(0, 1000)] private RangeI m_gauntChirurgeon = new RangeI(0, 0);
        [SerializeField, RangeBounds(0, 1000)] private RangeI m_warlord = new RangeI(0, 0);
        /// <summary>
        /// Unity loads data stored under the name m_cultistTerritories into this field.
        /// </summary>
        [FormerlySerializedAs("m_cultistTerritories")]
        [SerializeField, RangeBounds(0, 1000)] private RangeI m_storiesCultist = new RangeI(1,3);
        [SerializeField, RangeBounds(0, 1000)] private RangeI m_storiesAssist = new RangeI(1,3);
        [SerializeField, RangeBounds(0, 1000)] private RangeI m_storiesResist = new RangeI(1,3);
        [SerializeField, RangeBounds(0, 1000)] private RangeI m_storiesCosmic = new RangeI(1,3);
        [SerializeField, RangeBounds(0, 1000)] private RangeI m_storiesHeroReplacement = new RangeI(1, 3);
        [SerializeField, RangeBounds(0, 1000)] private RangeI m_dungeon = new RangeI(0,0);

        #region Fillers
        /// <summary>
        /// Not serialized, so it is null after Unity loads the asset, and GetRange rebuilds it on
        /// first use.
        /// </summary>
        [System.NonSerialized] private List<RangeI> m_rangeMap;

        [Header("Used to fill nodes that are beyond those specified in above limits")]
        [SerializeField] private List<NodeLimitFiller> m_fillers = new List<NodeLimitFiller>();
        #endregion

        /// <summary>
        /// Each filler's weight is its chance times the run's spawn multiplier for that type. For
        /// example, chance 0.1 with multiplier 2 gives weight 0.2 and also puts the type in
        /// guaranteedFillerNodes. A multiplier of 1 or below adds the side without guaranteeing it,
        /// and a multiplier of 0 gives it zero weight. The out set is always created, so it is
        /// empty rather than null when m_fillers is empty.
        /// </summary>
        public IRandomizer<NodeType>  GetFillerRandomizer(out HashSet<NodeType> guaranteedFillerNodes)
        {
            Dice<NodeType> dice = new Dice<NodeType>();
            guaranteedFillerNodes = new HashSet<NodeType>();
            foreach (var filler in m_fillers)
            {
                NodeType fillerNodeType = filler.GetNodeType();
                float statMultiplier = RunManager.GetEditorSafeRunStatValue(RunStatType.MAP_GENERATION_NODE_SPAWN_MULTIPLIER, fillerNodeType.GetName());
                if (statMultiplier > 1)
                {
                    guaranteedFillerNodes.Add(fillerNodeType);
                }
                float chance = filler.GetChance() * statMultiplier;
                dice.AddSide(fillerNodeType, chance);
            }

            return dice;
        }

        public RangeI GetRange(NodeType type)
        {
            // The null-or-empty check covers both the first call and a freshly deserialized
            // instance.
            if (m_rangeMap == null || m_rangeMap.Count == 0)
            {
                InitRangeMap();
            }
            
            return m_rangeMap[type.EnumValue];
        }

        private void InitRangeMap()
        {
            // Every slot starts at RangeI.ZERO, so types not assigned below, such as GATE, BRIDGE
            // or MOUNTAIN, report a zero range.
            m_rangeMap = ListUtils.Create(NodeType.SIZE.EnumValue, RangeI.ZERO);
            
            m_rangeMap[NodeType.CACHE.EnumValue] = m_caches;
            m_rangeMap[NodeType.DUNGEON.EnumValue] = m_dungeon;
            m_rangeMap[NodeType.GAUNT_CHIRURGEON.EnumValue] = m_gauntChirurgeon;
            m_rangeMap[NodeType.GUARDIAN.EnumValue] = m_guardians;
            m_rangeMap[NodeType.CREATURE_DEN.EnumValue] = m_creatureDen;
            m_rangeMap[NodeType.OASIS.EnumValue] = m_oasis;
            m_rangeMap[NodeType.STORY_CULTIST.EnumValue] = m_storiesCultist;
            m_rangeMap[NodeType.STORY_CULTIST_MOUNTAIN_01.EnumValue] = m_storiesCultist;
            m_rangeMap[NodeType.STORY_CULTIST_MOUNTAIN_02.EnumValue] = m_storiesCultist;
            m_rangeMap[NodeType.STORY_HERO.EnumValue] = m_heroStories;
            m_rangeMap[NodeType.HOSPITAL.EnumValue] = m_hospitals;
            m_rangeMap[NodeType.INN.EnumValue] = m_inns;
            m_rangeMap[NodeType.STORE.EnumValue] = m_stores;
            m_rangeMap[NodeType.STORY_ASSIST.EnumValue] = m_storiesAssist;
            m_rangeMap[NodeType.STORY_RESIST.EnumValue] = m_storiesResist;
            m_rangeMap[NodeType.STORY_COSMIC.EnumValue] = m_storiesCosmic;
            m_rangeMap[NodeType.STORY_HERO_REPLACEMENT.EnumValue] = m_storiesHeroReplacement;
            m_rangeMap[NodeType.WARLORD.EnumValue] = m_warlord;
            m_rangeMap[NodeType.WATCH_TOWER.EnumValue] = m_watchtowers;
        }

        /// <summary>
        /// Linear scan comparing each filler's node type; returns false when m_fillers is empty.
        /// </summary>
        public bool IsFiller(NodeType type)
        {
            foreach (var filler in m_fillers)
            {
                if (filler.GetNodeType() == type)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Draws a count within the type's range using the caller's random identifier; types mapped
        /// to RangeI.ZERO use that zero range.
        /// </summary>
        public int Roll(NodeType type, IRandomIdentifierContainer rngId)
        {
            var range = GetRange(type);
            return range.GetRandomValue(rngId);
        }

        /// <summary>
        /// Reads the max of the same range Roll draws from.
        /// </summary>
        public int GetUpperBound(NodeType type)
        {
            return GetRange(type).m_max;
        }

        /// <summary>
        /// Reads the min of the same range Roll draws from.
        /// </summary>
        public int GetLowerBound(NodeType type)
        {
            return GetRange(type).m_min;
        }
    }
}
