/*
 * Shows icons that preview a story choice's effects for the player and enemy sides, each with a
 * signed value, a colour and a localized description. Every preview event recycles the previous
 * icons and releases their asset references, then either enters hide mode or spawns new icons.
 * Holding or toggling the more-info input darkens the backdrop and lets this canvas use its own
 * sort order, but only while icons exist. Update drives two LerpedValues into the darken and hint
 * canvas groups. The hint fades in once after a delay, provided no icons are shown and no choice
 * has been picked.
 */
using Assets.Code.Combat;
using System.Collections.Generic;
using UnityEngine;
using Assets.Code.UI;
using Assets.Code.CommonLogic.Pooling;
using Assets.Code.Data;
using Assets.Code.Utils;
using Assets.Code.Story;
using static Assets.Code.Story.StoryChoiceDefinition;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Managers;
using Assets.Code.Inputs;
using Assets.Code.UI.Elements;
using Assets.Code.Story.Events;
using Assets.Code.Locale;
using Assets.Code.Events;
using Assets.Code.Library;
using Assets.Code.Math;

namespace Assets.Code.UI.Story
{
    public class StoryChoicePreviewBarBhv : UiElementBhv
    {
        // Time after which the "Hold [Alt] to see choice details" message fades in while no previews are shown.
        [SerializeField]
        private float m_showSuggestionLabelTime = 10.0f;

        #region Constants
        //===================================================

        private const string INPUT_ACTION_CHOICE_DESCRIPTION_VIEW = "UIAltModifier";
        /// <summary>
        /// Keys written into each icon's DataContextBhv, which the pooled preview prefab reads.
        /// </summary>
        private const string DATA_CONTEXT_PREVIEW_STRING = "preview_value";
        private const string DATA_CONTEXT_PREVIEW_LABEL_STRING = "choice_preview_label";
        private const string DATA_CONTEXT_PREVIEW_SPRITE = "preview_sprite";
        private const string DATA_CONTEXT_ICON_COLOUR = "preview_colour";

        //===================================================
        #endregion

        #region Private Variables
        //===================================================
        [SerializeField]
        StoryScreenBhv m_storyScreenBhv;
        [SerializeField]
        private Transform m_PlayerPreviewContainer;
        [SerializeField]
        private Transform m_EnemyPreviewContainer;
        [SerializeField]
        GameObjectPoolBhv m_StoryChoicePreviewPool;
        [SerializeField]
        CanvasGroup m_altDarkenObject;
        [SerializeField]
        CombatTorchUiBhv m_storyTorch = null;
        [SerializeField]
        CanvasGroup m_holdToSelectLabel;

        /// <summary>
        /// The Canvas on this object. Its overrideSorting is turned on while darkening is requested
        /// and off when darkening fades out.
        /// </summary>
        private Canvas m_canvasOverride;

        /// <summary>
        /// Shared by both input handlers: the toggle flips it, and the hold sets and clears it. It
        /// is read again when new previews arrive while the input is still active.
        /// </summary>
        private bool m_altHeld;

        /// <summary>
        /// Seconds accumulated every frame since InitUI. It is compared against
        /// m_showSuggestionLabelTime.
        /// </summary>
        private float m_suggestionLabelAccTime;
        /// <summary>
        /// Latches true the first time the timer passes the threshold, so the timed fade-in is
        /// attempted only once.
        /// </summary>
        private bool m_showSuggestionlabel;
        /// <summary>
        /// Set by a choice selection. It keeps the hint label from reappearing, both from the timer
        /// and in hide mode.
        /// </summary>
        private bool m_choiceSelected;

        private string m_ChoicePreviewId = string.Empty;
        /// <summary>
        /// Every id spawned since the last clean, including ids that had no resource, so each one
        /// is released later.
        /// </summary>
        private List<string> m_ChoicePreviewIds = new List<string>();

        /// <summary>
        /// Pooled icons currently shown. Its count decides whether more-info darkens the screen.
        /// </summary>
        private List<GameObject> m_PreviewsAdded = new List<GameObject>();
        /// <summary>
        /// Both fades start at 0. Every Reset passes the current value as its start, so a fade that
        /// is interrupted continues from wherever it is.
        /// </summary>
        private LerpedValue<float> m_darkenAlpha = new LerpedValue<float>(0,0,0.25f);
        private LerpedValue<float> m_suggestionAlpha = new LerpedValue<float>(0, 0, 0.25f);
        
        //===================================================
        #endregion

        #region MonoBehaviour Functions
        //===================================================

