/*
 * Ordered track of unlocks bought one after another, where owning an unlock means having spent
 * enough to cover it and every unlock before it. Unlock ids are read from the track's CSV and
 * resolved to definitions from the unlock library during construction. GetIsUnlocked sums the
 * costs of the prefix up to the requested id and tests that sum against the profile values spent
 * on this track. The index helpers apply that test along the list to find how far the player has
 * progressed.
 */
using System.Collections.Generic;
using Assets.Code.Cost;
using Assets.Code.Library;
using Assets.Code.Profile;
using Assets.Code.UI;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Unlock
{
    public class UnlockTrackDefinition : ILibraryElement<string>
    {
        public readonly string m_Id;

        private string m_ProgressGroupId;
        /// <summary>
        /// Order defines both the purchase sequence and the cost prefixes.
        /// </summary>
        private List<UnlockDefinition> m_Unlocks;

        public string ProgressGroupId => m_ProgressGroupId;
        public IReadOnlyList<UnlockDefinition> Unlocks => m_Unlocks;

        public UnlockTrackDefinition()
        {
            m_Unlocks = new List<UnlockDefinition>();
        }

        /// <summary>
        /// Chains to the parameterless constructor so that m_Unlocks exists before the parse
        /// callback adds to it; the callback handles only lines keyed unlocks and returns false for
        /// any other key.
        /// </summary>
        public UnlockTrackDefinition(string id, string csvText) : this()
        {
            m_Id = id;
            
            CsvUtils.ParseText(csvText, m_Id, this, true, (key, cells) =>
                {  
                    bool result = false;
                    if(key == UnlockParse.CSV_KEY_UNLOCKS)
                    {
                        result = UnlockParse.ParseCellsIntoUnlocks(cells, GetType(), id, m_Unlocks);
                    }
                    return result;
                }
            );
        }

        /// <summary>
        /// Nothing to resolve here, since the unlocks were resolved while parsing.
        /// </summary>
        public void Init() {}

        public bool IsKeyEqual(string key)
        {
            return m_Id == key;
        }

        public string GetKey()
        {
            return m_Id;
        }

        public bool Validate()
        {
            bool result = true;
            if(m_ProgressGroupId == null)
            {
                ValidationCheckUtils.LogValidationFail("UnlockTrack: " + m_Id + " is missing " + nameof(m_ProgressGroupId));
                result = false;
            }

            // Compares each pair once and logs each duplicated pair, so three copies of one id
            // give three failures.
            for(int idIndexA = 0, count = m_Unlocks.Count; idIndexA < count; idIndexA++)
            {
                UnlockDefinition unlockA = m_Unlocks[idIndexA];
                for(int idIndexB = idIndexA + 1; idIndexB < count; idIndexB++)
                {
                    UnlockDefinition unlockB = m_Unlocks[idIndexB];
                    if(unlockA.m_Id == unlockB.m_Id)
                    {
                        ValidationCheckUtils.LogValidationFail($"UnlockTrack: {m_Id} has duplicate unlock id {unlockB.m_Id}");
                        result = false;
                    }    
                }
            }

            return result;
        }

        public bool GetIsUnlocked(string unlockId, ProfileValues spentProfileValues)
        {
            // Stays false when spentProfileValues is null or when the id is not in this track.
            bool isUnlocked = false;

            if(TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.PROFILE_TEST_ALL_UNLOCKS))
            {
                isUnlocked = true;
            }
            else if(spentProfileValues != null)
            {
                // Costs are collected up to and including the requested id. With costs of 10, 20
                // and 30 gold and 35 gold spent, the second unlock needs 30 and is unlocked, while
                // the third needs 60 and is not.
                bool idInList = false;
                List<ICostDefinition> preaccumulatedCosts = new List<ICostDefinition>();
                foreach(UnlockDefinition unlockDefinition in m_Unlocks)
                {
                    preaccumulatedCosts.Add(unlockDefinition.CostDefinition);
                    if(unlockDefinition.m_Id == unlockId)
                    {
                        idInList = true;
                        break;
                    }
                }

                if(idInList)
                {
                    // Every CostSum returned must be affordable from the spent values for the
                    // unlock to count.
                    IReadOnlyList<CostSum> costSums = CostCalculation.GetCostSums(preaccumulatedCosts);
                    bool canAfford = true;
                    foreach(CostSum costSum in costSums)
                    {
                        canAfford &= CostCalculation.CanAffordCost(costSum, 1.0f, spentProfileValues);
                    }

                    if(canAfford)
                    {
                        isUnlocked = true;
                    }
                }
                else
                {
                    Debug.LogError("UnlockDefinition: GetIsUnlocked unlock id [" + unlockId + "] missing in unlock track [" + m_Id + "]");
                }
            }

            return isUnlocked;
        }

        /// <summary>
        /// With no id, or with an id not in the track, the costs of every unlock are summed;
        /// otherwise the sum stops after that id.
        /// </summary>
        public IReadOnlyList<CostSum> GetTotalCosts(string unlockId = null)
        {
            List<ICostDefinition> preaccumulatedCosts = new List<ICostDefinition>();
            foreach(UnlockDefinition unlockDefinition in m_Unlocks)
            {
                preaccumulatedCosts.Add(unlockDefinition.CostDefinition);
                if(unlockDefinition.m_Id == unlockId)
                {
                    break;
                }
            }
            return CostCalculation.GetCostSums(preaccumulatedCosts);
        }

        /// <summary>
        /// Returns the first cost sum of the given type across the whole track, or 0 when the track
        /// never charges that type.
        /// </summary>
        public float GetTotalCostValue(ProfileValueType profileValueType)
        {
            float value = 0;
            foreach(CostSum costSum in GetTotalCosts())
            {
                if(costSum.ProfileValueType == profileValueType)
                {
                    value = costSum.GetProfileValueValue(1.0f);
                    break;
                }
            }

            return value;
        }

        /// <summary>
        /// Returns the last index of the unbroken run of owned unlocks from the start: 1 with the
        /// 10, 20 and 30 costs and 35 spent, and -1 when even the first is locked.
        /// </summary>
        public int GetLastUnlockedIndex(ProfileValues spentProfileValues)
        {
            int result = -1;

            for(int index = 0, count = m_Unlocks.Count; index < count; index++)
            {
                UnlockDefinition unlockDefinition = m_Unlocks[index];
                if(!GetIsUnlocked(unlockDefinition.m_Id, spentProfileValues))
                {
                    break;
                }
                else
                {
                    result++;
                }
            }

            return result;
        }
        
        public int GetNextUnlockedIndex(ProfileValues spentProfileValues)
        {
            int result = -1;

            int lastUnlockedIndex = GetLastUnlockedIndex(spentProfileValues);
            // Gives -1 when every unlock is owned, and also for an empty track, where both values
            // are -1; otherwise the entry after the last owned one, 2 in the example above.
            if(lastUnlockedIndex < m_Unlocks.Count - 1)
            {
                result = lastUnlockedIndex + 1;
            }

            return result;
        }
    }
}
