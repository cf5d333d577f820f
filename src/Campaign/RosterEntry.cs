/*
 * Tracks one roster actor by class id and guid, along with its current roster status, the guid of
 * a related source actor, and per-duration-type counters. SetRosterStatus is the only way status
 * and source change. It raises EventRosterEntryStatusChanged with both the old and new values,
 * then resets the counters according to the new status's m_TrackDurationCounts flag.
 * TryIncrementRosterStatusDurationType adds to those counters only while the new status keeps a
 * dictionary. The class exposes itself read-only through IReadOnlyRosterEntry and saves and loads
 * field by field through JsonSerializationUtils.
 */
using Assets.Code.Data;
using Assets.Code.Duration;
using Assets.Code.Locale;
using Assets.Code.Run;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using Assets.Code.Campaign.Events;

namespace Assets.Code.Campaign
{
    public class RosterEntry : IJsonSerializable, IReadOnlyRosterEntry
    {
        public readonly string m_ActorClassId;

        public readonly uint m_ActorGuid;
        /// <summary>
        /// Starts null after construction, so the first SetRosterStatus call with any status always
        /// counts as a change.
        /// </summary>
        RosterStatusType m_RosterStatus;
        /// <summary>
        /// Null while the current status does not track durations; this is how
        /// TryIncrementRosterStatusDurationType knows to skip counting.
        /// </summary>
        Dictionary<DurationType, int> m_RosterStatusDurationCounts;
        uint m_SourceActorGuid;

        /// <summary>
        /// Leaves every field at its default value; the public constructor chains to it and then
        /// fills in the identity and an empty counts dictionary.
        /// </summary>
        private RosterEntry() { }

        public RosterEntry( string actorClassId, uint actorGuid ) : this() 
        {
            m_ActorClassId = actorClassId;
            m_ActorGuid = actorGuid;
            m_RosterStatusDurationCounts = new Dictionary<DurationType, int>();
        }

        /// <summary>
        /// Does nothing when the status is unchanged, even if a different sourceActorGuid is
        /// passed. Otherwise it swaps in the new status and source, fires the change event, and
        /// then resets the counters.
        /// </summary>
        public void SetRosterStatus( RosterStatusType rosterStatus, uint sourceActorGuid = 0 )
        {
            if ( rosterStatus != m_RosterStatus )
            {
                //cache off values
                RosterStatusType oldCampaignActorState = m_RosterStatus;
                uint oldSourceActorGuid = m_SourceActorGuid;
                // This is the same dictionary instance that gets cleared a few lines below.
                // Because the event is raised before that reset, the dictionary still holds the
                // old counts at the moment of dispatch.
                IReadOnlyDictionary<DurationType, int> oldRosterStatusDurationCounts = m_RosterStatusDurationCounts;

                m_RosterStatus = rosterStatus;
                m_SourceActorGuid = sourceActorGuid;

                //trigger event
                EventRosterEntryStatusChanged.Trigger( m_ActorGuid, 
                                                            oldCampaignActorState, 
                                                            oldSourceActorGuid, 
                                                            oldRosterStatusDurationCounts, 
                                                            m_RosterStatus, 
                                                            m_SourceActorGuid);

                // Example: moving to CAPTURED, the only status here whose track flag is true,
                // clears or recreates the counters so they start from empty. Every other status
                // drops the dictionary to null.
                if ( m_RosterStatus.m_TrackDurationCounts )
                {
                    if ( m_RosterStatusDurationCounts != null )
                    {
                        m_RosterStatusDurationCounts.Clear();
                    }
                    else
                    {
                        m_RosterStatusDurationCounts = new Dictionary<DurationType, int>();
                    }
                }
                else
                {
                    m_RosterStatusDurationCounts = null;
                }
            }
        }

        public RosterStatusType GetRosterStatus()
        {
            return m_RosterStatus;
        }

        /// <summary>
        /// Silently ignored when the current status does not track durations. Otherwise it adds one
        /// to that duration type's count.
        /// </summary>
        public void TryIncrementRosterStatusDurationType( DurationType durationType )
        {
            if ( m_RosterStatusDurationCounts != null )
            {
                m_RosterStatusDurationCounts.Increment( durationType, 1 );
            }
        }

        public uint SourceActorGuid => m_SourceActorGuid;

        public IReadOnlyDictionary<DurationType, int> RosterStatusDurationCount => m_RosterStatusDurationCounts;
        public string ActorClassId => m_ActorClassId;
        public uint ActorGuid => m_ActorGuid;

        #region Json

        public JToken ToJson()
        {
            return JsonSerializationUtils.PerFieldToJson( this );
        }

        public static RosterEntry FromJson( JToken data )
        {
            return JsonSerializationUtils.PerFieldFromJson<RosterEntry>( data );
        }

        #endregion
    }
}
