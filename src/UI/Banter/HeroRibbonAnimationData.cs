/*
 * Holds the serialized tuning values for hero ribbon animation: the banter offset, hover, shake,
 * locked fades, interaction moves, slot moves, selection colours and ribbon angle. Each value is
 * set in the inspector and exposed only through a getter, so callers can read it but not change
 * it.
 */
using System;
using UnityEngine;

namespace Assets.Code.UI.Banter
{
    [Serializable]
    public class HeroRibbonAnimationData
    {
        /// <summary>
        /// Horizontal offset applied to the ribbon while banter is running.
        /// </summary>
        [SerializeField] float m_xOffsetDuringBanter = 75.0f;

        [SerializeField] float m_hoverMaxOffset = 20.0f;
        [SerializeField] float m_hoverOffsetTime = 0.5f;

        /// <summary>
        /// The shake duration, the number of shakes, and the position and rotation sizes together
        /// describe one shake.
        /// </summary>
        [SerializeField] float m_shakeTime = 0.5f;
        [SerializeField] int m_numberOfShakes = 5;
        [SerializeField] float m_shakeMagnitude = 25.0f;
        [SerializeField] float m_shakeRotMagnitude = 45.0f;

        [SerializeField] float m_lockedFadeInTime = 0.5f;
        [SerializeField] float m_lockedFadeOutTime = 0.5f;

        /// <summary>
        /// Timings and vertical offset for moving a ribbon into and out of an interaction.
        /// </summary>
        [SerializeField] float m_interactInTime = 1.0f;
        [SerializeField] float m_interactOutTime = 0.5f;
        [SerializeField] float m_interactionYOffset = 125.0f;

        [SerializeField] float m_slotMoveTime = 0.75f;

        /// <summary>
        /// Colours the ribbon moves between over the selection animation time.
        /// </summary>
        [SerializeField] Color m_defaultRibbonColor = Color.black;
        [SerializeField] Color m_selectedRibbonColor = Color.red;
        [SerializeField] float m_selectionAnimTime = 0.25f;
        [SerializeField] float m_maxRibbonAngle = 7.5f;
        [SerializeField] float m_simulatedDragOffset = 100.0f;

        /// <summary>
        /// Getters return the serialized values unchanged and do no checks, so zero or negative
        /// timings reach callers as set.
        /// </summary>
        public float GetXOffsetDuringBanter() { return m_xOffsetDuringBanter; }
        
        public float GetHoverMaxOffset() { return m_hoverMaxOffset; }
        public float GetHoverOffsetTime() { return m_hoverOffsetTime; }

        public float GetShakeTime() { return m_shakeTime; }
        public int GetNumberOfShakes() { return m_numberOfShakes; }
        public float GetShakeMagnitude() { return m_shakeMagnitude; }
        public float GetShakeRotationMagnitude() { return m_shakeRotMagnitude; }

        public float GetLockedFadeInTime() { return m_lockedFadeInTime; }
        public float GetLockedFadeOutTime() { return m_lockedFadeOutTime; }

        public float GetInteractionInTime() { return m_interactInTime; }
        public float GetInteractionOutTime() { return m_interactOutTime; }
        public float GetInteractionYOffset() { return m_interactionYOffset; }

        public float GetSlotMoveTime() { return m_slotMoveTime; }

        public Color GetDefaultRibbonColor() { return m_defaultRibbonColor; }
        public Color GetSelectedRibbonColor() { return m_selectedRibbonColor; }
        public float GetSelectionAnimTime() { return m_selectionAnimTime; }
        public float GetMaxRibbonAngle() { return m_maxRibbonAngle; }
        public float GetSimulatedDragOffset() { return m_simulatedDragOffset; }
    }
}
