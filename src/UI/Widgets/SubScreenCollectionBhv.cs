/*
 * Builds a row of buttons for a set of sub-screen prefabs when its selected game mode starts, and
 * opens and closes those sub-screens through the ScreenStackBhv singleton. A button press,
 * ToggleSubScreenElement, CloseSubScreenElement or controller panel-cycle input starts one
 * coroutine held in m_ToggleCoroutine, and any new request stops the running one. That coroutine
 * first closes every other open sub-screen of the collection, then opens or closes the target,
 * playing timelines and audio, highlighting buttons and notifying push and pop listeners.
 * m_SubScreenElements, m_SubScreenButtons (keyed by prefab) and m_currentPanel are the shared
 * state, so element indexes and dictionary keys must stay in step. Entering the mode runs Init
 * before AddListeners, and exiting closes the active screen before clearing the lists, recycling
 * buttons and removing listeners.
 */
using Assets.Code.CommonLogic.Pooling;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Inputs;
using Assets.Code.Locale.Events;
using Assets.Code.Math;
using Assets.Code.UI.Canvases;
using Assets.Code.UI.Elements;
using Assets.Code.UI.Events;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Screens;
using Assets.Code.Utils;
using Assets.Code.Audio;
using Assets.Code.Item.Events;

using FMODUnity;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;
using UnityEngine.Timeline;


namespace Assets.Code.UI.Widgets
{
    public class SubScreenCollectionBhv : UiBaseBhv, IGameModeEnterStart, IGameModeExitComplete, IGameModeExitStart
    {
        [SerializeField]
        private SelectionGameModeType m_GameMode = new SelectionGameModeType(GameModeType.UNDETERMINED);
        [SerializeField]
        private List<GameObject> m_SubScreenPrefabs = new List<GameObject>();
        [SerializeField]
        private List<PreSpawnedScreenButton> m_AdditionalScreens = new List<PreSpawnedScreenButton>();
        [SerializeField]
        private float m_SecondsToWaitOnSwap = -1;

        [SerializeField]
        private GameObjectPoolBhv m_ButtonsGameObjectPoolBhv;
        [SerializeField]
        private Transform m_ButtonContainer;

        // Button prompt visibility
        [SerializeField]
        private bool m_showButtonPrompts;
        [SerializeField]
        private GameObject m_leftButtonPrompt;
        [SerializeField]
        private GameObject m_rightButtonPrompt;

        // PlayableDirector
        [Header("Timeline")]
        [SerializeField] private PlayableDirector m_PlayableDirector;
        /// <summary>
        /// The open timeline plays forward on open, and the close timeline plays from its first
        /// frame on close; an interrupted transition instead reverses whichever of the two is
        /// current.
        /// </summary>
        [SerializeField] private TimelineAsset m_OpenTimeline;
        [SerializeField] private TimelineAsset m_CloseTimeline;

        // Audio
        [Header("Audio")]
        [SerializeField] private EventReference m_overrideEnterSubScreenEventRef;
        [SerializeField] private EventReference m_overrideBetweenSubScreensEventRef;
        [SerializeField] private EventReference m_overrideExitSubScreenEventRef;

        /// <summary>
        /// Guards Init so buttons are built once per entry into the game mode; OnGameModeExitStart
        /// resets it so the next entry rebuilds.
        /// </summary>
        private bool m_IsInited;
        /// <summary>
        /// Prefab-side elements, pre-spawned ones first and then pooled ones in list order; panel
        /// cycling and m_currentPanel index into this list.
        /// </summary>
        private List<SubScreenElementBhv> m_SubScreenElements = new List<SubScreenElementBhv>();
        /// <summary>
        /// The running open or close routine, if any; starting another one stops it first, and each
        /// routine sets it back to null when it finishes.
        /// </summary>
        private Coroutine m_ToggleCoroutine;
        /// <summary>
        /// Push and pop listeners are called with the sub-screen prefab, not the spawned instance.
        /// </summary>
        private List<Action<GameObject>> m_OnPushSubScreenListeners = new List<Action<GameObject>>();
        private List<Action<GameObject>> m_OnPopSubScreenListeners = new List<Action<GameObject>>();

        /// <summary>
        /// Keyed by prefab GameObject; a value is null when a pooled button could not be spawned
        /// for that prefab.
        /// </summary>
        private Dictionary<GameObject, SubScreenButtonBhv> m_SubScreenButtons = new Dictionary<GameObject, SubScreenButtonBhv>();

