/*
 * Checks RandomContainer's seeded, named streams and the randomizers that draw from them. The
 * tests share two dynamic identifiers. Draw pulls values from one stream and can interleave draws
 * on another to show that streams advance independently. Tests seed, draw, save and reload
 * streams, compare sequences, and check that the global UnityEngine.Random is not advanced. After
 * each test, Dispose calls the container's private play-mode reset through reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Code.Game;
using Assets.Code.Math;
using Assets.Code.Math.Randomizer;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Game.Tests.World
{
    /// <summary>
    /// Seeded randomness: the named streams of RandomContainer, which map generation, loot, the inn
    /// and stories all draw from, and the randomizers built on them.
    /// </summary>
    public class WorldRandomTests : IDisposable
    {
        private readonly RandomIdentifierDynamic m_Map = new RandomIdentifierDynamic("tmap_map", true);
        private readonly RandomIdentifierDynamic m_Other = new RandomIdentifierDynamic("tmap_other", true);

        public void Dispose()
        {
            // The game's own play-mode reset drops both containers, so no stream outlives a test.
            typeof(RandomContainer)
                .GetMethod("ResetRandomContainersExpPlayMode", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, null);
        }

        /// <summary>
        /// Returns count values from id; when interleaved is given, a Range draw on that stream
        /// follows each value, which must not change id's sequence.
        /// </summary>
        private static float[] Draw(IRandomIdentifierContainer id, int count, IRandomIdentifierContainer interleaved = null)
        {
            var values = new float[count];
            for (int i = 0; i < count; i++)
            {
                values[i] = RandomContainer.GetValue(id);
                if (interleaved != null)
                {
                    RandomContainer.Range(interleaved, 0, 1000);
                }
            }
            return values;
        }

        [Fact]
        public void SeededStreamRepeatsWhateverOtherStreamsDraw()
        {
            // Seeding with 1234 twice gives the same five values whether or not m_Other is drawn
            // in between.
            RandomContainer.SetSeed(m_Map, 1234);
            float[] withOtherDraws = Draw(m_Map, 5, interleaved: m_Other);

            RandomContainer.SetSeed(m_Map, 1234);
            float[] alone = Draw(m_Map, 5);

            Assert.Equal(withOtherDraws, alone);
            Assert.Equal(1234, RandomContainer.GetSeed(m_Map));
            // An identifier that was never given a seed reports none.
            Assert.False(RandomContainer.GetHasSeed(new RandomIdentifierDynamic("tmap_never_seeded", true)));
        }

        [Fact]
        public void DrawingFromAStreamLeavesTheGlobalRandomUntouched()
        {
            // Both streams are used once before the global state is fixed, so only the later draws
            // are measured against it.
            RandomContainer.GetValue(m_Other);
            RandomContainer.GetValue(m_Map);
            // expected is the first value after InitState(77). After resetting to 77 it stays the
            // next global value only if the stream draws below leave UnityEngine.Random alone.
            UnityEngine.Random.InitState(77);
            float expected = UnityEngine.Random.value;
            UnityEngine.Random.InitState(77);

            RandomContainer.GetValue(m_Map);
            RandomContainer.ListElement(m_Map, new[] { "a", "b", "c" });

            Assert.Equal(expected, UnityEngine.Random.value);
        }

        [Fact]
        public void SavedStreamsResumeFromTheSaveAndRestartFromTheirSeed()
        {
            RandomContainer.SetSeed(m_Map, 99);
            float[] fromSeed = Draw(m_Map, 2);
            // The save is taken after two draws from seed 99, so loading it resumes at the third
            // value.
            JToken saved = RandomContainer.SaveToJson();
            float[] afterSave = Draw(m_Map, 3);

            // Reloading the saved text repeats the three values drawn after the save.
            RandomContainer.LoadFromJson((JObject)JToken.Parse(saved.ToString()));
            Assert.Equal(afterSave, Draw(m_Map, 3));

            // With copyInitialMapToRandom the stream restarts from its seed and repeats the first
            // two values.
            RandomContainer.LoadFromJson((JObject)JToken.Parse(saved.ToString()), copyInitialMapToRandom: true);
            Assert.Equal(fromSeed, Draw(m_Map, 2));
        }

        [Fact]
        public void TwoNewStreamsUsedOneAfterTheOtherGetDifferentSequences()
        {
            // Two unseeded streams created one after the other must not produce the same five
            // values.
            float[] first = Draw(new RandomIdentifierDynamic("tmap_new_a", true), 5);
            float[] second = Draw(new RandomIdentifierDynamic("tmap_new_b", true), 5);

            Assert.NotEqual(first, second);
        }

        [Fact]
        public void ShuffledOrderIsAPermutationThatRepeatsForTheSameSeed()
        {
            RandomContainer.SetSeed(m_Map, 5);
            // Eight indexes shuffled with seed 5 are 0 to 7 in some order, and reseeding repeats
            // that order.
            int[] first = RandomUtils.RandomizedOrder(8, m_Map);
            RandomContainer.SetSeed(m_Map, 5);
            int[] second = RandomUtils.RandomizedOrder(8, m_Map);

            Assert.Equal(Enumerable.Range(0, 8), first.OrderBy(i => i));
            Assert.Equal(first, second);
        }

        [Fact]
        public void DeckDealsEveryCardOnceBeforeRefilling()
        {
            RandomContainer.SetSeed(m_Map, 11);
            var deck = new Deck<string>("a", "b", "c", "d");

            // Four draws empty a deck of four, each card once; the next four come from a refilled
            // deck, again one of each.
            var firstRound = Enumerable.Range(0, 4).Select(_ => deck.GetRandomValue(m_Map)).ToList();
            Assert.Equal(0, deck.GetNumberOfValueLeftInDeck());
            var secondRound = Enumerable.Range(0, 4).Select(_ => deck.GetRandomValue(m_Map)).ToList();

            Assert.Equal(new[] { "a", "b", "c", "d" }, firstRound.OrderBy(s => s));
            Assert.Equal(new[] { "a", "b", "c", "d" }, secondRound.OrderBy(s => s));
        }

        [Fact]
        public void WeightedBagNeverPicksAZeroWeightAndRemovesWhatItPicks()
        {
            RandomContainer.SetSeed(m_Map, 1);
            // Weights are 0, 1, 3 and 0, so the zero weights are never picked and the two picks
            // must be x and y; removing both brings the total weight from 4 to 0.
            var bag = new WeightedBag<string>(new ValueWeight<string>("never", 0f), new ValueWeight<string>("x", 1f),
                new ValueWeight<string>("y", 3f), new ValueWeight<string>("also_never", 0f));

            var picks = new List<string> { bag.GetRandomValue(m_Map), bag.GetRandomValue(m_Map) };

            Assert.Equal(new[] { "x", "y" }, picks.OrderBy(s => s));
            Assert.Equal(0f, bag.GetTotalWeight());
        }
    }
}
