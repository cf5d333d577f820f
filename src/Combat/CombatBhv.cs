/*
 * Runs the combat game mode as a singleton. On entering COMBAT it either restores a battle and
 * arena from save JSON or builds a new battle from the run's combat scenario configuration and any
 * editor-pref test overrides. In both cases it then spawns actor game objects in coroutines and
 * registers event listeners. MoveNext advances the battle one step at a time, and most other
 * public members read through to the battle with neutral defaults when none exists. The shared
 * load-wait instruction is filled by the spawning coroutines, so IsBattleRunning stays false while
 * any actor loads. On exiting COMBAT it exits the battle, destroys the arena and removes the
 * listeners.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Code.Actor;
using ActorController = Assets.Code.Actor.ActorController;
using Assets.Code.Actor.Events;
using Assets.Code.Actor.Queries;
using Assets.Code.Campaign;
using Assets.Code.Combat.BattleConfiguration;
using Assets.Code.Combat.BattleModifier;
using Assets.Code.Combat.Presentation;
using Assets.Code.Combat.Summon;
using Assets.Code.Combat.Test;
using Assets.Code.Combat.Events;
using Assets.Code.Effect;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Library;
using Assets.Code.Profile;
using Assets.Code.Run;
using Assets.Code.Source;
using Assets.Code.Story;
using Assets.Code.UI;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Queries;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Assets.Code.Combat
{
    public class CombatBhv : SingletonMonoBehaviour<CombatBhv>,
        IGameModeEnterStart,
        IGameModeExitComplete
    {
        /// <summary>
        /// Per-team test override read from editor prefs. The actor string is a comma-separated
        /// list of actor entries whose spaces StartCombat strips. The controller string is parsed
        /// as an ActorControllerType only when it is non-empty.
        /// </summary>
        private class BattleTestTeamParameters
        {
            public string m_ActorClassesString;
            public string m_ControllerTypeString;
        }
        
        /// <summary>
        /// SaveToJson and LoadFromJson share these keys, so changing one stops saved combats from
        /// loading their battle or arena section.
        /// </summary>
        private const string JSON_KEY_BATTLE = "battle";
        private const string JSON_KEY_ARENA = "arena";

        /// <summary>
        /// Null outside combat. StartCombat or LoadFromJson sets it and EndCombat clears it; most
        /// accessors below check it before use.
        /// </summary>
        private Battle m_Battle;
        private Arena m_Arena;

        /// <summary>
        /// Created in SpawnActors for the initial actors and reused by SpawnActor for actors added
        /// mid-battle, so both feed ActorsAreLoading.
        /// </summary>
        private WaitForActorsToLoad m_WaitForActorsToLoadInstruction;

        protected override void Initialize()
        {
            base.Initialize();
        }

        protected override void DoShutdown()
        {
            // Nothing to shutdown.
        }

        /// <summary>
        /// Performs one Update(0) and reports the state afterwards. It returns INACTIVE if there is
        /// no battle, if actors are still loading, or if the battle was inactive before or after
        /// the update. For example, if the update ends the battle, GetIsActive turns false and
        /// INACTIVE is returned instead of the last state.
        /// </summary>
        public BattleState MoveNext()
        {
            BattleState returnBattleState = BattleState.INACTIVE;

            if (IsBattleRunning && m_Battle.GetIsActive())
            {
                m_Battle.Update(0);
                if (m_Battle.GetIsActive())
                {
                    returnBattleState = m_Battle.CurrentBattleState;
                }
            }

            return returnBattleState;
        }

        /// <summary>
        /// Unlike the accessors below, this does not check for a missing battle, so callers must
        /// call it only while a battle exists.
        /// </summary>
        public BattleState GetNextState()
        {
            return m_Battle.NextBattleState;
        }

        //-----------------------------------------------
        // Event Handling
        //-----------------------------------------------

        private void AddEventListeners()
        {
            // Listeners are added only in PostCreate, after a battle exists, and removed in
            // EndCombat. This list and RemoveEventListeners must name the same handlers.
            EventManager.AddListener<EventCreateActor>(HandleEventCreateActor, false, 100);
            EventManager.AddListener<QuerySelectedActor>(Handle_QuerySelectedActor);
            EventManager.AddListener<EventBattleResult>(HandleEventBattleResult);
            EventManager.AddListener<QueryIsPauseMenuBlocked>(HandleQueryIsPauseMenuBlocked);
        }

        private void RemoveEventListeners()
        {
            EventManager.RemoveListener<EventCreateActor>(HandleEventCreateActor);
            EventManager.RemoveListener<QuerySelectedActor>(Handle_QuerySelectedActor);
            EventManager.RemoveListener<EventBattleResult>(HandleEventBattleResult);
            EventManager.RemoveListener<QueryIsPauseMenuBlocked>(HandleQueryIsPauseMenuBlocked);
        }

        /// <summary>
        /// Places an actor into the running battle. It either takes the guid the event supplies or
        /// creates a fresh instance, never reusing one here. It writes the guid back onto the event
        /// for the sender to read, then spawns the game object asynchronously.
        /// </summary>
        private void HandleEventCreateActor(EventCreateActor createActorEvent)
        {
            uint actorGuid = 0;

            if (createActorEvent.ReuseExistingActor)
            {
                actorGuid = createActorEvent.m_ExistingActorGuid;
            }
            else
            {
                actorGuid = CreateActor(createActorEvent.m_NewActorClassId, false);
            }

            // A zero guid is treated as no actor, so nothing is written back and nothing spawns.
            if (actorGuid > 0)
            {
                createActorEvent.m_CreatedActorGuid = actorGuid;
                StartCoroutine(SpawnActor(createActorEvent.m_CreatedActorGuid, createActorEvent.m_TeamIndex,
                    createActorEvent.m_TeamPosition, createActorEvent.m_StartSpawnAnimation,
                    createActorEvent.m_IsSummonWave));
            }
        }

        /// <summary>
        /// Grants the story choice's unlock to the current profile only when the result completes
        /// the battle sequence. The story choice id is recorded with the unlock; intermediate
        /// battles grant nothing.
        /// </summary>
        private void HandleEventBattleResult(EventBattleResult battleResultEvent)
        {
            if (battleResultEvent.m_BattleResult.IsBattleSequenceComplete)
            {
                CombatScenarioData combatScenarioData = RunBhv.Instance.CombatScenarioData;

                if (combatScenarioData != null && combatScenarioData.m_StoryChoice != null &&
                    combatScenarioData.m_StoryChoice.GetHasUnlock())
                {
                    ProfileBhv.Instance.GetCurrentProfile().AddUnlock(combatScenarioData.m_StoryChoice.GetUnlockId(),
                        combatScenarioData.m_StoryChoice.m_Id);
                }
            }
        }

        /// <summary>
        /// Blocks the pause menu when the current state is not valid for pause. It also blocks when
        /// the state is valid but the dungeon confirmation dialog is open. Otherwise no blocker is
        /// added.
        /// </summary>
        private void HandleQueryIsPauseMenuBlocked(QueryIsPauseMenuBlocked queryIsPauseMenuBlocked)
        {
            if (CurrentBattleState != null)
            {
                bool addBlocker = false;

                if (CurrentBattleState.m_IsValidForPause)
                {
                    if (CommonUiBhv.Instance.IsDungeonConfirmationDialogActive())
                    {
                        addBlocker = true;
                    }
                }
                else
                {
                    addBlocker = true;
                }

                if (addBlocker)
                {
                    queryIsPauseMenuBlocked.AddBlocker(this);
                }
            }
        }

        /// <summary>
        /// Answers with the battle's current actor, or null when no battle exists.
        /// </summary>
        private void Handle_QuerySelectedActor(QuerySelectedActor query)
        {
            query.SelectedActor = GetCurrentActor();
        }

        //-----------------------------------------------
        // Serialization
        //-----------------------------------------------
        public JToken SaveToJson()
        {
            // Assumes both battle and arena exist; each is serialised under its own key.
            JObject jsonBattle = new JObject()
            {
                {JSON_KEY_BATTLE, m_Battle.ToJson()},
                {JSON_KEY_ARENA, m_Arena.ToJson()}
            };

            return jsonBattle;
        }

        /// <summary>
        /// Rebuilds both objects from their keyed sections. WasLoadedFromSave lets other code tell
        /// a restored battle from a freshly started one.
        /// </summary>
        public void LoadFromJson(JObject jObject)
        {
            m_Battle = new Battle(jObject.GetValue(JSON_KEY_BATTLE));
            m_Arena = new Arena(jObject.GetValue(JSON_KEY_ARENA));

            WasLoadedFromSave = true;
        }

        //-----------------------------------------------
        // Actor Management
        //-----------------------------------------------
        private uint CreateActor(string actorDataId, bool useExistingActorIfNecessary)
        {
            // When useExistingActorIfNecessary is set, the request goes through the library's
            // CreateActorIfNecessary. Otherwise it always goes through CreateActor. Callers treat
            // a returned 0 as no actor.
            uint actorGuid = 0;
            if (useExistingActorIfNecessary)
            {
                actorGuid = LibraryActors.LibraryActorsInstance.CreateActorIfNecessary(actorDataId);
            }
            else
            {
                actorGuid = LibraryActors.LibraryActorsInstance.CreateActor(actorDataId);
            }

            return actorGuid;
        }

        /// <summary>
        /// The battle must be built or loaded before PostCreate, because PostCreate spawns actors
        /// from m_Battle and registers listeners that read it.
        /// </summary>
        public void OnGameModeEnterStart(GameModeType enteringGameMode, bool isLoad)
        {
            if (enteringGameMode == GameModeType.COMBAT)
            {
                if (isLoad)
                {
                    // The load result is not checked here; if loading leaves m_Battle null,
                    // PostCreate is skipped below.
                    SaveUtils.TryLoadCombat(isValidationOnly: false);
                }
                else
                {
                    StartCombat();
                }

                // PostCreate is skipped when StartCombat returned early without building a battle.
                if (m_Battle != null)
                {
                    PostCreate();
                }
            }
        }

        public void OnGameModeExitComplete(GameModeType exitingGameMode)
        {
            // Teardown runs only when leaving COMBAT, after the exit has completed.
            if (exitingGameMode == GameModeType.COMBAT)
            {
                EndCombat();
            }
        }

        [ContextMenu("Start Combat")]
        public void StartCombat()
        {
            // These test flags are read once. When both are set, the coverage test wins over the
            // all-skills test in the controller choice below.
            bool runCoverageTest =
                TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.BATTLE_RUN_COVERAGE_TEST);
            bool coverageTestAllSkills =
                TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.BATTLE_COVERAGE_TEST_ALL_SKILLS);

            string textFileToAdd =
                TextBasedEditorPrefs.GetString(TextBasedEditorPrefsBaseType
                    .BATTLE_COVERAGE_ADDED_EDITOR_PREF_FILE);
            // Merges an optional extra prefs file, given relative to Application.dataPath, before
            // any of the team prefs below are read, so its values take part in team setup.
            if (textFileToAdd.Length > 0)
            {
                TextBasedEditorPrefs.ParseTextFile(Application.dataPath + "/" + textFileToAdd, isAdditive: true);
            }
            
            // Entry i applies to team i. A null entry, or a missing one when the list is shorter,
            // means team i uses the configuration.
            IReadOnlyList<BattleTestTeamParameters> battleTestTeamParameters = GatherBattleTestTeams();

            BattleTeams.Parameters battleTeamsParameters = new BattleTeams.Parameters();

            BattleConfigurationDefinition battleConfigurationDefinition = null;
            if (RunBhv.Instance.CombatScenarioData != null)
            {
                battleConfigurationDefinition =
                    RunBhv.Instance.CombatScenarioData.CurrentBattleConfiguration;
            }
            else
            {
                Debug.LogError("Combat scenario data not set or not loaded when trying to start combat ");
            }
            
            // With no configuration, combat stops before m_Battle is assigned, so
            // OnGameModeEnterStart skips PostCreate and no listeners are added.
            if (battleConfigurationDefinition != null)
            {
                EventBattleConfigurationSelected.Trigger(battleConfigurationDefinition);
            }
            else
            {
                Debug.LogError("Could not start combat, no Battle Configuration to retrieve");
                return;
            }
            
            // Actors of the optional additional configuration are not created now; they are only
            // appended as additional class ids on each team.
            BattleConfigurationDefinition additionalBattleConfigurationDefinition = null;

            if (RunBhv.Instance.CombatScenarioData != null) {
                additionalBattleConfigurationDefinition =
                    RunBhv.Instance.CombatScenarioData.AdditionalBattleConfiguration;
            }

            
            // The team count comes from the arena layout, not from the battle configuration.
            int numTeams = ArenaBhv.Instance.GetNumberOfTeams();
            for (int i = 0; i < numTeams; i++)
            {
                BattleTeams.Parameters.TeamParameters teamParameters = new BattleTeams.Parameters.TeamParameters();

                // Each team has 4 slots; actor sizes consume them in CreateActorOnTeamParameters
                // and the coverage loop below.
                teamParameters.m_TeamSize = 4;

                BattleTestTeamParameters battleTestTeamParameter = i < battleTestTeamParameters.Count ? battleTestTeamParameters[i] : null;
                // Team 0 is the player side, and every other index uses the enemy settings.
                bool isPlayerSummonConfiguration = i == 0;
                string testSummonControllerConfigurationId = TextBasedEditorPrefs.GetString(isPlayerSummonConfiguration ? TextBasedEditorPrefsBaseType.BATTLE_TEST_PLAYER_SUMMON_CONTROLLER : TextBasedEditorPrefsBaseType.BATTLE_TEST_ENEMY_SUMMON_CONTROLLER );

                // A summon controller id from editor prefs overrides the configuration. An unknown
                // id logs an error and leaves the field null, so the configuration value is used
                // below.
                if (!StringUtils.IsNullOrEmpty(testSummonControllerConfigurationId))
                {
                    SummonControllerConfigurationDefinition summonControllerDef =
                        SingletonMonoBehaviour<Library<string, SummonControllerConfigurationDefinition>>.Instance
                            .GetLibraryElement(testSummonControllerConfigurationId);
                    if (summonControllerDef != null)
                    {
                        teamParameters.m_SummonControllerConfiguration = summonControllerDef;
                    }
                    else
                    {
                        Debug.LogError("Summon Controller: Invalid test summon controller configuration [" +
                                       testSummonControllerConfigurationId + "]");
                    }
 
                }

                if (teamParameters.m_SummonControllerConfiguration == null)
                {
                    teamParameters.m_SummonControllerConfiguration = isPlayerSummonConfiguration
                        ? battleConfigurationDefinition.PlayerSummonControllerConfiguration
                        : battleConfigurationDefinition.EnemySummonControllerConfiguration;
                }
                
                // No test override for this team: the controller type and actor list come from the
                // test flags and the configuration.
                if (battleTestTeamParameter == null)
                {
                    if (runCoverageTest)
                    {
                        teamParameters.m_ActorControllertype = ActorController.ActorControllerType.TEST;
                        teamParameters.m_AutomatedTestState =
                            new BattleAutomatedCoverageTestState(isPlayerSummonConfiguration);
                    }
                    else if (coverageTestAllSkills)
                    {
                        teamParameters.m_ActorControllertype = ActorController.ActorControllerType.SEQUENTIAL_SKILL_TEST;
                        teamParameters.m_AutomatedTestState =
                            new BattleAutomatedCoverageTestState(isPlayerSummonConfiguration);
                    }
                    else if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType
                                 .BATTLE_TEST_ALWAYS_ACTOR_CONTROLLER_INPUT))
                    {
                        teamParameters.m_ActorControllertype = ActorController.ActorControllerType.INPUT;
                    }
                    else
                    {
                        teamParameters.m_ActorControllertype = BattleTeams.GetDefaultActorControllerType(i);
                    }

                    // Coverage fill pops actors from the test state, keeping those that fit in the
                    // space left and pushing the rest back. For example, with 4 slots, a size-3
                    // actor is kept (1 left), a size-2 actor goes back, and a size-1 actor is kept
                    // (0 left), ending the loop.
                    if ((runCoverageTest || coverageTestAllSkills) &&
                        !TextBasedEditorPrefs.GetBool(
                            TextBasedEditorPrefsBaseType.BATTLE_COVERAGE_TEST_BATTLE_CONFIGURATIONS))
                    {
                        int spaceLeft = 4;
                        List<string> actorDataIds = new List<string>();
                        while (spaceLeft > 0)
                        {
                            string nextActorDataId = teamParameters.m_AutomatedTestState.PopActor();
                            ActorDataClass actorDataClass =
                                SingletonMonoBehaviour<Library<string, ActorDataClass>>.Instance.GetLibraryElement(
                                    nextActorDataId);
                            if (actorDataClass.m_Size <= spaceLeft)
                            {
                                actorDataIds.Add(nextActorDataId);
                                spaceLeft -= actorDataClass.m_Size;
                            }
                            else
                            {
                                teamParameters.m_AutomatedTestState.AddActor(nextActorDataId);
                            }

                        }

                        // The selection already fits the 4 slots, so oversize is allowed and fresh
                        // instances are created.
                        CreateActorOnTeamParameters(actorDataIds, false, null, teamParameters, false, true);
                    }
                    else if (isPlayerSummonConfiguration)
                    {
                        if (battleConfigurationDefinition != null)
                        {
                            // Player actors may reuse existing instances and may exceed the 4
                            // slots. Additional-configuration player actors are passed as deferred
                            // ids.
                            CreateActorOnTeamParameters(battleConfigurationDefinition.m_PlayerActors, battleConfigurationDefinition.m_PlayerRandomOrder, additionalBattleConfigurationDefinition != null ? additionalBattleConfigurationDefinition.m_PlayerActors : null, teamParameters, true, true);
                        }

                        // If player battleConfigurationDefinition does not have a list of actor then populate it as if it was the roster reserve.
                        if (ListUtils.IsEmpty(teamParameters.m_Guids))
                        {
                            // Fills the team with the roster's PARTY actors when the configuration
                            // produced none.
                            teamParameters.m_Guids.AddRange(
                                SingletonMonoBehaviour<CampaignBhv>.Instance.Roster.GetActorGuids(
                                    RosterStatusType.PARTY));
                        }
                    }
                    else
                    {
                        if (battleConfigurationDefinition != null)
                        {
                            // Enemy actors are always fresh instances and limited to 4 slots;
                            // those that do not fit become additional class ids.
                            CreateActorOnTeamParameters(battleConfigurationDefinition.m_EnemyActors, battleConfigurationDefinition.m_EnemyRandomOrder, additionalBattleConfigurationDefinition != null ? additionalBattleConfigurationDefinition.m_EnemyActors : null, teamParameters);
                        }
                    }
                }
                else
                {
                    // Test override: spaces are removed and the list split on commas, so "a, b"
                    // becomes ["a","b"]. Only the player team reuses existing instances.
                    List<string> actorClasses =
                        new List<string>(battleTestTeamParameter.m_ActorClassesString.Replace(" ", string.Empty)
                            .Split(','));
                    CreateActorOnTeamParameters(actorClasses, false, null, teamParameters, isPlayerSummonConfiguration);

                    // The always-input pref takes precedence over the team's own controller
                    // string.
                    if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType
                            .BATTLE_TEST_ALWAYS_ACTOR_CONTROLLER_INPUT))
                    {
                        teamParameters.m_ActorControllertype = ActorController.ActorControllerType.INPUT;
                    }
                    else if (battleTestTeamParameter.m_ControllerTypeString.Length > 0)
                    {
                        Enum.TryParse(battleTestTeamParameter.m_ControllerTypeString,
                            out teamParameters.m_ActorControllertype);
                    }
                }

                // A team with no actors is left out of the battle parameters, so later teams move
                // up in m_TeamParameters.
                if (teamParameters.m_Guids.Count > 0)
                {
                    if (battleConfigurationDefinition != null)
                    {
                        // Configuration effects for this side are wrapped with a COMBAT source and
                        // the configuration id.
                        foreach (EffectDefinition effectDefinition in isPlayerSummonConfiguration
                            ? battleConfigurationDefinition.HeroEffects
                            : battleConfigurationDefinition.EnemyEffects)
                        {
                            teamParameters.m_BattleconfigurationEffects.Add(new SourceDefinition<EffectDefinition>(
                                effectDefinition, SourceType.COMBAT, battleConfigurationDefinition.m_Id));
                        }
                    }

                    if (RunBhv.Instance.CombatScenarioData != null)
                    {
                        StoryChoiceDefinition storyChoiceDefinition =
                            RunBhv.Instance.CombatScenarioData.m_StoryChoice;
                        if (storyChoiceDefinition != null && storyChoiceDefinition.StoryDataEffects != null)
                        {
                            // Groups matching this side's effect type go to the team.
                            // SELECTION_ACTOR_COMBAT groups are checked separately and are added,
                            // with the scenario's story actor guid, to every team that has actors.
                            StoryDataEffectType teamEffectType = isPlayerSummonConfiguration
                                ? StoryDataEffectType.PARTY_ACTOR_COMBAT
                                : StoryDataEffectType.ENEMY_ACTOR;
                            foreach (EffectGroup<StoryDataEffectType> storyEffectGroup in storyChoiceDefinition
                                .StoryDataEffects.EffectGroups)
                            {
                                if (storyEffectGroup.m_EffectType == teamEffectType)
                                {
                                    teamParameters.m_TeamStoryEffectGroups.Add(storyEffectGroup);
                                }

                                if (storyEffectGroup.m_EffectType ==
                                    StoryDataEffectType.SELECTION_ACTOR_COMBAT)
                                {
                                    teamParameters.m_SelectionStoryChoiceActorGuid =
                                        RunBhv.Instance.CombatScenarioData.m_StoryActorGuid;
                                    teamParameters.m_SelectionActorStoryEffectGroups.Add(storyEffectGroup);
                                }
                            }
                        }
                    }

                    battleTeamsParameters.m_TeamParameters.Add(teamParameters);
                }
            }

            BattleTurnOrder.Parameters battleTurnOrderParameters = new BattleTurnOrder.Parameters();
            // The ambush team index comes only from editor prefs.
            battleTurnOrderParameters.m_AmbushTeamIndex =
                TextBasedEditorPrefs.GetInt(TextBasedEditorPrefsBaseType.BATTLE_TEST_AMBUSH_TEAM_INDEX);
            
            // The battle modifier is rolled once per battle from the configuration.
            BattleModifierDefinition battleModifierDefinition = BattleModifierCalculation.RollBattleModifier(battleConfigurationDefinition);
 
            BattleParameters battleParameters = new BattleParameters(battleTeamsParameters, battleTurnOrderParameters, battleModifierDefinition);
            // m_Battle is assigned only at the end, so an early return above leaves it null.
            m_Battle = new Battle(battleParameters);
            m_Arena = new Arena();
            WasLoadedFromSave = false;
        }

        private void PostCreate()
        {
            // Spawning runs as a coroutine, so listeners are registered before the actors finish
            // loading.
            StartCoroutine(SpawnActors());
            AddEventListeners();
        }

        public bool? AttemptRetreat()
        {
            // Null means there is no battle; otherwise it holds the battle's answer on whether
            // retreat is allowed.
            bool? returnBattleAllowsExit = null;
            if (m_Battle != null)
            {
                returnBattleAllowsExit = m_Battle.AttemptRetreat();
            }

            return returnBattleAllowsExit;
        }

        public void ForceEndCombat(bool isForceComplete)
        {
            // Does nothing when no battle exists.
            if (m_Battle != null)
            {
                m_Battle.ForceEnd(isForceComplete);
            }
        }

        private void CreateActorOnTeamParameters(IReadOnlyList<string> actorDataIds, bool isRandomOrder, IReadOnlyList<string> additionalActorDataIds,
            BattleTeams.Parameters.TeamParameters teamParameters, bool useExistingActorIfExists = false, bool allowOversizeTeam = false)
        {
            // Counts down the remaining slots. It is reduced for every entry, including deferred
            // ones and those created under allowOversizeTeam.
            int dudeSpace = teamParameters.m_TeamSize;
            List<string> copiedActorDataIds = new List<string>();
            // A copy is made so that shuffling never reorders the caller's configuration list.
            copiedActorDataIds.AddRange(actorDataIds);

            if (isRandomOrder)
            {
                copiedActorDataIds.Randomize(RandomIdentifier.COMBAT);
            }
            
            foreach (string editorPrefEntry in copiedActorDataIds)
            {
                int actorDataSize = 1;
                string actorDataId;
                string actorPaletteId;
                // Each entry is split into an actor data id and a palette id.
                ActorUtils.ParseEditorPrefEntry(editorPrefEntry,out actorDataId, out actorPaletteId);
                // Size comes from the base data class and defaults to 1 when none is found. For
                // example, with 4 slots and sizes 2, 3, 1: the first is created (2 left), the
                // second deferred (-1 left), and the third deferred as well.
                ActorDataClass actorDataClass = GetOriginalDataClass(actorDataId);
                if (actorDataClass != null)
                {
                    actorDataSize = actorDataClass.m_Size;
                }

                bool createActor = false;
                if (allowOversizeTeam)
                {
                    createActor = true;
                }
                else
                {
                    createActor = dudeSpace >= actorDataSize;
                }

                if (createActor)
                {
                    uint actorGuid = CreateActor(actorDataId,
                        useExistingActorIfExists);
                    // If the library returns a guid already on this team, such as for a repeated
                    // data id, a fresh instance is created so each entry is a distinct actor.
                    if (useExistingActorIfExists && teamParameters.m_Guids.Contains(actorGuid))
                    {
                        actorGuid = CreateActor(actorDataId, false);
                    }

                    if (actorGuid > 0)
                    {
                        teamParameters.m_Guids.Add(actorGuid);
                    }

                    SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(actorGuid)
                        .SetActorPalette(actorPaletteId);
                    
                    
                }
                else
                {
                    // Entries that do not fit are kept as class ids rather than created instances.
                    teamParameters.m_AdditionalActorClassIds.Add(actorDataId);
                }

                dudeSpace -= actorDataSize;
            }

            if (additionalActorDataIds != null)
            {
                // Additional-configuration ids are appended after any deferred ones.
                teamParameters.m_AdditionalActorClassIds.AddRange(additionalActorDataIds);
            }
        }

        public bool GetHasCurrentActor()
        {
            // Most accessors below return false, 0, null or INACTIVE when no battle exists.
            bool returnOtherwise = false;
            if (m_Battle != null)
            {
                returnOtherwise = m_Battle.GetHasCurrentActor();
            }

            return returnOtherwise;
        }

        /// <summary>
        /// Reads the shared instruction set up by SpawnActors.
        /// </summary>
        public bool ActorsAreLoading => m_WaitForActorsToLoadInstruction.keepWaiting;
        public bool IsBattleLoading => ActorsAreLoading;

        /// <summary>
        /// MoveNext relies on this to stop advancing while any actor is still loading.
        /// </summary>
        public bool IsBattleRunning => m_Battle != null && !IsBattleLoading;

        public bool WasLoadedFromSave { get; private set; }

        public ActorInstance GetCurrentActor()
        {
            ActorInstance returnActorInstance = null;
            if (m_Battle != null)
            {
                uint actorGuid = m_Battle.GetCurrentActorGuid();
                returnActorInstance = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(actorGuid);
            }

            return returnActorInstance;
        }
        
        public uint GetCurrentActorGuid()
        {
            uint currentActorGuid = 0;
            if (m_Battle != null)
            {
                currentActorGuid = m_Battle.GetCurrentActorGuid();
            }

            return currentActorGuid;
        }

        public int GetCurrentActorTeamIndex()
        {
            // Returns 0 with no battle, which cannot be told apart from team 0.
            int currentActorTeamIndex = 0;
            if (m_Battle != null)
            {
                currentActorTeamIndex = m_Battle.GetCurrentActorTeamIndex();
            }

            return currentActorTeamIndex;
        }
        
        public int GetHitSkillIdCount(string skillId)
        {
            int hitSkillIdCount = 0;
            if (m_Battle != null)
            {
                hitSkillIdCount = m_Battle.GetHitSkillIdCount(skillId);
            }

            return hitSkillIdCount;
        }

        public int GetActorStatusCountForBattle(uint actorGuid, ActorStatusType actorStatusType)
        {
            int statusCount = 0;
            if (m_Battle != null)
            {
                statusCount = m_Battle.GetActorStatusCountForBattle(actorGuid, actorStatusType);
            }

            return statusCount;
        }

        public IReadOnlyList<string> GetKilledActorDataIds()
        {
            // Returns null rather than an empty list when no battle exists.
            IReadOnlyList<String> returnKilledActorDataIds = null;
            if (m_Battle != null)
            {
                returnKilledActorDataIds = m_Battle.GetKilledActorDataIds();
            }

            return returnKilledActorDataIds;
        }

        public BattleState CurrentBattleState => m_Battle?.CurrentBattleState ?? BattleState.INACTIVE;

        public bool IsInFreeAction
        {
            get
            {
                if (m_Battle == null)
                {
                    return false;
                }

                return m_Battle.IsInFreeAction;
            }
        }

        public BattleModifierDefinition CurrentBattleModifier => m_Battle?.m_BattleModifier;

        public int CurrentRound
        {
            get
            {
                if (m_Battle == null)
                {
                    return 0;
                }

                return m_Battle.CurrentRound;
            }
        }

        public bool IsPartyInBattle
        {
            get
            {
                if (m_Battle == null)
                {
                    return false;
                }

                return m_Battle.IsPartyInBattle;
            }
        }

        public string CurrentArenaModifierId => m_Arena?.CurrentArenaModifierId;
        
        /// <summary>
        /// Unlike the other accessors, this does not check for a missing battle.
        /// </summary>
        public uint CurrentActorGuid => m_Battle.CurrentActorGuid;

        /// <summary>
        /// When IsEditorPrefsEnabled is true, it returns exactly two entries, for teams 0 and 1.
        /// Otherwise it returns an empty list, so every team uses the configuration.
        /// </summary>
        private IReadOnlyList<BattleTestTeamParameters> GatherBattleTestTeams()
        {
            List<BattleTestTeamParameters> returnBattleTestTeamParameters = new List<BattleTestTeamParameters>();

            // Each call appends one entry, so the call order fixes the team index. The entry is
            // null when the actor-classes pref is empty.
            void PopulateFromEditorPrefs(TextBasedEditorPrefsStringType actorClassesEditorPrefsKey,
                TextBasedEditorPrefsStringType controllertypeEditorPrefsKey, bool fillIfEmpty)
            {
                BattleTestTeamParameters battleTestTeamParameters = new BattleTestTeamParameters();
                battleTestTeamParameters.m_ActorClassesString = TextBasedEditorPrefs.GetString(actorClassesEditorPrefsKey);
                if (battleTestTeamParameters.m_ActorClassesString.Length > 0)
                {
                    battleTestTeamParameters.m_ControllerTypeString =
                        TextBasedEditorPrefs.GetString(controllertypeEditorPrefsKey);
                    returnBattleTestTeamParameters.Add(battleTestTeamParameters);
                }
                else
                {
                    returnBattleTestTeamParameters.Add(null);
                }
            }


            if (CommandLineUtils.IsEditorPrefsEnabled())
            {
                PopulateFromEditorPrefs(TextBasedEditorPrefsBaseType.BATTLE_TEST_TEAM_0,
                    TextBasedEditorPrefsBaseType.BATTLE_TEST_TEAM_0_CONTROLLER, true);
                PopulateFromEditorPrefs(TextBasedEditorPrefsBaseType.BATTLE_TEST_TEAM_1,
                    TextBasedEditorPrefsBaseType.BATTLE_TEST_TEAM_1_CONTROLLER, true);
            }

            return returnBattleTestTeamParameters;
        }

        /// <summary>
        /// Resolves the id to its base resource actor's data class, so sizing uses that base class
        /// rather than a class looked up directly by actorDataId.
        /// </summary>
        private ActorDataClass GetOriginalDataClass(string actorDataId)
        {
            IResourceActorAccessor resourceActorAccessor = ActorCreateGameObjectBhv.Instance.GetActorAccessorById(actorDataId);

            return SingletonMonoBehaviour<Library<string, ActorDataClass>>.Instance.GetLibraryElement(resourceActorAccessor.BaseResourceActor.DataClassId);
        }

        private void EndCombat()
        {
            // BattleExit runs only for a battle that is still active. Battle and arena are each
            // null-checked, so this also works when StartCombat aborted.
            if (m_Battle != null)
            {
                if (m_Battle.GetIsActive())
                {
                    m_Battle.BattleExit();
                }
            }

            m_Battle = null;

            if (m_Arena != null)
            {
                m_Arena.Destroy();
            }
            m_Arena = null;
            
            RemoveEventListeners();
        }

        private void PreLoadInitializeCombatActor(ActorBhv actorBhv, bool isSummonWave)
        {
            // Only actors carrying a CombatActorBhv are initialised.
            CombatActorBhv combatActorBhv = actorBhv.GetComponent<CombatActorBhv>();
            if (combatActorBhv != null)
            {
                ActorInstance actorInstance =
                    SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(
                        actorBhv.GetActorGuid());
                combatActorBhv.PreLoadInitialize(actorBhv.GetActorGuid(), isSummonWave);
            }
        }

        private void PostLoadInitializeCombatActor(ActorBhv actorBhv, ActorSpacingElement spacingElement, bool playSpawn)
        {
            CombatActorBhv combatActorBhv = actorBhv.GetComponent<CombatActorBhv>();
            if (combatActorBhv != null)
            {
                combatActorBhv.PostLoadInitialize(spacingElement, playSpawn);
            }
        }

        /// <summary>
        /// Spawns one actor mid-battle into the slot at teamPosition and sizes that slot to the
        /// actor. It registers the actor on the shared instruction so IsBattleRunning stays false
        /// until it loads, waits on its own instruction, then unregisters it and runs post-load
        /// setup.
        /// </summary>
        private IEnumerator SpawnActor(uint actorGuid, int teamIndex, int teamPosition, bool playSpawnAnimation, bool isSummonWave)
        {
            TeamLayout teamLayout = ArenaBhv.Instance.GetTeamLayout(teamIndex);
            ActorBhv spawnedActor = ActorCreateGameObjectBhv.Instance.CreateActorGameObject(actorGuid, teamLayout.transform, teamLayout.gameObject.layer, null, true);
            PreLoadInitializeCombatActor(spawnedActor, isSummonWave);

            ActorSpacingElement actorSpacingElement = teamLayout.InlineLayout.Area.GetElement(teamPosition);
            actorSpacingElement.Size = spawnedActor.Size;

            m_WaitForActorsToLoadInstruction.AddActor(spawnedActor);
            
            yield return new WaitForActorsToLoad(spawnedActor);
            
            m_WaitForActorsToLoadInstruction.RemoveActor(spawnedActor);

            PostLoadInitializeCombatActor(spawnedActor, actorSpacingElement, playSpawnAnimation);
        }

        /// <summary>
        /// Creates game objects for every team first and pre-initialises them, waits until all have
        /// loaded, then post-initialises them. spawnedActors and actorSpacingElements are filled in
        /// the same order, so each index pairs an actor with its slot.
        /// </summary>
        private IEnumerator SpawnActors()
        {
            //Don't let the actors spawn in until the current pop texts are finished.
            PopTextManager.Instance.AddPauseRequest(this);

            int numberOfTeams = m_Battle.GetNumberOfTeams();
            List<ActorBhv> spawnedActors = new List<ActorBhv>();
            List<ActorSpacingElement> actorSpacingElements = new List<ActorSpacingElement>();

            for (int i = 0; i < numberOfTeams; i++)
            {
                QueryTeamActors queryTeamActors = QueryTeamActors.Trigger(i, true);

                TeamLayout teamLayout = ArenaBhv.Instance.GetTeamLayout(i);
                
                for (int actorCount = queryTeamActors.m_TeamActorGuids.Count, actorIndex = 0; actorIndex < actorCount; actorIndex++)
                {
                    uint actorGuid = queryTeamActors.m_TeamActorGuids[actorIndex];
                    ActorInstance actorInstance = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(actorGuid);
                    ActorSpacingElement actorSpacingElement = teamLayout.InlineLayout.Area.GetElement(actorInstance.TeamPosition);
                    // The slot is sized from the actor instance before the game object exists.
                    actorSpacingElement.Size = actorInstance.Size;
                    actorSpacingElements.Add(actorSpacingElement);
                    ActorBhv spawnedActor = ActorCreateGameObjectBhv.Instance.CreateActorGameObject(actorGuid, teamLayout.transform, teamLayout.gameObject.layer, null, true);
                    spawnedActors.Add(spawnedActor);
                }
            }
            
            // A new instruction replaces any previous one, and the single-actor spawns reuse it
            // later.
            m_WaitForActorsToLoadInstruction = new WaitForActorsToLoad();
            m_WaitForActorsToLoadInstruction.AddActors(spawnedActors);

            for (int actorIndex = 0; actorIndex < spawnedActors.Count; actorIndex++)
            {
                PreLoadInitializeCombatActor(spawnedActors[actorIndex], false);
            }
            
            yield return m_WaitForActorsToLoadInstruction;
            // Cleared once loading is done, so ActorsAreLoading reflects only actors spawned
            // later.
            m_WaitForActorsToLoadInstruction.ClearActors();
            
            for (int actorIndex = 0; actorIndex < spawnedActors.Count; actorIndex++)
            {
                PostLoadInitializeCombatActor(spawnedActors[actorIndex], actorSpacingElements[actorIndex], false);
            }

            // Pairs with the AddPauseRequest at the start; pop texts resume only after every actor
            // has finished post-load setup.
            PopTextManager.Instance.RemovePauseRequest(this);
        }

    }
}
