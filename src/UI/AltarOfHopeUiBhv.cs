/*
 * Runs the altar screen's UI while the ALTAR_OF_HOPE game mode is active. On mode entry it
 * subscribes to profile, input-device, input-action and sub-screen events, fills the data context
 * with candle and progression values, shows the embark button that matches the input device, may
 * show a memory reminder, and sets which region tags can be selected. On mode exit it removes the
 * same listeners, stops biome ambience and unloads item assets. Hovering a region sets its title
 * and starts that biome's ambience. Opening a sub-screen hides the map controls, and closing one
 * restores them and refocuses the region that was opened. Embarking goes through OnEmbark, which
 * may show a dialog before ExitAltar ends the altar.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Code.Actor;
using Assets.Code.AltarOfHope;
using Assets.Code.Audio;
using Assets.Code.Audio.Narration;
using Assets.Code.CommonLogic.Pooling;
using Assets.Code.Data;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Inputs;
using Assets.Code.Item;
using Assets.Code.Library;
using Assets.Code.Loading.Installers;
using Assets.Code.Locale;
using Assets.Code.Player;
using Assets.Code.Profile;
using Assets.Code.Profile.Events;
using Assets.Code.UI.Elements;
using Assets.Code.UI.Events;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Tooltips;
using Assets.Code.UI.Widgets;
using Assets.Code.Utils;
using FMODUnity;
using Cinemachine;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.VFX;
using RedExternal;
using System;
using Assets.Code.Boss;
using System.Linq.Expressions;

namespace Assets.Code.UI
{
    /// <summary>
    /// Each of the three game-mode callbacks returns at once for any mode other than ALTAR_OF_HOPE.
    /// </summary>
    public class AltarOfHopeUiBhv : UiBaseBhv, IGameModeEnterStart,IGameModeEnterComplete, IGameModeExitComplete
    {
        [SerializeField] private DataContextBhv m_dataContextBhv = null;
        [SerializeField] private GameObject m_embarkBtn = null;
        [SerializeField] private GameObject m_mouseEmbarkBtn = null;
        [SerializeField] private SubScreenCollectionBhv m_altarSubScreenCollectionBhv = null;
        [SerializeField] private GameObject m_titleObj = null;
        [SerializeField] private PlayableDirector m_candleChangeDirector = null;
        [SerializeField] private GameObject m_selectionDiamond = null;
        [SerializeField] private ResourceDatabaseItem itemResourceDatabase = null;
        [SerializeField] private GameObjectPoolBhv m_milestonePool = null;

        /// <summary>
        /// Inspector-set pair of a biome name and a float parameter. StartBiomeAmbienceSfx finds a
        /// mapping by comparing m_biomeName with the hovered tag's RegionKey, so the two strings
        /// must match exactly.
        /// </summary>
        [Serializable]
        private class BiomeAmbienceMapping
        {
            public string m_biomeName;
            public ScriptableFloatParameter m_progressParam;

            private EventReference m_cachedEventRef;

            public EventReference EventRef
            {
                get
                {
                    // The reference is built on first read and cached. If the result is still null
                    // it is rebuilt on every later read. For example, a biome name "x" gives
                    // "event:/ui/map_screen/biome_vigniettes/x_biome_amb_vignette".
                    if (m_cachedEventRef.IsNull)
                    {
                        m_cachedEventRef = AudioEventUtils.MakeEventReference("event:/ui/map_screen/biome_vigniettes/" + m_biomeName + "_biome_amb_vignette");
                    }

                    return m_cachedEventRef;
                }
            }
        }

        [Header("Audio")]
        [SerializeField] private BiomeAmbienceMapping[] m_biomeAmbienceMappings = null;

        [SerializeField] private List<AltarRegionTag> m_altarRegionTags = new List<AltarRegionTag>();
        [SerializeField] private List<GameObject> m_introPrefabs = new List<GameObject>();

        /// <summary>
        /// Set by ExitAltar and cleared on each mode entry. While it is true, OnEmbark returns
        /// early, so a second embark cannot start a second exit.
        /// </summary>
        private bool m_exiting = false;
        /// <summary>
        /// The ambience event last started by a hover. It is reset to default after it is stopped,
        /// so a later stop call does not target it again.
        /// </summary>
        private EventReference m_currentBiomeAmbienceEventRef;

        /// <summary>
        /// Set in OnSubScreenPush to the region tag whose SubScreenPrefab matches the pushed
        /// object. WaitThenSelect gives it focus when the sub-screen closes. If no tag matches, it
        /// keeps its earlier value.
        /// </summary>
        private GameObject m_lastOpenRegion;

        /// <summary>
        /// Read fresh from the profile on each access. The cast to int drops any fractional part.
        /// </summary>
        private int CurrentCandleCount => (int)ProfileBhv.Instance.GetCurrentProfile().ProfileValues.GetValue(ProfileValueType.CANDLES);

        protected override void Awake()
        {
            base.Awake();

            // OnDestroy removes this registration by type.
            InstallerRegister.AddReference(this);
        }

        protected override void Start()
        {
            base.Start();

            // The pool is initialized before its children are walked. Each child must carry a
            // RewardLinkedTooltipBhv, because the result of GetComponent is used without a check.
            m_milestonePool.Init();

            for(var i = 0; i < m_milestonePool.transform.childCount; i++)
            {
                m_milestonePool.transform.GetChild(i).gameObject.GetComponent<RewardLinkedTooltipBhv>().AttemptToAddPanel();
            }
        }

        void OnDestroy()
        {
            InstallerRegister.RemoveReference(GetType());
        }

        public void OnGameModeEnterStart(GameModeType enteringGameMode, bool isLoad)
        {
            if (enteringGameMode != GameModeType.ALTAR_OF_HOPE)
            {
                return;
            }

            AddListeners();
            RefreshCandleValue();
            RefreshProgression();

            // Cleared on re-entry so that embarking works again after an earlier visit ended in
            // ExitAltar.
            m_exiting = false;

            m_altarSubScreenCollectionBhv.Init();
            m_altarSubScreenCollectionBhv.CheckButtonNotifications();

            // At most one embark button is visible, matching the active device. With any other
            // device value, both buttons stay hidden.
            m_embarkBtn.gameObject.SetActive(InputSystemBhv.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.CONTROLLER);
            m_mouseEmbarkBtn.gameObject.SetActive(InputSystemBhv.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.MOUSE_AND_KEYBOARD);

            //Memory of Camarazon Reminder
            if (CurrentCandleCount > 0 && ProfileBhv.Instance.GetCurrentProfile().GetHasCalculatedGroupValueProgress())
            {
                // The reminder runs only when there are candles and the group value progress has
                // been calculated. Actors are limited to those with any RUN_SURVIVE count, and
                // bosses to those with an end biome type. Memory inventory slot i is paired with
                // the i-th boss in that list. For example, if an actor has a RUN_SURVIVE count
                // above zero for bosses[1] but slot 1 is empty, the flag is set.
                bool foundAnActorWithUnsavedMemories = false;
                var actors = Library<uint, ActorInstance>.Instance.GetLibraryElements(MemoryActorPredicate);
                var bosses = Library<string, BossDefinition>.Instance.GetLibraryElements(MemoryBossPredicate);

                foreach (var actor in actors) 
                {
                    var memoirInventory = actor.GetMemoryInventory();

                    for(var i = 0; i < bosses.Count; i++)
                    {
                        var boss = bosses[i];

                        if(memoirInventory.GetItem(i) == null && actor.GetActorCount(ActorCountType.RUN_SURVIVE, boss.m_Id) > 0)
                        {
                            foundAnActorWithUnsavedMemories = true;
                            break;
                        }
                    }

                    // The outer scan stops as soon as one actor qualifies, so the dialog is shown
                    // at most once per entry.
                    if (foundAnActorWithUnsavedMemories)
                    {
                        break;
                    }
                }

                //Show reminder
                if (foundAnActorWithUnsavedMemories)
                {
                    // The dialog only informs the player: its callback just plays the confirm
                    // sound and changes no state.
                    CommonUiBhv.Instance.ShowConfirmationDialog(
                    CommonUiBhv.ConfirmationDialogType.HotkeyCloseable,
                    "",
                    Localization.Instance.GetString("altar_of_hope_memory_reminder"),
                    () =>
                    {
                        AudioMgr.Instance.Play(AudioPathsBhv.ClickConfirm);
                    },
                    Localization.Instance.GetString("continue_label"));
                }
            }           

            // Runs last, so the intro state decides which buttons and regions can be selected
            // after the setup above.
            CheckToEnableSubScreenButtons();

            bool MemoryActorPredicate(ActorInstance actor)
            {
                return actor.GetActorCount(ActorCountType.RUN_SURVIVE) > 0;
            }

            bool MemoryBossPredicate(BossDefinition bossDefinition)
            {
                return bossDefinition.m_EndBiomeType != null;
            }
        }

        /// <summary>
        /// During the intro, only sub-screen buttons and region tags whose prefab is listed in
        /// m_introPrefabs stay usable. Outside the intro, each region follows its
        /// SubScreenElementBhv unlock state and locked text. OnSubScreenPop passes true so that
        /// upgrade particles are checked when the player returns from a sub-screen. The method
        /// always ends by clearing the EventSystem selection.
        /// </summary>
        public void CheckToEnableSubScreenButtons(bool checkUpgradeParticles = false)
        {
            //disable sub screen buttons during intro
            if (AltarOfHopeBhv.HasInstance(false) && AltarOfHopeBhv.Instance.IsIntro)
            {
                m_altarSubScreenCollectionBhv.HideButtons(m_introPrefabs);
            }
            else
            {
                m_altarSubScreenCollectionBhv.EnableButtons();
            }

            foreach (var tag in m_altarRegionTags)
            {
                //Disable region buttons during intro
                if (AltarOfHopeBhv.HasInstance(false) && AltarOfHopeBhv.Instance.IsIntro)
                {
                    //check that this region is unlocked in the intro
                    if (m_introPrefabs.Contains(tag.SubScreenPrefab))
                    {
                        if(checkUpgradeParticles)
                        {
                            tag.CheckToPlayUpgradeParticles();
                        }

                        tag.SetSelectable(true, "");
                    }
                    else
                    {
                        tag.SetSelectable(false, "");
                    }
                }
                else
                {
                    // Outside the intro, every tag's SubScreenPrefab must carry a
                    // SubScreenElementBhv.
                    var subscreenElemBhv = tag.SubScreenPrefab.GetComponent<SubScreenElementBhv>();
                    tag.SetSelectable(subscreenElemBhv.IsUnlocked(), subscreenElemBhv.GetLockedString());

                    if (checkUpgradeParticles)
                    {
                        tag.CheckToPlayUpgradeParticles();
                    }
                }
            }

            // Selection is cleared here. After a pop, WaitThenSelect sets it again one frame
            // later.
            EventSystem.current.SetSelectedGameObject(null);
        }

        public void OnGameModeExitComplete(GameModeType exitingGameMode)
        {
            if (exitingGameMode != GameModeType.ALTAR_OF_HOPE)
            {
                return;
            }

            RemoveListeners();

            StopBiomeAmbienceSfx(m_currentBiomeAmbienceEventRef);
            // Reset so that no stale reference is stopped again by a later hover-out.
            m_currentBiomeAmbienceEventRef = default;

            // Stop all potentially started biome ambience events, just in case none are currently playing.
            foreach (BiomeAmbienceMapping mapping in m_biomeAmbienceMappings)
            {
                StopBiomeAmbienceSfx(mapping.EventRef);
            }

            // The item database is optional in the inspector, so assets are unloaded only when one
            // is assigned.
            if(itemResourceDatabase != null)
            {
                itemResourceDatabase.UnloadLoadedAssets();
            }
        }

        private void AddListeners()
        {
            EventManager.AddListener<EventProfileValueChanged>(HandleEventProfileValueChanged);
            EventManager.AddListener<EventProfileUnlock>(HandleEventProfileUnlock);
            EventManager.AddListener<EventActiveInputDeviceChanged>(HandleEventActiveInputDeviceChanged, false, -1000);

            // The "NextStat" action is handled by HandleInputDpadDown, which toggles the token
            // glossary.
            InputSystemBhv.AddListener("Embark", HandleInputEmbark);
            InputSystemBhv.AddListener("NextStat", HandleInputDpadDown);

            m_altarSubScreenCollectionBhv.AddPushSubScreenListener(OnSubScreenPush);
            m_altarSubScreenCollectionBhv.AddPopSubScreenListener(OnSubScreenPop);
        }

        private void RemoveListeners()
        {
            EventManager.RemoveListener<EventProfileValueChanged>(HandleEventProfileValueChanged);
            EventManager.RemoveListener<EventProfileUnlock>(HandleEventProfileUnlock);
            EventManager.RemoveListener<EventActiveInputDeviceChanged>(HandleEventActiveInputDeviceChanged);

            InputSystemBhv.RemoveListener("Embark", HandleInputEmbark);
            InputSystemBhv.RemoveListener("NextStat", HandleInputDpadDown);
            m_altarSubScreenCollectionBhv.RemovePushSubScreenListener(OnSubScreenPush);
            m_altarSubScreenCollectionBhv.RemovePopSubScreenListener(OnSubScreenPop);
        }

        private void HandleEventActiveInputDeviceChanged(EventActiveInputDeviceChanged obj)
        {
            // Only re-evaluated while one of the buttons is visible. While a sub-screen hides
            // both, a device change leaves them hidden, and OnSubScreenPop recomputes them from
            // the current device.
            if(m_embarkBtn.activeSelf || m_mouseEmbarkBtn.activeSelf)
            {
                m_embarkBtn.gameObject.SetActive(obj.m_inputDevice == InputSystemBhv.InputDevice.CONTROLLER);
                m_mouseEmbarkBtn.gameObject.SetActive(obj.m_inputDevice == InputSystemBhv.InputDevice.MOUSE_AND_KEYBOARD);
            }
        }

        /// <summary>
        /// Ignored unless the controller embark button is shown. When the action starts, it focuses
        /// that button. When the action reports canceled, it runs OnEmbark.
        /// </summary>
        private void HandleInputEmbark(string actionname, InputActionDelegateValues values)
        {
            if (!m_embarkBtn.activeSelf)
                return;

            if (values.m_started)
            {
                EventSystem.current.SetSelectedGameObject(m_embarkBtn);
            }

            if (values.m_canceled)
            {
                OnEmbark();
            }
        }

        private void HandleInputDpadDown(string actionName, InputActionDelegateValues values)
        {
            if (values.m_performed)
            {
                // The glossary is not toggled while the character sheet is shown in tooltip view.
                if (CommonUiBhv.Instance.IsCharacterSheetActiveInTooltipView())
                {
                    return;
                }

                CommonUiBhv.Instance.ToggleTokenGlossary(ScreenStackBhv.Layer.Modal);
            }
        }

        /// <summary>
        /// obj is compared with each tag's SubScreenPrefab to remember which region was opened. The
        /// title, selection diamond, both embark buttons and the map canvas interactivity are all
        /// turned off.
        /// </summary>
        private void OnSubScreenPush(GameObject obj)
        {
            m_titleObj.SetActive(false);

            foreach (var tag in m_altarRegionTags)
            {
                // Disabled on every region tag, not only on the opened one.
                tag.GetComponent<Selectable>().enabled = false;

                if (tag.SubScreenPrefab == obj)
                {
                    m_lastOpenRegion = tag.gameObject;
                }
            }

            m_selectionDiamond.SetActive(false);
            m_embarkBtn.gameObject.SetActive(false);
            m_mouseEmbarkBtn.gameObject.SetActive(false);
            AltarOfHopeBhv.Instance.SetMapCanvasGroupInteractable(false);
        }

        private void OnSubScreenPop(GameObject obj)
        {
            // Recomputed from the current device, because device changes were ignored while the
            // buttons were hidden.
            m_embarkBtn.gameObject.SetActive(InputSystemBhv.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.CONTROLLER);
            m_mouseEmbarkBtn.gameObject.SetActive(InputSystemBhv.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.MOUSE_AND_KEYBOARD);
            m_altarSubScreenCollectionBhv.CheckButtonNotifications();
            m_titleObj.SetActive(true);
            //Check we're not closing instantly
            if (!m_altarSubScreenCollectionBhv.UseFastTransition)
            {
                // When UseFastTransition is true, the map stays non-interactable and no region is
                // refocused here.
                AltarOfHopeBhv.Instance.SetMapCanvasGroupInteractable(true);
                CheckToEnableSubScreenButtons(true);
                StartCoroutine(WaitThenSelect());
            }
            
        }

        //One Frame delay
        private IEnumerator WaitThenSelect()
        {
            // One frame after the pop, the selection cleared by CheckToEnableSubScreenButtons is
            // replaced with the last opened region, and the diamond is shown again.
            yield return null;
            EventSystem.current.SetSelectedGameObject(m_lastOpenRegion);
            m_selectionDiamond.SetActive(true);
        }

        private void HandleEventProfileValueChanged(EventProfileValueChanged obj)
        {
            switch (obj.m_ProfileValueType)
            {
                // Only CANDLES changes are handled. The text is updated first, then the
                // candle-change timeline plays.
                case ProfileValueType valueType when valueType == ProfileValueType.CANDLES:
                    RefreshCandleValue();
                    m_candleChangeDirector.Play();
                    break;
            }
        }

        private void HandleEventProfileUnlock(EventProfileUnlock obj)
        {
            // Progression is refreshed only when the event asks for a save or refresh.
            if (obj.m_ShouldSaveOrRefresh)
            {
                RefreshProgression();
            }
        }

        private void RefreshCandleValue()
        {
            m_dataContextBhv.SetStringValue("candle_value", CurrentCandleCount.ToString());
            // The overflow total comes from the prestige profile values, not from the main values.
            m_dataContextBhv.SetStringValue("candle_overflow_total", ProfileBhv.Instance.GetCurrentProfile().PrestigeProfileValues.GetValue(ProfileValueType.CANDLES).ToString());
        }

        private void RefreshProgression()
        {
            m_dataContextBhv.SetBoolValue("progression_complete", ProfileBhv.Instance.GetCurrentProfile().GetHasCompletedAllUnlockCollectionProgress());
        }

        /// <summary>
        /// Guards are checked in order: a game mode change or load in progress, then an exit
        /// already started. The active sub-screen is closed before anything else. During the intro,
        /// having candles shows a failure dialog and stays on the altar, while zero candles exits
        /// at once. After the intro, having candles with all unlock progress complete triggers a
        /// prestige transfer attempt and then a dialog whose confirm runs ExitAltar. Otherwise it
        /// exits directly. For example, 3 candles during the intro gives the dialog only, and 3
        /// candles after completing all progress gives the transfer, then the dialog.
        /// </summary>
        public void OnEmbark()
        {
            if (Singleton<GameModeMgr>.Instance.IsChangingState() || GameModeMgr.IsLoadingGameMode)
                return;

            // Avoid getting in weird states by closing it below
            if (m_exiting)
            {
                return;
            }

            m_altarSubScreenCollectionBhv.CloseActiveSubScreen();

            bool isIntro = false;

            if (AltarOfHopeBhv.Instance.IsIntro)
            {
                isIntro = true;
            }
         
            if (isIntro)
            {
                if (CurrentCandleCount > 0)
                {
                    CommonUiBhv.Instance.ShowConfirmationDialog(
                    CommonUiBhv.ConfirmationDialogType.HotkeyCloseable,
                    "",
                    Localization.Instance.GetString("altar_of_hope_on_embark_fail_label"),
                    () =>
                    {
                        AudioMgr.Instance.Play(AudioPathsBhv.ClickConfirm);
                    },
                    Localization.Instance.GetString("continue_label"));
                }
                else
                {
                    ExitAltar();
                }

                return;
            }


            //Warn the player that the candles will overfill if they dont progress
            if (CurrentCandleCount > 0 && ProfileBhv.Instance.GetCurrentProfile().GetHasCompletedAllUnlockCollectionProgress())
            {
                // The transfer is attempted before the dialog appears, not inside its confirm
                // callback.
                ProfileBhv.Instance.GetCurrentProfile().TryPrestigeTransfer(ProfileValueType.CANDLES);
                CommonUiBhv.Instance.ShowConfirmationDialog(
                    CommonUiBhv.ConfirmationDialogType.Default,
                    "",
                    Localization.Instance.GetString("altar_exit_candles_maxed_label"),
                    ExitAltar,
                    Localization.Instance.GetString("continue_label"));
            }
            else
            {
                ExitAltar();
            }
        }

        private void ExitAltar()
        {
            // Set first, so any OnEmbark call made during the exit returns early.
            m_exiting = true;
            AltarOfHopeBhv.Instance.EndAltarOfHope();
            AudioMgr.Instance.Play(AudioPathsBhv.ClickConfirm);
            NarrationMgr.Instance.Queue(NarrationType.ALTAR_OF_HOPE_EXIT);
        }

        //------------------------------- Parameters ----------------------------------//
        public void OnSelectionHoverChange(ScriptableParameter<GameObject> hoverParameter)
        {
            EventReference sfxToPlay;

            if (hoverParameter.value != null)
            {
                string biomeName = hoverParameter.value.GetComponent<AltarRegionTag>().RegionKey;

                //Texts
                m_dataContextBhv.SetStringValue("selection_title", Localization.Instance.GetString($"altar_region_{biomeName}_name"));

                // Audio
                StartBiomeAmbienceSfx(biomeName);
                sfxToPlay = AudioPathsBhv.BiomeHighlight;

            }
            else
            {
                StopBiomeAmbienceSfx(m_currentBiomeAmbienceEventRef);
                m_currentBiomeAmbienceEventRef = default;

                sfxToPlay = AudioPathsBhv.BiomeUnhighlight;
            }

            AudioMgr.Instance.Play(sfxToPlay);
        }

        public void OnRegionClick(GameObject subScreenPrefab)
        {
            // Clicks are ignored while a sub-screen is open. The click sound plays only if a
            // matching element is found.
            if (!m_altarSubScreenCollectionBhv.HasAnySubScreensOpen(false))
            {
                var subScreenEl = m_altarSubScreenCollectionBhv.FindElementByPrefab(subScreenPrefab);

                if (subScreenEl != null)
                {
                    AudioMgr.Instance.Play(AudioPathsBhv.TabClick);
                    m_altarSubScreenCollectionBhv.ToggleSubScreenElement(subScreenEl);
                }
            }
        }

        public void OnReflectionButtonClick()
        {
            // Performs the same transfer that OnEmbark attempts, but without checking the candle
            // count or progress here.
            ProfileBhv.Instance.GetCurrentProfile().TryPrestigeTransfer(ProfileValueType.CANDLES);
            AudioMgr.Instance.Play(AudioPathsBhv.MinorClick);
        }

        private void StartBiomeAmbienceSfx(string biomeName)
        {
            // Hovers during a mode load or outside the altar mode are logged and dropped, leaving
            // the current ambience as it is.
            if (GameModeMgr.IsLoadingGameMode)
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Ignoring Altar of Hope biome ambience for \"{biomeName}\" since it's too early.", gameObject);
                return;
            }

            if (GameModeMgr.CurrentMode != GameModeType.ALTAR_OF_HOPE)
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Ignoring Altar of Hope biome ambience for \"{biomeName}\" since this isn't the active game mode.", gameObject);
                return;
            }

            int index = Array.FindIndex(m_biomeAmbienceMappings, mapping => mapping.m_biomeName == biomeName);

            // With no mapping for this name, the error is logged and the previous ambience keeps
            // playing.
            if (index == -1)
            {
                Debug.LogError($"Missing {nameof(BiomeAmbienceMapping)} for \"{biomeName}\" biome.", gameObject);
                return;
            }

            BiomeAmbienceMapping mapping = m_biomeAmbienceMappings[index];
            // The previous ambience is stopped before its reference is replaced, so only one biome
            // event is tracked at a time.
            StopBiomeAmbienceSfx(m_currentBiomeAmbienceEventRef);
            m_currentBiomeAmbienceEventRef = mapping.EventRef;

            // If the reference is null here, the previous ambience has already been stopped and
            // the null reference is stored.
            if (m_currentBiomeAmbienceEventRef.IsNull)
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Biome mouseover ambience for \"{biomeName}\" not found.", gameObject);
                return;
            }

            float progress = mapping.m_progressParam.value;
            // The mapping's progress parameter value is passed to the event as "map_biome_state".
            AudioMgr.ParamData biomeStateParam = new AudioMgr.ParamData("map_biome_state", progress);
            AudioMgr.Instance.Play(m_currentBiomeAmbienceEventRef, 1, biomeStateParam);
        }

        private void StopBiomeAmbienceSfx(EventReference eventRef)
        {
            // Null references are skipped. Other events are stopped with a fade-out allowed.
            if (!eventRef.IsNull)
            {
                AudioMgr.Instance.Stop(eventRef, allowFadeout: true);
            }
        }

        public GameObjectPoolBhv GetMilestonePool()
        {
            return m_milestonePool;
        }

        public void OnGameModeEnterComplete(GameModeType enteringGameMode, bool isLoad)
        {
            if (enteringGameMode != GameModeType.ALTAR_OF_HOPE)
            {
                return;
            }

            // The diamond is hidden when entry completes and is shown again by WaitThenSelect
            // after a sub-screen closes.
            m_selectionDiamond.SetActive(false);
        }
    }
}
