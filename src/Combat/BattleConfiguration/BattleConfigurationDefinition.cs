/*
 * Holds the data for one battle setup, read from CSV text, and picks which battle follows it or
 * joins it. BattleConfigurationDefinition fills its lists in the constructor. Init then resolves
 * run stats and a battle modifier, and PostInit resolves linked configurations and summon
 * controllers, so both must run before Validate, which checks the fields they set. Next and
 * additional battles come either from a direct configuration or from a roll on a battle
 * configuration table. BattleConfigurationOption is one row of such a table: it yields a
 * configuration id, rolls a nested table, or yields nothing. BattleConfigurationOptionType names
 * those three kinds.
 */
using System;
using System.Collections.Generic;
using Assets.Code.Combat.BattleModifier;
using Assets.Code.Combat.Summon;
using Assets.Code.Condition;
using Assets.Code.Effect;
using Assets.Code.Game;
using Assets.Code.Library;
using Assets.Code.Loot;
using Assets.Code.Math.Randomizer;
using Assets.Code.Run;
using Assets.Code.UI;
using Assets.Code.Utils;

namespace Assets.Code.Combat.BattleConfiguration {
	/// <summary>
	/// Library element keyed by id; its readonly fields are filled during CSV parsing in the
	/// constructor, and its object references stay null until Init and PostInit run.
	/// </summary>
	public class BattleConfigurationDefinition : SerializedLibraryElement<BattleConfigurationDefinition> {
		public const string CSV_KEY_END_ACTOR_ANY_CONDITIONS = "end_actor_any_conditions";
		public const string CSV_KEY_END_ACTOR_ALL_CONDITIONS = "end_actor_all_conditions";

		/// <summary>
		/// When null, BattleConfigurationHistoryId falls back to m_Id, so run-limit counting is
		/// done per configuration id.
		/// </summary>
		private string m_BattleConfigurationHistoryIdOverride = null;
		public readonly float m_Chance;
		public readonly IReadOnlyList<string> m_Tags;

		/// <summary>
		/// Checked by BattleConfigurationOption.GetIsValidOption: a value of 0 or less disables the
		/// limit, and a positive value caps how many times this configuration can be picked in one
		/// run.
		/// </summary>
		public readonly int m_RunLimit;
		public readonly int m_RoundLimit;
		public readonly IReadOnlyList<string> m_PlayerActors;
		public readonly bool m_PlayerRandomOrder;
		public readonly IReadOnlyList<string> m_EnemyActors;
		public readonly bool m_EnemyRandomOrder;
		public readonly IReadOnlyList<string> m_ResultActors;

		/// <summary>
		/// GetLootTables picks one of the four lists from whether the battle was completed and from
		/// the combat source's flags; Validate checks that each id names a loot table.
		/// </summary>
		private readonly IReadOnlyList<string> m_CompleteLootTables;
		private readonly IReadOnlyList<string> m_CompleteStoryLootTables;
		private readonly IReadOnlyList<string> m_IncompleteLootTables;
		private readonly IReadOnlyList<string> m_IncompleteStoryLootTables;

		public readonly string m_BackgroundSceneOverride;
		public readonly string m_TorchOverride;

		/// <summary>
		/// The id from data; m_BattleModifierOverride is the definition Init resolves from it, or
		/// from m_Id when this id is null.
		/// </summary>
		public readonly string m_BattleModifierOverrideId;
		private BattleModifierDefinition m_BattleModifierOverride;

		/// <summary>
		/// Validate flags it when a modifier override was also resolved, because both settings
		/// select a modifier.
		/// </summary>
		public readonly bool m_IsRollBattleModifier;
		public readonly bool m_IsStallInvalidating;
		public bool m_TokenViewValid = true;
		public readonly bool m_IsKeepCombatContainers;

		/// <summary>
		/// Each summon controller id is resolved into the field below it in PostInit; if an id is
		/// null, its getter returns null.
		/// </summary>
		private readonly string m_PlayerSummonControllerConfigurationId;
		private SummonControllerConfigurationDefinition m_PlayerSummonControllerConfiguration;
		private readonly string m_EnemySummonControllerConfigurationId;
		private SummonControllerConfigurationDefinition m_EnemySummonControllerConfiguration;

