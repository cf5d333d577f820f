/*
 * Drives the story screen shown while a story event plays out. On opening it reads
 * StoryScreenUiPushParams from the UiScreenBhv, sets the title, art, glows and visible widgets for
 * the story type and active biome, and binds one choice button per party member. Hovering a button
 * compares that actor's story choice with the choices of affinity-connected party members and
 * marks harmony or disharmony; leaving clears it. Engage state events are recorded while the
 * screen is open, so closing an engaged screen triggers the switch back to driving. Story state
 * changes rebuild the left/right navigation between hoverable buttons.
 */
using System;
using System.Collections.Generic;
using Assets.Code.UI.Story;
using FMODUnity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Assets.Code.Utils;
using Assets.Code.Affinity;
using Assets.Code.Data;
using Assets.Code.Locale;
using Assets.Code.Locale.Events;
using Assets.Code.Campaign;
using Assets.Code.Story;
using Assets.Code.Events;
using Assets.Code.Story.Events;
using Assets.Code.UI.Managers;
using Assets.Code.Map;
using Assets.Code.Map.Generation.Biome;
using Assets.Code.Run;
using Assets.Code.Game;
using Assets.Code.Subtitles;
using Assets.Code.Audio;
using Assets.Code.UI.Widgets;


namespace Assets.Code.UI.Screens {
    /**
     * Script for controlling the Directing Story Screen.
     */
    public class StoryScreenBhv : UiScreenWidgetBhv {
        // Components
        [SerializeField]
        private UiScreenBhv m_screenBhv;
        [SerializeField]
        private DataContextBhv m_DataContextBhv;
        [SerializeField]
        private CombatTorchUiBhv m_TorchBhv;
        [SerializeField]
        private List<StoryChoiceButtonBhv> m_StoryChoiceButtons;
        [SerializeField]
        private GameObject m_CurioArt;
        [SerializeField]
        private DoomMeterWidgetBhv m_doomMeterBhv;
        [SerializeField]
        private CurrencyContainerBhv m_currencyContainerBhv;
        [SerializeField]
        private StoryChoicePreviewBarBhv m_previewBar;

        // Data
        [Header("Data"), SerializeField]
        private ResourceDatabaseAffinityRelationship m_AffinityRelationshipDatabase;
        [SerializeField]
        private GameObject m_moreInfoButtonPrompt;
                
        [Header("Faction Glows")]
        [SerializeField]
        private GameObject m_farmGlow;
        [SerializeField]
        private GameObject m_caveGlow;
        [SerializeField]
        private GameObject m_cityGlow;
        [SerializeField]
        private GameObject m_forestGlow;
        [SerializeField]
        private GameObject m_cultistGlow;
        [SerializeField]
        private GameObject m_coastGlow;

        // Variables
        private EventStoryEngageStateChanged.EngageType m_EngageType;

        protected override void Awake() {
            base.Awake();
        }

        private void OnDestroy() {
        }

        protected override void AddListeners() {
            base.AddListeners();
            EventManager.AddListener<EventStoryEngageStateChanged>(HandleEventStoryEngageStateChanged);
            EventManager.AddListener<EventStoryStateChanged>(HandleEventStoryStateChanged);
        }

        protected override void RemoveListeners() {
            base.RemoveListeners();
            EventManager.RemoveListener<EventStoryEngageStateChanged>(HandleEventStoryEngageStateChanged);
            EventManager.RemoveListener<EventStoryStateChanged>(HandleEventStoryStateChanged);
        }

        public override bool IsBlockingScreenClose => true;

        /* Setup before showing the screen */

