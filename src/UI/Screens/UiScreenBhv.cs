/*
 * Runs a UI screen through the Opening, Open, Closing and Closed states. OnScreenPushed starts
 * opening, TryCloseScreen or ForceCloseScreen start closing, and the ScreenState setter sends each
 * change to a begin handler. Each begin handler notifies child widgets, registers or unregisters a
 * driving restriction, plays an optional sound, and then either starts a PlayableDirector timeline
 * or ends the transition directly. When the director stops, OnTimelineStopped completes whichever
 * transition is in progress. An open that interrupts a close, or a close that interrupts an open,
 * calls PlayReverse on the director (or StopPlayReverse if it is already reversing) instead of
 * starting the other timeline.
 */
using Assets.Code.Audio;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Inputs;
using Assets.Code.Locale.Events;
using Assets.Code.Map;
using Assets.Code.UI.Events;
using Assets.Code.UI.Elements;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Tooltips;
using System.Collections.Generic;
using Assets.Code.UI.Widgets;
using Assets.Code.Utils;
using FMODUnity;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Playables;

namespace Assets.Code.UI.Screens
{
  public class UiScreenBhv : UiBaseBhv, IPointerClickHandler
  {
    /// <summary>
    /// When false, ChildWidgets searches the hierarchy on every access. When true, the first search
    /// result is reused, so widgets added later are missed.
    /// </summary>
    [HeaderAttribute("UI Screen")]
    [Tooltip("Set true if widgets on this screen never get added/removed in-game.")]
    [SerializeField] private bool m_cacheChildWidgets = true;
    [SerializeField]
    [Tooltip("(optional) FMOD event played when opening.")]
    private EventReference m_openingSoundRef;

    [SerializeField]
    [Tooltip("(optional) FMOD event played when closing.")]
    private EventReference m_closingSoundRef;

    [SerializeField]
    PlayableDirector m_playableDirector;

    [SerializeField]
    PlayableAsset m_openTimeline;

    [SerializeField]
    PlayableAsset m_closeTimeline;

    [SerializeField]
    PlayableAsset m_idleTimeline;

    /// <summary>
    /// Layer passed to ScreenStackBhv.PushScreen by OpenScreen.
    /// </summary>
    [SerializeField]
    ScreenStackBhv.Layer m_ScreenStackLayer;

    /// <summary>
    /// When true, the screen registers Delegate_RestrictDriving with the map's vehicle control when
    /// opening begins and unregisters it when closing begins.
    /// </summary>
    [SerializeField]
    private bool m_restrictsDriving;

    /// <summary>
    /// When true and an open timeline is set, ResetUIScreenToOpen holds the director at the end of
    /// the open timeline after a transition timeline stops.
    /// </summary>
    [SerializeField]
    bool m_setOpenTimelineToEndOfDuration = true;

    [SerializeField]
    private bool m_disableRightClickClosing;

    [SerializeField]
    private bool m_canCloseWithHotkey = true;

    /// <summary>
    /// Exposed through HoldToClose; it also makes GoBack return false.
    /// </summary>
    [SerializeField]
    private bool m_holdToClose;

    [SerializeField]
    private GameObject m_firstSelectedGameObject;

    /// <summary>
    /// If this event has listeners set in the Inspector, AttemptToSetFirstSelectedObject invokes it
    /// instead of selecting m_firstSelectedGameObject.
    /// </summary>
    [SerializeField]
    private UnityEvent m_selectFirstObjectEvent;

    /// <summary>
    /// Holds the tooltips that were enabled when closing began. OnFinishedOpening re-enables and
    /// clears them, so a screen that reopens gets back the tooltips it had.
    /// </summary>
    private List<TooltipUiBhv> m_previouslyEnabledTooltips = new List<TooltipUiBhv>();
    private bool m_blockOpeningTimeline;

    public UiScreenPushParams PushParams { get { return m_pushParams; } }
    /// <summary>
    /// Keeps the params from the last push, or null, until the next push.
    /// </summary>
    protected UiScreenPushParams m_pushParams;