		public readonly bool m_EndAtMaxStress;
		public readonly bool m_EndIsAlwaysComplete;

		/// <summary>
		/// Filled by the constructor's parse callback from the CSV keys named by the two constants
		/// above; the getters expose them read-only.
		/// </summary>
		private List<ConditionDefinition> m_EndActorAnyConditions = new List<ConditionDefinition>();
		private List<ConditionDefinition> m_EndActorAllConditions = new List<ConditionDefinition>();
		/// <summary>
		/// Validate requires at least one end condition list to be non-empty whenever this list has
		/// entries.
		/// </summary>
		private List<string> m_EndActorConditionClassIds = new List<string>();
		public readonly bool m_EndConditionsIsComplete;

		/// <summary>
		/// The next battle is set either directly by this id or by rolling the table id, not both;
		/// Validate rejects a configuration that sets both.
		/// </summary>
		private readonly string m_NextBattleConfigurationId;
		private BattleConfigurationDefinition m_NextBattleConfiguration;
		private readonly string m_NextBattleConfigurationTableId;
		/// <summary>
		/// Read only by callers; RollNextBattleConfiguration does not consult it.
		/// </summary>
		public readonly bool m_IsNextBattleOptional;

		/// <summary>
		/// Resolved the same way as the next battle: a direct configuration takes priority over a
		/// roll on the table id.
		/// </summary>
		private readonly string m_AdditionalBattleConfigurationId;
		private BattleConfigurationDefinition m_AdditionalBattleConfiguration;
		private readonly string m_AdditionalBattleConfigurationTableId;

		/// <summary>
		/// Each effect list is filled from its own CSV key in the constructor and exposed read-only
		/// by a getter.
		/// </summary>
		private List<EffectDefinition> m_HeroEffects = new List<EffectDefinition>();
		private List<EffectDefinition> m_EnemyEffects = new List<EffectDefinition>();
		private List<EffectDefinition> m_ActorlessEffects = new List<EffectDefinition>();
		private List<EffectDefinition> m_ActorlessRoundStartEffects = new List<EffectDefinition>();

		/// <summary>
		/// When null, Init looks up run stats under this configuration's own id instead.
		/// </summary>
		private readonly string m_RunDataStatsId;
		private RunDataStats m_RunDataStats;

		public readonly bool m_HasEndSequence;
		public readonly float m_EndSequenceDelay;

		/// <summary>
		/// Every list is created before parsing, so a CSV with no matching keys still leaves empty
		/// lists rather than nulls.
		/// </summary>
		public BattleConfigurationDefinition(string id, string csvText) : base(id) {
			m_Tags = new List<string>();
			m_PlayerActors = new List<string>();
			m_EnemyActors = new List<string>();
			m_ResultActors = new List<string>();
			m_CompleteLootTables = new List<string>();
			m_CompleteStoryLootTables = new List<string>();
			m_IncompleteLootTables = new List<string>();
			m_IncompleteStoryLootTables = new List<string>();

			// The callback handles only effect and end-condition keys. It returns false for id,
			// tags, chance and any other key, and for handled keys it returns what the parse
			// helper returns.
			CsvUtils.ParseText(csvText, m_Id, this, true, (key, cells) => {
				bool found = false;
				switch (key) {
					// These keys fall through to the break with found left false; no parsing is
					// done for them here.
					case CsvUtils.KEY_ID:
					case CsvUtils.KEY_TAGS:
					case CsvUtils.KEY_CHANCE:
					break;
					case "hero_effects":
					found =  EffectParse.ParseCellsIntoEffects(cells, this.GetType(), m_Id, m_HeroEffects);
					break;
					case "enemy_effects":
					found =  EffectParse.ParseCellsIntoEffects(cells, this.GetType(), m_Id, m_EnemyEffects);
					break;
					case "actorless_effects":
					found = EffectParse.ParseCellsIntoEffects(cells, this.GetType(), m_Id, m_ActorlessEffects);
					break;
					case "actorless_round_start_effects":
					found = EffectParse.ParseCellsIntoEffects(cells, this.GetType(), m_Id, m_ActorlessRoundStartEffects);
					break;
					case CSV_KEY_END_ACTOR_ANY_CONDITIONS:
					found = ConditionParse.ParseCellsIntoConditions(cells, this.GetType(), m_Id, m_EndActorAnyConditions);
					break;
					case CSV_KEY_END_ACTOR_ALL_CONDITIONS:
					found = ConditionParse.ParseCellsIntoConditions(cells, this.GetType(), m_Id,  m_EndActorAllConditions);
					break;
				}
				return found;
			});
		}

