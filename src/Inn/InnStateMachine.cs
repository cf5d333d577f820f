/*
 * Runs one inn visit as an ordered list of InnState values built by PostCreate, while Update is
 * called repeatedly to move through it. A transition happens only when the next index differs from
 * the current one: the old state is exited, the new one entered, and EventInnStateChanged is
 * raised. OnEnterState does one-time work such as score, effects, quirks, loot and saving.
 * UpdateState advances automatic states or waits on loot screens. The inn definition and its bonus
 * definitions are handled together as IInnComponent entries for effects and loot.
 */
using System.Collections.Generic;
using Assets.Code.Actor;
using Assets.Code.Campaign;
using Assets.Code.Effect;
using static Assets.Code.Effect.AppliedEffects;
using Assets.Code.Game;
using Assets.Code.Inn.Events;
using Assets.Code.Item;
using Assets.Code.Loot;
using Assets.Code.Math;
using Assets.Code.Math.Randomizer;
using Assets.Code.Run;
using Assets.Code.Score;
using Assets.Code.Source;
using Assets.Code.UI.Managers;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using UnityEngine;

namespace Assets.Code.Inn {
    public class InnStateMachine {
        private readonly InnDefinition m_InnDefinition;
        private readonly IReadOnlyList<InnBonusDefinition> m_InnBonusDefinitions;
        /// <summary>
        /// The inn definition comes first, then the bonuses in the order given. This order sets the
        /// order of loot ids and what each index means in GetExclusiveBonusLootAtIndex.
        /// </summary>
        private readonly List<IInnComponent> m_InnComponents;

        private List<InnState> m_States;

        /// <summary>
        /// -1 means no state has been entered yet, which GetStateAtIndex reports as INACTIVE.
        /// </summary>
        private int m_CurrentStateIndex = -1;
        private int m_NextStateIndex = -1;

        /// <summary>
        /// Set when a set of exclusive bonus loot should be shown on the next loot-state update,
        /// and cleared right after each attempt.
        /// </summary>
        private bool m_TryAddExclusiveBonusLoot;
        /// <summary>
        /// Which exclusive component's loot to show next; advanced by the loot manager callback.
        /// </summary>
        private int m_ExclusiveBonusLootIndex;

        public InnStateMachine(InnDefinition innDefinition, IReadOnlyList<InnBonusDefinition> innBonusDefinitions) {
            m_InnDefinition = innDefinition;
            m_InnBonusDefinitions = innBonusDefinitions;
            m_InnComponents = new List<IInnComponent> { m_InnDefinition };
            m_InnComponents.AddRange(m_InnBonusDefinitions);

            // Differs from the current index of -1, so the first Update enters the state at index
            // 0.
            m_NextStateIndex = 0;
        }

        /// <summary>
        /// Must be called before the first Update, because SetNextState reads m_States. A loaded
        /// visit goes PRELOAD, LOAD, WAIT_ON_PLAYER, END. A fresh visit also scores, applies
        /// effects and quirks, shows loot and saves.
        /// </summary>
        public void PostCreate(bool isLoad) {
            m_States = new List<InnState>();
            if (isLoad) {
                m_States.AddRange(new[] {
                    InnState.PRELOAD,
                    InnState.LOAD
                });
            } else {
                m_States.AddRange(new[] {
                    InnState.PRELOAD,
                    InnState.START,
                    InnState.SCORE,
                    InnState.EFFECTS,
                    InnState.ADD_QUIRKS,
                    InnState.WAIT_TO_CLOSE_RESULTS
                });

                // Each loot state is added only when its condition holds; exclusive loot needs at
                // least one exclusive component with table ids.
                if (GetNumberOfExclusiveBonusLoots() > 0) {
                    m_States.Add(InnState.LOOT_INN_EXCLUSIVE);
                }

                if (SingletonMonoBehaviour<RunBhv>.Instance.RunManager.IsPreviousBiomeGoalCompleted) {
                    m_States.Add(InnState.LOOT_BIOME_GOAL);
                }

                if (GetHasCombinedBonusLootTableIds()) {
                    m_States.Add(InnState.LOOT_INN_COMBINED);
                }

                // SAVE comes after the loot states, which advance only once the loot UI reports
                // closed.
                m_States.Add(InnState.SAVE);
            }

            m_States.AddRange(new[] { InnState.WAIT_ON_PLAYER, InnState.END });
        }

