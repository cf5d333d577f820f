/*
 * Announces that an affinity relationship between the listed actors was canceled; ActOutManager
 * reacts by removing queued act outs that came from that relationship. It is raised only through
 * Trigger.
 */
using Assets.Code.Events;

namespace Assets.Code.Affinity.Events
{

public class EventAffinityRelationshipCanceled : EventBase
{
    public readonly System.Collections.Generic.IReadOnlyList<uint> m_ActorGuids;
    public readonly string m_AffinityRelationshipId;
    
    private EventAffinityRelationshipCanceled(
        System.Collections.Generic.IReadOnlyList<uint> actorGuids, 
        string affinityRelationshipId)
    {
        m_ActorGuids = actorGuids;
        m_AffinityRelationshipId = affinityRelationshipId;
    }
    
    public static void Trigger(System.Collections.Generic.IReadOnlyList<uint> actorGuids, 
        string affinityRelationshipId)
    {
        EventManager.TriggerEvent(new EventAffinityRelationshipCanceled(
            actorGuids, affinityRelationshipId));
    }
}

}
