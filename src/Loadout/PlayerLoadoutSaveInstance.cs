/*
 * Keeps actor loadouts and party loadouts in two lists that are serialized field by field to and
 * from JSON. Each new entry gets a GUID one above the highest in its list, so 0 is never assigned
 * and the lookups treat 0 as no loadout. Removal logs an error when the item is not in its list.
 * Change detection reads the actor loadouts' own flags.
 */
using Assets.Code.Actor;
using Assets.Code.Math;
using Assets.Code.Utils.Serialization;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Loadout
{
    public class PlayerLoadoutSaveInstance : IJsonSerializable
    {
        private List<ActorLoadout> m_ActorLoadouts;
        private List<PartyLoadout> m_PartyLoadouts;

        /// <summary>
        /// Both lists start empty; the manager uses this as the fallback when no save loads.
        /// </summary>
        public PlayerLoadoutSaveInstance()
        {
            m_ActorLoadouts = new List<ActorLoadout>();
            m_PartyLoadouts = new List<PartyLoadout>();
        }

        public JToken ToJson()
        {
            return JsonSerializationUtils.PerFieldToJson(this);
        }

        public static PlayerLoadoutSaveInstance FromJson(JToken data)
        {
            return JsonSerializationUtils.PerFieldFromJson<PlayerLoadoutSaveInstance>(data);
        }

        /// <summary>
        /// Returns true as soon as one actor loadout reports a change since the last save; an empty
        /// list gives false.
        /// </summary>
        public bool GetHasChangedSinceLastSave()
        {
            bool hasChangedSinceLastSave = false;

            if(!hasChangedSinceLastSave)
            {
                foreach (ActorLoadout actorLoadout in m_ActorLoadouts)
                {
                    if (actorLoadout.HasChangedSinceLastSave)
                    {
                        hasChangedSinceLastSave = true;
                        break;
                    }
                }
            }

            return hasChangedSinceLastSave;
        }

        /// <summary>
        /// Max-plus-one allocation: with GUIDs 1, 2 and 5 present the next is 6, and an empty list
        /// gives 1. After removing 5, the next would be 3.
        /// </summary>
        private uint GetNextActorLoadoutGuid()
        {
            uint lastActorLoadoutGuid = 0;
            foreach (ActorLoadout actorLoadout in m_ActorLoadouts)
            {
                lastActorLoadoutGuid = MathUtils.Max(lastActorLoadoutGuid, actorLoadout.m_ActorLoadoutGuid);
            }
            return lastActorLoadoutGuid + 1;
        }

        public uint AddActorLoadout(ActorInstance actorInstance, bool setIsCurrent, bool isHidden)
        {
            // The GUID is taken before the new loadout joins the list, so it cannot collide with
            // an existing entry.
            ActorLoadout actorLoadout = new ActorLoadout(GetNextActorLoadoutGuid(), isHidden);
            actorLoadout.SetLoadoutFromActor(actorInstance);
            // Optionally records the new GUID on the actor as its current loadout.
            if (setIsCurrent)
            {
                actorInstance.SetCurrentActorLoadoutGuid(actorLoadout.m_ActorLoadoutGuid);
            }
            m_ActorLoadouts.Add(actorLoadout);

            return actorLoadout.m_ActorLoadoutGuid;
        }

        public void RemoveActorLoadout(ActorLoadout actorLoadout)
        {
            // List.Remove matches through Equals, which is reference equality unless ActorLoadout
            // overrides it, and removes only the first match.
            if (!m_ActorLoadouts.Remove(actorLoadout))
            {
                Debug.LogError($"PlayerLoadout: Tried to remove Actor Loadout with guid: [{actorLoadout.m_ActorLoadoutGuid}] that does not exist");
            }
        }

        /// <summary>
        /// Filters by class ID; a hidden loadout is kept only when isHiddenValid is true, while
        /// visible ones pass either way. A hidden match with isHiddenValid false gives valid = true
        /// &amp; false = false. The result is a new list, so changes to it do not reach storage.
        /// </summary>
        public IReadOnlyList<ActorLoadout> GetActorLoadouts(string actorDataClassId, bool isHiddenValid)
        {
            var list = new List<ActorLoadout>();

            foreach (ActorLoadout actorLoadout in m_ActorLoadouts)
            {
                bool valid = true;
                if (actorLoadout.m_IsHidden)
                {
                    valid &= isHiddenValid;
                }

                valid &= actorLoadout.ActorDataClassId == actorDataClassId;

                if (valid)
                {
                    list.Add(actorLoadout);
                }
            }

            return list;
        }

        public ActorLoadout GetActorLoadout(uint actorLoadoutGuid)
        {
            ActorLoadout actorLoadout = null;
            // GUID 0 returns null without scanning; an unknown GUID also returns null.
            if(actorLoadoutGuid != 0)
            {
                foreach (ActorLoadout curActorLoadout in m_ActorLoadouts)
                {
                    if (curActorLoadout.m_ActorLoadoutGuid == actorLoadoutGuid)
                    {
                        actorLoadout = curActorLoadout;
                        break;
                    }
                }
            }

            return actorLoadout;
        }

        private uint GetNextPartyLoadoutGuid()
        {
            uint lastPartyLoadoutGuid = 0;
            foreach (PartyLoadout partyLoadout in m_PartyLoadouts)
            {
                lastPartyLoadoutGuid = MathUtils.Max(lastPartyLoadoutGuid, partyLoadout.m_PartyLoadoutGuid);
            }
            return lastPartyLoadoutGuid + 1;
        }

        public void AddPartyLoadout(IReadOnlyList<ActorInstance> partyActors)
        {
            PartyLoadout partyLoadout = new PartyLoadout(GetNextPartyLoadoutGuid());
            partyLoadout.SetLoadoutFromPartyActors(partyActors);
            m_PartyLoadouts.Add(partyLoadout);
        }

        public void RemovePartyLoadout(PartyLoadout partyLoadout)
        {
            if (!m_PartyLoadouts.Remove(partyLoadout))
            {
                Debug.LogError($"PlayerLoadout: Tried to remove Party Loadout with guid: [{partyLoadout.m_PartyLoadoutGuid}] that does not exist");
            }
        }

        /// <summary>
        /// Returns the stored list itself behind a read-only interface, so it reflects later adds
        /// and removes.
        /// </summary>
        public IReadOnlyList<PartyLoadout> GetPartyLoadouts()
        {
            return m_PartyLoadouts;
        }

        public PartyLoadout GetPartyLoadout(uint partyLoadoutGuid)
        {
            PartyLoadout partyLoadout = null;
            // As with actor loadouts, 0 and unknown GUIDs both return null.
            if (partyLoadoutGuid != 0)
            {
                foreach (PartyLoadout curPartyLoadout in m_PartyLoadouts)
                {
                    if (curPartyLoadout.m_PartyLoadoutGuid == partyLoadoutGuid)
                    {
                        partyLoadout = curPartyLoadout;
                        break;
                    }
                }
            }

            return partyLoadout;
        }
    }
}