        override protected void Awake()
        {
            base.Awake();
            // The canvas is fetched before InitUI, since the darkening paths toggle it.
            m_canvasOverride = GetComponent<Canvas>();
            InitUI();
        }

        void OnDestroy()
        {
            // Asset references are released before the listeners are removed.
            CleanChoiceResource();
            RemoveListeners();
        }

        public override void InitUI()
        {
            base.InitUI();
            // Both fades head back to 0 over 0.25 s, starting from their current value.
            m_darkenAlpha.Reset(m_darkenAlpha.GetValue(), 0, 0.25f);
            m_suggestionAlpha.Reset(m_suggestionAlpha.GetValue(), 0, 0.25f);
            m_StoryChoicePreviewPool.Init();
            // Restarts the hint delay and clears the latch and selection flags, so the hint can be
            // shown again.
            m_suggestionLabelAccTime = 0;
            m_showSuggestionlabel = false;
            m_choiceSelected = false;
        }

        protected override void AddInitListeners()
        {
            base.AddInitListeners();
            EventManager.AddListener<EventShowStoryChoicePreviewBar>(HandleEventShowStoryChoicePreviewBar);
            EventManager.AddListener<EventSelectStoryChoice>(HandleEventSelectStoryChoice);
            // MoreInfo toggles on each press, while the Alt modifier action is held and released.
            // Both feed the same m_altHeld.
            InputSystemBhv.AddListener("MoreInfo", HandleInputStoryIconDescriptionToggle);
            InputSystemBhv.AddListener(INPUT_ACTION_CHOICE_DESCRIPTION_VIEW, HandleInputStoryIconDescription);
        }

        protected override void RemoveListeners()
        {
            base.RemoveListeners();
            EventManager.RemoveListener<EventShowStoryChoicePreviewBar>(HandleEventShowStoryChoicePreviewBar);
            EventManager.RemoveListener<EventSelectStoryChoice>(HandleEventSelectStoryChoice);
            InputSystemBhv.RemoveListener("MoreInfo", HandleInputStoryIconDescriptionToggle);
            InputSystemBhv.RemoveListener(INPUT_ACTION_CHOICE_DESCRIPTION_VIEW, HandleInputStoryIconDescription);
        }

        private void HandleEventSelectStoryChoice(EventSelectStoryChoice obj)
        {
            // Selecting a choice fades the hint out in 0.1 s and blocks it from returning.
            m_suggestionAlpha.Reset(m_suggestionAlpha.GetValue(), 0, 0.1f);
            m_choiceSelected = true;
        }

        protected override void Update()
        {
            // Both fades advance by the frame time before their values are written to the canvas
            // groups.
            m_suggestionAlpha.Update(Time.deltaTime);
            m_darkenAlpha.Update(Time.deltaTime);

            m_altDarkenObject.alpha = m_darkenAlpha.GetValue();
            m_holdToSelectLabel.alpha = m_suggestionAlpha.GetValue();

            // Suggestion label
            m_suggestionLabelAccTime += Time.deltaTime;
            // With the default threshold of 10, the latch sets on the first frame past 10 s. If
            // icons are showing then, no fade starts, but a later hide-mode event can still show
            // the hint.
            if (m_suggestionLabelAccTime > m_showSuggestionLabelTime && !m_showSuggestionlabel)
            {
                m_showSuggestionlabel = true;
                if (m_PreviewsAdded.Count == 0 && !m_choiceSelected)
                {
                    m_suggestionAlpha.Reset(m_suggestionAlpha.GetValue(), 1, 0.1f);
                }
            }

            // Stop darkening / description if map / character panel is active.
            if (m_darkenAlpha.GetValue() > 0)
            {
                // Opening the character sheet or minimap cancels visible darkening and the label
                // flag, but leaves m_altHeld as it is.
                if (CommonUiBhv.Instance.IsCharacterSheetOpen || CommonUiBhv.Instance.IsMinimapActive)
                {
                    GetComponent<DataContextBhv>().SetBoolValue("preview_label_active", false);
                    DeactivateDarkening();
                }
            }
        }

        #endregion

        #region Input Functions
        //===================================================

        void HandleInputStoryIconDescriptionToggle(string actionname, InputActionDelegateValues values)
        {
            // Only the performed phase flips the toggle, so releasing the key doesn't flip it
            // back.
            if (values.m_performed)
            {
                m_altHeld = !m_altHeld;
                if (m_altHeld)
                {
                    EnableMoreInfo();
                }
                else
                {
                    DisableMoreInfo();
                }
            }
        }

