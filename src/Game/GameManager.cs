/*
 * Keeps the run's score record and decides when the run ends. Handlers registered in the
 * constructor turn leagues passed, cleared biomes, hero stories, won fights, hires, run goals,
 * discarded items and end-boss encounters into counter increments on one ScoreInstance. A
 * completed end-boss battle or a dead party calls SetGameOver, which stores the reason once,
 * clears UI state and fires EventGameOver; TriggerGameOver then changes the game mode. The score
 * is saved and loaded as JSON with the run save file, and Destroy must be called to remove the
 * constructor's listeners.
 */
using Assets.Code.Boss;
using Assets.Code.Events;
using Assets.Code.Game.Events;
using Assets.Code.Boss.Events;
using Assets.Code.Campaign;
using Assets.Code.Campaign.Events;
using Assets.Code.Combat;
using Assets.Code.Combat.Events;
using Assets.Code.Library;
using Assets.Code.Map.Events;
using Assets.Code.Profile;
using Assets.Code.Score;
using Assets.Code.Source;
using Assets.Code.Story;
using Assets.Code.Story.Events;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Transitions;
using Assets.Code.UI.Widgets;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Assets.Code.Map.Generation;
using Assets.Code.Run;
using Assets.Code.UI;
using Assets.Code.Run.Events;
using Assets.Code.Analytics;
using Assets.Code.Actor;
using LoadingSequencer.Src;
using Assets.Code.Item;
using Assets.Code.Item.Events;

using Assets.Code.Effect;

using UnityEngine.SceneManagement;

namespace Assets.Code.Game
{
    public class GameManager : IRunSaveFileTarget
    {
        // -------------------
        // MEMBERS
        // -------------------
        private ScoreInstance           m_score         = new ScoreInstance();
       
        // -------------------
        // LIFETIME
        // -------------------
        public GameManager()
        {
            // Registration happens on construction, so every GameManager created must later be
            // paired with a Destroy call or its handlers keep receiving events.
            EventManager.AddListener<EventAdvancedLeague>(HandleEventAdvancedLeague);
            EventManager.AddListener<EventCompleteBiome>(HandleBiomeComplete);
            EventManager.AddListener<EventStoryExecuted>(HandleHeroStoryComplete);
            EventManager.AddListener<EventBattleBegin>(HandleEventBattleBegin);
            EventManager.AddListener<EventBattleResult>(HandleEventBattleResult);
            EventManager.AddListener<EventRosterEntryStatusChanged>(HandleEventRosterStatusChanged);
            EventManager.AddListener<EventRunGoalCompleted>(HandleEventRunGoalCompleted);
            EventManager.AddListener<EventItemDiscarded>(HandleEventItemDiscarded);
        }

        public void Destroy()
        {
            EventManager.RemoveListener<EventAdvancedLeague>(HandleEventAdvancedLeague);
            EventManager.RemoveListener<EventCompleteBiome>(HandleBiomeComplete);
            EventManager.RemoveListener<EventStoryExecuted>(HandleHeroStoryComplete);
            EventManager.RemoveListener<EventBattleBegin>(HandleEventBattleBegin);
            EventManager.RemoveListener<EventBattleResult>(HandleEventBattleResult);
            EventManager.RemoveListener<EventRosterEntryStatusChanged>(HandleEventRosterStatusChanged);
            EventManager.RemoveListener<EventRunGoalCompleted>(HandleEventRunGoalCompleted);
            EventManager.RemoveListener<EventItemDiscarded>(HandleEventItemDiscarded);
        }

        public void Update()
        {
            // Resets the debug color index on each call, so debug colors start again from the same
            // index every update.
            DebugUtils.ResetColorIndex();
        }

        // -------------------
        // METHODS
        // -------------------
        public void Reset()
        {
            // A fresh score also drops any stored game-over reason, so IsGameOver returns false
            // and SetGameOver may run again.
            m_score = new ScoreInstance();
        }

