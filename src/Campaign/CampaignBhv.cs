/*
 * Keeps the roster, the last run's score and the quest manager alive across runs. They are created
 * when a game mode marked as a run start point is entered, and destroyed when an end-point mode is
 * entered with no run in progress. While the campaign is started, game mode callbacks are
 * forwarded to the roster. Run start and run end events link the campaign's data containers into
 * the run. At run end, actors are kept or removed from the actor library according to the
 * game-over reason.
 */
using System;
using System.Collections.Generic;
using Assets.Code.Actor;
using Assets.Code.Boss;
using Assets.Code.Campaign.Events;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Library;
using Assets.Code.Profile;
using Assets.Code.Quest;
using Assets.Code.Run;
using Assets.Code.Run.Events;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using LoadingSequencer.Src;
using UnityEngine;

namespace Assets.Code.Campaign
{
    // This singleton handles all persistent data that "Carries" over between runs
    // This callback handles setup and teardown of the Campaign Mode
    public class CampaignBhv : SingletonMonoBehaviour<CampaignBhv>,
        IGameModeEnterStartPriorityOverride,
        IGameModeEnterAsyncPreStart,
        IGameModeEnterStart,
        IGameModeExitComplete
    {
        /// <summary>
        /// True only between StartCampaign and EndCampaign; gates every forward to m_Roster, which
        /// is null outside that span.
        /// </summary>
        private bool m_IsCampaignStarted;

        // Managers
        private Roster m_Roster;
        private ScoreInstance m_LastRunScore;
        private QuestManager m_QuestManager;

        [RunInMainThread]
        protected override void Initialize()
        {
            base.Initialize();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            DestroyManagers();
        }

        /// <summary>
        /// Asks the game mode system for the earliest enter-start slot, so the roster's
        /// OnGameModeEnterStart is reached ahead of receivers with later priorities.
        /// </summary>
        public GameModeReceiverPriority GetGameModeEnterStartPriority()
        {
            return GameModeReceiverPriority.EARLIEST;
        }

        /// <summary>
        /// Returns false when entering an end-point mode while RunBhv still reports a run started;
        /// in that case the campaign is not ended. Entering a start-point mode starts the campaign
        /// only if it is not already started.
        /// </summary>
        public bool GameModeEnterAsyncPreStart(GameModeType prevGameMode, GameModeType nextGameMode, bool isLoad)
        {
            bool isSuccess = true;

            // Check if this is the first gamemode in the run loop
            if (nextGameMode.m_isStartPointOfRun)
            {
                if (!m_IsCampaignStarted)
                {
                    RunStartType nextRunStartType = RunBhv.Instance.GetNextRunStartType();
                    StartCampaign(nextRunStartType);
                }
            }
            else if (nextGameMode.m_isEndPointOfRun)
            {
                if (RunBhv.Instance.IsRunStarted)
                {
                    isSuccess = false;
                }
                else if (m_IsCampaignStarted)
                {
                    EndCampaign();
                }
            }

            if (m_IsCampaignStarted)
            {
                // &= keeps a false from the end-point check even if the roster succeeds. After
                // EndCampaign the flag is false, so a destroyed roster is never called.
                isSuccess &= m_Roster.OnGameModeEnterPreStart(nextGameMode, isLoad);
            }

            return isSuccess;
        }

        public void OnGameModeEnterStart(GameModeType enteringGameMode, bool isLoad)
        {
            if (m_IsCampaignStarted)
            {
                m_Roster.OnGameModeEnterStart(enteringGameMode, isLoad);
            }
        }

        public void OnGameModeExitComplete(GameModeType exitingGameMode)
        {
            if (m_IsCampaignStarted)
            {
                m_Roster.OnGameModeExitComplete(exitingGameMode);
            }
        }

        public bool IsReadyForInn()
        {
            // No roster exists before a campaign starts or after it ends, so the answer there is
            // false.
            if (m_Roster == null)
            {
                return false;
            }

            return m_Roster.IsReadyForInn();
        }

        /// <summary>
        /// Listeners exist only while a campaign is started and are removed in EndCampaign, so the
        /// handlers can rely on m_Roster and m_QuestManager being set.
        /// </summary>
        private void AddEventListeners()
        {
            EventManager.AddListener<EventRunStarted>(HandleEventRunStarted,
                false, 1000);
            EventManager.AddListener<EventRunEnded>(HandleEventRunEnded,
                false, 0);
        }

        private void RemoveEventListeners()
        {
            EventManager.RemoveListener<EventRunStarted>(HandleEventRunStarted);
            EventManager.RemoveListener<EventRunEnded>(HandleEventRunEnded);
        }

        private void HandleEventRunStarted(EventRunStarted runStartedEvent)
        {
            // Fill the rosters if this is a new run
            if (!runStartedEvent.m_IsRunLoad)
            {
                bool isFillAllowed = true;
                isFillAllowed &= !TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.INN_TEST_EMPTY_PARTY);

                m_Roster.FillRoster(isFillAllowed,
                    runStartedEvent.m_GameModeType.m_fillDebugRoster &&
                    runStartedEvent.m_GameModeType.WasStartingGameMode());
            }

            // Now that we're guaranteed to have our roster filled out,
            // we can add a reference from the RunData to the relic and equipment PerActorData
            // All of Campaign PreStart must run before this,
            // and all of RunRun PreStart must run after this
            m_Roster.PartyPerActorDataContainer.AddChild(
                RunBhv.Instance.RunManager.PartyData);
            // Links run in both directions: the roster's per-actor container gets the run's party
            // data and the stage coach run data, and the run data gets the roster totals and the
            // quest container.
            m_Roster.PartyPerActorDataContainer.AddChild(
                RunBhv.Instance.StageCoach.GetRunDataRef());

            // Add reference to the campaign managers to the run
            RunBhv.Instance.RunManager.RunData.AddChild(m_Roster.PartyActorsTotalDataContainer);
            RunBhv.Instance.RunManager.RunData.AddChild(m_QuestManager.RunDataContainer);
        }