		/// <summary>
		/// Has to run before Validate, because Validate treats a null m_RunDataStats or
		/// m_BattleModifierOverride with a set id as an invalid reference.
		/// </summary>
		public void Init() {
			string id = (null != m_RunDataStatsId) ? m_RunDataStatsId : m_Id;
			m_RunDataStats = SingletonMonoBehaviour< Library<string, RunDataStats> >.Instance.GetLibraryElement(id);

			// With no override id, a battle modifier whose id matches this configuration is used
			// if the library has one; if none matches, the lookup result is stored, which may be
			// null.
			string battleModifierId = (null != m_BattleModifierOverrideId) ? m_BattleModifierOverrideId : m_Id;
			m_BattleModifierOverride = SingletonMonoBehaviour< Library<string, BattleModifierDefinition>>.Instance.GetLibraryElement(battleModifierId);
		}

		/// <summary>
		/// Other battle configurations are resolved here rather than in Init, presumably once the
		/// whole library is loaded. The additional battle configuration is resolved here too, so
		/// RollAdditionalBattleConfiguration can use either its id or its table id.
		/// </summary>
		public void PostInit() {
			if (null != m_NextBattleConfigurationId) {
				m_NextBattleConfiguration = SingletonMonoBehaviour< Library<string, BattleConfigurationDefinition> >.Instance.GetLibraryElement(m_NextBattleConfigurationId);
			}
			if (null != m_AdditionalBattleConfigurationId) {
				m_AdditionalBattleConfiguration = SingletonMonoBehaviour< Library<string, BattleConfigurationDefinition> >.Instance.GetLibraryElement(m_AdditionalBattleConfigurationId);
			}
			if (null != m_PlayerSummonControllerConfigurationId) {
				m_PlayerSummonControllerConfiguration = SingletonMonoBehaviour<Library<string, SummonControllerConfigurationDefinition> >.Instance.GetLibraryElement(m_PlayerSummonControllerConfigurationId);
			}
			if (null != m_EnemySummonControllerConfigurationId) {
				m_EnemySummonControllerConfiguration = SingletonMonoBehaviour<Library<string, SummonControllerConfigurationDefinition> >.Instance.GetLibraryElement(m_EnemySummonControllerConfigurationId);
			}
		}

