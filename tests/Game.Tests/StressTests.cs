/*
 * Tests hero stress from data to battle. Trigger sheets are written to a temporary Excel folder
 * and loaded through the library's SystemStart operation. A crit in a battle then queues stress by
 * role for party members, and a log of battle state changes shows when that stress is applied.
 * Other tests check that stress stays between zero and the class max, that an overstressed hero
 * gets and applies its class overstress, that an effect can raise stress up to a value, and which
 * trigger data passes validation. m_Scope and Actor come from BattleTestBase.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Assets.Code.Actor;
using Assets.Code.Actor.Events;
using Assets.Code.Campaign;
using Assets.Code.Combat;
using Assets.Code.Combat.Events;
using Assets.Code.Effect;
using Assets.Code.Events;
using Assets.Code.Library;
using Assets.Code.Resource;
using Assets.Code.Run;
using Assets.Code.Skill;
using Assets.Code.Source;
using Assets.Code.Stress;
using Assets.Code.Utils;
using Game.Tests.Actors;
using Game.Tests.Combat;
using LoadingSequencer.Src;
using UnityEngine;
using Xunit;

namespace Game.Tests.Stress
{
    /// <summary>
    /// Stress on heroes: triggers read from the data files queue stress on the party when a battle
    /// event happens, the battle waits while the run's StressManager applies them, and a hero whose stress
    /// reaches its max is overstressed and gets one of its class's overstresses.
    /// </summary>
    public class StressTests : BattleTestBase
    {
        // The run's stress manager, as the scope starts it.
        private static StressManager Stress => SingletonMonoBehaviour<RunBhv>.Instance.StressManager;

        // The library reads every *.StressTrigger.csv file in the Excel folder at SystemStart.
        private static void LoadStressTriggers(params (string name, string text)[] files)
        {
            // The current directory and whether the group database already existed are captured
            // first so the finally block can put both back.
            string previousDirectory = Environment.CurrentDirectory;
            bool hadGroupData = ResourceGroupCsvDatabase.HasInstance();
            // A fresh folder per call keeps one call from reading another's sheets.
            string root = Path.Combine(Path.GetTempPath(), "tstress-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(root, "Excel"));
            var database = ScriptableObject.CreateInstance<ResourceDatabaseText>();
            try
            {
                foreach (var (name, text) in files)
                {
                    // Each sheet is written as name.StressTrigger.csv, which the file type filter
                    // and csv extension set below select.
                    File.WriteAllText(Path.Combine(root, "Excel", name + ".StressTrigger.csv"), text);
                }
                // Switching the current directory makes the relative Excel folder resolve to the
                // temporary root while the library loads.
                Environment.CurrentDirectory = root;
                database.m_FileTypeFilters = new List<string> { "StressTrigger" };
                database.m_FileExtension = "csv";
                LibraryStressTrigger library = LibraryStressTrigger.LibraryStressTriggerInstance;
                library.m_ResourceDatabase = database;
                var loader = new LoadSequencer();
                loader.RegisterOperations(library);
                // Running the sequencer's SystemStart phase is what reads the written files into
                // the trigger library.
                ActorSystems.Run(loader, "SystemStart");
            }
            finally
            {
                Environment.CurrentDirectory = previousDirectory;
                Directory.Delete(root, true);
                UnityEngine.Object.DestroyImmediate(database);
                // The group database is reset only if this load created it, so one that existed
                // before the call keeps its data.
                if (!hadGroupData)
                {
                    ResourceGroupCsvDatabase.ResetForExpPlayMode();
                }
            }
        }

        /// <summary>
        /// Hero stat sheet with speed filled in by string.Format; every actor built from it has 10
        /// health and a stress max of 20.
        /// </summary>
        private const string HeroStats = "key_map,speed,speed_number_of_turns,health_max,stress_max\nadd_stats,{0},1,10,20\n";

        [Fact]
        public void CritOfAPartyHeroQueuesTheDataTriggersByRoleAndTheBattleAppliesThemBeforeTheTurnEnds()
        {
            // Every trigger has chance 1, so each fires whenever its type and role match;
            // death_seen is of type death and so never fires on a crit.
            LoadStressTriggers(
                ("crit_seen", "m_Type,crit\nm_RoleType,OBSERVING_PERFORMER\nm_Chance,1\nm_Stress,10\n"),
                ("crit_relief", "m_Type,crit\nm_RoleType,PERFORMER\nm_Chance,1\nm_Stress,-5\n"),
                ("crit_hurt", "m_Type,crit\nm_RoleType,TARGET\nm_Chance,1\nm_Stress,7\n"),
                ("death_seen", "m_Type,death\nm_RoleType,OBSERVING_TARGET\nm_Chance,1\nm_Stress,30\n"));
            // Damage 1 with crit chance 1 means every strike is a crit.
            ResourceZoomInSkill strike = m_Scope.AddSkill("strike", "launch_ranks,1,2,3,4\ntarget_ranks,1,2,3,4\n", "key_map,health_damage,crit_chance\nadd_stats,1,1\n");
            uint hero = m_Scope.AddActor("hero", string.Format(HeroStats, 3), "m_IsStressTriggerValid,true\n", skill: strike);
            uint friend = m_Scope.AddActor("friend", string.Format(HeroStats, 2), "m_IsStressTriggerValid,true\n");
            uint enemy = m_Scope.AddActor("enemy", string.Format(HeroStats, 1), "m_IsStressTriggerValid,true\n");
            m_Scope.JoinParty(hero, friend);
            // The hero starts at 8 stress, so the -5 relief on its crit shows as 8 going to 3
            // rather than being held at zero.
            Actor(hero).ApplyStressDamage(8, SourceType.DEBUG);
            Battle battle = m_Scope.StartBattle(new[] { hero, friend }, new[] { enemy });
            var log = new List<string>();
            // Each battle state change records the new state's name with the hero's and the
            // friend's stress at that moment.
            Action<EventBattleStateChanged> listener = e => log.Add(e.m_ToBattleState.GetName() + " " + Actor(hero).GetStress() + " " + Actor(friend).GetStress());
            EventManager.AddListener(listener);
            try
            {
                // The strike is used only on turn 0; the listener is removed in finally so it
                // cannot outlive the test.
                m_Scope.PlayTurns(battle, 2, turn => { if (turn == 0) BattleScope.UseSkill(battle, "strike", enemy); });
            }
            finally
            {
                EventManager.RemoveListener(listener);
            }

            // The enemy target is not in the party and the death trigger is of another type, so only the
            // friend (observer) and the hero (performer) are queued; the turn waits until both are applied.
            Assert.Equal(new[] { "IN_TURN_AFTER_APPLY 8 0", "END_TURN 3 10" }, log.SkipWhile(entry => !entry.StartsWith("IN_TURN_AFTER_APPLY")).Take(2));
            // The enemy's TARGET trigger of 7 is never applied because only party members are
            // queued, so its stress stays 0.
            Assert.Equal(0f, Actor(enemy).GetStress());
            // The friend's 10 stress from observing the crit, over its max of 20, gives 0.5.
            Assert.Equal(0.5f, Actor(friend).GetStressPercent());
        }

        /// <summary>
        /// Worked cases: 12 damage then a 5 heal gives 7; 5 damage then a 9 heal would be -4 and
        /// ends at 0; with a max of 0 even 5 damage leaves 0 and no overstress.
        /// </summary>
        [Theory]
        [InlineData(20, 25f, 0f, 20f, true)]   // damage stops at the max, which is overstress
        [InlineData(20, 12f, 5f, 7f, false)]
        [InlineData(20, 5f, 9f, 0f, false)]    // a heal stops at zero
        [InlineData(0, 5f, 0f, 0f, false)]     // no stress max: stress is off for the class
        public void StressStaysBetweenZeroAndTheMaxAndOnlyTheMaxIsOverstress(int stressMax, float damage, float heal, float expected, bool overstressed)
        {
            // A single stat sheet in which stressMax is the only value that varies.
            uint hero = m_Scope.AddActor("hero", $"key_map,speed,health_max,stress_max\nadd_stats,1,10,{stressMax}\n");
            ActorInstance actor = Actor(hero);

            // Damage is applied before the heal, so the heal works from the clamped value: 25
            // becomes 20, and a heal of 0 leaves 20.
            actor.ApplyStressDamage(damage, SourceType.DEBUG);
            actor.ApplyStressHeal(heal, SourceType.DEBUG);

            Assert.Equal(expected, actor.GetStress());
            Assert.Equal(overstressed, actor.GetIsOverstressed());
        }

        [Fact]
        public void OverstressedHeroGetsItsClassOverstressWhoseEffectsApplyAndAreAnnounced()
        {
            // Init, adding to the effect library and PostInit run in this order before the
            // overstress refers to calm_down by name.
            var effect = new EffectDefinition("calm_down", "m_StressHeal,5\n");
            effect.Init();
            Library<string, EffectDefinition>.Instance.AddLibraryElement(effect);
            effect.PostInit();
            // rally always applies (chance 1) and lists calm_down as its effect, so applying it
            // heals 5 stress.
            var rally = new OverstressDefinition("rally", "m_Chance,1\nm_LeaningChange,2\neffects,calm_down\n");
            Library<string, OverstressDefinition>.Instance.AddLibraryElement(rally);
            // Both heroes offer only rally as their overstress; calm has speed 2 and broken speed
            // 1.
            uint calm = m_Scope.AddActor("calm", string.Format(HeroStats, 2), "overstresses,rally\n");
            uint broken = m_Scope.AddActor("broken", string.Format(HeroStats, 1), "overstresses,rally\n");
            m_Scope.JoinParty(calm, broken);
            m_Scope.CreateTeams(new[] { calm, broken }, new[] { m_Scope.AddActor("enemy", string.Format(HeroStats, 1)) }); // only actors in battle answer
            // 19 is one short of the max of 20, so calm is not overstressed and processing it
            // picks nothing.
            Actor(calm).ApplyStressDamage(19, SourceType.DEBUG);

            Assert.False(Stress.GetIsAnyActorOverstressed());
            Assert.False(Stress.ProcessOverstressedActor(calm, out _));

            // 20 reaches the max, so broken becomes the first overstressed actor and processing it
            // returns rally, the only choice.
            Actor(broken).ApplyStressDamage(20, SourceType.DEBUG);
            Assert.Equal(broken, Stress.GetFirstOverstressedActorGuid());
            Assert.True(Stress.ProcessOverstressedActor(broken, out OverstressDefinition picked));
            Assert.Same(rally, picked);
            Assert.True(picked.IsPositive);

            var announced = new List<uint>();
            Action<EventActorOverstress> listener = e => announced.Add(e.m_ActorGuid);
            EventManager.AddListener(listener);
            try
            {
                // Applying the pending overstress fires one EventActorOverstress for broken and
                // runs calm_down: 20 - 5 leaves 15, under the max, so no actor stays overstressed.
                Actor(broken).ApplyPendingOverstress();
            }
            finally
            {
                EventManager.RemoveListener(listener);
            }
            Assert.Equal(new[] { broken }, announced);
            Assert.Equal(15f, Actor(broken).GetStress());
            Assert.False(Stress.GetIsAnyActorOverstressed());
        }

        [Fact]
        public void EffectRaisingStressUpToAValueAddsWhatIsMissing()
        {
            var effect = new EffectDefinition("unnerve", "m_StressDamageUpTo,15\n");
            effect.Init();
            Library<string, EffectDefinition>.Instance.AddLibraryElement(effect);
            effect.PostInit();
            uint hero = m_Scope.AddActor("hero", string.Format(HeroStats, 1));
            Actor(hero).ApplyStressDamage(5, SourceType.DEBUG);

            // Applied at stress 5 with an up-to value of 15, the effect adds the missing 10 rather
            // than a full 15.
            EffectApply.Apply(new AppliedEffects.Input<EffectDefinition>(new List<EffectDefinition> { effect }, Actor(hero)), SourceType.DEBUG);

            Assert.Equal(15f, Actor(hero).GetStress());
        }

        [Theory]
        [InlineData("m_Type,crit\nm_Chance,0.5\nm_Stress,-5\n", true)]  // relief is a negative stress
        [InlineData("m_Type,crit\nm_Chance,0\nm_Stress,5\n", false)]
        [InlineData("m_Type,crit\nm_Chance,0.5\nm_Stress,0\n", false)]
        public void StressTriggerDataNeedsAPositiveChanceAndANonZeroStress(string sheet, bool valid)
        {
            // Validate needs a chance above zero and a stress other than zero. The sign of the
            // stress does not matter, so -5 passes while a chance of 0 or a stress of 0 fails.
            Assert.Equal(valid, new StressTriggerDefinition("trigger", sheet).Validate());
        }
    }
}
