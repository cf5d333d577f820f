// Stand-in for Unity.TextMeshPro: TMP_InputField and TMP_Dropdown keep their state and raise their events (a field turned off ends its edit).
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable, IUpdateSelectedHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerClickHandler, ISubmitHandler, ICancelHandler
    {
        [System.Serializable] public class SubmitEvent : UnityEvent<string> { }
        [System.Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [System.Serializable] public class SelectionEvent : UnityEvent<string> { }

        [SerializeField] protected TMP_Text m_TextComponent;
        [SerializeField] protected Graphic m_Placeholder;
        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] protected int m_CharacterLimit;
        [System.NonSerialized] private bool m_Focused;
        [System.NonSerialized] private int m_Caret;

        public TMP_Text textComponent { get => m_TextComponent; set => m_TextComponent = value; }
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public SubmitEvent onSubmit { get; set; } = new SubmitEvent();
        public SelectionEvent onSelect { get; set; } = new SelectionEvent();
        public SelectionEvent onDeselect { get; set; } = new SelectionEvent();
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public int characterLimit { get => m_CharacterLimit; set { m_CharacterLimit = Mathf.Max(0, value); if (m_CharacterLimit > 0 && m_Text.Length > m_CharacterLimit) text = m_Text; } }
        public int caretPosition { get => m_Caret; set => m_Caret = Mathf.Clamp(value, 0, m_Text.Length); }
        public string text { get => m_Text; set => SetText(value, true); }

        protected void SetText(string value, bool sendCallback = true)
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

        public void ActivateInputField()
        {
            if (!IsActive() || !IsInteractable() || m_Focused) return;
            // The field is selected first (its onSelect is sent), as the event system selects a field that activates.
            EventSystem system = EventSystem.current;
            if (system != null && system.currentSelectedGameObject != gameObject && !system.alreadySelecting) { system.SetSelectedGameObject(gameObject); return; }
            m_Focused = true;
            m_Caret = m_Text.Length;
        }
        public void DeactivateInputField(bool clearSelection = false)
        {
            if (!m_Focused) return;
            m_Focused = false;
            onEndEdit.Invoke(m_Text);
        }

        protected override void OnDisable() { DeactivateInputField(); base.OnDisable(); }
        public override void OnSelect(BaseEventData eventData) { base.OnSelect(eventData); onSelect.Invoke(m_Text); ActivateInputField(); }
        public override void OnDeselect(BaseEventData eventData) { DeactivateInputField(); onDeselect.Invoke(m_Text); base.OnDeselect(eventData); }
        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (!IsActive() || !IsInteractable()) return;
            if (m_Focused) { onSubmit.Invoke(m_Text); DeactivateInputField(); } else ActivateInputField();
        }
        public virtual void OnCancel(BaseEventData eventData) => DeactivateInputField();
        public virtual void OnPointerClick(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) ActivateInputField(); }
        /// <summary>
        /// Empty in this stub, so no key is typed into the field; TextMesh Pro handles keyboard
        /// input for the focused field here.
        /// </summary>
        public virtual void OnUpdateSelected(BaseEventData eventData) { }
        /// <summary>
        /// The drag handlers do nothing here; TextMesh Pro moves the caret and selects text with
        /// them.
        /// </summary>
        public virtual void OnBeginDrag(PointerEventData eventData) { }
        public virtual void OnDrag(PointerEventData eventData) { }
        public virtual void OnEndDrag(PointerEventData eventData) { }
    }

    public class TMP_Dropdown : Selectable, IPointerClickHandler, ISubmitHandler, ICancelHandler
    {
        [System.Serializable]
        public class OptionData
        {
            [SerializeField] private string m_Text;
            [SerializeField] private Sprite m_Image;
            public OptionData() { }
            public OptionData(string text) { m_Text = text; }
            public string text { get => m_Text; set => m_Text = value; }
            public Sprite image { get => m_Image; set => m_Image = value; }
        }
        [System.Serializable] public class OptionDataList { public List<OptionData> options { get; set; } = new List<OptionData>(); }
        [System.Serializable] public class DropdownEvent : UnityEvent<int> { }

        [SerializeField] private RectTransform m_Template;
        [SerializeField] private TMP_Text m_CaptionText;
        [SerializeField] private Image m_CaptionImage;
        [SerializeField] private int m_Value;
        [SerializeField] private OptionDataList m_Options = new OptionDataList();
        [SerializeField] private DropdownEvent m_OnValueChanged = new DropdownEvent();
        [System.NonSerialized] private bool m_Expanded;

        public RectTransform template { get => m_Template; set { m_Template = value; RefreshShownValue(); } }
        public List<OptionData> options { get => m_Options.options; set { m_Options.options = value; RefreshShownValue(); } }
        public DropdownEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public int value { get => m_Value; set => SetValue(value); }
        public void SetValueWithoutNotify(int input) => SetValue(input, false);

        private void SetValue(int v, bool sendCallback = true)
        {
            if (v == m_Value || options.Count == 0) return;
            m_Value = Mathf.Clamp(v, 0, options.Count - 1);
            RefreshShownValue();
            if (sendCallback) m_OnValueChanged.Invoke(m_Value);
        }
        public void RefreshShownValue()
        {
            OptionData data = m_Value >= 0 && m_Value < options.Count ? options[m_Value] : new OptionData();
            if (m_CaptionText != null) m_CaptionText.text = data.text ?? "";
            if (m_CaptionImage != null) { m_CaptionImage.sprite = data.image; m_CaptionImage.enabled = data.image != null; }
        }
        public void ClearOptions() { options.Clear(); m_Value = 0; RefreshShownValue(); }
        /// <summary>
        /// Only sets a flag in this stub; TextMesh Pro builds the option list from the template and
        /// shows it, and picking an item sets value.
        /// </summary>
        public void Show() { if (IsActive() && IsInteractable()) m_Expanded = true; }
        /// <summary>
        /// Only clears the flag here; TextMesh Pro also removes the shown option list.
        /// </summary>
        public void Hide() => m_Expanded = false;
        public virtual void OnPointerClick(PointerEventData eventData) => Show();
        public virtual void OnSubmit(BaseEventData eventData) => Show();
        public virtual void OnCancel(BaseEventData eventData) => Hide();
    }
}
