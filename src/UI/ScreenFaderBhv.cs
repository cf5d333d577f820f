/*
 * Drives a full-screen transition timeline through one PlayableDirector and tracks whether the
 * screen is clear, going black, black or clearing. Public calls funnel into PlayTransition, which
 * sets the state, plays the chosen asset and hooks the director's stopped event, or into
 * SkipTransition, which reaches the end state in the same call. Both end in OnTransitionFinished
 * (or OnWipeFinished), which clears IsBlocking and fires the one pending callback. A second
 * director runs a throbber whose open, idle and close clips chain through their own stopped
 * handlers. The coroutine variants poll IsBlocking each frame, and m_state must be set before
 * SetThrobberVisible runs because that method branches on it.
 */
using Assets.Code.UI.Transitions;
using Assets.Code.Utils;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using static Assets.Code.Utils.CoroutineUtil;


namespace Assets.Code.UI {
  /// <summary>
  /// Wrapper for the screen fader object in the game.
  /// </summary>
  public class ScreenFaderBhv : SingletonMonoBehaviour<ScreenFaderBhv>
  {
    [SerializeField]
    [Tooltip("Plays the current transition.")]
    private PlayableDirector m_playableDirector = null;
    /// <summary>
    /// Each definition supplies a to-black and a from-black asset; Initialize slots them into
    /// m_transitions by TransitionType index.
    /// </summary>
    [SerializeField]
    private SceneTransitionDefinition m_fadeTransitions = null;
    [SerializeField]
    private SceneTransitionDefinition m_leftToRightTransitions = null;
    [SerializeField]
    private SceneTransitionDefinition m_rightToLeftTransitions = null;
    [SerializeField]
    private SceneTransitionDefinition m_topToBottomTransitions = null;
    [SerializeField]
    private SceneTransitionDefinition m_bottomToTopTransitions = null;

    /// <summary>
    /// The throbber director plays m_throbberOpen once, then loops m_throbberIdle, and plays
    /// m_throbberClose before its GameObject is deactivated.
    /// </summary>
    [SerializeField]
    private PlayableDirector m_throbber = null;
    [SerializeField]
    private PlayableAsset m_throbberIdle = null;
    [SerializeField]
    private PlayableAsset m_throbberOpen = null;
    [SerializeField]
    private PlayableAsset m_throbberClose = null;

    /// <summary>
    /// Indexed by TransitionType.EnumValue and filled in Initialize with SIZE slots, so
    /// GetTransition must not run before Initialize. SKIP and MANUAL get no asset here, and the
    /// shown callers never pass them to GetTransition.
    /// </summary>
    private List<SceneTransitionDefinition> m_transitions = new List<SceneTransitionDefinition>();
    /// <summary>
    /// True from PlayTransition until OnTransitionFinished or OnWipeFinished. SkipTransition leaves
    /// it false because it calls OnTransitionFinished in the same call.
    /// </summary>
    public bool IsBlocking { get; private set; }
    /// <summary>
    /// True when no asset is loaded, which is the CLEAR resting state, or when the director's time
    /// has reached the asset's duration.
    /// </summary>
    public bool IsFinished { get { return m_playableDirector.playableAsset == null || m_playableDirector.time == m_playableDirector.playableAsset.duration; } }
    public bool FadingToBlack { get { return m_state == State.TO_BLACK; } }
    public bool IsBlack { get { return m_state == State.BLACK; } }
    public bool IsClear { get { return m_state == State.CLEAR; } }
    public bool FadingOutOfBlack { get { return m_state == State.TO_CLEAR; } }

    /// <summary>
    /// Holds a single pending completion callback. A new transition replaces it, and
    /// CallFinishedCallbackIfPossible clears it before invoking.
    /// </summary>
    BasicCallback m_onFinished;
    enum State {
      CLEAR,
      TO_BLACK,
      BLACK,
      TO_CLEAR,
    }
    State m_state = State.CLEAR;
    /// <summary>
    /// Guards the stopped subscription so that back-to-back PlayTransition calls add
    /// OnTransitionFinished only once. OnTransitionFinished unsubscribes and resets this flag.
    /// </summary>
    bool m_registered = false;

    protected override void Awake()
    {
      base.Awake();
    }

