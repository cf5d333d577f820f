// Stand-in for Steamworks (Steamworks.NET): Callback<T> registrations, fed by SteamAPI.RunCallbacks from a local queue.
using System;
using System.Collections.Generic;

namespace Steamworks
{
    public sealed class Callback<T> : IDisposable where T : struct
    {
        public delegate void DispatchDelegate(T param);

        static readonly List<Callback<T>> s_Registered = new List<Callback<T>>();
        DispatchDelegate m_Func;

        Callback(DispatchDelegate func) { m_Func = func; }

        public static Callback<T> Create(DispatchDelegate func)
        {
            var cb = new Callback<T>(func);
            cb.Register(func);
            return cb;
        }

        public void Register(DispatchDelegate func)
        {
            if (func == null) throw new Exception("Callback function must not be null.");
            m_Func = func;
            lock (s_Registered) { if (!s_Registered.Contains(this)) s_Registered.Add(this); }
        }

        public void Unregister() { lock (s_Registered) s_Registered.Remove(this); }

        public void Dispose() => Unregister();

        internal static void Dispatch(T value)
        {
            Callback<T>[] targets;
            lock (s_Registered) targets = s_Registered.ToArray();
            // An exception from a handler leaves this loop and RunCallbacks, so later handlers
            // don't run and queued items wait. Steamworks.NET instead catches each callback's
            // exception and passes it to its exception handler.
            foreach (var cb in targets) cb.m_Func?.Invoke(value);
        }
    }

    /// <summary>Callbacks raised by the stand-in wait here until the game pumps SteamAPI.RunCallbacks.</summary>
    internal static class CallbackQueue
    {
        static readonly Queue<Action> s_Pending = new Queue<Action>();

        public static void Post<T>(T value) where T : struct
        {
            lock (s_Pending) s_Pending.Enqueue(() => Callback<T>.Dispatch(value));
        }

        public static void Run()
        {
            while (true)
            {
                Action next;
                lock (s_Pending)
                {
                    if (s_Pending.Count == 0) return;
                    next = s_Pending.Dequeue();
                }
                next();
            }
        }

        public static void Clear() { lock (s_Pending) s_Pending.Clear(); }
    }
}