        /// <summary>
        /// Pooled buttons only; these are the ones recycled by RemoveButtons and walked by the
        /// language and notification refreshes.
        /// </summary>
        private List<GameObject> m_spawnedButtons = new List<GameObject>();
        /// <summary>
        /// Index in m_SubScreenElements of the last element toggled by prefab, used as the starting
        /// point for cycling while a sub-screen is open.
        /// </summary>
        private int m_currentPanel = 0;

        //Animation
        public bool UseFastTransition { get; private set; }

        [Serializable]
        private struct PreSpawnedScreenButton
        {
            public SubScreenButtonBhv m_Button;
            public GameObject m_ScreenPrefab;
        }

        protected override void Awake()
        {
            // Cleared before base.Awake so Init always builds buttons on its first call.
            m_IsInited = false;
            base.Awake();
        }

        /// <summary>
        /// Repeated calls do nothing until OnGameModeExitStart resets m_IsInited; a rebuild
        /// recycles old pooled buttons before spawning new ones.
        /// </summary>
        public void Init()
        {
            if (!m_IsInited)
            {
                m_IsInited = true;
                RemoveButtons();
                SpawnButtons();
            }
        }

        private SubScreenButtonBhv SpawnButton()
        {
            m_ButtonsGameObjectPoolBhv.Init();
            GameObject buttonGameObject = m_ButtonsGameObjectPoolBhv.Spawn(m_ButtonContainer);
            // On a failed spawn null is returned, and SpawnButtons still records the element with
            // a null button.
            if (buttonGameObject == null)
            {
                UnityEngine.Debug.LogError("Couldn't spawn SubScreenButtonBhv.", gameObject);
                return null;
            }
            // Tracked so RemoveButtons can recycle it later.
            m_spawnedButtons.Add(buttonGameObject);
            buttonGameObject.SetActive(true);
            // May be null if the pooled object lacks the component; the caller logs that case.
            return buttonGameObject.GetComponent<SubScreenButtonBhv>();
        }

        private void SpawnButtons()
        {
            // Spawn 'pre-spawned' buttons
            foreach (PreSpawnedScreenButton preSpawnedScreenButton in m_AdditionalScreens)
            {
                // Pre-spawned buttons come before pooled ones in the element list, while
                // m_spawnedButtons holds only the pooled ones, so panel cycling indexes the
                // element list and finds each button through m_SubScreenButtons.
                SubScreenElementBhv newElement = preSpawnedScreenButton.m_ScreenPrefab.GetComponent<SubScreenElementBhv>();
                preSpawnedScreenButton.m_Button.Populate(this, newElement);
                m_SubScreenElements.Add(newElement);
                // Keyed by the prefab so ToggleSubScreenRoutine and CloseScreenRoutine can find
                // the button from a resolved prefab.
                m_SubScreenButtons[preSpawnedScreenButton.m_ScreenPrefab] = preSpawnedScreenButton.m_Button;
            }

            // Spawn buttons for the collection's children, maintaining the order specified
            foreach (GameObject subScreenPrefab in m_SubScreenPrefabs)
            {
                if (subScreenPrefab != null)
                {
                    SubScreenElementBhv elementBhv = subScreenPrefab?.GetComponent<SubScreenElementBhv>();
                    if (elementBhv != null)
                    {
                        SubScreenButtonBhv button = SpawnButton();
                        if (button != null)
                        {
                            button.Populate(this, elementBhv);
                        }
                        else
                        {
                            UnityEngine.Debug.LogError($"{nameof(SubScreenCollectionBhv)} \"{name}\" button prefab is missing " +
                                $"{nameof(SubScreenButtonBhv)}.", gameObject);
                        }
                        // The element is added even when its button is null, keeping element
                        // indexes in step with the prefab list; IsPanelButtonActive treats a null
                        // button as inactive.
                        m_SubScreenElements.Add(elementBhv);
                        m_SubScreenButtons[subScreenPrefab] = button;
                    }
                    else
                    {
                        UnityEngine.Debug.LogError($"{nameof(SubScreenCollectionBhv)} \"{name}\" has sub-screen element prefab missing {nameof(SubScreenElementBhv)}.", gameObject);
                    }
                }
            }

            // Sets prompt visibility for the current input device right after the buttons exist.
            CheckToEnableButtonPrompts();

            // Forces layout now so the container's size reflects the new buttons this frame.
            LayoutRebuilder.ForceRebuildLayoutImmediate(m_ButtonContainer as RectTransform);
        }