    public UiScreenState ScreenState
    {
      get { return m_screenState; }
      // Assigning the current value again does nothing, so a second close request during Closing
      // does not restart the transition. The handlers write m_screenState themselves. Assigning
      // Closed changes nothing here; the field only becomes Closed at the end of
      // OnFinishedClosing.
      protected set
      {
        if (m_screenState == value) return;
        switch (value)
        {
          case UiScreenState.Opening:   OnBeginOpening(); break;
          case UiScreenState.Open:      OnFinishedOpening(); break;
          case UiScreenState.Closing:   OnBeginClosing(); break;
          case UiScreenState.Closed: break;

          default:                      Debug.LogError($"Unrecognized {nameof(UiScreenState)} \"{value}\".",this.gameObject); break;
        }
      }
    }
    private UiScreenState m_screenState;

    private UiScreenWidgetBhv[] m_childWidgets;

    /// <summary>
    /// Searches again when the object is not in a valid scene, when nothing is cached yet, or when
    /// caching is off. The search includes inactive children.
    /// </summary>
    private UiScreenWidgetBhv[] ChildWidgets
    {
      get
      {
        if (!gameObject.scene.IsValid() || m_childWidgets == null || !m_cacheChildWidgets)
          m_childWidgets = GetComponentsInChildren<UiScreenWidgetBhv>(true);
        return m_childWidgets;
      }
    }

    public LightweightAction<UiScreenBhv> OnOpened = new LightweightAction<UiScreenBhv>();
    public LightweightAction<UiScreenBhv> OnClosed = new LightweightAction<UiScreenBhv>();

    // -----------------------------------------------------------------------
    // Public
    // -----------------------------------------------------------------------
    public bool CanHearUserInput => m_screenState == UiScreenState.Open;
    public bool IsAnimating => ScreenState == UiScreenState.Opening || ScreenState == UiScreenState.Closing;
    /// <summary>
    /// Blocks closing while a close is already running or while any child widget reports
    /// IsBlockingScreenClose. TryCloseScreen checks this property; ForceCloseScreen does not.
    /// </summary>
    public virtual bool IsAllowedToClose => ScreenState != UiScreenState.Closing && !IsAnyWidgetBlockingClosing;
    public bool CanCloseWithHotkey => m_canCloseWithHotkey;
    public bool HoldToClose => m_holdToClose;

    private bool IsAnyWidgetBlockingClosing
    {
      get
      {
        foreach (UiScreenWidgetBhv widget in ChildWidgets)
          if (widget.IsBlockingScreenClose)
            return true;
        return false;
      }
    }

    protected override void Awake()
    {
      m_screenState = UiScreenState.None;
      base.Awake();
    }

    protected override void OnEnable()
    {
      base.OnEnable();
      // Listeners follow the enable state: they are added in OnEnable and removed in OnDisable, so
      // a disabled screen ignores director stops and language events.
      AddListeners();
    }

    protected void OnDisable()
    {
      RemoveListeners();
    }

    /// <summary>
    /// Logs an error and returns without opening if Awake or Start has not run. Assigning Opening
    /// runs OnBeginOpening through the ScreenState setter.
    /// </summary>
    public virtual void OnScreenPushed(UiScreenPushParams pushParams = null)
    {
      if (!IsAwake)   { Debug.LogError($"Expected {nameof(OnScreenPushed)}() to be called after {nameof(Awake)}().", this.gameObject); return; }
      if (!IsStarted) { Debug.LogError($"Expected {nameof(OnScreenPushed)}() to be called after {nameof(Start)}().", this.gameObject);   return; }

      m_pushParams = pushParams;
      ScreenState = UiScreenState.Opening;
    }

    public virtual void OnScreenPopped()
    {
    }

    protected virtual void AddListeners()
    {
      // Subscribes only when the director is assigned at enable time. Without it,
      // OnTimelineStopped never fires.
      if (m_playableDirector != null)
        m_playableDirector.stopped += OnTimelineStopped;
      EventManager.AddListener<EventLanguageFallbacksSet>(HandleEventLanguageFallbacksSet, false, -1000);
    }
 
    protected virtual void RemoveListeners()
    {
      if (m_playableDirector != null)
        m_playableDirector.stopped -= OnTimelineStopped;
      EventManager.RemoveListener<EventLanguageFallbacksSet>(HandleEventLanguageFallbacksSet);
    }

    protected virtual void HandleEventLanguageFallbacksSet(EventLanguageFallbacksSet obj)
    {
    }

