/*
 * Resizes its RectTransform to the combined world bounding box of the listed transforms,
 * optionally including their children, plus padding. Enabling marks it dirty, and the next Update
 * does a single resize. Later content changes need an explicit Resize call or re-enabling.
 */
using Assets.Code.UI.Elements;
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;
using UnityEngine;

namespace Assets.Code.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class ResizeToFitContentBhv : UiBaseBhv 
    {
        [SerializeField]
        [Tooltip("Should it resize horizontally?")]
        private bool m_resizeHorizontal = false;

        [SerializeField]
        [Conditional("m_resizeHorizontal", ComparisonType.EQUALS, true, DisablingType.DONT_DRAW)]
        [Tooltip("Number of pixels between child left/right edge and parent left/right edge. Can be negative.")]
        private float m_horizontalPadding = 0.0f;

        [SerializeField]
        [Tooltip("Should it resize vertically?")]
        private bool m_resizeVertical = false;

        [SerializeField]
        [Conditional("m_resizeVertical", ComparisonType.EQUALS, true, DisablingType.DONT_DRAW)]
        [Tooltip("Number of pixels between child top/bottom edge and parent top/bottom edge. Can be negative.")]
        private float m_verticalPadding = 0.0f;

        [SerializeField]
        [Tooltip("The transforms to include in the bounding box calculation.")]
        private RectTransform[] m_transformsToSearch = new RectTransform[] { };

        [SerializeField]
        [Tooltip("Should it include all children of the transforms list?")]
        private bool m_includeChildren = false;

        /// <summary>
        /// Set on enable and consumed by the next Update, so the automatic resize happens once per
        /// enable.
        /// </summary>
        private bool m_dirty = false;

        protected override void OnEnable()
        {
            // necessary to force a layout pass
            m_dirty = true;
            base.OnEnable();
        }

        public void Resize()
        {
            var rectTransform = (RectTransform)transform;

            Rect bounds = TransformUtils.GetCombinedWorldBoundingBox(m_transformsToSearch, m_includeChildren);

            if (m_resizeHorizontal)
            {
                // Padding is applied on both sides: bounds 200 wide with padding 10 give a width
                // of 220, and a negative padding shrinks it. Only the chosen axis changes; the
                // other keeps its current size.
                rectTransform.sizeDelta = new Vector2(bounds.width + (m_horizontalPadding * 2), rectTransform.sizeDelta.y);
            }

            if (m_resizeVertical)
            {
                rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, bounds.height + (m_verticalPadding * 2));
            }
        }

        protected override void Update()
        {
            if (m_dirty)
            {
                // required to get the updated world bounding box
                m_dirty = false;
                Resize();
            }
        }
    }
}
