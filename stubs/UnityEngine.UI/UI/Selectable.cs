// Stand-in for UnityEngine.UI: Selectable (state, navigation, selection through the event system) and its value types.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [System.Serializable]
    public struct Navigation : System.IEquatable<Navigation>
    {
        [System.Flags]
        public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }
        [SerializeField] private Mode m_Mode;
        [SerializeField] private bool m_WrapAround;
        [SerializeField] private Selectable m_SelectOnUp, m_SelectOnDown, m_SelectOnLeft, m_SelectOnRight;
        public Mode mode { get => m_Mode; set => m_Mode = value; }
        public bool wrapAround { get => m_WrapAround; set => m_WrapAround = value; }
        public Selectable selectOnUp { get => m_SelectOnUp; set => m_SelectOnUp = value; }
        public Selectable selectOnDown { get => m_SelectOnDown; set => m_SelectOnDown = value; }
        public Selectable selectOnLeft { get => m_SelectOnLeft; set => m_SelectOnLeft = value; }
        public Selectable selectOnRight { get => m_SelectOnRight; set => m_SelectOnRight = value; }
        public static Navigation defaultNavigation => new Navigation { m_Mode = Mode.Automatic };
        public bool Equals(Navigation o) => mode == o.mode && selectOnUp == o.selectOnUp && selectOnDown == o.selectOnDown && selectOnLeft == o.selectOnLeft && selectOnRight == o.selectOnRight;
    }

    [System.Serializable]
    public struct ColorBlock : System.IEquatable<ColorBlock>
    {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }
        public Color pressedColor { get; set; }
        public Color selectedColor { get; set; }
        public Color disabledColor { get; set; }
        public float colorMultiplier { get; set; }
        public float fadeDuration { get; set; }
        public static ColorBlock defaultColorBlock => new ColorBlock
        {
            normalColor = Color.white, highlightedColor = new Color(0.96f, 0.96f, 0.96f, 1f), pressedColor = new Color(0.78f, 0.78f, 0.78f, 1f),
            selectedColor = new Color(0.96f, 0.96f, 0.96f, 1f), disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f), colorMultiplier = 1f, fadeDuration = 0.1f
        };
        public bool Equals(ColorBlock o) => normalColor == o.normalColor && highlightedColor == o.highlightedColor && pressedColor == o.pressedColor
            && selectedColor == o.selectedColor && disabledColor == o.disabledColor && colorMultiplier == o.colorMultiplier && fadeDuration == o.fadeDuration;
    }

    [SelectionBase, DisallowMultipleComponent]
    public class Selectable : UIBehaviour, IMoveHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        /// <summary>
        /// Only ColorTint exists, unlike Unity's None, ColorTint, SpriteSwap and Animation, so no
        /// named value turns the transition off.
        /// </summary>
        public enum Transition { ColorTint }
        protected enum SelectionState { Normal, Highlighted, Pressed, Selected, Disabled }

        protected static Selectable[] s_Selectables = new Selectable[10];
        protected static int s_SelectableCount;

        [SerializeField] private Navigation m_Navigation = Navigation.defaultNavigation;
        [SerializeField] private Transition m_Transition = Transition.ColorTint;
        [SerializeField] private ColorBlock m_Colors = ColorBlock.defaultColorBlock;
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private Graphic m_TargetGraphic;
        [System.NonSerialized] private int m_CurrentIndex = -1;

        public Navigation navigation { get => m_Navigation; set => m_Navigation = value; }
        public ColorBlock colors { get => m_Colors; set { m_Colors = value; OnSetProperty(); } }
        public Graphic targetGraphic { get => m_TargetGraphic; set { m_TargetGraphic = value; OnSetProperty(); } }
        public bool interactable
        {
            get => m_Interactable;
            set
            {
                if (m_Interactable == value) return;
                m_Interactable = value;
                if (!m_Interactable && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
                    EventSystem.current.SetSelectedGameObject(null);
                OnSetProperty();
            }
        }

        [field: System.NonSerialized] protected bool isPointerInside { get; set; }
        [field: System.NonSerialized] protected bool isPointerDown { get; set; }
        [field: System.NonSerialized] protected bool hasSelection { get; set; }

        protected SelectionState currentSelectionState
        {
            get
            {
                if (!IsInteractable()) return SelectionState.Disabled;
                if (isPointerDown) return SelectionState.Pressed;
                if (hasSelection) return SelectionState.Selected;
                if (isPointerInside) return SelectionState.Highlighted;
                return SelectionState.Normal;
            }
        }

        public virtual bool IsInteractable()
        {
            if (!m_Interactable) return false;
            for (Transform t = transform; t != null; t = t.parent)
                foreach (CanvasGroup g in t.GetComponents<CanvasGroup>())
                {
                    if (!g.enabled) continue;
                    if (!g.interactable) return false;
                    if (g.ignoreParentGroups) return true;
                }
            return true;
        }

        protected override void Awake() { if (m_TargetGraphic == null) m_TargetGraphic = GetComponent<Graphic>(); }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (s_SelectableCount == s_Selectables.Length) System.Array.Resize(ref s_Selectables, s_Selectables.Length * 2);
            m_CurrentIndex = s_SelectableCount;
            s_Selectables[s_SelectableCount++] = this;
            if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject) hasSelection = true;
            isPointerDown = false;
            DoStateTransition(currentSelectionState, true);
        }

        protected override void OnDisable()
        {
            s_SelectableCount--;
            if (m_CurrentIndex >= 0 && m_CurrentIndex <= s_SelectableCount)
            {
                s_Selectables[m_CurrentIndex] = s_Selectables[s_SelectableCount];
                s_Selectables[m_CurrentIndex].m_CurrentIndex = m_CurrentIndex;
            }
            s_Selectables[s_SelectableCount] = null;
            m_CurrentIndex = -1;
            isPointerInside = isPointerDown = hasSelection = false;
            // Unity instead resets a colour-tint target straight to white when it is disabled;
            // this stub applies the normal (or disabled) colour multiplied by colorMultiplier.
            DoStateTransition(currentSelectionState, true);
            base.OnDisable();
        }

        private void OnSetProperty() => DoStateTransition(currentSelectionState, false);

        // Only colour tint reaches the target graphic's renderer; sprites and animations draw nothing here.
        protected virtual void DoStateTransition(SelectionState state, bool instant)
        {
            // Unity also returns early when the game object is not active in the hierarchy; this
            // stub tints the graphic regardless, including from OnDisable.
            if (m_Transition != Transition.ColorTint || m_TargetGraphic == null) return;
            Color c = state switch
            {
                SelectionState.Highlighted => m_Colors.highlightedColor,
                SelectionState.Pressed => m_Colors.pressedColor,
                SelectionState.Selected => m_Colors.selectedColor,
                SelectionState.Disabled => m_Colors.disabledColor,
                _ => m_Colors.normalColor
            };
            m_TargetGraphic.CrossFadeColor(c * m_Colors.colorMultiplier, instant ? 0f : m_Colors.fadeDuration, true, true);
        }

        private Vector3 Center()
        {
            var rt = transform as RectTransform;
            return rt != null ? rt.TransformPoint(rt.rect.center) : transform.position;
        }

        public Selectable FindSelectable(Vector3 dir)
        {
            dir = dir.normalized;
            // Distances are measured from this object's centre, unlike Unity, which starts from
            // the point on its rect edge in the move direction, so picks can differ for wide or
            // tall elements.
            Vector3 pos = Center();
            float best = float.NegativeInfinity, bestFurthest = 0f;
            Selectable bestPick = null, furthest = null;
            bool wrap = m_Navigation.wrapAround && (m_Navigation.mode == Navigation.Mode.Vertical || m_Navigation.mode == Navigation.Mode.Horizontal);
            for (int i = 0; i < s_SelectableCount; i++)
            {
                Selectable sel = s_Selectables[i];
                if (sel == this || !sel.IsInteractable() || sel.navigation.mode == Navigation.Mode.None) continue;
                Vector3 d = sel.Center() - pos;
                float dot = Vector3.Dot(dir, d);
                if (wrap && dot < 0f)
                {
                    float far = -dot * d.sqrMagnitude;
                    if (far > bestFurthest) { bestFurthest = far; furthest = sel; }
                    continue;
                }
                if (dot <= 0f) continue;
                float score = dot / d.sqrMagnitude;
                if (score > best) { best = score; bestPick = sel; }
            }
            return wrap && bestPick == null ? furthest : bestPick;
        }

        private Selectable Find(Navigation.Mode axis, Selectable explicitPick, Vector3 dir)
        {
            if (m_Navigation.mode == Navigation.Mode.Explicit) return explicitPick;
            if ((m_Navigation.mode & axis) != 0) return FindSelectable(transform.rotation * dir);
            return null;
        }
        public virtual Selectable FindSelectableOnLeft() => Find(Navigation.Mode.Horizontal, m_Navigation.selectOnLeft, Vector3.left);
        public virtual Selectable FindSelectableOnRight() => Find(Navigation.Mode.Horizontal, m_Navigation.selectOnRight, Vector3.right);
        public virtual Selectable FindSelectableOnUp() => Find(Navigation.Mode.Vertical, m_Navigation.selectOnUp, Vector3.up);
        public virtual Selectable FindSelectableOnDown() => Find(Navigation.Mode.Vertical, m_Navigation.selectOnDown, Vector3.down);

        private void Navigate(AxisEventData eventData, Selectable sel)
        {
            if (sel != null && sel.IsActive()) eventData.selectedObject = sel.gameObject;
        }

        public virtual void OnMove(AxisEventData eventData)
        {
            switch (eventData.moveDir)
            {
                case MoveDirection.Right: Navigate(eventData, FindSelectableOnRight()); break;
                case MoveDirection.Up: Navigate(eventData, FindSelectableOnUp()); break;
                case MoveDirection.Left: Navigate(eventData, FindSelectableOnLeft()); break;
                case MoveDirection.Down: Navigate(eventData, FindSelectableOnDown()); break;
            }
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            if (IsInteractable() && m_Navigation.mode != Navigation.Mode.None && EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(gameObject, eventData);
            isPointerDown = true;
            DoStateTransition(currentSelectionState, false);
        }
        public virtual void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            isPointerDown = false;
            DoStateTransition(currentSelectionState, false);
        }
        public virtual void OnPointerEnter(PointerEventData eventData) { isPointerInside = true; DoStateTransition(currentSelectionState, false); }
        public virtual void OnPointerExit(PointerEventData eventData) { isPointerInside = false; DoStateTransition(currentSelectionState, false); }
        public virtual void OnSelect(BaseEventData eventData) { hasSelection = true; DoStateTransition(currentSelectionState, false); }
        public virtual void OnDeselect(BaseEventData eventData) { hasSelection = false; DoStateTransition(currentSelectionState, false); }

        public virtual void Select()
        {
            if (EventSystem.current == null || EventSystem.current.alreadySelecting) return;
            EventSystem.current.SetSelectedGameObject(gameObject);
        }
    }
}
