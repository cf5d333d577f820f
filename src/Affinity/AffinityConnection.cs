/*
 * Links a list of actor guids by a signed leaning score and tracks the relationship state between
 * them. A relationship moves from calculated, to pending, to current, and SetPreviousRelationship
 * can snapshot the current one before it is replaced. Leaning changes go through ChangeLeaning,
 * which clamps the score to the limits in AffinityRules and raises an event with the change that
 * was actually applied. The connection is written to and read from JSON field by field, except for
 * the pending relationship and the cached log string, which are marked DontSerializeToJson.
 */
using System.Collections.Generic;
using Assets.Code.Actor;
using Assets.Code.Affinity.Events;
using Assets.Code.Campaign;
using Assets.Code.CommonLogic;
using Assets.Code.Library;
using Assets.Code.Rules;
using Assets.Code.Source;
using Assets.Code.Utils;
using Newtonsoft.Json.Linq;
using Assets.Code.Utils.Serialization;
using UnityEngine;

namespace Assets.Code.Affinity
{
    public class AffinityConnection : IJsonSerializable
    {
        /// <summary>
        /// Signed score. ChangeLeaning keeps it within the AffinityRules limits, but the
        /// constructors store the given value without clamping.
        /// </summary>
        private int m_Leaning;

        /// <summary>
        /// The caller's list is kept by reference, so later changes the caller makes to it show up
        /// here.
        /// </summary>
        private List<uint> m_ActorGuids;

        // The relationship state for this connection, as calculated by CampaignBhv
        private AffinityRelationshipDefinition m_CalculatedRelationship = null;

        // When a new relationship is calculated, it doesn't take affect until the NEXT battle starts. At that time,
        // the user will be shown the "New Relationship" scene detailing the relationship change.

        // This value will be non-null once a relationship change has been determined for the next battle. At the start
        // of the next battle, be sure to call ApplyPendingRelationship, which will swap m_PendingRelationship with
        // m_CurrentRelationship. m_PendingRelationship will be cleared, and m_CurrentRelationship will have the new
        // value.  Call GetHasPendingRelationship to determine if we should show the new relationship screen.
        [DontSerializeToJson]
        private AffinityRelationshipDefinition m_PendingRelationship = null;

        // Current relationship for this connection
        private AffinityRelationshipDefinition m_CurrentRelationship = null;

        // Previous relationship for this connection. This is set based on the m_CurrentRelationship value
        // as it's cleared going into the next battle, to handle visuals, etc.
        private AffinityRelationshipDefinition m_PreviousRelationship = null;

        /// <summary>
        /// Cache of comma-joined actor data ids, filled by GetActorLogString.
        /// </summary>
        [DontSerializeToJson]
        private string m_ActorLogString = null;

        public AffinityConnection(List<uint> actorGuids, int leaning)
        {
            m_ActorGuids = actorGuids;
            m_Leaning = leaning;
        }

        /// <summary>
        /// Used only by FromJson, to rebuild a connection from JSON data in the form ToJson writes.
        /// </summary>
        private AffinityConnection(JToken data)
        {
            JsonSerializationUtils.PerFieldApplyTo(this, data);
        }

        public void Destroy()
        {
            // Only the current relationship's id is reported, or null when there is none; a
            // pending relationship is not included.
            EventAffinityConnectionDestroyed.Trigger(m_ActorGuids, m_CurrentRelationship != null ? m_CurrentRelationship.m_Id : null);
        }

        public JToken ToJson()
        {
            return JsonSerializationUtils.PerFieldToJson(this);
        }

        public static AffinityConnection FromJson(JToken data)
        {
            return new AffinityConnection(data);
        }

        /// <summary>
        /// Returns the first guid that differs from the one given. For guids {5, 9} and input 5 it
        /// returns 9. It returns 0 if every guid matches or the list is empty, and with more than
        /// two actors only the first other guid is returned.
        /// </summary>
        public uint GetAdjacentActorGuid(uint otherActorGuid)
        {
            foreach (uint actorGuid in m_ActorGuids)
            {
                if (actorGuid != otherActorGuid)
                {
                    return actorGuid;
                }
            }

            return 0;
        }

        public IReadOnlyList<uint> ActorGuids { get { return m_ActorGuids; } }

