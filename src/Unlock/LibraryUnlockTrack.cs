/*
 * Loads unlock track definitions from text resources, records their distinct progress group ids in
 * load order, and finds which track holds a given unlock id. Tracks resolve their unlocks through
 * the unlock library while they parse, so that library must be initialised first.
 */
using System.Collections.Generic;
using Assets.Code.Library;
using Assets.Code.Resource;
using UnityEngine;

namespace Assets.Code.Unlock
{
    public class LibraryUnlockTrack : Library<string, UnlockTrackDefinition>
    {
        public ResourceDatabaseText m_ResourceDatabase;
        private List<string> m_AllProgressGroupIds;
        public IReadOnlyList<string> AllProgressGroupIds => m_AllProgressGroupIds;

        protected override void InitInternal()
        {
            m_AllProgressGroupIds = new List<string>();
            for(int index = 0, count = m_ResourceDatabase.GetNumberOfResources(); index < count; index++)
            {
                ResourceText resourceText = m_ResourceDatabase.GetResourceAtIndex(index);
                UnlockTrackDefinition unlockTrackDefinition = new UnlockTrackDefinition(resourceText.m_Name, resourceText.m_Data);
                unlockTrackDefinition.Init();
                AddLibraryElement(unlockTrackDefinition);
                if(!m_AllProgressGroupIds.Contains(unlockTrackDefinition.ProgressGroupId))
                {
                    m_AllProgressGroupIds.Add(unlockTrackDefinition.ProgressGroupId);
                }
            }
        }

        public override IResourceDatabase GetResourceDatabase()
        {
            return m_ResourceDatabase;
        }

        public static LibraryUnlockTrack LibraryUnlockTrackInstance => LibraryUnlockTrack.s_instance as LibraryUnlockTrack;

        /// <summary>
        /// Matches the hash of the id string against each unlock's Id, which UnlockDefinition sets
        /// from the hash of its own id; returns null when no track contains it.
        /// </summary>
        public UnlockTrackDefinition GetUnlockTrackDefinitionForUnlockId(string unlockId)
        {
            int unlockIdHash = unlockId.GetHashCode();
            UnlockTrackDefinition result = null;
            
            IReadOnlyList<UnlockTrackDefinition> unlockTrackDefinitions = GetLibraryElements();
            for(int unlockTrackIndex = 0; unlockTrackIndex < unlockTrackDefinitions.Count; unlockTrackIndex++)
            {
                UnlockTrackDefinition unlockTrackDefinition = unlockTrackDefinitions[unlockTrackIndex];
                IReadOnlyList<UnlockDefinition> unlockDefinitions = unlockTrackDefinition.Unlocks;
                for(int unlockIndex = 0; unlockIndex < unlockDefinitions.Count; unlockIndex++)
                {
                    if(unlockDefinitions[unlockIndex].Id == unlockIdHash)
                    {
                        result = unlockTrackDefinition;
                        // This break only leaves the inner loop, so the scan goes on, and if
                        // several tracks contain the id the last one in library order is returned.
                        break;
                    }
                }
            }
            return result;
        }
    }
}