        /// <summary>
        /// Any index outside the list, including -1 and one past the end, yields INACTIVE.
        /// </summary>
        private InnState GetStateAtIndex(int index) {
            var state = InnState.INACTIVE;
            if (m_States != null && index < m_States.Count && index >= 0) {
                state = m_States[index];
            }
            return state;
        }

        /// <summary>
        /// A pending transition is applied first, so a state is entered and updated in the same
        /// call.
        /// </summary>
        public void Update() {
            if (m_NextStateIndex != m_CurrentStateIndex) {
                SetStateToNext();
            }
            UpdateState(CurrentState);
        }

        /// <summary>
        /// On the first transition the exit state is INACTIVE, because the current index is still
        /// -1.
        /// </summary>
        private void SetStateToNext() {
            var exitState = CurrentState;
            OnExitState(CurrentState);
            m_CurrentStateIndex = m_NextStateIndex;
            OnEnterState(CurrentState);

            EventInnStateChanged.Trigger(exitState, CurrentState, m_InnDefinition, m_InnBonusDefinitions);
        }

        private void OnEnterState(InnState enterState) {
            switch (enterState) {
                case InnState.START:
                case InnState.END:
                    // START and END share one loop, and null roster slots are skipped.
                    foreach (var partyActor in SingletonMonoBehaviour<CampaignBhv>.Instance.Roster.GetPartyActors()) {
                        if (partyActor != null) {
                            if (enterState == InnState.START) {
                                partyActor.OnInnStart();
                            }
                            if (enterState == InnState.END) {
                                partyActor.OnInnEnd();
                            }
                        }
                    }
                    break;
                
                case InnState.SCORE:
                    // Only positive bonus scores are added to the game score.
                    foreach (var bonusDefinition in m_InnBonusDefinitions) {
                        if (bonusDefinition.m_Score > 0) {
                            SingletonMonoBehaviour<RunBhv>.Instance.GameManager.GetGameScore().
                                IncrementScore(ScoreType.INN_BONUS, bonusDefinition.m_Score);
                        }
                    }
                    break;

                case InnState.EFFECTS:
                    // Inn Effects
                    EffectApply.Apply(new Input<EffectDefinition>(m_InnDefinition.ActorlessEffects), SourceType.INN, m_InnDefinition.m_Id);

                    foreach (var innBonusDefinition in m_InnBonusDefinitions) {
                        EffectApply.Apply(new Input<EffectDefinition>(innBonusDefinition.ActorlessEffects), SourceType.INN, innBonusDefinition.m_Id);
                    }

                    foreach (var partyActor in SingletonMonoBehaviour<CampaignBhv>.Instance.Roster.GetPartyActors()) {
                        EffectApply.Apply(new Input<EffectDefinition>(m_InnDefinition.HeroEffects, partyActor), SourceType.INN, m_InnDefinition.m_Id);

                        foreach (var innBonusDefinition in m_InnBonusDefinitions) {
                            EffectApply.Apply(new Input<EffectDefinition>(innBonusDefinition.HeroEffects, partyActor), SourceType.INN, innBonusDefinition.m_Id);
                        }
                    }
                    break;
                
                case InnState.ADD_QUIRKS:
                    var partyRoster = SingletonMonoBehaviour<CampaignBhv>.Instance.Roster.GetPartyActors();
                    // A chance of zero or less skips the roll for every actor.
                    if (m_InnDefinition.m_QuirkGenerationChance > 0) {
                        foreach (var actor in partyRoster) {
                            // Each actor rolls on its own against the same chance.
                            if (RandomContainer.CheckValue(RandomIdentifier.INN_QUIRK,
                                m_InnDefinition.m_QuirkGenerationChance)) {
                                var diceOption = new Dice<string>();
                                foreach (var tagKvp in m_InnDefinition.m_QuirkGenerationTags) {
                                    var weight = tagKvp.Value;
                                    weight += actor.GetClampedStatValue(ActorStatType.INN_QUIRK_GENERATION_CHANCE_MODIFIER, tagKvp.Key);
                                    // Example: tag weights 1 and 0.5, with an actor modifier of
                                    // -0.5 on the second tag, leave only the first tag on the die.
                                    if (weight > 0) {
                                        diceOption.AddSide(tagKvp.Key, weight);
                                    }
                                }

                                for (var i = 0; i < m_InnDefinition.m_QuirkGenerationAmount; i++) {
                                    // If no tag is left on the die, none of the draws adds a
                                    // quirk.
                                    if (diceOption.CanGetRandomValue()) {
                                        actor.QuirkContainer.AddRandomQuirks(null, diceOption.GetRandomValue(RandomIdentifier.INN_QUIRK), 1, SourceType.INN, m_InnDefinition.m_Id, 0);
                                    }
                                }
                            }
                        }
                    }

                    break;

                // Loot
                case InnState.LOOT_INN_EXCLUSIVE:
                    // The loot is actually shown in UpdateState, so each exclusive set can wait
                    // for the one before it.
                    m_TryAddExclusiveBonusLoot = true;
                    break;

                case InnState.LOOT_BIOME_GOAL:
                    SingletonMonoBehaviour<RunBhv>.Instance.RunManager.AttemptCollectBiomeGoalLoot();
                    break;

                case InnState.LOOT_INN_COMBINED:
                    var combinedBonusLootOptionIds = GetCombinedBonusLootTableIds();
                    SingletonMonoBehaviour<RunBhv>.Instance.LootManager.AddAndShowLoot(combinedBonusLootOptionIds,
                        SingletonMonoBehaviour<RunBhv>.Instance.PlayerInventory, LootReason.INN_COMBINED, 
                        m_InnDefinition.m_Id, SourceType.INN);
                    break;

                case InnState.SAVE:
                    SaveUtils.SaveCurrentGameMode();
                    break;
            }
        }