		/// <summary>
		/// Validation failures are logged and checking continues, so one call reports every
		/// problem. Some checks only log and leave the return value true, so the result can be true
		/// even after a failure was logged.
		/// </summary>
		public override bool Validate() {
			bool success = true;

			// Local helper that logs each loot table id with no matching library entry; it does
			// not change success.
			void ValidateLootTables(IReadOnlyList<string> lootTables) {
				foreach (string lootTable in lootTables) {
					if (null == SingletonMonoBehaviour< Library<string, Table< LootOption, Reward<LootType> > > >.Instance.GetLibraryElement(lootTable)) {
						ValidationCheckUtils.LogValidationFail($"BattleConfiguration:{m_Id} has invalid loot table {lootTable}");
					}
				}
			}

			foreach (string playerActorClass in m_PlayerActors) {
				if (null == SingletonMonoBehaviour< Library<string, Actor.ActorDataClass> >.Instance.GetLibraryElement(playerActorClass)) {
					ValidationCheckUtils.LogValidationFail($"BattleConfiguration:{m_Id} has invalid player actor class {playerActorClass}");
					success = false;
				}
			}
			foreach (string enemyActorClass in m_EnemyActors) {
				if (null == SingletonMonoBehaviour< Library<string, Actor.ActorDataClass> >.Instance.GetLibraryElement(enemyActorClass)) {
					UnityEngine.Debug.LogErrorFormat("BattleConfiguration:{0} has invalid enemy actor class {1}", m_Id, enemyActorClass);
					success = false;
				}
			}
			foreach (string resultActorClass in m_ResultActors) {
				if (null == SingletonMonoBehaviour<Library<string, Actor.ActorDataClass> >.Instance.GetLibraryElement(resultActorClass)) {
					ValidationCheckUtils.LogValidationFail($"BattleConfiguration:{m_Id} has invalid result actor class {resultActorClass}");
					success = false;
				}
			}
			// Logs an error but leaves success unchanged; the same holds for the empty enemy list
			// check below.
			if (m_PlayerActors.Count > 0 && m_ResultActors.Count == 0) {
				UnityEngine.Debug.LogErrorFormat("BattleConfiguration:{0} has player actors but no result actors", m_Id);
			}
			if (m_EnemyActors.Count == 0) {
				UnityEngine.Debug.LogErrorFormat("BattleConfiguration:{0} has no enemy actors", m_Id);
			}

			// A non-null id with a null resolved reference means PostInit's lookup failed, or
			// PostInit has not run yet.
			if (null != m_NextBattleConfigurationId && null == m_NextBattleConfiguration) {
				ValidationCheckUtils.LogValidationFail($"BattleConfiguration:{m_Id} has invalid next battle configuration {m_NextBattleConfigurationId}");
				success = false;
			}
			// Fails when both a direct next battle and a next battle table are set, because
			// GetBattleConfiguration would use the direct one and never roll the table.
			if (null != m_NextBattleConfigurationId && null != m_NextBattleConfigurationTableId) {
				ValidationCheckUtils.LogValidationFail($"BattleConfiguration:{m_Id} has m_NextBattleConfigurationId and m_NextBattleConfigurationTableId {m_NextBattleConfigurationId}");
				success = false;
			}
			ValidateLootTables(m_CompleteLootTables);
			ValidateLootTables(m_IncompleteLootTables);
			ValidateLootTables(m_CompleteStoryLootTables);
			ValidateLootTables(m_IncompleteStoryLootTables);

			if (null != m_RunDataStatsId && null == m_RunDataStats) {
				ValidationCheckUtils.LogValidationFail(
					$"BattleConfiguration: {m_Id} has invalid RunDataStats {m_RunDataStatsId}]");
				success = false;
			}

			// Both flags force the battle's outcome, so having both is logged as a conflict.
			if (m_EndConditionsIsComplete && m_EndIsAlwaysComplete) {
				ValidationCheckUtils.LogValidationFail(
					$"BattleConfiguration: {m_Id} has both m_EndConditionsIsComplete and m_EndIsAlwaysComplete defined");
			}

			if (m_EndActorConditionClassIds.Count > 0
				&& ListUtils.IsEmpty(m_EndActorAllConditions)
				&& ListUtils.IsEmpty(m_EndActorAnyConditions)) {
				ValidationCheckUtils.LogValidationFail(
					$"BattleConfiguration: {m_Id} has m_EndActorConditionClassIds but no m_EndActorAllConditions or m_EndActorAnyConditions");
			}

			// Keeping combat containers is only meaningful when another battle follows, so it is
			// flagged when HasNextBattle is false.
			if (m_IsKeepCombatContainers && !HasNextBattle) {
				ValidationCheckUtils.LogValidationFail(
					$"BattleConfiguration: {m_Id} has m_IsKeepCombatContainers but no Next Battle");
			}

			if (null != m_BattleModifierOverrideId && null == m_BattleModifierOverride) {
				ValidationCheckUtils.LogValidationFail(
					$"BattleConfiguration:{m_Id} has invalid battle modfiier override id {m_BattleModifierOverrideId}");
				success = false;
			}

			if (m_IsRollBattleModifier && m_BattleModifierOverride != null) {
				ValidationCheckUtils.LogValidationFail(
					$"BattleConfiguration: {m_Id} has m_IsRollBattleModifier and m_BattleModifierOverrideId specified");
			}

			return success;
		}

		/// <summary>
		/// Has to run after the battle configuration tables are loaded, since the walk expands
		/// table ids into configurations. A loop exists if the chain of possible next battles leads
		/// back to this configuration's own id.
		/// </summary>
		public void PostBattleConfigurationTableLibraryLoadValidate() {
			List<string> possibleNextBattleConfigurationIds = new List<string>();
			ValidateNextBattleConfigurationSequence(possibleNextBattleConfigurationIds);

			// Check to see if loop exists
			if (possibleNextBattleConfigurationIds.Contains(m_Id)) {
				ValidationCheckUtils.LogValidationFail(
					$"BattleConfiguration: {m_Id} has a looping next battle configuration sequence");
			}
		}