        private void RemoveButtons()
        {
            // Prompts are hidden while the buttons are torn down; SpawnButtons shows them again if
            // a controller is active.
            if (m_showButtonPrompts)
            {
                m_leftButtonPrompt.SetActive(false);
                m_rightButtonPrompt.SetActive(false);
            }

            // Only pooled buttons go back to the pool; pre-spawned buttons stay where they are.
            foreach (GameObject buttonGameObject in m_spawnedButtons)
            {
                m_ButtonsGameObjectPoolBhv.Recycle(buttonGameObject);
            }

            LayoutRebuilder.ForceRebuildLayoutImmediate(m_ButtonContainer as RectTransform);
            m_spawnedButtons.Clear();
        }

        /// <summary>
        /// Init runs before AddListeners so the buttons exist before any panel-cycle or language
        /// event reaches the handlers.
        /// </summary>
        public void OnGameModeEnterStart(GameModeType enteringGameMode, Boolean isLoad)
        {
            // Only enable/enter this game mode is it's the currently selected one.
            if (ReferenceEquals(enteringGameMode, m_GameMode.GetSelection()))
            {
                Init();
                AddListeners();
            }
        }

        public void OnGameModeExitComplete(GameModeType exitingGameMode)
        {
        }

        /// <summary>
        /// CloseActiveSubScreen walks m_SubScreenElements, so it runs before that list is cleared;
        /// resetting m_IsInited lets the next entry rebuild the buttons.
        /// </summary>
        public void OnGameModeExitStart(GameModeType exitingGameMode)
        {
            // Only handle exiting this game mode is it's the currently selected one.
            if (ReferenceEquals(exitingGameMode, m_GameMode.GetSelection()))
            {
                CloseActiveSubScreen();
                m_SubScreenElements.Clear();
                RemoveButtons();
                m_IsInited = false;
                RemoveListeners();
            }
        }

        private void AddListeners()
        {
            //Listen for Input UI Active device changes
            EventManager.AddListener<EventActiveInputDeviceChanged>(HandleActiveInputDeviceChanged, priority: 0);
            EventManager.AddListener<EventLanguageFallbacksSet>(HandleEventLanguageFallbacksSet, priority: -1000);

            //Listen for character panels cycle
            InputSystemBhv.AddListener("CycleLeftPanel", HandleInputPanelLeft);
            InputSystemBhv.AddListener("CycleRightPanel", HandleInputPanelRight);
        }

        private void RemoveListeners()
        {
            EventManager.RemoveListener<EventActiveInputDeviceChanged>(HandleActiveInputDeviceChanged);
            EventManager.RemoveListener<EventLanguageFallbacksSet>(HandleEventLanguageFallbacksSet);

            InputSystemBhv.RemoveListener("CycleLeftPanel", HandleInputPanelLeft);
            InputSystemBhv.RemoveListener("CycleRightPanel", HandleInputPanelRight);
        }

        /// <summary>
        /// Calls Refresh on pooled buttons only; RefreshButtons also covers pre-spawned ones.
        /// </summary>
        private void HandleEventLanguageFallbacksSet(EventLanguageFallbacksSet obj)
        {
            for(int i = 0; i < m_spawnedButtons.Count; i++)
            {
                m_spawnedButtons[i].GetComponent<SubScreenButtonBhv>().Refresh();
            }
        }

        private void HandleActiveInputDeviceChanged(EventActiveInputDeviceChanged evt)
        {
            CheckToEnableButtonPrompts();
        }

        /// <summary>
        /// Ignored while the tutorial archive or character sheet is open. With nothing open, right
        /// picks the first button that is active and left picks the last, so the first press opens
        /// an edge panel; with a sub-screen open, it steps from m_currentPanel. For example, with A
        /// active, B hidden and C active, right opens A and left opens C; with A open, right skips
        /// B and opens C.
        /// </summary>
        private void HandlePanelChange(int direction)
        {
            if (!SingletonMonoBehaviour<CommonUiBhv>.Instance.IsTutorialArchiveDisplaying && !SingletonMonoBehaviour<CommonUiBhv>.Instance.IsCharacterSheetOpen)
            {
                int? panelIndexToSelect = null;
                if (!HasAnySubScreensOpen())
                {
                    if (direction > 0) //Right
                    {
                        for (int i = 0; i < m_SubScreenElements.Count; i++)
                        {
                            if (IsPanelButtonActive(i))
                            {
                                panelIndexToSelect = i;
                                break;
                            }
                        }
                    }
                    else //Left
                    {
                        for (int i = m_SubScreenElements.Count - 1; i > -1; i--)
                        {
                            if (IsPanelButtonActive(i))
                            {
                                panelIndexToSelect = i;
                                break;
                            }
                        }
                    }
                }
                else
                {
                    if(FindActiveElement(m_currentPanel, direction, out int panelIndex))
                    {                       
                        panelIndexToSelect = panelIndex;
                    }
                }

                // Panel indices come from m_SubScreenElements, the same list the search ran over,
                // so the matching screen is picked. The click sound plays only when the toggle was
                // actually started, not when it was refused because the target is closing.
                if(panelIndexToSelect != null && ToggleSubScreenElement(m_SubScreenElements[panelIndexToSelect.Value]))
                {
                    SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.TabClick, AudioConsts.AUDIO_PRIORITY_MEDIUM, null);
                }
            }            
        }

