/*
 * Runs the embark screen. It shows one relationship button for each active affinity connection
 * that has a calculated or current relationship, tracks whether those relationships have been
 * applied, and lets the player embark only once they all are. Init fills the buttons from the
 * run's affinity manager. Entering EMBARK mode clears m_exiting and subscribes to events and
 * input. Exit start unsubscribes, and exit complete recycles the buttons and hides both embark
 * buttons. There are two embark buttons, one for mouse and keyboard and one for other devices, and
 * they are kept in step for interactability, label and colour. ExitEmbark sets m_exiting, which
 * blocks further embark, apply-all and pause-menu requests until the next entry.
 */
using Assets.Code.Actor;
using Assets.Code.Affinity;
using Assets.Code.Affinity.Events;
using Assets.Code.Audio;
using Assets.Code.Data;
using Assets.Code.Embark;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Inputs;
using Assets.Code.Locale;
using Assets.Code.Locale.Events;
using Assets.Code.Map.Generation.Biome;
using Assets.Code.Options;
using Assets.Code.Run;
using Assets.Code.UI.Elements;
using Assets.Code.UI.Events;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Options;
using Assets.Code.UI.Queries;
using Assets.Code.UI.Screens;
using Assets.Code.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Playables;
using UnityEngine.UI;

namespace Assets.Code.UI
{
    /// <summary>
    /// Receives game-mode enter and exit callbacks, and asks for the LATEST priority on
    /// enter-start.
    /// </summary>
    public class EmbarkUiBhv : UiBaseBhv, IGameModeEnterStart, IGameModeEnterStartPriorityOverride, IGameModeExitComplete, IGameModeExitStart
    {
        [SerializeField]
        private EmbarkControllerBhv m_embarkController;

        [SerializeField]
        private List<EmbarkRelationshipBtnBhv> m_relationshipButtons;

        [SerializeField]
        private ResourceDatabaseAffinityRelationship m_AffinityRelationshipDatabase;

        [Header("Embark Button")]
        [SerializeField]
        private GameObject m_embarkBtn;

        [SerializeField]
        private GameObject m_mouseEmbarkBtn;

        [SerializeField]
        private PlayableDirector m_embarkButtonDirector;

        [SerializeField]
        private PlayableAsset m_embarkButtonHoverAsset;

        [SerializeField]
        private PlayableAsset m_embarkButtonSelectAsset;

        [SerializeField]
        private GameObject m_applyAllRelationshipsButton;

        [SerializeField]
        private Vector2 m_mouseRelationshipButtonPosition;

        [SerializeField]
        private Vector2 m_gamepadRelationshipButtonPosition;
        [SerializeField]
        private float m_applyAllRelationshipsSequenceDelay = 0.25f;

        /// <summary>
        /// Set by ExitEmbark and cleared only when EMBARK mode is entered again.
        /// </summary>
        private bool m_exiting;

        /// <summary>
        /// Number of buttons the last Init activated. OnIntroFinished uses it to decide where
        /// controller focus goes.
        /// </summary>
        private int m_relationshipCount = 0;

        /// <summary>
        /// Applies the option before any Init has run. Init later narrows it by relationship count.
        /// </summary>
        protected override void Start()
        {
            base.Start();

            var showRelationshipsOption = OptionsGame.Instance.ProfileOptions.GetBoolValue(OptionsValue.REVEAL_RELATIONSHIPS_BUTTON);
            m_applyAllRelationshipsButton.SetActive(showRelationshipsOption);

            SetButtonsWithInputDevice();
            RefreshLabels();
        }

        /// <summary>
        /// Walks every button in the pool, not only the active ones, and fails on the first one
        /// that has a relationship but is not applied. With no relationships it is true, so
        /// embarking is allowed at once.
        /// </summary>
        public bool HasRelationshipsApplied
        {
            get
            {
                foreach (var button in m_relationshipButtons)
                {
                    if (button.HasAffinityRelationship() && !button.IsApplied())
                        return false;
                }
                return true;
            }
        }

