/*
 * Announces that an affinity tick trigger instance was applied; the event only carries the
 * instance and is raised through Trigger, since the constructor is private.
 */
using Assets.Code.Events;

namespace Assets.Code.Affinity.Events
{

public class EventAffinityTickTriggerApplied : EventBase
{
    public readonly AffinityTickTriggerInstance m_AffinityTickTriggerInstance;
    
    private EventAffinityTickTriggerApplied(
        AffinityTickTriggerInstance affinityTickTriggerInstance)
    {
        m_AffinityTickTriggerInstance = affinityTickTriggerInstance;
    }
    
    public static void Trigger(AffinityTickTriggerInstance affinityTickTriggerInstance)
    {
        EventManager.TriggerEvent(new EventAffinityTickTriggerApplied(
            affinityTickTriggerInstance));
    }
}

}