        public override void OnScreenOpenStart() {
            base.OnScreenOpenStart();

            // close inventory if it is open
            if (CommonUiBhv.Instance.IsInventoryActive) {
                CommonUiBhv.Instance.TogglePlayerInventory();
            }

            // The driving UI stays hidden while the screen is open and is turned back on in
            // OnScreenCloseCompleted.
            SingletonMonoBehaviour<GameUIBhv>.Instance.SetDrivingUIActive(false);

            if (CommonUiBhv.Instance.IsMinimapActive) {
                CommonUiBhv.Instance.CheckMinimapCanvasSorting();
            }

            // The push params must be StoryScreenUiPushParams; any other non-null type makes this
            // cast throw.
            StoryScreenUiPushParams screenUiPushParams = (StoryScreenUiPushParams) m_screenBhv.PushParams;

            // Set Right hand side assets
            SetStoryTypeUI(screenUiPushParams.m_ArtAsset, screenUiPushParams.m_TitleLocKey, screenUiPushParams.m_TintColour);
            StoryType storyType = screenUiPushParams.m_storyType;
            // Hero stories hide the more-info prompt and the torch. Only cosmic stories show the
            // curio art, and the doom meter appears for resistance and cultist stories.
            m_moreInfoButtonPrompt.SetActive(storyType != StoryType.HERO);
            m_TorchBhv.gameObject.SetActive(storyType != StoryType.HERO);
            m_CurioArt.SetActive(storyType == StoryType.COSMIC);
            m_doomMeterBhv.gameObject.SetActive(storyType == StoryType.RESISTANCE || storyType == StoryType.CULTIST);
            m_cultistGlow.SetActive(storyType == StoryType.CULTIST);

            BiomeType biomeType = RunBhv.ActiveBiome;
            // At most one biome glow is lit, and only for resistance stories: a resistance story
            // in a FOREST biome lights just the forest glow, while any other story type leaves all
            // five off.
            m_farmGlow.SetActive(storyType == StoryType.RESISTANCE && biomeType == BiomeType.FARM);
            m_forestGlow.SetActive(storyType == StoryType.RESISTANCE && biomeType == BiomeType.FOREST);
            m_cityGlow.SetActive(storyType == StoryType.RESISTANCE && biomeType == BiomeType.CITY);
            m_caveGlow.SetActive(storyType == StoryType.RESISTANCE && biomeType == BiomeType.CAVE);
            m_coastGlow.SetActive(storyType == StoryType.RESISTANCE && biomeType == BiomeType.COAST);


            // Set buttons
            IReadOnlyList<uint> guids = SingletonMonoBehaviour<CampaignBhv>.Instance.Roster.GetActorGuids(RosterStatusType.PARTY);
            // Buttons map to party members by index: with four buttons and three party members the
            // fourth button is hidden, and party members beyond the button count get no button.
            for (int i = 0; i < m_StoryChoiceButtons.Count; i++) {
                if (i < guids.Count) {
                    m_StoryChoiceButtons[i].gameObject.SetActive(true);
                    m_StoryChoiceButtons[i].Init(this, screenUiPushParams.m_storyType, guids[i]);
                } else {
                    m_StoryChoiceButtons[i].gameObject.SetActive(false);
                }
            }

            // Reset before HandleCombatStoryNodeAudio, so an Engaging state from an earlier
            // opening is not carried over.
            m_EngageType = EventStoryEngageStateChanged.EngageType.None;

            // Story types with combat preview music trigger the Engaging state.
            HandleCombatStoryNodeAudio(screenUiPushParams.m_storyType);

            m_currencyContainerBhv.Refresh();
            
            SingletonMonoBehaviour<SubtitlesMgr>.Instance.OnStoryScreenStart();
        }

        public override void OnScreenCloseStart() {
            base.OnScreenCloseStart();
            
            SingletonMonoBehaviour<SubtitlesMgr>.Instance.OnStoryScreenClose();
        }

        public override void OnScreenCloseCompleted() {
            base.OnScreenCloseCompleted();

            // Only an engaged screen triggers the ToDriving transition; for any other last engage
            // value, closing does nothing more.
            SingletonMonoBehaviour<GameUIBhv>.Instance.SetDrivingUIActive(true);
            if (m_EngageType == EventStoryEngageStateChanged.EngageType.Engaging) {
                EventStoryEngageStateChanged.Trigger(((StoryScreenUiPushParams) m_screenBhv.PushParams).m_storyType,
                    EventStoryEngageStateChanged.EngageType.ToDriving);
            }
        }

        public override bool IsPresenting() {
            // At least one choice is animating
            foreach (StoryChoiceButtonBhv button in m_StoryChoiceButtons) {
                if (button.IsPresenting()) {
                    return true;
                }
            }

            // Torch is animating
            return m_TorchBhv.IsBarAnimating();
        }

        private void HandleEventStoryEngageStateChanged(EventStoryEngageStateChanged evt) {
            // Records the latest engage type for OnScreenCloseCompleted and refreshes the currency
            // display.
            m_EngageType = evt.m_engageType;
            m_currencyContainerBhv.Refresh();
        }

        protected override void HandleEventLanguageFallbacksSet(EventLanguageFallbacksSet obj) {
            base.HandleEventLanguageFallbacksSet(obj);
            // Title, art and tint are applied again, so the title is looked up anew after the
            // language fallbacks change.
            StoryScreenUiPushParams screenUiPushParams = (StoryScreenUiPushParams)m_screenBhv.PushParams;
            SetStoryTypeUI(screenUiPushParams.m_ArtAsset, screenUiPushParams.m_TitleLocKey, screenUiPushParams.m_TintColour);
        }
        
        private void HandleEventStoryStateChanged(EventStoryStateChanged obj) {
            // Acts only on entering CHOOSE; buttons that are not hoverable are skipped and get no
            // links.
            if (obj.m_ToStoryState == StoryState.CHOOSE) {
                Selectable prev = null;
                foreach (StoryChoiceButtonBhv button in m_StoryChoiceButtons) {
                    if (!button.Hoverable) {
                        continue;
                    }

                    SetSelectableNavigation(prev, button.Selectable);
                    prev = button.Selectable;
                }
            }
        }

