using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using Assets.Code.Game;
using Assets.Code.Map.Generation;
using Assets.Code.Map.Generation.Route;
using Assets.Code.Math;
using Assets.Code.Story;
using Assets.Code.Utils.Attributes;
using UnityEngine;
using Xunit;

namespace Game.Tests.World
{
    /// <summary>
    /// Routes: which map rows a route may be rolled on, from route data text.
    /// </summary>
    public class WorldRouteTests
    {
        public WorldRouteTests()
        {
            // The game's startup pass that creates every CustomEnum instance before data is parsed.
            RuntimeHelpers.RunClassConstructor(typeof(StaticInitializerAttribute).TypeHandle);
        }

        [Theory]
        [InlineData(1, false)]
        [InlineData(2, true)]
        [InlineData(7, true)]
        [InlineData(8, false)]
        public void RouteSkipsItsStartingAndEndingRows(int rowIndex, bool expected)
        {
            var route = new RouteDefinition("hazard_mid", "m_RouteType,hazard\nm_Chance,1\nm_StartingRowsToSkip,2\nm_EndingRowsToSkip,1");

            Assert.Equal(RouteType.HAZARD, route.m_RouteType);
            Assert.Equal(expected, route.GetIsRowValid(rowIndex, 10));
        }
    }

    /// <summary>
    /// Map generation: how many stops of each kind a biome's node bank rolls.
    /// </summary>
    public class WorldNodeBankTests : IDisposable
    {
        public void Dispose()
        {
            // The game's own play-mode reset drops the random containers this test seeded.
            typeof(RandomContainer)
                .GetMethod("ResetRandomContainersExpPlayMode", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, null);
        }

        [Fact]
        public void BiomeLimitsRollEveryCountInTheRangeAndNothingForUnlimitedKinds()
        {
            var mapGen = new RandomIdentifierDynamic("tmap_map_gen", true);
            RandomContainer.SetSeed(mapGen, 2024);
            var limits = new NodeBankLimitsBiome();

            var storeCounts = new HashSet<int>();
            for (int i = 0; i < 200; i++)
            {
                storeCounts.Add(limits.Roll(NodeType.STORE, mapGen));
            }

            Assert.Equal(new[] { 1, 2, 3 }, new SortedSet<int>(storeCounts));
            Assert.Equal(0, limits.Roll(NodeType.GATE, mapGen));
        }
    }

    /// <summary>
    /// Story choices: the draw-tag replacements that decide which story choices can be drawn, as
    /// quest steps and other data add them.
    /// </summary>
    public class WorldStoryTests : IDisposable
    {
        private readonly GameObject m_LibraryObject;
        private readonly LibraryStoryChoiceReplacement m_Library;

        public WorldStoryTests()
        {
            m_LibraryObject = new GameObject("tmap story replacements");
            m_Library = m_LibraryObject.AddComponent<LibraryStoryChoiceReplacement>();
            m_Library.PreInit();
        }

        public void Dispose()
        {
            UnityEngine.Object.DestroyImmediate(m_LibraryObject);
        }

        [Fact]
        public void ReplacementsRemoveFirstThenChainInOrder()
        {
            m_Library.AddLibraryElement(new StoryChoiceReplacementDefinition("a_to_b", "m_FromDrawTags,a,z\nm_ToDrawTags,b,y\nm_RemoveDrawTags,gone"));
            m_Library.AddLibraryElement(new StoryChoiceReplacementDefinition("b_to_c", "m_FromDrawTags,b\nm_ToDrawTags,c\nm_RemoveDrawTags,y"));
            var replacements = new DataStoryChoiceReplacements("quest_step", "story_choice_replacements,a_to_b,b_to_c");

            Assert.Equal(new[] { "c", "keep", "y" }, replacements.GetOverrideDrawTags(new[] { "a", "gone", "keep", "z" }));
        }

        [Fact]
        public void ReplacementThatOnlyRemovesTagsRemovesThem()
        {
            m_Library.AddLibraryElement(new StoryChoiceReplacementDefinition("remove_only", "m_RemoveDrawTags,gone"));
            var replacements = new DataStoryChoiceReplacements("quest_step", "story_choice_replacements,remove_only");

            Assert.Equal(new[] { "keep" }, replacements.GetOverrideDrawTags(new[] { "gone", "keep" }));
        }
    }
}