        private void UpdateState(InnState updateState) {
            switch (updateState) {
                case InnState.START:
                    // A non-empty REST_TEST_STATE editor setting jumps straight to the named
                    // state. If that state is not in the list, SetNextState logs an error and the
                    // machine stays in START, trying again on every update.
                    var debugTestState =
                        TextBasedEditorPrefs.GetString(TextBasedEditorPrefsBaseType.REST_TEST_STATE);
                    if (debugTestState.Length > 0) {
                        SetNextState(EnumUtils.ToEnum<InnState>(debugTestState));
                    } else {
                        IncrementState();
                    }
                    break;

                // All three loot states share this handling. Any pending exclusive loot is shown
                // first, then the state waits for the common loot UI to report closed before
                // advancing.
                case InnState.LOOT_INN_EXCLUSIVE:
                case InnState.LOOT_BIOME_GOAL:
                case InnState.LOOT_INN_COMBINED:
                    if (m_TryAddExclusiveBonusLoot) {
                        // Returns null once the index passes the last exclusive component, which
                        // ends the exclusive sequence.
                        var lootOptionIds = GetExclusiveBonusLootAtIndex(m_ExclusiveBonusLootIndex);
                        if (lootOptionIds != null) {
                            SingletonMonoBehaviour<RunBhv>.Instance.LootManager.AddAndShowLoot(lootOptionIds,
                                SingletonMonoBehaviour<RunBhv>.Instance.PlayerInventory, LootReason.INN_EXCLUSIVE, 
                                m_InnDefinition.m_Id, SourceType.INN, () => {
                                    m_ExclusiveBonusLootIndex++;
                                    m_TryAddExclusiveBonusLoot = true;
                                });
                        }
                        // Cleared after the attempt so the same set is not shown again on every
                        // update.
                        m_TryAddExclusiveBonusLoot = false;
                    } else if (SingletonMonoBehaviour<CommonUiBhv>.Instance.IsLootClosed) {
                        IncrementState();
                    }
                    break;

                // These states do their work on entry and advance on their first update.
                case InnState.LOAD:
                case InnState.SCORE:
                case InnState.EFFECTS:
                case InnState.ADD_QUIRKS:
                case InnState.SAVE:
                    IncrementState();
                    break;

                // Waits here until IncrementState is called from outside. PRELOAD, WAIT_ON_PLAYER
                // and END have no case and wait the same way.
                case InnState.WAIT_TO_CLOSE_RESULTS:
                    break;
            }
        }

