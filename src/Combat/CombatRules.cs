/*
 * Holds combat tuning values loaded from CSV text under the name "combat_rules". These cover
 * turn-order speed rolls, crit damage, post-battle healing, skill inventory behaviour, stall
 * thresholds and narration, plus six lists of retreat and stall effect definitions. The CSV
 * constructor lets the generic parser fill fields by name and routes the six effect rows into
 * their lists through a callback. The lists are then exposed read-only through properties. Fields
 * with initializers keep those values whenever the parser does not assign them.
 */
using Assets.Code.Effect;
using Assets.Code.Rules;
using Assets.Code.Utils;
using System.Collections.Generic;

namespace Assets.Code.Combat
{
    public class CombatRules : IRules
    {
        #region Members

        // Csv keys
        private const string CSV_KEY_RETREAT_EFFECTS = "retreat_effects";
        /// <summary>
        /// Each of these keys is matched in the parsing callback to exactly one effect list. A CSV
        /// row whose key differs in any way is not routed to an effect list.
        /// </summary>
        private const string CSV_KEY_RETREAT_PER_HERO_EFFECTS = "retreat_per_hero_effects";
        private const string CSV_KEY_RETREAT_SINGLE_HERO_EFFECTS = "retreat_single_hero_effects";
        private const string CSV_KEY_STALL_EFFECTS = "stall_effects";
        private const string CSV_KEY_STALL_PER_HERO_EFFECTS = "stall_per_hero_effects";
        private const string CSV_KEY_STALL_SINGLE_HERO_EFFECTS = "stall_single_hero_effects";

        public readonly float m_TurnOrderSpeedRollRangeMin;
        public readonly float m_TurnOrderSpeedRollRangeMax;
        public readonly bool m_TurnOrderSpeedRollRound;
        public readonly float m_TurnOrderSpeedRollPerExtraAction;
        public readonly IReadOnlyList<float> m_CritDamageMultiplications;
        public readonly int m_CritDotExtraDuration;
        public readonly float m_BattleEndMinHealthHealUpToPercent;
        public readonly bool m_SkillInventoryIgnoresMaxQty;
        /// <summary>
        /// These initializers run before either constructor body, so the defaults apply to both
        /// constructors.
        /// </summary>
        public readonly int m_SkillInventorySlotSize = 1;
        public readonly bool m_SkillInventorySendsEvents = true;
        private readonly List<EffectDefinition> m_RetreatEffects;
        private readonly List<EffectDefinition> m_RetreatPerHeroEffects;
        private readonly List<EffectDefinition> m_RetreatSingleHeroEffects;
        public readonly int m_StallMinRound;
        public readonly int m_StallMinNumberOfHeroes;
        public readonly int m_StallMaxNumberOfEnemies;
        public readonly float m_StallInvalidatingThresholdPercent;
        private readonly List<EffectDefinition> m_StallEffects;
        private readonly List<EffectDefinition> m_StallPerHeroEffects;
        private readonly List<EffectDefinition> m_StallSingleHeroEffects;

        /// <summary>
        /// These narration defaults also come from initializers and hold whenever no CSV row sets
        /// them.
        /// </summary>
        public readonly int m_FirstKillNarrationMaxRound = 2;
        public readonly int m_LongCombatNarrationFirstRound = 7;
        public readonly float m_HeroHurtBigNarrationHealthPercent = 0.3f;
        public readonly float m_HeroSpecificDeathNarrationChance = 0.65f;

        #endregion  // Members

        #region Methods

        /// <summary>
        /// Creates every list empty, so the crit multipliers and all six effect properties are
        /// non-null even when no CSV text is parsed. The crit list is held as a List but exposed
        /// only through its read-only interface.
        /// </summary>
        public CombatRules()
        {
            m_CritDamageMultiplications = new List<float>();
            m_RetreatEffects = new List<EffectDefinition>();
            m_RetreatPerHeroEffects = new List<EffectDefinition>();
            m_RetreatSingleHeroEffects = new List<EffectDefinition>();
            m_StallEffects = new List<EffectDefinition>();
            m_StallPerHeroEffects = new List<EffectDefinition>();
            m_StallSingleHeroEffects = new List<EffectDefinition>();
        }

        /// <summary>
        /// Chains to the default constructor first, so every effect list exists before parsing
        /// appends to it. Fields are parsed by name first. The callback handles only the six effect
        /// keys and returns false for any other key, leaving that key to the generic parsing.
        /// </summary>
        public CombatRules(string csvText) : this()
        {
            // Passing this as the target lets name-matched rows land on this instance's fields.
            // The same "combat_rules" name is passed to both the CSV parser and the effect parser.
            CsvUtils.ParseText(csvText, "combat_rules", this, parseMembers: true,
                (key, cells) =>
                {
                    switch (key)
                    {
                        // Each case appends the parsed effects to its list and hands back the
                        // effect parser's return value as the callback's result.
                        case CSV_KEY_RETREAT_EFFECTS:
                            return EffectParse.ParseCellsIntoEffects(
                                cells, GetType(), "combat_rules", m_RetreatEffects);
                        case CSV_KEY_RETREAT_PER_HERO_EFFECTS:
                            return EffectParse.ParseCellsIntoEffects(
                                cells, GetType(), "combat_rules", m_RetreatPerHeroEffects);
                        case CSV_KEY_RETREAT_SINGLE_HERO_EFFECTS:
                            return EffectParse.ParseCellsIntoEffects(
                                cells, GetType(), "combat_rules", m_RetreatSingleHeroEffects);
                        case CSV_KEY_STALL_EFFECTS:
                            return EffectParse.ParseCellsIntoEffects(
                                cells, GetType(), "combat_rules", m_StallEffects);
                        case CSV_KEY_STALL_PER_HERO_EFFECTS:
                            return EffectParse.ParseCellsIntoEffects(
                                cells, GetType(), "combat_rules", m_StallPerHeroEffects);
                        case CSV_KEY_STALL_SINGLE_HERO_EFFECTS:
                            return EffectParse.ParseCellsIntoEffects(
                                cells, GetType(), "combat_rules", m_StallSingleHeroEffects);
                    }
                    return false;
                }
            );
        }

        /// <summary>
        /// These properties return the same list instances the parser filled, not copies. Callers
        /// see later changes but cannot modify the lists through this interface.
        /// </summary>
        public IReadOnlyList<EffectDefinition> RetreatEffects {
            get { return m_RetreatEffects; }
        }
        public IReadOnlyList<EffectDefinition> RetreatPerHeroEffects
        {
            get { return m_RetreatPerHeroEffects; }
        }
        public IReadOnlyList<EffectDefinition> RetreatSingleHeroEffects
        {
            get { return m_RetreatSingleHeroEffects; }
        }
        public IReadOnlyList<EffectDefinition> StallEffects {
            get { return m_StallEffects; }
        }
        public IReadOnlyList<EffectDefinition> StallPerHeroEffects
        {
            get { return m_StallPerHeroEffects; }
        }
        public IReadOnlyList<EffectDefinition> StallSingleHeroEffects
        {
            get { return m_StallSingleHeroEffects; }
        }

        #endregion  // Methods
    }
}
