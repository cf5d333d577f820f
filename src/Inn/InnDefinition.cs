/*
 * Holds one inn's data loaded from CSV text: effects for heroes and for no actor, bonus and store
 * loot table ids, quirk generation settings, run-data stat ids and run value transactions. The
 * constructor parses the effect and transaction keys itself. Init looks up stored ids in the
 * run-data and cost libraries and turns them into data containers and a path-change cost. Validate
 * checks the loot ids. The IInnComponent members expose all of this to InnStateMachine, which
 * treats the inn as one component beside its bonus definitions.
 */
using System.Collections.Generic;
using Assets.Code.Actor;
using Assets.Code.Cost;
using Assets.Code.Data;
using Assets.Code.Effect;
using static Assets.Code.Effect.AppliedEffects;
using Assets.Code.Library;
using Assets.Code.Loot;
using Assets.Code.Math;
using Assets.Code.Math.Randomizer;
using Assets.Code.Run;
using Assets.Code.Source;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Inn {
    public class InnDefinition : SerializedLibraryElement<InnDefinition>, IInnComponent {
        /// <summary>
        /// Effects applied once per party actor when InnStateMachine enters EFFECTS, filled from
        /// the hero_effects key.
        /// </summary>
        private readonly List<EffectDefinition> m_HeroEffects;
        /// <summary>
        /// Effects applied with no target actor, filled from the actorless_effects key.
        /// </summary>
        private readonly List<EffectDefinition> m_ActorlessEffects;

        /// <summary>
        /// Because IsBonusLootExclusive is false, these ids always join the combined inn loot.
        /// Validate requires each id to exist in the loot table library.
        /// </summary>
        private readonly IReadOnlyList<string> m_BonusLootTableIds;
        private readonly IReadOnlyList<string> m_StoreLootTableIds;

        // Quirk Gen
        public readonly float m_QuirkGenerationChance;
        /// <summary>
        /// Base weight per quirk tag. During ADD_QUIRKS each actor's clamped modifier stat for the
        /// tag is added, and a tag whose sum is not above zero is left off the draw.
        /// </summary>
        public readonly IReadOnlyDictionary<string, float> m_QuirkGenerationTags;
        /// <summary>
        /// Number of tag draws for each actor that passes the chance roll; each draw adds one
        /// quirk.
        /// </summary>
        public readonly int m_QuirkGenerationAmount;

        // Inn Bonus
        public readonly int m_NumberOfBiomeChoices;

        // RunDataStats
        public readonly IReadOnlyList<string> m_InnRunDataStatsIds;
        /// <summary>
        /// Stays null unless m_InnRunDataStatsIds has entries when Init runs.
        /// </summary>
        private DataContainer m_InnDataContainer;

        public readonly IReadOnlyList<string> m_NextBiomeRunDataStatsIds;
        /// <summary>
        /// Built the same way as m_InnDataContainer, from m_NextBiomeRunDataStatsIds; null when
        /// that list is empty.
        /// </summary>
        private DataContainer m_NextBiomeDataContainer;

        public readonly IReadOnlyList<string> m_InnStartBarkActorDataIds;

        // Run Value Transactions
        private readonly List<SourceDefinition<RunValueTransactionDefinition>> m_SourceRunValueTransactions;

        // Return Home
        public readonly string m_ActorDataPathChangeCostId;
        /// <summary>
        /// Resolved in Init and null before then.
        /// </summary>
        private CostDefinition m_ActorDataPathChangeCost;

        // Achievements
        public readonly bool m_IgnoreVisitAllAchievement;

        /// <summary>
        /// The collections are created before parsing because the callback below appends into them.
        /// </summary>
        public InnDefinition(string id, string csvText) : base(id) {
            m_StoreLootTableIds = new List<string>();
            m_BonusLootTableIds = new List<string>();
            m_QuirkGenerationTags = new Dictionary<string, float>();

            m_HeroEffects = new List<EffectDefinition>();
            m_ActorlessEffects = new List<EffectDefinition>();

            m_InnRunDataStatsIds = new List<string>();
            m_NextBiomeRunDataStatsIds = new List<string>();

            m_SourceRunValueTransactions = new List<SourceDefinition<RunValueTransactionDefinition>>();

            m_InnStartBarkActorDataIds = new List<string>();

            // The callback handles only these three keys and returns false for any other key. For
            // these keys, the result comes from the effect or transaction parser.
            CsvUtils.ParseText(csvText, m_Id, this, true, (key, cells) => {
                var parseWasGood = false;
                switch (key) {
                    case "hero_effects":
                        parseWasGood = EffectParse.ParseCellsIntoEffects(cells, GetType(), m_Id, m_HeroEffects);
                        break;
                    case "actorless_effects":
                        parseWasGood = EffectParse.ParseCellsIntoEffects(cells, GetType(), m_Id, m_ActorlessEffects);
                        break;
                    case "run_value_transactions":
                        parseWasGood = RunValueTransactionParse.ParseTextIntoSourceRunValueTransactions(cells, GetType(), 
                            SourceType.INN, m_Id, m_SourceRunValueTransactions);
                        break;
                }
                return parseWasGood;
            });
        }

        /// <summary>
        /// Must run after the run-data stat and cost libraries are loaded, since every id is looked
        /// up through them. Ids that do not resolve are logged and skipped, so a container can hold
        /// fewer children than there are ids.
        /// </summary>
        public void Init() {
            if (m_InnRunDataStatsIds.Count > 0) {
                m_InnDataContainer = new DataContainer();
                foreach (var runDataStatsId in m_InnRunDataStatsIds) {
#pragma warning disable CS0618 // Type or member is obsolete
                    var instance = SingletonMonoBehaviour<Library<string, RunDataStats>>.Instance.GetLibraryElement(runDataStatsId);
#pragma warning restore CS0618 // Type or member is obsolete
                    if (instance != null) {
                        m_InnDataContainer.AddChild(instance);
                    } else {
                        Debug.LogErrorFormat("Inn:{0} has invalid m_InnRunDataStatsId {1}", m_Id, runDataStatsId);
                    }
                }
            }

            if (m_NextBiomeRunDataStatsIds.Count > 0) {
                m_NextBiomeDataContainer = new DataContainer();
                foreach (var runDataStatsId in m_NextBiomeRunDataStatsIds) {
#pragma warning disable CS0618 // Type or member is obsolete
                    var instance = SingletonMonoBehaviour<Library<string, RunDataStats>>.Instance.GetLibraryElement(runDataStatsId);
#pragma warning restore CS0618 // Type or member is obsolete
                    if (instance != null) {
                        m_NextBiomeDataContainer.AddChild(instance);
                    } else {
                        Debug.LogErrorFormat("Inn:{0} has invalid m_NextBiomeRunDataStatsId {1}", m_Id, runDataStatsId);
                    }
                }
            }

            // With no explicit cost id the inn's own id is used, so an inn with id X looks up the
            // cost with id X.
            var actorDataPathChangeCostId = m_ActorDataPathChangeCostId ?? m_Id;
#pragma warning disable CS0618 // Type or member is obsolete
            m_ActorDataPathChangeCost = SingletonMonoBehaviour<Library<string, CostDefinition>>.Instance.GetLibraryElement(actorDataPathChangeCostId);
#pragma warning restore CS0618 // Type or member is obsolete
        }

        /// <summary>
        /// Checks every bonus and store loot id rather than stopping at the first miss, so all
        /// missing ids are logged in one pass. Returns false if any id is missing.
        /// </summary>
        public override bool Validate() {
            var returnIsValid = true;

            void ValidateLoot(IReadOnlyList<string> lootIds) {
                foreach (var lootOptionId in lootIds) {
#pragma warning disable CS0618 // Type or member is obsolete
                    var lootOption = SingletonMonoBehaviour<Library<string, Table<LootOption, Reward<LootType>>>>.Instance.GetLibraryElement(lootOptionId);
#pragma warning restore CS0618 // Type or member is obsolete
                    if (lootOption == null) {
                        Debug.LogErrorFormat("Inn:{0} has missing loot {1}", m_Id, lootOptionId);
                        returnIsValid = false;
                    }
                }
            }

            ValidateLoot(m_BonusLootTableIds);
            ValidateLoot(m_StoreLootTableIds);

            return returnIsValid;
        }

        // IInnComponent
        public IReadOnlyList<EffectDefinition> HeroEffects => m_HeroEffects;
        public IReadOnlyList<EffectDefinition> ActorlessEffects => m_ActorlessEffects;

        public DataContainer InnDataContainer => m_InnDataContainer;
        public DataContainer NextBiomeDataContainer => m_NextBiomeDataContainer;

        /// <summary>
        /// Always false, so InnStateMachine merges this inn's bonus loot into the combined pool and
        /// never into the exclusive sequence.
        /// </summary>
        public bool IsBonusLootExclusive => false;
        public IReadOnlyList<string> BonusLootTableIds => m_BonusLootTableIds;
        public IReadOnlyList<string> StoreLootTableIds => m_StoreLootTableIds;
        public IReadOnlyList<SourceDefinition<RunValueTransactionDefinition>> SourceRunValueTransactions => m_SourceRunValueTransactions;

        public CostDefinition ActorDataPathChangeCost => m_ActorDataPathChangeCost;
    }
}
