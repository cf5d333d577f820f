/*
 * Saves a party as an ordered list of entries, each pairing an actor class id with the guid of an
 * actor loadout created for that actor, and resolves those entries back to roster actors.
 * SetLoadoutFromPartyActors asks each party actor to create a new actor loadout and records the
 * returned guid. GetPartyActorGuidsFromLoadout looks up each class id in the campaign roster and
 * handles only idle entries: it fetches the ActorInstance from the library, switches it to the
 * stored loadout and collects its guid. As in ActorLoadout, ToJson clears the changed flag and
 * SetName sets it.
 */
using System.Collections.Generic;
using Assets.Code.Actor;
using Assets.Code.Campaign;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using Library = Assets.Code.Library;

namespace Assets.Code.Loadout
{
    public class PartyLoadout : IJsonSerializable
    {
        /// <summary>
        /// Guid value 0 marks "no party loadout"; the parameterless constructor leaves
        /// m_PartyLoadoutGuid at this value.
        /// </summary>
        public const uint INVALID_PARTY_LOADOUT_GUID = 0u;

        public readonly uint m_PartyLoadoutGuid;
        
        /// <summary>
        /// Kept in the order of the actors passed to SetLoadoutFromPartyActors, and read back in
        /// that order.
        /// </summary>
        private List<ActorEntry> m_ActorEntries;

        private string m_Name;

        [DontSerializeToJson]
        private bool m_HasChangedSinceLastSave;

        // Primarily to get around the fact that subclasses don't get
        // default constructors within library element creation
        public PartyLoadout()
        {
            m_ActorEntries = new List<ActorEntry>();
        }

        public PartyLoadout(uint partyLoadoutGuid) : this()
        {
            m_PartyLoadoutGuid = partyLoadoutGuid;
        }

        #region Serialization

        public Newtonsoft.Json.Linq.JToken ToJson()
        {
            m_HasChangedSinceLastSave = false;
            return JsonSerializationUtils.PerFieldToJson(this);
        }

        public static PartyLoadout FromJson(Newtonsoft.Json.Linq.JToken data)
        {
            return JsonSerializationUtils.PerFieldFromJson<PartyLoadout>(data);
        }
        #endregion

        // Save current Actors to the loadout, 
        // Actors will need to have had Loadouts saved (in the proper state) 
        // and be IDLE to be tracked within the roster to be used as party actors
        public void SetLoadoutFromPartyActors(IReadOnlyList<ActorInstance> partyActors)
        {
            // Cleared first so each save replaces the previous party rather than extending it.
            m_ActorEntries.Clear();
            foreach (ActorInstance instance in partyActors)
            {
                // Each actor returns the guid of the loadout it just created, and that guid is
                // paired with the actor's data id.
                uint actorLoadoutGuid = instance.CreateNewActorLoadout(true);
                ActorEntry newEntry = new ActorEntry(instance.ActorDataId, actorLoadoutGuid);
                m_ActorEntries.Add(newEntry);
            }
            m_HasChangedSinceLastSave = true;
        }
        
        /// <summary>
        /// The result can be shorter than the entry list, because entries whose class has no roster
        /// entry or is not IDLE are logged and skipped; it is empty when none qualify. Each
        /// resolved actor also has its current loadout switched as a side effect.
        /// </summary>
        public List<uint> GetPartyActorGuidsFromLoadout()
        {
            List<uint> actorInstanceGuids = new List<uint>();
            foreach (ActorEntry entry in m_ActorEntries)
            {
                IReadOnlyRosterEntry rosterEntry = CampaignBhv.Instance.Roster.GetReadOnlyRosterEntryByActorClassId(entry.m_ActorDataClassId);
                // Lookup is by class id only, so two entries sharing a class id resolve to the
                // same roster entry.
                if (rosterEntry != null && rosterEntry.GetRosterStatus() == RosterStatusType.IDLE)
                {
                    ActorInstance rosterInstance = SingletonMonoBehaviour<Library.Library<uint, ActorInstance>>.Instance.GetLibraryElement(rosterEntry.ActorGuid);
                   // Switches the roster actor to the actor loadout saved for this entry before
                   // its guid is collected.
                   rosterInstance.SetCurrentActorLoadout(entry.m_ActorLoadoutActorEntryGuid, true);
                    actorInstanceGuids.Add(rosterInstance.ActorGuid);
                }
                else
                {
                    UnityEngine.Debug.LogError(string.Format("PartyLoadout: [{0}] has invalid actor entry with class: [{1}]", m_PartyLoadoutGuid, entry.m_ActorDataClassId));
                }
            }
            return actorInstanceGuids;
        }
        
        #region Getters/Setters
        public bool HasChangedSinceLastSave
        {
            get
            {
                return m_HasChangedSinceLastSave;
            }
        }

        public string Name
        {
            get
            {
                return m_Name;
            }
        }

        public void SetName(string name)
        {
            // Only a different name marks the party loadout changed.
            if (name != m_Name)
            {
                m_Name = name;
                m_HasChangedSinceLastSave = true;
            }
        }
        #endregion

        #region Party Actor Entry
        // This is the data entry saved for each character within the
        // party actor loadout (currently just sets loadout state)
        public class ActorEntry
        {
            /// <summary>
            /// Key used to find the actor in the roster; the actor's own guid is not stored.
            /// </summary>
            public readonly string m_ActorDataClassId;
            public readonly uint m_ActorLoadoutActorEntryGuid;

            public ActorEntry() { }

            public ActorEntry(string actorDataClassId, uint actorLoadActorEntryGuid)
            {
                m_ActorDataClassId = actorDataClassId;
                m_ActorLoadoutActorEntryGuid = actorLoadActorEntryGuid;
            }
        }
        #endregion
    }
}