    [LoadingSequencer.Src.RunInMainThread]
    protected override void Initialize()
    {
      base.Initialize();

      // setup available transitions.
      m_transitions = ListUtils.Create<SceneTransitionDefinition>(TransitionType.SIZE.EnumValue);
      m_transitions[TransitionType.FADE.EnumValue] = m_fadeTransitions;
      m_transitions[TransitionType.LEFT_TO_RIGHT.EnumValue] = m_leftToRightTransitions;
      m_transitions[TransitionType.RIGHT_TO_LEFT.EnumValue] = m_rightToLeftTransitions;
      m_transitions[TransitionType.TOP_TO_BOTTOM.EnumValue] = m_topToBottomTransitions;
      m_transitions[TransitionType.BOTTOM_TO_TOP.EnumValue] = m_bottomToTopTransitions;

      // Starts with no asset, so IsFinished reads true and the director matches the initial CLEAR
      // state.
      m_playableDirector.playableAsset = null;

      // Paired with the removal in DoShutdown so the pref listener does not outlive this instance.
      TextBasedEditorPrefsBaseType.LOG_SCREEN_FADER_CHANGES.AddChangeListener(OnLogScreenFaderPrefChange);
    }
    protected override void DoShutdown() {
      TextBasedEditorPrefsBaseType.LOG_SCREEN_FADER_CHANGES.RemoveChangeListener(OnLogScreenFaderPrefChange);
      base.DoShutdown();
    }

    void OnLogScreenFaderPrefChange() {
      LogScreenFaderIfNeeded();
    }

    /// <summary>
    /// Runs from the director's stopped event, or directly from SkipTransition. Only the
    /// in-progress states advance: TO_CLEAR becomes CLEAR and drops the asset, while TO_BLACK
    /// becomes BLACK and goes through ForceDirectorToEndOfTimeline. In CLEAR or BLACK the state is
    /// left alone, but the handler is still removed and the callback still fires.
    /// </summary>
    void OnTransitionFinished(PlayableDirector playableDirector) {
      // make the appropriate state change when done with our given transition.
      if (m_state == State.TO_CLEAR) {
        m_state = State.CLEAR;
        playableDirector.playableAsset = null;
      }
      else if (m_state == State.TO_BLACK) {
        m_state = State.BLACK;
        PlayableDirectorUtil.ForceDirectorToEndOfTimeline(playableDirector, null, false);
      }
      m_registered = false;
      // Detaches itself after each finish; the next PlayTransition re-attaches it, guided by
      // m_registered.
      playableDirector.stopped -= OnTransitionFinished;
      IsBlocking = false;

      CallFinishedCallbackIfPossible();

    }

    void CallFinishedCallbackIfPossible()
    {
      if (m_onFinished != null)
      {
        // Clears the field before invoking so that a callback which starts another transition can
        // store its own callback without it being wiped. This also keeps the same callback from
        // firing twice.
        BasicCallback callback = m_onFinished;
        m_onFinished = null;

        callback();

      }
    }

    /// <summary>
    /// Nullable flag: only an explicit true shows the throbber, while null and false leave it as it
    /// is.
    /// </summary>
    public void SetToBlack(bool? showThrobber)
    {
      SkipTransition(true, showThrobber);
    }

    public void SetToClear()
    {
      SkipTransition(false, false);
    }

    public void FadeToBlack(bool showThrobber, BasicCallback onFinished=null) {
      PlayTransition(TransitionType.FADE, true, showThrobber, onFinished);
    }

    public void FadeOutOfBlack(bool showThrobber, BasicCallback onFinished = null) {
      PlayTransition(TransitionType.FADE, false, showThrobber, onFinished);
    }

    public void TransitionToBlack(TransitionType transitionType, bool showThrobber, BasicCallback onFinished = null)
    {
      PlayTransition(transitionType, true, showThrobber, onFinished);
    }

    public void TransitionOutOfBlack(TransitionType transitionType, BasicCallback onFinished = null)
    {
      PlayTransition(transitionType, false, false, onFinished);
    }

    /// <summary>
    /// Does not touch m_state or the director. It only releases IsBlocking and fires the pending
    /// callback.
    /// </summary>
    public void OnWipeFinished()
    {
      IsBlocking = false;

      CallFinishedCallbackIfPossible();
    }


