/*
 * An event with no data. It can only be raised through Trigger, which passes a new instance to
 * EventManager.
 */
using Assets.Code.Doom;
using Assets.Code.Events;

namespace Assets.Code.Doom.Events
{
    public class EventDoomResetScreenClosed: EventBase
    {
        #region constructors

        private EventDoomResetScreenClosed()
        {
        }

        #endregion

        #region static functions

        //-- Management Functions
        public static void Trigger()
        {
            EventManager.TriggerEvent(new EventDoomResetScreenClosed());
        }

        #endregion
    }
}
