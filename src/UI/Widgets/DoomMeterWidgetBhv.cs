/*
 * Shows the run's DOOM value as a row of notch objects cloned from a template notch, filling and
 * emptying them with timeline animations. When the screen opens, Init subscribes to run-value and
 * doom-reset events, matches the notch count to the DOOM max, then starts an update. The update
 * compares the new value with the static s_currentValue, which every instance shares and the
 * static reset helpers change, to choose which notches animate; it then queues narration, plays
 * the animations staggered and rebuilds the tooltip. An update requested while the object is
 * inactive is deferred through m_updateOnEnable. Sound effects come from animation events and read
 * the value cached by the latest update.
 */
using System.Collections.Generic;
using System.Text;
using Assets.Code.Actor;
using Assets.Code.Audio;
using Assets.Code.Audio.Narration;
using Assets.Code.Boss;
using Assets.Code.Buff;
using Assets.Code.Campaign;
using Assets.Code.Data;
using Assets.Code.Doom;
using Assets.Code.Doom.Events;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Library;
using Assets.Code.Locale;
using Assets.Code.Locale.Events;
using Assets.Code.Math;
using Assets.Code.Run;
using Assets.Code.Run.Events;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Tooltips;
using Assets.Code.Utils;
using FMODUnity;
using RedExternal;
using UnityEngine;
using UnityEngine.Playables;

namespace Assets.Code.UI.Widgets {

    public class DoomMeterWidgetBhv : UiScreenWidgetBhv {

        /// <summary>
        /// Template notch: its parent is the container that receives the clones, and it is hidden
        /// once clones have been built.
        /// </summary>
        [SerializeField]
        private UnityEngine.GameObject m_doomNotchObject;

        [SerializeField]
        private TextTooltipBhv m_tooltipBhv;

        [SerializeField]
        private PlayableAsset m_fillAppearTimeline;

        [SerializeField]
        private PlayableAsset m_fillDisappearTimeline;

        [SerializeField]
        private ResourceDatabaseBoss m_bossDatabase;

        /// <summary>
        /// Plays the max-loathing animation on a doom reset; while it is playing, DOOM value
        /// changes are ignored so the forced max display stays on screen.
        /// </summary>
        [SerializeField]
        private PlayableDirector m_maxLoathingDirector;

        /// <summary>
        /// Each of these objects is renamed in Awake.
        /// </summary>
        [SerializeField]
        private List<GameObject> m_timelineTestObjects = new List<GameObject>();

        #region audio

        [Header("Audio")]
        [SerializeField, Range(0f, 2f)]
        [Tooltip("Delay to avoid covering the doom SFX with narration as much.")]
        private float m_narrationDelaySeconds = 0.6f;

        #endregion //audio

        /// <summary>
        /// Last displayed DOOM value, shared by all instances; each update animates only the
        /// notches between this value and the new one, so setting it to 0 makes the next update
        /// fill every notch from empty.
        /// </summary>
        private static int s_currentValue;

        /// <summary>
        /// Value from the latest update, read later by PlayDoomSfx when animation events fire,
        /// after the coroutine has already moved on.
        /// </summary>
        private int m_cachedDoomForSfx;

        /// <summary>
        /// Guard so repeated Init calls, one per screen open, never subscribe the handlers twice.
        /// </summary>
        private bool m_listenersAdded;

        /// <summary>
        /// Set when an update is requested while the object is inactive; OnEnable consumes it.
        /// </summary>
        private bool m_updateOnEnable;

        /// <summary>
        /// Live notch clones in display order; the notch at index i is filled when i is below the
        /// displayed value.
        /// </summary>
        private List<UnityEngine.GameObject> m_doomObjects = new List<UnityEngine.GameObject>();

        protected override void Awake() {
            base.Awake();
            foreach (UnityEngine.GameObject obj in m_timelineTestObjects) {
                obj.name = "TEST";
            }
        }

        private void AddEventListeners() {
            if (m_listenersAdded) {
                return;
            }

            m_listenersAdded = true;
            EventManager.AddListener<EventRunValueChanged>(HandleEventRunValueChange);
            EventManager.AddListener<EventDoomReset>(HandleEventDoomReset);
        }

        private void RemoveEventListeners() {
            // Clearing the flag lets the next Init subscribe again after the screen closes.
            m_listenersAdded = false;
            EventManager.RemoveListener<EventRunValueChanged>(HandleEventRunValueChange);
            EventManager.RemoveListener<EventDoomReset>(HandleEventDoomReset);
        }

