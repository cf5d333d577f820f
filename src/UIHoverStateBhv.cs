/*
 * Drives a UI element's hover look from pointer, selection, cancel and hotkey input. Each source
 * sets or clears IsHoveringOver, fires the begin or end UnityEvent, toggles an optional object and
 * calls PlayIntro or PlayOutro on one PlayableDirector. m_currentState records the director's
 * phase, and those two methods read it to skip, restart or reverse playback. Hotkey input arrives
 * only after outside code calls SubscribeHotkey, since this class never calls it.
 */
using Assets.Code.Inputs;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using Assets.Code.Utils;
using System.Collections;

public class UIHoverStateBhv : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler, ICancelHandler
{
    /// <summary>
    /// Input action name; null or empty makes both subscribe methods do nothing.
    /// </summary>
    [SerializeField] private string m_hotkey;
    [SerializeField] private GameObject m_showOnHover;

    [Header("Timeline")]
    [SerializeField] private PlayableDirector m_director;
    [SerializeField] private TimelineAsset m_intro;
    [SerializeField] private TimelineAsset m_idle;
    [SerializeField] private TimelineAsset m_outro;

    // Reverse playback support
    [SerializeField] private bool m_reverseSupport = true;

    [Header("Event Receiver")]
    [SerializeField] private UnityEvent m_hoverBeginEvent;
    [SerializeField] private UnityEvent m_hoverEndEvent;

    /// <summary>
    /// Phase of the director chain; it is None both before playback and after a chain's final
    /// ThenCall runs.
    /// </summary>
    private TimelineState m_currentState;
    /// <summary>
    /// Kept so that a new reversal stops the running one first, leaving a single routine stepping
    /// the director.
    /// </summary>
    private Coroutine m_directorReversingRoutine;

    public bool IsHoveringOver { get; set; }

    private enum TimelineState
    {
        None,
        Intro,
        Idle,
        Outro
    }

    public void SubscribeHotkey()
    {
        if (!string.IsNullOrEmpty(m_hotkey))
        {
            InputSystemBhv.AddListener(m_hotkey, HandleInputHotKey);
        }
    }

    public void UnsubscribeHotkey()
    {
        if (!string.IsNullOrEmpty(m_hotkey))
        {
            InputSystemBhv.RemoveListener(m_hotkey, HandleInputHotKey);
        }
    }