        public bool IsActive
        {
            get
            {
                // A connection counts as inactive whenever no CampaignBhv instance exists.
                return SingletonMonoBehaviour<CampaignBhv>.Instance != null && SingletonMonoBehaviour<CampaignBhv>.Instance.Roster.GetIsAllActorsInParty(m_ActorGuids);
            }
        }

        public bool GetHasCalculatedRelationship()
        {
            return m_CalculatedRelationship != null;
        }

        public void SetCalculatedRelationship(AffinityRelationshipDefinition relationship)
        {
            m_CalculatedRelationship = relationship;
        }

        /// <summary>
        /// If nothing has been calculated, this overwrites any existing pending relationship with
        /// null.
        /// </summary>
        public void SetCalculatedRelationshipToPending()
        {
            m_PendingRelationship = m_CalculatedRelationship;
            m_CalculatedRelationship = null;
        }

        public AffinityRelationshipDefinition GetPendingRelationship()
        {
            return m_PendingRelationship;
        }

        //Called when you want to cancel a pending Status
        private void ResetPendingRelationship()
        {
            m_PendingRelationship = null;
        }

        /// <summary>
        /// The old current relationship is overwritten here and not kept; call
        /// SetPreviousRelationship first to keep it. Nothing happens while there is no pending
        /// relationship.
        /// </summary>
        public void ApplyPendingRelationship()
        {
            if (m_PendingRelationship != null)
            {
                m_CurrentRelationship = m_PendingRelationship;
                ResetPendingRelationship();

                if (m_CurrentRelationship != null)
                {
                    EventAffinityRelationshipApplied.Trigger(m_ActorGuids, m_CurrentRelationship.m_Id, false);
                }
            }
        }

        /// <summary>
        /// A pending relationship takes priority over the current one.
        /// </summary>
        public AffinityRelationshipDefinition GetPendingOrCurrentRelationship()
        {
            if (GetPendingRelationship() != null)
                return GetPendingRelationship();
            return m_CurrentRelationship;
        }

        public bool GetHasRelationship()
        {
            return GetHasPendingRelationship() || GetHasCurrentRelationship();
        }

        public bool GetHasPendingRelationship()
        {
            return GetPendingRelationship() != null;
        }

        public bool GetHasCurrentRelationship()
        {
            return GetCurrentRelationship() != null;
        }

        public AffinityRelationshipDefinition GetCurrentRelationship()
        {
            return m_CurrentRelationship;
        }

        /// <summary>
        /// The pending relationship is dropped without an event; only clearing a current
        /// relationship raises the cancel event.
        /// </summary>
        public void ResetCurrentRelationship()
        {
            // Also clear pending relationship(i.e. "frinds" if it is BEFORE we enter battle)
            m_PendingRelationship = null;

            // Clear current relationship
            if (m_CurrentRelationship != null)
            {
                EventAffinityRelationshipCanceled.Trigger(m_ActorGuids, m_CurrentRelationship.m_Id);
                m_CurrentRelationship = null;
            }
        }

        public AffinityRelationshipDefinition GetPreviousRelationship()
        {
            return m_PreviousRelationship;
        }

        /// <summary>
        /// Copies whatever is current at the time of the call, so calling it after
        /// ApplyPendingRelationship records the new relationship instead of the old one.
        /// </summary>
        public void SetPreviousRelationship()
        {
            m_PreviousRelationship = m_CurrentRelationship;
        }

        public bool GetHasPreviousRelationship()
        {
            return GetPreviousRelationship() != null;
        }

        public int GetLeaning()
        {
            return m_Leaning;
        }

        public bool GetCanChangeLeaning(bool isPositive)
        {
            bool result = false;

            if (isPositive)
            {
                result = !GetIsAtMaxLeaning();
            }
            else
            {
                result = !GetIsAtMinLeaning();
            }

            return result;
        }

