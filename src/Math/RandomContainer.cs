/*
 * Keeps a separate UnityEngine.Random stream for each identifier string, held by two lazily
 * created instances chosen by the identifier container's GetIsSaved. Every public draw loads the
 * identifier's stream into the global Random.state, draws, writes the advanced stream back to
 * m_randomMap and then restores the global state that was current before the call. Other code
 * using UnityEngine.Random therefore keeps its own sequence. An identifier with no stream yet is
 * seeded from a value drawn from that global state. SaveToJson and LoadFromJson write and read
 * only the saved instance.
 */
using Assets.Code.Utils.Serialization;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace Assets.Code.Math
{
    public class RandomContainer
    {
        /// <summary>
        /// GetSeed returns this when no seed is stored, so an identifier explicitly seeded with -1
        /// also reads as unseeded in GetHasSeed.
        /// </summary>
        private const int INVALID_SEED = -1;

        private static RandomContainer s_UnsavedInstance;
        private static RandomContainer s_SavedInstance;
        /// <summary>
        /// Current, advanced stream per identifier; after each draw SaveCurrentState replaces its
        /// entry.
        /// </summary>
        private Dictionary<string, UnityEngine.Random.State> m_randomMap;
        /// <summary>
        /// Stream per identifier as it was right after seeding. Draws never change it, so
        /// LoadFromJson can copy it over m_randomMap to restart every stream.
        /// </summary>
        [DontSerializeToJson] private Dictionary<string, UnityEngine.Random.State> m_initialRandomMap;
        private Dictionary<string, int> m_seeds;
        /// <summary>
        /// Global Random state to put back after each draw; it also supplies the seeds for
        /// identifiers seen for the first time.
        /// </summary>
        private UnityEngine.Random.State m_unidentifiedState;
        /// <summary>
        /// Container whose stream is loaded in the global Random.state right now; null means the
        /// global state is the unidentified one. It is compared by reference, not by identifier
        /// string.
        /// </summary>
        [DontSerializeToJson] private IRandomIdentifierContainer m_currentStateIdentifierContainer;

        /// <summary>
        /// Both accessors create their instance on first use, so the first call for either kind
        /// also reseeds the global Random in the constructor.
        /// </summary>
        private static RandomContainer s_Saved
        {
            get
            {
                if (s_SavedInstance == null)
                {
                    s_SavedInstance = new RandomContainer();
                }
                return s_SavedInstance;
            }
        }
        private static RandomContainer s_Unsaved
        {
            get
            {
                if (s_UnsavedInstance == null)
                {
                    s_UnsavedInstance = new RandomContainer();
                }
                return s_UnsavedInstance;
            }
        }

        /// <summary>
        /// Unity calls this before the first scene loads, dropping both instances so each play
        /// session builds fresh containers and streams.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void ResetRandomContainersExpPlayMode()
        {
            s_SavedInstance = null;
            s_UnsavedInstance = null;
        }

        public RandomContainer()
        {
            m_randomMap = new Dictionary<string, UnityEngine.Random.State>();
            m_initialRandomMap = new Dictionary<string, UnityEngine.Random.State>();
            m_seeds = new Dictionary<string, int>();
            // As a side effect, reseeds the global UnityEngine.Random from the tick count, then
            // keeps that state as the unidentified one.
            UnityEngine.Random.InitState(System.Environment.TickCount);
            m_unidentifiedState = UnityEngine.Random.state;
        }

        /// <summary>
        /// Makes identifierContainer's stream the global Random.state, creating and seeding it on
        /// first use. Callers draw and then call ReturnToUnidentifiedState. The body runs under a
        /// lock on m_randomMap.
        /// </summary>
        private void LoadStateForIdentifier(IRandomIdentifierContainer identifierContainer)
        {
            string randomIdentifier = identifierContainer.GetIdentifier();

            lock (m_randomMap)
            {
                // The global state belongs to outside code only while no stream is loaded, so it
                // is captured only then; otherwise it holds another identifier's stream.
                if (m_currentStateIdentifierContainer == null)
                {
                    m_unidentifiedState = UnityEngine.Random.state;
                }

                if (m_currentStateIdentifierContainer != identifierContainer)
                {
                    if(m_currentStateIdentifierContainer != null)
                    { 
                        // Writes the other identifier's advanced stream back before the global
                        // state is overwritten; otherwise its draws since loading would be lost.
                        SaveCurrentState();
                    }

                    if (m_randomMap.ContainsKey(randomIdentifier))
                    {
                        UnityEngine.Random.state = m_randomMap[randomIdentifier];
                    }
                    else
                    {
                        // For a new identifier the seed comes from the unidentified stream: a
                        // value of 0.25 gives FloorToInt(0.25 * 2147483648f) = 536870912. Saving
                        // the advanced unidentified state afterwards means the next new identifier
                        // draws a different seed. SetSeedInternal then leaves the new stream
                        // loaded.
                        ReturnToUnidentifiedState();
                        int newSeed = Mathf.FloorToInt(UnityEngine.Random.value * int.MaxValue);
                        m_unidentifiedState = UnityEngine.Random.state;
                        SetSeedInternal(identifierContainer, newSeed);
                    }
                }
                else
                {
                    // The same container object is already loaded, so the global state is reset to
                    // its stored stream.
                    UnityEngine.Random.state = m_randomMap[randomIdentifier];
                }

                m_currentStateIdentifierContainer = identifierContainer;
            }
        }
        private void SaveCurrentState()
        {
            // Nothing is saved while no stream is loaded, so the unidentified state never lands in
            // m_randomMap.
            if (m_currentStateIdentifierContainer != null)
            {
                m_randomMap[m_currentStateIdentifierContainer.GetIdentifier()] = UnityEngine.Random.state;
            }
        }
        /// <summary>
        /// Saves first, while the current container is still set; clearing it before
        /// SaveCurrentState would drop the stream's advance.
        /// </summary>
        private void ReturnToUnidentifiedState()
        {
            SaveCurrentState();
            m_currentStateIdentifierContainer = null;
            UnityEngine.Random.state = m_unidentifiedState;
        }

        public static JToken SaveToJson()
        {
            // Only the saved instance is serialized; unsaved streams start over each session.
            return JsonSerializationUtils.PerFieldToJson(s_Saved);
        }
        public static void LoadFromJson(JObject jObject, bool copyInitialMapToRandom = false)
        {
            JsonSerializationUtils.PerFieldApplyTo(s_Saved, jObject);
            if (copyInitialMapToRandom)
            {
                // Builds a new dictionary from the initial map, so later draws change m_randomMap
                // without touching the initial states. Every saved stream restarts at the position
                // right after its seed.
                s_Saved.m_randomMap = new Dictionary<string, UnityEngine.Random.State>(s_Saved.m_initialRandomMap);
            }
        }

        public static bool GetHasSeed(IRandomIdentifierContainer identifierContainer)
        {
            return GetSeed(identifierContainer) != INVALID_SEED;
        }

        public static void SetSeed(IRandomIdentifierContainer identifierContainer, int seed)
        {
            RandomContainer container = GetRandomContainerForIdentifier(identifierContainer);
            // SetSeedInternal calls InitState, which overwrites the global state, so that state is
            // captured first when nothing is loaded; when a stream is loaded, it was already
            // captured on loading. ReturnToUnidentifiedState then stores the fresh stream and puts
            // the global state back.
            if (container.m_currentStateIdentifierContainer == null)
            {
                container.m_unidentifiedState = UnityEngine.Random.state;
            }
            container.SetSeedInternal(identifierContainer, seed);
            container.ReturnToUnidentifiedState();
        }
        /// <summary>
        /// Reseeding an existing identifier rewinds both its current and initial stream to the
        /// seed. The stream stays loaded as current, so the caller must return to the unidentified
        /// state afterwards.
        /// </summary>
        private void SetSeedInternal(IRandomIdentifierContainer identifierContainer, int seed)
        {
            SaveCurrentState();
            UnityEngine.Random.InitState(seed);
            string randomIdentifierString = identifierContainer.GetIdentifier();
            m_randomMap[randomIdentifierString] = UnityEngine.Random.state;
            m_initialRandomMap[randomIdentifierString] = UnityEngine.Random.state;
            m_currentStateIdentifierContainer = identifierContainer;
            m_seeds[randomIdentifierString] = seed;
        }

        /// <summary>
        /// Reads m_seeds without loading, so it returns INVALID_SEED only for identifiers never
        /// seeded or drawn from; derived seeds are stored here too.
        /// </summary>
        public static int GetSeed(IRandomIdentifierContainer identifierContainer)
        {
            RandomContainer container = GetRandomContainerForIdentifier(identifierContainer);
            if (container.m_seeds.ContainsKey(identifierContainer.GetIdentifier()))
            {
                return container.m_seeds[identifierContainer.GetIdentifier()];
            }
            return INVALID_SEED;
        }

        /// <summary>
        /// Loading first gives a new identifier its stream, so the map lookup always finds an
        /// entry. Line breaks are removed to give a single-line string.
        /// </summary>
        public static string GetStateString(IRandomIdentifierContainer identifierContainer)
        {
            RandomContainer container = GetRandomContainerForIdentifier(identifierContainer);

            container.LoadStateForIdentifier(identifierContainer);
            string value = JsonSerializationUtils.ToJson(container.m_randomMap[identifierContainer.GetIdentifier()]).ToString().Replace("\r", "").Replace("\n", "");
            container.ReturnToUnidentifiedState();
            return value;
        }

        /// <summary>
        /// Unity's float Range includes both min and max.
        /// </summary>
        public static float Range(IRandomIdentifierContainer identifierContainer, float min, float max)
        {
            RandomContainer container = GetRandomContainerForIdentifier(identifierContainer);

            container.LoadStateForIdentifier(identifierContainer);
            float value = UnityEngine.Random.Range(min, max);
            container.ReturnToUnidentifiedState();
            return value;
        }
        /// <summary>
        /// Unity's int Range excludes max, so the defaults yield 0 to int.MaxValue - 1.
        /// </summary>
        public static int Range(IRandomIdentifierContainer identifierContainer, int min = 0, int max = int.MaxValue)
        {
            RandomContainer container = GetRandomContainerForIdentifier(identifierContainer);

            container.LoadStateForIdentifier(identifierContainer);
            int value = UnityEngine.Random.Range(min, max);
            container.ReturnToUnidentifiedState();
            return value;
        }
        /// <summary>
        /// Like Range, the float overload includes max and the int overload excludes it.
        /// </summary>
        public static float UpTo(IRandomIdentifierContainer identifierContainer, float max)
        {
            return Range(identifierContainer, 0, max);
        }
        public static int UpTo(IRandomIdentifierContainer identifierContainer, int max = int.MaxValue)
        {
            return Range(identifierContainer, 0, max);
        }

        public static float GetValue(IRandomIdentifierContainer identifierContainer)
        {
            RandomContainer container = GetRandomContainerForIdentifier(identifierContainer);

            container.LoadStateForIdentifier(identifierContainer);
            float value = UnityEngine.Random.value;
            container.ReturnToUnidentifiedState();
            return value;
        }

        public static bool CheckValue(IRandomIdentifierContainer identifierContainer, float checkValue)
        {
            // When checkValue >= 1 it returns true without drawing, leaving the stream unadvanced.
            // Otherwise Random.value lies in [0, 1], so 0.3 passes about 30% of calls and any
            // value <= 0 never passes.
            return checkValue >= 1 || GetValue(identifierContainer) < checkValue;
        }

        public static bool GetBoolValue(IRandomIdentifierContainer identifierContainer)
        {
            // The test is strictly greater than 0.5, so a draw of exactly 0.5 gives false.
            return GetValue(identifierContainer) > 0.5f;
        }

        /// <summary>
        /// A null or empty list returns default without drawing. The int UpTo excludes count, so
        /// the index is always valid: count 4 gives 0 to 3.
        /// </summary>
        public static ElementType ListElement<ElementType>(IRandomIdentifierContainer identifierContainer, IReadOnlyList<ElementType> elements)
        {
            ElementType t = default;
            if (elements != null)
            {
                int count = elements.Count;
                if (count > 0)
                {
                    int index = RandomContainer.UpTo(identifierContainer, count);
                    t = elements[index];
                }
            }
            return t;
        }

        /// <summary>
        /// Any values Unity takes inside the call advance only this identifier's stream, as with
        /// the other load, draw, restore methods below.
        /// </summary>
        public static Color ColorHSV(IRandomIdentifierContainer identifierContainer)
        {
            RandomContainer container = GetRandomContainerForIdentifier(identifierContainer);

            container.LoadStateForIdentifier(identifierContainer);
            Color value = UnityEngine.Random.ColorHSV();
            container.ReturnToUnidentifiedState();
            return value;
        }
        public static Vector2 InsideUnitCircle(IRandomIdentifierContainer identifierContainer)
        {
            RandomContainer container = GetRandomContainerForIdentifier(identifierContainer);

            container.LoadStateForIdentifier(identifierContainer);
            Vector2 value = UnityEngine.Random.insideUnitCircle;
            container.ReturnToUnidentifiedState();
            return value;
        }
        public static Vector3 InsideUnitSphere(IRandomIdentifierContainer identifierContainer)
        {
            RandomContainer container = GetRandomContainerForIdentifier(identifierContainer);

            container.LoadStateForIdentifier(identifierContainer);
            Vector3 value = UnityEngine.Random.insideUnitSphere;
            container.ReturnToUnidentifiedState();
            return value;
        }
        public static Vector3 OnUnitSphere(IRandomIdentifierContainer identifierContainer)
        {
            RandomContainer container = GetRandomContainerForIdentifier(identifierContainer);

            container.LoadStateForIdentifier(identifierContainer);
            Vector3 value = UnityEngine.Random.onUnitSphere;
            container.ReturnToUnidentifiedState();
            return value;
        }
        public static Quaternion Rotation(IRandomIdentifierContainer identifierContainer)
        {
            RandomContainer container = GetRandomContainerForIdentifier(identifierContainer);

            container.LoadStateForIdentifier(identifierContainer);
            Quaternion value = UnityEngine.Random.rotation;
            container.ReturnToUnidentifiedState();
            return value;
        }
        public static Quaternion RotationUniform(IRandomIdentifierContainer identifierContainer)
        {
            RandomContainer container = GetRandomContainerForIdentifier(identifierContainer);

            container.LoadStateForIdentifier(identifierContainer);
            Quaternion value = UnityEngine.Random.rotationUniform;
            container.ReturnToUnidentifiedState();
            return value;
        }

        /// <summary>
        /// Routing by GetIsSaved keeps saved and unsaved streams with the same identifier string
        /// apart. A null container throws NullReferenceException here.
        /// </summary>
        private static RandomContainer GetRandomContainerForIdentifier(IRandomIdentifierContainer identifierContainer)
        {
            RandomContainer container = null;
            if (identifierContainer.GetIsSaved())
            {
                container = s_Saved;
            }
            else
            {
                container = s_Unsaved;
            }
            return container;
        }
    }
}
