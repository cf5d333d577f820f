/*
 * Runs the boss selection screen. On open it builds one option per boss of the active biome that
 * the profile shows, and marks each one selectable from its unlock state, any forced selection and
 * the test overrides. Choosing an option enables the continue button and lerps the white signature
 * toward the selected colour; Update advances this while the confirm signature is neither hovered
 * nor clicked. Confirming fires EventSelectBoss, queues delayed narration, locks every button and
 * plays the click timeline, whose stop closes the screen. Pause events toggle the gold signature
 * shine between open and close.
 */
using Assets.Code.Boss;
using Assets.Code.Boss.Events;
using Assets.Code.Data;
using Assets.Code.Events;
using Assets.Code.Locale;
using Assets.Code.Profile;
using System.Collections.Generic;
using Assets.Code.Audio.Narration;
using Assets.Code.Library;
using Assets.Code.Run;
using Assets.Code.UI.Screens;
using Assets.Code.Utils;
using Coffee.UIEffects;
using Assets.Code.Audio;
using Assets.Code.UI.Events;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Playables;
using UnityEngine.UI;

namespace Assets.Code.UI.Widgets
{
    public class BossSelectWidgetBhv : UiScreenWidgetBhv
    {
        [SerializeField]
        private UiScreenBhv m_screenBhv;
        [SerializeField]
        private float m_signatureColourTransitionTime = 0.25f;
        [SerializeField]
        private Button m_continueButton;
        [SerializeField]
        private GameObject m_bossOptionPrefab;
        [SerializeField]
        private Transform m_bossOptionLayout;

        [SerializeField]
        private Image m_whiteSignature;
        [SerializeField]
        private UIShiny m_goldSignatureUiShiny;
        [SerializeField]
        private Color m_bossSelectedSignatureColour;
        [SerializeField]
        private DataContextBhv m_dataContextBhv;

        [Header("Signature")]
        [SerializeField]
        private PlayableDirector m_signatureDirector;
        [SerializeField]
        private PlayableAsset m_signatureHoverTimeline;
        [SerializeField]
        private PlayableAsset m_signatureClickTimeline;

        [Header("Narration")]
        [SerializeField]
        [Range(0f, 2f)]
        [Tooltip("Slight delay to keep exit narration from being overwhelmed by SFX.")]
        private float m_exitNarrationDelaySeconds;

        private bool m_confirmClicked;
        private bool m_confirmHovered;
        private SelectBossOptionBhv m_selectedOption;
        /// <summary>
        /// Colour of the white signature, interpolated over m_signatureColourTransitionTime. It
        /// starts as black to black, so it holds still until a boss is chosen.
        /// </summary>
        private Assets.Code.Math.LerpedValue<Color> m_signatureColour;

        protected override void Awake()
        {
            base.Awake();

            // The prefab is a template: it is hidden, and each instantiated copy is activated on
            // its own.
            m_bossOptionPrefab.SetActive(false);
            m_signatureColour = new Math.LerpedValue<Color>(Color.black, Color.black, m_signatureColourTransitionTime);
        }

        /// <summary>
        /// The lerp runs only while the confirm signature is neither hovered nor clicked. Time
        /// spent paused is not counted, because Update skips both the read and the advance.
        /// </summary>
        protected override void Update()
        {
            if (!(m_confirmHovered || m_confirmClicked))
            {
                m_whiteSignature.color = m_signatureColour.GetValue();
                m_signatureColour.Update(Time.deltaTime);
            }
        }

