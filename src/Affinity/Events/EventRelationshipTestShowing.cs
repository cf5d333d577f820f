/*
 * Reports a stage of showing a relationship test for one affinity connection, from Opening through
 * Reveal and Closing to Closed. Unlike the other events here its constructor is public, so it can
 * be built without Trigger.
 */
using Assets.Code.Events;

namespace Assets.Code.Affinity.Events
{

public class EventRelationshipTestShowing : EventBase
{
    public enum State
    {
        Opening,
        Reveal,
        Closing,
        Closed
    }
    
    public readonly AffinityConnection affinityConnection;
    public readonly State currentState;
    
    public EventRelationshipTestShowing(AffinityConnection affinityConnection,
        State currentState)
    {
        this.affinityConnection = affinityConnection;
        this.currentState = currentState;
    }

    public static void Trigger(AffinityConnection affinityConnection, State currentState)
    {
        EventManager.TriggerEvent(new EventRelationshipTestShowing(affinityConnection,
            currentState));
    }
}
}