        public void SetGameOver(GameOverReason reason)
        {
            // A reason can be set only once: a second call while one is stored logs an error and
            // changes nothing, so the first reason wins.
            if (m_score.GetGameOverReason() == null)
            {
                BossDefinition bossDefinition = RunBhv.Instance.RunManager.Boss;

                // For preview
                if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.RUN_TEST_VICTORY))
                {
                    // With the test-victory editor preference set, any reason becomes VICTORY. If
                    // the run has no boss, the library is scanned for the first boss with an end
                    // biome type; if none has one, the last boss scanned is kept, and an empty
                    // library leaves it null.
                    reason = GameOverReason.VICTORY;
                    if (bossDefinition == null)
                    {
                        for (int i = 0; i < Library<string, BossDefinition>.Instance.GetNumberOfLibraryElements(); ++i)
                        {
                            bossDefinition = Library<string, BossDefinition>.Instance.GetLibraryElementAtIndex(i);
                            if (bossDefinition.m_EndBiomeType != null)
                                break;
                        }
                    }
                }

                int bossVictoryCount = 0;

                if (bossDefinition != null)
                {
                    // Without a boss the count stays 0, so the score is recorded as a first
                    // encounter.
                    bossVictoryCount = ProfileBhv.Instance.GetCurrentProfile().GetBossVictoryCount(bossDefinition.m_Id);
                }

                m_score.SetGameOver(reason, RunBhv.ActiveBiome, bossVictoryCount > 0); // If the boss has been fought before, then it's not the first time
                