        public override void OnScreenOpenStart()
        {
            base.OnScreenOpenStart();
            m_continueButton.interactable = false;

            List<BossDefinition> biomeBosses = new List<BossDefinition>();
            for (int i = 0; i < SingletonMonoBehaviour<Library.Library<string, BossDefinition>>.Instance.GetNumberOfLibraryElements(); i++)
            {
                BossDefinition bossDefinition = SingletonMonoBehaviour<Library.Library<string, BossDefinition>>.Instance
                    .GetLibraryElementAtIndex(i);
                // A boss is listed when it belongs to the active biome and the profile reports it
                // visible; a visible but locked boss is listed as unselectable.
                if (bossDefinition.m_SelectBiomeType == RunBhv.ActiveBiome &&
                    SingletonMonoBehaviour<ProfileBhv>.Instance.GetCurrentProfile().GetIsBossDefinitionVisible(bossDefinition))
                {
                    biomeBosses.Add(bossDefinition);
                }
            }
            BossDefinition forcedBossSelection =
                SingletonMonoBehaviour<ProfileBhv>.Instance.GetCurrentProfile().GetForceSelectBossDefinition(biomeBosses);

            foreach (BossDefinition bossDefinition in biomeBosses)
            {
                GameObject bossOption = Instantiate(m_bossOptionPrefab, m_bossOptionLayout);
                bossOption.SetActive(true);

                bool bossUnlocked =
                    SingletonMonoBehaviour<ProfileBhv>.Instance.GetCurrentProfile().GetIsBossDefinitionUnlocked(bossDefinition);
                // Example: bosses A and B both unlocked with B forced gives A unselectable and B
                // selectable. A locked forced boss stays unselectable. Either test preference
                // makes every option selectable.
                bool selectable = bossUnlocked;
                if (forcedBossSelection != null)
                {
                    selectable &= bossDefinition == forcedBossSelection;
                }

                if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.PROFILE_TEST_ALL_UNLOCKS) ||
                    TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.PROFILE_TEST_BOSS_UNLOCKS))
                {
                    selectable = true;
                }