        void HandleInputStoryIconDescription(string actionName, InputActionDelegateValues values)
        {
            // Press turns more-info on and release turns it off. Other phases are ignored.
            if (values.m_performed)
            {
                m_altHeld = true;
                EnableMoreInfo();
            }
            else if (values.m_canceled)
            {
                m_altHeld = false;
                DisableMoreInfo();
            }
        }

        void EnableMoreInfo()
        {
            // The label flag and the torch tooltip are shown even when there are no icons. Only
            // the darkening depends on the icon count.
            GetComponent<DataContextBhv>().SetBoolValue("preview_label_active", true);
            if (m_PreviewsAdded.Count > 0)
            {
                m_darkenAlpha.Reset(m_darkenAlpha.GetValue(), 1, 0.25f); ;
                m_canvasOverride.overrideSorting = true;
            }else
            {
                DeactivateDarkening();
            }
            m_storyTorch.ShowTorchTooltip();
        }

        void DisableMoreInfo()
        {
            GetComponent<DataContextBhv>().SetBoolValue("preview_label_active", false);
            DeactivateDarkening();
            m_storyTorch.HideTorchTooltip();
        }

        public void DeactivateDarkening()
        {
            // The alpha fades out over 0.25 s, but the sort override switches off at once.
            m_darkenAlpha.Reset(m_darkenAlpha.GetValue(), 0, 0.25f); ;
            m_canvasOverride.overrideSorting = false;
        }
        //===================================================
        #endregion

        #region Class Functions
        //===================================================
        private void HandleEventShowStoryChoicePreviewBar(EventShowStoryChoicePreviewBar obj)
        {
            List<StoryChoicePreview> playerResources = obj.m_PlayerStoryChoicePreview;
            List<StoryChoicePreview> enemResources = obj.m_EnemyStoryChoicePreview;

            // Each icon is moved back under the pool's transform before it is recycled.
            foreach (GameObject previewObject in m_PreviewsAdded)
            {
                previewObject.transform.SetParent(m_StoryChoicePreviewPool.transform);
                m_StoryChoicePreviewPool.Recycle(previewObject);
            }
            m_PreviewsAdded.Clear();
            // The previous references are released only after their icons have been recycled.
            CleanChoiceResource();

            #region Check if Hide Mode (actorGUID = 0)
            //===================================================
            // if obj.m_actorGuid == 0, then we are in hide mode.
            if (obj.m_actorGuid == 0)
            {
                if (m_showSuggestionlabel && !m_choiceSelected)
                {
                    m_suggestionAlpha.Reset(m_suggestionAlpha.GetValue(), 1, 0.25f);
                }
                else
                {
                    m_suggestionAlpha.Reset(m_suggestionAlpha.GetValue(), 0, 0.25f);
                }
                m_darkenAlpha.Reset(m_darkenAlpha.GetValue(), 0);
                return;
            }
            //===================================================
            #endregion


            m_suggestionAlpha.Reset(m_suggestionAlpha.GetValue(), 0, 0.25f);
            // Player entries go under the player container and enemy entries under the enemy
            // container, in list order.
            foreach (StoryChoicePreview choicePrev in playerResources)
            {
                SpawnChoicePreview(choicePrev, m_PlayerPreviewContainer);
            }

            foreach (StoryChoicePreview choicePrev in enemResources)
            {
                SpawnChoicePreview(choicePrev, m_EnemyPreviewContainer);
            }

            // If more-info is already active when previews arrive, darkening is applied at once,
            // as in EnableMoreInfo but without touching the torch tooltip.
            if (m_altHeld)
            {
                if (m_PreviewsAdded.Count > 0)
                {
                    GetComponent<DataContextBhv>().SetBoolValue("preview_label_active", true);
                    m_darkenAlpha.Reset(m_darkenAlpha.GetValue(), 1, 0.25f);
                    m_canvasOverride.overrideSorting = true;
                }
                else
                {
                    DeactivateDarkening();
                }
            }
        }

        /// <summary>
        /// Releases the asset references tracked under the held preview ids. It does nothing when
        /// no id is held.
        /// </summary>
        private void CleanChoiceResource()
        {
            foreach (string previewId in m_ChoicePreviewIds)
            {
                // Null, empty or whitespace ids are skipped, but the list is still cleared.
                if (string.IsNullOrWhiteSpace(previewId))
                {
                    continue;
                }
                SingletonMonoBehaviour<StoryBhv>.Instance.ResourceDatabaseStoryChoicePreview.CleanAssetReference(previewId);
            }
            m_ChoicePreviewIds.Clear();
            // The single-id field is reset along with the list.
            m_ChoicePreviewId = string.Empty;
        }

