/*
 * Announces that an affinity tick trigger was selected, passing the instance's performer guid to
 * the actor event base so the event is tied to that actor; it is raised only through Trigger.
 */
using Assets.Code.Actor.Events;
using Assets.Code.Events;

namespace Assets.Code.Affinity.Events
{

public class EventAffinityTickTriggerSelected : EventActorBase
{
    public readonly AffinityTickTriggerInstance m_AffinityTickTriggerInstance;
    
    private EventAffinityTickTriggerSelected(
        AffinityTickTriggerInstance affinityTickTriggerInstance) 
        : base(affinityTickTriggerInstance.m_PerformerActorGuid)
    {
        m_AffinityTickTriggerInstance = affinityTickTriggerInstance;
    }
    
    public static void Trigger(AffinityTickTriggerInstance affinityTickTriggerInstance)
    {
        EventManager.TriggerEvent(new EventAffinityTickTriggerSelected(
            affinityTickTriggerInstance));
    }
}

}