    /// <summary>
    /// Performed starts the hover and canceled ends it, without the IsHoveringOver checks the
    /// pointer handlers use; a repeat press fires the begin event again, but PlayIntro then returns
    /// early in Intro or Idle.
    /// </summary>
    private void HandleInputHotKey(string actionName, InputActionDelegateValues values)
    {
        if (!gameObject.activeInHierarchy || !enabled)
            return;
        if (values.m_performed)
        {
            IsHoveringOver = true;
            PlayIntroAndEvents();
        }
        else if (values.m_canceled)
        {
            IsHoveringOver = false;
            PlayOutroAndEvents();
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // Skips a second enter while hovering, and ignores pointer input while the component is
        // disabled.
        if (IsHoveringOver || !enabled)
            return;
        PlayIntroAndEvents();
    }

    public void PlayIntroAndEvents()
    {
        IsHoveringOver = true;
        if (m_showOnHover != null)
            m_showOnHover.SetActive(true);
        m_hoverBeginEvent.Invoke();
        PlayIntro();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (IsHoveringOver)
        {
            IsHoveringOver = false;
            PlayOutroAndEvents();
        }
    }


    public void PlayOutroAndEvents()
    {
        // The end event fires before hiding the object, the reverse of PlayIntroAndEvents;
        // clearing IsHoveringOver is left to the caller.
        m_hoverEndEvent.Invoke();
        if (m_showOnHover != null)
            m_showOnHover.SetActive(false);
        PlayOutro();
    }

    /// <summary>
    /// Ends an active hover without calling PlayOutro: the state is set to Outro and the outro goes
    /// to ForceDirectorToEndOfTimeline, so a later PlayIntro takes its Outro branch.
    /// </summary>
    private void OnDisable()
    {
        if (IsHoveringOver)
        {
            IsHoveringOver = false;
            m_hoverEndEvent.Invoke();
            if (m_showOnHover != null)
                m_showOnHover.SetActive(false);

            if (m_director != null)
            {
                m_currentState = TimelineState.Outro;
                m_director.ForceDirectorToEndOfTimeline(m_outro, false);
            }
        }
    }

    /// <summary>
    /// The intro is reloaded only when a different asset is currently assigned.
    /// </summary>
    public void ResetState()
    {
        if (m_director != null)
        {
            m_currentState = TimelineState.None;
            m_director.Stop();
            if (m_director.playableAsset != m_intro)
                m_director.ResetPlayableDirectorToBeginning(m_intro);
        }
    }

    [ContextMenu("Play Intro")]
    public void PlayIntro()
    {
        if (m_director != null)
        {
            // Intro and Idle return so a repeat hover does not restart; from None the state
            // becomes Intro at once, before the chain starts.
            switch (m_currentState)
            {
                case TimelineState.Intro:
                case TimelineState.Idle:
                    return;
                case TimelineState.None:
                    m_currentState = TimelineState.Intro;
                    m_director
                        .ThenPlay(m_intro, () => { m_currentState = TimelineState.Intro; })
                        .ThenPlay(m_idle, null)
                        .ThenCall(() => { m_currentState = TimelineState.None; });
                    return;
                case TimelineState.Outro:
                    // An outro still loaded and running on game time is played backwards from its
                    // current time instead of being cut off; otherwise control falls through to
                    // restarting the intro.
                    if (m_reverseSupport && m_outro != null && m_director.playableAsset == m_outro && m_director.timeUpdateMode == DirectorUpdateMode.GameTime)
                    {
                        ReverseDirector();
                        return;
                    }
                    break;
            }
            // Reached only from Outro when reversal does not apply.
            m_director.Stop();
            m_director
                .ThenPlay(m_intro, () => { m_currentState = TimelineState.Intro; })
                .ThenPlay(m_idle, null)
                .ThenCall(() => { m_currentState = TimelineState.None; });
        }
    }

    [ContextMenu("Play Outro")]
    public void PlayOutro()
    {
        if (m_director != null)
        {
            // From Intro the outro replaces the intro only if one is assigned; Idle falls to the
            // default and does nothing.
            switch (m_currentState)
            {
                case TimelineState.None:
                    m_currentState = TimelineState.Outro;
                    m_director
                        .ThenPlay(m_outro, () => { m_currentState = TimelineState.Outro; })
                        .ThenCall(() => { m_currentState = TimelineState.None; });
                    break;
                case TimelineState.Intro:
                    if (m_outro != null)
                    {
                        m_director.Stop();
                        m_director
                            .ThenPlay(m_outro, () => { m_currentState = TimelineState.Outro; })
                            .ThenCall(() => { m_currentState = TimelineState.None; });
                    }
                    break;
                case TimelineState.Outro:
                    // Manual mode means a reversal is running, since ReverseDirectorRoutine sets
                    // it; restarting the routine makes it see Manual, restore GameTime and play
                    // the outro forward from where the reversal had reached.
                    if (m_director.playableAsset == m_outro && m_director.timeUpdateMode == DirectorUpdateMode.Manual)
                        ReverseDirector();
                    break;
                default:
                    break;
            }
        }
    }

    // Fake reversing of a director. May be inaccurate if the playback rate changes over the course of playback.
    //  e.g. Rating number rolling animation, uneven easing, etc.
    private void ReverseDirector()
    {
        if (m_reverseSupport)
        {
            if (m_directorReversingRoutine != null)
            {
                StopCoroutine(m_directorReversingRoutine);
            }
            m_directorReversingRoutine = StartCoroutine(ReverseDirectorRoutine());
        }
    }

    private IEnumerator ReverseDirectorRoutine()
    {
        PlayableDirector director = m_director;
        if (director.playableAsset != null)
        {
            DirectorUpdateMode savedMode = director.timeUpdateMode;
            // A non-GameTime mode means this restart interrupted an earlier reversal, so forward
            // play resumes instead.
            if (savedMode != DirectorUpdateMode.GameTime)
            {
                director.timeUpdateMode = DirectorUpdateMode.GameTime;
                director.Play();
                yield break;
            }
            // In Manual mode the director does not advance by itself; each frame moves time back
            // by the frame delta and evaluates. At time 0.5 s and 60 fps (delta about 0.0167 s)
            // this takes about 30 frames.
            director.timeUpdateMode = DirectorUpdateMode.Manual;
            do
            {
                director.time -= Time.deltaTime;
                director.Evaluate();
                yield return null;
            }
            while (director.time > 0);
            // Returning to None and restoring the saved mode lets the next PlayIntro start from
            // its None case.
            m_currentState = TimelineState.None;
            director.ResetPlayableDirectorToBeginning(null);
            director.timeUpdateMode = savedMode;
            director.Stop();
        }
    }

    public void OnSelect(BaseEventData eventData)
    {
        // Unlike pointer enter, this does not check IsHoveringOver.
        if (EventSystem.current.currentSelectedGameObject != gameObject)
        {
            PlayIntroAndEvents();
        }
    }

    public void OnDeselect(BaseEventData eventData)
    {
        // Like pointer exit, deselect and cancel end only a hover that began, and clear
        // IsHoveringOver.
        if (IsHoveringOver)
        {
            IsHoveringOver = false;
            PlayOutroAndEvents();
        }
    }

    public void OnCancel(BaseEventData eventData)
    {
        if (IsHoveringOver)
        {
            IsHoveringOver = false;
            PlayOutroAndEvents();
        }
    }
}