        public override void OnScreenOpenStart() {
            base.OnScreenOpenStart();

            Init();
        }

        /// <summary>
        /// The notch count must be fixed before UpdateDoom, because the update coroutine only walks
        /// the existing clones; with none, nothing animates.
        /// </summary>
        public void Init() {
            AddEventListeners();

            UpdateMaxDoomObjects();
            UpdateDoom(true, true);
        }

        /// <summary>
        /// Creates or removes doom notch objects so their count matches the doom max.
        /// </summary>
        private void UpdateMaxDoomObjects() {

            // Rounded max, e.g. a max of 5.0 gives five notches.
            int maxDoom = MathUtils.RoundToInt(
                SingletonMonoBehaviour<RunBhv>.Instance.RunValues.GetMaxValue(RunValueType.DOOM)
                );

            var boss = SingletonMonoBehaviour<RunBhv>.Instance.RunManager.Boss;

            // Has the correct amount or boss is null
            if (m_doomObjects.Count == maxDoom || boss == null) {
                return;
            }

            var doomContainer = m_doomNotchObject.transform.parent;

            // Grows or shrinks one notch at a time, e.g. 3 clones with a max of 5 appends two new
            // clones, while 6 clones with a max of 4 destroys the last two.
            while (m_doomObjects.Count != maxDoom) {
                // has less than we need, increase count
                if (m_doomObjects.Count < maxDoom) {
                    var newDoomObj = Instantiate(m_doomNotchObject, doomContainer);
                    newDoomObj.SetActive(true);
                    m_doomObjects.Add(newDoomObj);
                } else { // has more than we need, decrease count
                    var doomObj = m_doomObjects[m_doomObjects.Count - 1];
                    // Each clone appears in the list only once, so removing by reference drops the
                    // last entry.
                    m_doomObjects.Remove(doomObj);
                    Destroy(doomObj);
                }
            }

            // Hide template notch
            m_doomNotchObject.SetActive(false);

            // The boss resource supplies the small blessing sprite for every notch and is released
            // once all notches have it.
            var bossResource = m_bossDatabase.GetResource(boss.m_Id);

            for (int i = 0; i < m_doomObjects.Count; i++) {
                var dataContextBhv = m_doomObjects[i].GetComponent<DataContextBhv>();
                // Final notch
                dataContextBhv.SetBoolValue("final_pip", i == maxDoom - 1);
                dataContextBhv.SetSpriteValue("blessed_icon", bossResource.m_BlessingSprite_Small);
            }

            m_bossDatabase.CleanAssetReference(boss.m_Id);
        }

        public override void OnScreenCloseStart() {
            base.OnScreenCloseStart();

            RemoveEventListeners();
        }

        private void HandleEventRunValueChange(EventRunValueChanged evt) {
            if (evt.m_RunValueType != RunValueType.DOOM) {
                return;
            }

            // Ignored while the max-loathing animation plays, so a value change does not overwrite
            // the forced full display.
            if (PlayableDirectorUtil.IsPlaying(m_maxLoathingDirector)) {
                return;
            }

            UpdateDoom(true, true);
        }

        private void HandleEventDoomReset(EventDoomReset obj) {
            // Subscribes for one stop; OnDoomMaxComplete removes the handler, so repeated resets
            // do not pile up handlers.
            m_maxLoathingDirector.stopped += OnDoomMaxComplete;
            m_maxLoathingDirector.Play();

            // Forces the display to the max rather than the run value, e.g. all five notches
            // filled when the max is 5.
            UpdateDoom(true, true, MathUtils.RoundToInt(SingletonMonoBehaviour<RunBhv>.Instance.RunValues.GetMaxValue(RunValueType.DOOM)));
            // The modal is closed later by UpdateDoomCoroutine, once this director has stopped and
            // the displayed value is above zero.
            SingletonMonoBehaviour<CommonUiBhv>.Instance.ShowDoomResetScreen(ScreenStackBhv.Layer.Modal);
        }

        private void OnDoomMaxComplete(PlayableDirector director) {
            m_maxLoathingDirector.stopped -= OnDoomMaxComplete;
        }

