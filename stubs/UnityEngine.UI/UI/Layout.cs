// Stand-in for UnityEngine.UI: auto layout (elements, groups, fitters, rebuilder) computed from the rect transforms.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public interface ILayoutElement
    {
        void CalculateLayoutInputHorizontal();
        void CalculateLayoutInputVertical();
        float minWidth { get; }
        float preferredWidth { get; }
        float flexibleWidth { get; }
        float minHeight { get; }
        float preferredHeight { get; }
        float flexibleHeight { get; }
        int layoutPriority { get; }
    }
    public interface ILayoutController { void SetLayoutHorizontal(); void SetLayoutVertical(); }
    public interface ILayoutGroup : ILayoutController { }
    public interface ILayoutSelfController : ILayoutController { }
    public interface ILayoutIgnorer { bool ignoreLayout { get; } }

    public static class LayoutUtility
    {
        public static float GetMinSize(RectTransform rect, int axis) => axis == 0 ? GetMinWidth(rect) : GetMinHeight(rect);
        public static float GetPreferredSize(RectTransform rect, int axis) => axis == 0 ? GetPreferredWidth(rect) : GetPreferredHeight(rect);
        public static float GetFlexibleSize(RectTransform rect, int axis) => axis == 0 ? GetFlexibleWidth(rect) : GetFlexibleHeight(rect);
        public static float GetMinWidth(RectTransform rect) => GetLayoutProperty(rect, e => e.minWidth, 0);
        public static float GetPreferredWidth(RectTransform rect) => Mathf.Max(GetMinWidth(rect), GetLayoutProperty(rect, e => e.preferredWidth, 0));
        public static float GetFlexibleWidth(RectTransform rect) => GetLayoutProperty(rect, e => e.flexibleWidth, 0);
        public static float GetMinHeight(RectTransform rect) => GetLayoutProperty(rect, e => e.minHeight, 0);
        public static float GetPreferredHeight(RectTransform rect) => Mathf.Max(GetMinHeight(rect), GetLayoutProperty(rect, e => e.preferredHeight, 0));
        public static float GetFlexibleHeight(RectTransform rect) => GetLayoutProperty(rect, e => e.flexibleHeight, 0);
        public static float GetLayoutProperty(RectTransform rect, Func<ILayoutElement, float> property, float defaultValue) => GetLayoutProperty(rect, property, defaultValue, out _);
        public static float GetLayoutProperty(RectTransform rect, Func<ILayoutElement, float> property, float defaultValue, out ILayoutElement source)
        {
            source = null;
            if (rect == null) return 0;
            float best = defaultValue;
            int bestPriority = int.MinValue;
            foreach (ILayoutElement e in rect.GetComponents<ILayoutElement>())
            {
                if (e is Behaviour b && !b.isActiveAndEnabled) continue;
                int p = e.layoutPriority;
                if (p < bestPriority) continue;
                float v = property(e);
                if (v < 0) continue;
                if (p > bestPriority) { best = v; bestPriority = p; source = e; }
                else if (v > best) { best = v; source = e; }
            }
            return best;
        }
    }

    public class LayoutRebuilder
    {
        /// <summary>
        /// Does nothing in this stub, unlike Unity, which queues the nearest layout root for a
        /// rebuild during the next canvas update; here SetDirty and property changes move nothing
        /// until ForceRebuildLayoutImmediate runs.
        /// </summary>
        public static void MarkLayoutForRebuild(RectTransform rect) { }

        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            if (layoutRoot == null) return;
            bool outer = !CanvasUpdateRegistry.s_RebuildingLayout;
            CanvasUpdateRegistry.s_RebuildingLayout = true;
            try
            {
                Calculate(layoutRoot, e => e.CalculateLayoutInputHorizontal());
                Control(layoutRoot, c => c.SetLayoutHorizontal());
                Calculate(layoutRoot, e => e.CalculateLayoutInputVertical());
                Control(layoutRoot, c => c.SetLayoutVertical());
            }
            finally { if (outer) CanvasUpdateRegistry.s_RebuildingLayout = false; }
        }

        private static bool Usable(object c) => !(c is Behaviour b) || b.isActiveAndEnabled;

        private static void Calculate(RectTransform rect, Action<ILayoutElement> action)
        {
            // Descends into every child of an active object, unlike Unity, which skips the whole
            // subtree below a rect that has no enabled layout element and no layout group.
            if (rect == null || !rect.gameObject.activeInHierarchy) return;
            for (int i = 0; i < rect.childCount; i++) Calculate(rect.GetChild(i) as RectTransform, action);
            foreach (ILayoutElement e in rect.GetComponents<ILayoutElement>()) if (Usable(e)) action(e);
        }

        private static void Control(RectTransform rect, Action<ILayoutController> action)
        {
            // Unity likewise stops descending below a rect with no enabled layout controller; this
            // stub always goes on into the children.
            if (rect == null || !rect.gameObject.activeInHierarchy) return;
            ILayoutController[] controllers = rect.GetComponents<ILayoutController>();
            foreach (ILayoutController c in controllers) if (c is ILayoutSelfController && Usable(c)) action(c);
            foreach (ILayoutController c in controllers) if (!(c is ILayoutSelfController) && Usable(c)) action(c);
            for (int i = 0; i < rect.childCount; i++) Control(rect.GetChild(i) as RectTransform, action);
        }
    }

    [RequireComponent(typeof(RectTransform)), ExecuteAlways]
    public class LayoutElement : UIBehaviour, ILayoutElement, ILayoutIgnorer
    {
        [SerializeField] private bool m_IgnoreLayout;
        [SerializeField] private float m_MinWidth = -1, m_MinHeight = -1, m_PreferredWidth = -1, m_PreferredHeight = -1, m_FlexibleWidth = -1, m_FlexibleHeight = -1;
        [SerializeField] private int m_LayoutPriority = 1;
        /// <summary>
        /// Setters in this class only store the value, unlike Unity's LayoutElement, which also
        /// marks the layout for rebuild when a value changes.
        /// </summary>
        public virtual bool ignoreLayout { get => m_IgnoreLayout; set => m_IgnoreLayout = value; }
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual float minWidth { get => m_MinWidth; set => m_MinWidth = value; }
        public virtual float minHeight { get => m_MinHeight; set => m_MinHeight = value; }
        public virtual float preferredWidth { get => m_PreferredWidth; set => m_PreferredWidth = value; }
        public virtual float preferredHeight { get => m_PreferredHeight; set => m_PreferredHeight = value; }
        public virtual float flexibleWidth { get => m_FlexibleWidth; set => m_FlexibleWidth = value; }
        public virtual float flexibleHeight { get => m_FlexibleHeight; set => m_FlexibleHeight = value; }
        public virtual int layoutPriority { get => m_LayoutPriority; set => m_LayoutPriority = value; }
    }

    [DisallowMultipleComponent, ExecuteAlways, RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour, ILayoutElement, ILayoutGroup
    {
        [SerializeField] protected RectOffset m_Padding = new RectOffset();
        [SerializeField] protected TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;
        private readonly float[,] m_Totals = new float[2, 3];
        [System.NonSerialized] private readonly List<RectTransform> m_RectChildren = new List<RectTransform>();

        /// <summary>
        /// These setters assign directly, unlike Unity, where a change goes through SetProperty and
        /// marks the layout dirty.
        /// </summary>
        public RectOffset padding { get => m_Padding; set => m_Padding = value; }
        public TextAnchor childAlignment { get => m_ChildAlignment; set => m_ChildAlignment = value; }
        protected RectTransform rectTransform => transform as RectTransform;
        protected List<RectTransform> rectChildren => m_RectChildren;

        public virtual void CalculateLayoutInputHorizontal()
        {
            m_RectChildren.Clear();
            for (int i = 0; i < rectTransform.childCount; i++)
            {
                var rect = rectTransform.GetChild(i) as RectTransform;
                if (rect == null || !rect.gameObject.activeInHierarchy) continue;
                bool ignored = false;
                foreach (ILayoutIgnorer ig in rect.GetComponents<ILayoutIgnorer>())
                    if ((!(ig is Behaviour b) || b.isActiveAndEnabled) && ig.ignoreLayout) { ignored = true; break; }
                if (!ignored) m_RectChildren.Add(rect);
            }
        }
        public abstract void CalculateLayoutInputVertical();
        public abstract void SetLayoutHorizontal();
        public abstract void SetLayoutVertical();
        public virtual float minWidth => m_Totals[0, 0];
        public virtual float preferredWidth => m_Totals[0, 1];
        public virtual float flexibleWidth => m_Totals[0, 2];
        public virtual float minHeight => m_Totals[1, 0];
        public virtual float preferredHeight => m_Totals[1, 1];
        public virtual float flexibleHeight => m_Totals[1, 2];
        public virtual int layoutPriority => 0;

        protected float GetTotalMinSize(int axis) => m_Totals[axis, 0];
        protected float GetTotalPreferredSize(int axis) => m_Totals[axis, 1];
        protected float GetTotalFlexibleSize(int axis) => m_Totals[axis, 2];
        protected void SetLayoutInputForAxis(float totalMin, float totalPreferred, float totalFlexible, int axis)
        {
            m_Totals[axis, 0] = totalMin; m_Totals[axis, 1] = totalPreferred; m_Totals[axis, 2] = totalFlexible;
        }

        protected float GetAlignmentOnAxis(int axis)
        {
            int a = (int)m_ChildAlignment;
            return axis == 0 ? (a % 3) * 0.5f : (a / 3) * 0.5f;
        }
        protected float GetStartOffset(int axis, float requiredSpaceWithoutPadding)
        {
            float required = requiredSpaceWithoutPadding + (axis == 0 ? padding.horizontal : padding.vertical);
            float available = rectTransform.rect.size[axis];
            return (axis == 0 ? padding.left : padding.top) + (available - required) * GetAlignmentOnAxis(axis);
        }

        // Places a child from the parent's left (axis 0) or top (axis 1) edge.
        protected void SetChildAlongAxis(RectTransform rect, int axis, float pos, float size)
        {
            if (rect == null) return;
            Vector2 aMin = rect.anchorMin, aMax = rect.anchorMax, sd = rect.sizeDelta, ap = rect.anchoredPosition;
            float edge = axis == 0 ? 0f : 1f;
            aMin[axis] = edge; aMax[axis] = edge;
            sd[axis] = size;
            ap[axis] = axis == 0 ? pos + size * rect.pivot.x : -pos - size * (1f - rect.pivot.y);
            rect.anchorMin = aMin; rect.anchorMax = aMax; rect.sizeDelta = sd; rect.anchoredPosition = ap;
        }
        protected void SetChildAlongAxis(RectTransform rect, int axis, float pos)
        {
            if (rect == null) return;
            SetChildAlongAxis(rect, axis, pos, rect.sizeDelta[axis]);
        }

        protected override void OnEnable() { base.OnEnable(); SetDirty(); }
        protected void SetDirty() { if (IsActive()) LayoutRebuilder.MarkLayoutForRebuild(rectTransform); }
        protected void SetProperty<T>(ref T currentValue, T newValue)
        {
            if (Equals(currentValue, newValue)) return;
            currentValue = newValue;
            SetDirty();
        }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] protected float m_Spacing;
        [SerializeField] protected bool m_ChildForceExpandWidth = true, m_ChildForceExpandHeight = true;
        [SerializeField] protected bool m_ChildControlWidth = true, m_ChildControlHeight = true;
        [SerializeField] protected bool m_ChildScaleWidth, m_ChildScaleHeight, m_ReverseArrangement;
        public float spacing { get => m_Spacing; set => SetProperty(ref m_Spacing, value); }

        private void GetChildSizes(RectTransform child, int axis, bool control, bool expand, out float min, out float pref, out float flex)
        {
            if (!control) { min = pref = child.sizeDelta[axis]; flex = 0; }
            else { min = LayoutUtility.GetMinSize(child, axis); pref = LayoutUtility.GetPreferredSize(child, axis); flex = LayoutUtility.GetFlexibleSize(child, axis); }
            if (expand) flex = Mathf.Max(flex, 1);
        }

        protected void CalcAlongAxis(int axis, bool isVertical)
        {
            float pad = axis == 0 ? padding.horizontal : padding.vertical;
            bool control = axis == 0 ? m_ChildControlWidth : m_ChildControlHeight;
            bool expand = axis == 0 ? m_ChildForceExpandWidth : m_ChildForceExpandHeight;
            bool along = isVertical ^ (axis == 0);
            float tMin = pad, tPref = pad, tFlex = 0;
            for (int i = 0; i < rectChildren.Count; i++)
            {
                GetChildSizes(rectChildren[i], axis, control, expand, out float min, out float pref, out float flex);
                float scale = (axis == 0 ? m_ChildScaleWidth : m_ChildScaleHeight) ? rectChildren[i].localScale[axis] : 1f;
                min *= scale; pref *= scale; flex *= scale;
                if (along)
                {
                    float sp = i > 0 ? spacing : 0;
                    tMin += min + sp; tPref += pref + sp; tFlex += flex;
                }
                else { tMin = Mathf.Max(min + pad, tMin); tPref = Mathf.Max(pref + pad, tPref); tFlex = Mathf.Max(flex, tFlex); }
            }
            tPref = Mathf.Max(tMin, tPref);
            SetLayoutInputForAxis(tMin, tPref, tFlex, axis);
        }

        protected void SetChildrenAlongAxis(int axis, bool isVertical)
        {
            float size = rectTransform.rect.size[axis];
            bool control = axis == 0 ? m_ChildControlWidth : m_ChildControlHeight;
            bool expand = axis == 0 ? m_ChildForceExpandWidth : m_ChildForceExpandHeight;
            bool useScale = axis == 0 ? m_ChildScaleWidth : m_ChildScaleHeight;
            float align = GetAlignmentOnAxis(axis);
            bool along = isVertical ^ (axis == 0);
            int n = rectChildren.Count;
            if (!along)
            {
                float inner = size - (axis == 0 ? padding.horizontal : padding.vertical);
                for (int i = 0; i < n; i++)
                {
                    RectTransform child = rectChildren[i];
                    GetChildSizes(child, axis, control, expand, out float min, out float pref, out float flex);
                    float scale = useScale ? child.localScale[axis] : 1f;
                    float req = Mathf.Clamp(inner, min, flex > 0 ? size : pref);
                    float start = GetStartOffset(axis, req * scale);
                    // The child's scale is not used when placing it, unlike Unity, which offsets
                    // by size × pivot × scale when child scaling is on. For example, with size
                    // 100, pivot 0.5, scale 2 and pos 10, Unity gives anchoredPosition 110 and
                    // this stub gives 60.
                    if (control) SetChildAlongAxis(child, axis, start, req); else SetChildAlongAxis(child, axis, start + (req - child.sizeDelta[axis]) * align);
                }
                return;
            }
            float pos = axis == 0 ? padding.left : padding.top;
            float itemFlexMult = 0, minMaxLerp = 0;
            float surplus = size - GetTotalPreferredSize(axis);
            if (surplus > 0)
            {
                if (GetTotalFlexibleSize(axis) == 0) pos = GetStartOffset(axis, GetTotalPreferredSize(axis) - (axis == 0 ? padding.horizontal : padding.vertical));
                else itemFlexMult = surplus / GetTotalFlexibleSize(axis);
            }
            if (GetTotalMinSize(axis) != GetTotalPreferredSize(axis))
                minMaxLerp = Mathf.Clamp01((size - GetTotalMinSize(axis)) / (GetTotalPreferredSize(axis) - GetTotalMinSize(axis)));
            for (int k = 0; k < n; k++)
            {
                RectTransform child = rectChildren[m_ReverseArrangement ? n - 1 - k : k];
                GetChildSizes(child, axis, control, expand, out float min, out float pref, out float flex);
                float scale = useScale ? child.localScale[axis] : 1f;
                float childSize = Mathf.Lerp(min, pref, minMaxLerp) + flex * itemFlexMult;
                // The same scale difference applies here: the position ignores the child's scale,
                // though the advance of pos below does use it.
                if (control) SetChildAlongAxis(child, axis, pos, childSize);
                else SetChildAlongAxis(child, axis, pos + (childSize - child.sizeDelta[axis]) * align);
                pos += childSize * scale + spacing;
            }
        }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        public override void CalculateLayoutInputHorizontal() { base.CalculateLayoutInputHorizontal(); CalcAlongAxis(0, false); }
        public override void CalculateLayoutInputVertical() => CalcAlongAxis(1, false);
        public override void SetLayoutHorizontal() => SetChildrenAlongAxis(0, false);
        public override void SetLayoutVertical() => SetChildrenAlongAxis(1, false);
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        public override void CalculateLayoutInputHorizontal() { base.CalculateLayoutInputHorizontal(); CalcAlongAxis(0, true); }
        public override void CalculateLayoutInputVertical() => CalcAlongAxis(1, true);
        public override void SetLayoutHorizontal() => SetChildrenAlongAxis(0, true);
        public override void SetLayoutVertical() => SetChildrenAlongAxis(1, true);
    }

    public class GridLayoutGroup : LayoutGroup
    {
        /// <summary>
        /// Only UpperLeft exists here, while Unity also has UpperRight, LowerLeft and LowerRight,
        /// so for any named value the corner mirroring in SetCells keeps cornerX and cornerY at 0.
        /// </summary>
        public enum Corner { UpperLeft = 0 }
        /// <summary>
        /// Unity also has Vertical; with only Horizontal named, no named value reaches the
        /// column-first branches in SetCells.
        /// </summary>
        public enum Axis { Horizontal }
        public enum Constraint { Flexible, FixedColumnCount, FixedRowCount }
        [SerializeField] protected Corner m_StartCorner = Corner.UpperLeft;
        [SerializeField] protected Axis m_StartAxis = Axis.Horizontal;
        [SerializeField] protected Vector2 m_CellSize = new Vector2(100, 100);
        [SerializeField] protected Vector2 m_Spacing = Vector2.zero;
        [SerializeField] protected Constraint m_Constraint = Constraint.Flexible;
        [SerializeField] protected int m_ConstraintCount = 2;

        public override void CalculateLayoutInputHorizontal()
        {
            base.CalculateLayoutInputHorizontal();
            int n = rectChildren.Count, minCols, prefCols;
            if (m_Constraint == Constraint.FixedColumnCount) minCols = prefCols = m_ConstraintCount;
            else if (m_Constraint == Constraint.FixedRowCount) minCols = prefCols = Mathf.CeilToInt(n / (float)m_ConstraintCount - 0.001f);
            else { minCols = 1; prefCols = Mathf.CeilToInt(Mathf.Sqrt(n)); }
            SetLayoutInputForAxis(padding.horizontal + (m_CellSize.x + m_Spacing.x) * minCols - m_Spacing.x,
                padding.horizontal + (m_CellSize.x + m_Spacing.x) * prefCols - m_Spacing.x, -1, 0);
        }

        public override void CalculateLayoutInputVertical()
        {
            int n = rectChildren.Count, rows;
            if (m_Constraint == Constraint.FixedColumnCount) rows = Mathf.CeilToInt(n / (float)m_ConstraintCount - 0.001f);
            else if (m_Constraint == Constraint.FixedRowCount) rows = m_ConstraintCount;
            else
            {
                float width = rectTransform.rect.width;
                int cols = Mathf.Max(1, Mathf.FloorToInt((width - padding.horizontal + m_Spacing.x + 0.001f) / (m_CellSize.x + m_Spacing.x)));
                rows = Mathf.CeilToInt(n / (float)cols);
            }
            float h = padding.vertical + (m_CellSize.y + m_Spacing.y) * rows - m_Spacing.y;
            SetLayoutInputForAxis(h, h, -1, 1);
        }

        public override void SetLayoutHorizontal() => SetCells(0);
        public override void SetLayoutVertical() => SetCells(1);

        /// <summary>
        /// Unity's horizontal pass only sets anchors and cell size and places both axes in the
        /// vertical pass; here each pass places its own axis, which ends the same after a full
        /// rebuild.
        /// </summary>
        private void SetCells(int axis)
        {
            int n = rectChildren.Count;
            if (n == 0) return;
            Vector2 size = rectTransform.rect.size;
            int cellsX, cellsY;
            if (m_Constraint == Constraint.FixedColumnCount) { cellsX = m_ConstraintCount; cellsY = Mathf.CeilToInt(n / (float)cellsX - 0.001f); }
            else if (m_Constraint == Constraint.FixedRowCount) { cellsY = m_ConstraintCount; cellsX = Mathf.CeilToInt(n / (float)cellsY - 0.001f); }
            else
            {
                cellsX = m_CellSize.x + m_Spacing.x <= 0 ? int.MaxValue : Mathf.Max(1, Mathf.FloorToInt((size.x - padding.horizontal + m_Spacing.x + 0.001f) / (m_CellSize.x + m_Spacing.x)));
                cellsY = m_CellSize.y + m_Spacing.y <= 0 ? int.MaxValue : Mathf.Max(1, Mathf.FloorToInt((size.y - padding.vertical + m_Spacing.y + 0.001f) / (m_CellSize.y + m_Spacing.y)));
            }
            int cornerX = (int)m_StartCorner % 2, cornerY = (int)m_StartCorner / 2;
            int perLine, actualX, actualY;
            if (m_StartAxis == Axis.Horizontal) { perLine = cellsX; actualX = Mathf.Clamp(cellsX, 1, n); actualY = Mathf.Clamp(cellsY, 1, Mathf.CeilToInt(n / (float)perLine)); }
            else { perLine = cellsY; actualY = Mathf.Clamp(cellsY, 1, n); actualX = Mathf.Clamp(cellsX, 1, Mathf.CeilToInt(n / (float)perLine)); }
            Vector2 required = new Vector2(actualX * m_CellSize.x + (actualX - 1) * m_Spacing.x, actualY * m_CellSize.y + (actualY - 1) * m_Spacing.y);
            Vector2 start = new Vector2(GetStartOffset(0, required.x), GetStartOffset(1, required.y));
            for (int i = 0; i < n; i++)
            {
                int px, py;
                if (m_StartAxis == Axis.Horizontal) { px = i % perLine; py = i / perLine; }
                else { px = i / perLine; py = i % perLine; }
                if (cornerX == 1) px = actualX - 1 - px;
                if (cornerY == 1) py = actualY - 1 - py;
                if (axis == 0) SetChildAlongAxis(rectChildren[i], 0, start.x + (m_CellSize.x + m_Spacing.x) * px, m_CellSize.x);
                else SetChildAlongAxis(rectChildren[i], 1, start.y + (m_CellSize.y + m_Spacing.y) * py, m_CellSize.y);
            }
        }
    }

    [ExecuteAlways, RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : UIBehaviour, ILayoutSelfController
    {
        /// <summary>
        /// Unity's FitMode also has PreferredSize; with only these two values, no named value
        /// reaches the preferred-size branch in Fit.
        /// </summary>
        public enum FitMode { Unconstrained, MinSize }
        [SerializeField] protected FitMode m_HorizontalFit = FitMode.Unconstrained;
        [SerializeField] protected FitMode m_VerticalFit = FitMode.Unconstrained;
        /// <summary>
        /// These setters only store the mode, unlike Unity, where a change marks the layout for
        /// rebuild.
        /// </summary>
        public FitMode horizontalFit { get => m_HorizontalFit; set => m_HorizontalFit = value; }
        public FitMode verticalFit { get => m_VerticalFit; set => m_VerticalFit = value; }

        private void Fit(int axis)
        {
            var rect = transform as RectTransform;
            FitMode fit = axis == 0 ? m_HorizontalFit : m_VerticalFit;
            if (rect == null || fit == FitMode.Unconstrained) return;
            float size = fit == FitMode.MinSize ? LayoutUtility.GetMinSize(rect, axis) : LayoutUtility.GetPreferredSize(rect, axis);
            rect.SetSizeWithCurrentAnchors((RectTransform.Axis)axis, size);
        }
        public virtual void SetLayoutHorizontal() => Fit(0);
        public virtual void SetLayoutVertical() => Fit(1);
    }
}