    // ================================================================ TRANSITIONS



    void SkipTransition(bool fadingToBlack, bool? showThrobber, BasicCallback onFinished = null) {
      // The in-progress state is set first so that SetThrobberVisible picks the right clip and
      // OnTransitionFinished can advance it. Then the FADE asset for this direction is forced
      // through ForceDirectorToEndOfTimeline and OnTransitionFinished runs immediately. The
      // callback is stored just before that call, so it fires before SkipTransition returns and
      // replaces any callback still pending.
      if (fadingToBlack) {
        m_state = State.TO_BLACK;
        if (showThrobber.HasValue && showThrobber.Value) {
          SetThrobberVisible(isVisible: true);
        }
      }
      else {
        m_state = State.TO_CLEAR;
        if (m_throbber.isActiveAndEnabled) {
          SetThrobberVisible(false);
        }
      }

      PlayableAsset transition = GetTransition(TransitionType.FADE, fadingToBlack);

      PlayableDirectorUtil.ForceDirectorToEndOfTimeline(m_playableDirector, transition, false);
      m_onFinished = onFinished;

      OnTransitionFinished(m_playableDirector);

      LogScreenFaderIfNeeded();
    }
    /// <summary>
    /// SKIP reaches the end state at once through SkipTransition, and every type except MANUAL
    /// plays its to-black or from-black asset. MANUAL does nothing here: IsBlocking, m_state and
    /// any pending callback stay unchanged, and onFinished is never stored or called.
    /// </summary>
    public void PlayTransition(TransitionType transitionType, bool fadingToBlack, bool showThrobber, BasicCallback onFinished = null)
    {
      // get the given transition
      if (transitionType == TransitionType.SKIP)
      {
        SkipTransition(fadingToBlack, showThrobber, onFinished);
      }
      else if (transitionType != TransitionType.MANUAL)
      {
        PlayableAsset transition = GetTransition(transitionType, fadingToBlack);

        PlayTransition(transition, fadingToBlack, showThrobber, onFinished);
      }
    }
    /// <summary>
    /// Stores the callback, restarts the asset from time 0, then sets m_state before
    /// SetThrobberVisible reads it. Calling this while another transition plays replaces both the
    /// asset and the pending callback, and m_registered keeps the stopped handler from being added
    /// twice.
    /// </summary>
    public void PlayTransition(PlayableAsset asset, bool fadingToBlack, bool showThrobber, BasicCallback onFinished = null)
    {
      // set our transition data
      IsBlocking = true;

      // play the transition!
      m_onFinished = onFinished;
      m_playableDirector.playableAsset = asset;
      m_playableDirector.time = 0;
      m_playableDirector.Play();
      if (fadingToBlack) {
        m_state = State.TO_BLACK;
        if (showThrobber)
        {
          SetThrobberVisible(true);
        }
      }
      else {
        m_state = State.TO_CLEAR;
        // Plays the close clip only while the throbber is showing; OnThrobberClose deactivates it
        // once that clip stops.
        if (m_throbber.isActiveAndEnabled) {
          SetThrobberVisible(false);
        }
      }

      if (!m_registered)
      {
        m_playableDirector.stopped += OnTransitionFinished;
        m_registered = true;
      }

      LogScreenFaderIfNeeded();
    }

    private void LogScreenFaderIfNeeded() {
      // Writes the ToString snapshot to the GameModeFlow log only while the editor pref is on. It
      // also runs whenever that pref changes.
      if (TextBasedEditorPrefsBaseType.LOG_SCREEN_FADER_CHANGES.GetValue()) {
        LogToFileUtils.AppendToLog("GameModeFlow", ToString());
      }
    }

    private PlayableAsset GetTransition(TransitionType transitionType, bool fadingToBlack) {
      return fadingToBlack ? m_transitions[transitionType.EnumValue].m_toBlack : m_transitions[transitionType.EnumValue].m_fromBlack;
    }

    private string GetCurrentlyPlayingAssetName() {
      return m_playableDirector.playableAsset == null ? "null" : m_playableDirector.playableAsset.name;
    }

    public IEnumerator FadeToBlackAndWaitForFinish(bool showThrobber) {
      return PlayTransitionAndWaitForFinish(TransitionType.FADE, true, showThrobber);
    }

