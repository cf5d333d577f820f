/*
 * Read-only view of a roster entry: class id, actor guid, source actor guid and status.
 */
namespace Assets.Code.Campaign
{
    public interface IReadOnlyRosterEntry
    {
        string ActorClassId { get; }
        
        uint ActorGuid { get; }
        
        uint SourceActorGuid { get; }

        RosterStatusType GetRosterStatus();
    }
}