        /// <summary>
        /// Acts only on the performed phase, so one press changes panel once.
        /// </summary>
        private void HandleInputPanelRight(string actionName, InputActionDelegateValues values)
        {
            if (values.m_performed)
            {
                UnityEngine.Debug.Log(string.Format("Right Trigger pressed: {0}", Time.time));
                HandlePanelChange(1);
            }
        }

        private void HandleInputPanelLeft(string actionName, InputActionDelegateValues values)
        {
            if (values.m_performed)
            {
                HandlePanelChange(-1);
            }
        }

        /// <summary>
        /// Starts one step past startingIndex and stops when it gets back there, so the starting
        /// panel is never returned unless wrapping lands on it. For example, with four elements,
        /// start 2 and direction 1, index 3 is checked, then 4 is passed to WrapInt, and so on. It
        /// is only called while a sub-screen is open, so the element list is not empty.
        /// </summary>
        private bool FindActiveElement(int startingIndex, int direction, out int activeIndex)
        {            
            for (int i = startingIndex + direction; i != startingIndex; i += direction)
            {
                i = MathUtils.WrapInt(i, m_SubScreenElements.Count);

                if (IsPanelButtonActive(i))
                {
                    activeIndex = i;
                    return true;
                }
            }          

            activeIndex = -1;
            return false;
        }

        /// <summary>
        /// Uses activeSelf, the button's own flag as set by HideButtons and EnableButtons,
        /// regardless of whether its parents are active.
        /// </summary>
        private bool IsPanelButtonActive(int index)
        {
            m_SubScreenButtons.TryGetValue(m_SubScreenElements[index].gameObject, out SubScreenButtonBhv button);
            return button != null && button.gameObject.activeSelf;
        }

        /// <summary>
        /// Refused while the target's instance is closing; unlike ToggleSubScreenElement it never
        /// opens a screen, does not clear item selection, and leaves m_currentPanel unchanged.
        /// </summary>
        public void CloseSubScreenElement(SubScreenElementBhv toggleSubscreenElement)
        {
            GameObject instance = SingletonMonoBehaviour<ScreenStackBhv>.Instance.FindInstance(toggleSubscreenElement.gameObject);
            if (instance != null && instance.GetComponent<UiScreenBhv>().ScreenState == UiScreenState.Closing)
            {
                return;
            }
            if (m_ToggleCoroutine != null)
            {
                StopCoroutine(m_ToggleCoroutine);
            }
            m_ToggleCoroutine = StartCoroutine(CloseSubScreenRoutine(toggleSubscreenElement));

        }

        /// <summary>
        /// Returns false only when the target's instance is already closing; otherwise it returns
        /// true after starting the routine, even if that routine later logs and stops. Item slot
        /// selection and the drag canvas are cleared before any screen change.
        /// </summary>
        public bool ToggleSubScreenElement(SubScreenElementBhv toggleSubscreenElement, UiScreenPushParams pushParams = null)
        {
            GameObject instance = SingletonMonoBehaviour<ScreenStackBhv>.Instance.FindInstance(toggleSubscreenElement.gameObject);
            if (instance != null && instance.GetComponent<UiScreenBhv>().ScreenState == UiScreenState.Closing)
            {
                return false;
            }
            if (m_ToggleCoroutine != null)
            {
                StopCoroutine(m_ToggleCoroutine);
            }

            EventEndInventoryItemSlotSelect.Trigger();
            SingletonMonoBehaviour<DragCanvasUiBhv>.Instance.Clear();

            m_ToggleCoroutine = StartCoroutine(ToggleSubScreenRoutine(toggleSubscreenElement, pushParams));

            // Only prefab elements are in the list, so passing a spawned instance leaves
            // m_currentPanel unchanged.
            int currentPanelIndex = m_SubScreenElements.IndexOf(toggleSubscreenElement);
            m_currentPanel = currentPanelIndex != -1 ? currentPanelIndex : m_currentPanel;

            return true;
        }