        private void OnExitState(InnState exitState) {
        }

        /// <summary>
        /// From END the next index is past the list, INACTIVE is not found, and SetNextState only
        /// logs an error, so END is final.
        /// </summary>
        public void IncrementState() {
            var incrementState = GetStateAtIndex(m_CurrentStateIndex + 1);
            SetNextState(incrementState);
        }

        /// <summary>
        /// Only records the target index; the switch happens on the next Update. The scan has no
        /// break, so if a state appeared twice the later index would win.
        /// </summary>
        private void SetNextState(InnState nextState) {
            var isSet = false;
            for (var i = 0; i < m_States.Count; i++) {
                if (m_States[i] == nextState) {
                    isSet = true;
                    m_NextStateIndex = i;
                }
            }

            if (!isSet) {
                Debug.LogErrorFormat("Rest: Next state {0} does not exist", nextState);
            }
        }

        // Bonus Loot
        public int GetNumberOfExclusiveBonusLoots() {
            // Counts exclusive components that have at least one loot table id. The inn definition
            // itself is never counted, because it is not exclusive.
            var total = 0;
            foreach (var component in m_InnComponents) {
                if (component.IsBonusLootExclusive && component.BonusLootTableIds.Count > 0) {
                    total++;
                }
            }

            return total;
        }

        /// <summary>
        /// index counts exclusive components in component order. With components inn, bonus A and
        /// bonus B, where both bonuses are exclusive, index 1 gives bonus B's ids.
        /// </summary>
        public IReadOnlyList<string> GetExclusiveBonusLootAtIndex(int index) {
            IReadOnlyList<string> bonusLootTableIds = null;

            foreach (var component in m_InnComponents) {
                if (component.IsBonusLootExclusive) {
                    if (index == 0) {
                        bonusLootTableIds = component.BonusLootTableIds;
                    }
                    index--;
                }
            }

            return bonusLootTableIds;
        }

        /// <summary>
        /// True as soon as one non-exclusive component, such as the inn definition, has loot table
        /// ids.
        /// </summary>
        public bool GetHasCombinedBonusLootTableIds() {
            var hasBonusLootTableIds = false;

            foreach (var component in m_InnComponents) {
                if (!component.IsBonusLootExclusive && component.BonusLootTableIds.Count > 0) {
                    hasBonusLootTableIds = true;
                    break;
                }
            }

            return hasBonusLootTableIds;
        }

        /// <summary>
        /// Joins the ids of every non-exclusive component in order without removing duplicates, and
        /// the result is shown in one loot screen.
        /// </summary>
        public IReadOnlyList<string> GetCombinedBonusLootTableIds() {
            var bonusLootTableIds = new List<string>();
            foreach (var component in m_InnComponents) {
                if (!component.IsBonusLootExclusive) {
                    bonusLootTableIds.AddRange(component.BonusLootTableIds);
                }
            }

            return bonusLootTableIds;
        }

        // Store Loot
        public IReadOnlyList<string> GetStoreLootTableIds() {
            // Store ids come from every component whether exclusive or not, with duplicates kept.
            var storeLootTableIds = new List<string>();
            foreach (var component in m_InnComponents) {
                storeLootTableIds.AddRange(component.StoreLootTableIds);
            }

            return storeLootTableIds;
        }

        /// <summary>
        /// INACTIVE before the first Update.
        /// </summary>
        public InnState CurrentState => GetStateAtIndex(m_CurrentStateIndex);
        public InnState NextState => GetStateAtIndex(m_NextStateIndex);
    }
}
