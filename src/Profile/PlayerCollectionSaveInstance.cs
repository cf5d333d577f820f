/*
 * Holds one profile's collection state: ids of collected items, seen skills, items viewed in the
 * collection screen, and a count of completions per run goal. Each list acts as a set, because
 * every add method checks Contains first. Serialization goes through the per-field JSON helpers.
 * PlayerCollectionMgr loads a file into a fresh instance and then copies it into the live one.
 */
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using Newtonsoft.Json.Linq;
using RedExternal;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Code.Profile
{
    [Serializable]
    public class PlayerCollectionSaveInstance : IJsonSerializable
    {
        private List<string> m_collectedItemIds;
        private List<string> m_collectedSkillIds;
        private List<string> m_viewedInCollectionItemIds;
        private Dictionary<string, int> m_completedRunGoalCounts;

        public PlayerCollectionSaveInstance()
        {
            m_collectedItemIds = new List<string>();
            m_collectedSkillIds = new List<string>();
            m_viewedInCollectionItemIds = new List<string>();
            m_completedRunGoalCounts = new Dictionary<string, int>();
        }

        /// <summary>
        /// Appends to the target without clearing it, so the target should be cleared first or
        /// entries already there stay alongside the copied ones.
        /// </summary>
        public void CopyTo(PlayerCollectionSaveInstance other)
        {
            other.m_collectedItemIds.AddRange(m_collectedItemIds);
            other.m_collectedSkillIds.AddRange(m_collectedSkillIds);
            other.m_viewedInCollectionItemIds.AddRange(m_viewedInCollectionItemIds);
            other.m_completedRunGoalCounts.AddRange(m_completedRunGoalCounts);
        }

        public bool HasSeenSkill(string skillId)
        {
            // Lists are searched linearly, so each lookup costs time proportional to the number of
            // stored ids.
            return m_collectedSkillIds.Contains(skillId);
        }

        public bool HasCollectedItem(string itemId)
        {
            return m_collectedItemIds.Contains(itemId);
        }

        /// <summary>
        /// Records a skill only the first time it is shown, so the list never holds duplicates.
        /// </summary>
        public void OnSkillShown(string skillId)
        {
            if (!HasSeenSkill(skillId))
            {
                m_collectedSkillIds.Add(skillId);
            }
        }

        public void OnItemCollected(string itemId)
        {
            if (!HasCollectedItem(itemId))
            {
                m_collectedItemIds.Add(itemId);
            }
        }

        public bool HasViewedItemInCollection(string itemId)
        {
            return m_viewedInCollectionItemIds.Contains(itemId);
        }

        public void ViewItemInCollection(string itemId)
        {
            if (!HasViewedItemInCollection(itemId))
            {
                m_viewedInCollectionItemIds.Add(itemId);
            }
        }

        public int GetRunGoalCompletedCount(string runGoalId)
        {
            // Reads the stored count through the dictionary TryGetValue helper rather than
            // indexing directly.
            return m_completedRunGoalCounts.TryGetValue(runGoalId);
        }

        public void IncrementRunGoalCompleted(string runGoalId)
        {
            m_completedRunGoalCounts.Increment(runGoalId, 1);
        }

        public JToken ToJson()
        {
            return JsonSerializationUtils.PerFieldToJson<PlayerCollectionSaveInstance>(this);
        }
        
        public static PlayerCollectionSaveInstance FromJson(JToken data)
        {
            // Builds a new instance from JSON. Callers copy it into the live record instead of
            // swapping references.
            return JsonSerializationUtils.PerFieldFromJson<PlayerCollectionSaveInstance>(data);
        }

        /// <summary>
        /// Empties the existing collections in place rather than replacing them.
        /// </summary>
        public void Clear()
        {
            m_collectedItemIds.Clear();
            m_collectedSkillIds.Clear();
            m_viewedInCollectionItemIds.Clear();
            m_completedRunGoalCounts.Clear();
        }
    }
}
