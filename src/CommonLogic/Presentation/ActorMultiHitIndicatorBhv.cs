/*
 * Places one of a set of indicator objects midway between two UI rects, between the inner edges of
 * whichever rect lies further left and whichever lies further right, and keeps it there every
 * frame. SetIndicatorActive stores the two rects, positions the chosen indicator and shows it;
 * Update then repositions the first active indicator until Hide or OnRecycle turns the indicators
 * off. OnRecycle also clears both rects.
 */
using Assets.Code.Utils.Attributes;
using UnityEngine;

namespace Assets.Code.CommonLogic.Presentation
{
    public class ActorMultiHitIndicatorBhv : MonoBehaviour
    {
        public enum MultiHitIndicatorType
        {
            Friendly,
            Enemy
        }

        /// <summary>
        /// Indexed by the enum's integer value, so Friendly is element 0 and Enemy is element 1.
        /// </summary>
        [SerializeField, EnumArray(typeof(MultiHitIndicatorType))]
        private GameObject[] m_indicators;

        /// <summary>
        /// Added to each rect's bottom y in local space before the point goes to world space, which
        /// lifts the indicator this far above the rects' bottom edges.
        /// </summary>
        [SerializeField]
        private float m_yOffset = 25.0f;

        private RectTransform m_indicatorTransform;
        private RectTransform m_otherIndicatorTransform;

        private void Awake()
        {
        }

        private GameObject GetIndicator(MultiHitIndicatorType indicatorType)
        {
            int eventTypeIndex = (int)indicatorType;
            return m_indicators[eventTypeIndex];
        }

        /// <summary>
        /// Scans in array order and returns the first indicator active in the hierarchy, or null
        /// when none is; Update and IsIndicatorActive both rely on this.
        /// </summary>
        private GameObject GetActiveIndicator()
        {
            foreach (GameObject indicator in m_indicators)
            {
                if (indicator.activeInHierarchy)
                    return indicator;
            }

            return null;
        }

        public bool IsIndicatorActive => GetActiveIndicator() != null;

        public void SetIndicatorActive(MultiHitIndicatorType indicatorType, RectTransform indicatorTransform, RectTransform otherIndicatorTransform)
        {
            m_indicatorTransform = indicatorTransform;
            m_otherIndicatorTransform = otherIndicatorTransform;

            GameObject indicator = GetIndicator(indicatorType);
            // Positioning before SetActive means the indicator is already in place on its first
            // visible frame.
            UpdateIndicatorPosition(indicator);

            indicator.SetActive(true);
        }

        public void Hide()
        {
            foreach(GameObject indicator in m_indicators)
            {
                indicator.SetActive(false);
            }
        }

        public void OnRecycle()
        {
            Hide();
            // With both rects cleared, Update returns early even if an indicator is later
            // re-enabled without new rects.
            m_indicatorTransform = null;
            m_otherIndicatorTransform = null;
        }

        private void Update()
        {
            GameObject activeMultiHitIndicator = GetActiveIndicator();
            if (activeMultiHitIndicator == null ||
                m_indicatorTransform == null ||
                m_otherIndicatorTransform == null)
            {
                return;
            }

            UpdateIndicatorPosition(activeMultiHitIndicator);
        }

        private void UpdateIndicatorPosition(GameObject activeMultiHitIndicator)
        {
            float indicatorX = m_indicatorTransform.TransformPoint(m_indicatorTransform.rect.center).x;
            float otherIndicatorX = m_otherIndicatorTransform.TransformPoint(m_otherIndicatorTransform.rect.center).x;

            RectTransform leftTransform;

            // Compares the world-space x of each rect's centre; on a tie the other rect counts as
            // left. Example: centres at x 100 and x 300 make the indicator rect the left one.
            if (indicatorX < otherIndicatorX)
            {
                leftTransform = m_indicatorTransform;
            }
            else
            {
                leftTransform = m_otherIndicatorTransform;
            }

            RectTransform rightTransform = leftTransform == m_indicatorTransform ? m_otherIndicatorTransform : m_indicatorTransform;

            Rect leftRect = leftTransform.rect;
            Rect rightRect = rightTransform.rect;

            // Point A takes the left rect's right edge (xMax) and point B the right rect's left
            // edge (xMin), so the indicator sits in the gap between them.
            Vector2 pointA = leftTransform.TransformPoint(new Vector2(leftRect.xMax, leftRect.y + m_yOffset));
            Vector2 pointB = rightTransform.TransformPoint(new Vector2(rightRect.xMin, rightRect.y + m_yOffset));
            // Example: A at (140, 60) and B at (260, 60) give a midpoint of (200, 60).
            Vector2 pointMidPoint = Vector2.Lerp(pointA, pointB, 0.5f);

            activeMultiHitIndicator.transform.position = pointMidPoint;
        }
    }
}