        /// <summary>
        /// Zeroing the shared value makes the next update animate every filled notch from empty;
        /// the widget update is requested only when a GameUIBhv exists.
        /// </summary>
        public static void ResetCurrentValue() {
            s_currentValue = 0;

            if (SingletonMonoBehaviour<GameUIBhv>.Instance != null) {
                SingletonMonoBehaviour<GameUIBhv>.Instance.UpdateDoomWidget();
            }
        }

        /// <summary>
        /// Reloads the shared value from the run when a RunBhv exists, so the next update animates
        /// only changes after that value; with no run it stays 0.
        /// </summary>
        public static void ResetOrReloadCurrentValue() {
            s_currentValue = 0;

            if (SingletonMonoBehaviour<RunBhv>.HasInstance(false)) {
                s_currentValue = MathUtils.RoundToInt(
                    SingletonMonoBehaviour<RunBhv>.Instance.RunValues.GetValue(RunValueType.DOOM)
                    );
            }

            if (SingletonMonoBehaviour<GameUIBhv>.Instance != null) {
                SingletonMonoBehaviour<GameUIBhv>.Instance.UpdateDoomWidget();
            }
        }

        protected override void OnEnable() {
            base.OnEnable();

            // Runs a deferred update only after Awake; the flag is cleared even when the biome
            // title is showing, and in that case the deferred update is dropped.
            if (IsAwake && m_updateOnEnable) {
                m_updateOnEnable = false;

                if (!SingletonMonoBehaviour<CommonUiBhv>.Instance.IsBiomeTitleDisplaying) {
                    // A deferred update always animates and narrates with no forced value, so it
                    // reads the run value; the arguments of the original request are not kept.
                    StartCoroutine(UpdateDoomCoroutine(true, true));
                }
            }
        }

        /// <summary>
        /// Coroutines cannot start on an inactive object, so the update is postponed to OnEnable
        /// instead.
        /// </summary>
        public void UpdateDoom(bool animate, bool playNarration, int forcedValue = 0) {
            if (gameObject.activeInHierarchy) {
                StartCoroutine(
                    UpdateDoomCoroutine(animate, playNarration, forcedValue)
                    );
            } else {
                m_updateOnEnable = true;
            }
        }

        private IEnumerator<YieldInstruction> UpdateDoomCoroutine(bool animate, bool playNarration, int forcedValue = 0) {
            // Only a positive forcedValue overrides the run value, so 0 means "read the run" and a
            // forced display of zero is not possible.
            int currentDoom = (forcedValue > 0) ?
                forcedValue :
                MathUtils.RoundToInt(
                    SingletonMonoBehaviour<RunBhv>.Instance.RunValues.GetValue(RunValueType.DOOM)
                    );

            m_cachedDoomForSfx = currentDoom;

            List<PlayableDirector> appearAnims = null;
            List<PlayableDirector> disappearAnims = null;
            // Example: going from 2 to 4 with five notches resets indices 2 and 3 for the appear
            // animation, snaps 0 and 1 to filled and snaps 4 to empty; going from 4 to 1 queues
            // indices 3, 2 and 1 to empty. At most one list is used per call, since appear needs
            // s_currentValue ≤ i < currentDoom and disappear needs the reverse.
            for (int i = 0; i < m_doomObjects.Count; ++i) {
                var director = m_doomObjects[i].GetComponent<PlayableDirector>();

                if (i < currentDoom) // In fill range?
                {
                    // Only notches between the old and new value animate; with animate false every
                    // notch snaps to its end state.
                    if (s_currentValue <= i && i < currentDoom && animate) {
                        if (appearAnims == null) {
                            appearAnims = new List<PlayableDirector>();
                        }

                        // Increment value
                        appearAnims.Add(director);

                        // Rewound to the start so the notch looks empty until its staggered Play
                        // call further down.
                        PlayableDirectorUtil.ResetPlayableDirectorToBeginning(director, m_fillAppearTimeline);
                    } else {
                        PlayableDirectorUtil.ForceDirectorToEndOfTimeline(
                            director,
                            m_fillAppearTimeline,
                            true
                            );
                    }
                } else // Out of fill range?
                {
                    if (currentDoom <= i && i < s_currentValue && animate) {
                        if (disappearAnims == null) {
                            disappearAnims = new List<PlayableDirector>();
                        }

                        // Decrement value
                        disappearAnims.Insert(0, director);

                        PlayableDirectorUtil.ResetPlayableDirectorToBeginning(director, m_fillDisappearTimeline);
                    } else {
                        PlayableDirectorUtil.ForceDirectorToEndOfTimeline(
                            director,
                            m_fillDisappearTimeline,
                            true
                            );
                    }
                }
            }

            // Play narration
            if (playNarration && s_currentValue != currentDoom) {
                PlayDoomNarration(currentDoom);
            }

            // Stored before any yield, so an update started during the waits below compares
            // against this new value.
            s_currentValue = currentDoom;

            // In INN mode the animations start one second later.
            if (GameModeMgr.CurrentMode == GameModeType.INN) {
                yield return new WaitForSeconds(1.0f);
            }

            // Play appear / disappear anims
            if (appearAnims != null) {
                foreach (PlayableDirector director in appearAnims) {
                    director.Play(m_fillAppearTimeline);
                    // Notches start 0.25 seconds apart, e.g. three filling notches take 0.75
                    // seconds of waiting in total.
                    yield return new WaitForSeconds(0.25f);
                }
            }

            // Play appear / disappear anims
            if (disappearAnims != null) {
                foreach (PlayableDirector director in disappearAnims) {
                    director.Play(m_fillDisappearTimeline);
                    yield return new WaitForSeconds(0.25f);
                }
            }

            // The tooltip is rebuilt after the animations, through the tooltip's post-start
            // callback.
            m_tooltipBhv.AddPostStartCallback(() => {
                m_tooltipBhv.Populate(BuildTooltip());
            });

            // Close Doom Reset screen after max loathing get animation is finished
            if (!PlayableDirectorUtil.IsPlaying(m_maxLoathingDirector) && s_currentValue > 0) {
                SingletonMonoBehaviour<CommonUiBhv>.Instance.AttemptToCloseDoomResetScreen();
            }
        }