		/// <summary>
		/// Recursively appends every reachable next-configuration id to the shared list. Example
		/// for A to B to A: A adds B and recurses; B adds A and recurses; A finds B already visited
		/// and stops. The list is then [B, A, B], and since it contains A the caller reports a
		/// loop.
		/// </summary>
		public void ValidateNextBattleConfigurationSequence(List<string> possibleNextBattleConfigurationIds) {
			bool hasNextBattleConfiguration = false;
			if (null != m_NextBattleConfigurationId) {
				// The visited check is taken before adding, so an id already reached is recorded
				// again but not expanded again; this is what stops infinite recursion on cycles.
				bool alreadyVisited = possibleNextBattleConfigurationIds.Contains(m_NextBattleConfigurationId);
				possibleNextBattleConfigurationIds.Add(m_NextBattleConfigurationId);
				BattleConfigurationDefinition nextBattleConfiguration = SingletonMonoBehaviour< Library<string, BattleConfigurationDefinition> >.Instance.GetLibraryElement(m_NextBattleConfigurationId);
				if(nextBattleConfiguration != null) {
					if (!alreadyVisited) {
						nextBattleConfiguration.ValidateNextBattleConfigurationSequence(possibleNextBattleConfigurationIds);
					}
					hasNextBattleConfiguration = true;
				}
			}
			// Every configuration a table could ever roll counts as a possible next battle; false
			// asks for all options, not only those valid right now.
			if (null != m_NextBattleConfigurationTableId) {
				HashSet<string> allPossibleNextBattleConfigurationIds = new HashSet<string>();
				LibraryBattleConfigurationTables.CollectAllPossibleConfigurations(m_NextBattleConfigurationTableId, false, allPossibleNextBattleConfigurationIds);
				foreach (string nextBattleConfigurationId in allPossibleNextBattleConfigurationIds) {
					BattleConfigurationDefinition nextBattleConfiguration = SingletonMonoBehaviour<Library<string, BattleConfigurationDefinition> >.Instance.GetLibraryElement(nextBattleConfigurationId);
					if (nextBattleConfiguration != null) {
						bool alreadyVisited = possibleNextBattleConfigurationIds.Contains(nextBattleConfigurationId);
						possibleNextBattleConfigurationIds.Add(nextBattleConfigurationId);
						hasNextBattleConfiguration = true;
						if (!alreadyVisited) {
							nextBattleConfiguration.ValidateNextBattleConfigurationSequence(possibleNextBattleConfigurationIds);
						}
					}
				}
			}

			// A configuration that leads to another battle must not grant incomplete-battle loot;
			// this is checked at every step of the walk, not only for the starting configuration.
			if (hasNextBattleConfiguration) {
				if (m_IncompleteLootTables.Count > 0 || m_IncompleteStoryLootTables.Count > 0) {
					ValidationCheckUtils.LogValidationFail(
						$"BattleConfiguration: {m_Id} has incomplete loot while having a next battle configuration");
				}
			}
		}

		/// <summary>
		/// Returns the linked configuration if PostInit resolved one; otherwise rolls the next
		/// battle table, and returns null if neither applies.
		/// </summary>
		public BattleConfigurationDefinition RollNextBattleConfiguration() {
			return GetBattleConfiguration(m_Id, m_NextBattleConfiguration, m_NextBattleConfigurationTableId);
		}
		public BattleConfigurationDefinition RollAdditionalBattleConfiguration() {
			BattleConfigurationDefinition battleConfigurationDefinition = null;
			// A test setting from text-based editor prefs overrides the normal pick when it names
			// an existing configuration; an unknown id is logged and the normal pick is used.
			string overrideBattleConfigurationId = TextBasedEditorPrefs.GetString(TextBasedEditorPrefsBaseType.BATTLE_TEST_ADDITIONAL_BATTLE_CONFIGURATION);
			if (!StringUtils.IsNullOrEmpty(overrideBattleConfigurationId)) {
				BattleConfigurationDefinition battleConfiguration =
					SingletonMonoBehaviour<Library<string, BattleConfigurationDefinition> >.Instance.GetLibraryElement(overrideBattleConfigurationId);
				if (null != battleConfiguration) {
					battleConfigurationDefinition = battleConfiguration;
				} else {
					UnityEngine.Debug.LogError("Battle Configuration: Invalid test additional battle configuration:[" + overrideBattleConfigurationId + "]");
				}
			}

			if (null == battleConfigurationDefinition) {
				battleConfigurationDefinition =
					GetBattleConfiguration(m_Id, m_AdditionalBattleConfiguration, m_AdditionalBattleConfigurationTableId);
			}

			return battleConfigurationDefinition;
		}