        private void SpawnChoicePreview(StoryChoicePreview choicePrev, Transform parent)
        {
            // Each spawned preview's id is tracked, so its reference is held while its icon is
            // shown and released when the previews are replaced.
            m_ChoicePreviewId = choicePrev.PreviewId;
            // The id is tracked before the lookup, so it is released on the next clean even if no
            // resource is found.
            m_ChoicePreviewIds.Add(m_ChoicePreviewId);

            ResourceStoryChoicePreview resource = SingletonMonoBehaviour<StoryBhv>.Instance.ResourceDatabaseStoryChoicePreview.GetResource(m_ChoicePreviewId);
            // An unknown id is logged and skipped, with no icon and no count. The id stays tracked
            // and is cleaned on the next preview event or on destroy.
            if (resource == null)
            {
                Debug.LogError("Story choice preview \"" + choicePrev.PreviewId + "\" does not exist.", this.gameObject);
                return;
            }

            // The icon is spawned directly under the side's container.
            GameObject newPrev = m_StoryChoicePreviewPool.Spawn(parent);
            DataContextBhv dataContext = newPrev.GetComponent<DataContextBhv>();
            Sprite sprite = resource.m_PreviewSprite;
            dataContext.SetSpriteValue(DATA_CONTEXT_PREVIEW_SPRITE, sprite);

            int value = choicePrev.Value;
            // With ShowNumber, 3 becomes "+3" and -2 becomes "-2", since a negative int formats
            // with its own sign. Without it, 3 becomes "+" and -2 becomes "-".
            if (value != 0)
            {
                string preFix = string.Empty;
                if (choicePrev.ShowNumber)
                {
                    string sign = value > 0 ? "+" : "";
                    preFix = string.Format("{0}{1}", sign, value);
                }
                else
                {
                    preFix = value > 0 ? "+" : "-";
                }

                dataContext.SetStringValue(DATA_CONTEXT_PREVIEW_STRING, preFix);
                Color c;

                // Negative values default to NegativeColour and all others to PositiveColour, and
                // m_ReverseLogic swaps that. The three Always flags are then applied in order, so
                // a later flag wins: with AlwaysNegative and AlwaysNeutral both set, the colour is
                // white.
                c = value < 0 ? CommonUiBhv.Instance.NegativeColour : CommonUiBhv.Instance.PositiveColour;
                if (resource.m_ReverseLogic)
                {
                    c = value > 0 ? CommonUiBhv.Instance.NegativeColour : CommonUiBhv.Instance.PositiveColour;
                }

                if (resource.m_AlwaysNegative)
                {
                    c = CommonUiBhv.Instance.NegativeColour;
                }
                if (resource.m_AlwaysPositive)
                {
                    c = CommonUiBhv.Instance.PositiveColour;
                }
                if (resource.m_AlwaysNeutral)
                {
                    c = Color.white;
                }
                dataContext.SetColorValue(DATA_CONTEXT_ICON_COLOUR, c);
            }
            else
            {
                // A zero value shows no prefix and a white icon.
                dataContext.SetStringValue(DATA_CONTEXT_PREVIEW_STRING, string.Empty);
                dataContext.SetColorValue(DATA_CONTEXT_ICON_COLOUR, Color.white);
            }

            // compose usage description

            string iconDescriptionLocaKey = null;

            if (value < 0)
            {
                iconDescriptionLocaKey = Singleton<Localization>.Instance.TryGetString("story_icon_description_" + choicePrev.PreviewId + "_negative");

            }

            if (string.IsNullOrEmpty(iconDescriptionLocaKey))
            {
                iconDescriptionLocaKey = Singleton<Localization>.Instance.TryGetString("story_icon_description_" + choicePrev.PreviewId);
               
            }

            if (string.IsNullOrEmpty(iconDescriptionLocaKey))
            {
                iconDescriptionLocaKey = "TODO " + choicePrev.PreviewId;
            }

            dataContext.SetStringValue(DATA_CONTEXT_PREVIEW_LABEL_STRING, iconDescriptionLocaKey);


            // Only icons that were actually spawned are counted, so missing resources don't
            // trigger darkening.
            m_PreviewsAdded.Add(newPrev);
        }
        //===================================================
        #endregion

    }

}
