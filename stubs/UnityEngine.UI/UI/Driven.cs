// Stand-in for UnityEngine (CoreModule): records which rect transform properties a component drives (nothing is locked here).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum DrivenTransformProperties { None, SizeDeltaX, SizeDeltaY }

    public struct DrivenRectTransformTracker
    {
        private List<RectTransform> m_Tracked;
        public void Add(Object driver, RectTransform rectTransform, DrivenTransformProperties drivenProperties)
        {
            (m_Tracked ??= new List<RectTransform>()).Add(rectTransform);
            if (rectTransform != null) rectTransform.drivenByObject = driver;
        }
        public void Clear()
        {
            if (m_Tracked == null) return;
            foreach (RectTransform rt in m_Tracked) if (rt != null) rt.drivenByObject = null;
            m_Tracked.Clear();
        }
    }
}