		/// <summary>
		/// The direct configuration wins over the table. Otherwise the table is rolled with the
		/// COMBAT random stream and the first rolled id is looked up. A successful roll that yields
		/// no ids returns null, and a failed roll logs the table id and returns null.
		/// </summary>
		private static BattleConfigurationDefinition GetBattleConfiguration(string id,
			BattleConfigurationDefinition battleConfiguration, string battleConfigurationTableId) {
			BattleConfigurationDefinition battleConfigurationDefinition = null;
			if (battleConfiguration != null) {
				battleConfigurationDefinition = battleConfiguration;
			} else if (!StringUtils.IsNullOrEmpty(battleConfigurationTableId)) {
				List<string> rolledBattleConfigurationId = new List<string>();
				bool success = LibraryBattleConfigurationTables.RollBattleConfiguration(
					battleConfigurationTableId,
					RandomIdentifier.COMBAT, rolledBattleConfigurationId, null
				);
				if (success) {
					if (rolledBattleConfigurationId.Count > 0) {
						battleConfigurationDefinition =
							SingletonMonoBehaviour<Library<string, BattleConfigurationDefinition> >.Instance.GetLibraryElement(
								rolledBattleConfigurationId[0]);
					}
				} else {
					UnityEngine.Debug.LogErrorFormat("BattleConfiguration: {0} has invalid Battle Configuration Table Id: {1}",
						id, battleConfigurationTableId);
				}
			}

			return battleConfigurationDefinition;
		}

		/// <summary>
		/// Example: a source using both table kinds with isComplete true returns the complete loot
		/// tables followed by the complete story loot tables. A source using neither returns an
		/// empty list.
		/// </summary>
		public List<string> GetLootTables(CombatSource combatSource, bool isComplete) {
			List<string> lootTables = new List<string>();
			if (combatSource.m_UseLootTables) {
				lootTables.AddRange(isComplete ? m_CompleteLootTables : m_IncompleteLootTables);
			}

			if (combatSource.m_UseStoryLootTables) {
				lootTables.AddRange(isComplete ? m_CompleteStoryLootTables : m_IncompleteStoryLootTables);
			}

			return lootTables;
		}

		/// <summary>
		/// Run-limit checks count history under this id.
		/// </summary>
		public string BattleConfigurationHistoryId {
			get => (null == m_BattleConfigurationHistoryIdOverride) ? m_Id : m_BattleConfigurationHistoryIdOverride;
		}

		public IReadOnlyList<ConditionDefinition> EndActorAnyConditions => m_EndActorAnyConditions;

		public IReadOnlyList<ConditionDefinition> EndActorAllConditions => m_EndActorAllConditions;

		public IReadOnlyList<string> EndConditionActorClassIds => m_EndActorConditionClassIds;

		public IReadOnlyList<EffectDefinition> HeroEffects => m_HeroEffects;
		public IReadOnlyList<EffectDefinition> EnemyEffects => m_EnemyEffects;
		public IReadOnlyList<EffectDefinition> ActorlessEffects => m_ActorlessEffects;
		public IReadOnlyList<EffectDefinition> ActorlessRoundStartEffects => m_ActorlessRoundStartEffects;
		public RunDataStats RunDataStats => m_RunDataStats;

		/// <summary>
		/// Uses IsNullOrEmpty, so an empty-string id counts as no next battle here.
		/// </summary>
		public bool HasNextBattle {
			get => !StringUtils.IsNullOrEmpty(m_NextBattleConfigurationId) || !StringUtils.IsNullOrEmpty(m_NextBattleConfigurationTableId);
		}

