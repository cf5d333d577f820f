/*
 * An event carrying a reset count. The private constructor means it can only be raised through
 * Trigger, which creates it and passes it to EventManager.
 */
using Assets.Code.Events;

namespace Assets.Code.Doom.Events
{
    public class EventDoomReset: EventBase
    {
        #region constructors

        private EventDoomReset(int resetCount)
        {
            m_ResetCount = resetCount;
        }

        #endregion

        #region static functions

        //-- Management Functions
        public static void Trigger(int resetCount)
        {
            EventManager.TriggerEvent(new EventDoomReset(resetCount));
        }

        #endregion

        #region fields

        public readonly int m_ResetCount;

        #endregion
    }
}
