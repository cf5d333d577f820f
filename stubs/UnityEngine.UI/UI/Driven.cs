// Stand-in for UnityEngine (CoreModule): records which rect transform properties a component drives (nothing is locked here).
using System.Collections.Generic;

namespace UnityEngine
{
    [System.Flags]
    public enum DrivenTransformProperties
    {
        None = 0, All = ~None, AnchoredPositionX = 1 << 1, AnchoredPositionY = 1 << 2, AnchoredPositionZ = 1 << 3,
        Rotation = 1 << 4, ScaleX = 1 << 5, ScaleY = 1 << 6, ScaleZ = 1 << 7, AnchorMinX = 1 << 8, AnchorMinY = 1 << 9,
        AnchorMaxX = 1 << 10, AnchorMaxY = 1 << 11, SizeDeltaX = 1 << 12, SizeDeltaY = 1 << 13, PivotX = 1 << 14, PivotY = 1 << 15,
        AnchoredPosition = AnchoredPositionX | AnchoredPositionY, AnchoredPosition3D = AnchoredPosition | AnchoredPositionZ,
        Scale = ScaleX | ScaleY | ScaleZ, AnchorMin = AnchorMinX | AnchorMinY, AnchorMax = AnchorMaxX | AnchorMaxY,
        Anchors = AnchorMin | AnchorMax, SizeDelta = SizeDeltaX | SizeDeltaY, Pivot = PivotX | PivotY
    }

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
