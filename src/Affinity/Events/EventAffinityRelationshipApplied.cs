/*
 * Announces that an affinity relationship was applied to a set of actors, carrying their guids,
 * the relationship id and whether it happened during a load; because the constructor is private,
 * Trigger is the only way to raise it.
 */
using Assets.Code.Events;

namespace Assets.Code.Affinity.Events
{

public class EventAffinityRelationshipApplied : EventBase
{
    public readonly System.Collections.Generic.IReadOnlyList<uint> m_ActorGuids;
    public readonly string m_AffinityRelationshipId;
    public readonly bool m_IsLoad;
    
    private EventAffinityRelationshipApplied(System.Collections.Generic.IReadOnlyList<uint> actorGuids, 
        string affinityRelationshipId, bool isLoad)
    {
        m_ActorGuids = actorGuids;
        m_AffinityRelationshipId = affinityRelationshipId;
        m_IsLoad = isLoad;
    }
    
    public static void Trigger(System.Collections.Generic.IReadOnlyList<uint> actorGuids, 
        string affinityRelationshipId, bool isLoad)
    {
        EventManager.TriggerEvent(new EventAffinityRelationshipApplied(
            actorGuids, affinityRelationshipId, isLoad));
    }
}

}
