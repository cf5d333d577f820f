/*
 * Defines the fixed set of roster statuses as a CustomEnum. Each status has a lowercase name and
 * six flags, which code such as RosterEntry reads to decide behaviour. For example, RosterEntry
 * keeps duration counters only for statuses with m_TrackDurationCounts. SelectionRosterStatusType
 * wraps a status in a serializable selection that defaults to IDLE.
 */
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;
using Assets.Code.Utils.Serialization;

namespace Assets.Code.Campaign
{
    public class RosterStatusType : CustomEnum<RosterStatusType>
    {
        [StaticInitializer]
        public static readonly RosterStatusType IDLE = new RosterStatusType( "IDLE".ToLowerInvariant(), true, false, false, false, false, false );
        public static readonly RosterStatusType PARTY = new RosterStatusType( "PARTY".ToLowerInvariant(), true, true, false, false, true, true );
        public static readonly RosterStatusType RESERVE = new RosterStatusType( "RESERVE".ToLowerInvariant(), true, false, false, false, false, true );
        /// <summary>
        /// DEAD is the only status listed with every flag false, including actor required.
        /// </summary>
        public static readonly RosterStatusType DEAD = new RosterStatusType( "DEAD".ToLowerInvariant(), false, false, false, false, false, false );
        public static readonly RosterStatusType LOAD = new RosterStatusType( "LOAD".ToLowerInvariant(), true, false, false, false, false, false );
        /// <summary>
        /// CAPTURED is the only status here that tracks duration counts.
        /// </summary>
        public static readonly RosterStatusType CAPTURED = new RosterStatusType( "CAPTURED".ToLowerInvariant(), true, true, true, false, true, false );
        public static readonly RosterStatusType HIRE = new RosterStatusType( "HIRE".ToLowerInvariant(), true, false, false, true, false, true );
        public static readonly RosterStatusType HIRE_REPLACED = new RosterStatusType( "HIRE_REPLACED".ToLowerInvariant(), true, true, false, true, false, true );

        public readonly bool m_IsActorRequired;
        public readonly bool m_IsAffinityValid;
        public readonly bool m_TrackDurationCounts;
        public readonly bool m_IsReplacement;
        public readonly bool m_IsPreloaded;
        public readonly bool m_IsInventoryTracked;
        
        /// <summary>
        /// The six booleans are positional with the same types, so swapping two arguments compiles
        /// silently. For example, PARTY reads as actor required, affinity valid, no duration
        /// tracking, not a replacement, preloaded and inventory tracked.
        /// </summary>
        RosterStatusType( string name, 
                            bool isActorRequired, 
                            bool isAffinityValid, 
                            bool trackDurationCounts, 
                            bool isReplacement, 
                            bool isPreloaded,
                            bool isInventoryTracked ) : base( name )
        {
            m_IsActorRequired = isActorRequired;
            m_IsAffinityValid = isAffinityValid;
            m_TrackDurationCounts = trackDurationCounts;
            m_IsReplacement = isReplacement;
            m_IsPreloaded = isPreloaded;
            m_IsInventoryTracked = isInventoryTracked;
        }
    }

    /// <summary>
    /// Serializable holder for a chosen status. The parameterless constructor selects IDLE.
    /// </summary>
    [System.Serializable]
    public class SelectionRosterStatusType : SelectionCustomEnum<RosterStatusType>
    {
        public SelectionRosterStatusType() : base( RosterStatusType.IDLE ) { }
        public SelectionRosterStatusType( RosterStatusType rosterStatusType ) : base( rosterStatusType ) { }

        /// <summary>
        /// Lets a RosterStatusType be assigned wherever a selection is expected; each conversion
        /// wraps it in a new selection instance.
        /// </summary>
        public static implicit operator SelectionRosterStatusType( RosterStatusType rosterStatusType ) { return new SelectionRosterStatusType( rosterStatusType ); }
    }
}