                // Clear StackedView
                ScreenStackBhv.Instance.Clear();
                // UI cleanup runs after the score is set and before EventGameOver, so listeners
                // see an empty screen stack, a hidden minimap and a reset doom meter.
                CommonUiBhv.Instance.HideMinimap();
                DoomMeterWidgetBhv.ResetCurrentValue();
                // Only the guids of actors in the current party are sent with the event.
                List<uint> partyGuid =  CampaignBhv.Instance.Roster.GetPartyActors().Select(actor => actor.ActorGuid).ToList();
                EventGameOver.Trigger(bossDefinition, m_score, partyGuid);
                Debug.Log("Game Over due to " + reason.GetName());
            }
            else
            {
                UnityEngine.Debug.LogError("Should never have more than one reason for game over");
            }
        }

        public bool IsGameOver()
        {
            return m_score.GetGameOverReason() != null;
        }

        public GameOverReason GetGameOverReason()
        {
            return m_score.GetGameOverReason();
        }

        public ScoreInstance GetGameScore()
        {
            return m_score;
        }

        public void TriggerGameOver(bool skipTransition = false)
        {
            SceneTransition transition = SceneTransition.GAME_OVER;
            if (skipTransition)
            {
                transition = SceneTransition.SKIP;
            }
            Debug.Log("Set To Driving : TriggerGameOver");
            // Game over switches the mode to DRIVING; skipTransition swaps the GAME_OVER scene
            // transition for SKIP.
            Singleton<GameModeMgr>.Instance.SetMode(GameModeType.DRIVING, false, transition, true);
        }

        // ------------------------------
        // EVENT HANDLERS
        // ------------------------------
        private void HandleEventAdvancedLeague(EventAdvancedLeague evnt)
        {
            m_score.IncrementScore(ScoreType.LEAGUES_PASSED, 1);
        }

        private void HandleBiomeComplete(EventCompleteBiome evnt)
        {
            // Biome subtypes other than START, TYPICAL and OPTIONAL add nothing.
            if (evnt.m_BiomeType.m_SubType == Map.Generation.Biome.BiomeSubType.START)
            {
                m_score.IncrementScore(ScoreType.START_BIOMES_CLEARED, 1);
            }
            else if (evnt.m_BiomeType.m_SubType == Map.Generation.Biome.BiomeSubType.TYPICAL)
            {
                m_score.IncrementScore(ScoreType.TYPICAL_BIOMES_CLEARED, 1);
            }
            else if (evnt.m_BiomeType.m_SubType == Map.Generation.Biome.BiomeSubType.OPTIONAL)
            {
                m_score.IncrementScore(ScoreType.OPTIONAL_BIOMES_CLEARED, 1);
            }
        }

        private void HandleHeroStoryComplete(EventStoryExecuted evnt)
        {
            if (evnt.m_StoryType == StoryType.HERO)
            {
                m_score.IncrementScore(ScoreType.HERO_STORIES_CLEARED, 1);
            }
        }

        private void HandleEventBattleResult(EventBattleResult obj)
        {
            GameOverReason updateGameOverReason = null;
            // Only a completed battle sequence counts as a won fight; a boss flag adds its own
            // counter on top, so winning a biome boss adds 1 to both.
            if(obj.m_BattleResult.IsBattleSequenceComplete)
            {
                m_score.IncrementScore(ScoreType.FIGHTS_WON, 1);
                if (obj.m_BattleResult.m_IsBiomeBossBattle)
                {
                    m_score.IncrementScore(ScoreType.BIOME_BOSSES_CLEARED, 1);
                }
                if (obj.m_BattleResult.m_IsEndBossBattle)
                {
                    updateGameOverReason = GameOverReason.VICTORY;
                }
            }

            // Victory is checked first, so if an end-boss sequence completes while the roster
            // reports the party dead, the reason is VICTORY. The party-dead check runs for every
            // battle result, completed or not.
            if(updateGameOverReason == null && CampaignBhv.Instance.Roster.GetIsPartyDead())
            {
                updateGameOverReason = GameOverReason.PARTY_DEAD;
            }

            if(updateGameOverReason != null)
            {
                SetGameOver(updateGameOverReason);
            }
        }

        private void HandleEventRosterStatusChanged(EventRosterEntryStatusChanged rosterEntryStatusChangedEvent)
        {
            // Only a move from HIRE into PARTY counts as a hire.
            if(rosterEntryStatusChangedEvent.m_FromRosterStatus == RosterStatusType.HIRE && rosterEntryStatusChangedEvent.m_ToRosterStatus == RosterStatusType.PARTY)
            {
                m_score.IncrementScore(ScoreType.HEROES_HIRED, 1);
            }
        }
    
        private void HandleEventRunGoalCompleted(EventRunGoalCompleted runGoalCompletedEvent)
        {
            // PATH goals go to the path counter and every other source type to the class counter;
            // the goal's own score is added rather than 1.
            ScoreType type = runGoalCompletedEvent.m_SourceType == SourceType.PATH ? ScoreType.RUN_GOALS_PATH : ScoreType.RUN_GOALS_CLASS;
            m_score.IncrementScore(type, runGoalCompletedEvent.m_Score);
        }

        private void HandleEventItemDiscarded(EventItemDiscarded itemDiscardedEvent)
        {
            // Adds the item's quantity, so discarding a stack of 3 adds 3.
            m_score.IncrementScore(ScoreType.ITEMS_DISCARDED, itemDiscardedEvent.m_item.GetQty());
        }

        private void HandleEventBattleBegin(EventBattleBegin battleBeginEvent)
        {
            // Battles begun from a load are not counted. The break stops at the first end boss, so
            // a battle adds at most 1 even with several end bosses among its enemies.
            if(!battleBeginEvent.m_IsLoad)
            {
                foreach (string enemyActorId in battleBeginEvent.m_BattleConfiguration.m_EnemyActors)
                {
                    ActorDataClass actorData = Library<string, ActorDataClass>.Instance.GetLibraryElement(enemyActorId);
                    if (actorData != null && actorData.IsEndBoss)
                    {
                        m_score.IncrementScore(ScoreType.FACED_END_BOSS, 1);
                        break;
                    }
                }
            }
        }

        // -------------------
        // INTERFACE METHODS
        // -------------------
        public JToken SaveToJson()
        {
            return JsonSerializationUtils.ToJson(this);
        }

        public void LoadFromJson(JObject jObject)
        {
            JsonSerializationUtils.PerFieldApplyTo(this, jObject);

            // A loaded run never starts in game over: a saved reason is cleared with an error log,
            // so IsGameOver is false after loading and SetGameOver can run again.
            if(m_score.GetGameOverReason() != null)
            {
                Debug.LogError("GameManager: Clearing saved game over reason");
                m_score.ClearGameOverReason();
            }
        }
    }
}
