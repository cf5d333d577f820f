/*
 * Keeps an actor's battle-line state and reacts to the turn, battle, party, inn, embark, capture
 * and hire stages of a run. It also tracks skill and target selection and answers stat queries.
 * Team position is stored as a current slot plus a pending offset that is relative to that slot,
 * with separate sort-only values alongside. The turn hooks run on every actor for each turn, and
 * the performer's guid decides which steps apply to this actor. The stat getters all end in one
 * private GetStatValue, which reads an ActorDataStats sum built from m_ActorData and filtered to a
 * single stat type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Code.ActOut;
using Assets.Code.Boss;
using Assets.Code.Campaign;
using Assets.Code.Combat;
using Assets.Code.Combat.ArenaModifier;
using Assets.Code.Combat.Events;
using Assets.Code.Data;
using Assets.Code.Effect;
using Assets.Code.Effect.Events;
using Assets.Code.Inn.Events;
using Assets.Code.Item;
using Assets.Code.Library;
using Assets.Code.Math;
using Assets.Code.Rules;
using Assets.Code.Run;
using Assets.Code.Run.Events;
using Assets.Code.Skill;
using Assets.Code.Source;
using Assets.Code.Utils;
using RedExternal;
using UnityEngine;
using static Assets.Code.Combat.Events.EventTeamPositionChange;


namespace Assets.Code.Actor
{
	public partial class ActorInstance: Library.ILibraryElement<uint>, IReadOnlyActorInstance
	{
		#region team position
		/// <summary>
		/// The change event fires only when the slot really changes, and it carries the pending
		/// target's source type and guid. Clearing comes after the trigger, so listeners still see
		/// that source. Without the reset, the stored offset now counts from the new slot, so it
		/// points at a different absolute position.
		/// </summary>
		public void SetTeamPosition(int teamPosition, bool resetTargetTeamPositionOffset, bool isMoveEffectsValid)
		{
			int oldTeamPosition = m_TeamPosition;
			m_TeamPosition = teamPosition;

			if(m_TeamPosition != oldTeamPosition)
			{
				EventTeamPositionChange.Trigger(m_ActorGuid, TeamIndex, oldTeamPosition, m_TeamPosition, isMoveEffectsValid, m_TargetTeamPositionSourceType, m_TargetTeamPositionSourceActorGuid);
			}

			if(resetTargetTeamPositionOffset)
			{
				ClearTargetTeamPosition();
			}
		}

        /// <summary>
        /// Stores the target as an offset from the current slot, not as an absolute slot. For
        /// example, with the actor at slot 1 and a target of 3, the offset is 2. A later
        /// SetTeamPosition without a reset moves that absolute target with it.
        /// </summary>
        public void SetTargetTeamPosition(int targetTeamPosition, SourceType sourceType, uint sourceActorGuid)
		{
			m_TargetTeamPositionOffset = targetTeamPosition - m_TeamPosition;
			m_TargetTeamPositionSourceType = sourceType;
			m_TargetTeamPositionSourceActorGuid = sourceActorGuid;
		}

        /// <summary>
        /// Adds to any pending offset instead of replacing it. For example, an offset of 2 followed
        /// by a move of -1 leaves 1. The source type and guid are overwritten by the latest mover.
        /// </summary>
        public void MoveTeamPosition(int move, SourceType sourceType, uint sourceActorGuid)
		{
			m_TargetTeamPositionOffset += move;
            m_TargetTeamPositionSourceType = sourceType;
            m_TargetTeamPositionSourceActorGuid = sourceActorGuid;
        }

		public bool GetHasTargetTeamPositionOffset()
		{
			// Any nonzero offset counts, whether it moves the actor forward or back.
			return 0 != m_TargetTeamPositionOffset;
		}

		/// <summary>
		/// A slot of -1 marks the actor as having no position. The target and sort values are
		/// cleared whether or not the slot is reset.
		/// </summary>
		public void ClearTeamPositions(bool resetTeamPosition)
		{
			if(resetTeamPosition)
			{
				m_TeamPosition = -1;
			}

			ClearTargetTeamPosition();
			ClearSortTeamPosition();
		}

		public void ClearTargetTeamPosition()
		{
			m_TargetTeamPositionOffset = 0;
			// A null source type and a guid of 0 mean the pending move has no source.
			m_TargetTeamPositionSourceType = null;
			m_TargetTeamPositionSourceActorGuid = 0;
		}

		public void SetSortTeamPosition(int sortTeamPosition)
		{
			m_SortTeamPosition = sortTeamPosition;
        }

		public void SetSortTargetTeamPositionOffset(int sortTargetTeamPositionOffset)
		{
			m_SortTargetTeamPositionOffset = sortTargetTeamPositionOffset;
		}

		public void IncrementSortTargetTeamPositionOffset()
		{
			++m_SortTargetTeamPositionOffset;
		}

		public void DecrementSortTargetTeamPositionOffset()
		{
			--m_SortTargetTeamPositionOffset;
		}

		public bool GetHasSortTargetTeamPositionOffset()
		{
			// Also reports true when only the real target offset is set, so callers see any
			// pending move even before sort values are filled in.
			return 0 != m_TargetTeamPositionOffset || 0 != m_SortTargetTeamPositionOffset;
		}

		public void ClearSortTeamPosition()
		{
			m_SortTeamPosition = 0;
			m_SortTargetTeamPositionOffset = 0;
		}

		/// <summary>
		/// Caches whether the MOVE skill attribute is blocked. The turn hooks and OnBattleStart
		/// refresh the cache, so GetIsLockedTeamPosition can be stale until one of them runs.
		/// </summary>
		public void UpdateIsLockedTeamPosition()
		{
			m_IsLockedInTeamPosition = GetIsSkillAttributeBlocked(SkillAttributeType.MOVE);
		}

		public bool GetIsLockedTeamPosition()
		{
			return m_IsLockedInTeamPosition;
		}

		public void SetShouldRemoveFromTeam()
		{
			m_ShouldRemoveFromTeam = true;
		}

		public bool GetShouldRemoveFromTeam()
		{
			return m_ShouldRemoveFromTeam;
		}

		public bool GetHasTeam()
		{
			return null != m_Team;
		}

		/// <summary>
		/// Needs more than one actor on the team, so an actor alone on its team reports false, as
		/// does one with no team.
		/// </summary>
		public bool GetHasTeammates()
		{
			bool hasTeammates = false;

			if(null != m_Team)
			{
				hasTeammates = m_Team.GetNumberOfActors() > 1;
			}

			return hasTeammates;
		}
		#endregion // team position

		#region controller
		/// <summary>
		/// The controller is assigned before Init so that Init can reach it back through this
		/// actor. An input controller replaces AI control, so any AI runner is dropped and a
		/// warning is logged.
		/// </summary>
		public void SetActorController(ActorController.ActorControllerBase actorController)
		{
			m_ActorController = actorController;
			m_ActorController.Init(this);

			if(ActorController.ActorControllerType.INPUT == m_ActorController.m_ActorControllerType && null != m_AiRunner)
			{
				UnityEngine.Debug.LogWarning("Actor: [" + LogString +"] has input controller and is destroying ai runner");
				m_AiRunner = null;
			}
		}
		#endregion // controller

		#region selection
		/// <summary>
		/// Each roll happens only when its result is still missing, so calling this again keeps the
		/// boss modifier, run goal and quirks already rolled. A rolled modifier's actor data is
		/// attached under m_BossActorData so that its data feeds the actor's totals. A run goal is
		/// rolled only while the boss generates run goals.
		/// </summary>
		private void OnSelectBoss()
		{
			if(null == m_BossModifier)
			{
				m_BossModifier = BossCalculation.RollBossModifier(ActorDataClass);
				if(null != m_BossModifier)
				{
					m_BossActorData.AddChild(m_BossModifier.ActorData);
				}
			}

			if(SingletonMonoBehaviour<RunBhv>.Instance.RunManager.Boss.m_IsRunGoalGenerating && null == m_RunGoalDefinition)
			{
				m_RunGoalDefinition = RunGoalCalculation.RollRunGoal(this);
			}

			if(null != m_QuirkContainer && 0 == m_QuirkContainer.GetNumberOfInstances())
			{
				m_QuirkContainer.GenerateInitialQuirks();
			}
		}
		#endregion // selection

		#region combat / battle
		/// <summary>
		/// Called on every actor for each turn, with actorGuid naming the performer.
		/// EVERY_TURN_START durations tick for all actors. Only the performer tells its controller
		/// and records the turn type. Extra turns skip PERFORMER_TURN_START durations, the turn
		/// count, turn-start effects and act-outs.
		/// </summary>
		public void OnStartTurn(uint actorGuid, int teamIndex, BattleTurnType battleTurnType, bool isActOutsValid)
		{
			UpdateDuration(Duration.DurationType.EVERY_TURN_START);

			if(actorGuid == m_ActorGuid)
			{
				m_ActorController.OnStartTurn(battleTurnType);

                m_CurrentBattleTurnType = battleTurnType;
			}

			if(!battleTurnType.m_IsExtra)
			{
				// Only valid turns:
				if(actorGuid == m_ActorGuid)
				{
					UpdateDuration(Duration.DurationType.PERFORMER_TURN_START);
					++m_TurnCount;
				}

				// Receives the performer's guid and team index with the self, friendly-team and
				// enemy-team variants of the turn-start effect. This lets each actor react to
				// turns that other actors take.
				ApplyCombatEventEffects(actorGuid, teamIndex, ActorDataEffectType.TURN_START, ActorDataEffectType.TURN_START_FRIENDLY_TEAM, ActorDataEffectType.TURN_START_FRIENDLY_TEAM_RANDOM, ActorDataEffectType.TURN_START_ENEMY_TEAM, ActorDataEffectType.TURN_START_ENEMY_TEAM_RANDOM);

				if(isActOutsValid && actorGuid == m_ActorGuid)
				{
					// Start-turn act-outs are queued only for the performer, and only when the
					// caller allows them. OnSkipTurn passes false here.
					SingletonMonoBehaviour<RunBhv>.Instance.ActOutManager.QueuePotentialActOuts(ActOutType.START_TURN, m_ActorGuid);
				}
			}

			UpdateIsLockedTeamPosition();

        }

        /// <summary>
        /// A skipped turn still runs the full start and end hooks, so durations and turn counts
        /// advance as for a normal turn. TURN_SKIP effects are applied between the two.
        /// </summary>
        public void OnSkipTurn(uint actorGuid, int teamIndex, BattleTurnType battleTurnType)
		{
            // Start Turn.
            OnStartTurn(actorGuid, teamIndex, battleTurnType, false);

			// Skip when performer is skipping turn.
			if(actorGuid == m_ActorGuid)
			{
				EffectApply.Apply(this, ActorDataEffectType.TURN_SKIP);
			}

            // End Turn.
            OnEndTurn(actorGuid, teamIndex, battleTurnType);
		}

		public void OnDelayTurn(uint actorGuid, int teamIndex, BattleTurnType battleTurnType)
		{
			// Delay when performer is delaying turn.
			if(actorGuid == m_ActorGuid)
			{
				EffectApply.Apply(this, ActorDataEffectType.TURN_DELAY);
			}
		}

		/// <summary>
		/// Applies the release effects that OnReleased queued, then empties the container so that
		/// they apply only once.
		/// </summary>
		public void OnAfterAnyTurn(BattleTurnType battleTurnType)
		{
			if(0 < m_ReleaseAppliedEffectsOutputContainer.Outputs.Count)
			{
				m_ReleaseAppliedEffectsOutputContainer.Apply();
				m_ReleaseAppliedEffectsOutputContainer.Clear();
			}
		}

		/// <summary>
		/// Durations tick and the selection resets before the end-of-turn effects run. The
		/// controller is told and the turn type cleared last, so effects applied here still see the
		/// current turn type.
		/// </summary>
		public void OnEndTurn(uint actorGuid, int teamIndex, BattleTurnType battleTurnType)
		{
			UpdateDuration(Duration.DurationType.EVERY_TURN_END);

			if(actorGuid == m_ActorGuid)
			{
				ResetSelection();

				if(!battleTurnType.m_IsExtra)
				{

					// Only valid turns:
					UpdateDuration(Duration.DurationType.PERFORMER_TURN_END);
				}
			}

			if(!battleTurnType.m_IsExtra)
			{
				ApplyCombatEventEffects(actorGuid, teamIndex, ActorDataEffectType.TURN_END, ActorDataEffectType.TURN_END_FRIENDLY_TEAM, ActorDataEffectType.TURN_END_FRIENDLY_TEAM_RANDOM, ActorDataEffectType.TURN_END_ENEMY_TEAM, ActorDataEffectType.TURN_END_ENEMY_TEAM_RANDOM);
			}

			if(actorGuid == m_ActorGuid)
			{
				m_ActorController.OnEndTurn();

                m_CurrentBattleTurnType = null;

            }

			UpdateIsLockedTeamPosition();
        }

		/// <summary>
		/// Refreshes the movement lock before the performer resets its selection and hands control
		/// to its controller.
		/// </summary>
		public void OnInTurnSelect(uint actorGuid, int teamIndex, BattleTurnType currentBattleTurnType)
		{
			UpdateIsLockedTeamPosition();

			if(actorGuid == m_ActorGuid)
			{
				ResetSelection();

				m_ActorController.OnTurnSelect();
			}
		}

		/// <summary>
		/// Stores the rounded HP and records the starting slot and front rank so that OnBattleEnd
		/// can put party members back where they began.
		/// </summary>
		public void OnBattleStart()
		{
			m_Hp = HpRounded;
			m_BattleStartTeamPosition = m_TeamPosition;
			m_BattleStartFrontRank = m_FrontRank;

			UpdateIsLockedTeamPosition();

            AttemptSpawn();

            m_CurrentBattleDeathblowCheckCount = 0;
			
			m_IsInBattle = true;
        }

		/// <summary>
		/// Restores the starting slot and rank only for party members; other actors just leave
		/// battle. The heal raises HP to a floor. For example, a rule of 0.25 with HpMax 40 gives a
		/// floor of 10, so HP 6 becomes 10 and HP 15 stays 15.
		/// </summary>
		public void OnBattleEnd(BattleResult battleResult)
		{
			if(m_IsInParty)
			{
				m_TeamPosition = m_BattleStartTeamPosition;
				m_BattleStartTeamPosition = 0;

				m_FrontRank = m_BattleStartFrontRank;
				m_BattleStartFrontRank = 0;

				UpdateDuration(Duration.DurationType.COMBAT_END);
				EffectApply.Apply(this, ActorDataEffectType.COMBAT_END);

				// Heal.
				float minHealth = MathUtils.Round((RulesManager.GetRules<CombatRules>()).m_BattleEndMinHealthHealUpToPercent * HpMax);
				m_Hp = Mathf.Max(minHealth, m_Hp);

				UpdateStatus(ActorStatusType.DEATHS_DOOR, SourceType.COMBAT, false);

				// Cleanup.
				m_BattleActorData.Clear();
				m_ArenaActorData.Clear();

				bool shouldClearAllCombatSpecificContainers = true;

				// Combat containers are kept only when a non-retreat result has a next battle
				// whose configuration asks to keep them. A null result or a retreat clears them.
				if(null != battleResult && !battleResult.m_IsRetreat)
				{
					if(battleResult.HasNextBattle)
					{
						shouldClearAllCombatSpecificContainers = !battleResult.CurrentBattleConfiguration.m_IsKeepCombatContainers;
					}
				}

				if(shouldClearAllCombatSpecificContainers)
				{
					ClearAllCombatSpecificContainers();
				}

                ClearBattleTracking();
            }

            m_IsInBattle = false;
		}
		
		/// <summary>
		/// Resets per-battle counters, skill and item histories and skill cooldowns.
		/// </summary>
		private void ClearBattleTracking()
		{

            m_CurrentBattleDeathblowCheckCount = 0;

            ClearSkillHistories();

			ClearItemHistories();

			m_SkillCooldowns.Clear();
		}

		/// <summary>
		/// Only actors whose active tags match one of the modifier's tags are affected. Exit and
		/// enter effects are skipped when isLoad is true. m_ArenaActorData is cleared in every
		/// case, so loading reattaches only the new modifier's actor data.
		/// </summary>
		private void SetArenaModifier(ArenaModifierDefinition newArenaModifier, ArenaModifierDefinition previousArenaModifier, bool isLoad)
		{
			// Remove arena mod from previous arena mod.
			if(null != previousArenaModifier && ListUtils.ContainsAny<string>(previousArenaModifier.ActorDataTags, this.GetActiveTags()) && !isLoad)
			{
				EffectApply.Apply(new AppliedEffects.Input<EffectDefinition>(previousArenaModifier.ExitActorEffects, this), SourceType.ARENA, previousArenaModifier.m_Id);
				EffectApply.Apply(new AppliedEffects.Input<EffectDefinition>(previousArenaModifier.ExitActorApplyLimitEffects, previousArenaModifier.EnterActorEffectsApplyLimit, this), SourceType.ARENA, previousArenaModifier.m_Id);
			}

			// Remove all previous as-needed.
			m_ArenaActorData.Clear();

			// Add.
			if(null != newArenaModifier)
			{
				if(ListUtils.ContainsAny<string>(newArenaModifier.ActorDataTags, this.GetActiveTags()))
				{
					if(!isLoad)
					{
						EffectApply.Apply(new AppliedEffects.Input<EffectDefinition>(newArenaModifier.EnterActorEffects, this), SourceType.ARENA, newArenaModifier.m_Id);
						EffectApply.Apply(new AppliedEffects.Input<EffectDefinition>(newArenaModifier.EnterActorApplyLimitEffects, newArenaModifier.EnterActorEffectsApplyLimit, this), SourceType.ARENA, newArenaModifier.m_Id);
					}

					m_ArenaActorData.AddChild(newArenaModifier.ActorData);
				}                
			}
		}
		#endregion // combat / battle

		#region party
		/// <summary>
		/// Takes the slot from this actor's index in the roster's party list and uses the same
		/// number for the front rank. For example, with party guids [7, 3, 9], guid 9 gets slot 2
		/// and rank 2. An actor not in the list, or already in the right slot, is left alone.
		/// </summary>
		private void RefreshPartyTeamPosition()
		{
			IReadOnlyList<uint> actorGuids = SingletonMonoBehaviour<CampaignBhv>.Instance.Roster.GetActorGuids(RosterStatusType.PARTY);
			int newTeamPosition = actorGuids.FindIndex(m_ActorGuid);

			if(newTeamPosition >= 0 && m_TeamPosition != newTeamPosition)
			{
                int battleStartFrontRank = newTeamPosition;
                SetTeamPosition(newTeamPosition, true, false);

                SetFrontRank(battleStartFrontRank);
            }
        }

		/// <summary>
		/// When loading, the slot comes from the roster. Otherwise a replacement actor's slot and
		/// rank are copied, if that actor can be found.
		/// </summary>
		private void OnAddedToParty(bool isLoad, uint replacementActorGuid)
		{
			m_IsInParty = true;

            AddPartyEventListeners();

            AttemptSpawn();

            if(isLoad)
			{
				// Add in its proper team position
				RefreshPartyTeamPosition();
			}
			else
			{
				if(0 != replacementActorGuid)
				{
					ActorInstance replacementActorInstance = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(replacementActorGuid);
					if(null != replacementActorInstance)
					{
						SetTeamPosition(replacementActorInstance.TeamPosition, true, false);
						SetFrontRank(replacementActorInstance.GetFrontRank());
					}
				}

				// Non-load then we want to update its team position to the end.
				if(!GetIsRankSet())
				{
					// With no rank set yet, the actor goes to the end of the party. For example, a
					// party count of 4 gives slot 3 and rank 3.
					int newPartyCount = SingletonMonoBehaviour<CampaignBhv>.Instance.Roster.GetStatusCount(RosterStatusType.PARTY);
                    int battleStartFrontRank = newPartyCount - 1;

                    SetTeamPosition(newPartyCount - 1, true, false);

                    SetFrontRank(battleStartFrontRank);
                }
			}
		}

		/// <summary>
		/// Position and rank are wiped only when the actor has no team and is not hired.
		/// </summary>
		private void OnRemovedFromParty()
		{
            m_IsInParty = false;

            // If removed from team already and not hired, then we can clear team position
            if(null == m_Team && !m_IsHired)
            {
                ClearTeamPositions(true);

                ClearFrontRank();
            }

            RemovePartyEventListeners();

			// An actor removed while in the inn runs the inn-end and embark start and end hooks,
			// so those durations and effects still fire for it.
			if(m_IsInInn)
			{
				OnInnEnd();
				OnEmbarkStart();
				OnEmbarkEnd();
			}
		}
		#endregion // party

		#region hire / quirk
		public void OnCaptured(uint captorActorGuid)
		{
			m_IsCaptured = true;
		}

		/// <summary>
		/// Release effects are computed now, scaled by how many turn ends and round ends the actor
		/// spent captured. They are stored and applied later by OnAfterAnyTurn. A count that is not
		/// above zero adds nothing.
		/// </summary>
		public void OnReleased(uint captorActorGuid, IReadOnlyDictionary<Duration.DurationType, int> durationCounts)
		{
			ActorInstance captor = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(captorActorGuid);

			float everyTurnEndDurationCount = durationCounts.TryGetValue(Duration.DurationType.EVERY_TURN_END);
			if(0 < everyTurnEndDurationCount)
			{
				AppliedEffects.Input<SourceDefinition<EffectDefinition>> sourceTypeInput = new AppliedEffects.Input<SourceDefinition<EffectDefinition>>(captor, this, everyTurnEndDurationCount);
				m_ReleaseAppliedEffectsOutputContainer.Add(AppliedEffects.GetAppliedEffects(sourceTypeInput, captor, ActorDataEffectType.ON_RELEASE_PER_TURN_CAPTURED));
			}

			float roundEndDurationCount = durationCounts.TryGetValue(Duration.DurationType.ROUND_END);
			if(0 < roundEndDurationCount)
			{
				AppliedEffects.Input<SourceDefinition<EffectDefinition>> sourceTypeInput = new AppliedEffects.Input<SourceDefinition<EffectDefinition>>(captor, this, roundEndDurationCount);
				m_ReleaseAppliedEffectsOutputContainer.Add(AppliedEffects.GetAppliedEffects(sourceTypeInput, captor, ActorDataEffectType.ON_RELEASE_PER_ROUND_CAPTURED));
			}

			m_IsCaptured = false;
		}

		private void OnHireStart()
		{
			m_IsHired = true;			
		}

		/// <summary>
		/// Moves everything in the actor's trinket and combat skill inventories into the player
		/// inventory, but only when the run singleton and its inventory exist.
		/// </summary>
		private void OnHireEnd()
		{
			m_IsHired = false;

			if(null != SingletonMonoBehaviour<RunBhv>.Instance && null != SingletonMonoBehaviour<RunBhv>.Instance.PlayerInventory)
			{
				SingletonMonoBehaviour<RunBhv>.Instance.PlayerInventory.TryTakeAllFrom(m_TrinketInventory);
				SingletonMonoBehaviour<RunBhv>.Instance.PlayerInventory.TryTakeAllFrom(m_CombatSkillInventory);
			}
		}
		#endregion // hire / quirk

		#region inn
		/// <summary>
		/// Refreshes the party slot so the actor sits where the roster lists it.
		/// </summary>
		public void OnInnStart()
		{
			m_Hp = HpRounded;

			UpdateDuration(Duration.DurationType.INN_START);
			EffectApply.Apply(this, ActorDataEffectType.INN_START);
			IncrementActorCount(ActorCountType.INN_VISIT);

			RefreshPartyTeamPosition();

			m_IsInInn = true;
		}

		/// <summary>
		/// Clears the rest items blocked for act-outs and the item histories.
		/// </summary>
		public void OnInnEnd()
		{
			m_ActOutBlockedRestItems.Clear();

			UpdateDuration(Duration.DurationType.INN_END);
			EffectApply.Apply(this, ActorDataEffectType.INN_END);

			ClearItemHistories();

			m_IsInInn = false;
		}
		#endregion // inn

		#region embark
		public void OnEmbarkStart()
		{
			UpdateDuration(Duration.DurationType.EMBARK_START);
		}

		public void OnEmbarkEnd()
		{
			UpdateDuration(Duration.DurationType.EMBARK_END);
		}
		#endregion // embark

		#region combat - skills
		public bool GetIsTargetable()
		{
			// Actors with no class data count as targetable.
			bool isTargetable = true;

			if(null != m_ActorDataClass)
			{
				isTargetable = m_ActorDataClass.m_IsTargetable;
			}

			return isTargetable;
		}

		/// <summary>
		/// Deselecting first means an invalid skill id leaves no skill selected. The chosen target
		/// is not cleared here. Skills marked for auto self-target also set this actor as the
		/// target.
		/// </summary>
		public void SetSelectedSkill(string skillId)
		{
			DeselectSkill();

			if(m_ActorController.GetIsValidSkill(skillId))
			{
				m_SelectedSkillId = skillId;
				ActorDataSkill selectedActorDataSkill = SingletonMonoBehaviour<Library<string, ActorDataSkill>>.Instance.GetLibraryElement(m_SelectedSkillId);
				SetSelectedSkillActorData(selectedActorDataSkill);

				if(null != selectedActorDataSkill && selectedActorDataSkill.m_IsAutoSelectSelfTarget)
				{
					SetSelectedTargetActorGuid(m_ActorGuid);
				}
			}
		}

		public void DeselectSkill()
		{
			m_SelectedSkillId = null;
			ClearSelectedSkillActorData();
		}

		/// <summary>
		/// Replaces whatever skill data was attached before; a null skill leaves the selection data
		/// empty.
		/// </summary>
		public void SetSelectedSkillActorData(ActorDataSkill actorSkillData)
		{
			m_SelectedSkillActorData.Clear();

			if(null != actorSkillData)
			{
				m_SelectedSkillActorData.AddChild(actorSkillData);
			}
		}

		public void ClearSelectedSkillActorData()
		{
			m_SelectedSkillActorData.Clear();
		}

		public string GetSelectedSkillId()
		{
			return m_SelectedSkillId;
		}

		public ActorDataSkill GetSelectedSkill()
		{
			ActorDataSkill selectedSkill = null;
			string selectedSkillId = GetSelectedSkillId();
			if(null != selectedSkillId)
			{
				selectedSkill = SingletonMonoBehaviour<Library<string, ActorDataSkill>>.Instance.GetLibraryElement(selectedSkillId);
			}

			return selectedSkill;
		}

		public void SetSelectedTargetActorGuid(uint targetActorGuid)
		{
			m_SelectedTargetActorGuid = targetActorGuid;
		}

		public uint GetSelectedTargetActorGuid()
		{
			return m_SelectedTargetActorGuid;
		}

		public bool GetIsSelectionComplete()
		{
			// Selection is complete only with a skill id and a nonzero target guid; a guid of 0
			// means no target.
			return null != GetSelectedSkillId() && 0 != GetSelectedTargetActorGuid();
		}

		/// <summary>
		/// Also clears the act-out blocks and the act-out skill choice, so each turn starts without
		/// earlier restrictions.
		/// </summary>
		public void ResetSelection()
		{
			m_SelectedSkillId = null;
			m_SelectedTargetActorGuid = 0;
			m_SelectedSkillActorData.Clear();

			m_ActOutBlockedTargetActorGuids.Clear();
			m_ActOutBlockedSkillIds.Clear();
			m_ActOutSelectedSkillId = null;
		}
		#endregion // combat - skills

		#region stat
		public IReadOnlyList<SourceType> GetUniqueSourceTypes()
		{
			return m_ActorData.GetUniqueSourceTypes();
		}

		/// <summary>
		/// The clamped and unclamped overloads differ only in the clamp flag passed to
		/// GetStatValue. Overloads taking an editor pref read that pref to decide whether to log.
		/// </summary>
		public float GetClampedStatValue(ActorStatType actorStatType)
		{
			return GetStatValue(actorStatType, null, null, 0f, true, false);
		}

		public float GetClampedStatValue(ActorStatType actorStatType, TextBasedEditorPrefsBoolType logEditorPrefBoolType)
		{
			return GetStatValue(actorStatType, null, null, 0f, true, TextBasedEditorPrefs.GetBool(logEditorPrefBoolType));
		}

		public float GetClampedStatValue(ActorStatType actorStatType, string subStatKey)
		{
			return GetStatValue(actorStatType, subStatKey, null, 0f, true, false);
		}

		public float GetClampedStatValue(ActorStatType actorStatType, string subStatKey, TextBasedEditorPrefsBoolType logEditorPrefBoolType)
		{
			return GetStatValue(actorStatType, subStatKey, null, 0f, true, TextBasedEditorPrefs.GetBool(logEditorPrefBoolType));
		}

		public float GetUnclampedStatValue(ActorStatType actorStatType)
		{
			return GetStatValue(actorStatType, null, null, 0f, false, false);
		}

		public float GetUnclampedStatValue(ActorStatType actorStatType, SourceType sourceType, float baseValue = 0f)
		{
			return GetStatValue(actorStatType, null, sourceType, baseValue, false, false);
		}

		public float GetUnclampedStatValue(ActorStatType actorStatType, SourceType sourceType, float baseValue, TextBasedEditorPrefsBoolType logEditorPrefBoolType)
		{
			return GetStatValue(actorStatType, null, sourceType, baseValue, false, TextBasedEditorPrefs.GetBool(logEditorPrefBoolType));
		}

		public float GetUnclampedStatValue(ActorStatType actorStatType, TextBasedEditorPrefsBoolType logEditorPrefBoolType)
		{
			return GetStatValue(actorStatType, null, null, 0f, false, TextBasedEditorPrefs.GetBool(logEditorPrefBoolType));
		}

		public float GetUnclampedStatValue(ActorStatType actorStatType, string subStatKey, SourceType sourceType, float baseValue = 0f)
		{
			return GetStatValue(actorStatType, subStatKey, sourceType, baseValue, false, false);
		}

		public float GetUnclampedStatValue(ActorDataStats actorDataStatsSum, ActorStatType actorStatType, string subStatKey, SourceType sourceType, float baseValue)
		{
			return GetStatValue(actorDataStatsSum, actorStatType, subStatKey, sourceType, baseValue, false, false);
		}

		public float GetUnclampedStatValue(ActorDataStats actorDataStatsSum, ActorStatType actorStatType, string subStatKey)
		{
			return GetStatValue(actorDataStatsSum, actorStatType, subStatKey, null, 0f, false, false);
		}

		private ActorDataStats GetActorDataStatsSumForStatType(ActorStatType actorStatType)
		{
			return GetActorDataStatsSumForStatType(actorStatType, null);
		}

		/// <summary>
		/// Builds a new sum filtered to one stat type. The predicate admits only data containers
		/// that hold that stat, and sourceType is passed on to the summing call unchanged.
		/// </summary>
		private ActorDataStats GetActorDataStatsSumForStatType(ActorStatType actorStatType, SourceType sourceType)
		{
			ActorDataStats actorDataStatsSum = new ActorDataStats();
			actorDataStatsSum.SetFilterStatType(actorStatType);

			m_ActorData.AddToDataContainerSum<ActorDataStats>(
				sourceType,
				(IDataContainer actorData) =>
				{
					bool valid = false;
					ActorDataStats actorDataStats = (ActorDataStats)actorData;
					if(null != actorDataStats && actorDataStats.StatContainer.GetHasStat(actorStatType))
					{
						valid = true;
					}
					return valid;
				},
				ref actorDataStatsSum);

			return actorDataStatsSum;
		}

		public float GetStatValue(ActorStatType actorStatType, string subStatKey, SourceType sourceType, float baseValue, bool clamp, bool log)
		{
			return GetStatValue(GetActorDataStatsSumForStatType(actorStatType, sourceType), actorStatType, subStatKey, sourceType, baseValue, clamp, log);
		}
		/// <summary>
		/// An editor test stat value overrides the computed result for its stat type. With no
		/// source, the clamped or unclamped total is used. With a source, the result is add + (add
		/// + base) × multiply, and clamp is ignored. For example, add 2, base 10 and multiply 0.5
		/// give 2 + 12 × 0.5 = 8. With multiply 0 the base value is dropped and the result is just
		/// 2.
		/// </summary>
		private float GetStatValue(ActorDataStats actorDataStatsSum, ActorStatType actorStatType, string subStatKey, SourceType sourceType, float baseValue, bool clamp, bool log)
		{
			float value = 0f;
			if(m_EditorPrefsTestActorStatType == actorStatType)
			{
				// Use editor value while applicable.
				value = m_EditorPrefsTestActorStatValue;
			}
			else
			{
				if(null == sourceType)
				{
					value = actorDataStatsSum.StatContainer.GetStatTotal(actorStatType, subStatKey, clamp);
				}
				else
				{
					float statAdd = actorDataStatsSum.StatContainer.GetStatAddValue(actorStatType, subStatKey);
					if(0f != statAdd)
					{
						value += statAdd;
					}

	                // Note: - there should be a distinction for the substats and the multipliers. Should not add the baseValue + substat additives (possible leaning attack example)
					float statMultiply = actorDataStatsSum.StatContainer.GetStatMultiplyValue(actorStatType, subStatKey);
					if(0f != statMultiply)
					{
						value += ((statAdd + baseValue) * statMultiply);
					}
				}

				if(log)
				{
					string statString = actorStatType.GetName();

					// Builds a fresh sum for each source and logs only the sources whose add or
					// multiply part is not near zero. The multiply part is shown as a percent.
					void logStatSource(SourceType logSourceType)
					{
						ActorDataStats actorDataStats = GetActorDataStatsSumForStatType(actorStatType, logSourceType);
						float statAdd = actorDataStats.StatContainer.GetStatAddValue(actorStatType, subStatKey);
						float statMultiply = actorDataStats.StatContainer.GetStatMultiplyValue(actorStatType, subStatKey);
						if(!MathUtils.IsEpsilonZero(statAdd, MathUtils.EPSILON) || !MathUtils.IsEpsilonZero(statMultiply, MathUtils.EPSILON))
						{
							RedDebug.Log(TextBasedEditorPrefsBaseType.BATTLE_TAG, $"ActorStat: {statString}-{logSourceType.GetName()} + {statAdd}, x {statMultiply * 100}%");
						}
					}

					if(null != subStatKey)
					{
						statString = statString + "[" + subStatKey + "]";
					}

					RedDebug.Log(TextBasedEditorPrefsBaseType.BATTLE_TAG, $"ActorStat: {m_ActorGuid} stat {statString}:{value}");
					if(null != sourceType)
					{
						logStatSource(sourceType);
					}
					else
					{
						// With no source given, every unique source type in m_ActorData is logged
						// separately.
						foreach(SourceType uniqueSourceType in GetUniqueSourceTypes())
						{
							logStatSource(uniqueSourceType);
						}
					}
				}
			}

			return value;
		}

		public string[] GetSubstatKeys(ActorStatType actorStatType)
		{
			return GetSubstatKeys(GetActorDataStatsSumForStatType(actorStatType), actorStatType);
		}

		public string[] GetSubstatKeys(ActorDataStats actorDataStatsSum, ActorStatType actorStatType)
		{
			return actorDataStatsSum.StatContainer.GetStatSubStatKeys(actorStatType);
		}

		/// <summary>
		/// Calls the full clamped getter for each substat key, so the data sum is rebuilt once per
		/// key.
		/// </summary>
		public IReadOnlyDictionary<string, float> GetClampedSubstatValues(ActorStatType actorStatType)
		{
			Dictionary<string, float> substatValues = new Dictionary<string, float>();
			foreach(string subStatKey in GetSubstatKeys(actorStatType))
			{
				substatValues[subStatKey] = GetClampedStatValue(actorStatType, subStatKey);
			}

			return substatValues;
		}

		public IReadOnlyDictionary<SourceType, float> GetAddStatValuesBySource(ActorStatType actorStatType)
		{
			return GetAddStatValuesBySource(actorStatType, false);
		}

		public IReadOnlyDictionary<SourceType, float> GetAddStatValuesBySource(ActorStatType actorStatType, TextBasedEditorPrefsBoolType logEditorPrefBoolType)
		{
			return GetAddStatValuesBySource(actorStatType, TextBasedEditorPrefs.GetBool(logEditorPrefBoolType));
		}

		/// <summary>
		/// Walks every stats container with its source type and skips add values that are near
		/// zero. AddValue stores each remaining value under that source, so a source with several
		/// containers yields one entry.
		/// </summary>
		public IReadOnlyDictionary<SourceType, float> GetAddStatValuesBySource(ActorStatType actorStatType, bool log)
		{
			Dictionary<SourceType, float> returnStatValuesBySourceDictionary = new Dictionary<SourceType, float>();

			m_ActorData.CallPerDataContainer<ActorDataStats>(
				(ActorDataStats actorDataStats, SourceType lastSourceType) =>
				{
					float value = actorDataStats.StatContainer.GetStatAddValue(actorStatType);
					if(!MathUtils.IsEpsilonZero(value, MathUtils.EPSILON))
					{
						returnStatValuesBySourceDictionary.AddValue(lastSourceType, value);

						if(log)
						{
							LogAddStatFromSource(actorStatType, value, lastSourceType);
						}
					}
				});

			return returnStatValuesBySourceDictionary;
		}

		public void GetUnclampedSubstatValues(ActorStatType actorStatType, ref Dictionary<string, float> outUnclampedSubstatValues)
		{
			ActorDataStats actorDataStatsSum = GetActorDataStatsSumForStatType(actorStatType);

			GetUnclampedSubstatValues(actorDataStatsSum, actorStatType, ref outUnclampedSubstatValues);
		}

		/// <summary>
		/// Reuses the sum passed in for every key instead of rebuilding it. Results are written
		/// into the caller's dictionary without clearing it first, so older keys remain.
		/// </summary>
		public void GetUnclampedSubstatValues(ActorDataStats actorDataStatsSum, ActorStatType actorStatType, ref Dictionary<string, float> outUnclampedSubstatValues)
		{
			string[] substatKeys = GetSubstatKeys(actorDataStatsSum, actorStatType);
			foreach(string substatKey in substatKeys)
			{
				outUnclampedSubstatValues[substatKey] = GetUnclampedStatValue(actorDataStatsSum, actorStatType, substatKey);
			}
		}
		#endregion // stat
	}
}