    /// <summary> Attempts to find and return the first widget of the given type that is a child 
    /// of this. In the event that there are multiple widgets of the same type both on the 
    /// screen and as a child of the screen we will get return the widget that was added as 
    /// as a child of the screen. Note: inactive game objects are included in the search. </summary>
    public T GetWidget<T>() where T : UiScreenWidgetBhv
    {
      // Matches the exact runtime type, so a subclass of T is not returned. The first match in
      // ChildWidgets order wins, and null is returned when nothing matches.
      foreach (UiScreenWidgetBhv widget in ChildWidgets)
        if (widget.GetType() == typeof(T))
          return (T)widget;
      return null;
    }

    /// <summary>Used to prevent the timeline from playing when the screen is opened. This is mostly useful when setting the screen open state via 
    /// playable directors.</summary>
    public void BlockOpeningTimeline()
    {
      m_blockOpeningTimeline = true;
    }

    // -----------------------------------------------------------------------
    // State transitions
    // -----------------------------------------------------------------------
    private void OnBeginOpening()
    {
      m_blockOpeningTimeline = false;
      // The previous state is kept so that an open interrupting a close can be detected below.
      UiScreenState prevScreenState = m_screenState;
      m_screenState = UiScreenState.Opening;
      if (!IsVisible)
        IsVisible = true;

      // Give the screen widgets a chance to found out when it's time to open
      foreach (UiScreenWidgetBhv widget in ChildWidgets)
        widget.AddPostStartCallback(() => widget.OnScreenOpenStart());

      // Registered on every open; OnBeginClosing unregisters the same method.
      if (m_restrictsDriving && MapMgrBhv.HasInstance(false))
      {
        IVehicleControl vehicleControl = MapMgrBhv.Instance.GetVehicleControl();
        if(vehicleControl != null)
          vehicleControl.RegisterCanDriveDelegate(Delegate_RestrictDriving);
      }

      if(!m_openingSoundRef.IsNull)
        AudioMgr.Instance.Play(m_openingSoundRef, 8);

      // If animating with a playable director, set the state to opening
      if (m_playableDirector != null && !m_blockOpeningTimeline)
      {
        if (prevScreenState == UiScreenState.Closing) // If we are interrupting
        {
          m_playableDirector.extrapolationMode = DirectorWrapMode.None;
          if (m_playableDirector.IsPlayingReverse())
          {
            m_playableDirector.StopPlayReverse();
            return;
          }
          m_playableDirector.PlayReverse();
          return;
        }
        else
        {
          // Clears any reverse playback left over before the opening timeline restarts from its
          // beginning.
          m_playableDirector.StopPlayReverse();
          PlayableAsset timeline = GetOpeningTimeline();
          // A subclass may return null from GetOpeningTimeline; opening then finishes at once
          // below.
          if (timeline != null)
          {
            PlayTimeline(timeline, DirectorWrapMode.None);
            return;
          }
        }
      }

      // Not a playable director so just mark it as open
      OnFinishedOpening();
    }

    protected virtual void OnFinishedOpening()
    {
      // Reached from OnBeginOpening, from OnTimelineStopped, and from the ScreenState setter when
      // Open is assigned.
      m_screenState = UiScreenState.Open;
      if (!IsVisible)
        IsVisible = true;

      // Null entries are skipped because a tooltip may have been destroyed since closing began.
      foreach (TooltipUiBhv tooltip in m_previouslyEnabledTooltips)
        if (tooltip != null)
          tooltip.enabled = true;
      m_previouslyEnabledTooltips.Clear();

      CanvasGroup canvasGroup = GetComponent<CanvasGroup>();
      if (canvasGroup != null)
        canvasGroup.blocksRaycasts = true;

      // The open-completed call is deferred until after each widget's Start. The update callback
      // lets each widget run OnScreenUpdate, which PauseMenuButtonBhv uses to refresh its
      // selectable state.
      foreach (UiScreenWidgetBhv widget in ChildWidgets)
      {
        widget.AddPostStartCallback(() => widget.OnScreenOpenCompleted());
        widget.AddUpdateCallback(() => widget.OnScreenUpdate());
      }

      // OnOpened fires before any selection is set.
      OnOpened.Invoke(this);

      AttemptToSetFirstSelectedObject();
    }