		public bool HasAdditionalBattle {
			get => !StringUtils.IsNullOrEmpty(m_AdditionalBattleConfigurationId) || !StringUtils.IsNullOrEmpty(m_AdditionalBattleConfigurationTableId);
		}

		public SummonControllerConfigurationDefinition PlayerSummonControllerConfiguration => m_PlayerSummonControllerConfiguration;
		public SummonControllerConfigurationDefinition EnemySummonControllerConfiguration => m_EnemySummonControllerConfiguration;

		public BattleModifierDefinition BattleModifierOverride => m_BattleModifierOverride;

		public readonly string m_endBossCinematicName;
	}

	/// <summary>
	/// A weighted table entry whose id is either a battle configuration id or a nested table id,
	/// depending on m_type.
	/// </summary>
	public class BattleConfigurationOption : ConditionTableOption<BattleConfigurationOption, string> {
		public static BattleConfigurationOption Parse(string chanceString, string qtyString, string id, string tagsString, string tableId,
			string conditionId, string typeString ) {
			return new BattleConfigurationOption(chanceString, qtyString, id, tagsString, tableId, conditionId, typeString);
		}


		private BattleConfigurationOptionType m_type = BattleConfigurationOptionType.BATTLE_CONFIGURATION;
		public BattleConfigurationOption(string chanceString, string qtyString, string id, string tagsString, string tableId,
			string conditionId, string typeString) : base(chanceString, qtyString, id, tagsString, tableId, conditionId) {
			// The CSV type string is converted to one of the BattleConfigurationOptionType values;
			// Validate checks the result for null.
			m_type = CustomEnum<BattleConfigurationOptionType>.Cast(typeString);
		}

		/// <summary>
		/// BATTLE_CONFIGURATION adds its own id, SUB_TABLE rolls the nested table into the same
		/// output list, and NOTHING adds no id but still reports success; any other type returns
		/// false.
		/// </summary>
		public override bool Collect(Math.IRandomIdentifierContainer randomIdentifierContainer, List<string> outEvent) {
			bool success = false;
			if (BattleConfigurationOptionType.BATTLE_CONFIGURATION == m_type) {
				outEvent.Add(m_Id);
				success = true;
			} else if (BattleConfigurationOptionType.SUB_TABLE == m_type) {
				success = LibraryBattleConfigurationTables.RollBattleConfiguration(m_Id, randomIdentifierContainer, outEvent, null);
			} else if (BattleConfigurationOptionType.NOTHING == m_type) {
				success = true; // No reward is a success to collecting rewards
			}

			return success;
		}
		/// <summary>
		/// Same as the overload above, except the extra check is passed down when rolling a nested
		/// table; a direct configuration id is added without being checked.
		/// </summary>
		public override bool Collect(Math.IRandomIdentifierContainer randomIdentifierContainer, List<string> outEvent, Func<string, bool> additionalCheck) {
			bool success = false;
			if (BattleConfigurationOptionType.BATTLE_CONFIGURATION == m_type) {
				outEvent.Add(m_Id);
				success = true;
			} else if (BattleConfigurationOptionType.SUB_TABLE == m_type) {
				success = LibraryBattleConfigurationTables.RollBattleConfiguration(m_Id, randomIdentifierContainer, outEvent, additionalCheck);
			} else if (BattleConfigurationOptionType.NOTHING == m_type) {
				success = true; // No reward is a success to collecting rewards
			}

			return success;
		}

		/// <summary>
		/// Collects every id this option could produce; NOTHING contributes none, and nested tables
		/// are expanded recursively with the same validity filter.
		/// </summary>
		public override void CollectAllPossible(bool isValidOnly, HashSet<string> outAll) {
			if (BattleConfigurationOptionType.BATTLE_CONFIGURATION == m_type) {
				outAll.Add(m_Id);
			} else if (BattleConfigurationOptionType.SUB_TABLE == m_type) {
				LibraryBattleConfigurationTables.CollectAllPossibleConfigurations(m_Id, isValidOnly, outAll);
			}
		}