        /// <summary>
        /// Covers pre-spawned and pooled buttons alike.
        /// </summary>
        public void SetToggleable(bool toggleable)
        {
            foreach (SubScreenButtonBhv screenButton in m_SubScreenButtons.Values)
            {
                screenButton.GetButton().interactable = toggleable;
            }
        }

        /// <summary>
        /// The same delegate can be added more than once, and each Remove call takes out one
        /// occurrence.
        /// </summary>
        public void AddPushSubScreenListener(Action<GameObject> listener)
        {
            m_OnPushSubScreenListeners.Add(listener);
        }

        public void AddPopSubScreenListener(Action<GameObject> listener)
        {
            m_OnPopSubScreenListeners.Add(listener);
        }

        public void RemovePushSubScreenListener(Action<GameObject> listener)
        {
            m_OnPushSubScreenListeners.Remove(listener);
        }

        public void RemovePopSubScreenListener(Action<GameObject> listener)
        {
            m_OnPopSubScreenListeners.Remove(listener);
        }
        /// <summary>
        /// Listeners run in the order they were added; a listener that adds or removes listeners
        /// during the call changes the list mid-iteration, which List enumeration rejects with an
        /// exception.
        /// </summary>
        private void SignalPushSubScreenListeners(GameObject subscreenObj)
        {
            foreach (var listener in m_OnPushSubScreenListeners)
            {
                listener(subscreenObj);
            }
        }

        private void SignalPopSubScreenListeners(GameObject subscreenObj)
        {
            foreach (var listener in m_OnPopSubScreenListeners)
            {
                listener(subscreenObj);
            }
        }

        /// <summary>
        /// An interrupted open during the close timeline reverses that close; if a reverse is
        /// already running it is stopped instead; otherwise the open timeline plays. Extrapolation
        /// None means the director keeps no held final frame.
        /// </summary>
        public void OnScreenOpenPlayTimeline(bool isInterrupt)
        {
            if (m_PlayableDirector != null)
            {
                if (isInterrupt && m_PlayableDirector.playableAsset == m_CloseTimeline)
                {
                    m_PlayableDirector.extrapolationMode = DirectorWrapMode.None;
                    m_PlayableDirector.PlayReverse();
                }
                else if (m_PlayableDirector.IsPlayingReverse())
                {
                    m_PlayableDirector.StopPlayReverse();
                    m_PlayableDirector.extrapolationMode = DirectorWrapMode.None;
                }
                else
                {
                    m_PlayableDirector.extrapolationMode = DirectorWrapMode.None;
                    m_PlayableDirector.Play(m_OpenTimeline);
                }
            }
        }

        /// <summary>
        /// Mirrors the open case. Hold keeps the final frame of the close timeline once it ends,
        /// and the last branch resets to time 0 and calls Evaluate so the first frame is applied
        /// before Play.
        /// </summary>
        public void OnScreenClosePlayTimeline(bool isInterrupt)
        {
            if (m_PlayableDirector != null)
            {
                if (isInterrupt && m_PlayableDirector.playableAsset == m_OpenTimeline)
                {
                    m_PlayableDirector.extrapolationMode = DirectorWrapMode.Hold;
                    m_PlayableDirector.PlayReverse();
                }
                else if (m_PlayableDirector.IsPlayingReverse())
                {
                    m_PlayableDirector.StopPlayReverse();
                    m_PlayableDirector.extrapolationMode = DirectorWrapMode.Hold;
                }
                else
                {
                    m_PlayableDirector.Stop();
                    m_PlayableDirector.extrapolationMode = DirectorWrapMode.Hold;
                    m_PlayableDirector.playableAsset = m_CloseTimeline;
                    m_PlayableDirector.time = 0;
                    m_PlayableDirector.Evaluate();
                    m_PlayableDirector.Play(m_CloseTimeline);
                }
            }
        }

