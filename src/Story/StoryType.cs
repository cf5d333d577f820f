/*
 * A fixed set of story kinds built as a custom enum. Each kind is tied to a combat source and
 * three flags: combat preview music, engage sound effects, and alignment outcome sound effects on
 * engage. The constructor is private, so the static fields below are the only instances. COUNT
 * reports how many instances exist.
 */
using Assets.Code.Combat;
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;

namespace Assets.Code.Story
{
    public class StoryType : CustomEnum<StoryType>
    {
        public readonly CombatSource m_CombatSource;
        public readonly bool m_HasCombatPreviewMusic;
        public readonly bool m_HasEngageSfx;
        public readonly bool m_HasAlignmentOutcomeSfxOnEngage;

        public static int COUNT => GetInstanceCount();

        private StoryType(string name,
            CombatSource combatSource,
            bool hasCombatPreviewMusic,
            bool hasEngageSfx,
            bool hasAlignmentOutcomeSfxOnEngage) : base(name)
        {
            m_CombatSource = combatSource;
            m_HasCombatPreviewMusic = hasCombatPreviewMusic;
            m_HasEngageSfx = hasEngageSfx;
            m_HasAlignmentOutcomeSfxOnEngage = hasAlignmentOutcomeSfxOnEngage;
        }
        
        [StaticInitializer] 
        public static readonly StoryType ASSISTANCE = new StoryType("Assist", CombatSource.STORY_ASSIST, false, true, true);
        public static readonly StoryType RESISTANCE = new StoryType("Resist", CombatSource.STORY_RESIST, true, true, true);
        public static readonly StoryType COSMIC = new StoryType("Cosmic", CombatSource.STORY_COSMIC, false, true, false);
        public static readonly StoryType HERO = new StoryType("Hero", CombatSource.STORY_HERO, false, true, false);
        public static readonly StoryType CULTIST = new StoryType("Cultist", CombatSource.CULTIST, true, true, true);
        public static readonly StoryType CREATURE_DEN = new StoryType("CreatureDen", CombatSource.CREATURE_DEN, true, true, true);
        public static readonly StoryType OASIS = new StoryType("Oasis", CombatSource.OASIS, false, true, true);
        public static readonly StoryType GAUNT_CHIRURGEON = new StoryType("GauntChirurgeon", CombatSource.GAUNT_CHIRURGEON, false, true, true);
    }
}
