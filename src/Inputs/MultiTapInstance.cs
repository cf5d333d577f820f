/*
 * Detects double taps per pointer button by keeping, for each button, the unscaled time of its
 * last tap. A button counts as multi-tapping while less than twice the Input System's default tap
 * time has passed since RefreshLastTapTime, and ResetLastTapTime ends that state at once.
 */
using Assets.Code.Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

namespace Assets.Code.Inputs
{
    /// <summary>
    /// Keeps track of the last tap time per pointer button to detect multi-taps.
    /// </summary>
    public class MultiTapInstance
    {
        /// <summary>
        /// If defaultTapTime were 0.2 seconds, taps up to 0.4 seconds apart would count.
        /// </summary>
        private static float MaxSecondsBetweenTaps => InputSystem.settings.defaultTapTime * 2.0f;

        /// <summary>
        /// One slot per InputButton value, indexed by casting the enum to int.
        /// </summary>
        private float[] m_lastTapTimes = new float[EnumUtils.GetNumberOfValues<PointerEventData.InputButton>()];
        
        public MultiTapInstance()
        {
            for (int i = 0; i < m_lastTapTimes.Length; i++)
            {
                // Unscaled time minus negative infinity is positive infinity, so IsInMultiTapState
                // stays false until the first refresh.
                m_lastTapTimes[i] = float.NegativeInfinity;
            }
        }

        private float GetLastTapTime(PointerEventData.InputButton button)
        {
            return m_lastTapTimes[(int)button];
        }

        private void SetLastTapTime(PointerEventData.InputButton button, float time)
        {
            m_lastTapTimes[(int)button] = time;
        }

        public bool IsInMultiTapState(PointerEventData.InputButton button)
        {
            return Time.unscaledTime - GetLastTapTime(button) <= MaxSecondsBetweenTaps;
        }

        public void RefreshLastTapTime(PointerEventData.InputButton button)
        {
            SetLastTapTime(button, Time.unscaledTime);
        }

        public void ResetLastTapTime(PointerEventData.InputButton button)
        {
            SetLastTapTime(button, float.NegativeInfinity);
        }
    }
}