        /// <summary>
        /// The argument may be a prefab asset, whose scene is not loaded, or a spawned instance in
        /// a loaded scene; both the prefab and the instance are resolved before anything closes.
        /// This routine closes other open sub-screens first and never opens the target.
        /// </summary>
        private IEnumerator CloseSubScreenRoutine(SubScreenElementBhv toggleSubscreenElement)
        {
            GameObject subScreenPrefab = null;
            GameObject subScreenInstance;
            if (!toggleSubscreenElement.gameObject.scene.isLoaded)
            {
                subScreenPrefab = toggleSubscreenElement.gameObject;
                subScreenInstance = SingletonMonoBehaviour<ScreenStackBhv>.Instance.FindInstance(subScreenPrefab);
            }
            else
            {
                subScreenInstance = toggleSubscreenElement.gameObject;
                if (!SingletonMonoBehaviour<ScreenStackBhv>.Instance.FindPrefabForInstance(subScreenInstance, out subScreenPrefab))
                {
                    UnityEngine.Debug.LogError($"Could not find prefab for screen instance", this);
                    yield break;
                }
            }

            // True when any sub-screen it closed was still animating, which makes the timeline
            // calls reverse instead of restarting.
            bool isInterrupt = false;
            // Check to see if another sub screen is open and close it
            bool closedOtherScreen = false;
            foreach (SubScreenElementBhv otherSubScreenElement in m_SubScreenElements)
            {
                if (otherSubScreenElement.gameObject != subScreenPrefab)
                {
                    if (SingletonMonoBehaviour<ScreenStackBhv>.Instance.ContainsPrefab(otherSubScreenElement.gameObject))
                    {
                        UiScreenBhv otherScreen = SingletonMonoBehaviour<ScreenStackBhv>.Instance.FindInstance(otherSubScreenElement.gameObject).GetComponent<UiScreenBhv>();
                        if (otherScreen.ScreenState != UiScreenState.Closing)
                        {
                            if (otherScreen.IsAnimating)
                            {
                                isInterrupt = true;
                            }

                            if (!closedOtherScreen)
                            {
                                // The swap sound plays once per routine, however many other
                                // screens are closed.
                                var otherScreenEventRef = !m_overrideBetweenSubScreensEventRef.IsNull ? m_overrideBetweenSubScreensEventRef : AudioPathsBhv.InnMenuToMenuTransition;
                                SingletonMonoBehaviour<AudioMgr>.Instance.Play(otherScreenEventRef, AudioConsts.AUDIO_PRIORITY_MEDIUM, null);
                            }

                            UseFastTransition = true;
                            closedOtherScreen = true;
                            // Screens are closed one after another, each waiting
                            // m_SecondsToWaitOnSwap or its animation.
                            yield return CloseScreenRoutine(otherSubScreenElement.gameObject, m_SecondsToWaitOnSwap);
                        }
                    }
                }
            }
            
            UseFastTransition = closedOtherScreen;

            // A null instance means the target was not open, so only the other screens get closed.
            if (subScreenInstance != null && subScreenInstance.GetComponent<SubScreenElementBhv>().ScreenState != UiScreenState.Closing)
            {
                OnScreenClosePlayTimeline(isInterrupt);

                var exitedScreenEvent = !m_overrideExitSubScreenEventRef.IsNull ? m_overrideExitSubScreenEventRef : AudioPathsBhv.InnMenuToHeroesTransition;
                SingletonMonoBehaviour<AudioMgr>.Instance.Play(exitedScreenEvent, AudioConsts.AUDIO_PRIORITY_MEDIUM, null);
                yield return CloseScreenRoutine(subScreenPrefab);
            }

            m_ToggleCoroutine = null;
        }

