/*
 * Holds run-level stats parsed from CSV and checks that every sub stat key names something valid
 * for its stat. Keys that only need built-in enums are checked in ValidateInternal, whose result
 * turns false on any bad key. Keys that name library content are checked by separate Post…Validate
 * methods, each of which must be called after the matching library has loaded. Those methods only
 * log failures and return nothing.
 */
using System;
using System.Linq;

using Assets.Code.Library;
using Assets.Code.Loot;
using Assets.Code.Combat.BattleConfiguration;
using Assets.Code.Item;
using Assets.Code.Map.Generation;
using Assets.Code.Score;
using Assets.Code.Stat;
using Assets.Code.UI;
using Assets.Code.Utils;
using Assets.Code.Map.Generation.Biome;
using Assets.Code.Map.Generation.Route;

namespace Assets.Code.Run {
    public class RunDataStats : StatDataContainer<RunStatType> {
        public RunDataStats() : base() {

        }

        /// <summary>
        /// Builds the container from CSV text; the parsing itself is done by the base class.
        /// </summary>
        public RunDataStats(string parseId, string csvText) : base(parseId, csvText) {

        }

        protected override bool ValidateInternal() {
            // Starts from the base result. Each local check captures this variable and sets it
            // false on a bad key, so one failure anywhere fails the whole validation.
            bool returnIsValid = base.ValidateInternal();

            // All VALIDATION that references libraries should not take place here, use the below functions, the one that contains the type in the title

            // Node Type

            void ValidateNodeTypeSubStatKeys(RunStatType runStatType) {
                // Stats missing from the container are skipped; every sub stat key of a present
                // stat must be a NodeType name.
                if (StatContainer.GetHasStat(runStatType)) {
                    foreach (string subStatKeyString in StatContainer.GetStatSubStatKeys(runStatType)) {
                        if (!CustomEnum<NodeType>.GetIsName(subStatKeyString)) {
                            ValidationCheckUtils.LogValidationFail("RunDataStats: " + m_Id + " has stat " + runStatType.GetName() + " with invalid sub stat " + subStatKeyString);
                            returnIsValid = false;
                        }
                    }
                }
            }

            // Score Type

            void ValidateScoreTypeSubStatKeys(RunStatType runStatType) {
                if (StatContainer.GetHasStat(runStatType)) {
                    foreach (string subStatKeyString in StatContainer.GetStatSubStatKeys(runStatType)) {
                        if (!CustomEnum<ScoreType>.GetIsName(subStatKeyString))
                        {
                            ValidationCheckUtils.LogValidationFail("RunDataStats: " + m_Id + " has stat " + runStatType.GetName() + " with invalid sub stat " + subStatKeyString);
                            returnIsValid = false;
                        }
                    }
                }
            }

            // A key must cast to a BiomeType, and that biome must have the given sub type.
            // Example: a key naming a valid biome that is not TYPICAL still fails
            // RUN_GENERATION_TYPICAL_BIOME_CHANCE.
            void ValidateBiomeTypeSubStatKeys (RunStatType runStatType, BiomeSubType biomeSubType) {
                if (StatContainer.GetHasStat(runStatType)) {
                    foreach (string subStatKeyString in StatContainer.GetStatSubStatKeys(runStatType)) {
                        BiomeType statBiomeType = CustomEnum<BiomeType>.Cast(subStatKeyString);

                        if (statBiomeType == null || statBiomeType.m_SubType != biomeSubType) {
                            ValidationCheckUtils.LogValidationFail("RunDataStats: " + m_Id + " has stat " + runStatType.GetName() + " with invalid sub stat " + subStatKeyString);
                            returnIsValid = false;
                        }
                    }
                }
            }

            // Only the stats listed here are checked; sub stat keys of any other stat pass this
            // method unchecked.
            ValidateNodeTypeSubStatKeys(RunStatType.SCOUT_NODE_CHANCE);
            ValidateNodeTypeSubStatKeys(RunStatType.MAP_GENERATION_NODE_SPAWN_MULTIPLIER);
            ValidateNodeTypeSubStatKeys(RunStatType.MAP_GENERATION_NODE_EXECUTE_LOOT_CHANCE);

            ValidateScoreTypeSubStatKeys(RunStatType.SCORE_BONUS_MULTIPLIER);
            ValidateScoreTypeSubStatKeys(RunStatType.SCORE_PENALTY_MULTIPLIER);

            ValidateBiomeTypeSubStatKeys(RunStatType.RUN_GENERATION_TYPICAL_BIOME_CHANCE, BiomeSubType.TYPICAL);

            return returnIsValid;
        }

        /// <summary>
        /// Needs the loot library loaded, since keys must match one of its tags; failures are
        /// logged but not reported to the caller.
        /// </summary>
        public void PostLootLibraryLoadValidate () {
            void ValidateLootTagSubStatKeys(RunStatType runStatType) {
                if (StatContainer.GetHasStat(runStatType)) {
                    foreach (string subStatKeyString in StatContainer.GetStatSubStatKeys(runStatType)) {
                        if (!LibraryLoot.LibraryLootInstance.AllTags.Contains(subStatKeyString)) {
                            ValidationCheckUtils.LogValidationFail("RunDataStats: " + m_Id + " has stat " + runStatType.GetName() + " with invalid sub stat " + subStatKeyString);
                        }
                    }
                }
            }

            ValidateLootTagSubStatKeys(RunStatType.LOOT_CHANCE);
            ValidateLootTagSubStatKeys(RunStatType.LOOT_QTY);
        }

