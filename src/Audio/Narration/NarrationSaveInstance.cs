using Assets.Code.Utils.Serialization;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

using ListUtils = Assets.Code.Utils.ListUtils;

namespace Assets.Code.Audio.Narration
{
    /// <summary>
    /// Contains all information tied to a given save.
    /// </summary>
    [Serializable]
    public class NarrationSaveInstance : IJsonSerializable
    {
        /// <summary>
        /// Counts for the whole run. Only Clear and CopyTo reset or overwrite it here.
        /// </summary>
        private int m_CompletedValleyBarricadeCount;
        private bool m_CanPlayBiomeHalfwayNarration;

        /// <summary>
        /// For every Narration that's already been played throughout the game.
        /// In chronological order based on when each element was added (not by the elements "chronos time" value).
        /// </summary>
        private List<NarrationLogEntry> m_PlayedNarrations;

        /// <summary>
        /// Totally number completed valley barricades, for the entire run.
        /// </summary>
        public int CompletedValleyBarricadeCount
        {
            get { return m_CompletedValleyBarricadeCount; }
            set { m_CompletedValleyBarricadeCount = value; }
        }

        /// <summary>
        /// If true, is allowed to play BIOME_HALFWAY narration when reaching the end of a node path and there's more
        /// than one node left to travel for the current biome.
        /// </summary>
        public bool CanPlayBiomeHalfwayNarration
        {
            get { return m_CanPlayBiomeHalfwayNarration; }
            set { m_CanPlayBiomeHalfwayNarration = value; }
        }

        /// <summary>
        /// Returns the live list, not a copy, so callers that add to it change the saved history.
        /// </summary>
        public List<NarrationLogEntry> PlayedNarrations => m_PlayedNarrations;

        /// <summary>
        /// Every field starts in a known empty state so that a fresh save and a cleared save look
        /// the same.
        /// </summary>
        public NarrationSaveInstance() : base()
        {
            m_CompletedValleyBarricadeCount = 0;
            m_CanPlayBiomeHalfwayNarration = false;
            m_PlayedNarrations = new List<NarrationLogEntry>();
        }

        /// <summary>
        /// Copies the content of this instance into the other instance. The other instance overwrites all of its
        /// data using the values from this instance.
        /// </summary>
        /// <param name="other">Instance where the copied values overwrite.</param>
        public void CopyTo(NarrationSaveInstance other)
        {
            other.m_CompletedValleyBarricadeCount = m_CompletedValleyBarricadeCount;
            other.m_CanPlayBiomeHalfwayNarration = m_CanPlayBiomeHalfwayNarration;
            // Each entry is copied with Copy() so that the two instances don't share log entries.
            // Entries already held by other are replaced.
            other.m_PlayedNarrations.Clear();
            for (int i = 0; i < m_PlayedNarrations.Count; i++)
            {
                other.m_PlayedNarrations.Add(m_PlayedNarrations[i].Copy());
            }
        }

        /// <summary>
        /// Serialization is per field, so renaming a private field changes the JSON keys that older
        /// saves are read back with.
        /// </summary>
        public JToken ToJson() => JsonSerializationUtils.PerFieldToJson(this);
        public static NarrationSaveInstance FromJson(JToken data) => JsonSerializationUtils.PerFieldFromJson<NarrationSaveInstance>(data);
        /// <summary>
        /// Keeps the same list instance, so anyone holding PlayedNarrations sees it emptied rather
        /// than replaced.
        /// </summary>
        public void Clear()
        {
            m_CompletedValleyBarricadeCount = 0;
            m_CanPlayBiomeHalfwayNarration = false;
            m_PlayedNarrations.Clear();
        }
    }
}