                bossOption.GetComponent<SelectBossOptionBhv>().Init(bossDefinition, bossUnlocked, selectable);
            }

            // A single listed boss gets the intro title string instead of the usual one.
            if (biomeBosses.Count == 1)
            {
                m_dataContextBhv.SetStringValue("title_label",
                    Singleton<Localization>.Instance.GetString("boss_select_title_panel_label_intro"));
            }
            else
            {
                m_dataContextBhv.SetStringValue("title_label",
                    Singleton<Localization>.Instance.GetString("boss_select_title_panel_label"));
            }

            // The layout is rebuilt at once so the new options are sized before they are first
            // drawn.
            LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());
            m_bossOptionLayout.GetComponent<ContentSizeFitter>().SetLayoutVertical();

            // Subscribed on open and removed in OnScreenCloseCompleted; a pause turns the gold
            // signature shine off until unpaused.
            EventManager.AddListener<Presentation.Events.EventGamePauseChanged>(HandleEventGamePauseChanged, false,
                -1000);
            m_goldSignatureUiShiny.enabled = true;
        }

        public override void OnScreenCloseCompleted()
        {
            base.OnScreenCloseCompleted();

            EventManager.RemoveListener<Presentation.Events.EventGamePauseChanged>(HandleEventGamePauseChanged);
        }

        protected override void HandleEventLanguageFallbacksSet(Locale.Events.EventLanguageFallbacksSet obj)
        {
            base.HandleEventLanguageFallbacksSet(obj);

            // The title is chosen from the options now in the layout rather than from the boss
            // list built on open.
            SelectBossOptionBhv[] bossOptions = m_bossOptionLayout.GetComponentsInChildren<SelectBossOptionBhv>();

            foreach (SelectBossOptionBhv option in bossOptions)
            {
                option.RefreshLabel();
            }

            if (bossOptions.Length == 1)
            {
                m_dataContextBhv.SetStringValue("title_label",
                    Singleton<Localization>.Instance.GetString("boss_select_title_panel_label_intro"));
            }
            else
            {
                m_dataContextBhv.SetStringValue("title_label",
                    Singleton<Localization>.Instance.GetString("boss_select_title_panel_label"));
            }
        }

        private void HandleEventGamePauseChanged(Presentation.Events.EventGamePauseChanged evt)
        {
            m_goldSignatureUiShiny.enabled = !evt.m_isPaused;
        }

        /// <summary>
        /// Called with the chosen option. Focus moves to continue, and the previous option is
        /// deselected unless it is the same one. The colour lerp restarts from its current value,
        /// so a change mid-transition does not jump.
        /// </summary>
        public void OnBossSelect(SelectBossOptionBhv selectedOption)
        {
            m_continueButton.interactable = true;
            EventSystem.current.SetSelectedGameObject(m_continueButton.gameObject);

            if (m_selectedOption != null && m_selectedOption != selectedOption)
            {
                m_selectedOption.Deselect();
            }

            m_selectedOption = selectedOption;

            m_signatureColour.Reset(m_signatureColour.GetValue(),
                m_bossSelectedSignatureColour, m_signatureColourTransitionTime);
        }

        /// <summary>
        /// m_confirmClicked makes this run only once, and without a selected boss nothing happens.
        /// The stopped handler is added before playing so the screen closes after the click
        /// timeline.
        /// </summary>
        public void OnConfirm()
        {
            if (m_selectedOption != null && !m_confirmClicked)
            {
                m_confirmClicked = true;
                m_signatureDirector.stopped += OnSignatureSelectFinished;
                PlayableDirectorUtil.ResetPlayableDirectorToBeginning(m_signatureDirector, m_signatureClickTimeline);
                m_signatureDirector.Play(m_signatureClickTimeline);
                EventSelectBoss.Trigger(m_selectedOption.GetBossDefinition());

                HandleConfirmNarration();

                // Lock all UI interaction once players confirm the boss selection.
                Button[] buttons = GetComponentsInChildren<Button>();
                foreach (Button button in buttons)
                {
                    button.interactable = false;
                }
            }
        }

        /// <summary>
        /// Checks the selection and its ID; if either is missing it logs a narration warning and
        /// skips narration. Otherwise it queues LEAVE_BOSS_SELECT with the boss ID after
        /// m_exitNarrationDelaySeconds, which ranges from 0 to 2.
        /// </summary>
        private void HandleConfirmNarration()
        {
            if (m_selectedOption == null)
            {
                RedExternal.RedDebug.LogWarning(TextBasedEditorPrefsBaseType.NARRATION_TAG, 
                    "Expected non-null m_selectedOption for boss select narration.", gameObject);
                return;
            }

            BossDefinition bossDefinition = m_selectedOption.GetBossDefinition();
            if (bossDefinition == null || string.IsNullOrEmpty(bossDefinition.m_Id))
            {
                RedExternal.RedDebug.LogWarning(TextBasedEditorPrefsBaseType.NARRATION_TAG, 
                    "Missing BossDefinition or ID for boss select narration.", gameObject);
                return;
            }

            // Slight delay to keep exit narration from being overwhelmed by SFX.
            StartCoroutine(
                CoroutineUtil.WaitForSeconds(m_exitNarrationDelaySeconds, TriggerNarration));
            
            return;

            // Local function that captures bossDefinition; the coroutine runs it when the wait
            // ends.
            void TriggerNarration()
            {
                NarrationType type = NarrationType.LEAVE_BOSS_SELECT;
                IReadOnlyList<string> args = new List<string> {bossDefinition.m_Id};
                SingletonMonoBehaviour<NarrationMgr>.Instance.Queue(type, args);
            }
        }

        /// <summary>
        /// Unsubscribes first so this runs once per confirm, then closes the screen.
        /// </summary>
        private void OnSignatureSelectFinished(PlayableDirector director)
        {
            m_signatureDirector.stopped -= OnSignatureSelectFinished;
            
            m_screenBhv.TryCloseScreen();
        }

        /// <summary>
        /// Hover effects apply only after a boss is selected and before confirm; the flag also
        /// pauses the colour lerp in Update.
        /// </summary>
        public void OnConfirmSignatureHover()
        {
            if (!m_confirmClicked && m_continueButton.interactable)
            {
                m_confirmHovered = true;
                PlayableDirectorUtil.ResetPlayableDirectorToBeginning(m_signatureDirector, m_signatureHoverTimeline);
                m_signatureDirector.Play(m_signatureHoverTimeline);
            }
        }

        /// <summary>
        /// Rewinds the hover timeline to its start and lets the colour lerp resume.
        /// </summary>
        public void OnConfirmSignatureHoverExit()
        {
            if (!m_confirmClicked && m_continueButton.interactable)
            {
                m_confirmHovered = false;
                PlayableDirectorUtil.ResetPlayableDirectorToBeginning(m_signatureDirector, m_signatureHoverTimeline);
            }
        }

        /// <summary>
        /// Forwards the signal to listeners as EventBossSelectSignatureVfx.
        /// </summary>
        public void OnSignatureNodeVfxSignal()
        {
            EventBossSelectSignatureVfx.Trigger();
        }
    }
}
