/*
 * Serializable settings, editable in Unity's inspector, that MinimapPulse reads. They hold the
 * times for centring x, reaching maximum y speed, scaling up and fading in, plus the maximum y
 * speed itself. All are in the same time unit as the elapsedTime given to MinimapPulse.Update.
 */
using System;
using UnityEngine;

namespace Assets.Code.Map.Minimap
{
    [Serializable]
    public class MinimapPulseAnimData
    {
        [SerializeField] private float m_centerXTime = 1.0f;
        public float GetCenterXTime() { return m_centerXTime; }
        [SerializeField] private float m_yMaxSpeed = 200.0f;
        public float GetYMaxSpeed() { return m_yMaxSpeed; }
        [SerializeField] private float m_yToMaxSpeedTime = 1.5f;
        public float GetYToMaxSpeedTime() { return m_yToMaxSpeedTime; }
        [SerializeField] private float m_pulseScaleTime = 1.25f;
        public float GetPulseScaleTime() { return m_pulseScaleTime; }
        [SerializeField] private float m_pulseAlphaTime = 0.5f;
        public float GetPulseAlphaTime() { return m_pulseAlphaTime; }
    }
}
