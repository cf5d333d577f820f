/*
 * Listener lists with one or two typed arguments. Adding through AddListener or operator + ignores
 * a listener already present. Invoke calls the listeners in reverse order of addition, so a
 * listener can remove itself during the call without another being skipped.
 */
using System;
using System.Collections.Generic;

namespace Assets.Code.Utils
{
	public class LightweightAction<Argument1>
    {
        private List<LightweightListener<Argument1>> m_Listeners = new List<LightweightListener<Argument1>>();

        public int ListenerCount => m_Listeners.Count;

        /// <summary>
        /// Creates the action when it is null, so `field += listener` works on a field never set.
        /// </summary>
        public static LightweightAction<Argument1> operator +(LightweightAction<Argument1> action, LightweightListener<Argument1> subscriber)
		{
            if (action == null)
                action = new LightweightAction<Argument1>();

            action.AddListener(subscriber);
            return action;
		}

        public static LightweightAction<Argument1> operator -(LightweightAction<Argument1> action, LightweightListener<Argument1> subscriber)
		{
            action.RemoveListener(subscriber);
            return action;
		}

        public void AddListener(LightweightListener<Argument1> subscriber)
        {
            if (m_Listeners.Contains(subscriber) == false)
                m_Listeners.Add(subscriber);
        }

        public void Clear()
		{
            m_Listeners.Clear();
		}

        public void Invoke(Argument1 argument1)
        {
            // Running from the end, removing the current entry only shifts entries already called.
            for (int i = m_Listeners.Count - 1; i > -1; i--)
                m_Listeners[i].Invoke(argument1);
        }

        public void RemoveListener(LightweightListener<Argument1> subscriber)
        {
            m_Listeners.Remove(subscriber);
        }
    }

    public class LightweightAction<Argument1, Argument2>
    {
        private List<LightweightListener<Argument1, Argument2>> m_Listeners = new List<LightweightListener<Argument1, Argument2>>();

        /// <summary>
        /// Creates the action when it is null, the same as the one-argument version.
        /// </summary>
        public static LightweightAction<Argument1, Argument2> operator +(LightweightAction<Argument1, Argument2> action, LightweightListener<Argument1, Argument2> subscriber)
        {
            if (action == null)
                action = new LightweightAction<Argument1, Argument2>();

            action.AddListener(subscriber);
            return action;
        }

        public static LightweightAction<Argument1, Argument2> operator -(LightweightAction<Argument1, Argument2> action, LightweightListener<Argument1, Argument2> subscriber)
        {
            action.RemoveListener(subscriber);
            return action;
        }

        public void AddListener(LightweightListener<Argument1, Argument2> subscriber)
        {
            if (m_Listeners.Contains(subscriber) == false)
                m_Listeners.Add(subscriber);
        }

        public void Clear()
        {
            m_Listeners.Clear();
        }

        /// <summary>
        /// Runs backwards for the same reason as the one-argument Invoke.
        /// </summary>
        public void Invoke(Argument1 argument1, Argument2 argument2)
        {
            for (int i = m_Listeners.Count - 1; i > -1; i--)
                m_Listeners[i].Invoke(argument1, argument2);
        }

        public void RemoveListener(LightweightListener<Argument1, Argument2> subscriber)
        {
            m_Listeners.Remove(subscriber);
        }
    }


}
