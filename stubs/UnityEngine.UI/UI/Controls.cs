// Stand-in for UnityEngine.UI: Button, Toggle, ToggleGroup, Slider, ScrollRect, Dropdown, InputField keep state and raise their events.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [System.Serializable] public class ButtonClickedEvent : UnityEvent { }
        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }

        private void Press()
        {
            if (!IsActive() || !IsInteractable()) return;
            m_OnClick.Invoke();
        }
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            Press();
        }
        public virtual void OnSubmit(BaseEventData eventData) => Press();
    }

    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [System.Serializable] public class ToggleEvent : UnityEvent<bool> { }

        public Graphic graphic;
        public ToggleEvent onValueChanged = new ToggleEvent();
        [SerializeField] private ToggleGroup m_Group;
        [SerializeField] private bool m_IsOn;

        public bool isOn { get => m_IsOn; set => Set(value, true); }
        public void SetIsOnWithoutNotify(bool value) => Set(value, false);

        private void SetToggleGroup(ToggleGroup newGroup, bool setMemberValue)
        {
            if (m_Group != null) m_Group.UnregisterToggle(this);
            if (setMemberValue) m_Group = newGroup;
            if (newGroup != null && IsActive()) newGroup.RegisterToggle(this);
            if (newGroup != null && m_IsOn && IsActive()) newGroup.NotifyToggleOn(this);
        }

        private void Set(bool value, bool sendCallback)
        {
            if (m_IsOn == value) return;
            m_IsOn = value;
            if (m_Group != null && m_Group.isActiveAndEnabled && IsActive())
            {
                if (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff))
                {
                    m_IsOn = true;
                    m_Group.NotifyToggleOn(this, sendCallback);
                }
            }
            if (graphic != null) graphic.CrossFadeAlpha(m_IsOn ? 1f : 0f, 0f, true);
            if (sendCallback) onValueChanged.Invoke(m_IsOn);
        }

        private void InternalToggle()
        {
            if (!IsActive() || !IsInteractable()) return;
            isOn = !isOn;
        }
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            InternalToggle();
        }
        public virtual void OnSubmit(BaseEventData eventData) => InternalToggle();


        protected override void OnEnable()
        {
            base.OnEnable();
            SetToggleGroup(m_Group, false);
            if (graphic != null) graphic.CrossFadeAlpha(m_IsOn ? 1f : 0f, 0f, true);
        }
        protected override void OnDisable() { SetToggleGroup(null, false); base.OnDisable(); }
    }

    [DisallowMultipleComponent]
    public class ToggleGroup : UIBehaviour
    {
        [SerializeField] private bool m_AllowSwitchOff;
        [System.NonSerialized] protected List<Toggle> m_Toggles = new List<Toggle>();
        public bool allowSwitchOff { get => m_AllowSwitchOff; set => m_AllowSwitchOff = value; }

        public void NotifyToggleOn(Toggle toggle, bool sendCallback = true)
        {
            foreach (Toggle t in m_Toggles.ToArray())
            {
                if (t == toggle) continue;
                if (sendCallback) t.isOn = false; else t.SetIsOnWithoutNotify(false);
            }
        }
        public void UnregisterToggle(Toggle toggle) => m_Toggles.Remove(toggle);
        public void RegisterToggle(Toggle toggle) { if (!m_Toggles.Contains(toggle)) m_Toggles.Add(toggle); }
        public void EnsureValidState()
        {
            if (!allowSwitchOff && !AnyTogglesOn() && m_Toggles.Count != 0) { m_Toggles[0].isOn = true; NotifyToggleOn(m_Toggles[0]); }
            Toggle first = null;
            foreach (Toggle t in m_Toggles)
                if (t.isOn) { if (first == null) first = t; else t.isOn = false; }
        }
        public bool AnyTogglesOn() => m_Toggles.Exists(t => t.isOn);
        protected override void Start() { EnsureValidState(); base.Start(); }
        protected override void OnEnable() { EnsureValidState(); base.OnEnable(); }
    }

    public class Slider : Selectable, IDragHandler, IInitializePotentialDragHandler
    {
        public enum Direction { LeftToRight, RightToLeft, TopToBottom }
        [System.Serializable] public class SliderEvent : UnityEvent<float> { }

                [SerializeField] private Direction m_Direction = Direction.LeftToRight;
        [SerializeField] private float m_MinValue = 0f, m_MaxValue = 1f;
        [SerializeField] private bool m_WholeNumbers;
        [SerializeField] protected float m_Value;
        [SerializeField] private SliderEvent m_OnValueChanged = new SliderEvent();

        public float maxValue { get => m_MaxValue; set { m_MaxValue = value; Set(m_Value); } }
        public SliderEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public virtual float value { get => m_WholeNumbers ? Mathf.Round(m_Value) : m_Value; set => Set(value); }

        private float ClampValue(float input)
        {
            float v = Mathf.Clamp(input, m_MinValue, m_MaxValue);
            return m_WholeNumbers ? Mathf.Round(v) : v;
        }
        protected virtual void Set(float input, bool sendCallback = true)
        {
            float v = ClampValue(input);
            if (m_Value == v) return;
            m_Value = v;
            if (sendCallback) m_OnValueChanged.Invoke(v);
        }
        private float StepSize => m_WholeNumbers ? 1f : (m_MaxValue - m_MinValue) * 0.1f;
        private bool Horizontal => m_Direction == Direction.LeftToRight || m_Direction == Direction.RightToLeft;
        private bool Reversed => m_Direction == Direction.RightToLeft || m_Direction == Direction.TopToBottom;

        /// <summary>
        /// Unity changes the value only when no selectable lies in that direction, and otherwise
        /// navigates to it. Here a matching axis always changes the value. For example, Left on a
        /// LeftToRight slider with range 0 to 1 subtracts 0.1.
        /// </summary>
        public override void OnMove(AxisEventData eventData)
        {
            if (!IsActive() || !IsInteractable()) { base.OnMove(eventData); return; }
            float sign = 0f;
            switch (eventData.moveDir)
            {
                case MoveDirection.Left: if (Horizontal) sign = Reversed ? 1 : -1; break;
                case MoveDirection.Right: if (Horizontal) sign = Reversed ? -1 : 1; break;
                case MoveDirection.Up: if (!Horizontal) sign = Reversed ? -1 : 1; break;
                case MoveDirection.Down: if (!Horizontal) sign = Reversed ? 1 : -1; break;
            }
            if (sign != 0f) Set(value + sign * StepSize); else base.OnMove(eventData);
        }
        /// <summary>
        /// The body is empty here, so dragging never moves the value. Unity sets the value from the
        /// pointer position.
        /// </summary>
        public virtual void OnDrag(PointerEventData eventData) { }
        public virtual void OnInitializePotentialDrag(PointerEventData eventData) { eventData.useDragThreshold = false; }
    }

    [SelectionBase, DisallowMultipleComponent, RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IEndDragHandler, IDragHandler, IScrollHandler
    {
        public enum MovementType { Elastic, Clamped }
        [System.Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }

        [SerializeField] private RectTransform m_Content, m_Viewport;
        [SerializeField] private bool m_Horizontal = true, m_Vertical = true;
        [SerializeField] private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();
        private Vector2 m_Stored = new Vector2(0f, 1f);

        public RectTransform content { get => m_Content; set => m_Content = value; }
        public RectTransform viewport { get => m_Viewport; set => m_Viewport = value; }
        public bool horizontal { get => m_Horizontal; set => m_Horizontal = value; }
        public bool vertical { get => m_Vertical; set => m_Vertical = value; }
        public MovementType movementType { get; set; } = MovementType.Elastic;
        public float scrollSensitivity { get; set; } = 1f;
        public Vector2 velocity { get; set; }
        public ScrollRectEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public RectTransform viewRect => m_Viewport != null ? m_Viewport : (RectTransform)transform;

        private float Range(int axis)
        {
            if (m_Content == null) return 0f;
            Vector2 c = m_Content.rect.size, v = viewRect.rect.size;
            return c[axis] - v[axis];
        }
        // Content moves up (positive y) to show lower parts: 1 is the top, 0 the bottom; 0 is the left edge, 1 the right.
        private float GetNormalized(int axis)
        {
            float range = Range(axis);
            // When the content is no larger than the view, this stub returns the last value set.
            // Unity returns 0 or 1 from the content and view bounds.
            if (range <= 0f) return m_Stored[axis];
            float p = m_Content.anchoredPosition[axis];
            return axis == 0 ? Mathf.Clamp01(-p / range) : Mathf.Clamp01(1f - p / range);
        }
        /// <summary>
        /// onValueChanged fires at once here, from this method, from OnScroll and from OnDrag, even
        /// when nothing moved. Unity raises it from LateUpdate once the position has changed.
        /// </summary>
        public void SetNormalizedPosition(float value, int axis)
        {
            float old = GetNormalized(axis);
            Vector2 s = m_Stored; s[axis] = value; m_Stored = s;
            float range = Range(axis);
            if (range > 0f)
            {
                Vector2 p = m_Content.anchoredPosition;
                p[axis] = axis == 0 ? -value * range : (1f - value) * range;
                m_Content.anchoredPosition = p;
            }
            if (!Mathf.Approximately(old, GetNormalized(axis))) m_OnValueChanged.Invoke(normalizedPosition);
        }
        public float horizontalNormalizedPosition { get => GetNormalized(0); set => SetNormalizedPosition(value, 0); }
        public float verticalNormalizedPosition { get => GetNormalized(1); set => SetNormalizedPosition(value, 1); }
        public Vector2 normalizedPosition
        {
            get => new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition);
            set { SetNormalizedPosition(value.x, 0); SetNormalizedPosition(value.y, 1); }
        }

        public virtual void OnScroll(PointerEventData data)
        {
            if (!IsActive() || m_Content == null) return;
            // With only one axis enabled, Unity moves that axis by the larger of both wheel
            // deltas. Here the delta of the disabled axis is simply dropped.
            Vector2 d = data.scrollDelta; d.y *= -1;
            Vector2 p = m_Content.anchoredPosition;
            if (m_Vertical) p.y += d.y * scrollSensitivity;
            if (m_Horizontal) p.x += d.x * scrollSensitivity;
            if (movementType == MovementType.Clamped)
            {
                p.x = Mathf.Clamp(p.x, -Mathf.Max(0f, Range(0)), 0f);
                p.y = Mathf.Clamp(p.y, 0f, Mathf.Max(0f, Range(1)));
            }
            m_Content.anchoredPosition = p;
            m_OnValueChanged.Invoke(normalizedPosition);
        }
        public virtual void OnInitializePotentialDrag(PointerEventData eventData) => velocity = Vector2.zero;
        public virtual void OnBeginDrag(PointerEventData eventData) { }
        public virtual void OnEndDrag(PointerEventData eventData) { }
        /// <summary>
        /// This adds the raw pointer delta. Unity converts the pointer into the content's local
        /// space from the drag start recorded in OnBeginDrag, and resists movement past the edges
        /// when Elastic.
        /// </summary>
        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!IsActive() || m_Content == null || eventData.button != PointerEventData.InputButton.Left) return;
            Vector2 p = m_Content.anchoredPosition, d = eventData.delta;
            if (m_Horizontal) p.x += d.x;
            if (m_Vertical) p.y += d.y;
            m_Content.anchoredPosition = p;
            m_OnValueChanged.Invoke(normalizedPosition);
        }
    }

    public class Dropdown : Selectable, IPointerClickHandler, ISubmitHandler, ICancelHandler
    {
        [System.Serializable]
        public class OptionData
        {
            [SerializeField] private string m_Text;
            [SerializeField] private Sprite m_Image;
            public OptionData() { }
            public string text { get => m_Text; set => m_Text = value; }
            public Sprite image { get => m_Image; set => m_Image = value; }
        }
        [System.Serializable] public class OptionDataList { public List<OptionData> options { get; set; } = new List<OptionData>(); }
        [System.Serializable] public class DropdownEvent : UnityEvent<int> { }

        [SerializeField] private Text m_CaptionText;
        [SerializeField] private Image m_CaptionImage;
        [SerializeField] private int m_Value;
        [SerializeField] private OptionDataList m_Options = new OptionDataList();
        [SerializeField] private DropdownEvent m_OnValueChanged = new DropdownEvent();
        [System.NonSerialized] private bool m_Expanded;

        public List<OptionData> options { get => m_Options.options; set { m_Options.options = value; RefreshShownValue(); } }
        public int value { get => m_Value; set => Set(value); }

        private void Set(int v, bool sendCallback = true)
        {
            if (v == m_Value || options.Count == 0) return;
            m_Value = Mathf.Clamp(v, 0, options.Count - 1);
            RefreshShownValue();
            if (sendCallback) m_OnValueChanged.Invoke(m_Value);
        }
        public void RefreshShownValue()
        {
            // An index past the end shows an empty caption here. Unity clamps the index and shows
            // the last option.
            OptionData data = m_Value >= 0 && m_Value < options.Count ? options[m_Value] : new OptionData();
            if (m_CaptionText != null) m_CaptionText.text = data.text ?? "";
            if (m_CaptionImage != null) { m_CaptionImage.sprite = data.image; m_CaptionImage.enabled = data.image != null; }
        }
        /// <summary>
        /// This only sets a flag here. Unity builds and shows the option list.
        /// </summary>
        public void Show() { if (IsActive() && IsInteractable()) m_Expanded = true; }
        public void Hide() => m_Expanded = false;
        public virtual void OnPointerClick(PointerEventData eventData) => Show();
        public virtual void OnSubmit(BaseEventData eventData) => Show();
        public virtual void OnCancel(BaseEventData eventData) => Hide();
    }

    public class InputField : Selectable, IUpdateSelectedHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerClickHandler, ISubmitHandler
    {
        [System.Serializable] public class SubmitEvent : UnityEvent<string> { }
        [System.Serializable] public class EndEditEvent : UnityEvent<string> { }
        [System.Serializable] public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] protected Text m_TextComponent;
        [SerializeField] protected Graphic m_Placeholder;
        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] private int m_CharacterLimit;
        [System.NonSerialized] private bool m_Focused;
        [System.NonSerialized] private int m_Caret;

        public SubmitEvent onSubmit { get; set; } = new SubmitEvent();
        public EndEditEvent onEndEdit { get; set; } = new EndEditEvent();
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public string text { get => m_Text; set => SetText(value, true); }

        protected void SetText(string value, bool sendCallback)
        {
            value ??= string.Empty;
            if (m_CharacterLimit > 0 && value.Length > m_CharacterLimit) value = value.Substring(0, m_CharacterLimit);
            if (m_Text == value) return;
            m_Text = value;
            if (m_Caret > m_Text.Length) m_Caret = m_Text.Length;
            if (m_TextComponent != null) m_TextComponent.text = m_Text;
            if (m_Placeholder != null) m_Placeholder.enabled = m_Text.Length == 0;
            if (sendCallback) onValueChanged.Invoke(m_Text);
        }

        /// <summary>
        /// This focuses at once with the caret at the end. Unity also needs a text component with a
        /// font, and activates on the next update.
        /// </summary>
        public void ActivateInputField() { if (IsActive() && IsInteractable()) { m_Focused = true; m_Caret = m_Text.Length; } }
        public void DeactivateInputField()
        {
            if (!m_Focused) return;
            m_Focused = false;
            onEndEdit.Invoke(m_Text);
        }
        public override void OnSelect(BaseEventData eventData) { base.OnSelect(eventData); ActivateInputField(); }
        public override void OnDeselect(BaseEventData eventData) { DeactivateInputField(); base.OnDeselect(eventData); }
        /// <summary>
        /// Unity's OnSubmit only schedules focus for an unfocused field. Here a focused field also
        /// raises onSubmit and then onEndEdit.
        /// </summary>
        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (!IsActive() || !IsInteractable()) return;
            if (m_Focused) { onSubmit.Invoke(m_Text); DeactivateInputField(); } else ActivateInputField();
        }
        public virtual void OnPointerClick(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) ActivateInputField(); }
        /// <summary>
        /// The body is empty here, so typed keys and drags never change text or selection. Text
        /// changes only through the text property.
        /// </summary>
        public virtual void OnUpdateSelected(BaseEventData eventData) { }
        public virtual void OnBeginDrag(PointerEventData eventData) { }
        public virtual void OnDrag(PointerEventData eventData) { }
        public virtual void OnEndDrag(PointerEventData eventData) { }
    }
}
