/*
 * Signals, with no payload, that a purchase could not be afforded; Trigger dispatches a fresh
 * instance.
 */
using Assets.Code.Events;

namespace Assets.Code.Campaign.Events
{
    public class EventPurchaseInsufficientFunds : EventBase
    {
        EventPurchaseInsufficientFunds(){}

        public static void Trigger()
        {
            EventManager.TriggerEvent( new EventPurchaseInsufficientFunds() );
        }
    }
}