        /// <summary>
        /// Same first half as CloseSubScreenRoutine; then the target opens if it has no instance or
        /// its instance is closing, and closes otherwise. For example, with A open, pressing B
        /// closes A with the swap sound and opens B without the open timeline or enter sound;
        /// pressing B again plays the close timeline and exit sound and closes B.
        /// </summary>
        private IEnumerator ToggleSubScreenRoutine(SubScreenElementBhv toggleSubscreenElement, UiScreenPushParams pushParams = null)
        {
            GameObject subScreenPrefab = null;
            GameObject subScreenInstance;
            if (!toggleSubscreenElement.gameObject.scene.isLoaded)
            {
                subScreenPrefab = toggleSubscreenElement.gameObject;
                subScreenInstance = SingletonMonoBehaviour<ScreenStackBhv>.Instance.FindInstance(subScreenPrefab);
            }
            else
            {
                subScreenInstance = toggleSubscreenElement.gameObject;
                if (!SingletonMonoBehaviour<ScreenStackBhv>.Instance.FindPrefabForInstance(subScreenInstance, out subScreenPrefab))
                {
                    UnityEngine.Debug.LogError($"Could not find prefab for screen instance", this);
                    yield break;
                }
            }

            bool isInterrupt = false;
            // Check to see if another sub screen is open and close it
            bool closedOtherScreen = false;
            foreach (SubScreenElementBhv otherSubScreenElement in m_SubScreenElements)
            {
                if (otherSubScreenElement.gameObject != subScreenPrefab)
                {
                    if (SingletonMonoBehaviour<ScreenStackBhv>.Instance.ContainsPrefab(otherSubScreenElement.gameObject))
                    {
                        UiScreenBhv otherScreen = SingletonMonoBehaviour<ScreenStackBhv>.Instance.FindInstance(otherSubScreenElement.gameObject).GetComponent<UiScreenBhv>();
                        if (otherScreen.ScreenState != UiScreenState.Closing)
                        {
                            if (otherScreen.IsAnimating)
                            {
                                isInterrupt = true;
                            }

                            if (!closedOtherScreen)
                            {
                                var otherScreenEventRef = !m_overrideBetweenSubScreensEventRef.IsNull ? m_overrideBetweenSubScreensEventRef : AudioPathsBhv.InnMenuToMenuTransition;
                                SingletonMonoBehaviour<AudioMgr>.Instance.Play(otherScreenEventRef, AudioConsts.AUDIO_PRIORITY_MEDIUM, null);
                            }

                            UseFastTransition = true;
                            closedOtherScreen = true;
                            yield return CloseScreenRoutine(otherSubScreenElement.gameObject, m_SecondsToWaitOnSwap);
                        }
                    }
                }
            }
            
            UseFastTransition = closedOtherScreen;

            if (subScreenInstance == null || subScreenInstance.GetComponent<SubScreenElementBhv>().ScreenState == UiScreenState.Closing)
            {
                // After a swap the collection's own open animation and enter sound are skipped,
                // since the swap sound already played.
                if (!closedOtherScreen)
                {
                    OnScreenOpenPlayTimeline(isInterrupt);

                    var enteredScreenEvent = !m_overrideEnterSubScreenEventRef.IsNull ? m_overrideEnterSubScreenEventRef : AudioPathsBhv.InnHeroesToMenuTransition;
                    SingletonMonoBehaviour<AudioMgr>.Instance.Play(enteredScreenEvent, AudioConsts.AUDIO_PRIORITY_MEDIUM, null);
                }

                subScreenInstance = toggleSubscreenElement.OpenScreen(pushParams);
                subScreenInstance.GetComponent<SubScreenElementBhv>().Init(this);

                // The resolved prefab must be a key built by SpawnButtons, or this lookup throws.
                m_SubScreenButtons[subScreenPrefab].Highlight(true);
                SignalPushSubScreenListeners(subScreenPrefab);
            }
            else
            {
                OnScreenClosePlayTimeline(isInterrupt);

                var exitedScreenEvent = !m_overrideExitSubScreenEventRef.IsNull ? m_overrideExitSubScreenEventRef : AudioPathsBhv.InnMenuToHeroesTransition;
                SingletonMonoBehaviour<AudioMgr>.Instance.Play(exitedScreenEvent, AudioConsts.AUDIO_PRIORITY_MEDIUM, null);
                yield return CloseScreenRoutine(subScreenPrefab);
            }

            m_ToggleCoroutine = null;
        }

        /// <summary>
        /// The prefab must have an instance on the screen stack. A null secondsToWait makes the
        /// lifted comparison false, as does a negative value, so both wait for the animation; 0.25
        /// waits a quarter second.
        /// </summary>
        private IEnumerator CloseScreenRoutine(GameObject subScreenPrefab, float? secondsToWait = null)
        {
            GameObject subScreenInstance = SingletonMonoBehaviour<ScreenStackBhv>.Instance.FindInstance(subScreenPrefab);
            SubScreenElementBhv elementBhv = subScreenInstance.GetComponent<SubScreenElementBhv>();
            elementBhv.ForceCloseScreen();
            m_SubScreenButtons[subScreenPrefab].Highlight(false);
            if (secondsToWait >= 0)
            {
                yield return new WaitForSeconds(secondsToWait.Value);
            }
            else
            {
                // The Unity null check also ends the wait if the instance is destroyed while
                // closing.
                while (elementBhv != null && elementBhv.IsAnimating)
                {
                    yield return null;
                }
            }
            // Pop listeners fire only after the wait, with the prefab.
            SignalPopSubScreenListeners(subScreenPrefab.gameObject);
        }

