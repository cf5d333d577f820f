/*
 * Tests four world systems built straight from data text without loading files. These are the
 * inn's state machine and bonus loot order, quest steps completed through a tracker, tutorials
 * triggered by game events and saved per profile, and the run score from a rules sheet. The quest
 * and score tests first force the static initializer so enum values exist before parsing. Save and
 * load are checked by writing to JSON, reparsing the text and reading it back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Inn;
using Assets.Code.Map.Events;
using Assets.Code.Quest;
using Assets.Code.Score;
using Assets.Code.Tutorial;
using Assets.Code.Tutorial.Events;
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;
using Game.Tests.Combat;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests.World
{
    /// <summary>
    /// The inn's state machine and loot order, built from inn data text the way the inn library
    /// parses it.
    /// </summary>
    public class WorldInnTests
    {
        private static InnStateMachine CreateInn(params (string id, string csv)[] bonuses)
        {
            // The inn itself names inn_loot, which comes first in the combined bonus loot list.
            var inn = new InnDefinition("inn", "m_BonusLootTableIds,inn_loot");
            var bonusDefinitions = bonuses.Select(b => new InnBonusDefinition(b.id, b.csv)).ToList();
            return new InnStateMachine(inn, bonusDefinitions);
        }

        [Fact]
        public void LoadedInnPassesPreloadAndLoadThenWaitsOnThePlayer()
        {
            InnStateMachine inn = CreateInn();
            // Treated as a load, the machine starts in PRELOAD and stays there on Update until
            // IncrementState is called.
            inn.PostCreate(isLoad: true);

            inn.Update();
            Assert.Equal(InnState.PRELOAD, inn.CurrentState);
            inn.Update();
            Assert.Equal(InnState.PRELOAD, inn.CurrentState);

            inn.IncrementState();
            // After IncrementState it moves to LOAD for one Update, then to WAIT_ON_PLAYER, where
            // both the current and the next state stay.
            inn.Update();
            Assert.Equal(InnState.LOAD, inn.CurrentState);
            inn.Update();
            Assert.Equal(InnState.WAIT_ON_PLAYER, inn.CurrentState);
            inn.Update();
            Assert.Equal(InnState.WAIT_ON_PLAYER, inn.CurrentState);
            Assert.Equal(InnState.WAIT_ON_PLAYER, inn.NextState);
        }

        [Fact]
        public void ExclusiveBonusLootIsShownOneBonusAtATimeAndTheRestIsCombined()
        {
            // Three bonuses in order: two exclusive ones with a shared one between them.
            InnStateMachine inn = CreateInn(
                ("first_exclusive", "m_IsBonusLootExclusive,true\nm_BonusLootTableIds,ex1"),
                ("shared", "m_BonusLootTableIds,shared_a,shared_b"),
                ("second_exclusive", "m_IsBonusLootExclusive,true\nm_BonusLootTableIds,ex2"));

            // Exclusive loots keep declaration order, one per index; index 2, past the two,
            // returns null rather than throwing.
            Assert.Equal(2, inn.GetNumberOfExclusiveBonusLoots());
            Assert.Equal(new[] { "ex1" }, inn.GetExclusiveBonusLootAtIndex(0));
            Assert.Equal(new[] { "ex2" }, inn.GetExclusiveBonusLootAtIndex(1));
            Assert.Null(inn.GetExclusiveBonusLootAtIndex(2));
            Assert.True(inn.GetHasCombinedBonusLootTableIds());
            // The combined list is the inn's own table followed by the shared bonus's tables;
            // exclusive tables are left out.
            Assert.Equal(new[] { "inn_loot", "shared_a", "shared_b" }, inn.GetCombinedBonusLootTableIds());
        }
    }

    /// <summary>
    /// Quests: steps parsed from data text, completed in order through the quest tracker.
    /// </summary>
    public class WorldQuestTests : IDisposable
    {
        private readonly GameObject m_LibraryObject;

        public WorldQuestTests()
        {
            // The game's startup pass that creates every CustomEnum instance before data is parsed.
            RuntimeHelpers.RunClassConstructor(typeof(StaticInitializerAttribute).TypeHandle);
            // A quest step library on its own GameObject, destroyed in Dispose; PreInit runs
            // before any element is added.
            m_LibraryObject = new GameObject("tmap quest steps");
            var library = m_LibraryObject.AddComponent<LibraryQuestStep>();
            library.PreInit();
            library.AddLibraryElement(new QuestStepDefinition("step_find", "m_QuestStepType,loot"));
            // step_bonus matches inn bonus checks for bonus_x; step_find has no string.
            library.AddLibraryElement(new QuestStepDefinition("step_bonus", "m_QuestStepType,inn_bonus\nm_QuestStepString,bonus_x"));
        }

        public void Dispose()
        {
            UnityEngine.Object.DestroyImmediate(m_LibraryObject);
        }

        [Fact]
        public void StepsCompleteOnlyInOrderAndTheLastCompletesTheQuest()
        {
            var quest = new QuestDefinition("quest_main", "quest_steps,step_find,step_bonus");
            var tracker = new QuestTracker();
            var progress = new QuestProgressInstance(quest, tracker, null);

            // Only the current step can complete: the inn bonus for bonus_x fails while step_find
            // is current, and a loot check succeeds only for step_find's own id.
            Assert.False(progress.CheckCurrentQuestStep(QuestStepType.INN_BONUS, "bonus_x"));
            Assert.False(progress.CheckCurrentQuestStep(QuestStepType.LOOT, "step_other"));
            Assert.True(progress.CheckCurrentQuestStep(QuestStepType.LOOT, "step_find"));
            Assert.False(tracker.GetIsQuestComplete(quest));

            // The same bonus check now succeeds because step_bonus is current; as the last step it
            // completes the quest in both the progress and the tracker.
            Assert.True(progress.CheckCurrentQuestStep(QuestStepType.INN_BONUS, "bonus_x"));
            Assert.True(progress.GetIsQuestComplete());
            Assert.True(tracker.GetIsQuestComplete(quest));

            // After a round trip through JSON text, completion of the quest and of its first step
            // survives.
            QuestTracker loaded = QuestTracker.FromJson(JToken.Parse(tracker.ToJson().ToString()));
            Assert.True(loaded.GetIsQuestComplete(quest));
            Assert.True(loaded.GetIsQuestStepComplete(quest.QuestSteps[0]));
        }
    }

    /// <summary>
    /// Tutorials: game events that trigger them, and their progress as it is saved per profile.
    /// </summary>
    public class WorldTutorialTests
    {
        [Fact]
        public void GameEventsTriggerTheirTutorials()
        {
            var triggered = new List<TutorialType>();
            Action<EventTutorialTypeTriggered> listener = evt => triggered.Add(evt.m_type);
            var gameObject = new GameObject("tmap tutorial events");
            var tutorialEvents = gameObject.AddComponent<TutorialEventsBhv>();
            // The mode manager is created for this test and torn down in finally, along with the
            // listener and the tutorial object.
            GameModeMgr.Create();
            try
            {
                // One frame runs before the listener is added, so only triggers from the calls
                // below are recorded.
                Player.RunFrame(0.02f);
                EventManager.AddListener(listener);

                // Showing the biome title triggers nothing. Hiding it triggers the minimap
                // tutorial, and entering the altar mode then triggers ALTAR, in that order.
                EventBiomeTitleStateChanged.Trigger(true);
                Assert.Empty(triggered);
                EventBiomeTitleStateChanged.Trigger(false);
                tutorialEvents.OnGameModeEnterStart(GameModeType.ALTAR_OF_HOPE, false);

                Assert.Equal(new[] { TutorialType.HOW_TO_OPEN_MINIMAP, TutorialType.ALTAR }, triggered);
            }
            finally
            {
                EventManager.RemoveListener(listener);
                UnityEngine.Object.DestroyImmediate(gameObject);
                GameModeMgr.Instance.TeardownSingleton();
            }
        }

        [Fact]
        public void FinishedTutorialsSurviveASaveOnceEach()
        {
            TutorialType first = TutorialType.PARTY_INTRO;
            TutorialType second = TutorialType.DRIVING_HEALING;
            var save = new TutorialSaveInstance();
            // second is listed as finished twice; the loaded list keeps each tutorial once.
            save.FinishedTutorials.AddRange(new[] { second, first, second });
            save.ViewedTutorials.Add(first);

            TutorialSaveInstance loaded = TutorialSaveInstance.FromJson(JToken.Parse(save.ToJson().ToString()));

            // The expected order is by name, not the order in which tutorials were finished.
            Assert.Equal(new[] { first, second }.OrderBy(t => t.GetName()), loaded.FinishedTutorials);
            Assert.Equal(new[] { first }, loaded.ViewedTutorials);
        }
    }

    /// <summary>
    /// Run end: the score the results show, from the run's counts and the score rules sheet.
    /// </summary>
    public class WorldScoreTests
    {
        /// <summary>
        /// The static initializer runs for each test instance so CustomEnum values exist before the
        /// rules sheet is parsed.
        /// </summary>
        public WorldScoreTests() => RuntimeHelpers.RunClassConstructor(typeof(StaticInitializerAttribute).TypeHandle);

        [Theory]
        [InlineData(false, 12)]  // abandoned: the victory-only score counts nothing
        [InlineData(true, 112)]
        public void RunScoreUsesTheSheetsMultipliersAndReplacementsAndVictoryScoresOnlyOnVictory(bool isVictory, int expected)
        {
            // Four fights won are past the multiplier table, so they take its last value: 4 x 3.
            using var rules = new InstalledRules(new ScoreRules("score_multiplier,fights_won,1,2,3\nscore_replacement,victory,100\n"));
            // Victory is counted once, and its replacement value of 100 adds to the 12 from fights
            // only when isVictory is true: 12 + 100 = 112.
            var score = new ScoreInstance();
            score.IncrementScore(ScoreType.FIGHTS_WON, 4);
            score.IncrementScore(ScoreType.VICTORY);

            Assert.Equal(expected, score.GetTotalScore(isVictory, isPenalty: true));
        }
    }
}