    public IEnumerator FadeOutOfBlackAndWaitForFinish(bool showThrobber) {
      return PlayTransitionAndWaitForFinish(TransitionType.FADE, false, showThrobber);
    }


    /// <summary>
    /// This method is not an iterator itself. The transition type is resolved now, but nothing
    /// plays until the returned enumerator is first advanced, because the methods it delegates to
    /// are iterators. MANUAL returns FunctionUtils.DoNothingIterable instead.
    /// </summary>
    public IEnumerator PlayTransitionAndWaitForFinish(TransitionType transitionType, bool fadingToBlack, bool showThrobber) {
      if (transitionType == TransitionType.SKIP) {
        return SkipTransitionAndWaitForFinish(fadingToBlack, showThrobber);
      }
      else if (transitionType != TransitionType.MANUAL) {
        return PlayTransitionAndWaitForFinish(GetTransition(transitionType, fadingToBlack), fadingToBlack, showThrobber);
      }
      return FunctionUtils.DoNothingIterable();
    }

    /// <summary>
    /// Passes no callback, so any pending m_onFinished is replaced with null. It waits at least one
    /// frame, then one frame at a time until OnTransitionFinished or OnWipeFinished clears
    /// IsBlocking.
    /// </summary>
    public IEnumerator PlayTransitionAndWaitForFinish(PlayableAsset asset, bool fadingToBlack, bool showThrobber) {
      PlayTransition(asset, fadingToBlack, showThrobber);

      yield return null;
      while (IsBlocking) {
        yield return null;
      }
    }

    /// <summary>
    /// SkipTransition finishes in the same call; the single yield only delays the caller by one
    /// frame.
    /// </summary>
    public IEnumerator SkipTransitionAndWaitForFinish(bool fadingToBlack, bool showThrobber) {
      SkipTransition(fadingToBlack, showThrobber);
      yield return null;
    }

    /// <summary>
    /// Called when the open clip ends; extrapolation None is what lets stopped fire. It switches to
    /// the idle clip on Loop, which raises no stopped event at its end, so the throbber idles until
    /// SetThrobberVisible plays the close clip.
    /// </summary>
    void OnThrobberOpen(PlayableDirector director) {
      m_throbber.stopped -= OnThrobberOpen;
      m_throbber.extrapolationMode = DirectorWrapMode.Loop;
      m_throbber.Play(m_throbberIdle);
    }

    /// <summary>
    /// Called when the close clip ends. The throbber stays hidden until a later to-black transition
    /// reactivates it.
    /// </summary>
    void OnThrobberClose(PlayableDirector director) {
      m_throbber.stopped -= OnThrobberClose;
      m_throbber.gameObject.SetActive(false);
    }

    /// <summary>
    /// Acts only during TO_BLACK or TO_CLEAR and does nothing in CLEAR or BLACK, so callers must
    /// set m_state before calling. Going to clear always plays the close clip whatever isVisible
    /// says.
    /// </summary>
    public void SetThrobberVisible(bool isVisible) {
      if (m_throbber != null) {
        switch (m_state) {
          case State.TO_BLACK:
            m_throbber.gameObject.SetActive(isVisible);
            // Subscribed on every call; OnThrobberOpen removes itself after firing once.
            m_throbber.stopped += OnThrobberOpen;
            m_throbber.extrapolationMode = DirectorWrapMode.None;
            m_throbber.ResetPlayableDirectorToBeginning(m_throbberOpen);
            m_throbber.Play(m_throbberOpen);
            break;

          case State.TO_CLEAR:
            m_throbber.extrapolationMode = DirectorWrapMode.None;
            m_throbber.stopped += OnThrobberClose;
            m_throbber.ResetPlayableDirectorToBeginning(m_throbberClose);
            m_throbber.Play(m_throbberClose);
            break;
        }
      }
    }

    public override string ToString() {
      Canvas canvas = GetComponent<Canvas>();
      return $"SCREEN FADER - Playing : {GetCurrentlyPlayingAssetName()}  State : {State.GetName(typeof(State), m_state)} GObj active : {gameObject.activeInHierarchy} scene: {gameObject.scene} renderOrder:{canvas.renderOrder} sortingOrder:{canvas.sortingOrder}";

    }
  }
}
