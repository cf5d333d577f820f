/*
 * Three generic dispatchers, for two, three and four arguments, each keep an ordered list of
 * callbacks and call them in turn with the arguments passed to DispatchEvent. Listeners run in the
 * order they were added. Adding the same delegate twice makes it run twice, and RemoveListener
 * takes out one matching entry. Dispatch walks a snapshot of the list, so listeners added or
 * removed from inside a callback only take effect on the next dispatch.
 */
using System;
using System.Collections.Generic;

namespace Assets.Code.Utils
{
    public class EventDispatcher<Arg1T, Arg2T>
    {
        public void AddListener(Action<Arg1T, Arg2T> callback)
        {
            listeners_.Add(callback);
        }

        public void RemoveListener(Action<Arg1T, Arg2T> callback)
        {
            listeners_.Remove(callback);
        }

        public void DispatchEvent(Arg1T arg, Arg2T arg2)
        {
            // Dont use listeners_ as the enumaration source, because the source collection could change.
            foreach (Action<Arg1T, Arg2T> listener in new List<Action<Arg1T, Arg2T>>(listeners_))
            {
                // A listener removed by an earlier callback during this dispatch is still called,
                // because it is still in the snapshot. An exception thrown by a listener ends the
                // loop, so later listeners are skipped for this event.
                listener(arg, arg2);
            }
        }

        /// <summary>
        /// Duplicates are allowed here. Removing a delegate that was never added does nothing,
        /// because List.Remove just returns false.
        /// </summary>
        List<Action<Arg1T, Arg2T>> listeners_ = new List<Action<Arg1T, Arg2T>>();
    }

    public class EventDispatcher<Arg1T, Arg2T, Arg3T>
    {
        public void AddListener(Action<Arg1T, Arg2T, Arg3T> callback)
        {
            listeners_.Add(callback);
        }

        public void RemoveListener(Action<Arg1T, Arg2T, Arg3T> callback)
        {
            listeners_.Remove(callback);
        }

        public void DispatchEvent(Arg1T arg, Arg2T arg2, Arg3T arg3)
        {
            // Dont use listeners_ as the enumaration source, because the source collection could change.
            foreach (Action<Arg1T, Arg2T, Arg3T> listener in new List<Action<Arg1T, Arg2T, Arg3T>>(listeners_))
            {
                listener(arg, arg2, arg3);
            }
        }

        List<Action<Arg1T, Arg2T, Arg3T>> listeners_ = new List<Action<Arg1T, Arg2T, Arg3T>>();
    }

    public class EventDispatcher<Arg1T, Arg2T, Arg3T, Arg4T>
    {
        public void AddListener(Action<Arg1T, Arg2T, Arg3T, Arg4T> callback)
        {
            listeners_.Add(callback);
        }

        public void RemoveListener(Action<Arg1T, Arg2T, Arg3T, Arg4T> callback)
        {
            listeners_.Remove(callback);
        }

        public void DispatchEvent(Arg1T arg, Arg2T arg2, Arg3T arg3, Arg4T arg4)
        {
            // Dont use listeners_ as the enumaration source, because the source collection could change.
            foreach (Action<Arg1T, Arg2T, Arg3T, Arg4T> listener in new List<Action<Arg1T, Arg2T, Arg3T, Arg4T>>(listeners_))
            {
                listener(arg, arg2, arg3, arg4);
            }
        }

        List<Action<Arg1T, Arg2T, Arg3T, Arg4T>> listeners_ = new List<Action<Arg1T, Arg2T, Arg3T, Arg4T>>();
    }
}
