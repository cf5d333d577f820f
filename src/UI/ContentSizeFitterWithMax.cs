/*
 * Resizes its RectTransform to its layout min or preferred size on each axis, as ContentSizeFitter
 * does, but caps the result at MaxWidth or MaxHeight. Unity's layout system calls
 * SetLayoutHorizontal and SetLayoutVertical. Each of these clears the DrivenRectTransformTracker,
 * registers its own size axis and sets the size. ExecuteAlways makes this run in edit mode as
 * well.
 */
using System;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

namespace Assets.Code.UI
{
    /// <summary>
    /// Override of the stock ContentSizeFitter that allows you to set maximum width/height constraints
    /// </summary>
    [ExecuteAlways]
    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitterWithMax : ContentSizeFitter
    {
        /// <summary>
        /// Any value of zero or less, including the default -1, means no cap on that axis.
        /// </summary>
        [SerializeField]
        private float m_MaxWidth = -1.0f;
        [SerializeField]
        private float m_MaxHeight = -1.0f;

        /// <summary>
        /// Cached lazily by the RectTransform property; NonSerialized keeps it out of saved data,
        /// so it is looked up again after load.
        /// </summary>
        [NonSerialized]
        private RectTransform m_Rect;
        private DrivenRectTransformTracker m_Tracker;

        private RectTransform RectTransform
        {
            get
            {
                if (m_Rect == null)
                    m_Rect = GetComponent<RectTransform>();
                return m_Rect;
            }
        }

        public float MaxWidth
        {
            get { return m_MaxWidth; }
            set { m_MaxWidth = value; }
        }

        public float MaxHeight
        {
            get { return m_MaxHeight; }
            set { m_MaxHeight = value; }
        }

        private void HandleSelfFittingAlongAxis(int axis)
        {
            FitMode fitting = (axis == 0 ? horizontalFit : verticalFit);
            float maxSizeAlongAxis = axis == 0 ? MaxWidth : MaxHeight;

            // Unconstrained axes are tracked without driving any property, which leaves that size
            // editable.
            if (fitting == FitMode.Unconstrained)
            {
                // Keep a reference to the tracked transform, but don't control its properties:
                m_Tracker.Add(this, RectTransform, DrivenTransformProperties.None);
            }
            else
            {
                m_Tracker.Add(this, RectTransform, (axis == 0 ? DrivenTransformProperties.SizeDeltaX : DrivenTransformProperties.SizeDeltaY));

                // Set size to min or preferred size.
                float newSize = 0.0f;
                if (fitting == FitMode.MinSize)
                {
                    newSize = LayoutUtility.GetMinSize(RectTransform, axis);
                }
                else
                {
                    newSize = LayoutUtility.GetPreferredSize(RectTransform, axis);
                }
                // Example: a preferred width of 500 with MaxWidth 300 gives 300; with MaxWidth -1
                // it stays 500.
                if (maxSizeAlongAxis > 0)
                {
                    newSize = Mathf.Min(newSize, maxSizeAlongAxis);
                }

                RectTransform.SetSizeWithCurrentAnchors((RectTransform.Axis)axis, newSize);
            }

        }

        public override void SetLayoutHorizontal()
        {
            m_Tracker.Clear();
            HandleSelfFittingAlongAxis(0);
        }

        public override void SetLayoutVertical()
        {
            m_Tracker.Clear();
            HandleSelfFittingAlongAxis(1);
        }
    }
}
