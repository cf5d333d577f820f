/*
 * Per-profile record of owned unlocks, serialised field by field to JSON. Plain unlocks are kept
 * as a list of ids. Unlocks that belong to a track are not stored at all: they are judged from the
 * profile values spent on that track, which are kept per track id. GetIsUnlocked therefore asks
 * the track library first, and falls back to the id list only for unlocks that are in no track.
 */
using System.Collections.Generic;
using Assets.Code.Library;
using Assets.Code.Profile;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using Newtonsoft.Json.Linq;

namespace Assets.Code.Unlock
{
    public class UnlockContainer : IJsonSerializable, IUnlockContainer
    {
        /// <summary>
        /// A list, not a set: adding the same id twice keeps two entries, and RemoveUnlock removes
        /// only the first.
        /// </summary>
        private List<string> m_Unlocks;
        private Dictionary<string, ProfileValues> m_UnlockTrackSpentProfileValues;

        public UnlockContainer()
        {
            m_Unlocks = new List<string>();
            m_UnlockTrackSpentProfileValues = new Dictionary<string, ProfileValues>();
        }

        public void AddUnlock(UnlockDefinition unlockDefinition)
        {
            if(unlockDefinition != null)
            {
                AddUnlock(unlockDefinition.m_Id);
            }
        }

        public void AddUnlock(string unlockId)
        {
            m_Unlocks.Add(unlockId);
        }

        public void RemoveUnlock(UnlockDefinition unlockDefinition)
        {
            if(unlockDefinition != null)
            {
                RemoveUnlock(unlockDefinition.m_Id);
            }
        }

        public void RemoveUnlock(string unlockId)
        {
            m_Unlocks.Remove(unlockId);
        }

        public bool GetIsUnlocked(string unlockId)
        {
            bool isUnlocked = true;
            UnlockTrackDefinition unlockTrackDefinition = LibraryUnlockTrack.LibraryUnlockTrackInstance.GetUnlockTrackDefinitionForUnlockId(unlockId);
            if(unlockTrackDefinition != null)
            {
                // A track with nothing spent yet has no entry; the null passed on then makes the
                // track report the unlock as locked, unless the all-unlocks test preference is on.
                ProfileValues spentProfileValues = m_UnlockTrackSpentProfileValues.TryGetValue(unlockTrackDefinition.m_Id);
                isUnlocked = unlockTrackDefinition.GetIsUnlocked(unlockId, spentProfileValues);
            }
            else
            {
                isUnlocked = m_Unlocks.Contains(unlockId);
            }

            return isUnlocked;
        }

        public IReadOnlyList<string> GetSpentUnlockTrackIds()
        {
            List<string> spentUnlockTrackIds = new List<string>();

            foreach(KeyValuePair<string, ProfileValues> keyValuePair in m_UnlockTrackSpentProfileValues)
            {
                // Entries created by GetProfileValuesForUnlockTrack but never spent on stay empty
                // and are skipped here.
                if(!keyValuePair.Value.GetIsEmpty())
                {
                    spentUnlockTrackIds.Add(keyValuePair.Key);
                }
            }

            return spentUnlockTrackIds;
        }

        public ProfileValues GetProfileValuesForUnlockTrack(string unlockTrackId)
        {
            // Creates and stores the entry on first request, so the caller gets the live object
            // and its changes persist in this container.
            ProfileValues spentProfileValues = m_UnlockTrackSpentProfileValues.TryGetValue(unlockTrackId);
            if(spentProfileValues == null)
            {
                spentProfileValues = new ProfileValues(unlockTrackId);
                m_UnlockTrackSpentProfileValues[unlockTrackId] = spentProfileValues;
            }
            return spentProfileValues;
        }

        public void Clear()
        {
            m_Unlocks.Clear();
            m_UnlockTrackSpentProfileValues.Clear();
        }

        public JToken ToJson()
        {
            return JsonSerializationUtils.PerFieldToJson(this);
        }

        public static UnlockContainer FromJson(JToken data)
        {
            return JsonSerializationUtils.PerFieldFromJson<UnlockContainer>(data);
        }

    }
}
