/*
 * Yield instruction that holds a coroutine for a number of beats. Each MoveNext adds the frame's
 * delta time and returns true until the total reaches Beats times the beat interval.
 */
using Assets.Code.Utils;
using System.Collections;
using UnityEngine;

namespace Assets.Code.Combat.Presentation
{
    public class WaitForBeat : IEnumerator
    {
        public int Beats { get; private set; }
        private float m_ElapsedTime;

        public WaitForBeat(int beats)
        {
            Beats = beats;
        }

        public bool MoveNext()
        {
            m_ElapsedTime += Time.deltaTime;

            // The interval is read on every step, so a change takes effect mid-wait; e.g. 2 beats
            // at 0.5 s end after 1 s.
            float targetTime = BeatMgr.Instance.BeatInterval * Beats;

            return m_ElapsedTime < targetTime;
        }

        public void Reset()
        {
            m_ElapsedTime = 0;
        }

        public object Current => null;
    }
}
