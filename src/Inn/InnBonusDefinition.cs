/*
 * Holds one inn bonus parsed from CSV text: effect lists, loot table ids, score, icon, run data
 * stats ids and a cost id. The parser receives the object itself. The callback handles only the
 * hero and actorless effect keys, filling their lists, and returns false for every other key. Init
 * then turns the stats id lists into data containers and looks up the cost, so it must run once
 * those libraries are filled. Validate checks every loot id against the loot table library.
 */
using System.Collections.Generic;
using Assets.Code.Cost;
using Assets.Code.Data;
using Assets.Code.Effect;
using Assets.Code.Library;
using Assets.Code.Loot;
using Assets.Code.Math.Randomizer;
using Assets.Code.Run;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Inn {
    /// <summary>
    /// A bonus bought for an inn visit, parsed from CSV text. It follows the inn definition in the
    /// state machine's components and adds its effects, data, loot and score.
    /// </summary>
    public class InnBonusDefinition : SerializedLibraryElement<InnBonusDefinition>, IInnComponent {
        private readonly List<EffectDefinition> m_HeroEffects;
        private readonly List<EffectDefinition> m_ActorlessEffects;

        private readonly IReadOnlyList<string> m_BonusLootTableIds;
        private readonly IReadOnlyList<string> m_StoreLootTableIds;
        public readonly bool m_IsBonusLootExclusive;

        public readonly int m_Score;
        public readonly string m_DeliverableIcon;

        public readonly IReadOnlyList<string> m_InnRunDataStatsIds;
        private DataContainer m_InnDataContainer;
        public readonly IReadOnlyList<string> m_NextBiomeRunDataStatsIds;
        private DataContainer m_NextBiomeDataContainer;

        public readonly string m_CostId;
        private CostDefinition m_Cost;

        public InnBonusDefinition(string id, string csvText) : base(id) {
            m_BonusLootTableIds = new List<string>();
            m_StoreLootTableIds = new List<string>();
            m_HeroEffects = new List<EffectDefinition>();
            m_ActorlessEffects = new List<EffectDefinition>();
            m_InnRunDataStatsIds = new List<string>();
            m_NextBiomeRunDataStatsIds = new List<string>();

            // For the two effect keys, the callback returns the parse result of
            // ParseCellsIntoEffects; for any other key, it returns false.
            CsvUtils.ParseText(csvText, m_Id, this, true, (key, cells) => {
                switch (key) {
                    case "hero_effects":
                        return EffectParse.ParseCellsIntoEffects(cells, GetType(), m_Id, m_HeroEffects);
                    case "actorless_effects":
                        return EffectParse.ParseCellsIntoEffects(cells, GetType(), m_Id, m_ActorlessEffects);
                }
                return false;
            });
        }

        /// <summary>
        /// Resolves ids into library references; the cost id defaults to the bonus's own id.
        /// </summary>
        public void Init() {
            // Each container is null when its id list is empty, so readers of InnDataContainer and
            // NextBiomeDataContainer must accept null.
            m_InnDataContainer = CreateDataContainer(m_InnRunDataStatsIds);
            m_NextBiomeDataContainer = CreateDataContainer(m_NextBiomeRunDataStatsIds);
            // A bonus with no cost id uses the cost whose id equals its own id.
            m_Cost = SingletonMonoBehaviour<Library<string, CostDefinition>>.Instance.GetLibraryElement(m_CostId ?? m_Id);
        }

        private DataContainer CreateDataContainer(IReadOnlyList<string> runDataStatsIds) {
            // An empty list gives null rather than an empty container.
            if (runDataStatsIds.Count == 0) {
                return null;
            }
            var dataContainer = new DataContainer();
            foreach (var runDataStatsId in runDataStatsIds) {
                var instance = SingletonMonoBehaviour<Library<string, RunDataStats>>.Instance.GetLibraryElement(runDataStatsId);
                // Unknown ids are logged and skipped. The container is still returned with the
                // remaining children, possibly none.
                if (instance != null) {
                    dataContainer.AddChild(instance);
                } else {
                    Debug.LogErrorFormat("InnBonus:{0} has invalid run data stats id {1}", m_Id, runDataStatsId);
                }
            }
            return dataContainer;
        }

        public override bool Validate() {
            var returnIsValid = true;
            // Bonus and store loot ids are checked against the same loot table library.
            foreach (var lootIds in new[] { m_BonusLootTableIds, m_StoreLootTableIds }) {
                foreach (var lootOptionId in lootIds) {
                    if (SingletonMonoBehaviour<Library<string, Table<LootOption, Reward<LootType>>>>.Instance.GetLibraryElement(lootOptionId) == null) {
                        Debug.LogErrorFormat("InnBonus:{0} has missing loot {1}", m_Id, lootOptionId);
                        // The loop keeps going after a miss, so every missing id is logged in one
                        // pass.
                        returnIsValid = false;
                    }
                }
            }
            return returnIsValid;
        }

        public CostDefinition Cost => m_Cost;

        // IInnComponent
        public IReadOnlyList<EffectDefinition> HeroEffects => m_HeroEffects;
        public IReadOnlyList<EffectDefinition> ActorlessEffects => m_ActorlessEffects;
        public DataContainer InnDataContainer => m_InnDataContainer;
        public DataContainer NextBiomeDataContainer => m_NextBiomeDataContainer;
        public bool IsBonusLootExclusive => m_IsBonusLootExclusive;
        public IReadOnlyList<string> BonusLootTableIds => m_BonusLootTableIds;
        public IReadOnlyList<string> StoreLootTableIds => m_StoreLootTableIds;
    }
}