        public ResourceDatabaseActors ActorResourceDatabase
        {
            get
            {
                return Singleton<ResourceDatabaseActors>.Instance;
            }
        }

        /// <summary>
        /// Only active buttons count, so hidden pool entries never hold up embark or apply-all.
        /// </summary>
        public bool IsApplying
        {
            get
            {
                foreach (var button in m_relationshipButtons)
                {
                    if (button.gameObject.activeSelf && button.GetComponent<EmbarkRelationshipBtnBhv>().IsApplying())
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Ignored while exiting or while any apply animation runs. With relationships left
        /// unapplied it only shows a dialog whose single continue option plays the default click,
        /// and it does not exit.
        /// </summary>
        public void OnEmbark()
        {
            if (m_exiting || IsApplying)
                return;

            if (!HasRelationshipsApplied)
            {
                SingletonMonoBehaviour<CommonUiBhv>.Instance.ShowConfirmationDialog
                    (
                        CommonUiBhv.ConfirmationDialogType.HotkeyCloseable,
                        "",
                        Singleton<Localization>.Instance.GetString("embark_scene_on_embark_fail_label"),
                        new Action(AudioEventUtils.PlayDefaultClick),
                        Singleton<Localization>.Instance.GetString("continue_label")
                    );
            }
            else
            {
                ExitEmbark();
            }
        }

        /// <summary>
        /// Starts the sequence only when something is left to apply. Otherwise the press does
        /// nothing.
        /// </summary>
        public void OnApplyAllRelationshipsButton()
        {
            if (m_exiting || IsApplying)
                return;

            if (!HasRelationshipsApplied)
            {
                StartCoroutine(ApplyAllRelationships());
            }
        }

        /// <summary>
        /// Applies active buttons in list order, waiting after each one. Labels and button states
        /// are refreshed once at the end, in addition to the refresh each applied event triggers.
        /// </summary>
        private IEnumerator ApplyAllRelationships()
        {
            foreach (var button in m_relationshipButtons)
            {
                if (button.gameObject.activeSelf)
                {
                    button.OnApplyAllReplationshipButtonPressed();
                    yield return new WaitForSeconds(m_applyAllRelationshipsSequenceDelay);
                }
            }
            RefreshLabels();
            RefreshEmbarkButton();
        }

        /// <summary>
        /// Runs its body once per entry because of m_exiting. It plays the outro on every button,
        /// disables both embark buttons so no second submit gets through, hands off to the
        /// controller and then plays the exit sound. It does not check the relationships itself;
        /// OnEmbark does.
        /// </summary>
        public void ExitEmbark()
        {
            if (!m_exiting)
            {
                m_exiting = true;

                foreach (var button in m_relationshipButtons)
                {
                    button.OnOutro();
                }

                m_embarkBtn.GetComponent<Button>().interactable = false;
                m_mouseEmbarkBtn.GetComponent<Button>().interactable = false;

                m_embarkController.Embark();
                
                SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.EmbarkSceneExit);
            }
        }

        public GameModeReceiverPriority GetGameModeEnterStartPriority()
        {
            return GameModeReceiverPriority.LATEST;
        }

        /// <summary>
        /// Reacts only to EMBARK and ignores isLoad. It resets the exiting flag, syncs the layout
        /// and label to the current device and biome, then subscribes. The subscriptions are undone
        /// in OnGameModeExitStart.
        /// </summary>
        public void OnGameModeEnterStart(GameModeType enteringGameMode, bool isLoad)
        {
            if (enteringGameMode == GameModeType.EMBARK)
            {
                m_exiting = false;
                SetButtonsWithInputDevice();
                RefreshLabels();
                AddListeners();
            }
        }

        /// <summary>
        /// Chooses between three labels. With no EmbarkBhv instance, or no next biome, both buttons
        /// get the plain continue text. Otherwise they get the continue text, ": " and the biome
        /// name in the {item_effectline} colour, looked up under "biome_name_" plus the BiomeType
        /// name; a type named X uses the key biome_name_X.
        /// </summary>
        private void RefreshLabels()
        {
            if (!SingletonMonoBehaviour<EmbarkBhv>.HasInstance(false))
            {
                m_embarkBtn.GetComponent<DataContextBhv>().SetStringValue("embark_label", Singleton<Localization>.Instance.GetString("embark_continue_label"));
                m_mouseEmbarkBtn.GetComponent<DataContextBhv>().SetStringValue("embark_label", Singleton<Localization>.Instance.GetString("embark_continue_label"));
                return;
            }
            
            var nextBiome = SingletonMonoBehaviour<EmbarkBhv>.Instance.NextBiomeChoice;
            if (nextBiome != null)
            {
                BiomeType nextBiomeType = nextBiome.m_BiomeGenerationData.GetBiomeType();
                m_embarkBtn.GetComponent<DataContextBhv>().SetStringValue("embark_label", Singleton<Localization>.Instance.GetString("embark_continue_label") + ": " + Singleton<Localization>.Instance.GetSubstitutedText("<color=#{item_effectline}>") + Singleton<Localization>.Instance.GetString("biome_name_" + nextBiomeType) + "</color>");
                m_mouseEmbarkBtn.GetComponent<DataContextBhv>().SetStringValue("embark_label", Singleton<Localization>.Instance.GetString("embark_continue_label") + ": " + Singleton<Localization>.Instance.GetSubstitutedText("<color=#{item_effectline}>") + Singleton<Localization>.Instance.GetString("biome_name_" + nextBiomeType) + "</color>");
                return;
            }
            
            m_embarkBtn.GetComponent<DataContextBhv>().SetStringValue("embark_label", Singleton<Localization>.Instance.GetString("embark_continue_label"));
            m_mouseEmbarkBtn.GetComponent<DataContextBhv>().SetStringValue("embark_label", Singleton<Localization>.Instance.GetString("embark_continue_label"));
        }

        /// <summary>
        /// Unsubscribes at exit start, so no input or events reach this screen during the
        /// transition out.
        /// </summary>
        public void OnGameModeExitStart(GameModeType exitingGameMode)
        {
            if (exitingGameMode == GameModeType.EMBARK)
            {
                RemoveListeners();
            }
        }

        /// <summary>
        /// Cleanup waits for exit to complete, so the buttons stay visible during the transition.
        /// </summary>
        public void OnGameModeExitComplete(GameModeType exitingGameMode)
        {
            if (exitingGameMode == GameModeType.EMBARK)
            {
                RecycleActiveRelationshipObjects();
                m_embarkBtn.SetActive(false);
                m_mouseEmbarkBtn.SetActive(false);
            }
        }

        /// <summary>
        /// Each subscription here has a matching removal in RemoveListeners, and the two must stay
        /// paired, since this runs on every entry into EMBARK.
        /// </summary>
        private void AddListeners()
        {
            EventManager.AddListener<EventAffinityRelationshipApplied>(HandleEventAffinityRelationshipApplied, false, -100);
            EventManager.AddListener<EventLanguageFallbacksSet>(HandleEventLanguageFallbacksSet, false, -100);
            EventManager.AddListener<EventActiveInputDeviceChanged>(HandleEventActiveInputDeviceChanged, false, -1000);

            EventManager.AddListener<QueryIsPauseMenuBlocked>(HandleQueryIsPauseMenuBlocked, false);

            InputSystemBhv.AddListener("Embark", HandleInputEmbark);
            InputSystemBhv.AddListener("LeftTrigger", HandleLeftTrigger);
        }

        private void RemoveListeners()
        {
            EventManager.RemoveListener<EventAffinityRelationshipApplied>(HandleEventAffinityRelationshipApplied);
            EventManager.RemoveListener<EventLanguageFallbacksSet>(HandleEventLanguageFallbacksSet);
            EventManager.RemoveListener<EventActiveInputDeviceChanged>(HandleEventActiveInputDeviceChanged);
            EventManager.RemoveListener<QueryIsPauseMenuBlocked>(HandleQueryIsPauseMenuBlocked);

            InputSystemBhv.RemoveListener("Embark", HandleInputEmbark);
            InputSystemBhv.RemoveListener("LeftTrigger", HandleLeftTrigger);
        }

        /// <summary>
        /// Works only while the apply-all button is shown, the option is on and something is
        /// unapplied. Pressing selects the apply-all button; releasing triggers it. StartCoroutine
        /// runs the sequence up to its first wait, so the first active button has already had its
        /// apply call when button 0 is checked. Focus then moves to its first modified skill, or is
        /// cleared.
        /// </summary>
        private void HandleLeftTrigger(string actionName, InputActionDelegateValues values)
        {
            if (m_applyAllRelationshipsButton.activeSelf && OptionsGame.Instance.ProfileOptions.GetBoolValue(OptionsValue.REVEAL_RELATIONSHIPS_BUTTON))
            {
                if (!HasRelationshipsApplied)
                {
                    if (values.m_performed)
                    {
                        EventSystem.current.SetSelectedGameObject(m_applyAllRelationshipsButton);
                    }

                    if (values.m_canceled)
                    {
                        OnApplyAllRelationshipsButton();

                        var button = m_relationshipButtons[0];
                        if (button.IsApplied())
                        {
                            button.SetFirstModifiedSkillSelected();
                        }
                        else
                        {
                            EventSystem.current.SetSelectedGameObject(null);
                        }
                    }
                }
            }
        }

        private void HandleEventActiveInputDeviceChanged(EventActiveInputDeviceChanged obj)
        {
            SetButtonsWithInputDevice();
        }

        /// <summary>
        /// Mouse and keyboard shows the mouse embark button, hides the gamepad button's parent and
        /// moves apply-all to the mouse position. Any other device gets the reverse.
        /// </summary>
        private void SetButtonsWithInputDevice()
        {
            if (SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.MOUSE_AND_KEYBOARD)
            {
                m_embarkBtn.transform.parent.gameObject.SetActive(false);
                m_mouseEmbarkBtn.gameObject.SetActive(true);
                m_applyAllRelationshipsButton.GetComponent<RectTransform>().anchoredPosition = m_mouseRelationshipButtonPosition;
            }
            else
            {
                m_embarkBtn.transform.parent.gameObject.SetActive(true);
                m_mouseEmbarkBtn.gameObject.SetActive(false);
                m_applyAllRelationshipsButton.GetComponent<RectTransform>().anchoredPosition = m_gamepadRelationshipButtonPosition;
            }
        }

        private void HandleEventLanguageFallbacksSet(EventLanguageFallbacksSet obj)
        {
            RefreshLabels();
        }

        /// <summary>
        /// Keeps interactability and colour current after each single apply, not only after
        /// apply-all.
        /// </summary>
        private void HandleEventAffinityRelationshipApplied(EventAffinityRelationshipApplied obj)
        {
            RefreshEmbarkButton();
        }

        /// <summary>
        /// Blocks the pause menu only once exiting has begun.
        /// </summary>
        private void HandleQueryIsPauseMenuBlocked(QueryIsPauseMenuBlocked obj)
        {
            if (m_exiting)
            {
                obj.AddBlocker(this);
            }
        }

        /// <summary>
        /// Always recycles first, but fills buttons only when a run exists; without one, every
        /// button is left recycled. For example, with four connections where the second is inactive
        /// and the fourth has no relationship, buttons 0 and 1 get connections 0 and 2, the rest
        /// are hidden, and the count of 2 lets apply-all show if the option is on.
        /// </summary>
        public void Init()
        {
            RecycleActiveRelationshipObjects();

            if (SingletonMonoBehaviour<RunBhv>.HasInstance(false))
            {
                int numConnections = SingletonMonoBehaviour<RunBhv>.Instance.AffinityManager.GetNumberOfConnections();
                int relationshipIndex = 0;
                for (int i = 0; i < numConnections; ++i)
                {
                    AffinityConnection affinityConnection = SingletonMonoBehaviour<RunBhv>.Instance.AffinityManager.GetConnectionAtIndex(i);
                    if (affinityConnection != null && affinityConnection.IsActive)
                    {
                        if (affinityConnection.GetHasCalculatedRelationship() || affinityConnection.GetHasCurrentRelationship())
                        {
                            m_relationshipButtons[relationshipIndex].gameObject.SetActive(true);
                            m_relationshipButtons[relationshipIndex].Init(this, affinityConnection);
                            relationshipIndex++;
                        }
                    }
                }

                for (int i = relationshipIndex; i < m_relationshipButtons.Count; ++i)
                {
                    m_relationshipButtons[i].gameObject.SetActive(false);
                }

                m_relationshipCount = relationshipIndex;

                var showRelationshipsOption = OptionsGame.Instance.ProfileOptions.GetBoolValue(OptionsValue.REVEAL_RELATIONSHIPS_BUTTON);
                var minimumRelationshipCountForApplyAllRelationshipsButton = 2;

                m_applyAllRelationshipsButton.SetActive(showRelationshipsOption && m_relationshipCount >= minimumRelationshipCountForApplyAllRelationshipsButton);
                RefreshLabels();
                RefreshEmbarkButton();
            }
        }

        /// <summary>
        /// Starts each button that holds a relationship, then sets focus for controller users only.
        /// The first button's first modified skill is focused if it is applied, otherwise the
        /// button itself, or the embark button when there are no relationships.
        /// </summary>
        public void OnIntroFinished()
        {
            foreach (var button in m_relationshipButtons)
            {
                if (button.HasAffinityRelationship())
                {
                    button.OnIntroFinished();
                }
            }

            if (SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.CONTROLLER)
            {
                if (m_relationshipCount > 0)
                {
                    var button = m_relationshipButtons[0];
                    if (button.IsApplied())
                    {
                        button.SetFirstModifiedSkillSelected();
                    }
                    else
                    {
                        EventSystem.current.SetSelectedGameObject(button.gameObject);
                    }
                }
                else
                {
                    EventSystem.current.SetSelectedGameObject(m_embarkBtn.gameObject);
                }
            }
        }

        /// <summary>
        /// Apply-all and the embark buttons are always interactable in opposite states. Embark
        /// turns the notable colour when ready and white otherwise.
        /// </summary>
        private void RefreshEmbarkButton()
        {
            m_applyAllRelationshipsButton.GetComponent<Button>().interactable = !HasRelationshipsApplied;
            m_embarkBtn.GetComponent<Button>().interactable = HasRelationshipsApplied;
            m_mouseEmbarkBtn.GetComponent<Button>().interactable = HasRelationshipsApplied;

            DataContextBhv embarkDataContext = m_embarkBtn.GetComponent<DataContextBhv>();
            DataContextBhv mouseEmbarkDataContext = m_mouseEmbarkBtn.GetComponent<DataContextBhv>();
            if (HasRelationshipsApplied)
            {
                embarkDataContext.SetColorValue("embark_colour", SingletonMonoBehaviour<CommonUiBhv>.Instance.NotableColour);
                mouseEmbarkDataContext.SetColorValue("embark_colour", SingletonMonoBehaviour<CommonUiBhv>.Instance.NotableColour);
            }
            else
            {
                embarkDataContext.SetColorValue("embark_colour", Color.white);
                mouseEmbarkDataContext.SetColorValue("embark_colour", Color.white);
            }
        }

        private void RecycleActiveRelationshipObjects()
        {
            foreach (var button in m_relationshipButtons)
            {
                button.OnRecycle();
            }
        }

        public ResourceAffinityRelationship GetResource(string relationshipId)
        {
            return m_AffinityRelationshipDatabase.GetResource(relationshipId);
        }

        /// <summary>
        /// Does nothing while the gamepad embark button object is inactive. On press it plays the
        /// select animation before OnEmbark, so the animation plays even if OnEmbark then refuses.
        /// </summary>
        private void HandleInputEmbark(string actionname, InputActionDelegateValues values)
        {
            if (!m_embarkBtn.gameObject.activeSelf)
            {
                return;
            }

            if (values.m_performed)
            {
                OnEmbarkSubmit();
                OnEmbark();
            }
        }

        /// <summary>
        /// If the select timeline is loaded, it is jumped to its end and replaced with the hover
        /// timeline. Any reverse playback is stopped, and hover plays with no extrapolation. When
        /// ready, the label uses the {path_verbose} colour instead of the one RefreshLabels uses.
        /// Unlike RefreshLabels, this reads EmbarkBhv.Instance without a HasInstance check.
        /// </summary>
        public void OnEmbarkHoverEnter()
        {
            if (m_embarkButtonDirector.gameObject.activeSelf)
            {
                if (m_embarkButtonDirector.playableAsset == m_embarkButtonSelectAsset)
                {
                    PlayableDirectorUtil.ForceDirectorToEndOfTimeline(m_embarkButtonDirector);
                    m_embarkButtonDirector.playableAsset = m_embarkButtonHoverAsset;
                }

                if (PlayableDirectorUtil.IsPlayingReverse(m_embarkButtonDirector))
                {
                    PlayableDirectorUtil.StopPlayReverse(m_embarkButtonDirector);
                }

                m_embarkButtonDirector.extrapolationMode = DirectorWrapMode.None;
                m_embarkButtonDirector.Play(m_embarkButtonHoverAsset);
            }

            // Edit the embark button text to include the path we're going down
            if (HasRelationshipsApplied)
            {
                var nextBiome = SingletonMonoBehaviour<EmbarkBhv>.Instance.NextBiomeChoice;
                if (nextBiome != null)
                {
                    BiomeType nextBiomeType = nextBiome.m_BiomeGenerationData.GetBiomeType();
                    m_embarkBtn.GetComponent<DataContextBhv>().SetStringValue("embark_label", Singleton<Localization>.Instance.GetString("embark_continue_label") + ": " + Singleton<Localization>.Instance.GetSubstitutedText("<color=#{path_verbose}>") + Singleton<Localization>.Instance.GetString("biome_name_" + nextBiomeType) + "</color>");
                    m_mouseEmbarkBtn.GetComponent<DataContextBhv>().SetStringValue("embark_label",
                        Singleton<Localization>.Instance.GetString("embark_continue_label") + ": " + Singleton<Localization>.Instance.GetSubstitutedText("<color=#{path_verbose}>") + Singleton<Localization>.Instance.GetString("biome_name_" + nextBiomeType) + "</color>");
                }
                else
                {
                    m_embarkBtn.GetComponent<DataContextBhv>().SetStringValue("embark_label", Singleton<Localization>.Instance.GetString("embark_continue_label"));
                    m_mouseEmbarkBtn.GetComponent<DataContextBhv>().SetStringValue("embark_label", Singleton<Localization>.Instance.GetString("embark_continue_label"));
                }
            }
        }

        /// <summary>
        /// Holds the last frame and reverses the hover only if hover is the loaded timeline. The
        /// label is restored only when ready, the only case in which hover enter changed it.
        /// </summary>
        public void OnEmbarkHoverExit()
        {
            if (m_embarkButtonDirector.gameObject.activeSelf)
            {
                m_embarkButtonDirector.extrapolationMode = DirectorWrapMode.Hold;

                if (m_embarkButtonDirector.playableAsset == m_embarkButtonHoverAsset)
                {
                    PlayableDirectorUtil.PlayReverse(m_embarkButtonDirector);
                }
            }

            if (HasRelationshipsApplied)
            {
                RefreshLabels();
            }
        }

        /// <summary>
        /// Stops whatever is playing and swaps in the select timeline. Hold keeps its final frame
        /// on screen after it ends.
        /// </summary>
        public void OnEmbarkSubmit()
        {
            m_embarkButtonDirector.extrapolationMode = DirectorWrapMode.Hold;
            m_embarkButtonDirector.Stop();
            m_embarkButtonDirector.playableAsset = m_embarkButtonSelectAsset;
            m_embarkButtonDirector.Play(m_embarkButtonSelectAsset);
        }
    }
}
