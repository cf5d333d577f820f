/*
 * Stores a reusable actor setup (class id, optional path id, base equipped combat skill ids and a
 * name) that can be captured from an ActorInstance and later applied back to one.
 * SetLoadoutFromActor copies the actor's state in and marks the loadout changed.
 * SetActorFromLoadout pushes the path (when allowed) and the skills back, then records this
 * loadout's guid on the actor. ToJson clears the changed flag before per-field serialization, so
 * HasChangedSinceLastSave reports only edits made after the most recent ToJson call.
 */
using UnityEngine;
using System.Collections.Generic;
using Assets.Code.Actor;
using Assets.Code.Campaign;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;

namespace Assets.Code.Loadout
{
    public class ActorLoadout : IJsonSerializable
    {
        /// <summary>
        /// Guid value 0 marks "no loadout"; the parameterless constructor leaves m_ActorLoadoutGuid
        /// at this value.
        /// </summary>
        public const uint INVALID_ACTOR_LOADOUT_GUID = 0u;
        // Resource Information
        public readonly uint m_ActorLoadoutGuid;
        public readonly bool m_IsHidden;
                        
        // Actor Information
        // m_ActorDataClassId contains cached Actor class id so we can show in UI
        // without loading the ActorLoadout from disk
        private string m_ActorDataClassId;
        /// <summary>
        /// Null when the captured actor had no path; SetActorFromLoadout then leaves the target
        /// actor's path unchanged.
        /// </summary>
        private string m_ActorDataPathId;
        private List<string> m_BaseEquippedCombatSkillIds;

        // Other data
        private string m_Name;

        /// <summary>
        /// Kept out of the JSON output, so it is never read back by FromJson.
        /// </summary>
        [DontSerializeToJson]
        private bool m_HasChangedSinceLastSave;

        public ActorLoadout()
        {
            // Always allocated here, and the guid constructor chains to this one, so the skill
            // list is never null after construction.
            m_BaseEquippedCombatSkillIds = new List<string>();
        }

        public ActorLoadout(uint actorLoadoutGuid, bool isHidden) : this()
        {
            m_ActorLoadoutGuid = actorLoadoutGuid;
            m_IsHidden = isHidden;
        }
        
        public Newtonsoft.Json.Linq.JToken ToJson()
        {
            // Cleared before serializing because the JSON produced here is the state the flag is
            // measured against.
            m_HasChangedSinceLastSave = false;
            return JsonSerializationUtils.PerFieldToJson(this);
        }

        public static ActorLoadout FromJson(Newtonsoft.Json.Linq.JToken data)
        {
            return JsonSerializationUtils.PerFieldFromJson<ActorLoadout>(data);
        }

        public void SetLoadoutFromActor(ActorInstance actorInstance)
        {
            m_ActorDataClassId = actorInstance.ActorDataClass.Id;
            
            // A missing path is stored as null rather than keeping a stale id from an earlier
            // capture.
            if (actorInstance.ActorDataPath != null)
            {
                m_ActorDataPathId = actorInstance.ActorDataPath.Id;
            }
            else
            {
                m_ActorDataPathId = null;
            }

            // Cleared before AddRange so a second capture replaces the skill list instead of
            // appending to it.
            m_BaseEquippedCombatSkillIds.Clear();
            m_BaseEquippedCombatSkillIds.AddRange(actorInstance.GetBaseEquippedCombatSkillIds());

            m_HasChangedSinceLastSave = true;
        }

        
        // Call to apply the loadout to a given instance
        public void SetActorFromLoadout(ActorInstance actorInstance, bool canChangePath)
        {
            // The path is applied only when the caller allows it and one was captured; an id
            // missing from the library only logs an error, and the skills below are still applied.
            if (canChangePath && m_ActorDataPathId != null)
            {
                ActorDataPath actorPath = SingletonMonoBehaviour<Library.Library<string, ActorDataPath>>.Instance.GetLibraryElement(m_ActorDataPathId);
                if (actorPath != null)
                {
                    actorInstance.SetActorPath(actorPath, false);
                }
                else
                {
                    Debug.LogError(string.Format("ActorLoadout: with guid:[{0}] has invalid m_ActorDataPathId:[{1}]", m_ActorLoadoutGuid, m_ActorDataPathId));
                }
            }
            // Unequipping first leaves exactly the loadout's base skills equipped rather than a
            // mix with the actor's previous ones.
            actorInstance.UnequipAllPossibleCombatSkills();
            actorInstance.SetBaseCombatSkillIdsEquipped(m_BaseEquippedCombatSkillIds);
            // Store active loadout Guid on Actor, any data change 
            // will need to pull from resource again
            actorInstance.SetCurrentActorLoadoutGuid(m_ActorLoadoutGuid);
         }
        

        #region Getters/Setters

        public string ActorDataClassId
        {
            get
            {
                return m_ActorDataClassId;
            }
        }

        public string Name
        {
            get
            {
                return m_Name;
            }
        }

        public bool HasChangedSinceLastSave
        {
            get
            {
                return m_HasChangedSinceLastSave;
            }
        }

        public void SetName(string name)
        {
            // Only a different name marks the loadout changed; setting the same name again leaves
            // the flag as it was.
            if (name != m_Name)
            {
                m_Name = name;
                m_HasChangedSinceLastSave = true;
            }
        }

        #endregion
    }
}