        /// <summary>
        /// Same pattern, checked against the battle configuration table tags.
        /// </summary>
        public void PostBattleConfigurationTableLibraryLoadValidate () {
            void ValidateBattleConfigurationTableTagSubStatKeys(RunStatType runStatType) {
                if (StatContainer.GetHasStat(runStatType)) {
                    foreach (string subStatKeyString in StatContainer.GetStatSubStatKeys(runStatType)) {
                        if (!LibraryBattleConfigurationTables.LibraryBattleConfigurationTablesInstance.AllTags.Contains(subStatKeyString)) {
                            ValidationCheckUtils.LogValidationFail("RunDataStats: " + m_Id + " has stat " + runStatType.GetName() + " with invalid sub stat " + subStatKeyString);
                        }
                    }
                }
            }

            ValidateBattleConfigurationTableTagSubStatKeys(RunStatType.BATTLE_CONFIGURATION_CHANCE);
        }

        public void PostItemLibraryLoadValidate () {
            void ValidateItemIdSubStatKeys(RunStatType runStatType) {
                if (StatContainer.GetHasStat(runStatType)) {
                    foreach (string subStatKeyString in StatContainer.GetStatSubStatKeys(runStatType)) {
                        // A key passes if it is an item definition id, an item tag or an ItemType
                        // name, and fails only when none of the three matches.
                        if (!SingletonMonoBehaviour<Library<string, ItemDefinition>>.Instance.GetHasLibraryKey(subStatKeyString) && 
                            !LibraryItem.LibraryItemInstance.AllTags.Contains(subStatKeyString) &&
                            CustomEnum<ItemType>.Cast(subStatKeyString) == null) {
                            ValidationCheckUtils.LogValidationFail("RunDataStats: " + m_Id + " has stat " + runStatType.GetName() + " with invalid sub stat " + subStatKeyString);
                        }
                    }
                }
            }

            void ValidateItemTypeAndSubTypeSubStatKeys(RunStatType runStatType) {
                if (StatContainer.GetHasStat(runStatType)) {
                    foreach (string subStatKeyString in StatContainer.GetStatSubStatKeys(runStatType)) {
                        // A narrower set than item max quantity: an ItemType name, or a type or
                        // sub type id from the item library.
                        if (CustomEnum<ItemType>.Cast(subStatKeyString) == null && !LibraryItem.LibraryItemInstance.AllTypeAndSubTypeIds.Contains(subStatKeyString)) {
                            ValidationCheckUtils.LogValidationFail("RunDataStats: " + m_Id + " has stat " + runStatType.GetName() + " with invalid sub stat " + subStatKeyString);
                        }
                    }
                }
            }

            ValidateItemIdSubStatKeys(RunStatType.ITEM_MAX_QTY);
            ValidateItemTypeAndSubTypeSubStatKeys(RunStatType.ITEM_DISCARD_GAME_SCORE_CHANCE);
        }

        public void PostRunValueTransactionLoadValidate () {
            void ValidateItemTypeAndRunValueTransactionStoreIdSubStatKeys (RunStatType runStatType) {
                if (StatContainer.GetHasStat(runStatType)) {
                    foreach (string subStatKeyString in StatContainer.GetStatSubStatKeys(runStatType)) {
                        // Accepts an ItemType name or a store cost multiplier id from the run
                        // value transaction library.
                        if (!CustomEnum<ItemType>.GetIsName(subStatKeyString) &&
                            !LibraryRunValueTransaction.LibraryRunValueTransactionInstance.AllStoreCostMultiplierIds.Contains(subStatKeyString)) {
                            ValidationCheckUtils.LogValidationFail("RunDataStats: " + m_Id + " has stat " + runStatType.GetName() + " with invalid sub stat " + subStatKeyString);
                        }
                    }
                }
            }

            ValidateItemTypeAndRunValueTransactionStoreIdSubStatKeys(RunStatType.STORE_COST_BUY_MULTIPLIER);
            ValidateItemTypeAndRunValueTransactionStoreIdSubStatKeys(RunStatType.STORE_COST_SELL_MULTIPLIER);
        }

        public void PostRouteLibraryLoadValidate () {
            void ValidateRouteTypeAndRouteIdSubStatKeys (RunStatType runStatType, bool isTypeValid, bool isIdValid) {
                if (StatContainer.GetHasStat(runStatType)) {
                    foreach (string subStatKeyString in StatContainer.GetStatSubStatKeys(runStatType)) {
                        // Starts bad and is cleared by any allowed check that matches. With both
                        // flags true, either a RouteType name or a route id passes; with both
                        // false, every key would fail.
                        bool isBad = true;

                        if (isTypeValid) {
                            isBad &= !CustomEnum<RouteType>.GetIsName(subStatKeyString);
                        }

                        if (isIdValid) {
                            isBad &= !SingletonMonoBehaviour<Library<string, RouteDefinition>>.Instance.GetHasLibraryKey(subStatKeyString);
                        }

                        if (isBad) {
                            ValidationCheckUtils.LogValidationFail("RunDataStats: " + m_Id + " has stat " + runStatType.GetName() + " with invalid sub stat " + subStatKeyString);
                        }
                    }
                }
            }

            // Scout route chance accepts only route type names; the map generation multiplier also
            // accepts route ids.
            ValidateRouteTypeAndRouteIdSubStatKeys(RunStatType.SCOUT_ROUTE_CHANCE, true, false);
            ValidateRouteTypeAndRouteIdSubStatKeys(RunStatType.MAP_GENERATION_ROUTE_CHANCE_MULTIPLIER, true, true);
        }

        // Overrides

        public override int STAT_TYPE_COUNT {
            get {
                // Reports RunStatType.COUNT to the base as the number of stat types.
                return RunStatType.COUNT;
            }
        }
    }
}