		/// <summary>
		/// Starts from the base validity and can only narrow it further.
		/// </summary>
		public override bool GetIsValidOption(bool checkConditions, bool checkUnlocks, ref bool isExclusive) {
			bool isValid = false;
			if (base.GetIsValidOption(checkConditions, checkUnlocks, ref isExclusive)) {
				isValid = true;
				// A nested table counts only when it is unlocked, and only if unlock checks are
				// requested; a missing table is not treated as invalid here.
				if (BattleConfigurationOptionType.SUB_TABLE == m_type) {
					Table<BattleConfigurationOption, string> subTable = SingletonMonoBehaviour< Library<string, Table<BattleConfigurationOption, string>> >.Instance.GetLibraryElement(m_Id);
					if (null != subTable) {
						if (checkUnlocks) {
							isValid &= subTable.GetIsUnlocked();
						}
					}
				} else if (BattleConfigurationOptionType.BATTLE_CONFIGURATION == m_type) {
					BattleConfigurationDefinition battleConfiguration = SingletonMonoBehaviour<Library<string, BattleConfigurationDefinition>>.Instance.GetLibraryElement(m_Id);
					// The run limit applies only when it is positive and a run is in progress.
					// Example: with m_RunLimit 2 and a history count of 2, the option is invalid;
					// with a count of 1, it stays valid.
					if (null != battleConfiguration && battleConfiguration.m_RunLimit > 0 && SingletonMonoBehaviour<RunBhv>.IsInitialized && SingletonMonoBehaviour<RunBhv>.Instance.IsRunStarted) {
						int encounterHistoryCount = SingletonMonoBehaviour<RunBhv>.Instance.RunManager.GetBattleConfigurationHistoryCount(battleConfiguration.BattleConfigurationHistoryId);
						isValid &= encounterHistoryCount < battleConfiguration.m_RunLimit;
					}
				}
			}
			return isValid;
		}
		/// <summary>
		/// Missing configurations or nested tables are logged but do not change the result returned
		/// by the base check.
		/// </summary>
		public override bool Validate() {
			bool success = base.Validate();

			if (BattleConfigurationOptionType.BATTLE_CONFIGURATION == m_type) {
				BattleConfigurationDefinition battleConfiguration = SingletonMonoBehaviour<Library<string, BattleConfigurationDefinition>>.Instance.GetLibraryElement(m_Id);
				if (null == battleConfiguration) {
					UnityEngine.Debug.LogErrorFormat("BattleConfigurationOption: {0} has invalid battle configuration {1}", m_TableId, m_Id);
				}
			} else if (BattleConfigurationOptionType.SUB_TABLE == m_type) {
				if (null == SingletonMonoBehaviour<Library<string, Table< BattleConfigurationOption, string> >>.Instance.GetLibraryElement(m_Id)) {
					UnityEngine.Debug.LogErrorFormat("BattleConfigurationOption: {0} has invalid sub table {1}", m_TableId, m_Id);
				}
			}
			else if (null == m_type) {
				// Reached when the CSV type string did not match any
				// BattleConfigurationOptionType.
				UnityEngine.Debug.LogErrorFormat("BattleConfigurationOption: {0} has invalid type", m_TableId);
			}

			return success;
		}

		/// <summary>
		/// Adds, for each tag, the run's BATTLE_CONFIGURATION_CHANCE stat for that tag, skipping
		/// values of 0 or less. Example: tag stats 0.1 and -0.2 give 0.1.
		/// </summary>
		protected override float GetAdditionalChance() {
			float additionalChance = 0;

			if(null != m_Tags) {
				foreach (string tag in m_Tags) {
					float value = SingletonMonoBehaviour<RunBhv>.Instance.RunManager.GetStatValue(RunStatType.BATTLE_CONFIGURATION_CHANCE, tag);
					if (value > 0) {
						additionalChance += value;
					}
				}
			}
			return additionalChance;
		}
	}

	/// <summary>
	/// String-keyed enum; these names are the values matched against the type column when an option
	/// is built.
	/// </summary>
	public class BattleConfigurationOptionType : CustomEnum<BattleConfigurationOptionType> {
		public BattleConfigurationOptionType(string name) : base(name) { }
		[Utils.Attributes.StaticInitializer]
		public static readonly BattleConfigurationOptionType BATTLE_CONFIGURATION = new BattleConfigurationOptionType("battle_config");
		public static readonly BattleConfigurationOptionType SUB_TABLE = new BattleConfigurationOptionType("sub_table");
		public static readonly BattleConfigurationOptionType NOTHING = new BattleConfigurationOptionType("nothing");

	}
}
