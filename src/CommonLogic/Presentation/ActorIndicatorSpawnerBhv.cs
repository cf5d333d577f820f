/*
 * Shows pooled selection indicators above actors in combat or in the inn, for whichever game mode
 * m_GameModeType selects. It reacts to EventManager events and to combat presentation state
 * changes. Each actor guid maps to one pair: a selection indicator and a multi-hit indicator. Both
 * are spawned together by SpawnIndicator and returned to the global pool together by
 * ClearAllIndicators or RecycleIndicator. Skill selection rebuilds the performer and target
 * indicators and links neighbouring multi-hit targets; hovering then highlights targets and raises
 * their depth priority. Listeners exist only while the configured mode is active, and the pools
 * must be created in OnScenesLoadedStart before any indicator is spawned.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Code.Actor;
using Assets.Code.Actor.Events;
using Assets.Code.Actor.Queries;
using Assets.Code.CommonLogic.Events;
using Assets.Code.CommonLogic.Pooling;
using Assets.Code.Combat;
using Assets.Code.Combat.Presentation;
using Assets.Code.Combat.Presentation.Queries;
using Assets.Code.Combat.Queries;
using Assets.Code.Campaign;
using Assets.Code.Combat.Events;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Inn.Events;
using Assets.Code.Library;
using Assets.Code.Loading;
using Assets.Code.Management;
using Assets.Code.Skill.Events;
using Assets.Code.Tests;
using Assets.Code.UI.Queries;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.CommonLogic.Presentation
{
	public class ActorIndicatorSpawnerBhv : MonoBehaviour,
		IScenesLoadedStart,
		IGameModeEnterStart,
		IGameModeExitComplete,
		IOnCombatPresentationStateChange,
		IMonobehaviourValidationTest
	{
		/// <summary>
		/// Picks the one game mode (COMBAT by default) this spawner serves; it gates listener
		/// registration and decides which actor list GetActorsForGameMode returns.
		/// </summary>
		[SerializeField]
		private SelectionGameModeType m_GameModeType = new SelectionGameModeType(GameModeType.COMBAT);

		/// <summary>
		/// Keyed by actor guid, at most one indicator pair per actor. Both halves are always filled
		/// by SpawnIndicator, so a lookup miss yields a default pair whose null Key callers skip
		/// with the null-conditional operator.
		/// </summary>
		private Dictionary<uint, KeyValuePair<ActorSelectionIndicatorBhv, ActorMultiHitIndicatorBhv>> m_SpawnedIndicatorToActorMap = new Dictionary<uint, KeyValuePair<ActorSelectionIndicatorBhv, ActorMultiHitIndicatorBhv>>();
		/// <summary>
		/// Scratch set for ClearAllIndicators, which cannot remove dictionary entries while
		/// enumerating the dictionary, so guids are gathered here and removed afterwards.
		/// </summary>
		private HashSet<uint> m_IndicatorsToClear = new HashSet<uint>();
		/// <summary>
		/// Actors highlighted by the current hover; each had its depth priority raised to 3 and
		/// must be reset to 0 and deselected on hover exit before the list is cleared.
		/// </summary>
		private List<CombatActorBhv> m_MouseOverTargets = new List<CombatActorBhv>(4);
		private List<uint> m_affectedTargetGuids = new List<uint>();

		[SerializeField]
		private GameObject m_ActorSelectionIndicatorPrefab = null;

		[SerializeField]
		private GameObject m_ActorMultiHitIndicatorsPrefab = null;

		/// <summary>
		/// Its combatPresentationState marks when the performer indicator routine is queued; its
		/// Priority orders that routine and WaitForBeat sets how long it lasts.
		/// </summary>
		[SerializeField]
		private CombatBeat m_BeginTurnBeat = null;

		/// <summary>
		/// Its combatPresentationState marks when the sheen routine is queued on the current
		/// actor's indicator.
		/// </summary>
		[SerializeField]
		private CombatBeat m_SheenBeat = null;

		/// <summary>
		/// Updated only when an indicator actually switches to the Performer type; compared against
		/// new selections to choose Friendly or Enemy by team and to decide whether the performer
		/// indicator needs the beat coroutine.
		/// </summary>
		private uint m_LastPerformer;
		//Used to determine if we need to refresh target lists
		private ActorDataSkill m_LastSelectedSkill = null;
		/// <summary>
		/// Lets the first IDLE state after a clearing state queue the performer beat once; any
		/// state other than IDLE or PRE_SKILL resets it.
		/// </summary>
		private bool m_showedBeganTurnBeat = false;

		/// <summary>
		/// Set on hover enter or from QueryHoveredActor after a skill is chosen; OnActorHover
		/// dereferences it, so it must be non-null whenever that method runs.
		/// </summary>
		private ActorBhv m_hoveredActor = null;

		#region Callback Registration

		/// <summary>
		/// Must stay mirrored by RemoveListeners: both branch on the same mode selection, so the
		/// inn or hover listener added here is the one removed there.
		/// </summary>
		void AddListeners()
		{
			EventManager.AddListener<EventSkillFinalizeResults>(HandleSkillCalculateResults);
			EventManager.AddListener<EventSkillSelectionChanged>(HandleEventSkillSelectionChanged);
			EventManager.AddListener<EventBattlePass>(HandleEventBattlePass);
			EventManager.AddListener<EventSelectActor>(HandleEventSelectActor);
			EventManager.AddListener<EventActorControllerClearValidSkills>(HandleEventActorControllerClearValidSkills);

			if (m_GameModeType.GetSelection() == GameModeType.INN)
			{
				EventManager.AddListener<EventInnStateChanged>(Handle_EventInnStateChanged);
			}
			else if (m_GameModeType.GetSelection() == GameModeType.COMBAT)
			{
				EventManager.AddListener<EventActorSelectionHoverChanged>(HandleEventActorSelectionHoverChanged);
			}
		}

		void RemoveListeners()
		{
			EventManager.RemoveListener<EventSkillFinalizeResults>(HandleSkillCalculateResults);
			EventManager.RemoveListener<EventSkillSelectionChanged>(HandleEventSkillSelectionChanged);
			EventManager.RemoveListener<EventBattlePass>(HandleEventBattlePass);
			EventManager.RemoveListener<EventSelectActor>(HandleEventSelectActor);
			EventManager.RemoveListener<EventActorControllerClearValidSkills>(HandleEventActorControllerClearValidSkills);

			if (m_GameModeType.GetSelection() == GameModeType.INN)
			{
				EventManager.RemoveListener<EventInnStateChanged>(Handle_EventInnStateChanged);
			}
			else if (m_GameModeType.GetSelection() == GameModeType.COMBAT)
			{
				EventManager.RemoveListener<EventActorSelectionHoverChanged>(HandleEventActorSelectionHoverChanged);
			}
		}
		#endregion Callback Registration

		/// <summary>
		/// Needs m_hoveredActor and m_LastSelectedSkill to be set, as both callers ensure. It
		/// appends to m_MouseOverTargets, raises those actors to depth priority 3, and turns on the
		/// selection highlight of any non-stealthed target that already has an indicator.
		/// </summary>
		private void OnActorHover()
		{
			ActorInstance selectedActor = QuerySelectedActor.Trigger().SelectedActor;
			if (selectedActor == null)
			{
				return;
			}

			// When the selected actor is on the enemy team, hover highlighting only applies to
			// skills flagged always-input.
			if (selectedActor.TeamIndex == BattleTeams.ENEMY_TEAM_INDEX
				&& !m_LastSelectedSkill.m_IsAlwaysInput)
			{
				return;
			}

			// Only a hovered actor that is a valid target of the selected actor's skill starts any
			// highlighting.
			QueryIsSelectedSkillTarget queryIsSelectedSkillTarget = QueryIsSelectedSkillTarget.Trigger(selectedActor.m_ActorGuid, m_hoveredActor.GetActorGuid());
			if (queryIsSelectedSkillTarget.m_IsValidTarget)
			{
				// A multi-hit skill highlights every valid target in the mode's actor list, not
				// just the hovered one, so hovering any one target shows the whole group.
				if (m_LastSelectedSkill.m_IsMultiHit)
				{
					var actorsToCheck = GetActorsForGameMode(m_GameModeType.GetSelection());
					foreach (uint actorGuid in actorsToCheck)
					{
						QueryIsSelectedSkillTarget actorQueryIsSelectedSkillTarget = QueryIsSelectedSkillTarget.Trigger(selectedActor.m_ActorGuid, actorGuid);
						if (actorQueryIsSelectedSkillTarget.m_IsValidTarget)
						{
							QueryGetCombatActorBhv getCombatActorBhv = QueryGetCombatActorBhv.Trigger(actorGuid);
							m_MouseOverTargets.Add(getCombatActorBhv.CombatActorBhv);
							SetDepthPriorityForActor(getCombatActorBhv.CombatActorBhv, 3);
							if (!actorQueryIsSelectedSkillTarget.m_IsStealthedTarget)
							{
								KeyValuePair<ActorSelectionIndicatorBhv, ActorMultiHitIndicatorBhv> targetIndicatorPair;
								// A miss leaves the default pair, whose null Key makes the
								// highlight call a no-op for actors without an indicator.
								m_SpawnedIndicatorToActorMap.TryGetValue(actorGuid, out targetIndicatorPair);
								targetIndicatorPair.Key?.SetSelection(true);
							}
						}
					}
				}
				else if (QuerySelectedActor.Trigger().SelectedActor != m_hoveredActor.ActorInstance)
				{
					// Reached only for a single-target skill when the hovered actor is not the
					// selected actor itself.
					CombatActorBhv combatActor = m_hoveredActor.GetComponent<CombatActorBhv>();
					m_MouseOverTargets.Add(combatActor);
					SetDepthPriorityForActor(combatActor, 3);
					if (!queryIsSelectedSkillTarget.m_IsStealthedTarget)
					{
						KeyValuePair<ActorSelectionIndicatorBhv, ActorMultiHitIndicatorBhv> combatPair;
						m_SpawnedIndicatorToActorMap.TryGetValue(m_hoveredActor.GetActorGuid(), out combatPair);
						combatPair.Key?.SetSelection(true);
					}
				}
			}
		}

		/// <summary>
		/// Combat-only handler; hover is ignored entirely until a skill has been selected.
		/// </summary>
		private void HandleEventActorSelectionHoverChanged(EventActorSelectionHoverChanged evt)
		{
			if (m_LastSelectedSkill == null)
			{
				return;
			}

			if (evt.m_IsHovered)
			{
				m_hoveredActor = evt.m_ActorBhv;
				OnActorHover();
			}
			else
			{
				m_hoveredActor = null;

				// reset all the multiHits back to not being selected
				// like fancy or firebrand
				foreach (CombatActorBhv combatActorBhv in m_MouseOverTargets)
				{
					// Unity's overloaded null check also catches actors destroyed since they were
					// added.
					if (combatActorBhv == null)
					{
						continue;
					}

					SetDepthPriorityForActor(combatActorBhv, 0);
				}

				foreach (CombatActorBhv combatActorBhv in m_MouseOverTargets)
				{
					KeyValuePair<ActorSelectionIndicatorBhv, ActorMultiHitIndicatorBhv> combatPair;
					m_SpawnedIndicatorToActorMap.TryGetValue(combatActorBhv.GetActorGuid(), out combatPair);
					combatPair.Key?.SetSelection(false);
				}

				m_MouseOverTargets.Clear();
			}
		}

		/// <summary>
		/// Decides whether a newly selected actor gets an indicator by scanning every other actor
		/// with a selected skill. In the inn, any such actor blocks the new indicator. In combat,
		/// only an actor whose selected skill is multi-hit blocks it, so that multi-hit display
		/// survives the turn change.
		/// </summary>
		private void HandleEventSelectActor(EventSelectActor evt)
		{
			bool doSelection = true;

			// check for other actors (that the actor has chosen a skill)
			// we will check for emphasis (multi hits) and don't do the sheen effect
			var actorsToCheck = GetActorsForGameMode(m_GameModeType.GetSelection());
			foreach (uint actorGuid in actorsToCheck)
			{
				if (actorGuid == evt.m_ActorGuid)
				{
					continue;
				}
				
				// A null skill id means that actor has chosen nothing and cannot block selection.
				string skillId = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(actorGuid).GetSelectedSkillId();
				if (skillId == null)
				{
					continue;
				}

				if (m_GameModeType.GetSelection() == GameModeType.INN)
				{
					doSelection = false;
					break;
				}

				if (m_GameModeType.GetSelection() == GameModeType.COMBAT)
				{
					ActorDataSkill actorSkill = SingletonMonoBehaviour<Library<string, ActorDataSkill>>.Instance.GetLibraryElement(skillId);
					if (actorSkill == null || !actorSkill.m_IsMultiHit)
					{
						continue;
					}

					// if we have multihit a new actor turn will not clear or select anything
					doSelection = false;
					break;
				}
				else if (skillId.Length > 0)
				{
					doSelection = true;
				}
			}

			// In the inn, the new actor becomes the performer and every other indicator is
			// cleared. In combat, only selections not made by user input are marked, Friendly when
			// on the last performer's team and Enemy otherwise. The clear flag only acts on the
			// Performer type, so neither combat call clears anything.
			if (doSelection)
			{
				if (m_GameModeType.GetSelection() == GameModeType.INN)
				{
					SpawnIndicator(ActorSelectionIndicatorBhv.IndicatorType.Performer, evt.m_ActorGuid, true);
				}
				else if (m_GameModeType.GetSelection() == GameModeType.COMBAT)
				{
					if (!evt.m_IsUserInput)
					{
						// If the actor is on the same team as the previous performer that this is a friendly
						// If the actor is on a different team that this is an enemy
						var selectedInstance = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(evt.m_ActorGuid);
						var lastPerformerInstance = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(m_LastPerformer);
						if (selectedInstance.TeamIndex == lastPerformerInstance.TeamIndex)
						{
							SpawnIndicator(ActorSelectionIndicatorBhv.IndicatorType.Friendly, evt.m_ActorGuid, false);
						}
						else
						{
							SpawnIndicator(ActorSelectionIndicatorBhv.IndicatorType.Enemy, evt.m_ActorGuid, true);
						}	
					}
				}
			}
		}
		
		/// <summary>
		/// Recycles the indicator of every actor in the mode's list except the performer. Each
		/// removal raises EventActorIndicatorHidden through RecycleIndicator. The performer keeps
		/// its indicator and, if it is active, has it re-spawned as Performer.
		/// </summary>
		void HandleEventActorControllerClearValidSkills(EventActorControllerClearValidSkills actorControllerClearValidSkillsEvent)
		{
			var actorsToCheck = GetActorsForGameMode(m_GameModeType.GetSelection());
			foreach (uint actorGuid in actorsToCheck)
			{
				if (actorGuid == actorControllerClearValidSkillsEvent.m_PerformerActorGuid)
				{
					// if the actor still has the performer indicator render it again so that it is no longer in alpha
					KeyValuePair<ActorSelectionIndicatorBhv, ActorMultiHitIndicatorBhv> indicatorPair = DictionaryUtils.TryGetValue(m_SpawnedIndicatorToActorMap, actorGuid);
					if (indicatorPair.Key != null && indicatorPair.Key.GetHasActiveIndicator())
					{
						SpawnIndicator(ActorSelectionIndicatorBhv.IndicatorType.Performer, actorGuid, false);
					}
				}
				else
				{
					RecycleIndicator(actorGuid);
				}
			}
		}

		/// <summary>
		/// Always starts from a full clear, performer included. On selection it caches the skill,
		/// marks valid targets as Friendly or Enemy by the skill's friendly flag, and marks
		/// stealthed targets as Enemy. It then puts the performer indicator on the acting actor,
		/// links adjacent multi-hit targets and reapplies hover highlighting. On deselection only
		/// the performer indicator may come back.
		/// </summary>
		private void HandleEventSkillSelectionChanged(EventSkillSelectionChanged evt)
		{
			ClearAllIndicators(true);

			if (evt.m_IsSelected)
			{
				m_LastSelectedSkill = SingletonMonoBehaviour<Library<string, ActorDataSkill>>.Instance.GetLibraryElement(evt.m_SkillId);
				bool bIsFriendly = false;
				bool bIsMultiHit = false;
				if (m_LastSelectedSkill != null)
				{
					bIsFriendly = m_LastSelectedSkill.m_IsFriendly;
					bIsMultiHit = m_LastSelectedSkill.m_IsMultiHit;
				}

				// Guids are collected even when no target indicator is spawned, because
				// TryShowMultiHitIndicators needs the full friendly and enemy target sets.
				List<uint> friendlyActorGuids = new List<uint>();
				List<uint> enemyActorGuids = new List<uint>();
				
				QuerySelectedSkillTargets querySelectedSkillTargets = QuerySelectedSkillTargets.Trigger(evt.m_ActorGuid, evt.m_SkillId);
				// Pass skills and unknown skill ids skip valid-target markers.
				// A null m_ValidTargetActorGuids is treated as having no targets further down.
				if (querySelectedSkillTargets.m_ValidTargetActorGuids != null && 
					m_LastSelectedSkill != null && !m_LastSelectedSkill.IsPassSkill)
				{
					foreach (uint validTargetActorGuid in querySelectedSkillTargets.m_ValidTargetActorGuids)
					{
						ActorSelectionIndicatorBhv.IndicatorType indicatorType;
						if (bIsFriendly)
						{
							indicatorType = ActorSelectionIndicatorBhv.IndicatorType.Friendly;
							friendlyActorGuids.Add(validTargetActorGuid);
						}
						else
						{
							indicatorType = ActorSelectionIndicatorBhv.IndicatorType.Enemy;
							enemyActorGuids.Add(validTargetActorGuid);
						}

						// Target indicators appear for user input, or for skills that are
						// multi-hit or always-input; the color call runs for Friendly targets as
						// well as Enemy ones.
						if (evt.m_IsUserInput || bIsMultiHit || m_LastSelectedSkill.m_IsAlwaysInput)
						{
							ActorSelectionIndicatorBhv actorSelectionBhv = SpawnIndicator(indicatorType, validTargetActorGuid, false);
							actorSelectionBhv.SetEnemyTargetColor();
						}
					}
				}

				// Stealthed targets are always shown as Enemy with the stealth color, whatever the
				// skill's friendly flag, and join the enemy list for multi-hit linking.
				if (querySelectedSkillTargets.m_StealthedTargetActorGuids != null)
				{
					foreach (uint validTargetActorGuid in querySelectedSkillTargets.m_StealthedTargetActorGuids)
					{
						ActorSelectionIndicatorBhv actorSelectionBhv = SpawnIndicator(ActorSelectionIndicatorBhv.IndicatorType.Enemy, validTargetActorGuid, false);
						actorSelectionBhv.SetEnemyStealthColor();
						enemyActorGuids.Add(validTargetActorGuid);
					}
				}

				// An actor that is its own valid target already holds a target indicator, so it is
				// not overwritten with Performer; a null target list always gets the performer
				// indicator.
				if (querySelectedSkillTargets.m_ValidTargetActorGuids == null || !querySelectedSkillTargets.m_ValidTargetActorGuids.Contains(evt.m_ActorGuid))
				{
					// First case, indicator has changed on the selected actor, spawn indicator with prebeat
					if (m_LastPerformer != evt.m_ActorGuid)
					{
						// The coroutine spawns one frame later, and with true it clears all
						// indicators before placing the performer one on the new actor.
						StartCoroutine(ShowIndicatorWithBeat(ActorSelectionIndicatorBhv.IndicatorType.Performer, evt.m_ActorGuid, true));
					}
					// Second case, indicator is on the same actor, just spawn the indicator
					else
					{
						SpawnIndicator(ActorSelectionIndicatorBhv.IndicatorType.Performer, evt.m_ActorGuid, false);
					}
				}

				if (bIsMultiHit)
				{
					// Find each multi-hit actor on each team and spawn displays for them
					TryShowMultiHitIndicators(friendlyActorGuids, ActorSelectionIndicatorBhv.IndicatorType.Friendly);
					TryShowMultiHitIndicators(enemyActorGuids, ActorSelectionIndicatorBhv.IndicatorType.Enemy);
				}

				// Picks up an actor already under the cursor so targets show without a fresh hover
				// event, as the comment below notes for the inn.
				if (m_hoveredActor == null)
				{
					// this lets us show the valid targets when hovering over a multi hit sick in inn
					// without needing to first hover over a valid target
					QueryHoveredActor queryHoveredActor = QueryHoveredActor.Trigger(false);
					if (queryHoveredActor.m_actorGuid.IsValid())
					{
						var queryActorBhv = QueryGetActorBhv.Trigger(queryHoveredActor.m_actorGuid);
						m_hoveredActor = queryActorBhv.actorBhv;
					}
				}

				if (m_hoveredActor != null && m_LastSelectedSkill != null)
				{
					OnActorHover();
				}
			}
			else
			{
				// On deselection the skill is looked up again from the event, since
				// m_LastSelectedSkill is only updated on selection.
				ActorDataSkill actorSkill = SingletonMonoBehaviour<Library<string, ActorDataSkill>>.Instance.GetLibraryElement(evt.m_SkillId);

				bool bIsFriendlyTargetValid = false;
				if (actorSkill != null)
				{
					bIsFriendlyTargetValid = actorSkill.m_IsFriendlySelfTargetValid;
				}

				if (bIsFriendlyTargetValid)
				{
					SpawnIndicator(ActorSelectionIndicatorBhv.IndicatorType.Performer, evt.m_ActorGuid, false);
				}
			}
		}

		/// <summary>
		/// A battle pass drops every indicator, performer included.
		/// </summary>
		private void HandleEventBattlePass(EventBattlePass evt)
		{
			ClearAllIndicators(true);
		}

		/// <summary>
		/// Final skill results clear only non-performer indicators, so the performer stays visible
		/// while results play.
		/// </summary>
		private void HandleSkillCalculateResults(EventSkillFinalizeResults evt)
		{
			ClearAllIndicators(false);
		}

		/// <summary>
		/// Ignored outside play mode. States other than IDLE and PRE_SKILL clear target indicators,
		/// and clear performer ones too on AFTER_TURN or PLAY_SKILL. The method then queues
		/// presentation routines: the performer beat, the sheen, and the hide at END_TURN, which
		/// uses priority -900. AFTER_TURN also forgets the skill and hover.
		/// </summary>
		public void OnCombatPresentationStateChange(CombatPresentationState enterState, CombatPresentationBhv combatPresentationBhv)
		{
			if (!Application.IsPlaying(this))
			{
				return;
			}

			// End of turn or battle, hide everything
			if (enterState != CombatPresentationState.IDLE && enterState != CombatPresentationState.PRE_SKILL)
			{
				ClearAllIndicators(enterState == CombatPresentationState.AFTER_TURN || enterState == CombatPresentationState.PLAY_SKILL);
				m_showedBeganTurnBeat = false;
			}

			QuerySelectedActor selectedActorQuery = QuerySelectedActor.Trigger();
			if (selectedActorQuery.SelectedActor == null)
			{
				return;
			}

			// Example: after PLAY_SKILL resets the flag, the first IDLE queues the performer
			// routine and sets the flag; a second IDLE queues nothing unless IDLE is also the
			// begin-turn beat's own state.
			if (m_BeginTurnBeat.combatPresentationState == enterState ||
				(enterState == CombatPresentationState.IDLE && !m_showedBeganTurnBeat))
			{
				m_showedBeganTurnBeat = true;
				combatPresentationBhv.AddRoutine(new CombatPresentationRoutine(
					ShowIndicatorWithBeat(ActorSelectionIndicatorBhv.IndicatorType.Performer, 
						selectedActorQuery.SelectedActor.ActorGuid, false),
					"Show Performer Indicator", this.gameObject, m_BeginTurnBeat.Priority));
			}

			if (m_SheenBeat.combatPresentationState == enterState)
			{
				// The sheen only plays when the selected actor's controller currently accepts
				// input.
				if (selectedActorQuery.SelectedActor.Controller.GetIsInputValid())
				{
					combatPresentationBhv.AddRoutine(new CombatPresentationRoutine(
						PlaySheenOnIndicator(selectedActorQuery.SelectedActor.ActorGuid, m_SheenBeat),
						"Playing Sheen on Current Actor Indicator", this.gameObject, m_SheenBeat.Priority));
				}
			}

			if (enterState == CombatPresentationState.END_TURN)
			{
				combatPresentationBhv.AddRoutine(new CombatPresentationRoutine(
					HideAllIndicators(),
					"Hide All Indicators", this.gameObject, -900));
			}
			else if (enterState == CombatPresentationState.AFTER_TURN)
			{
				m_LastSelectedSkill = null;
				m_hoveredActor = null;
			}
		}

		/// <summary>
		/// Any inn state change drops every indicator, performer included.
		/// </summary>
		void Handle_EventInnStateChanged(EventInnStateChanged restStateChanged)
		{
			ClearAllIndicators(true);
		}

		// IGameModeEnterStart
		public void OnGameModeEnterStart(GameModeType enteringGameMode, bool isLoad)
		{
			// Only entering the configured mode registers listeners, so a spawner set to INN stays
			// silent during combat and the reverse.
			if (enteringGameMode == m_GameModeType.GetSelection())
			{
				AddListeners();
			}
		}

		// IGameModeExitComplete
		public void OnGameModeExitComplete(GameModeType exitingGameMode)
		{
			// Leaving the mode unregisters first, then clears all indicators so none remain from
			// the mode being left.
			if (exitingGameMode == m_GameModeType.GetSelection())
			{
				RemoveListeners();
				ClearAllIndicators(true);
			}
		}

		// IScenesLoadedStart
		public void OnScenesLoadedStart()
		{
            // Creates the two pools with 8 objects each; SpawnIndicator draws from them, so this
            // must run before any event handler spawns an indicator.
            GlobalObjectPool.CreatePool(m_ActorSelectionIndicatorPrefab, 8, ObjectPool<GameObject>.MaxCapacityBehaviour.ReturnNull);
            GlobalObjectPool.CreatePool(m_ActorMultiHitIndicatorsPrefab, 8, ObjectPool<GameObject>.MaxCapacityBehaviour.ReturnNull);
            m_ActorSelectionIndicatorPrefab.SetActive(false);
            m_ActorMultiHitIndicatorsPrefab.SetActive(false);
        }

		/// <summary>
		/// The deferred clear runs through MonoBehaviourRunner instead of this object, so it still
		/// runs after this behaviour is disabled.
		/// </summary>
		private void OnDisable()
		{
			//We need to have this coroutine call because OnCombatPresenationStateChange
			//is not guaranteed to be called before or after Destroy is called in and only
			//in edge cases will we end up in the wrong indicator state.
			MonoBehaviourRunner.RunRoutine(CoroutineUtil.WaitForEndOfFrame(() =>
			{
				ClearAllIndicators(true);
			}));
		}

		/// <summary>
		/// With false, Performer indicators stay in place while all others are recycled. Both
		/// halves of each pair are reset and returned to the pool. Unlike RecycleIndicator, no
		/// EventActorIndicatorHidden is raised here.
		/// </summary>
		public void ClearAllIndicators(bool clearPerformerIndicators)
		{
			foreach (var kvp in m_SpawnedIndicatorToActorMap)
			{
				if (kvp.Value.Key.CurrentIndicatorType != ActorSelectionIndicatorBhv.IndicatorType.Performer || clearPerformerIndicators)
				{
					ActorSelectionIndicatorBhv indicatorBhv = kvp.Value.Key;
					indicatorBhv.ResetIndicators();
                    GlobalObjectPool.Recycle(indicatorBhv.gameObject);

					ActorMultiHitIndicatorBhv actorMultiHitIndicatorBhv = kvp.Value.Value;
					actorMultiHitIndicatorBhv.OnRecycle();
                    GlobalObjectPool.Recycle(actorMultiHitIndicatorBhv.gameObject);

					m_IndicatorsToClear.Add(kvp.Key);
				}
			}

			// Clear from the dict those entries we have destroyed
			foreach (var guid in m_IndicatorsToClear)
			{
				m_SpawnedIndicatorToActorMap.Remove(guid);
			}

			m_IndicatorsToClear.Clear();
		}

		/// <summary>
		/// Returns the actor's existing selection indicator or spawns a new pair for it, then
		/// switches the indicator type only if it differs. Example: calling with Enemy for an actor
		/// already shown as Enemy just returns that indicator unchanged. A Performer request with
		/// clearIfPerformer true first clears every indicator, so the new performer stands alone.
		/// </summary>
		private ActorSelectionIndicatorBhv SpawnIndicator(ActorSelectionIndicatorBhv.IndicatorType indicatorType, uint actorGuid, bool clearIfPerformer)
		{
			if (indicatorType == ActorSelectionIndicatorBhv.IndicatorType.Performer)
			{
				if (clearIfPerformer)
				{
                    ClearAllIndicators(true);
                }
			}

			KeyValuePair<ActorSelectionIndicatorBhv, ActorMultiHitIndicatorBhv> indicatorPair;
			
			// If we don't already have the indicator for this actor, create it
			if (!m_SpawnedIndicatorToActorMap.TryGetValue(actorGuid, out indicatorPair))
			{
                // Both halves are parented under this object; sibling order puts the selection
                // indicator first and the multi-hit indicator last among its children.
                ActorSelectionIndicatorBhv indicatorBhv = GlobalObjectPool.Spawn<ActorSelectionIndicatorBhv>(m_ActorSelectionIndicatorPrefab, this.transform);
                ActorMultiHitIndicatorBhv multiHitIndicator = GlobalObjectPool.Spawn<ActorMultiHitIndicatorBhv>(m_ActorMultiHitIndicatorsPrefab, this.transform);
				indicatorBhv.transform.SetAsFirstSibling();
				multiHitIndicator.transform.SetAsLastSibling();

				indicatorPair = new KeyValuePair<ActorSelectionIndicatorBhv, ActorMultiHitIndicatorBhv>(indicatorBhv, multiHitIndicator);

				indicatorBhv.SetActor(actorGuid, multiHitIndicator);

				m_SpawnedIndicatorToActorMap.Add(actorGuid, indicatorPair);
			}

			// If we are not of the same indicator type swap out the indicators
			if (indicatorPair.Key.CurrentIndicatorType != indicatorType)
			{
				if (indicatorType == ActorSelectionIndicatorBhv.IndicatorType.Enemy)
				{
					// Enemy gets the target color before activation; stealth callers override it
					// after the return.
					indicatorPair.Key.SetEnemyTargetColor();
				}
				indicatorPair.Key.SetIndicatorTypeActive(indicatorType);

				if (indicatorType == ActorSelectionIndicatorBhv.IndicatorType.Performer)
				{
					m_LastPerformer = actorGuid;
				}
			}

			return indicatorPair.Key;
		}

		/// <summary>
		/// Does nothing for an actor without an indicator; otherwise it recycles both halves, drops
		/// the map entry and announces the hidden indicator.
		/// </summary>
		private void RecycleIndicator(uint actorGuid)
		{
			KeyValuePair<ActorSelectionIndicatorBhv, ActorMultiHitIndicatorBhv> indicatorPair;
			if (m_SpawnedIndicatorToActorMap.TryGetValue(actorGuid, out indicatorPair))
			{
				ActorSelectionIndicatorBhv selectionIndicatorBhv = indicatorPair.Key;
				selectionIndicatorBhv.ResetIndicators();
                GlobalObjectPool.Recycle(selectionIndicatorBhv.gameObject);

				ActorMultiHitIndicatorBhv multiHitIndicatorBhv = indicatorPair.Value;
				multiHitIndicatorBhv.OnRecycle();
                GlobalObjectPool.Recycle(multiHitIndicatorBhv.gameObject);

				m_SpawnedIndicatorToActorMap.Remove(actorGuid);

				EventActorIndicatorHidden.Trigger(actorGuid);
			}
		}

		/// <summary>
		/// Combat uses the current battle actors; every other mode, the inn included, uses the
		/// campaign roster's party members.
		/// </summary>
		private IReadOnlyList<uint> GetActorsForGameMode(GameModeType gameModeType)
		{
			if (gameModeType == GameModeType.COMBAT)
			{
				return QueryCurrentActors.Trigger().m_CurrentActorGuids;
			}
			else
			{
				return SingletonMonoBehaviour<CampaignBhv>.Instance.Roster.GetActorGuids(RosterStatusType.PARTY);
			}
		}

		/// <summary>
		/// Compares each unordered pair of guids once and links two actors whose ranks are
		/// adjacent. The front actor's indicator points to the back actor's. Example: front ranks 1
		/// and 3, with the first actor's back rank 2; since 2 == 3 - 1, the rank-1 actor's
		/// indicator is linked to the rank-3 actor's. On equal front ranks the second actor of the
		/// pair counts as the front.
		/// </summary>
		private void TryShowMultiHitIndicators(List<uint> potentialActorGuids, ActorSelectionIndicatorBhv.IndicatorType indicatorType)
		{
			if (potentialActorGuids.Count == 0)
			{
				return;
			}

			// The outer loop stops one short because the inner loop starts at i + 1; a single guid
			// forms no pairs.
			for (int i = 0; i < potentialActorGuids.Count - 1; ++i)
			{
				uint firstActorGuid = potentialActorGuids[i];
				ActorInstance firstInstance = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(firstActorGuid);
				int firstInstanceFrontRank = firstInstance.GetFrontRank();

				for (int j = i + 1; j < potentialActorGuids.Count; ++j)
				{
					uint secondActorGuid = potentialActorGuids[j];
					ActorInstance secondInstance = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(secondActorGuid);
					int secondInstanceFrontRank = secondInstance.GetFrontRank();

					ActorInstance instanceOnFront = firstInstanceFrontRank < secondInstanceFrontRank ? firstInstance : secondInstance;
					ActorInstance instanceOnBack = ReferenceEquals(instanceOnFront, firstInstance) ? secondInstance : firstInstance;
					
					bool backOfParty = instanceOnFront.GetBackRank() == instanceOnBack.GetFrontRank() - 1;
					if (backOfParty)
					{
						KeyValuePair<ActorSelectionIndicatorBhv, ActorMultiHitIndicatorBhv> frontIndicatorPair;
						if (!m_SpawnedIndicatorToActorMap.TryGetValue(instanceOnFront.m_ActorGuid, out frontIndicatorPair))
						{
							// Any pair whose front or back actor lacks a spawned indicator is
							// logged and skipped without affecting the other pairs.
							Debug.LogError($"Missing {nameof(ActorSelectionIndicatorBhv)} for front actorGuid {instanceOnFront.m_ActorGuid}.", gameObject);
							continue;
						}

						KeyValuePair<ActorSelectionIndicatorBhv, ActorMultiHitIndicatorBhv> backIndicatorPair;
						if (!m_SpawnedIndicatorToActorMap.TryGetValue(instanceOnBack.m_ActorGuid, out backIndicatorPair))
						{
							Debug.LogError($"Missing {nameof(ActorSelectionIndicatorBhv)} for back actorGuid {instanceOnBack.m_ActorGuid}.", gameObject);
							continue;
						}

						ActorSelectionIndicatorBhv frontIndicator = frontIndicatorPair.Key;
						ActorSelectionIndicatorBhv backIndicator = backIndicatorPair.Key;
						frontIndicator.SetMultiHitIndicatorActive(indicatorType, backIndicator);
					}
				}
			}
		}

		/// <summary>
		/// Skips everything when the actor already shows an active indicator of the requested type.
		/// Otherwise it spawns after one frame and then holds its presentation routine open until
		/// the begin-turn beat.
		/// </summary>
		private IEnumerator ShowIndicatorWithBeat(ActorSelectionIndicatorBhv.IndicatorType indicatorType, uint selectedActorGuid, bool clearIfPerformer)
		{
			KeyValuePair<ActorSelectionIndicatorBhv, ActorMultiHitIndicatorBhv> indicatorPair;
			// Early out if the indicator already exists on the same actor
			if (m_SpawnedIndicatorToActorMap.TryGetValue(selectedActorGuid, out indicatorPair) &&
				indicatorPair.Key.GetHasActiveIndicator() &&
				indicatorPair.Key.CurrentIndicatorType == indicatorType)
			{
				yield break;
			}

			// wait for UI elemetns to hide before showing selection
			yield return null;

			// Spawn the actual indicator
			SpawnIndicator(indicatorType, selectedActorGuid, clearIfPerformer);

			// Waits on the begin-turn beat whatever indicator type was requested, including from
			// the sheen-free skill selection path.
			yield return m_BeginTurnBeat.WaitForBeat();
		}

		/// <summary>
		/// Turns on the selection highlight of the actor's existing indicator and holds the routine
		/// until the given beat; with no indicator it only logs a warning and ends at once.
		/// </summary>
		private IEnumerator PlaySheenOnIndicator(uint actorGuid, CombatBeat beat)
		{
			KeyValuePair<ActorSelectionIndicatorBhv, ActorMultiHitIndicatorBhv> indicatorPair;
			if (m_SpawnedIndicatorToActorMap.TryGetValue(actorGuid, out indicatorPair))
			{
				indicatorPair.Key.SetSelection(true);
				yield return beat.WaitForBeat();
			}
			else
			{
				Debug.LogWarning($"Was unable to find indicator for '{actorGuid}'", this.gameObject);
			}
		}

		private IEnumerator HideAllIndicators()
		{
			// Wait for last frame to end before hiding anything, we could have
			// some indicators that were spawned pending later in the frame
			yield return null;
			ClearAllIndicators(true);
		}

		/// <summary>
		/// Sets an InLine sorting override on the nearest DepthSorterBhv found from the actor
		/// upward; callers pass 3 to bring hovered targets forward and 0 to reset them. Actors
		/// without a parent are logged and left unchanged.
		/// </summary>
		private void SetDepthPriorityForActor(CombatActorBhv combatActorBhv, int priority)
		{
			if (combatActorBhv.transform.parent != null)
			{
				DepthSorterBhv depthSorter = combatActorBhv.GetComponentInParent<DepthSorterBhv>();
				depthSorter.SetOverride(DepthSorterBhv.SortingGroupType.InLine, 
					combatActorBhv, priority);
			}
			else
			{
				Debug.LogWarning("Trying to set depth on CombatActorBhv that does not have parent");
			}
		}

		#region MonobehaviourValidation

		public void SerializedFieldValidationTest()
		{
		}

		#endregion MonobehaviourValidation
	}
}
