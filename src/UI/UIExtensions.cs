using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.UI
{
    public static class UIExtensions
    {
        /// <summary>
        /// Scrolls so the target's centre sits in the middle of the viewport, on each axis the
        /// scroll rect moves along. Near the ends of the content the position is clamped, so the
        /// target is then only as close to the middle as the content allows.
        /// </summary>
        public static void ScrollToCeneter(this ScrollRect scrollRect, RectTransform target)
        {
            if (scrollRect == null || scrollRect.content == null || target == null)
            {
                return;
            }

            Rect contentRect = scrollRect.content.rect;
            Rect viewportRect = GetViewport(scrollRect).rect;
            float horizontalRange = contentRect.width - viewportRect.width;
            if (scrollRect.horizontal && horizontalRange > 0f)
            {
                // Normalized positions run from the left edge (0) to the right edge (1).
                float offsetFromLeft = GetCenterInContent(scrollRect, target).x - contentRect.xMin - viewportRect.width * 0.5f;
                scrollRect.horizontalNormalizedPosition = Mathf.Clamp01(offsetFromLeft / horizontalRange);
            }

            if (scrollRect.vertical)
            {
                scrollRect.verticalNormalizedPosition = scrollRect.GetTargetCenter(target);
            }
        }

        /// <summary>
        /// The vertical normalized position (1 the top, 0 the bottom) that puts the target's centre,
        /// moved by offset in content units, in the middle of the viewport, clamped to the content.
        /// Content no taller than the viewport cannot scroll, so the current position is returned.
        /// </summary>
        public static float GetTargetCenter(this ScrollRect scrollRect, RectTransform target, float offset = 0f)
        {
            Rect contentRect = scrollRect.content.rect;
            Rect viewportRect = GetViewport(scrollRect).rect;
            float verticalRange = contentRect.height - viewportRect.height;
            if (verticalRange <= 0f)
            {
                return scrollRect.verticalNormalizedPosition;
            }

            float targetY = GetCenterInContent(scrollRect, target).y + offset;
            float offsetFromTop = contentRect.yMax - targetY - viewportRect.height * 0.5f;
            return 1f - Mathf.Clamp01(offsetFromTop / verticalRange);
        }

        private static RectTransform GetViewport(ScrollRect scrollRect)
        {
            return scrollRect.viewport != null ? scrollRect.viewport : (RectTransform)scrollRect.transform;
        }

        private static Vector3 GetCenterInContent(ScrollRect scrollRect, RectTransform target)
        {
            return scrollRect.content.InverseTransformPoint(target.TransformPoint(target.rect.center));
        }
    }
}