    public void AttemptToSetFirstSelectedObject()
    {
      // Moves selection only for controller input and only while the tutorial archive is not
      // showing. Mouse and keyboard users get no automatic selection.
      if (InputSystemBhv.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.CONTROLLER &&
      !CommonUiBhv.Instance.IsTutorialArchiveDisplaying)
      {
        // Only listeners configured in the Inspector count here; listeners added at runtime
        // through AddListener do not.
        if (m_selectFirstObjectEvent.GetPersistentEventCount() > 0)
        {
          m_selectFirstObjectEvent.Invoke();
          return;
        }

        if (m_firstSelectedGameObject != null)
          EventSystem.current.SetSelectedGameObject(m_firstSelectedGameObject);
      }
    }

    private void OnBeginClosing()
    {
      UiScreenState prevScreenState = m_screenState;
      m_screenState = UiScreenState.Closing;
      if (!IsVisible)
        IsVisible = true;

      // Without the includeInactive argument, only tooltips on active objects are found. Each one
      // is disabled during closing. Tooltips that were already disabled are not recorded, so
      // OnFinishedOpening leaves them off.
      foreach (TooltipUiBhv tooltip in GetComponentsInChildren<TooltipUiBhv>())
      {
        if (tooltip.enabled)
          m_previouslyEnabledTooltips.Add(tooltip);
        tooltip.enabled = false;
      }

      // The subclass hook runs before child widgets hear about the close.
      OnScreenCloseStart();

      foreach (UiScreenWidgetBhv widget in ChildWidgets)
        widget.OnScreenCloseStart();

      if (m_restrictsDriving && MapMgrBhv.HasInstance(false))
      {
        IVehicleControl vehicleControl = MapMgrBhv.Instance.GetVehicleControl();
        if (vehicleControl != null)
          vehicleControl.UnregisterCanDriveDelegate(Delegate_RestrictDriving);
      }

      if(!m_closingSoundRef.IsNull)
        AudioMgr.Instance.Play(m_closingSoundRef, 8);

      if (m_playableDirector != null)
      {
        // if we are interrupting open
        if (prevScreenState == UiScreenState.Opening)
        {
          m_playableDirector.extrapolationMode = DirectorWrapMode.None;
          if (m_playableDirector.IsPlayingReverse())
          {
            m_playableDirector.extrapolationMode = DirectorWrapMode.None;
            m_playableDirector.StopPlayReverse();
            return;
          }
          // Returns without calling OnFinishedClosing. The close then completes in
          // OnTimelineStopped when the director stops.
          m_playableDirector.PlayReverse();
          return;
        }

        // A null closing timeline falls through to the check below.
        PlayableAsset timeline = GetClosingTimeline();
        if (timeline != null)
        {
          PlayTimeline(timeline, DirectorWrapMode.None);
          return;
        }
      }

      // Closing ends here only when the director is not playing; otherwise it waits for
      // OnTimelineStopped.
      if (!m_playableDirector.IsPlaying())
        OnFinishedClosing();
    }

    protected virtual void OnScreenCloseStart(){}

    /// <summary>
    /// Handles the director's stopped event in both directions. The current state, not the timeline
    /// that stopped, decides whether an open or a close is completed; in any other state the stop
    /// is ignored.
    /// </summary>
    private void OnTimelineStopped(PlayableDirector director)
    {
      if (m_screenState == UiScreenState.Opening)
      {
        ResetUIScreenToOpen();
        OnFinishedOpening();
      }
      else if (m_screenState == UiScreenState.Closing) {
        // Hack to reset playabledirector to "active" state
        ResetUIScreenToOpen();
        OnFinishedClosing();
      }
    }

    private void ResetUIScreenToOpen()
    {
      // Stops the director and holds it at the end of the open timeline, then loops the idle
      // timeline if one is set.
      if (m_setOpenTimelineToEndOfDuration && m_openTimeline != null)
      {
        m_playableDirector.Stop();
        m_playableDirector.extrapolationMode = DirectorWrapMode.Hold;
        m_playableDirector.ForceDirectorToEndOfTimeline(m_openTimeline, false);
      }

      if (m_playableDirector != null && m_idleTimeline != null)
        PlayTimeline(m_idleTimeline, DirectorWrapMode.Loop);
    }