        protected override void HandleEventLanguageFallbacksSet(EventLanguageFallbacksSet obj) {
            base.HandleEventLanguageFallbacksSet(obj);

            // A language change rebuilds the tooltip text.
            m_tooltipBhv.AddPostStartCallback(() => {
                m_tooltipBhv.Populate(BuildTooltip());
            });
        }

        /// <summary>
        /// Builds, in order, a title keyed by the displayed value (e.g. 3 gives
        /// "doom_meter_tooltip_title_3"), the boss name, the run stats of each reached doom level,
        /// and the doom reset max-health line.
        /// </summary>
        private string BuildTooltip() {
            var doomMgr = SingletonMonoBehaviour<RunBhv>.Instance.DoomManager;

            StringBuilder descBuilder = new StringBuilder();

            descBuilder.Append(
                Singleton<Localization>.Instance.GetString(
                    string.Format("doom_meter_tooltip_title_{0}", s_currentValue)
                    )
                );

            if (SingletonMonoBehaviour<RunBhv>.HasInstance(false)) {
                var boss = SingletonMonoBehaviour<RunBhv>.Instance.RunManager.Boss;
                if (boss != null) {
                    descBuilder.AppendLine();

                    string bossName = Singleton<Localization>.Instance.GetString(
                        "boss_choice_" + boss.m_Id + "_label"
                        );
                    descBuilder.Append(bossName);
                }
            }

            // Covers levels 0 up to one below the displayed value and skips any level without a
            // definition.
            for (int i = 0; i < s_currentValue; ++i) {
                var lvlDef = doomMgr.GetDoomLevelDefinition(i);

                if (lvlDef == null) {
                    continue;
                }

                foreach (var stat in CustomEnum<RunStatType>.GetInstances()) {
                    BuffDescription.ProcessStat(stat, lvlDef.RunDataStats, descBuilder);
                }
            }

            if (SingletonMonoBehaviour<RunBhv>.HasInstance(false)) {
                int doomResetCount = SingletonMonoBehaviour<RunBhv>.Instance.RunManager.DoomResetCount;
                if (doomResetCount > 0) {
                    //get the buffdefinition for doom reset buffs
                    BuffDefinition completeDef = SingletonMonoBehaviour<Library<string, BuffDefinition>>.Instance.GetLibraryElement("boss_doom_reset_buff");

                    //get the multiply value
                    var healthMultiplier = completeDef.ActorDataStats.StatContainer.GetStatMultiplyValue(ActorStatType.HEALTH_MAX);
                    // The percentage is rounded before it is multiplied by the reset count, e.g. a
                    // multiplier of 0.1 with 2 resets gives 10 × 2 = 20.
                    int maxHealthInc = MathUtils.RoundToInt(healthMultiplier * 100) * doomResetCount;

                    string buffDescTemplate = Singleton<Localization>.Instance.GetString("doom_reset_max_hp_buff_desc");
                    string buffDesc = string.Format(buffDescTemplate, maxHealthInc);
                    descBuilder.AppendLine();
                    descBuilder.Append(buffDesc);
                }
            }

            return descBuilder.ToString();
        }

