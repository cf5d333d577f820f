/*
 * Tests affinity rules, affinity connections and conditions, each built from the same kind of text
 * the game's data files hold. InstalledRules makes a fresh RulesManager the singleton and fills
 * its rule table directly, so code that asks the manager for AffinityRules gets the one a test
 * built; a test declares it with using so it is taken down when the test ends. CombatTestBase runs
 * the StaticInitializerAttribute class constructor first, so named values such as SourceType's
 * exist before any text is read.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Assets.Code.Affinity;
using Assets.Code.Affinity.Events;
using Assets.Code.Condition;
using Assets.Code.Events;
using Assets.Code.Rules;
using Assets.Code.Source;
using Assets.Code.Utils;
using UnityEngine;
using Xunit;

namespace Game.Tests.Combat
{
    /// <summary>
    /// Puts parsed rules into a RulesManager on a GameObject, as the installer's RulesManager
    /// holds them after reading its text resources; removes it again on Dispose.
    /// </summary>
    internal sealed class InstalledRules : IDisposable
    {
        private readonly GameObject m_GameObject;
        private readonly RulesManager m_RulesManager;

        public InstalledRules(params IRules[] rules)
        {
            m_GameObject = new GameObject("RulesManager");
            m_RulesManager = m_GameObject.AddComponent<RulesManager>();
            // Sets the private static instance field by reflection, so later singleton lookups
            // reach this component; Dispose calls TeardownSingleton before destroying the object.
            typeof(SingletonMonoBehaviour<RulesManager>).GetField("s_instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, m_RulesManager);
            // Reads the private rule dictionary and fills it by each rule's runtime type, so a
            // second rule of the same type replaces the first.
            var table = (Dictionary<Type, IRules>)typeof(RulesManager).GetField("m_Rules", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(m_RulesManager);
            foreach (IRules rule in rules)
            {
                table[rule.GetType()] = rule;
            }
        }

        public void Dispose()
        {
            m_RulesManager.TeardownSingleton();
            UnityEngine.Object.DestroyImmediate(m_GameObject);
        }
    }

    /// <summary>
    /// The game's enum-like tables fill at AfterAssembliesLoaded, as the engine's start runs it.
    /// </summary>
    public abstract class CombatTestBase
    {
        protected CombatTestBase()
        {
            // RuntimeHelpers.RunClassConstructor runs a type's static constructor at most once per
            // process, so repeating it for every test is harmless.
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Assets.Code.Utils.Attributes.StaticInitializerAttribute).TypeHandle);
        }
    }

    public class AffinityRulesTests : CombatTestBase
    {
        // min, max, is positive change, chance modifier; the last row has a cell missing and is dropped.
        private const string Sheet =
            "m_LeaningMin,-50\n" +
            "m_LeaningMax,100\n" +
            "leaning_affinity_tick_trigger_chance_modifier,0,10,true,0.1\n" +
            "leaning_affinity_tick_trigger_chance_modifier,5,20,true,0.2\n" +
            "leaning_affinity_tick_trigger_chance_modifier,0,20,false,-0.4\n" +
            "stress_affinity_tick_trigger_chance_modifier,50,100,true,0.5\n" +
            "stress_affinity_tick_trigger_chance_modifier,0,10,true\n";

        /// <summary>
        /// Traced: 7 and 10 fall in both positive rows [0,10] and [5,20], giving 0.1 + 0.2 = 0.3;
        /// 21 is past both; negative 7 only meets the [0,20] row's -0.4.
        /// </summary>
        [Theory]
        [InlineData(7, true, 0.3f)]   // both overlapping rows stack
        [InlineData(10, true, 0.3f)]  // range ends are inclusive
        [InlineData(21, true, 0f)]    // outside every row
        [InlineData(7, false, -0.4f)] // only rows of the same direction count
        public void LeaningChanceModifiersFromTheSheetStackOverInclusiveRanges(int leaning, bool isPositive, float expected)
        {
            var rules = new AffinityRules(Sheet);

            Assert.Equal(expected, rules.GetLeaningAffinityTickTriggerChanceModifier(leaning, isPositive), 3);
        }

        [Fact]
        public void StressRowWithMissingCellIsDroppedAndTheOthersKept()
        {
            var rules = new AffinityRules(Sheet);

            // 5 would fall in the dropped [0,10] row, so it reads 0; 50 meets the kept [50,100]
            // row's 0.5.
            Assert.Equal(0f, rules.GetStressAffinityTickTriggerChanceModifier(5f, true), 3);
            Assert.Equal(0.5f, rules.GetStressAffinityTickTriggerChanceModifier(50f, true), 3);
        }
    }

    public class AffinityConnectionTests : CombatTestBase
    {
        /// <summary>
        /// Traced with limits -50 and 100: 95 + 10 = 105 is cut to 100, reporting 5; -45 - 20 = -65
        /// is cut to -50, reporting -5; 20 - 30 = -10 is in range and reported whole.
        /// </summary>
        [Theory]
        [InlineData(95, 10, 100, 5)]    // clamped at the rules' maximum; the event reports the real change
        [InlineData(-45, -20, -50, -5)] // clamped at the minimum
        [InlineData(100, 10, 100, 0)]   // already at the maximum: refused, no event
        [InlineData(-50, 0, -50, 0)]    // a zero change counts as negative and is refused at the minimum
        [InlineData(20, -30, -10, -30)]
        public void ChangeLeaningStaysWithinTheRulesLimits(int start, int change, int expectedLeaning, int expectedEventChange)
        {
            using var rules = new InstalledRules(new AffinityRules("m_LeaningMin,-50\nm_LeaningMax,100\n"));
            var connection = new AffinityConnection(new List<uint> { 1, 2 }, start);
            var reported = new List<int>();
            Action<EventAffinityConnectionLeaningChange> listener = e => reported.Add(e.m_LeaningChange);
            // Removed in finally, so a throwing ChangeLeaning can't leave the listener registered
            // for later tests.
            EventManager.AddListener(listener);
            try
            {
                connection.ChangeLeaning(change, 1, SourceType.SKILL);
            }
            finally
            {
                EventManager.RemoveListener(listener);
            }

            Assert.Equal(expectedLeaning, connection.GetLeaning());
            // An expected change of 0 means no event may be raised at all.
            Assert.Equal(expectedEventChange == 0 ? new int[0] : new[] { expectedEventChange }, reported);
        }

        /// <summary>
        /// 50 of the maximum 100 is 0.5, and -25 of the minimum -50 is also 0.5, not a negative
        /// share.
        /// </summary>
        [Theory]
        [InlineData(50, 0.5f)]
        [InlineData(-25, 0.5f)] // each side is scaled by its own limit
        [InlineData(0, 0f)]
        public void LeaningPercentIsScaledBySideLimit(int leaning, float expected)
        {
            using var rules = new InstalledRules(new AffinityRules("m_LeaningMin,-50\nm_LeaningMax,100\n"));

            Assert.Equal(expected, new AffinityConnection(new List<uint> { 1, 2 }, leaning).GetLeaningPercent(), 3);
        }

        [Fact]
        public void SavedConnectionKeepsLeaningAndActors()
        {
            // No rules are installed here; the round trip and the checks below run without a
            // RulesManager.
            var connection = new AffinityConnection(new List<uint> { 7, 9 }, 33);

            AffinityConnection loaded = AffinityConnection.FromJson(connection.ToJson());

            Assert.Equal(33, loaded.GetLeaning());
            Assert.Equal(new uint[] { 7, 9 }, loaded.ActorGuids);
            // Asked with one actor of the pair, the connection returns the other one.
            Assert.Equal(9u, loaded.GetAdjacentActorGuid(7));
            Assert.False(loaded.GetHasRelationship());
        }
    }

    public class ConditionTests : CombatTestBase
    {
        /// <summary>
        /// Builds a node condition named is_inn that looks for the node Inn as a BOOL count;
        /// extraRows is added after these rows.
        /// </summary>
        private static ConditionDefinition NodeCondition(string extraRows) =>
            new ConditionDefinition("is_inn", "m_ConditionType,node\nm_ConditionString,Inn\nm_ConditionNumberType,BOOL\n" + extraRows);

        [Theory]
        [InlineData("node", "Inn", "", true)]
        [InlineData("node", "Store", "", false)]
        [InlineData("node", "Store", "m_ConditionMetTarget,false\n", true)] // met target false: met when the count is zero
        [InlineData("node", "Inn", "m_ConditionMetTarget,false\n", false)]
        [InlineData("skill", "Inn", "", false)]                             // another source reads zero
        public void NodeConditionParsedFromTextIsMetOnlyForItsNode(string sourceType, string sourceId, string extraRows, bool expected)
        {
            ConditionDefinition condition = NodeCondition(extraRows);

            Assert.Equal(expected, ConditionCalculation.IsConditionMet(condition, new ConditionCalculation.Input(SourceType.Cast(sourceType), sourceId)));
        }

        [Fact]
        public void AllAndAnyListsCountMetConditions()
        {
            var met = NodeCondition("");
            var notMet = NodeCondition("m_ConditionMetTarget,false\n");
            var input = new ConditionCalculation.Input(SourceType.NODE, "Inn");
            var both = new List<IConditionDefinition> { met, notMet };

            Assert.False(ConditionCalculation.IsAllConditionsMet(both, input));
            Assert.True(ConditionCalculation.IsAnyConditionsMet(both, input));
            // An empty list counts as all met.
            Assert.True(ConditionCalculation.IsAllConditionsMet(new List<IConditionDefinition>(), input));
        }
    }
}
