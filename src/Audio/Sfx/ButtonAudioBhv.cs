using FMODUnity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Assets.Code.Data;
using Assets.Code.Utils;

namespace Assets.Code.Audio.Sfx {
  /// <summary>
  /// Behaviour for adding button SFX.
  /// </summary>
  [RequireComponent(typeof(Button))]
  public class ButtonAudioBhv : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler,
      ISelectHandler {

    // Inspector-assigned.
    [SerializeField]
    private EventReference m_eventRef;
    [SerializeField]
    private ScriptableStringParameter m_eventPathParam;
    [SerializeField]
    private SelectionAudioSpamDelayType m_spamDelayType = (SelectionAudioSpamDelayType)AudioSpamDelayType.SHORT;
    [Tooltip("Audio event when the button is selected when not interactable.")]
    [SerializeField]
    private EventReference m_invalidSelectEventRef;
    [SerializeField]
    private EventReference m_pointerEnterEventRef;
    [SerializeField]
    private EventReference m_pointerExitEventRef;
    [Tooltip("Whether mouseover audio is played on a non-interactable button.")]
    [SerializeField]
    private bool m_hasHoverWhenDisabled;

    // Private fields.
    private Button m_button;
    private float m_prevClickTime;

    /// <summary>
    /// Called when the script instance is being loaded.
    /// </summary>
    private void Awake() {
      m_button = GetComponent<Button>();
      m_prevClickTime = 0f;
    }

    /// <summary>
    /// Start is called before the first frame update.
    /// </summary>
    private void Start() {
      // Subscribed in Start and removed in OnDestroy, so a button destroyed before Start still
      // calls RemoveListener harmlessly.
      m_button.onClick.AddListener(Play);
    }

    // Called when the MonoBehaviour will be destroyed
    private void OnDestroy() {
      m_button.onClick.RemoveListener(Play);
    }

    /// <summary>
    /// Event reference on button click.
    /// </summary>
    public EventReference EventRef {
      get {
        // A null-valued EventReference is returned when neither source is set, and Play treats it
        // as nothing to play.
        if (!m_eventRef.IsNull) {
          return m_eventRef;
        } else if (m_eventPathParam != null && !string.IsNullOrEmpty(m_eventPathParam.value)) {
          return AudioEventUtils.MakeEventReference(m_eventPathParam.value);
        } else {
          return default;
        }
      }
    }

    /// <summary>
    /// Event reference for pointer enter.
    /// </summary>
    public EventReference PointerEnterEventRef {
      get { return m_pointerEnterEventRef; }
    }
    /// <summary>
    /// Logic for beginning highlight.
    /// </summary>
    private void HandleHighlightBegin() {
      // Hover sounds are skipped on a disabled button unless m_hasHoverWhenDisabled is set.
      if (!m_pointerEnterEventRef.IsNull && (m_button.interactable || m_hasHoverWhenDisabled)) {
        AudioMgr.Instance.Play(m_pointerEnterEventRef);
      }
    }

    /// <summary>
    /// Logic for ending highlight.
    /// </summary>
    private void HandleHighlightEnd() {
      if (!m_pointerExitEventRef.IsNull && (m_button.interactable || m_hasHoverWhenDisabled)) {
        AudioMgr.Instance.Play(m_pointerExitEventRef);
      }
    }

    // From IPointerEnterHandler.
    public void OnPointerEnter(PointerEventData eventData) {
      HandleHighlightBegin();
    }


    // From IPointerExitHandler.
    public void OnPointerExit(PointerEventData eventData) {
      HandleHighlightEnd();
    }

    // From ISelectHandler.
    public void OnSelect(BaseEventData eventData) {
      // Selection, such as gamepad or keyboard navigation, plays the same sound as pointer hover;
      // deselection has no matching exit sound.
      HandleHighlightBegin();
    }

    /// <summary>
    /// Logic when a pointer is clicked, regardless of the button.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData) {
      bool isPrimaryButton = eventData.button == PointerEventData.InputButton.Left;
      // Click sounds come through onClick, which a Button fires only while interactable; this
      // covers the non-interactable case for left clicks only.
      if (isPrimaryButton && !m_invalidSelectEventRef.IsNull && !m_button.interactable) {
        AudioMgr.Instance.Play(m_invalidSelectEventRef);
      }
    }

    /// <summary>
    /// Logic for playing audio.
    /// </summary>
    private void Play() {
      if (!AudioMgr.HasInstance()) {
        Debug.LogError("No audio manager found.", gameObject);
        return;
      }

      // Resolved on every click, so the path parameter is read at click time and an Inspector
      // event reference always takes precedence over it.
      EventReference eventRef = EventRef;
      // The spam check uses unscaled time so clicks are throttled even when the game is paused
      // with a time scale of zero.
      if (!eventRef.IsNull && AudioEventUtils.IsSpamDelayDone(m_spamDelayType.GetSelection(), m_prevClickTime)) {
        // The timestamp is updated only when a sound plays, so clicks blocked by the delay don't
        // extend the quiet window.
        m_prevClickTime = Time.unscaledTime;
        AudioMgr.Instance.Play(eventRef);
      }
    }
  }
}