        /// <summary>
        /// Links buttons so that moving right goes to the earlier button and moving left to the
        /// later one. For hoverable buttons A, B, C this gives B right to A, A left to B, C right
        /// to B and B left to C. The first button's right link is set to null, and up and down
        /// links keep their values.
        /// </summary>
        private void SetSelectableNavigation(Selectable previous, Selectable next) {
            Navigation navigation = next.navigation;
            navigation.mode = Navigation.Mode.Explicit;
            navigation.selectOnRight = previous;
            next.navigation = navigation;

            if (previous != null) {
                Navigation prevNav = previous.navigation;
                prevNav.mode = Navigation.Mode.Explicit;
                prevNav.selectOnLeft = next;
                previous.navigation = prevNav;
            }
        }

        private void SetStoryTypeUI(Sprite storyTexture, string titleLocKey, Color tintColour) {
            // Set Top Title
            string title;
            
            // While the map is playable, the title key is refined through the cascading lookup
            // with the active biome's lowercase name; otherwise the key is used as given.
            if (MapMgrBhv.HasInstance(false) && MapMgrBhv.Instance.IsPlayable()) {
                BiomeType biome = RunBhv.ActiveBiome;
                titleLocKey = LocalizationCascadingLookup.GetLocKey(titleLocKey, biome.GetName().ToLowerInvariant());
                title = Localization.Instance.GetString(titleLocKey, true); 
            } else {
                title = Localization.Instance.GetString(titleLocKey, true);
            }

            m_DataContextBhv.SetStringValue("story_bubble_title", title);
            m_DataContextBhv.SetSpriteValue("story_asset", storyTexture);
            m_DataContextBhv.SetColorValue("story_glow_colour", tintColour);
        }

        public void OnButtonHover(StoryChoiceButtonBhv hoveredButton) {
            // Counts, among the other buttons whose actor has an affinity connection to the
            // hovered actor, how many choices are harmonious (bonus) or disharmonious (discount)
            // with the hovered choice.
            StoryChoiceDefinition hoveredStoryChoice = SingletonMonoBehaviour<StoryBhv>.Instance.GetStoryChoiceFromActorGuid(hoveredButton.ActorGuid);
            int discount = 0;
            int bonus = 0;

            foreach (StoryChoiceButtonBhv button in m_StoryChoiceButtons) {
                if (button != hoveredButton) {
                    if (SingletonMonoBehaviour<RunBhv>.Instance.AffinityManager.GetConnection(hoveredButton.ActorGuid, button.ActorGuid) != null) {
                        StoryChoiceDefinition otherChoice = SingletonMonoBehaviour<StoryBhv>.Instance.GetStoryChoiceFromActorGuid(button.ActorGuid);
                        // A connected button without a story choice still shows the relationship
                        // and darkens, but adds to neither count.
                        if (otherChoice != null) {
                            StoryAlignmentType alignment = StoryCalculation.GetAlignmentType(hoveredStoryChoice, otherChoice);
                        
                            if (alignment == StoryAlignmentType.HARMONIOUS) {
                                bonus++;
                            } else if (alignment == StoryAlignmentType.DISHARMONIOUS) {
                                discount++;
                            }

                            button.ShowAlignment(alignment);
                        }

                        button.ShowRelationship(hoveredButton.ActorGuid, m_AffinityRelationshipDatabase);
                        button.Darken();
                    }
                }
            }

            // More disharmony gives a negative outline and more harmony a positive one: bonus 2
            // with discount 1 gives positive, and a tie sets neither.
            if (discount > bonus) {
                hoveredButton.SetNegativeOutline();
            } else if (bonus > discount) {
                hoveredButton.SetPositiveOutline();
            }
        }

        public void OnButtonExit() {
            // Clears every button, not just the ones the last hover changed, and lifts the
            // darkening on the preview bar.
            foreach (StoryChoiceButtonBhv button in m_StoryChoiceButtons) {
                button.ClearRelationship();
                button.ClearAlignment();
                button.Lighten();
            }

            m_previewBar.DeactivateDarkening();
        }

        public void ShowInventory() {
            CommonUiBhv.Instance.TogglePlayerInventory();
        }

        private void HandleCombatStoryNodeAudio(StoryType storyType) {
            if (storyType.m_HasCombatPreviewMusic) {
                EventStoryEngageStateChanged.Trigger(storyType, EventStoryEngageStateChanged.EngageType.Engaging);
            }
        }
        
        public void OnMinimapButtonPressed() {
            CommonUiBhv.Instance.ToggleMinimap();
        }

        public void OnCharacterSheetButtonPressed() {
            CommonUiBhv.Instance.ToggleCharacterSheetWithDefault(CharacterSheetUiBhv.Tab.Skills, false);
        }
    }
}
