// Stand-in for UnityEngine (CoreModule): rectangle transforms: anchors, pivot, size; rect and local position computed from the parent rect.
using System;

namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }

        internal RectTransform() { }
        Vector2 m_anchorMin = new Vector2(0.5f, 0.5f), m_anchorMax = new Vector2(0.5f, 0.5f);
        Vector2 m_anchoredPosition, m_sizeDelta = new Vector2(100f, 100f), m_pivot = new Vector2(0.5f, 0.5f);

        Rect ParentRect => m_parent is RectTransform p ? p.rect : new Rect(0f, 0f, 0f, 0f);
        Vector2 AnchorRef
        {
            get
            {
                var pr = ParentRect;
                return new Vector2(pr.x + pr.width * (m_anchorMin.x + (m_anchorMax.x - m_anchorMin.x) * m_pivot.x),
                                   pr.y + pr.height * (m_anchorMin.y + (m_anchorMax.y - m_anchorMin.y) * m_pivot.y));
            }
        }
        public override Vector3 localPosition
        {
            get { var r = AnchorRef; return new Vector3(r.x + m_anchoredPosition.x, r.y + m_anchoredPosition.y, m_localPosition.z); }
            set { var r = AnchorRef; m_anchoredPosition = new Vector2(value.x - r.x, value.y - r.y); m_localPosition = value; hasChanged = true; }
        }
        public Vector2 anchorMin { get => m_anchorMin; set { m_anchorMin = value; hasChanged = true; } }
        public Vector2 anchorMax { get => m_anchorMax; set { m_anchorMax = value; hasChanged = true; } }
        public Vector2 anchoredPosition { get => m_anchoredPosition; set { m_anchoredPosition = value; hasChanged = true; } }
        /// <summary>
        /// The anchor, size, pivot and offset setters here only set hasChanged. Unity also sends
        /// OnRectTransformDimensionsChange to the object's scripts when the resulting rect changes
        /// size.
        /// </summary>
        public Vector2 sizeDelta { get => m_sizeDelta; set { m_sizeDelta = value; hasChanged = true; } }
        public Vector2 pivot { get => m_pivot; set { m_pivot = value; hasChanged = true; } }
        public Rect rect
        {
            get
            {
                var pr = ParentRect;
                float w = pr.width * (m_anchorMax.x - m_anchorMin.x) + m_sizeDelta.x;
                float h = pr.height * (m_anchorMax.y - m_anchorMin.y) + m_sizeDelta.y;
                return new Rect(-m_pivot.x * w, -m_pivot.y * h, w, h);
            }
        }
        public Vector2 offsetMin
        {
            get => new Vector2(m_anchoredPosition.x - m_sizeDelta.x * m_pivot.x, m_anchoredPosition.y - m_sizeDelta.y * m_pivot.y);
            set
            {
                var cur = offsetMin; var d = new Vector2(value.x - cur.x, value.y - cur.y);
                m_sizeDelta = new Vector2(m_sizeDelta.x - d.x, m_sizeDelta.y - d.y);
                m_anchoredPosition = new Vector2(m_anchoredPosition.x + d.x * (1f - m_pivot.x), m_anchoredPosition.y + d.y * (1f - m_pivot.y));
                hasChanged = true;
            }
        }
        public Vector2 offsetMax
        {
            get => new Vector2(m_anchoredPosition.x + m_sizeDelta.x * (1f - m_pivot.x), m_anchoredPosition.y + m_sizeDelta.y * (1f - m_pivot.y));
            set
            {
                var cur = offsetMax; var d = new Vector2(value.x - cur.x, value.y - cur.y);
                m_sizeDelta = new Vector2(m_sizeDelta.x + d.x, m_sizeDelta.y + d.y);
                m_anchoredPosition = new Vector2(m_anchoredPosition.x + d.x * m_pivot.x, m_anchoredPosition.y + d.y * m_pivot.y);
                hasChanged = true;
            }
        }
        public Object drivenByObject { get; set; }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            var pr = ParentRect;
            int i = (int)axis;
            var sd = m_sizeDelta;
            sd[i] = size - (i == 0 ? pr.width : pr.height) * (m_anchorMax[i] - m_anchorMin[i]);
            sizeDelta = sd;
        }
        public void GetLocalCorners(Vector3[] fourCornersArray)
        {
            if (fourCornersArray == null || fourCornersArray.Length < 4) { Debug.LogError("Calling GetLocalCorners with an array that is null or has less than 4 elements."); return; }
            var r = rect;
            fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0f);
            fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0f);
            fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0f);
            fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0f);
        }
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            GetLocalCorners(fourCornersArray);
            if (fourCornersArray == null || fourCornersArray.Length < 4) return;
            for (int i = 0; i < 4; i++) fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
        }
    }
}