    // 'OnFinishedClosing' is called when a state transition from Closing to Closed occurs.  Do not hook into this
    // function if you simply want to know when the screen is no longer visible as it is not guaranteed to be called in that situation.
    protected virtual void OnFinishedClosing()
    {
      // Order matters here. Widgets finish first, then the screen is popped from the stack and
      // OnClosed fires. Only after that is the selection checked, so a selected control that is no
      // longer active gets deselected.
      foreach (UiScreenWidgetBhv widget in ChildWidgets)
        widget.OnScreenCloseCompleted();

      ScreenStackBhv.Instance.PopScreen(this.gameObject);

      OnClosed.Invoke(this);

      GameObject selectedObject = EventSystem.current.currentSelectedGameObject;
      if (selectedObject != null && !selectedObject.activeInHierarchy)
        EventSystem.current.SetSelectedGameObject(null);

      // Written directly, bypassing the setter, after all callbacks, so OnClosed listeners still
      // see Closing.
      m_screenState = UiScreenState.Closed;

    }

    // -----------------------------------------------------------------------
    // Timeline Helpers
    // -----------------------------------------------------------------------

    private void PlayTimeline(PlayableAsset timeline, DirectorWrapMode wrapMode)
    {
      // Extrapolation is set before playing: None for open and close, so the director stops and
      // raises stopped at the end, and Loop for the idle timeline.
      m_playableDirector.extrapolationMode = wrapMode;
      m_playableDirector.ResetPlayableDirectorToBeginning(timeline);
      m_playableDirector.Play(timeline);
    }

    /// <summary>
    /// Subclasses can override these to choose a timeline; returning null skips the animation.
    /// </summary>
    protected virtual PlayableAsset GetOpeningTimeline() { return m_openTimeline; }
    protected virtual PlayableAsset GetClosingTimeline() { return m_closeTimeline; }

    // -----------------------------------------------------------------------
    // Public API
    // -----------------------------------------------------------------------

    /// <summary>
    /// This will ignore any logic in IsAllowedToClose()
    /// </summary>
    public void ForceCloseScreen()
    {
      // Still ignored if the screen is already Closing, because the setter drops repeated values.
      ScreenState = UiScreenState.Closing;
    }

    /// <summary>Called when gamepad "B" or keyboard "ESC" is pressed.</summary>
    public virtual bool GoBack()
    {
      return !m_holdToClose; // iff true, then the screen will internally close
    }

    public virtual void TryCloseScreen()
    {
      // Repeated or late requests are ignored without a sound; only a blocked close plays the
      // invalid-click sound.
      if (ScreenState == UiScreenState.Closing || ScreenState == UiScreenState.Closed)
        return;

      if (!IsAllowedToClose)
      {
        AudioMgr.Instance.Play(AudioPathsBhv.ClickInvalid, 8);
        return;
      }

      ScreenState = UiScreenState.Closing;
    }

    public GameObject OpenScreen(UiScreenPushParams pushParams = null)
    {
      return ScreenStackBhv.Instance.PushScreen(this.gameObject, m_ScreenStackLayer, pushParams);
    }

    public bool IsOpen()
    {
      return ScreenStackBhv.Instance.ContainsInstance(this.gameObject);
    }

  #region IPointerClickHandler
        public virtual void OnPointerClick(PointerEventData eventData)
    {
      // A right click closes the screen only if both right-click closing and hotkey closing are
      // allowed. It still goes through TryCloseScreen, so blocking widgets apply.
      if (!m_disableRightClickClosing && m_canCloseWithHotkey && eventData.button == PointerEventData.InputButton.Right)
        TryCloseScreen();
    }
  #endregion

    public void SetFirstSelectedObject(GameObject firstSelectedObject)
    {
      // Only affects later AttemptToSetFirstSelectedObject calls, and has no effect when
      // m_selectFirstObjectEvent has persistent listeners.
      m_firstSelectedGameObject = firstSelectedObject;
    }

    private bool Delegate_RestrictDriving()
    {
      // Registered with the vehicle control while a driving-restricting screen is open; it always
      // returns false.
      return false;
    }

  }
}