        /// <summary>
        /// The sign of the change picks which limit is checked, so a change of 0 is checked against
        /// the minimum. With limits of -100 and 100 and a leaning of 95, a change of +10 gives 105,
        /// which is clamped to 100. The event then reports a change of 5 and an old leaning of 95.
        /// At 100, another +10 is refused outright. No event is raised when the clamped change is
        /// 0.
        /// </summary>
        public void ChangeLeaning(int leaningChange, uint? sourceActorGuid, SourceType sourceType)
        {
            if (GetCanChangeLeaning(leaningChange > 0))
            {
                int oldLeaning = m_Leaning;

                m_Leaning += leaningChange;
                m_Leaning = Mathf.Clamp(m_Leaning, GetLeaningMin(), GetLeaningMax());

                // Calculate an actual leaning that was changed(clampped)
                int finalLeaningChange = m_Leaning - oldLeaning;

                string tooltip = null;

                if ((finalLeaningChange) != 0)
                {
                    EventAffinityConnectionLeaningChange.Trigger(this, finalLeaningChange, oldLeaning, tooltip, sourceActorGuid, sourceType);
                }
            }
        }

        //This checkin Inclusive
        public bool GetLeaningIsInLimits(int minLeaning, int maxLeaning)
        {
             return (m_Leaning >= minLeaning && m_Leaning <= maxLeaning);
        }

        /// <summary>
        /// Returns magnitude only, from 0 to 1 on either side of zero. Dividing by a negative
        /// minimum makes negative leanings positive: -25 with a minimum of -50 gives 0.5. A leaning
        /// of 0 gives 0.
        /// </summary>
        public float GetLeaningPercent()
        {
            float leaningPercent = 0;
            if (m_Leaning > 0)
            {
                leaningPercent = (float)m_Leaning / (float)GetLeaningMax();
            }
            else if (m_Leaning < 0)
            {
                leaningPercent = (float)m_Leaning / (float)GetLeaningMin();
            }

            return leaningPercent;
        }

        /// <summary>
        /// Exact equality, which ChangeLeaning's clamping reaches at the limit.
        /// </summary>
        public bool GetIsAtMinLeaning()
        {
            return (m_Leaning == GetLeaningMin());
        }

        public bool GetIsAtMaxLeaning()
        {
            return (m_Leaning == GetLeaningMax());
        }

        /// <summary>
        /// The limits are read from the rules on every call and are not cached here.
        /// </summary>
        public int GetLeaningMin()
        {
            return RulesManager.GetRules<AffinityRules>().m_LeaningMin;
        }

        public int GetLeaningMax()
        {
            return RulesManager.GetRules<AffinityRules>().m_LeaningMax;
        }

        /// <summary>
        /// Scans library elements in index order and returns the first one whose inclusive range
        /// contains the leaning. Where ranges overlap, the lower index wins. It returns null when
        /// no range matches or the library is empty.
        /// </summary>
        public AffinityLeaningLevelDefinition GetAffinityLeaningLevel()
        {
            AffinityLeaningLevelDefinition leaningLevel = null;

            int numElements = SingletonMonoBehaviour<Library<string, AffinityLeaningLevelDefinition>>.Instance.GetNumberOfLibraryElements();
            for (int scriptableObjectIndex = 0; scriptableObjectIndex < numElements; scriptableObjectIndex++)
            {
                AffinityLeaningLevelDefinition definition = SingletonMonoBehaviour<Library<string, AffinityLeaningLevelDefinition>>.Instance.GetLibraryElementAtIndex(scriptableObjectIndex);
                if (definition != null && m_Leaning >= definition.m_LeaningMin && m_Leaning <= definition.m_LeaningMax)
                {
                    leaningLevel = definition;
                    break;
                }
            }

            return leaningLevel;
        }

        /// <summary>
        /// Built on first use and then reused, so actors added or loaded later do not change it.
        /// Guids with no actor in the library are skipped. If none are found, the value stays empty
        /// and is rebuilt on the next call. Two found actors give their two data ids joined by a
        /// comma.
        /// </summary>
        public string GetActorLogString()
        {
            if (StringUtils.IsNullOrEmpty(m_ActorLogString))
            {
                // No cached data, build the value
                foreach (uint actorGuid in m_ActorGuids)
                {
                    ActorInstance actorInstance = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(actorGuid);
                    if (actorInstance != null)
                    {
                        if (!StringUtils.IsNullOrEmpty(m_ActorLogString))
                        {
                            // Add a seperator if we already have data from a previous loop
                            m_ActorLogString += ",";
                        }

                        m_ActorLogString += actorInstance.ActorDataId;
                    }
                }
            }

            return m_ActorLogString;
        }
    }
}
