/*
 * Runs the results screen shown after a battle or a story choice. It is configured with either a
 * story choice or a battle result. When the RESULTS game mode finishes entering, it spawns the
 * matching actors and starts the presentation timeline coroutine. When the timeline starts, it
 * makes this scene active, raises the results-entered event, queues narration, hooks up the menu
 * inputs and hands loot display to the loot manager, passing EndTimeline as the completion
 * callback. PauseTimeline holds the timeline still until that callback runs. On timeline
 * completion the game switches to DRIVING mode; on leaving RESULTS the director stops, both
 * configurations are cleared and the additive scene is unloaded.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Code.Audio;
using Assets.Code.Audio.Narration;
using Assets.Code.Campaign;
using Assets.Code.Combat;
using Assets.Code.Combat.BattleConfiguration;
using Assets.Code.Combat.Events;
using Assets.Code.Game;
using Assets.Code.Gfx;
using Assets.Code.Inputs;
using Assets.Code.Loading;
using Assets.Code.Loot;
using Assets.Code.Presentation;
using Assets.Code.Run;
using Assets.Code.Source;
using Assets.Code.Story;
using Assets.Code.UI;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Widgets;
using Assets.Code.Utils;
using Assets.Systems.Installers;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;
using UnityEngine.Timeline;

namespace Assets.Code.Combat.Presentation
{
	[RequireComponent(typeof(PlayableDirector))]
	public class CombatResultsPresentationBhv : HeroPresentationController, IGameModeEnterStart, IGameModeEnterComplete, IGameModeExitComplete, ICombatResultsPresentation
	{
		/// <summary>
		/// Set when the timeline starts and cleared by Update only once SceneManager.SetActiveScene
		/// succeeds, so activation is retried every frame until it works.
		/// </summary>
		private bool m_IsNeedsToActivateScene = false;
		private bool m_IsInitializedForCombat = false;
		/// <summary>
		/// Gates PauseTimeline: false from the start of the loot step until EndTimeline runs, so
		/// pausing only happens while loot is still on screen.
		/// </summary>
		private bool m_LootComplete;
		private BattleResult m_BattleResult;
		private StoryChoiceDefinition m_CurrentStoryChoice;
		private uint m_StoryActorGuid = 0; // The StoryActor for the specific Story Node or Story NPC

		[Header("Debug")]
		[SerializeField] private string[] m_DebugCharacterIDs = null;

		/// <summary>
		/// Either setter makes this true; OnGameModeExitComplete clears both fields when RESULTS is
		/// left.
		/// </summary>
		public bool IsConfigured => m_CurrentStoryChoice != null || m_BattleResult != null;

		protected override void Awake()
		{
			base.Awake();
			// InitForCombat dereferences ArenaBhv.Instance, so registration waits for the combat
			// systems installer callback rather than running directly in Awake.
			Globals.RegisterPostInstallerCallback<CombatSystemsInstaller>(InitForCombat);
		}

		private void Update()
		{
			// some (all?) WorldSelectMode events require this scene to be the active one to display and function
			if (m_IsNeedsToActivateScene)
			{
				// SetActiveScene returns false when the scene cannot be made active yet; the flag
				// then stays set and Update tries again next frame.
				if(SceneManager.SetActiveScene(gameObject.scene))
				{
					m_IsNeedsToActivateScene = false;
				}
			}
		}

		private void OnDestroy()
		{
			// Unregisters only if this instance registered itself, and only while the arena still
			// exists.
			if (m_IsInitializedForCombat && ArenaBhv.HasInstance())
			{
				ArenaBhv.Instance.CombatPresentation.RegisteredCombatResultsPresentation = null;
			}
		}

		private void InitForCombat()
		{
			ArenaBhv.Instance.CombatPresentation.RegisteredCombatResultsPresentation = this;
			m_IsInitializedForCombat = true;
		}

		private void EndTimeline()
		{
			// Loot completion callback: restores normal speed on the root playable that
			// PauseTimeline may have set to 0, and sets m_LootComplete so later PauseTimeline
			// calls do nothing.
			PlayableGraph graph = PlayableDirector.playableGraph;
			Playable playable = graph.GetRootPlayable(0);
			playable.SetSpeed(1);
			m_LootComplete = true;
		}

		protected override IEnumerator OnTimelineStarted()
		{
			m_IsNeedsToActivateScene = true;
			EventCombatResultsStateChanged.Trigger(EventCombatResultsStateChanged.State.Enter);

			yield return new WaitForSeconds(0.5f);

			// Reset on every run, so a replayed results screen can pause again while its loot is
			// shown.
			m_LootComplete = false;

			HandleResultsNarration();
			AddListeners();

			// A story choice takes precedence: its result loot ids are added to the player
			// inventory and shown. Otherwise the battle result's loot is only shown, using its
			// reason, id and combat source.
			if(m_CurrentStoryChoice!=null)
			{
				RunBhv.Instance.LootManager.AddAndShowLoot(m_CurrentStoryChoice.m_ResultLootIds, RunBhv.Instance.PlayerInventory,
					LootReason.STORY, m_CurrentStoryChoice.m_Id, SourceType.STORY, EndTimeline);
			}
			else
			{
				RunBhv.Instance.LootManager.ShowLoot(m_BattleResult.m_LootReason, m_BattleResult.m_LootReasonId, m_BattleResult.m_CombatSource, EndTimeline);
			}
		}

		protected override void OnTimelineComplete()
		{
			// Drops the input listeners added in OnTimelineStarted and clears the story state. The
			// battle result is kept until RESULTS mode is exited.
			RemoveListeners();
			m_CurrentStoryChoice = null;
			m_StoryActorGuid = 0;

			// If a mode change is already underway, the switch to DRIVING is skipped and only an
			// error is logged.
			if(Singleton<GameModeMgr>.Instance.IsChangingState())
			{
				Debug.LogError("Tried to change mode while already changing modes. This likely happened during a transition when player tried to quit");
			}
			else
			{
				Debug.Log("Set To Driving : OnTimelineComplete");
				Singleton<GameModeMgr>.Instance.SetMode(GameModeType.DRIVING, false);
			}
		}

		/// <summary>
		/// Freezes the timeline by setting the root playable's speed to 0, but only while loot is
		/// outstanding. Once EndTimeline has run, this is a no-op, so the timeline cannot be left
		/// paused after loot closes.
		/// </summary>
		public void PauseTimeline()
		{
			if(!m_LootComplete)
			{
				PlayableGraph graph = PlayableDirector.playableGraph;
				Playable playable = graph.GetRootPlayable(0);
				playable.SetSpeed(0);
			}
		}

		/// <summary>
		/// Whenever a story choice is set, it wins over any battle result in actor spawning, loot
		/// and IsConfigured.
		/// </summary>
		public void SetStoryChoice(StoryChoiceDefinition storyChoiceDefinition, uint storyActorGuid)
		{
			m_CurrentStoryChoice = storyChoiceDefinition;
			m_StoryActorGuid = storyActorGuid;
		}

		public void SetCombatResults(BattleResult battleResult)
		{
			m_BattleResult = battleResult;
		}

		public void OnGameModeEnterComplete(GameModeType enter, bool isLoad)
		{
			// Debug mode ignores the entered mode. It spawns the listed character ids, or the
			// whole party if none are listed, then plays the director directly.
			if (IsDebug)
			{
				if (m_DebugCharacterIDs != null && m_DebugCharacterIDs.Length > 0)
				{
					foreach (var id in m_DebugCharacterIDs)
					{
						PartyPresentation.SpawnActorByDataId(id, PartyPresentation.DefaultAnimatorState);
					}
				}
				else
				{
					PartyPresentation.SpawnParty();
				}
				PlayableDirector.Play();
			}
			else if (enter == GameModeType.RESULTS)
			{
				// Actor choice order: the story choice's actor class id, else the story actor by
				// guid; then the battle configuration's result actors; otherwise the whole party.
				if (m_CurrentStoryChoice != null)
				{
					var animatorState = PartyPresentation.DefaultAnimatorState;
					// Uses the default animator state unless the story choice supplies its own.
					if (!m_CurrentStoryChoice.m_ResultAnimatorState.IsNullOrEmpty())
					{
						animatorState = m_CurrentStoryChoice.m_ResultAnimatorState;
					}
					if (string.IsNullOrEmpty(m_CurrentStoryChoice.m_ResultActorClassId))
					{
						PartyPresentation.SpawnActorByActorGuid(m_StoryActorGuid, animatorState, null);
					}
					else
					{
						PartyPresentation.SpawnActorByDataId(m_CurrentStoryChoice.m_ResultActorClassId, animatorState);
					}
				}
				else if (m_BattleResult.CurrentBattleConfiguration != null)
				{
					// With a null list, ?.Count gives null, the comparison with 0 is false, and
					// the whole party is spawned.
					if (m_BattleResult.CurrentBattleConfiguration.m_ResultActors?.Count > 0)
					{
						foreach (var actor in m_BattleResult.CurrentBattleConfiguration.m_ResultActors)
						{
							PartyPresentation.SpawnActorByDataId(actor, PartyPresentation.DefaultAnimatorState);
						}
					}
					else
					{
						PartyPresentation.SpawnParty();
					}
				}
				else
				{
					PartyPresentation.SpawnParty();
				}
				
				StartCoroutine(RunPresentationTimeline());
			}
		}

		public void OnGameModeEnterStart(GameModeType enteringGameMode, bool isLoad)
		{
			if (enteringGameMode != GameModeType.RESULTS)
			{
				return;
			}
			// Ignores every mode except RESULTS, then shows this object's children before the
			// timeline is reset.
			SetChildrenActive(true);
			
			//Ensure the screen is clear:
			ScreenFaderBhv.Instance.SetToClear();

			//Starting the timeline from previous paused position will cause the results Ui frame & spotlight to not render. Resetting to beginning fixes the issue.
			PlayableDirectorUtil.ResetPlayableDirectorToBeginning(PlayableDirector);
		}

		public void OnGameModeExitComplete(GameModeType exitingGameMode)
		{
			if(exitingGameMode!= GameModeType.RESULTS)
			{
				return;
			}

			// Clearing both configurations makes IsConfigured false until a new story choice or
			// battle result is set; the object's own additive scene is then unloaded.
			PlayableDirector.Stop();
			m_CurrentStoryChoice = null;
			m_BattleResult = null;
			TalbeVikSceneManagerBhv.UnloadAdditiveSceneByForce(gameObject.scene.name);
		}

		/// <summary>
		/// Narration comes only from battle results. Completed sequences: STORY_HERO gives a
		/// hero-story reward tagged for the configuration, WARLORD gives a quest victory tagged
		/// with the configuration id, and any other source gives a victory or a hero-death victory.
		/// Unfinished sequences: STORY_HERO gives a failure, BARRICADE a retreat tagged "success",
		/// DUNGEON or GUARDIAN a retreat tagged "dungeon". Any other source queues nothing.
		/// </summary>
		private void HandleResultsNarration()
		{
			if(m_BattleResult != null)
			{
				NarrationType narrationType = null;
				IReadOnlyList<string> tags = null;

				CombatSource source = m_BattleResult.m_CombatSource;

				if(m_BattleResult.IsBattleSequenceComplete )
				{
					bool isHeroStoryCombat = source == CombatSource.STORY_HERO;
					bool isWanted = source == CombatSource.WARLORD;

					if(isHeroStoryCombat)
					{
						narrationType = NarrationType.HERO_STORY_FIGHT_REWARD;
						tags = NarrationUtils.MakeHeroStoryTagsForCombat(source, m_BattleResult.CurrentBattleConfiguration.m_Id);
					}
					else if(isWanted)
					{
						BattleConfigurationDefinition battleConfigurationDefinition = m_BattleResult.CurrentBattleConfiguration;
						narrationType = NarrationType.COMBAT_VICTORY_QUEST;
						tags = new List<string> { battleConfigurationDefinition.m_Id };
					}
					else
					{
						// Compares current party size with the party at battle start: for example,
						// 4 starting guids and 3 now selects HERO_DEATH; a null starting list
						// selects it as well.
						IReadOnlyList<uint> party = CampaignBhv.Instance.Roster.GetActorGuids(RosterStatusType.PARTY);

						//if player lost a character
						if(m_BattleResult.m_StartingPartyActorGuids == null || party.Count < m_BattleResult.m_StartingPartyActorGuids.Count)
						{
							narrationType = NarrationType.COMBAT_VICTORY_HERO_DEATH;
						}
						else
						{
							narrationType = NarrationType.COMBAT_VICTORY;
						}
					}
				}
				else if (source == CombatSource.STORY_HERO)
				{
					narrationType = NarrationType.HERO_STORY_FAILURE;
				}
				else if (source == CombatSource.BARRICADE)
				{
					narrationType = NarrationType.BATTLE_RETREAT;
					tags = new List<string> { "success" };
				}
				else if (source == CombatSource.DUNGEON || source == CombatSource.GUARDIAN)
				{
					narrationType = NarrationType.BATTLE_RETREAT;
					tags = new List<string> { "dungeon" };
				}

				if (narrationType != null)
				{
					// Start queuing results narrations:
					NarrationMgr.Instance.Queue(narrationType, tags);
				}
			}
		}

		public void OnWipeInAudioSignal()
		{
			// The base wipe-in sound always plays; the second sound only plays when a battle
			// result is set.
			AudioMgr.Instance.Play(AudioPathsBhv.ResultsWipeIn);

			// NOTE: The below fx/sfx only play when combat viewer/results are used
			if (m_BattleResult != null)
			{
				AudioMgr.Instance.Play(AudioPathsBhv.ResultsWipeInNew);
			}
		}

		public void OnWipeOutAudioSignal()
		{
			AudioMgr.Instance.Play(AudioPathsBhv.ResultsWipeOut);
		}

		private void AddListeners()
		{
			// Bound only during the timeline; each handler acts only on the performed phase of its
			// input action.
			InputSystemBhv.AddListener("CharacterSheet", HandleInputCharacterSheetUi);
			InputSystemBhv.AddListener("Relationships", HandleInputRelationshipsUi);
			InputSystemBhv.AddListener("Inventory", HandleInputInventoryUi);
		}

		private void RemoveListeners()
		{
			InputSystemBhv.RemoveListener("CharacterSheet", HandleInputCharacterSheetUi);
			InputSystemBhv.RemoveListener("Relationships", HandleInputRelationshipsUi);
			InputSystemBhv.RemoveListener("Inventory", HandleInputInventoryUi);
		}

		private void HandleInputCharacterSheetUi(string actionName, InputActionDelegateValues values)
		{
			if (values.m_performed)
			{
				CommonUiBhv.Instance.ToggleCharacterSheetWithDefault(CharacterSheetUiBhv.Tab.Skills, true);
			}
		}

		private void HandleInputRelationshipsUi(string actionName, InputActionDelegateValues values)
		{
			if (values.m_performed)
			{
				CommonUiBhv.Instance.ToggleCharacterSheetWithDefault(CharacterSheetUiBhv.Tab.Relationships, true);
			}
		}

		private void HandleInputInventoryUi(string actionName, InputActionDelegateValues values)
		{
			if (values.m_performed)
			{
				CommonUiBhv.Instance.TogglePlayerInventory();
			}
		}
	}
}
