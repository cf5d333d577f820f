/*
 * Closed set of loot sources, each a named CustomEnum value carrying four flags that callers read
 * to decide how loot from that source is handled. Names are lowercased copies of the field names,
 * and the private constructor limits the set to the values declared here.
 */
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;

namespace Assets.Code.Loot
{
    public class LootReason : CustomEnum<LootReason>
    {
        /// <summary>
        /// The flags are positional: show-only-if-has-items, has-narration, is-loot-toast,
        /// is-overflow-valid. Every value passes false for the first; narration is set only for
        /// combat complete, partial complete, story, story incomplete, debug and cache.
        /// </summary>
        [StaticInitializer] public static readonly LootReason COMBAT_COMPLETE = new LootReason("COMBAT_COMPLETE".ToLowerInvariant(), false, true, false, true);
        public static readonly LootReason COMBAT_PARTIAL_COMPLETE = new LootReason("COMBAT_PARTIAL_COMPLETE".ToLowerInvariant(), false, true, false, true);
        public static readonly LootReason COMBAT_INCOMPLETE = new LootReason("COMBAT_INCOMPLETE".ToLowerInvariant(), false, false, false, true);
        /// <summary>
        /// Road events are the only reason whose overflow is not valid, and one of three toast
        /// reasons, along with effect and node.
        /// </summary>
        public static readonly LootReason ROAD_EVENT = new LootReason("ROAD_EVENT".ToLowerInvariant(), false, false, true, false);
        public static readonly LootReason STORY = new LootReason("STORY".ToLowerInvariant(), false, true, false, true);
        public static readonly LootReason STORY_INCOMPLETE = new LootReason("STORY_INCOMPLETE".ToLowerInvariant(), false, true, false, true);
        public static readonly LootReason DEBUG = new LootReason("DEBUG".ToLowerInvariant(), false, true, false, true);
        public static readonly LootReason EFFECT = new LootReason("EFFECT".ToLowerInvariant(), false, false, true, true);
        public static readonly LootReason INVENTORY_OVERFLOW = new LootReason("INVENTORY_OVERFLOW".ToLowerInvariant(), false, false, false, true);
        public static readonly LootReason INN_EXCLUSIVE = new LootReason("INN_EXCLUSIVE".ToLowerInvariant(), false, false, false, true);
        public static readonly LootReason INN_COMBINED = new LootReason("INN_COMBINED".ToLowerInvariant(), false, false, false, true);
        public static readonly LootReason CACHE = new LootReason("CACHE".ToLowerInvariant(), false, true, false, true);
        public static readonly LootReason BIOME_GOAL = new LootReason("BIOME_GOAL".ToLowerInvariant(), false, false, false, true);
        public static readonly LootReason NODE = new LootReason("NODE".ToLowerInvariant(), false, false, true, true);

        /// <summary>
        /// Public and readonly, fixed for each value when it is constructed.
        /// </summary>
        public readonly bool m_ShowOnlyIfHasItems;
        public readonly bool m_HasNarration;
        public readonly bool m_IsLootToast;
        public readonly bool m_IsOverflowValid;

        private LootReason(string name, bool showOnlyIfHasItems, bool hasNarration, bool isLootToast, bool isOverflowValid)
            : base(name)
        {
            m_ShowOnlyIfHasItems = showOnlyIfHasItems;
            m_HasNarration = hasNarration;
            m_IsLootToast = isLootToast;
            m_IsOverflowValid = isOverflowValid;
        }
    }
}
