/*
 * Runs one tutorial toast as a timeline. Enabling plays it from the start, a pause signal holds it
 * open, and resuming plays the rest, after which the director's stopped event fires the callback
 * given to Init. A left click opens the tutorial once, if allowed, and lets the toast close; a
 * right click only lets it close. Init asks TutorialMgr to recheck which toast shows the button
 * prompt, and CheckToEnableButtonPrompt decides that from sibling order.
 */
using Assets.Code.Data;
using Assets.Code.Inputs;
using Assets.Code.Locale;
using Assets.Code.Tutorial;
using Assets.Code.UI.Elements;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;


namespace Assets.Code.UI {
  /// <summary>
  /// Toasts contain image data, title+description data, and a close/open state.
  /// </summary>
  public class TutorialToastUIBhv : UiBaseBhv, UnityEngine.EventSystems.IPointerEnterHandler, UnityEngine.EventSystems.IPointerExitHandler, UnityEngine.EventSystems.IPointerClickHandler {

    [SerializeField]
    private PlayableDirector m_toastDirector;

    [SerializeField]
    private GameObject m_buttonPrompt;

    [SerializeField]
    private float m_timeBeforeClose = 5f;

    private bool m_isHovering;
    private Func<bool> m_canClickCmd;
    private Action m_onClickCmd;
    private float m_accLifetime;
    private TutorialType m_type;
    private bool m_clicked;

    private Action<PlayableDirector> m_onCompleteCmd;

    public TutorialType GetTutorialType() {
      return m_type;
    }

    /// <summary>
    /// The stop callback is attached to the director and also kept, so Hide and Reveal can detach
    /// and reattach it. m_clicked is reset so a reused toast can be opened again.
    /// </summary>
    public void Init(TutorialType type, Func<bool> canClickCmd, Action onClickCmd, Action<PlayableDirector> onStopCmd) {
      m_clicked = false;

      m_type = type;

      ResetText();

      m_canClickCmd = canClickCmd;
      m_onClickCmd = onClickCmd;

      m_toastDirector.stopped += onStopCmd;
      m_onCompleteCmd = onStopCmd;

      Utils.SingletonMonoBehaviour<TutorialMgr>.Instance.CheckActiveToastsToEnableButtonPrompt();
    }

    public void CheckToEnableButtonPrompt() {
      Transform container_transform = transform.parent;
      bool hasAssignedPrompt = false;
      // Walks the siblings from last to first and stops at the first active one: only that toast
      // shows its prompt. If no sibling is active, the prompt is left unchanged.
      for (int i = container_transform.childCount - 1; i > -1; --i) {
        GameObject sibling_object = container_transform.GetChild(i).gameObject;
        if (sibling_object.activeSelf && !hasAssignedPrompt) {
          m_buttonPrompt.gameObject.SetActive(sibling_object == gameObject);
          return;
        }
      }
    }

    public void ResetText() {
      if (m_type != null) {
        string title = Localization.Instance.GetString($"tutorial_t{m_type.m_eventId}_title");

        int t_limit;
        ParseInvariantUtils.TryParse(Localization.Instance.GetString("tutorial_toast_title_limit"), out t_limit);
        // Example: a limit of 20 and a 26-character title keep the first 20 characters and append
        // the localized ellipsis.
        if (title.Length > t_limit) {
          title = title.Remove(t_limit);
          title += Localization.Instance.GetString("concatenated_ellipsis");
        }

        GetComponent<DataContextBhv>().SetStringValue("tutorial_label", title);
      }
    }

    public void PlayToast() {
      m_toastDirector.Play();
    }

    /// <summary>
    /// Holds the toast at the pause point. If it was already clicked, the timeline continues at
    /// once, so the close plays without waiting.
    /// </summary>
    public void OnToastPauseSignal() {
      m_accLifetime = 0;
      m_toastDirector.Pause();
      if (m_clicked) {
        Resume();
      }
    }

    public void OnShowAudioSignal() {
      Utils.SingletonMonoBehaviour<Audio.AudioMgr>.Instance.Play(Audio.AudioPathsBhv.TutorialToastShow, 8);
    }

    public void OnHideAudioSignal() {
      Utils.SingletonMonoBehaviour<Audio.AudioMgr>.Instance.Play(Audio.AudioPathsBhv.TutorialToastHide, 8);
    }


    public void OpenTutorial() {
      // m_clicked makes opening one-shot. With no canClick predicate, the click is always allowed.
      if (!m_clicked) {
        bool canClick = true;
        if (m_canClickCmd != null) {
          canClick = m_canClickCmd();
        }
        if (canClick) {
          m_clicked = true;
          m_onClickCmd?.Invoke();
          Dismiss();
        }
      }
    }

    /// <summary>
    /// Starts the closings animation of the toast towards its destruction.
    /// </summary>
    public void Dismiss() {
      m_toastDirector.Resume();
    }

    protected override void OnEnable() {
      base.OnEnable();
      ResetText();
      // Every enable restarts the timeline from its beginning, so a reused toast replays its show
      // sequence.
      m_toastDirector.ResetPlayableDirectorToBeginning(null);
      m_toastDirector.Play();
    }

    public void OnPointerEnter(UnityEngine.EventSystems.PointerEventData eventData) {
      m_accLifetime = 0.0f;
      m_isHovering = true;
    }

    public void OnPointerExit(UnityEngine.EventSystems.PointerEventData eventData) {
      m_isHovering = false;
    }

    /// <summary>
    /// Handles left+right click events.
    /// </summary>
    public void OnPointerClick(UnityEngine.EventSystems.PointerEventData eventData) {
      // if left clicked
      if (eventData.button == UnityEngine.EventSystems.PointerEventData.InputButton.Left) {
        OpenTutorial();
      }
      // if right clicked
      else if (eventData.button == UnityEngine.EventSystems.PointerEventData.InputButton.Right) {
        // A right click skips opening the tutorial and only resumes the timeline.
        Resume();
      }
    }


    public void Hide() {
      // Detaching first lets the rest of the timeline play without firing the completion callback.
      m_toastDirector.stopped -= m_onCompleteCmd;
      m_toastDirector.Resume();
    }

    public void Reveal() {
      // Expects a prior Hide, because each call adds the callback once more before replaying from
      // the start.
      m_toastDirector.stopped += m_onCompleteCmd;
      m_toastDirector.ResetPlayableDirectorToBeginning(null);
      m_toastDirector.Play();
    }

    public void Resume() {
      m_toastDirector.Resume();
    }
  }
}