        /// <summary>
        /// Matches only prefab objects, since those are what the element list holds; returns null
        /// before Init or after a game mode exit.
        /// </summary>
        public SubScreenElementBhv FindElementByPrefab(GameObject prefab)
        {
            foreach (var child in m_SubScreenElements)
            {
                if (child.gameObject == prefab)
                {
                    return child;
                }
            }
            return null;
        }

        /// <summary>
        /// Pooled buttons only, as with the language refresh.
        /// </summary>
        public void CheckButtonNotifications()
        {
            for (int i = 0; i < m_spawnedButtons.Count; i++)
            {
                m_spawnedButtons[i].GetComponent<SubScreenButtonBhv>().CheckNotificationIcon();
            }
        }

        /// <summary>
        /// With includeClosingScreens true, any element on the stack counts; by default closing
        /// screens are skipped. An empty element list gives false.
        /// </summary>
        public bool HasAnySubScreensOpen(bool includeClosingScreens = false)
        {
            foreach (SubScreenElementBhv otherSubScreenElement in m_SubScreenElements)
            {
                //See if othet sub-screen element is open
                if (SingletonMonoBehaviour<ScreenStackBhv>.Instance.ContainsPrefab(otherSubScreenElement.gameObject))
                {
                    //Count closing screens
                    if (includeClosingScreens)
                    {
                        return true;
                    }
                    //Exclude closing screens
                    else if (!(SingletonMonoBehaviour<ScreenStackBhv>.Instance.FindInstance(otherSubScreenElement.gameObject).GetComponent<UiScreenBhv>().ScreenState == UiScreenState.Closing))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Passes the instance's element, so the toggle resolves its prefab through
        /// FindPrefabForInstance, takes its close branch, and leaves m_currentPanel as it was.
        /// </summary>
        public void CloseActiveSubScreen()
        {
            foreach (SubScreenElementBhv otherSubScreenElement in m_SubScreenElements)
            {
                //Close other active sub-screen elements
                var screen = SingletonMonoBehaviour<ScreenStackBhv>.Instance.FindInstance(otherSubScreenElement.gameObject);
                if (screen != null && screen.GetComponent<Screens.UiScreenBhv>().ScreenState != UiScreenState.Closing)
                {
                    ToggleSubScreenElement(screen.GetComponent<SubScreenElementBhv>());
                }
            }

        }

        /// <summary>
        /// Refreshes pre-spawned and pooled buttons alike.
        /// </summary>
        public void RefreshButtons()
        {
            foreach (var subScreenButton in m_SubScreenButtons.Values)
            {
                subScreenButton.Refresh();
            }
        }

        /// <summary>
        /// Exceptions are compared against the prefab keys, not button objects; a null list hides
        /// every button. Prompts are hidden too.
        /// </summary>
        public void HideButtons(List<GameObject> exceptions = null)
        {
            foreach (var subScreenButton in m_SubScreenButtons)
            {
                if ((exceptions == null) || (exceptions != null && !exceptions.Contains(subScreenButton.Key)))
                    subScreenButton.Value.gameObject.SetActive(false);
            }

            if (m_showButtonPrompts)
            {
                m_leftButtonPrompt.SetActive(false);
                m_rightButtonPrompt.SetActive(false);
            }
        }

        /// <summary>
        /// Each button's visibility follows IsUnlocked on its prefab's element, which also decides
        /// whether panel cycling can reach it.
        /// </summary>
        public void EnableButtons()
        {
            foreach (var subScreenButton in m_SubScreenButtons)
            {
                if (subScreenButton.Key.GetComponent<SubScreenElementBhv>().IsUnlocked())
                {
                    subScreenButton.Value.gameObject.SetActive(true);
                }
                else
                {
                    subScreenButton.Value.gameObject.SetActive(false);
                }
            }

            CheckToEnableButtonPrompts();
        }

        /// <summary>
        /// Prompts appear only when the active device is CONTROLLER and are hidden for any other
        /// device.
        /// </summary>
        public void CheckToEnableButtonPrompts()
        {
            if (m_showButtonPrompts)
            {
                bool showPrompt = SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.CONTROLLER;
                m_leftButtonPrompt.SetActive(showPrompt);
                m_rightButtonPrompt.SetActive(showPrompt);
            }
        }

        /// <summary>
        /// Returns the field itself, so its contents change on the next RemoveButtons or
        /// SpawnButtons.
        /// </summary>
        public List<GameObject> GetSpawnedButtons()
        {
            return m_spawnedButtons;
        }
    }
}