        private void HandleEventRunEnded(EventRunEnded runEndedEvent)
        {
            if (m_IsCampaignStarted)
            {
                // The game-over reason comes from the score itself, not from a separate event
                // field.
                OnRunEnd(runEndedEvent.m_Score, runEndedEvent.m_Score.GetGameOverReason(),
                    runEndedEvent.m_BossDefinition);
            }
            else
            {
                Debug.LogError($"Campaign: Run ended before campaign started");
            }
        }

        /// <summary>
        /// Order matters: the managers must exist before LoadSaveIfPossible overwrites their
        /// values. With the RUN_TEST_SCORE pref set, a test score (victory or not, per
        /// RUN_TEST_VICTORY) is applied to the current profile.
        /// </summary>
        private void CreateManagers()
        {
            m_Roster = new Roster();
            m_Roster.Init();

            // Create a dummy last run
            m_LastRunScore = new ScoreInstance();
            if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.RUN_TEST_SCORE))
            {
                m_LastRunScore.AddTestScore(TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.RUN_TEST_VICTORY));

                var currentProfile = ProfileBhv.Instance.GetCurrentProfile();
                currentProfile.ApplyScore(m_LastRunScore, null);
            }

            m_QuestManager = new QuestManager();
            m_QuestManager.Init();
        }

        /// <summary>
        /// Each field is null-checked, so this tolerates being called before CreateManagers or
        /// after EndCampaign, as OnDestroy does. The score is only dropped; it has no Destroy call.
        /// </summary>
        private void DestroyManagers()
        {
            if (m_Roster != null)
            {
                m_Roster.Destroy();
                m_Roster = null;
            }

            if (m_LastRunScore != null)
            {
                m_LastRunScore = null;
            }

            if (m_QuestManager != null)
            {
                m_QuestManager.Destroy();
                m_QuestManager = null;
            }
        }

        /// <summary>
        /// A CAMPAIGN_ONLY load then goes through OnRunEnd with no score and the CAMPAIGN_ONLY_LOAD
        /// reason. The loaded actors are therefore kept or removed by that reason's keep type,
        /// exactly as at the end of a run.
        /// </summary>
        private void LoadSaveIfPossible(bool isCampaignOnlyLoad)
        {
            // Load the File, which will replace all managers values
            SaveUtils.TryLoadCampaign(false);

            if (isCampaignOnlyLoad)
            {
                OnRunEnd(null, GameOverReason.CAMPAIGN_ONLY_LOAD, null);
            }
        }

        /// <summary>
        /// Sequence: create managers, optionally load, add listeners, set the flag, then raise
        /// EventCampaignStarted. Example: a null start type means no load, and the event gets
        /// (null, false). CAMPAIGN_AND_RUN loads but skips the OnRunEnd pass, because
        /// isCampaignOnlyLoad stays false.
        /// </summary>
        private void StartCampaign(RunStartType nextRunStartType)
        {
            if (m_IsCampaignStarted)
            {
                Debug.LogError("Campaign: Started more then once");
                return;
            }

            CreateManagers();

            bool isLoadAllowed = false;
            bool isCampaignOnlyLoad = false;
            if (nextRunStartType != null)
            {
                isLoadAllowed = nextRunStartType.m_LoadType == RunStartType.LoadType.CAMPAIGN_ONLY ||
                                nextRunStartType.m_LoadType == RunStartType.LoadType.CAMPAIGN_AND_RUN;
                isCampaignOnlyLoad = nextRunStartType.m_LoadType == RunStartType.LoadType.CAMPAIGN_ONLY;
            }

            if (isLoadAllowed)
            {
                LoadSaveIfPossible(isCampaignOnlyLoad);
            }

            AddEventListeners();

            m_IsCampaignStarted = true;
            EventCampaignStarted.Trigger(nextRunStartType, isLoadAllowed);
        }

        /// <summary>
        /// Tears down in the reverse sense of StartCampaign: managers destroyed, listeners removed,
        /// flag cleared.
        /// </summary>
        private void EndCampaign()
        {
            if (m_IsCampaignStarted)
            {
                DestroyManagers();

                RemoveEventListeners();

                m_IsCampaignStarted = false;
            }
            else
            {
                Debug.LogError("Campaign: Ended more then once");
            }
        }

        /// <summary>
        /// A null score is replaced by a fresh ScoreInstance, so LastRunScore is never left null
        /// here. A null reason skips keep logic and empties the whole actor library.
        /// </summary>
        private void OnRunEnd(ScoreInstance runScore, GameOverReason gameOverReason, BossDefinition bossDefinition)
        {
            if (runScore != null)
            {
                m_LastRunScore = runScore;
            }
            else
            {
                m_LastRunScore = new ScoreInstance();
            }

            // This won't get run in some testing situations
            if (gameOverReason != null)
            {
                IReadOnlyList<ActorInstance> runEndKeepActors = m_Roster.GetRunEndKeepActors(gameOverReason.m_PartyKeepType);
                foreach (ActorInstance keepActorInstance in runEndKeepActors)
                {
                    // Checks the stored score's reason by reference identity, not the
                    // gameOverReason argument. Only kept actors still in the party on a victory
                    // get OnRunSurvive; every kept actor gets OnRunPersist.
                    if ((object)m_LastRunScore.GetGameOverReason() == (object)GameOverReason.VICTORY &&
                        m_Roster.GetIsActorInParty(keepActorInstance.ActorGuid))
                    {
                        keepActorInstance.OnRunSurvive(bossDefinition);
                    }

                    keepActorInstance.OnRunPersist();
                }

                // Destroy all the actors that aren't being kept
                SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.RemoveAllLibraryElements(actorInstance =>
                {
                    // The predicate returns true for actors to remove, so everything absent from
                    // runEndKeepActors leaves the library.
                    bool shouldDestroy = false;
                    // Destroy it if we're not keeping the actor.
                    if (!ListUtils.Contains(runEndKeepActors, actorInstance))
                    {
                        shouldDestroy = true;
                    }

                    return shouldDestroy;
                });
            }
            else
            {
                SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.RemoveAllLibraryElements();
            }

            // The roster is told last, after the actor library has been trimmed.
            m_Roster.OnRunEnd();
        }

        public bool IsCampaignStarted
        {
            get { return m_IsCampaignStarted; }
        }

        public Roster Roster
        {
            get { return m_Roster; }
        }

        public ScoreInstance LastRunScore
        {
            get { return m_LastRunScore; }
        }

        public QuestManager QuestManager
        {
            get { return m_QuestManager; }
        }
    }
}