        /// <summary>
        /// Plays FMOD sfx for when the doom changes.
        /// </summary>
        /// <param name="isIncrease"></param>
        private void PlayDoomSfx(bool isIncrease) {
            // Chooses a boss-specific event when doom rises to the max, the decrease-max event
            // when it falls to the min, and the plain events otherwise.
            RunValues runValues = SingletonMonoBehaviour<RunBhv>.Instance.RunValues;

            int doom = m_cachedDoomForSfx;

            int minDoom = MathUtils.RoundToInt(runValues.GetMinValue(RunValueType.DOOM));
            int maxDoom = MathUtils.RoundToInt(runValues.GetMaxValue(RunValueType.DOOM));

            EventReference eventReference;

            // Is doom increasing or decreasing?
            if (isIncrease) {
                // Is doom max increasing?
                if (doom == maxDoom) {
                    // At the max, no sound plays and a warning is logged when the biome is invalid
                    // or there is no boss.
                    if (!RunBhv.ActiveBiome.IsValid()) {
                        RedDebug.LogWarning(
                            TextBasedEditorPrefsBaseType.UI_TAG,
                            "No valid BiomeType for doom max increase SFX.",
                            gameObject
                            );
                        return;
                    }

                    BossDefinition boss = SingletonMonoBehaviour<RunBhv>.Instance.RunManager.Boss;

                    if (boss == null) {
                        RedDebug.LogWarning(
                            TextBasedEditorPrefsBaseType.UI_TAG,
                            "No selected BossDefinition for doom max increase SFX.",
                            gameObject
                            );
                        return;
                    }

                    string bossId = boss.m_Id;

                    // The event path is built from the boss id.
                    eventReference = AudioEventUtils.MakeEventReference(
                        "event:/ui/shared/doom_up_max_" + bossId
                    );
                } else {
                    eventReference = AudioPathsBhv.DoomIncrease;
                }
            } else {
                eventReference = doom == minDoom ?
                    AudioPathsBhv.DoomDecreaseMax :
                    AudioPathsBhv.DoomDecrease;
            }

            SingletonMonoBehaviour<AudioMgr>.Instance.Play(eventReference);
        }

        private void PlayDoomNarration(int doom) {
            // Narration waits m_narrationDelaySeconds; when IsDrivingInValley is true it needs a
            // run and a boss, and otherwise it always queues.
            StartCoroutine(CoroutineUtil.WaitForSeconds(m_narrationDelaySeconds,
                delegate () {
                    if (AudioConditionUtils.IsDrivingInValley) {
                        //If someone is on a boss fight driving, play this.
                        if (!SingletonMonoBehaviour<RunBhv>.HasInstance(false) || SingletonMonoBehaviour<RunBhv>.Instance.RunManager.Boss == null) {
                            return;
                        }
                    }

                    // The doom value is passed as a string tag on the loathing-level narration.
                    var additionalIds = new List<string>() { doom.ToString() };
                    SingletonMonoBehaviour<NarrationMgr>.Instance.Queue(NarrationType.LOATHING_LEVEL,
                        queueTags: additionalIds
                    );
                }
                )
            );
        }

        /// <summary>
        /// Event responder for the animation's audio 
        /// event: doom increase
        /// </summary>
        public void PlayDoomIncreaseAudio() {
            PlayDoomSfx(true);
        }

        /// <summary>
        /// Event responder for the animation's audio 
        /// event: doom decrease
        /// </summary>
        public void PlayDoomDecreaseAudio() {
            PlayDoomSfx(false);
        }

        public void AttemptToSetTooltipVisible(bool visible) {

            // are we trying to show it?
            if (visible && gameObject.activeInHierarchy) {
                // make sure it's positioned correctly before it's visible
                m_tooltipBhv.UpdateDisplayPosition();
                m_tooltipBhv.IsVisible = true;

            } else {

                m_tooltipBhv.IsVisible = false;
            }
        }
    }
}
