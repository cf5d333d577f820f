// Stand-in for UnityEngine (CoreModule): coroutines and what they yield (frames, seconds, end of frame, fixed steps, other coroutines, operations, custom waits).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum Wait { None, Frame, Seconds, EndOfFrame, FixedUpdate, Coroutine, Operation }
        internal readonly MonoBehaviour m_owner;
        internal readonly IEnumerator m_root;
        internal string m_methodName;
        readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal bool m_done;
        bool m_running;
        Wait m_wait;
        int m_frame, m_fixed;
        float m_until;
        Coroutine m_waitOn;
        AsyncOperation m_op;
        List<Coroutine> m_waiters;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            m_owner = owner; m_root = routine; m_methodName = methodName;
            m_stack.Push(routine);
            Loop.s_coroutines.Add(this);
        }

        internal bool ReadyFor(Wait phase)
        {
            if (m_done || m_running) return false;
            switch (m_wait)
            {
                case Wait.Frame: return phase == Wait.Frame && Time.frameCount > m_frame;
                case Wait.Seconds: return phase == Wait.Frame && Time.frameCount > m_frame && Time.time >= m_until;
                case Wait.EndOfFrame: return phase == Wait.EndOfFrame;
                case Wait.FixedUpdate: return phase == Wait.FixedUpdate && Loop.s_fixedStep > m_fixed;
                case Wait.Operation: return phase == Wait.Frame && m_op.isDone;
                case Wait.Coroutine: return phase == Wait.Frame && m_waitOn.m_done;
            }
            return false;
        }

        internal void Step()
        {
            if (m_done || m_running) return;
            m_running = true;
            IEnumerator startedNow = null;
            try
            {
                while (!m_done)
                {
                    if (m_stack.Count == 0) { Finish(); return; }
                    var top = m_stack.Peek();
                    bool more;
                    try { more = top.MoveNext(); }
                    catch (Exception ex) { Debug.LogException(ex, m_owner); Finish(); return; }
                    if (m_done) return;
                    // A nested routine that ends in the step that started it resumes its caller on the next frame.
                    if (!more) { m_stack.Pop(); if (top == startedNow && m_stack.Count > 0) { m_wait = Wait.Frame; return; } continue; }
                    object y = top.Current;
                    m_frame = Time.frameCount;
                    switch (y)
                    {
                        case null: m_wait = Wait.Frame; return;
                        case WaitForSeconds ws: m_wait = Wait.Seconds; m_until = Time.time + ws.m_Seconds; return;
                        case WaitForEndOfFrame _: m_wait = Wait.EndOfFrame; return;
                        case WaitForFixedUpdate _: m_wait = Wait.FixedUpdate; m_fixed = Loop.s_fixedStep; return;
                        case Coroutine c:
                            if (c.m_done || c == this) continue;
                            m_wait = Wait.Coroutine; m_waitOn = c;
                            (c.m_waiters ??= new List<Coroutine>()).Add(this);
                            return;
                        case AsyncOperation op:
                            if (op.isDone) { m_wait = Wait.Frame; return; }
                            m_wait = Wait.Operation; m_op = op; return;
                        case IEnumerator e: m_stack.Push(e); startedNow = e; continue;
                        default: m_wait = Wait.Frame; return;
                    }
                }
            }
            finally { m_running = false; }
        }

        void Finish()
        {
            if (m_done) return;
            m_done = true;
            m_stack.Clear();
            Loop.s_coroutines.Remove(this);
            m_owner?.m_coroutines.Remove(this);
            if (m_waiters != null)
                foreach (var w in m_waiters.ToArray()) if (!w.m_done && w.m_waitOn == this) { w.m_wait = Wait.None; w.Step(); }
        }
        internal void Stop()
        {
            if (m_done) return;
            m_done = true;
            m_stack.Clear();
            Loop.s_coroutines.Remove(this);
            m_owner?.m_coroutines.Remove(this);
            // Unity leaves coroutines waiting on a stopped one hanging; so do we.
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float m_WaitUntilTime = -1f;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (m_WaitUntilTime < 0f) m_WaitUntilTime = Time.realtimeSinceStartup + waitTime;
                bool wait = Time.realtimeSinceStartup < m_WaitUntilTime;
                if (!wait) m_WaitUntilTime = -1f;
                return wait;
            }
        }
        public override void Reset() => m_WaitUntilTime = -1f;
    }
}
