/*
 * Kinds of loot-table entry as a CustomEnum, each flagged for whether it is exclusive or takes
 * all.
 */
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;

namespace Assets.Code.Loot
{
    public class LootType : CustomEnum<LootType>
    {
        /// <summary>
        /// Set once by the private constructor, so the set of values is fixed to those declared
        /// below.
        /// </summary>
        public readonly bool m_IsExclusive;
        public readonly bool m_IsAll;

        private LootType(string name, bool isExclusive, bool isAll)
            : base(name)
        {
            m_IsExclusive = isExclusive;
            m_IsAll = isAll;
        }

        /// <summary>
        /// Only EXCLUSIVE_SUB_TABLE sets the exclusive flag and only ALL_SUB_TABLE sets the all
        /// flag; no value sets both, and the names are already lowercase.
        /// </summary>
        [StaticInitializer]
        public static readonly LootType PROVISION = new LootType("provision", false, false);
        public static readonly LootType ITEM = new LootType("item", false, false);
        public static readonly LootType SUB_TABLE = new LootType("sub_table", false, false);
        public static readonly LootType EXCLUSIVE_SUB_TABLE = new LootType("exclusive_sub_table", true, false);
        public static readonly LootType ALL_SUB_TABLE = new LootType("all_sub_table", false, true);
        public static readonly LootType NOTHING = new LootType("nothing", false, false);
        public static readonly LootType PROFILE_UNLOCK = new LootType("profile_unlock", false, false);
        public static readonly LootType QUEST_STEP = new LootType("quest_step", false, false);
    }
}
