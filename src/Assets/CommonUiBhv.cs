using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;
using RedExternal;
using TMPro;
using UnityEngine.Events;
using UnityEngine.UI;
using LoadingSequencer.Src;
using Assets.Code.Actor;
using Assets.Code.Audio;
using Assets.Code.Campaign;
using Assets.Code.Combat;
using Assets.Code.Combat.Presentation;
using Assets.Code.Combat.Queries;
using Assets.Code.Data;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Inn.Presentation;
using Assets.Code.Inputs;
using Assets.Code.Item;
using Assets.Code.Item.Events;
using Assets.Code.Library;
using Assets.Code.Locale;
using Assets.Code.Locale.Events;
using Assets.Code.Loot;
using Assets.Code.Map;
using Assets.Code.Map.Events;
using Assets.Code.Map.Minimap;
using Assets.Code.Quest;
using Assets.Code.Run;
using Assets.Code.Platform;
using Assets.Code.Tutorial;
using Assets.Code.UI.Canvases;
using Assets.Code.UI.Controllers;
using Assets.Code.UI.Events;
using Assets.Code.UI.Items;
using Assets.Code.UI.Queries;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Widgets;
using Assets.Code.Utils;
using System;

namespace Assets
{
    namespace Code
    {
        namespace UI
        {
            namespace Managers
            {
                /// <summary>
                /// Singleton that opens, closes and toggles the shared screens. Each screen is
                /// found by asking ScreenStackBhv for the live instance of its prefab, so a prefab
                /// field doubles as that screen's lookup key.
                /// </summary>
                public class CommonUiBhv : SingletonMonoBehaviour<CommonUiBhv>
                {
                    /// <summary>
                    /// Per-language font fallbacks. Title and description fonts get separate lists
                    /// so each can use glyph fonts that match its style.
                    /// </summary>
                    [System.Serializable]
                    public class FontAssetFallbackList
                    {
                        /// <summary>
                        /// Kept as data only; the language is chosen by the typed fields below, not
                        /// by matching this id.
                        /// </summary>
                        [SerializeField]
                        public string m_languageId;
                        [SerializeField]
                        public List<AssetReferenceT<TMP_FontAsset>> m_TitleFallbackFontAssetTable;
                        [SerializeField]
                        public List<AssetReferenceT<TMP_FontAsset>> m_DescFallbackFontAssetTable;
                    }

                    /// <summary>
                    /// Each value maps to its own prefab in GetConfirmationDialogPrefab. A new
                    /// value needs a case there, or showing it logs an error and nothing opens.
                    /// </summary>
                    public enum ConfirmationDialogType
                    {
                        Default,
                        DiscardItem,
                        InnEmbark,
                        AbandonRun,
                        AbandonRunMainMenu,
                        AbandonRunExitGame,
                        MainMenuExitGame,
                        StagecoachUnequippable,
                        HotkeyCloseable,
                    }

                    /// <summary>
                    /// Action names registered with InputSystemBhv. They must match the action
                    /// names in the input asset, or the listeners never fire.
                    /// </summary>
                    public const string INPUT_ACTION_SKIP = "Skip";
                    public const string INPUT_ACTION_ANY_KEY = "AnyKey";
                    public const string INPUT_ACTION_ANY_KEY_OR_BUTTON = "AnyKeyOrButton";
                    public const string INPUT_ACTION_INTERACT = "Interact";
                    public const string INPUT_ACTION_TOKEN_REFERENCE_VIEW = "TokenReferenceView";
                    public const string INPUT_ACTION_TOGGLE_CONSOLE = "DebugConsole";
                    public const string INPUT_ACTION_CONSOLE_CLEAR = "DebugConsoleClear";
                    public const string INPUT_ACTION_CONSOLE_SCROLL_UP = "DebugConsoleScrollDown";
                    public const string INPUT_ACTION_CONSOLE_SCROLL_DOWN = "DebugConsoleScrollUp";
                    public const string INPUT_ACTION_SUBMIT = "Submit";
                    public const string INPUT_ACTION_EXIT_MENU = "ExitMenu";
                    public const string INPUT_ACTION_HOLD_EXIT_MENU = "HoldExitMenu";
                    public const string INPUT_ACTION_PREV_TAB = "PrevTab";
                    public const string INPUT_ACTION_NEXT_TAB = "NextTab";
                    public const string INPUT_ACTION_LEFT_PANEL = "CycleLeftPanel";
                    public const string INPUT_ACTION_RIGHT_PANEL = "CycleRightPanel";
                    public const string INPUT_ACTION_LEFT_PANEL_HOLD = "CycleLeftPanelHold";
                    public const string INPUT_ACTION_RIGHT_PANEL_HOLD = "CycleRightPanelHold";
                    public const string INPUT_ACTION_EMBARK = "Embark";
                    public const string INPUT_ACTION_RENAME = "Rename";
                    public const string INPUT_ACTION_PET_RENAME = "RenamePet";
                    public const string INPUT_ACTION_MORE_INFO = "MoreInfo";
                    public const string INPUT_ACTION_PROFILE_BUTTON = "ProfileButton";
                    public const string INPUT_ACTION_OPEN_TOAST = "OpenToast";
                    public const string INPUT_ACTION_DISMISS_ALL_TOASTS = "DismissAllToasts";
                    public const string INPUT_ACTION_PREV_STAT = "PrevStat";
                    public const string INPUT_ACTION_NEXT_STAT = "NextStat";
                    public const string INPUT_ACTION_PREV_ACTOR = "PrevActor";
                    public const string INPUT_ACTION_NEXT_ACTOR = "NextActor";

                    /// <summary>
                    /// Time in seconds the exit-menu action must be held for the hold variant.
                    /// </summary>
                    public const float INPUT_EXIT_HOLD_TIME = 1.0f;

                    // --------------------------------
                    // Actors

                    [Header("Common UI - Actors")]

                    [SerializeField]
                    private GameObject m_characterSheetPrefab = null;

                    [SerializeField]
                    private GameObject m_mirroredCharacterSheetPrefab = null;
                    /// <summary>
                    /// Set by SetActiveCharacterSheetPrefabForControlScheme to either the mirrored
                    /// or the standard sheet. Every character sheet query goes through this field,
                    /// so it is null until Initialize runs.
                    /// </summary>
                    private GameObject m_activeCharactherSheetPrefab;

                    [SerializeField]
                    private GameObject m_skillLoadoutScreenPrefab = null;

                    // --------------------------------
                    // Debug

                    [Header("Common UI - Debug")]

                    [SerializeField]
                    private GameObject m_debugAudioPlayerPrefab = null;

                    [SerializeField]
                    private GameObject m_debugCombatActorEditorPrefab = null;

                    [SerializeField]
                    private GameObject m_debugTooltipScreenPrefab = null;

                    [SerializeField]
                    private GameObject m_debugPartyBuilderScreenPrefab = null;

                    // --------------------------------
                    // Driving

                    [Header("Common UI - Driving")]

                    [SerializeField]
                    private GameObject m_bossSelectPrefab = null;

                    [SerializeField]
                    private GameObject m_hospitalPrefab = null;

                    [SerializeField]
                    private GameObject m_gameResultsPrefab = null;

                    [SerializeField]
                    private GameObject m_doomResetScreenPrefab = null;

                    // --------------------------------
                    // Items

                    [Header("Common UI - Items")]

                    [SerializeField]
                    private GameObject m_playerInventoryPrefab = null;

                    [SerializeField]
                    private GameObject m_innPlayerInventoryPrefab = null;

                    [SerializeField]
                    private GameObject m_lootPrefab = null;

                    [SerializeField]
                    private GameObject m_drivingStorePrefab = null;

                    [SerializeField]
                    private GameObject m_innStorePrefab = null;

                    // --------------------------------
                    // Options / Settings

                    [Header("Common UI - Options")]

                    [SerializeField]
                    private GameObject m_optionsMenuPrefab = null;

                    [SerializeField]
                    private GameObject m_languageWarningPrefab = null;

                    [SerializeField]
                    private GameObject m_tutorialArchivePrefab = null;

                    [SerializeField]
                    private GameObject m_tutorialArchiveFullScreenPrefab = null;

                    [SerializeField]
                    private AssetReferenceGameObject m_creditsRef = null;

                    // --------------------------------
                    // User Reporting

                    [Header("Common UI - User Reporting")]

                    [SerializeField]
                    private GameObject m_userReportingPrefab = null;

                    // --------------------------------
                    // Pause Menu

                    [Header("Common UI - Pause")]

                    [SerializeField]
                    private GameObject m_pauseMenuPrefab = null;

                    // --------------------------------
                    // Stage Coach

                    [Header("Common UI - Stage Coach")]

                    [SerializeField]
                    private GameObject m_stageCoachPrefab = null;

                    [SerializeField]
                    private GameObject m_stageCoachDrivingPrefab = null;

                    // --------------------------------
                    // Story

                    [Header("Common UI - Story")]

                    [SerializeField]
                    private GameObject m_storyPrefab = null;

                    [SerializeField]
                    private GameObject m_enterNodeScreenPrefab = null;

                    // --------------------------------
                    // Inn

                    [Header("Common UI - Inn")]

                    [SerializeField]
                    private GameObject m_innReplacementScreenPrefab = null;

                    // --------------------------------
                    // Dialogs

                    [Header("Common UI - Dialogs")]

                    [SerializeField]
                    private GameObject m_confirmationPrefab = null;

                    [SerializeField]
                    private GameObject m_discardItemConfirmationPrefab = null;

                    [SerializeField]
                    private GameObject m_innEmbarkConfirmationPrefab = null;

                    [SerializeField]
                    private GameObject m_abandonRunConfirmationPrefab = null;

                    [SerializeField]
                    private GameObject m_abandonRunMainMenuConfirmationPrefab = null;

                    [SerializeField]
                    private GameObject m_abandonRunExitGameConfirmationPrefab = null;

                    [SerializeField]
                    private GameObject m_hotkeyCloseableConfirmationPrefab = null;

                    [SerializeField]
                    private GameObject m_mainMenuExitGameConfirmationPrefab = null;

                    [SerializeField]
                    private GameObject m_stagecoachUnequippableItemConfirmationPrefab = null;

                    [SerializeField]
                    private GameObject m_stringInputDialogPrefab = null;

                    [SerializeField]
                    private AssetReferenceGameObject m_tokenGlossaryRef = null;

                    [SerializeField]
                    private GameObject m_dungeonConfirmationPrefab = null;

                    [SerializeField]
                    private GameObject m_patchNotesPrefab = null;

                    [SerializeField]
                    private AssetReferenceGameObject m_hunterHirePrefab = null;

                    [SerializeField]
                    private AssetReferenceGameObject m_profileSummaryPrefab = null;

                    // --------------------------------
                    // Colours

                    [Header("Common UI - Colours")]

                    [SerializeField]
                    private Color m_PositiveColour;

                    [SerializeField]
                    private Color m_NegativeColour;

                    [SerializeField]
                    private Color m_PositiveDarkColour;

                    [SerializeField]
                    private Color m_NegativeDarkColour;

                    [SerializeField]
                    private Color m_NotableColour;

                    // --------------------------------
                    // Mouse cursor

                    [Header("Mouse Cursor")]

                    [SerializeField]
                    private Texture2D m_defaultCursor = null;

                    // --------------------------------

                    private bool m_isBiomeTitleDisplaying = false;

                    public Color NotableColour { get { return m_NotableColour; } }
                    public Color PositiveColour { get { return m_PositiveColour; } }
                    public Color PositiveDarkColour { get { return m_PositiveDarkColour; } }
                    public Color NegativeColour { get { return m_NegativeColour; } }
                    public Color NegativeDarkColour { get { return m_NegativeDarkColour; } }

                    public bool IsBiomeTitleDisplaying { get { return m_isBiomeTitleDisplaying; } }
                    public bool IsCharacterSheetOpen { get { return ActiveCharacterSheetActorGuid.HasValue; } }
                    public bool IsSelectingItemSlot { get { return m_selectingItemSlot; } }

                    /// <summary>
                    /// Prefab of the loot screen now showing. It can be the plain loot prefab or a
                    /// quest-specific one, and it is cleared in HideLoot.
                    /// </summary>
                    private GameObject m_activeLootPrefab = null;

                    [Header("Fonts")]

                    [SerializeField]
                    private TMP_FontAsset m_titleFont;

                    [SerializeField]
                    private TMP_FontAsset m_descFont;

                    [SerializeField]
                    private TMP_FontAsset m_barkFont;

                    [SerializeField]
                    private FontAssetFallbackList m_ChineseFallbackList;

                    [SerializeField]
                    private FontAssetFallbackList m_JapaneseFallbackList;

                    /// <summary>
                    /// True between the begin and end inventory slot-select events. While it is
                    /// set, GoBack ends the selection instead of closing screens.
                    /// </summary>
                    private bool m_selectingItemSlot = false;

                    [SerializeField]
                    private FontAssetFallbackList m_UkrainianFallbackList;

                    [SerializeField]
                    private FontAssetFallbackList m_KoreanFallbackList;

                    [SerializeField]
                    private FontAssetFallbackList m_DefaultFallbackList;

                    /// <summary>
                    /// Loaded on demand from m_tokenGlossaryRef and set back to null on hide.
                    /// Lookups against it while it is null find no screen.
                    /// </summary>
                    private GameObject m_tokenGlossaryPrefab;

                    /// <summary>
                    /// Runs on the main thread because it touches the cursor and the screen stack.
                    /// </summary>
                    [RunInMainThread]
                    protected override void Initialize()
                    {
                        base.Initialize();
                        AddListeners();

                        // A zero hotspot puts the click point at the texture's top-left corner.
                        Cursor.SetCursor(m_defaultCursor, Vector2.zero, CursorMode.Auto);

                        // Picks the sheet prefab for the current device before any sheet query can
                        // run.
                        SetActiveCharacterSheetPrefabForControlScheme();
                    }

                    protected override void DoShutdown()
                    {
                        RemoveListeners();
                    }

                    /// <summary>
                    /// Every listener added here must have a matching removal in RemoveListeners,
                    /// or handlers outlive the shutdown.
                    /// </summary>
                    private void AddListeners()
                    {
                        // The extra arguments set a priority: -1000 here and 999 for the language
                        // handler, which controls where each handler runs among other listeners of
                        // the same event.
                        EventManager.AddListener<EventBiomeTitleStateChanged>(HandleEventBiomeTitleStateChanged, false, -1000);
                        EventManager.AddListener<EventLanguageChanged>(HandleEventLanguageChanged, false, 999);
                        EventManager.AddListener<EventBeginInventoryItemSlotSelect>(HandleBeginInventoryItemSlotSelect);
                        EventManager.AddListener<EventEndInventoryItemSlotSelect>(HandleEndInventoryItemSlotSelect);
                        EventManager.AddListener<EventInputFocusChanged>(HandleEventInputFocusChanged);

                        // Pause and exit-menu are separate actions. Both can end up in GoBack, and
                        // HandleInputPauseMenu falls back to a menu toggle when GoBack reports
                        // nothing was handled.
                        InputSystemBhv.AddListener("PauseMenu", HandleInputPauseMenu);
                        InputSystemBhv.AddListener(INPUT_ACTION_EXIT_MENU, HandleGoBack);

                        Cheats.SubscribeCheatButtons();
                        Assets.Code.Utils.Console.SubscribeInputButton();
                    }

                    private void RemoveListeners()
                    {
                        EventManager.RemoveListener<EventBiomeTitleStateChanged>(HandleEventBiomeTitleStateChanged);
                        EventManager.RemoveListener<EventLanguageChanged>(HandleEventLanguageChanged);
                        EventManager.RemoveListener<EventBeginInventoryItemSlotSelect>(HandleBeginInventoryItemSlotSelect);
                        EventManager.RemoveListener<EventEndInventoryItemSlotSelect>(HandleEndInventoryItemSlotSelect);
                        EventManager.RemoveListener<EventInputFocusChanged>(HandleEventInputFocusChanged);

                        InputSystemBhv.RemoveListener("PauseMenu", HandleInputPauseMenu);
                        InputSystemBhv.RemoveListener(INPUT_ACTION_EXIT_MENU, HandleGoBack);

                        Cheats.UnsubscribeCheatButtons();
                        Assets.Code.Utils.Console.RemoveInputButton();
                    }

                    /// <summary>
                    /// When focus returns to the game, the top screen gets a selection again so
                    /// controller navigation has a starting point.
                    /// </summary>
                    void HandleEventInputFocusChanged(EventInputFocusChanged obj)
                    {
                        
                        if (obj.m_inputFocus == InputSystemBhv.InputFocus.NO_FOCUS)
                        {

                            ScreenStackBhv.Instance.SelectFirstItemOnTopMostScreen();
                        }

                    }

                    private void HandleBeginInventoryItemSlotSelect(EventBeginInventoryItemSlotSelect obj)
                    {
                        m_selectingItemSlot = true;
                    }

                    void HandleEndInventoryItemSlotSelect(EventEndInventoryItemSlotSelect obj)
                    {
                        m_selectingItemSlot = false;
                    }

                    /// <summary>
                    /// Returns null for a null prefab, for a prefab with no live instance, and for
                    /// an instance without a T component. Callers therefore only need one null
                    /// check.
                    /// </summary>
                    private static T FindScreenInstance<T>(GameObject prefab) where T : UiScreenBhv
                    {
                        if (prefab == null)
                        {
                            return null;
                        }

                        GameObject screenInstance = ScreenStackBhv.Instance.FindInstance(prefab);

                        if (screenInstance == null)
                        {
                            return null;
                        }

                        return screenInstance.GetComponent<T>();
                    }

                    /// <summary>
                    /// Hiding the driving UI while the biome title shows keeps the two from
                    /// overlapping. Nothing here turns it back on when the title ends.
                    /// </summary>
                    private void HandleEventBiomeTitleStateChanged(EventBiomeTitleStateChanged evt)
                    {
                        m_isBiomeTitleDisplaying = evt.m_isDisplaying;
                        if(true == m_isBiomeTitleDisplaying)
                        {
                            GameUIBhv.Instance.SetDrivingUIActive(false);
                        }
                    }

                    /// <summary>
                    /// Fonts load asynchronously through Addressables, so the swap runs as a
                    /// coroutine rather than inline.
                    /// </summary>
                    private void HandleEventLanguageChanged(EventLanguageChanged evt)
                    {
                        StartCoroutine(LoadFallbackLanguages(evt));
                    }

                    /// <summary>
                    /// Only the performed phase counts, so a single press does not trigger twice on
                    /// start and cancel.
                    /// </summary>
                    private void HandleGoBack(string actionname, InputActionDelegateValues values)
                    {
                        if (values.m_performed)
                        {
                            GoBack();
                        }
                    }

                    /// <summary>
                    /// Handles one back press by going down a priority chain. Returns true when
                    /// something used the press. A false return lets the pause handler open the
                    /// pause or options menu instead.
                    /// </summary>
                    private bool GoBack()
                    {
                        // Clear any drag on the canvas
                        DragCanvasUiBhv.Instance.Clear();

                        // Hero-select cancel fires without returning, so the rest of the chain
                        // still runs on the same press.
                        if (GameModeMgr.CurrentMode == GameModeType.HERO_SELECT)
                        {
                            EventCancelHeroSelectSelection.Trigger();
                        }

                        // Item slot selection handling
                        if (IsSelectingItemSlot == true)
                        {
                            EventEndInventoryItemSlotSelect.Trigger();
                            return true;
                        }

                        // Hero ribbon selection handling
                        if (GameUIBhv.HasInstance(false))
                        {
                            if (GameUIBhv.Instance.IsHeroRibbonReordering || GameUIBhv.Instance.IsHeroRibbonSelected)
                            {
                                if (GameUIBhv.Instance.HandleCancelHeroRibbon())
                                {
                                    return true;
                                }
                            }
                        }

                        // Read before any screen closes, because the controller-decline branch
                        // below depends on it.
                        bool hasDungeonConfirmationDialog = HasScreenInstance<UiScreenBhv>(m_dungeonConfirmationPrefab);

                        // Only screens that can be closed with a hotkey count. Non-UI entries such
                        // as the minimap or goals panel always count as closable.
                        ScreenStackBhv.ScreenOrderItem lastScreenOrderItem = ScreenStackBhv.Instance.GetTopMostCloseableWithHotkeyScreen();
                        bool canCloseLastScreen = false;

                        UiScreenBhv screenBhv = null;
                        if (lastScreenOrderItem != null)
                        {
                            if (lastScreenOrderItem.m_screenType == ScreenStackBhv.ScreenOrderType.SCREEN)
                            {
                                screenBhv = lastScreenOrderItem.m_screenObj.GetComponent<UiScreenBhv>();
                                canCloseLastScreen = screenBhv != null && screenBhv.IsAllowedToClose;
                            }
                            else
                            {
                                canCloseLastScreen = true;
                            }
                        }

                        // At the inn, a rest widget that is actively targeting takes precedence
                        // over closing screens.
                        bool inEnterNodeRestWidgetSelectState = false;
                        if(InnPresentationBhv.HasInstance(false))
                        {
                            inEnterNodeRestWidgetSelectState = InnPresentationBhv.Instance.IsRestWidgetActive() && InnPresentationBhv.Instance.IsRestWidgetTargetting();
                        }

                        if( (GameModeMgr.CurrentMode == GameModeType.MAIN_MENU) && MainMenuUiBhv.Instance.IsProfileSelectWindowActive() )
                        {
                            MainMenuUiBhv.Instance.CloseProfilePanels();
                        }
                        else if(inEnterNodeRestWidgetSelectState)
                        {
                            InnPresentationBhv.Instance.ClearRestWidgetTargettingAndDeselect();                            
                        }
                        else if (canCloseLastScreen == true)
                        {
                            if (lastScreenOrderItem.m_screenType == ScreenStackBhv.ScreenOrderType.SCREEN)
                            {
                                // Goback the screen
                                if (screenBhv.GoBack() == true)
                                {
                                    // After a step back, the selection on the options or pause
                                    // menu is reset so the controller highlight is not left on a
                                    // button that no longer exists.
                                    if(HasScreenInstance<UiScreenBhv>(m_optionsMenuPrefab))
                                    {
                                        ResetOptionsMenuSelectable();
                                    }
                                    else if(HasScreenInstance<UiScreenBhv>(m_pauseMenuPrefab))
                                    {
                                        ResetPauseMenuSelectable();
                                    }

                                    CharacterSheetUiBhv characterSheet = screenBhv.GetComponent<CharacterSheetUiBhv>();

                                    if (characterSheet != null)
                                    {
                                        // A sheet in tooltip view first leaves tooltip view; a
                                        // second press closes the sheet.
                                        if (characterSheet.InTooltipView)
                                        {
                                            characterSheet.ToggleTooltipView();

                                            return true;
                                        }

                                        // Closes through HideCharacterSheet so the
                                        // unequipped-skills prompt can still appear.
                                        HideCharacterSheet();

                                        return true;
                                    }

                                    if (screenBhv is SubScreenElementBhv subScreenElement)
                                    {
                                        // Sub-screens that live inside a container only hide, so
                                        // the container keeps them. Standalone ones close.
                                        if (subScreenElement.HasSubScreenContainer)
                                        {
                                            subScreenElement.ToggleVisibility();
                                        }
                                        else
                                        {
                                            screenBhv.TryCloseScreen();
                                        }
                                    }
                                    else
                                    {
                                        // Confirmation dialogs may decline instead of closing, so
                                        // their decline callback runs.
                                        if (ConfirmationDialogGoBack(screenBhv))
                                        {
                                            return true;
                                        }

                                        screenBhv.TryCloseScreen();
                                    }

                                    return true;
                                }
                                else // GoBack on this screen is not doing something.
                                {
                                    // These screens use up the press even when their GoBack did
                                    // nothing, so the pause menu does not open on top of them.
                                    if (screenBhv is InnUpgradeSkillsBhv || screenBhv is AltarMemorySubScreenBhv)
                                    {
                                        // Don't show any pause after verifying
                                        // going back doesn't do something.
                                        return true;
                                    }
                                }
                            }
                            else if(lastScreenOrderItem.m_screenType == ScreenStackBhv.ScreenOrderType.HERO_SELECT_PARTY_LOADOUT || lastScreenOrderItem.m_screenType == ScreenStackBhv.ScreenOrderType.HERO_SELECT_PATH_SELECT)
                            {
                                // Cancel the path select
                                if (QueryHeroSelectPathSelecting.Trigger().m_pathSelecting == true)
                                {
                                    return true;
                                }
                            }
                            else if (lastScreenOrderItem.m_screenType == ScreenStackBhv.ScreenOrderType.DRIVING_MINIMAP)
                            {
                                // Used up even if the minimap could not hide.
                                MinimapGoBack();
                                return true;
                            }
                            else if(lastScreenOrderItem.m_screenType == ScreenStackBhv.ScreenOrderType.DRIVING_GOALS)
                            {
                                // Hide biome goals
                                GameUIBhv.Instance.ToggleBiomeGoalPanel();

                                return true;
                            }
                        }
                        else 
                        {
                            // Confirm the dialog using Decline on controller.
                            //  Since there's no explicit hotkey to close for dialogs, and we don't
                            //  shouldn't close dialogs with the Menu button.
                            if( hasDungeonConfirmationDialog && InputSystemBhv.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.CONTROLLER )
                            {
                                screenBhv = FindScreenInstance<UiScreenBhv>(m_dungeonConfirmationPrefab);
                                screenBhv.GetWidget<DungeonConfirmationDialogBhv>().OnDecline();
                                
                                return true;
                            }
                            else if (CombatUiBhv.HasInstance(false) == true && GameModeMgr.CurrentMode == GameModeType.COMBAT)
                            {
                                // Not returned, so the pause menu can still open after combat
                                // handles its own back.
                                CombatUiBhv.Instance.GoBack();
                            }
                        }

                        return false;
                    }
                    
                    /// <summary>
                    /// Returns true only when the decline ran: always on console, and elsewhere
                    /// only for HotkeyCloseable dialogs. Other dialogs then close through
                    /// TryCloseScreen.
                    /// </summary>
                    private bool ConfirmationDialogGoBack(UiScreenBhv screenBhv)
                    {
                        ConfirmationDialogBhv confirmationDialog = screenBhv.GetWidget<ConfirmationDialogBhv>();
                        
                        // On console, or for hotkey-closeable dialogs, hit decline on the currently active dialog.
                        // This is the same exact action as clicking the B button on the UI.
                        if(confirmationDialog != null 
                            && (PlatformMgr.Instance.IsConsole || confirmationDialog.DialogType == ConfirmationDialogType.HotkeyCloseable))
                        {
                            confirmationDialog.OnDeclinePressed();
                            return true;
                        }

                        return false;
                    }
                    
                    private void ResetPauseMenuSelectable()
                    {
                        UiScreenBhv pauseMenuScreen = FindScreenInstance<UiScreenBhv>(m_pauseMenuPrefab);
                        
                        if(pauseMenuScreen != null)
                        {
                            pauseMenuScreen.GetWidget<PauseMenuUiControllerBhv>().ResetSelectedOptionsButton();
                        }
                    }

                    private void ResetOptionsMenuSelectable()
                    {
                        UiScreenBhv optionsMenuScreen = FindScreenInstance<UiScreenBhv>(m_optionsMenuPrefab);
                        
                        if(optionsMenuScreen != null)
                        {
                            optionsMenuScreen.GetComponent<OptionsMenuUiBhv>().ResetSelection();
                        }
                    }

                    /// <summary>
                    /// Builds new fallback lists for the selected language and assigns them to the
                    /// shared font assets. The bark font reuses the description list.
                    /// </summary>
                    private IEnumerator LoadFallbackLanguages(EventLanguageChanged evt)
                    {
                        List<TMP_FontAsset> titleFontFallback = new List<TMP_FontAsset>();
                        List<TMP_FontAsset> descFontFallback = new List<TMP_FontAsset>();

                        FontAssetFallbackList fallbackList = null;
                        // Chinese, Japanese, Korean and Ukrainian are checked in that order. Any
                        // other language uses the default list.
                        if (evt.m_languageDef.IsChinese)
                        {
                            fallbackList = m_ChineseFallbackList;
                        }
                        else if (evt.m_languageDef.IsJapanese)
                        {
                            fallbackList = m_JapaneseFallbackList;
                        }
                        else if (evt.m_languageDef.IsKorean)
                        {
                            fallbackList = m_KoreanFallbackList;
                        }
                        else if (evt.m_languageDef.IsUkrainian)
                        {
                            fallbackList = m_UkrainianFallbackList;
                        }
                        else
                        {
                            fallbackList = m_DefaultFallbackList;
                        }

                        if (fallbackList != null)
                        {
                            // Each load is awaited in turn, so the list order matches the
                            // serialized order, which is the order TextMeshPro searches fallbacks.
                            // A failed load is skipped, and the list just has one fewer entry.
                            foreach (AssetReferenceT<TMP_FontAsset> assetFallbackTitle in fallbackList.m_TitleFallbackFontAssetTable)
                            {
                                 yield return AddressableUtils.SafeLoad<TMP_FontAsset>(assetFallbackTitle, (bool success, TMP_FontAsset result) =>
                                 {
                                    if(success)
                                    {
                                        titleFontFallback.Add(result);
                                    }
                                 });
                            }
                        
                            foreach (AssetReferenceT<TMP_FontAsset> assetFallbackDesc in fallbackList.m_DescFallbackFontAssetTable)
                            {
                                yield return AddressableUtils.SafeLoad<TMP_FontAsset>(assetFallbackDesc, (bool success, TMP_FontAsset result) =>
                                {
                                    if (success)
                                    {
                                        descFontFallback.Add(result);
                                    }
                                });
                            }

                            // The lists are replaced whole, so fallbacks from the previous
                            // language do not remain.
                            m_titleFont.fallbackFontAssetTable = titleFontFallback;
                            m_descFont.fallbackFontAssetTable = descFontFallback;
                            m_barkFont.fallbackFontAssetTable = descFontFallback;
                        }

                        // Fires after the fallbacks are assigned, so listeners can re-render text
                        // with the new glyphs.
                        EventLanguageFallbacksSet.Trigger();

                        // The startup language set shows no warning. Later changes show it unless
                        // the event asks to skip it.
                        if (evt.m_isInitialize == false)
                        {
                            if(evt.m_ignoreEarlyAccessWarning == true)
                            {
                                yield break;
                            }

                            LanguageDefinition languageDef = evt.m_languageDef;
                            AttemptToShowLanguageWarning(languageDef);

                            if (GameModeMgr.CurrentMode == GameModeType.MAIN_MENU)
                            {
                                // Runs only after a warning attempt on the main menu, and turns
                                // the blur canvas off.
                                ScreenStackBhv.Instance.SetBlurCanvasEnabled(false);
                            }
                        }
                    }

                    /// <summary>
                    /// Shows a warning only if a localized string exists for this language's key.
                    /// The key is built from the definition's lowercased ToString.
                    /// </summary>
                    public void AttemptToShowLanguageWarning(LanguageDefinition def)
                    {
                        string definitionName = def.ToString().ToLowerInvariant();
                        string earlyAccessWarning = Singleton<Localization>.Instance.TryGetString("language_display_warning_" + definitionName, false);

                        if(string.IsNullOrEmpty(earlyAccessWarning) == false)
                        { 
                            // Uses the pause-modal layer so the warning sits above an open pause
                            // or options menu. On the main menu with neither open, the normal
                            // modal layer is used.
                            ScreenStackBhv.Layer language_PushLayer = ScreenStackBhv.Layer.PauseModal;

                            if(IsPauseOrOptionsMenuActive() == false && GameModeMgr.CurrentMode == GameModeType.MAIN_MENU )
                            {
                                language_PushLayer = ScreenStackBhv.Layer.Modal;
                            }

                            ShowScreen<UiScreenBhv>(m_languageWarningPrefab, language_PushLayer);
                            
                            UiScreenBhv languageScreen = FindScreenInstance<UiScreenBhv>(m_languageWarningPrefab);
                            ScrollRect scrollRect = languageScreen.GetComponentInChildren<ScrollRect>();

                            string titleString = Singleton<Localization>.Instance.TryGetString("language_display_warning_title_" + definitionName, false);
                            languageScreen.GetComponent<DataContextBhv>().SetStringValue("language_warning_title", titleString);

                            // The text is set before the size fitter relayouts, so the content
                            // height matches the new string.
                            scrollRect.GetComponentInChildren<TextMeshProUGUI>().text = earlyAccessWarning;
                            languageScreen.GetComponentInChildren<ContentSizeFitter>().SetLayoutVertical();

                            // A value of 1 scrolls to the top, so a long warning starts at its
                            // first line.
                            scrollRect.verticalNormalizedPosition = 1.0f;

                            // The listener removes itself on close, so repeated warnings do not
                            // stack handlers.
                            languageScreen.OnClosed.AddListener(HandleLanguageDisclaimerClosed);                            
                        }
                    }

                    void HandleLanguageDisclaimerClosed(UiScreenBhv languageDisclaimer)
                    {
                        OptionsMenuUiBhv optionsScreen = FindScreenInstance<OptionsMenuUiBhv>(m_optionsMenuPrefab);

                        if(optionsScreen != null)
                        {
                            optionsScreen.ResetSelection();
                        }

                        languageDisclaimer.OnClosed.RemoveListener(HandleLanguageDisclaimerClosed);
                    }

                    /// <summary>
                    /// Ignores pause in transitional modes, during mode changes, before the
                    /// main-menu disclaimer has shown, and while combat is in its intro or invalid
                    /// state.
                    /// </summary>
                    private void HandleInputPauseMenu(string action, InputActionDelegateValues values)
                    {
                        GameModeType gameMode = GameModeMgr.CurrentMode;

                        if (gameMode == GameModeType.LOADING || 
                            gameMode == GameModeType.UNDETERMINED || 
                            gameMode == GameModeType.DEPRECATED_MENUS || 
                            gameMode == GameModeType.CINEMATIC)
                        {
                            return;
                        }

                        if (GameModeMgr.Instance.IsChangingState())
                        {
                            return;
                        }

                        bool isMainMenu = (GameModeMgr.CurrentMode == GameModeType.MAIN_MENU);

                        if (isMainMenu)
                        {
                            if (MainMenuUiBhv.Instance.HasDisclaimerShown == false || MainMenuUiBhv.Instance.IsLoadingGameOrCinematic)
                            {
                                return;
                            }
                        }

                        bool isCombat = (GameModeMgr.CurrentMode == GameModeType.COMBAT);

                        if (isCombat)
                        {
                            QueryCombatPresentationState query = QueryCombatPresentationState.Trigger();

                            if (query.CurrentState == CombatPresentationState.INVALID || query.CurrentState == CombatPresentationState.INTRO)
                            {
                                return;
                            }
                        }

                        // The gating above applies to every phase. Only the performed phase acts.
                        if (values.m_performed)
                        {
                            if (isMainMenu)
                            {
                                if (MainMenuUiBhv.Instance.IsCinematicPanelActive())
                                {
                                    MainMenuUiBhv.Instance.CloseCinematicPanel();
                                    return;
                                }
                                
                                if (MainMenuUiBhv.Instance.IsProfileSelectWindowActive())
                                {
                                    MainMenuUiBhv.Instance.CloseProfilePanels();
                                    return;
                                }
                            }

                            // In combat, an open dungeon confirmation blocks pause entirely; on
                            // controller it is declined from GoBack instead.
                            if(isCombat && HasScreenInstance<UiScreenBhv>(m_dungeonConfirmationPrefab))
                            {
                                return;
                            }

                            // Pause first acts as back. A menu opens only when nothing used the
                            // press.
                            if (false == GoBack())
                            {
                                if (isMainMenu)
                                {
                                    ToggleOptionsMenu(true);
                                }
                                else
                                {
                                    // Tooltips and the driving more-info panel are hidden so they
                                    // do not show over the menu.
                                    TooltipCanvasUiBhv.Instance.HideActiveTooltipPanels();

                                    if(gameMode == GameModeType.DRIVING)
                                    {
                                        GameUIBhv.Instance.ToggleMoreInfo(false);
                                    }

                                    // With the options menu open, pause closes options instead of
                                    // toggling the pause menu beneath it.
                                    if (IsOptionsMenuActive())
                                    {
                                        HideOptionsMenu();
                                    }
                                    else
                                    {
                                        TogglePauseMenu();
                                    }
                                }
                            }
                        }
                    }

                    private static bool HasScreenInstance<T>(GameObject prefab) where T : UiScreenBhv
                    {
                        if (FindScreenInstance<T>(prefab) == null)
                        {
                            return false;
                        }

                        return true;
                    }

                    /// <summary>
                    /// Always pushes a new screen, even if an instance exists. Callers that must
                    /// not duplicate check FindScreenInstance first or use ShowOrPopulateScreen.
                    /// </summary>
                    private static void ShowScreen<T>(
                        GameObject prefab,
                        ScreenStackBhv.Layer layer,
                        UiScreenPushParams pushParams = null) where T : UiScreenBhv
                    {
                        GameObject objInstance = ScreenStackBhv.Instance.FindInstance(prefab);

                        if (objInstance != null)
                        {
                            UiScreenBhv screenBhv = objInstance.GetComponent<UiScreenBhv>();
                            UiScreenState state = screenBhv.ScreenState;
                        }

                        ScreenStackBhv.Instance.PushScreen(prefab, layer, pushParams);
                    }

                    /// <summary>
                    /// Reuses a live screen by calling onPopulate with new data. A screen that is
                    /// closing counts as gone and gets a fresh push, so new content is not put into
                    /// a screen that is leaving.
                    /// </summary>
                    private static void ShowOrPopulateScreen<T>(GameObject prefab, ScreenStackBhv.Layer layer, UiScreenPushParams pushParams, System.Action<T> onPopulate) where T : UiScreenBhv
                    {
                        T screenBhv = FindScreenInstance<T>(prefab);

                        if (screenBhv == null || screenBhv.ScreenState == UiScreenState.Closing)
                        {
                            ShowScreen<T>(prefab, layer, pushParams);
                        }
                        else
                        {
                            if (onPopulate != null)
                            {
                                onPopulate(screenBhv);
                            }
                        }
                    }

                    // --------------------------------
                    // Input Fields

                    private bool m_isInputtingText = false;

                    /// <summary>
                    /// True if any text entry is active, whether in a sheet, the stage coach, a
                    /// dialog, the loadout, the main menu, or the flag set by SetIsInputtingText.
                    /// Callers use this to keep typed keys from acting as hotkeys.
                    /// </summary>
                    public bool IsInputtingText
                    {
                        get
                        {
                            return IsCharacterSheetChangingName() ||
                            IsStageCoachChangingName() ||
                            IsDebugActorWindowEditing() ||
                            IsChangingTextByDialog() ||
                            IsSkillLoadoutInputtingText() ||
                            IsMainMenuInputtingText() ||
                            m_isInputtingText;
                        }
                    }

                    public void SetIsInputtingText(bool inputting)
                    {
                        m_isInputtingText = inputting;
                    }

                    private bool IsMainMenuInputtingText()
                    {
                        bool isInputtingText = false;

                        if (MainMenuUiBhv.HasInstance(false))
                        {
                            isInputtingText = MainMenuUiBhv.Instance.IsInputtingText;
                        }

                        return isInputtingText;
                    }

                    // --------------------------------
                    // Character Sheets

                    public uint? ActiveCharacterSheetActorGuid
                    {
                        get
                        {
                            var screenBhv = FindScreenInstance<UiScreenBhv>(m_activeCharactherSheetPrefab);
                            if (screenBhv == null || screenBhv.ScreenState == UiScreenState.Closing)
                            {
                                return null;
                            }
                            else
                            {
                                var widget = screenBhv.GetWidget<CharacterSheetUiBhv>();
                                return widget.ActorGuid;
                            }
                        }
                    }

                    /// <summary>
                    /// Unlike ActiveCharacterSheetActorGuid, a sheet that is closing still counts
                    /// as active here.
                    /// </summary>
                    public bool IsCharacterSheetActive
                    {
                        get
                        {
                            if (ScreenStackBhv.HasInstance(false) == false || m_activeCharactherSheetPrefab == null)
                            {
                                return false;
                            }

                            UiScreenBhv characterSheet = FindScreenInstance<UiScreenBhv>(m_activeCharactherSheetPrefab);

                            if (characterSheet == null)
                            {
                                return false;
                            }

                            return true;
                        }
                    }

                    public bool IsHeroSelectPartyFiltered
                    {
                        get
                        {
                            if (ScreenStackBhv.HasInstance(false) == false || m_activeCharactherSheetPrefab == null)
                            {
                                return false;
                            }

                            UiScreenBhv screenBhv = FindScreenInstance<UiScreenBhv>(m_activeCharactherSheetPrefab);
                            return screenBhv != null && screenBhv.GetComponent<CharacterSheetUiBhv>().IsHeroSelectParty;
                        }
                    }

                    public CharacterSheetUiBhv.Tab ActiveCharacterSheetTab
                    {
                        get
                        {
                            UiScreenBhv screenBhv = FindScreenInstance<UiScreenBhv>(m_activeCharactherSheetPrefab);

                            if (screenBhv != null)
                            {
                                CharacterSheetUiBhv characterSheet = screenBhv.GetWidget<CharacterSheetUiBhv>();
                                return characterSheet.ActiveTab;
                            }

                            // Used when no sheet is open.
                            return CharacterSheetUiBhv.Tab.Relationships;
                        }
                    }

                    /// <summary>
                    /// Tooltip view is read from the mirrored sheet only, so with the standard
                    /// sheet active this returns false.
                    /// </summary>
                    public bool IsCharacterSheetActiveInTooltipView()
                    {
                        UiScreenBhv screenBhv = FindScreenInstance<UiScreenBhv>(m_mirroredCharacterSheetPrefab);

                        return screenBhv != null && screenBhv.GetWidget<CharacterSheetUiBhv>().InTooltipView;
                    }

                    public void ToggleActiveCharacterSheetTooltipView()
                    {
                        UiScreenBhv screenBhv = FindScreenInstance<UiScreenBhv>(m_mirroredCharacterSheetPrefab);

                        if (screenBhv != null)
                        {
                            screenBhv.GetWidget<CharacterSheetUiBhv>().ToggleTooltipView();
                        }
                    }

                    /// <summary>
                    /// Switching device while a sheet is open closes it first, so an instance of
                    /// the old prefab is not left orphaned and out of reach of every lookup.
                    /// </summary>
                    private void SetActiveCharacterSheetPrefabForControlScheme()
                    {
                        GameObject newPrefab = null;

                        if (InputSystemBhv.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.CONTROLLER)
                        {
                            newPrefab = m_mirroredCharacterSheetPrefab;
                        }
                        else
                        {
                            newPrefab = m_characterSheetPrefab;
                        }

                        if (m_activeCharactherSheetPrefab != newPrefab)
                        {
                            if (IsCharacterSheetActive)
                            {
                                HideCharacterSheet();
                            }
                            m_activeCharactherSheetPrefab = newPrefab;
                        }
                    }

                    /// <summary>
                    /// A null tab keeps the open sheet's tab, or falls back to Skills. The call
                    /// returns silently while the mode is changing, during a combat intro, or while
                    /// driving through narration panels.
                    /// </summary>
                    public void ShowCharacterSheet(
                        CharacterSheetUiBhv.Tab? tab,
                        UInt32 actorGuid,
                        bool isEditable,
                        bool autoselectTrinketSlot = false,
                        bool heroSelectFilterParty = false)
                    {
                        if (ActorUtils.IsValid(actorGuid) == false)
                        {
                            RedDebug.LogWarning(
                                tag: TextBasedEditorPrefsBaseType.UI_TAG,
                                message: string.Format(format: "Invalid actor GUID \"{0}\" for character sheet.", args: actorGuid),
                                context: gameObject);
                            return;
                        }

                        if (GameModeMgr.Instance.IsChangingState())
                        {
                            return;
                        }

                        if (GameModeMgr.CurrentMode == GameModeType.COMBAT)
                        {
                            QueryCombatPresentationState query = QueryCombatPresentationState.Trigger();

                            if (query.CurrentState == CombatPresentationState.INVALID || query.CurrentState == CombatPresentationState.INTRO)
                            {
                                return;
                            }
                        }

                        if(GameModeMgr.CurrentMode == GameModeType.DRIVING)
                        {
                            GameUIBhv.Instance.ToggleMoreInfo(false);
                            if(MapMgrBhv.HasInstance(false) && MapMgrBhv.Instance.IsDrivingThroughNarrationPanels())
                            {
                                return;
                            }
                        }

                        // On controller, the glossary and stage coach share the screen with the
                        // sheet, so they are closed first.
                        if (InputSystemBhv.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.CONTROLLER)
                        {
                            if (IsTokenReferenceViewActive)
                            {
                                HideTokenGlossary();
                            }

                            if (IsStageCoachSheetActive)
                            {
                                HideStageCoachSheet();
                            }
                        }

                        if(InnPresentationBhv.HasInstance(false))
                        {
                            InnPresentationBhv.Instance.ClearRestWidgetTargettingAndDeselect();
                        }

                        // An editor pref can force every sheet to be editable.
                        isEditable |= TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.CAMPAIGN_ALWAYS_EDITABLE_CHARACTER);

                        // Refreshed again here in case the device changed since Initialize, so the
                        // lookups below use the right prefab.
                        SetActiveCharacterSheetPrefabForControlScheme();

                        if (tab == null)
                        {
                            var screenBhv = FindScreenInstance<UiScreenBhv>(m_activeCharactherSheetPrefab);

                            if (screenBhv != null)
                            {
                                CharacterSheetUiBhv characterSheet = screenBhv.GetWidget<CharacterSheetUiBhv>();
                                tab = characterSheet.ActiveTab;
                            }
                            else
                            {
                                tab = CharacterSheetUiBhv.Tab.Skills;
                            }
                        }

                        // Runs only when an open sheet is reused. A new sheet receives the same
                        // data through the push params instead.
                        System.Action<UiScreenBhv> onPopulate = (UiScreenBhv bhv) =>
                        {
                            var widget = bhv.GetWidget<CharacterSheetUiBhv>();
                            widget.Populate(tab.Value, actorGuid, isEditable);

                            ActorInstance actorInstance = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(actorGuid);
                            actorInstance.SetCharacterSheetViewed();
                        };
                        
                        // While driving or in combat, the sheet pushes as a modal so it stays
                        // above the game UI.
                        ScreenStackBhv.Layer pushLayer = ScreenStackBhv.Layer.Actor;

                        if(GameModeMgr.CurrentMode == GameModeType.DRIVING || GameModeMgr.CurrentMode == GameModeType.COMBAT)
                        {
                            pushLayer = ScreenStackBhv.Layer.Modal;
                        }
                        
                        ShowOrPopulateScreen<UiScreenBhv>(
                            m_activeCharactherSheetPrefab,
                            pushLayer,
                            new CharacterSheetUiPushParams(tab.Value, actorGuid, isEditable, autoselectTrinketSlot, heroSelectFilterParty),
                            onPopulate);
                    }

                    public UiScreenBhv GetCharacterSheetInstance()
                    {
                        return FindScreenInstance<UiScreenBhv>(m_activeCharactherSheetPrefab);
                    }

                    public void SetActiveCharacterSheetActor(UInt32 actorGuid)
                    {
                        UiScreenBhv screenBhv = FindScreenInstance<UiScreenBhv>(m_activeCharactherSheetPrefab);

                        if (screenBhv != null)
                        {
                            CharacterSheetUiBhv characterSheet = screenBhv.GetWidget<CharacterSheetUiBhv>();
                            characterSheet.ActorGuid = actorGuid;

                            ActorInstance actorInstance = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(actorGuid);
                            actorInstance.SetCharacterSheetViewed();

                            AudioMgr.Instance.Play(AudioPathsBhv.CharacterSheetSwitchActor, 8);
                        }
                    }

                    public void HideCharacterSheet()
                    {
                        UiScreenBhv screenBhv = FindScreenInstance<UiScreenBhv>(m_activeCharactherSheetPrefab);

                        if (screenBhv != null)
                        {
                            CharacterSheetUiBhv characterSheet = screenBhv.GetWidget<CharacterSheetUiBhv>();

                            UInt32 actorGuid = characterSheet.ActorGuid;
                            ActorInstance actorInstance = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(actorGuid);
                            // An editable sheet whose actor can still equip combat skills asks
                            // before closing. Confirm closes it, and decline only plays a sound
                            // and keeps the sheet open.
                            if (characterSheet.IsEditable && actorInstance.CanEquipCombatSkills() && screenBhv.IsAllowedToClose)
                            {
                                Action confirmCmd = () =>
                                {
                                    screenBhv.TryCloseScreen();
                                    AudioMgr.Instance.Play(AudioPathsBhv.ClickConfirm, 8);
                                };
                                Action declineCmd = () =>
                                {
                                    AudioMgr.Instance.Play(AudioPathsBhv.ClickConfirm, 8);
                                };
                                ShowConfirmationDialog(
                                    dialogType: ConfirmationDialogType.HotkeyCloseable,
                                    title: Singleton<Localization>.Instance.GetString("character_sheet_can_equip_skills_prompt_title"),
                                    desc: Singleton<Localization>.Instance.GetString("character_sheet_can_equip_skills_prompt_desc"),
                                    confirmBtnAction: confirmCmd,
                                    confirmBtnLabel: Singleton<Localization>.Instance.GetString("character_sheet_can_equip_skills_prompt_yes_label"),
                                    declineBtnAction: declineCmd,
                                    declineBtnLabel: Singleton<Localization>.Instance.GetString("character_sheet_can_equip_skills_prompt_no_label"));
                            }
                            else
                            {
                                screenBhv.TryCloseScreen();
                            }
                        }
                    }

                    /// <summary>
                    /// Does nothing while time is paused. With a different actor the sheet switches
                    /// to that actor; with the same actor it closes.
                    /// </summary>
                    public void ToggleCharacterSheet(
                        CharacterSheetUiBhv.Tab? tab,
                        UInt32 actorGuid,
                        bool isEditable,
                        bool autoSelectTrinketSlot = false,
                        bool heroSelectFilterParty = false)
                    {
                        if (Time.timeScale == 0f) { return; }

                        isEditable |= TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.CAMPAIGN_ALWAYS_EDITABLE_CHARACTER);

                        SetActiveCharacterSheetPrefabForControlScheme();

                        var screenBhv = FindScreenInstance<UiScreenBhv>(m_activeCharactherSheetPrefab);
                        if (screenBhv == null || screenBhv.ScreenState == UiScreenState.Closing)
                        {
                            // Quick minimap hide
                            if (IsMinimapActive)
                            {
                                ToggleMinimap();
                            }

                            ShowCharacterSheet(
                                tab,
                                actorGuid,
                                isEditable,
                                autoSelectTrinketSlot,
                                heroSelectFilterParty);
                        }
                        else
                        {
                            CharacterSheetUiBhv characterSheet = screenBhv.GetWidget<CharacterSheetUiBhv>();

                            if (characterSheet != null && characterSheet.ActorGuid != actorGuid)
                            {
                                // Quick minimap hide
                                if (IsMinimapActive)
                                {
                                    ToggleMinimap();
                                }

                                ShowCharacterSheet(
                                    tab,
                                    actorGuid,
                                    isEditable,
                                    autoSelectTrinketSlot,
                                    heroSelectFilterParty);
                            }
                            else
                            {
                                HideCharacterSheet();
                            }
                        }
                    }

                    /// <summary>
                    /// Uses the actor already on the sheet. Otherwise it uses the first reserve
                    /// actor when the inn replacement screen is open, or the first party actor.
                    /// Nothing happens with an empty roster.
                    /// </summary>
                    public void ToggleCharacterSheetWithDefault(
                        CharacterSheetUiBhv.Tab tab,
                        bool isEditable,
                        bool autoSelectTrinketSlot = false)
                    {
                        UInt32? activeActorGuid = ActiveCharacterSheetActorGuid;

                        UInt32 viewActor = 0;
                        if (activeActorGuid != null)
                        {
                            viewActor = activeActorGuid.Value;
                        }
                        else
                        {
                            Roster roster = CampaignBhv.Instance.Roster;
                            RosterStatusType rosterStatus = IsInnHeroReplacementScreenActive() ? RosterStatusType.RESERVE : RosterStatusType.PARTY;
                            IReadOnlyList<UInt32> guids = roster.GetActorGuids(rosterStatus);

                            if (guids.Count > 0)
                            {
                                viewActor = guids[0];
                            }
                        }

                        if (ActorUtils.IsValid(viewActor))
                        {
                            ToggleCharacterSheet(
                                tab,
                                viewActor,
                                isEditable,
                                autoSelectTrinketSlot);
                        }
                    }

                    // return true: character sheet is editing text
                    private bool IsCharacterSheetChangingName()
                    {
                        if (m_activeCharactherSheetPrefab != null)
                        {
                            UiScreenBhv screenBhv = FindScreenInstance<UiScreenBhv>(m_activeCharactherSheetPrefab);

                            if (screenBhv != null)
                            {
                                return screenBhv.GetWidget<CharacterSheetUiBhv>().IsInputtingText;
                            }
                        }

                        return false;
                    }

                    public void SetCharacterSheetCanvasGroupInteractable(bool interactable)
                    {
                        if (m_activeCharactherSheetPrefab != null)
                        {
                            UiScreenBhv screenBhv = FindScreenInstance<UiScreenBhv>(m_activeCharactherSheetPrefab);

                            if (screenBhv != null)
                            {
                                screenBhv.GetWidget<CharacterSheetUiBhv>().SetCanvasGroupInteractable(interactable);
                            }                            
                        }
                    }

                    // --------------------------------
                    // Debugging

                    private void ShowDebugAudioPlayer()
                    {
                        System.Action<UiScreenBhv> onPopulate = null;
                        ShowOrPopulateScreen<UiScreenBhv>(m_debugAudioPlayerPrefab, ScreenStackBhv.Layer.Undetermined, null, onPopulate);
                    }

                    private void HideDebugAudioPlayer()
                    {
                        UiScreenBhv screenBhv = FindScreenInstance<UiScreenBhv>(m_debugAudioPlayerPrefab);

                        if (screenBhv != null)
                        {
                            screenBhv.TryCloseScreen();
                        }
                    }

                    public void ToggleDebugAudioPlayer()
                    {
                        if (HasScreenInstance<UiScreenBhv>(m_debugAudioPlayerPrefab) == false)
                        {
                            ShowDebugAudioPlayer();
                        }
                        else
                        {
                            HideDebugAudioPlayer();
                        }
                    }
                    
                    // --------------------------------
                    // Minimap

                    public bool IsMinimapActive
                    {
                        get
                        {
                            if (MapMgrBhv.HasInstance(false) == false)
                            {
                                return false;
                            }

                            return MapMgrBhv.Instance.GetMinimapMgr().IsShowing;
                        }
                    }

                    public void CheckMinimapCanvasSorting()
                    {
                        MinimapMgrBhv minimapMgr = MapMgrBhv.Instance.GetMinimapMgr();
                        
                        // Over story, store or hospital screens the minimap is sorted one above
                        // their order of 10, so 11, to stay on top.
                        if(IsStoryScreenActive || IsAnyStoreActive || IsHospitalActive)
                        {
                            int storyScreenSortOrder = 10;
                            minimapMgr.OverrideMinimapCanvasSorting(storyScreenSortOrder + 1);
                        }
                        else
                        {
                            minimapMgr.ResetMinimapCanvasSorting();
                        }
                    }

                    public void ShowMinimap()
                    {
                        MapMgrBhv.Instance.GetMinimapMgr().ShowMinimap();
                    }

                    /// <summary>
                    /// Returns true when there is no map manager, since there is nothing to hide.
                    /// Controller navigation is cancelled before the minimap itself is hidden.
                    /// </summary>
                    public bool MinimapGoBack()
                    {
                        if (MapMgrBhv.HasInstance(false) == false)
                        {
                            return true;
                        }

                        MinimapMgrBhv minimapMgr = MapMgrBhv.Instance.GetMinimapMgr();

                        if (minimapMgr.IsControllerNavigating())
                        {
                            return minimapMgr.CancelControllerNavigation();
                        }
                        else
                        {
                            return minimapMgr.HideMinimap();
                        }
                    }

                    public bool HideMinimap()
                    {
                        if (MapMgrBhv.HasInstance(false) == false)
                        {
                            return true;
                        }

                        return MapMgrBhv.Instance.GetMinimapMgr().HideMinimap();
                    }

                    public void ToggleMinimap()
                    {
                        if (IsMinimapActive == true)
                        {
                            HideMinimap();
                        }
                        else
                        {
                            ShowMinimap();
                        }
                    }

                    // --------------------------------
                    // Items

                    private UiScreenBhv FindPlayerInventoryInstance()
                    {
                        UiScreenBhv screenBhv = FindScreenInstance<UiScreenBhv>(m_playerInventoryPrefab);

                        if (screenBhv == null)
                        {
                            // Attempt to get the inn inventory

                            screenBhv = FindScreenInstance<UiScreenBhv>(m_innPlayerInventoryPrefab);
                        }

                        return screenBhv;
                    }

                    private void ShowPlayerInventoryInternal(
                        GameObject prefab,
                        InventoryItemContainerBhv.SlotInteractivityPredicate interactivityPredicate,
                        bool closeButtonIsInteractable,
                        System.Action onCloseCmd = null,
                        ScreenStackBhv.Layer layer = ScreenStackBhv.Layer.Items)
                    {
                        // The predicate is set on reuse too, so an open inventory adopts the new
                        // slot rules.
                        System.Action<UiScreenBhv> onPopulate = (UiScreenBhv bhv) =>
                        {
                            var widget = bhv.GetWidget<InventoryUiBhv>();
                            widget.ItemContainerBhv.InteractivityPredicate = interactivityPredicate;
                        };
                        var pushParams = new InventoryUiPushParams(interactivityPredicate, closeButtonIsInteractable, onCloseCmd);
                        ShowOrPopulateScreen<UiScreenBhv>(prefab, layer, pushParams, onPopulate);
                    }

                    public bool GetIsPlayerInventoryPresent()
                    {
                        return HasScreenInstance<UiScreenBhv>(m_playerInventoryPrefab) || HasScreenInstance<UiScreenBhv>(m_innPlayerInventoryPrefab);
                    }

                    /// <summary>
                    /// The inventory is blocked during narration panels, the altar, combat, boss
                    /// select, and on the valley ink tile.
                    /// </summary>
                    public bool GetCanShowPlayerInventory()
                    {
                        bool canShowInventory = true;

                        if (MapMgrBhv.HasInstance(false) && MapMgrBhv.Instance.IsDrivingThroughNarrationPanels())
                        {
                            canShowInventory = false;
                        }

                        if (GameModeMgr.CurrentMode == GameModeType.ALTAR_OF_HOPE || GameModeMgr.CurrentMode == GameModeType.COMBAT)
                        {
                            canShowInventory = false;
                        }

                        bool isInValley = AudioConditionUtils.IsDrivingInValley && RoadMaterialUtils.InInkfireTile;
                        if(IsBossSelectActive || isInValley)
                        {
                            canShowInventory = false;
                        }

                        return canShowInventory;
                    }

                    public void TryShowPlayerInventory(
                        InventoryItemContainerBhv.SlotInteractivityPredicate interactivityPredicate,
                        bool closeButtonIsInteractable,
                        System.Action onCloseCmd = null,
                        ScreenStackBhv.Layer layer = ScreenStackBhv.Layer.Items)
                    {
                        if (GetCanShowPlayerInventory())
                        {
                            ShowPlayerInventoryInternal(m_playerInventoryPrefab, interactivityPredicate, closeButtonIsInteractable, onCloseCmd, layer);
                        }
                    }

                    public void TryShowPlayerInventory( bool closeButtonIsInteractable = true)
                    {
                        TryShowPlayerInventory(
                             InventoryItemContainerBhv.DefaultInteractivityPredicate,
                             closeButtonIsInteractable,
                             null,
                             ScreenStackBhv.Layer.Items);
                    }

                    public void ShowInnPlayerInventory()
                    {
                        if (GetCanShowPlayerInventory())
                        {
                            ShowPlayerInventoryInternal(m_innPlayerInventoryPrefab, InventoryItemContainerBhv.DefaultInteractivityPredicate, false, null, ScreenStackBhv.Layer.Items);
                        }
                    }

                    /// <summary>
                    /// During a run outside combat, an overfilled inventory refuses to close even
                    /// when forced, and plays the invalid sound instead.
                    /// </summary>
                    private void HidePlayerInventoryInternal(GameObject prefab, bool forceHide, bool clearPurchaseQty)
                    {
                        if (RunBhv.Instance.IsRunStarted == true)
                        {
                            if (GameModeMgr.CurrentMode != GameModeType.COMBAT)
                            {
                                if (RunBhv.Instance.PlayerInventory.IsOverfilled)
                                {
                                    AudioMgr.Instance.Play(AudioPathsBhv.ClickInvalid, 8);
                                    return;
                                }
                            }
                        }

                        UiScreenBhv screenBhv = FindScreenInstance<UiScreenBhv>(prefab);

                        if (screenBhv != null)
                        {
                            if (clearPurchaseQty)
                            {
                                var widget = screenBhv.GetWidget<InventoryUiBhv>();
                                widget.ClearPurchaseRibbons();
                            }

                            if (forceHide)
                            {
                                screenBhv.ForceCloseScreen();
                            }
                            else
                            {
                                screenBhv.TryCloseScreen();
                            }
                        }
                    }

                    public void HidePlayerInventory(bool forceHide = false, bool clearPurchaseQty = false)
                    {
                        HidePlayerInventoryInternal(m_playerInventoryPrefab, forceHide, clearPurchaseQty);
                    }

                    public void HideInnPlayerInventory()
                    {
                        HidePlayerInventoryInternal(m_innPlayerInventoryPrefab, forceHide: true, clearPurchaseQty: false);
                    }

                    /// <summary>
                    /// Returns true only when it asked to open. It refuses while loot is presenting
                    /// or the mirrored sheet is in tooltip view. The check uses only the driving
                    /// inventory prefab, so an open inn inventory gets a driving one opened too.
                    /// </summary>
                    public bool TogglePlayerInventory()
                    {
                        if (Time.timeScale == 0f) { return false; }

                        if (m_activeLootPrefab != null)
                        {
                            UiScreenBhv screenBhv = FindScreenInstance<UiScreenBhv>(m_activeLootPrefab);

                            if (screenBhv != null)
                            {
                                LootScreenWidgetBhv presentationWidget = screenBhv.GetWidget<LootScreenWidgetBhv>();

                                if (presentationWidget.IsPresenting() == true)
                                {
                                    return false;
                                }
                            }
                        }

                        UiScreenBhv tooltipScreenBhv = FindScreenInstance<UiScreenBhv>(m_mirroredCharacterSheetPrefab);

                        if (tooltipScreenBhv != null)
                        {
                            CharacterSheetUiBhv characterSheetWidget = tooltipScreenBhv.GetWidget<CharacterSheetUiBhv>();

                            if (characterSheetWidget.InTooltipView)
                            {
                                return false;
                            }
                        }

                        if (!HasScreenInstance<UiScreenBhv>(m_playerInventoryPrefab))
                        {
                            InventoryItemContainerBhv.SlotInteractivityPredicate predicate = InventoryItemContainerBhv.DefaultInteractivityPredicate;
                            bool closeButtonIsInteractable = true;
                            TryShowPlayerInventory(predicate, closeButtonIsInteractable, null, ScreenStackBhv.Layer.Items);
                            return true;
                        }
                        else
                        {
                            bool forceHide = false;
                            bool clearPurchaseQty = false;
                            HidePlayerInventory(forceHide, clearPurchaseQty);
                            return false;
                        }
                    }

                    public bool TrySelectFirstPlayerInventoryElement()
                    {
                        UiScreenBhv screenBhv = FindPlayerInventoryInstance();

                        if (screenBhv != null)
                        {
                            var widget = screenBhv.GetWidget<InventoryUiBhv>();
                            widget.SelectFirstItem();
                        }

                        return false;
                    }

                    public bool TrySetPlayerInventoryFilter(ItemType itemType)
                    {
                        UiScreenBhv screenBhv = FindPlayerInventoryInstance();

                        if (screenBhv != null)
                        {
                            InventoryUiBhv inventoryUiBhv = screenBhv.GetWidget<InventoryUiBhv>();
                            InventoryFilterBhv filterBhv = inventoryUiBhv.FindNonDefaultFilterWithSubType(itemType);

                            if (filterBhv != null)
                            {
                                // The filter is applied after the screen's start, so a screen that
                                // has just opened does not overwrite it.
                                screenBhv.AddPostStartCallback(() =>
                                {
                                    inventoryUiBhv.ApplyFilter(filterBhv, false);
                                });
                                return true;
                            }
                        }

                        return false;
                    }

                    public void TryRefreshPlayerInventory()
                    {
                        UiScreenBhv screenBhv = FindPlayerInventoryInstance();

                        if (screenBhv != null)
                        {
                            var widget = screenBhv.GetWidget<InventoryUiBhv>();
                            widget.ItemContainerBhv.SetAllItemsDirty();
                        }
                    }

                    public bool IsInventoryActive
                    {
                        get
                        {
                            UiScreenBhv screenBhv = FindPlayerInventoryInstance();

                            return screenBhv != null &&
                                (screenBhv.ScreenState == UiScreenState.Opening || screenBhv.ScreenState == UiScreenState.Open);
                        }
                    }

                    public ItemType[] GetPlayerInventoryFilterTypes()
                    {
                        UiScreenBhv screenBhv = FindPlayerInventoryInstance();

                        if (screenBhv == null)
                        {
                            return Array.Empty<ItemType>();
                        }

                        InventoryFilterBhv filter = screenBhv.GetWidget<InventoryUiBhv>().CurrentFilter;
                        if (filter == null)
                        {
                            return Array.Empty<ItemType>();
                        }
                        return filter.ItemTypes;
                    }

                    public UiScreenBhv GetActiveInventoryInstance()
                    {
                        UiScreenBhv screenBhv = FindPlayerInventoryInstance();

                        if (screenBhv != null && screenBhv.ScreenState != UiScreenState.Closing)
                        {
                            return screenBhv;
                        }

                        return null;
                    }

                    // --------------------------------
                    // Stage Coach

                    public bool ToggleStageCoachSheet(StageCoachScreenPushParams parameters = null)
                    {
                        if (Time.timeScale == 0f || CommonUiBhv.Instance.IsConfirmationDialogActive)
                        {
                            return false;
                        }

                        StageCoachConfigUiBhv stageCoachUiBhv = FindStageCoachSheetInstance();
                        if (stageCoachUiBhv == null || stageCoachUiBhv.ScreenState == UiScreenState.Closing)
                        {
                            bool isInValley = AudioConditionUtils.IsDrivingInValley && RoadMaterialUtils.InInkfireTile;
                            if(IsBossSelectActive || isInValley)
                            {
                                return false;
                            }

                            // Hide token glossary if open
                            if (
                                (InputSystemBhv.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.CONTROLLER)
                                && (IsTokenReferenceViewActive == true)
                            )
                            {
                                HideTokenGlossary();
                            }

                            // Outside driving the inn version goes on the Inn layer; while
                            // driving, the driving version goes on Modal.
                            var prefab = m_stageCoachPrefab;
                            var showLayer = ScreenStackBhv.Layer.Inn;
                            if (GameModeMgr.CurrentMode == GameModeType.DRIVING)
                            {
                                
                                if(MapMgrBhv.HasInstance(false) && MapMgrBhv.Instance.IsDrivingThroughNarrationPanels())
                                {
                                    return false;
                                }

                                prefab = m_stageCoachDrivingPrefab;
                                showLayer = ScreenStackBhv.Layer.Modal;
                            }

                            ShowScreen<StageCoachConfigUiBhv>(prefab, showLayer, parameters);
                            return true;
                        }
                        else
                        {
                            stageCoachUiBhv.TryCloseScreen();
                            return false;
                        }
                    }

                    public void HideStageCoachSheet()
                    {
                        StageCoachConfigUiBhv stageCoach = FindStageCoachSheetInstance();

                        if (stageCoach != null)
                        {
                            stageCoach.TryCloseScreen();
                        }
                    }

                    public void RefreshStageCoachSheet()
                    {
                        StageCoachConfigUiBhv stageCoach = FindStageCoachSheetInstance();

                        if (stageCoach != null)
                        {
                            stageCoach.Refresh();
                        }
                    }

                    private bool IsStageCoachChangingName()
                    {
                        StageCoachConfigUiBhv stageCoach = FindStageCoachSheetInstance();

                        return stageCoach != null && stageCoach.IsInputtingText;
                    }

                    public bool IsStageCoachSheetActive
                    {
                        get
                        {
                            StageCoachConfigUiBhv screenBhv = FindStageCoachSheetInstance();

                            return screenBhv != null && (screenBhv.ScreenState == UiScreenState.Opening || screenBhv.ScreenState == UiScreenState.Open);
                        }
                    }

                    public bool IsStageCoachActiveAndEditable()
                    {
                        StageCoachConfigUiBhv screenBhv = FindStageCoachSheetInstance();

                        return screenBhv != null && screenBhv.IsEditable;
                    }

                    /// <summary>
                    /// Checks the inn prefab first, then the driving prefab.
                    /// </summary>
                    public StageCoachConfigUiBhv FindStageCoachSheetInstance()
                    {
                        StageCoachConfigUiBhv stageCoachUiBhv = FindScreenInstance<StageCoachConfigUiBhv>(m_stageCoachPrefab);

                        if (stageCoachUiBhv == null)
                        {
                            stageCoachUiBhv = FindScreenInstance<StageCoachConfigUiBhv>(m_stageCoachDrivingPrefab);
                        }
                        return stageCoachUiBhv;
                    }

                    public void SetStageCoachCanvasGroupInteractable(bool interactable)
                    {
                        StageCoachConfigUiBhv screenBhv = FindScreenInstance<StageCoachConfigUiBhv>(m_stageCoachPrefab);
                        if (screenBhv == null)
                        {
                            screenBhv = FindScreenInstance<StageCoachConfigUiBhv>(m_stageCoachDrivingPrefab);
                        }

                        if(screenBhv != null)
                        {
                            screenBhv.SetCanvasGroupInteractable(interactable);
                        }
                    }

                    // --------------------------------
                    // Loot

                        public void ShowLoot(
                        LootReason lootReason,
                        string lootReasonId,
                        IReadOnlyItemInstance[] items,
                        int heroPoints,
                        int torchGain,
                        int armorGain,
                        int wheelGain,
                        bool heroDied,
                        List<string> skillsUnlocked,
                        CombatSource combatSource,
                        UnityAction onFinished,
                        string lootQuestStepId)
                    {
                        UiScreenBhv existingLootScreenBhv = FindScreenInstance<UiScreenBhv>(m_activeLootPrefab);
                        if (existingLootScreenBhv != null)
                        {
                            var itemWidget = existingLootScreenBhv.GetWidget<LootInventoryWidgetBhv>();
                            if (itemWidget == null)
                            {
                                RedDebug.LogWarning(
                                    tag: TextBasedEditorPrefsBaseType.UI_TAG,
                                    message: "Missing LootInventoryWidgetBhv, can't add to existing items.",
                                    context: this.gameObject);
                                return;
                            }
                            itemWidget.AddToExisting(items);

                            var presentationWidget = existingLootScreenBhv.GetWidget<LootScreenWidgetBhv>();
                            if (presentationWidget == null)
                            {
                                RedDebug.LogWarning(
                                    tag: TextBasedEditorPrefsBaseType.UI_TAG,
                                    message: "Missing LootScreenWidgetBhv, can't add to existing items.",
                                    context: this.gameObject);
                                return;
                            }
                            presentationWidget.AddPoints(heroPoints);
                            presentationWidget.AddTorchGain(torchGain);
                            presentationWidget.AddArmorAndWheelPoints(armorGain, wheelGain);
                            presentationWidget.AddSkills(skillsUnlocked);
                        }
                        else
                        {
                            // Starts from the plain loot prefab. A matching quest replaces it with
                            // the quest's own prefab.
                            m_activeLootPrefab = m_lootPrefab;

                            // Quest vs normal loot screen
                            QuestDefinition questDefinition = null;
                            string loot_questStepDisplayId = null;
                            string loot_questStepId = null;

                            // Force a loot quest step given a quest step id
                            if (questDefinition == null)
                            {
                                // A quest whose step matches lootQuestStepId is used first.
                                // Otherwise the looted items' definitions are matched against
                                // quest step types, and the first match wins.
                                IReadOnlyList<QuestDefinition> questsWithQuestStep = CampaignBhv.Instance.QuestManager.GetQuestsWithCompletedQuestStepId(lootQuestStepId);
                                if (questsWithQuestStep != null)
                                {
                                    questDefinition = ListUtils.First(questsWithQuestStep);
                                    QuestStepDefinition questStepDefinition = SingletonMonoBehaviour<Library<string, QuestStepDefinition>>.Instance.GetLibraryElement(lootQuestStepId);
                                    if (questStepDefinition != null)
                                    {
                                        loot_questStepId = questStepDefinition.m_Id;
                                        loot_questStepDisplayId = questStepDefinition.DisplayId;
                                    }
                                }
                            }

                            // Force a loot quest by looting an item in the quest
                            if (questDefinition == null)
                            {
                                foreach (ItemInstance item in items)
                                {
                                    IReadOnlyList<QuestDefinition> questsWithQuestStepType = CampaignBhv.Instance.QuestManager.GetQuestsWithQuestStepTypeString(item.GetItemDefinition().m_id);

                                    if (questsWithQuestStepType != null)
                                    {
                                        questDefinition = ListUtils.First(questsWithQuestStepType);
                                        break;
                                    }
                                }
                            }

                            // If a loot quest exist
                            if (questDefinition != null)
                            {
                                string questId = questDefinition.m_Id;
                                ResourceQuest resourceDatabase = Singleton<ResourceDatabaseQuest>.Instance.GetResource(questId, true, null);

                                // Present the verbose loot quest screen if the description spans several lines
                                string questDescLabel;
                                if (loot_questStepDisplayId != null)
                                {
                                    // With a step, the quest's dialog for that step also opens as
                                    // a continue-only dialog.
                                    questDescLabel = Singleton<Localization>.Instance.TryGetString("loot_quest_" + questId + "_" + loot_questStepDisplayId + "_desc_label", false);

                                    if (resourceDatabase.m_dialogBySteps != null)
                                    {
                                        foreach (DialogByStep item in resourceDatabase.m_dialogBySteps)
                                        {
                                            if (item.m_stepId == loot_questStepId)
                                            {
                                                ShowConfirmationDialog(
                                                     dialogType: ConfirmationDialogType.HotkeyCloseable,
                                                     title: Singleton<Localization>.Instance.GetString(item.m_dialogTitle),
                                                    desc: Singleton<Localization>.Instance.GetString(item.m_dialogDescription),
                                                    confirmBtnAction:FunctionUtils.DoNothing,    
                                                    confirmBtnLabel: Singleton<Localization>.Instance.GetString("continue_label"),
                                                    declineBtnAction: null,
                                                    declineBtnLabel: null);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    questDescLabel = Singleton<Localization>.Instance.TryGetString("loot_quest_" + questId + "_" + lootReason.GetName() + "_desc_label", false);
                                }

                                bool isVerbose = false;
                                if (string.IsNullOrEmpty(questDescLabel) == false)
                                {
                                    // A description with a line break uses the verbose quest
                                    // prefab, for example one with two lines.
                                    isVerbose = questDescLabel.Contains("\n");
                                }

                                if (isVerbose)
                                {
                                    m_activeLootPrefab = resourceDatabase.m_lootQuestVerbosePrefab;
                                }
                                else
                                {
                                    m_activeLootPrefab = resourceDatabase.m_lootQuestPrefab;
                                }
                            }

                            LootUiPushParams pushParams = new LootUiPushParams(
                                lootReason,
                                lootReasonId,
                                items,
                                heroPoints,
                                torchGain,
                                armorGain,
                                wheelGain,
                                heroDied,
                                skillsUnlocked,
                                combatSource,
                                onFinished,
                                lootQuestStepId);
                            ShowScreen<UiScreenBhv>(m_activeLootPrefab, ScreenStackBhv.Layer.Loot, pushParams);
                        }
                    }

                    public void HideLoot()
                    {
                        UiScreenBhv screenBhv = FindScreenInstance<UiScreenBhv>(m_activeLootPrefab);

                        if (screenBhv != null)
                        {
                            screenBhv.TryCloseScreen();
                        }

                        // Cleared even if no screen was found, so IsLootClosed reports true
                        // afterwards.
                        m_activeLootPrefab = null;
                    }

                    public bool IsLootActive
                    {
                        get
                        {
                            if (m_activeLootPrefab != null)
                            {
                                UiScreenBhv screenBhv = FindScreenInstance<UiScreenBhv>(m_activeLootPrefab);

                                if (screenBhv != null)
                                {
                                    return screenBhv.ScreenState == UiScreenState.Opening || screenBhv.ScreenState == UiScreenState.Open;
                                }
                            }
                            
                            return false;
                        }
                    }
                    
                    /// <summary>
                    /// Unlike IsLootActive, a loot screen that is closing counts as still open.
                    /// </summary>
                    public bool IsLootClosed
                    {
                        get
                        {
                            if (m_activeLootPrefab == null)
                            {
                                return true;
                            }

                            UiScreenBhv screenBhv = FindScreenInstance<UiScreenBhv>(m_activeLootPrefab);
                            if (screenBhv == null)
                            {
                                return true;
                            }

                            return false;
                        }
                    }

                    // --------------------------------
                    // Store

                    public void ShowDrivingStore(IReadOnlyItemInstance[] itemsForSale, bool isValleyStore)
                    {
                        // A second call while the store is open is ignored, and its item list is
                        // not used.
                        UiScreenBhv existingStoreScreenBhv = FindScreenInstance<UiScreenBhv>(m_drivingStorePrefab);

                        if (existingStoreScreenBhv == null)
                        {
                            var pushParams = new StoreUiPushParams(itemsForSale, isValleyStore);
                            ShowScreen<UiScreenBhv>(m_drivingStorePrefab, ScreenStackBhv.Layer.Items, pushParams);
                        }
                    }

                    public UiScreenBhv GetActiveStoreInstance()
                    {
                        return FindScreenInstance<UiScreenBhv>(m_drivingStorePrefab);
                    }

                    public void HideDrivingStore()
                    {
                        UiScreenBhv screenBhv = FindScreenInstance<UiScreenBhv>(m_drivingStorePrefab);

                        if (screenBhv != null)
                        {
                            // Purchase ribbons on the inventory are cleared so stale prices do not
                            // outlive the store.
                            UiScreenBhv inventoryScreenBhv = FindScreenInstance<UiScreenBhv>(m_playerInventoryPrefab);

                            if (inventoryScreenBhv != null)
                            {
                                var widget = inventoryScreenBhv.GetWidget<InventoryUiBhv>();
                                widget.ClearPurchaseRibbons();
                            }

                            screenBhv.TryCloseScreen();
                        }
                    }

                    // --------------------------------
                    // Hospital

                    public void ShowHospital(List<string> lootTables)
                    {
                        UiScreenBhv existingHospitalScreenBhv = FindScreenInstance<UiScreenBhv>(m_hospitalPrefab);

                        if (existingHospitalScreenBhv == null)
                        {
                            // The hospital opens the inventory with its close button disabled,
                            // then its own screen.
                            TryShowPlayerInventory(false);
                           
                            var pushParams = new HospitalUiPushParams(lootTables);
                            ShowScreen<UiScreenBhv>(m_hospitalPrefab, ScreenStackBhv.Layer.Items, pushParams);
                        }
                    }

                    public bool IsHospitalActive
                    {
                        get
                        {
                            UiScreenBhv screenBhv = FindScreenInstance<UiScreenBhv>(m_hospitalPrefab);

                            return screenBhv != null && (screenBhv.ScreenState == UiScreenState.Opening || screenBhv.ScreenState == UiScreenState.Open);
                        }
                    }

                    public UiScreenBhv GetActiveHospitalInstance()
                    {
                        return FindScreenInstance<UiScreenBhv>(m_hospitalPrefab);
                    }

                    public bool IsDrivingStoreActive
                    {
                        get
                        {
                            UiScreenBhv screenBhv = FindScreenInstance<UiScreenBhv>(m_drivingStorePrefab);
                            if (screenBhv == null)
                            {
                                return false;
                            }

                            return screenBhv.ScreenState == UiScreenState.Opening || screenBhv.ScreenState == UiScreenState.Open;
                        }
                    }

                    public bool IsInnStoreActive
                    {
                        get
                        {
                            UiScreenBhv screenBhv = FindScreenInstance<UiScreenBhv>(m_innStorePrefab);
                            if (screenBhv == null)
                            {
                                return false;
                            }

                            return screenBhv.ScreenState == UiScreenState.Opening || screenBhv.ScreenState == UiScreenState.Open;
                        }
                    }

                    public bool IsHospitalStoreActive
                    {
                        get
                        {
                            UiScreenBhv screenBhv = FindScreenInstance<UiScreenBhv>(m_hospitalPrefab);
                            if (screenBhv == null)
                            {
                                return false;
                            }

                            // True only while the hospital is opening or open and its store
                            // subview shows.
                            if(IsHospitalActive == false)
                            {
                                return false;
                            }

                            return screenBhv.GetWidget<HospitalScreenBhv>().IsStoreScreenVisible;
                        }
                    }

                    public bool IsAnyStoreActive => IsDrivingStoreActive || IsInnStoreActive || IsHospitalStoreActive;
                    
                    // --------------------------------
                    // Options

                    public void ShowOptionsMenu(bool isPrimaryPauseMenu)
                    {
                        var pushParams = new OptionsMenuPushParams(isPrimaryPauseMenu);
                        ShowOrPopulateScreen<OptionsMenuUiBhv>(m_optionsMenuPrefab, ScreenStackBhv.Layer.Pause, pushParams, null);
                    }

                    public void HideOptionsMenu()
                    {
                        OptionsMenuUiBhv optionsMenu = FindScreenInstance<OptionsMenuUiBhv>(m_optionsMenuPrefab);

                        if (optionsMenu != null)
                        {
                            optionsMenu.TryCloseScreen();
                        }
                    }

                    public void ToggleOptionsMenu(bool isPrimaryPauseMenu)
                    {
                        if (HasScreenInstance<OptionsMenuUiBhv>(m_optionsMenuPrefab) == false)
                        {
                            ShowOptionsMenu(isPrimaryPauseMenu);
                        }
                        else
                        {
                            HideOptionsMenu();
                        }
                    }

                    // --------------------------------
                    // User Reporting

                    public void ShowUserReportScreen(UserReportingUiBhv.UserReportingUiPushParams pushParams, ScreenStackBhv.Layer layer = ScreenStackBhv.Layer.Modal)
                    {
                        ShowOrPopulateScreen<UserReportingUiBhv>(m_userReportingPrefab, layer, pushParams, null);
                    }

                    public void HideUserReportScreen()
                    {
                        UserReportingUiBhv userReportScreen = FindScreenInstance<UserReportingUiBhv>(m_userReportingPrefab);

                        if (userReportScreen != null)
                        {
                            userReportScreen.TryCloseScreen();
                        }
                    }

                    public void ToggleUserReportScreen()
                    {
                        if (HasScreenInstance<UserReportingUiBhv>(m_userReportingPrefab) == false)
                        {
                            UserReportingUiBhv.UserReportingUiPushParams userReportingParams = new UserReportingUiBhv.UserReportingUiPushParams(pauseGame: false);

                            ShowUserReportScreen(userReportingParams);
                        }
                        else
                        {
                            HideUserReportScreen();
                        }
                    }

                    // --------------------------------
                    // Pause Menu

                    public void ShowPauseMenu(UiScreenPushParams pushParams = null)
                    {
                        //If something somewhere about showing the pause menu (ie Driving additive scene loading indicator) then refrain all until the pop blocker says it is ok
                        IReadOnlyCollection<MonoBehaviour> blockers;
                        // Any blocker, such as a scene loading indicator, stops the menu from
                        // opening at all; the request is not queued.
                        if (false == QueryIsPauseMenuBlocked.Trigger(out blockers))
                        {
                            ShowOrPopulateScreen<UiScreenBhv>(m_pauseMenuPrefab, ScreenStackBhv.Layer.Pause, pushParams, null);
                        }
                    }

                    public void HidePauseMenu()
                    {
                        UiScreenBhv pauseMenu = FindScreenInstance<UiScreenBhv>(m_pauseMenuPrefab);

                        if (pauseMenu != null)
                        {
                            pauseMenu.TryCloseScreen();
                        }
                    }

                    public void RefreshPauseMenuNotificationsIfActive()
                    {
                        UiScreenBhv pauseMenu = FindScreenInstance<UiScreenBhv>(m_pauseMenuPrefab);

                        if (pauseMenu != null)
                        {
                            PauseMenuUiControllerBhv pauseWidget = pauseMenu.GetWidget<PauseMenuUiControllerBhv>();

                            if (pauseWidget != null)
                            {
                                pauseWidget.CheckNotificationIcons();
                            }
                        }
                    }

                    public bool IsPauseMenuActive()
                    {
                        return FindScreenInstance<UiScreenBhv>(m_pauseMenuPrefab) != null;
                    }

                    public bool IsOptionsMenuActive()
                    {
                        return FindScreenInstance<OptionsMenuUiBhv>(m_optionsMenuPrefab) != null;
                    }

                    public bool IsPauseOrOptionsMenuActive()
                    {
                        OptionsMenuUiBhv optionsMenu = FindScreenInstance<OptionsMenuUiBhv>(m_optionsMenuPrefab);
                        UiScreenBhv pauseMenu = FindScreenInstance<UiScreenBhv>(m_pauseMenuPrefab);

                        return optionsMenu != null || pauseMenu != null;
                    }

                    public void SetPauseMenuCanvasGroupInteractable(bool interactable)
                    {
                        UiScreenBhv screenBhv = FindScreenInstance<UiScreenBhv>(m_pauseMenuPrefab);

                        if (screenBhv != null)
                        {
                            screenBhv.GetWidget<PauseMenuUiControllerBhv>().SetCanvasGroupInteractable(interactable);
                        }
                    }

                    public void TogglePauseMenu(UiScreenPushParams pushParams = null)
                    {
                        if (HasScreenInstance<UiScreenBhv>(m_pauseMenuPrefab) == false)
                        {
                            ShowPauseMenu(pushParams);
                        }
                        else
                        {
                            HidePauseMenu();
                        }
                    }
                    
                    /// <summary>
                    /// Waits one frame before selecting, so the object being selected exists and is
                    /// enabled in the event system.
                    /// </summary>
                    public static IEnumerator WaitThenSelect(GameObject select)
                    {
                        yield return 0;
                        EventSystem.current.SetSelectedGameObject(select);
                    }

                    // --------------------------------
                    // Enter Node

                    public bool IsEnterNodeScreenActive
                    {
                        get
                        {
                            return HasScreenInstance<UiScreenBhv>(m_enterNodeScreenPrefab);
                        }
                    }

                    public void ShowEnterNodeScreen(System.Action cmd, string buttonString, bool hasCandle)
                    {
                        var pushParams = new EnterNodeScreenPushParams(cmd, buttonString, hasCandle);
                        ShowOrPopulateScreen<UiScreenBhv>(m_enterNodeScreenPrefab, ScreenStackBhv.Layer.Story, pushParams, null);
                    }

                    // --------------------------------
                    // Dialogs

                    private GameObject GetConfirmationDialogPrefab(ConfirmationDialogType dialogType)
                    {
                        switch (dialogType)
                        {
                            case ConfirmationDialogType.Default:
                                return m_confirmationPrefab;
                            case ConfirmationDialogType.DiscardItem:
                                return m_discardItemConfirmationPrefab;
                            case ConfirmationDialogType.InnEmbark:
                                return m_innEmbarkConfirmationPrefab;
                            case ConfirmationDialogType.AbandonRun:
                                return m_abandonRunConfirmationPrefab;
                            case ConfirmationDialogType.AbandonRunMainMenu:
                                return m_abandonRunMainMenuConfirmationPrefab;
                            case ConfirmationDialogType.AbandonRunExitGame:
                                return m_abandonRunExitGameConfirmationPrefab;
                            case ConfirmationDialogType.MainMenuExitGame:
                                return m_mainMenuExitGameConfirmationPrefab;
                            case ConfirmationDialogType.StagecoachUnequippable:
                                return m_stagecoachUnequippableItemConfirmationPrefab;
                            case ConfirmationDialogType.HotkeyCloseable:
                                return m_hotkeyCloseableConfirmationPrefab;
                            default:
                                Debug.LogError(message: string.Format(format: "Unrecognized {0} \"{1}\".", arg0: nameof(ConfirmationDialogType), arg1: dialogType), context: this.gameObject);
                                return null;
                        }
                    }

                    public void ShowConfirmationDialog(
                        ConfirmationDialogType dialogType,
                        string title,
                        string desc,
                        Action confirmBtnAction,
                        string confirmBtnLabel,
                        Action declineBtnAction = null,
                        string declineBtnLabel = null,
                        ScreenStackBhv.Layer layer = ScreenStackBhv.Layer.Modal,
                        bool showCloseBtn = false)
                    {
                        GameObject prefab = GetConfirmationDialogPrefab(dialogType);

                        if (prefab == null)
                        {
                            Debug.LogError(string.Format("Couldn't find confirmation dialog prefab for type \"{0}\".", dialogType), this.gameObject);
                            return;
                        }

                        // Reuses an open dialog of the same type, and Init then replaces its text
                        // and callbacks.
                        ShowOrPopulateScreen<UiScreenBhv>(prefab, layer, null, null);
                        UiScreenBhv screenBhv = FindScreenInstance<UiScreenBhv>(prefab);
                        ConfirmationDialogBhv confirmationDialogBhv = screenBhv.GetWidget<ConfirmationDialogBhv>();
                        confirmationDialogBhv.Init(dialogType, title, desc, confirmBtnAction, confirmBtnLabel, declineBtnAction, declineBtnLabel, showCloseBtn);
                    }

                    public void SetConfirmationDialogTitleFontSize(ConfirmationDialogType dialogType, int size)
                    {
                        GameObject prefab = GetConfirmationDialogPrefab(dialogType);

                        if (prefab == null)
                        {
                            Debug.LogError(string.Format("Couldn't find confirmation dialog prefab for type \"{0}\".", dialogType), this.gameObject);
                            return;
                        }

                        // Assumes the dialog of this type is already open.
                        UiScreenBhv screenBhv = FindScreenInstance<UiScreenBhv>(prefab);

                        var dialogBhv = screenBhv.GetWidget<ConfirmationDialogBhv>();
                        dialogBhv.SetTitleFontSize(size);
                    }
                    
                    public void UpdateConfirmationDialogDesc(ConfirmationDialogType dialogType, string newDesc)
                    {
                        GameObject prefab = GetConfirmationDialogPrefab(dialogType);

                        if (prefab == null)
                        {
                            Debug.LogError(string.Format("Couldn't find confirmation dialog prefab for type \"{0}\".", dialogType), this.gameObject);
                            return;
                        }

                        UiScreenBhv screenBhv = FindScreenInstance<UiScreenBhv>(prefab);
                        var dialog = screenBhv.GetWidget<ConfirmationDialogBhv>();
                        dialog.UpdateDesc(newDesc);
                    }

                    public void ForceConfirmationDialogClose(ConfirmationDialogType dialogType)
                    {
                        GameObject prefab = GetConfirmationDialogPrefab(dialogType);

                        if (prefab == null)
                        {
                            Debug.LogError(string.Format("Couldn't find confirmation dialog prefab for type \"{0}\".", dialogType), this.gameObject);
                            return;
                        }

                        UiScreenBhv screenBhv = FindScreenInstance<UiScreenBhv>(prefab);

                        var dialog = screenBhv.GetWidget<ConfirmationDialogBhv>();
                        dialog.ForceClose();
                    }

                    // --------------------------------
                    // Story

                    public void ShowStory(StoryScreenUiPushParams pushParams)
                    {
                        ShowOrPopulateScreen<UiScreenBhv>(m_storyPrefab, ScreenStackBhv.Layer.Story, pushParams, null);
                    }

                    public void HideStory()
                    {
                        UiScreenBhv screenBhv = FindScreenInstance<UiScreenBhv>(m_storyPrefab);

                        if (screenBhv != null)
                        {
                            screenBhv.ForceCloseScreen();
                        }
                    }

                    public UiScreenBhv GetActiveStoryScreen()
                    {
                        return FindScreenInstance<UiScreenBhv>(m_storyPrefab);
                    }

                    public bool IsStoryScreenOpening
                    {
                        get
                        {
                            UiScreenBhv screenBhv = GetActiveStoryScreen();

                            return screenBhv != null && screenBhv.ScreenState == UiScreenState.Opening;
                        }
                    }

                    public bool IsStoryScreenActive
                    {
                        get
                        {
                            UiScreenBhv screenBhv = GetActiveStoryScreen();

                            return screenBhv != null && (screenBhv.ScreenState == UiScreenState.Opening || screenBhv.ScreenState == UiScreenState.Open);
                        }
                    }

                    /// <summary>
                    /// The language warning also counts as a dialog, so it blocks the stage coach
                    /// toggle too.
                    /// </summary>
                    public bool IsConfirmationDialogActive
                    {
                        get
                        {
                            return HasScreenInstance<UiScreenBhv>(m_confirmationPrefab) ||
                                HasScreenInstance<UiScreenBhv>(m_discardItemConfirmationPrefab) ||
                                HasScreenInstance<UiScreenBhv>(m_innEmbarkConfirmationPrefab) ||
                                HasScreenInstance<UiScreenBhv>(m_abandonRunConfirmationPrefab) ||
                                HasScreenInstance<UiScreenBhv>(m_abandonRunMainMenuConfirmationPrefab) ||
                                HasScreenInstance<UiScreenBhv>(m_abandonRunExitGameConfirmationPrefab) ||
                                HasScreenInstance<UiScreenBhv>(m_hotkeyCloseableConfirmationPrefab) ||
                                HasScreenInstance<UiScreenBhv>(m_mainMenuExitGameConfirmationPrefab) ||
                                HasScreenInstance<UiScreenBhv>(m_stagecoachUnequippableItemConfirmationPrefab) ||
                                HasScreenInstance<UiScreenBhv>(m_languageWarningPrefab);
                        }
                    }

                    public bool IsPauseOverlayActive
                    {
                        get
                        {
                            return HasScreenInstance<UiScreenBhv>(m_tokenGlossaryPrefab) ||
                                HasScreenInstance<UiScreenBhv>(m_optionsMenuPrefab) ||
                                HasScreenInstance<UiScreenBhv>(m_patchNotesPrefab) ||
                                HasScreenInstance<UiScreenBhv>(m_profileSummaryPrefab.Asset as GameObject) ||
                                HasScreenInstance<UiScreenBhv>(m_tutorialArchivePrefab);
                        }
                    }

                    /// <summary>
                    /// On controller, open sheets, the inventory, the glossary and hero ribbon
                    /// states block driving input. The driving stage coach blocks it on every
                    /// device.
                    /// </summary>
                    public bool IsDrivingInputBlockerActive
                    {
                        get
                        {
                            InputSystemBhv.InputDevice curInputDevice = InputSystemBhv.Instance.ActiveInputDevice;
                            bool blocker = false;

                            // Check for controllers
                            if (curInputDevice == InputSystemBhv.InputDevice.CONTROLLER)
                            {
                                blocker = HasScreenInstance<UiScreenBhv>(m_characterSheetPrefab)
                                    || HasScreenInstance<UiScreenBhv>(m_mirroredCharacterSheetPrefab)
                                    || HasScreenInstance<UiScreenBhv>(m_playerInventoryPrefab);

                                if (m_tokenGlossaryPrefab != null)
                                {
                                    blocker |= HasScreenInstance<UiScreenBhv>(m_tokenGlossaryPrefab);
                                }

                                if(DrivingUiBhv.HasInstance(false))
                                {
                                    blocker |= GameUIBhv.Instance.IsBiomePanelActive;
                                    blocker |= GameUIBhv.Instance.IsBiomePanelPlaying;
                                    blocker |= GameUIBhv.Instance.IsHeroRibbonReordering;
                                    blocker |= GameUIBhv.Instance.IsHeroRibbonSelected;
                                }
                            }

                            blocker |= HasScreenInstance<UiScreenBhv>(m_stageCoachDrivingPrefab);

                            return blocker;
                        }
                    }

                    public bool IsDrivingStopIfInputBlockerActive
                    {
                        get
                        {
                            return IsStageCoachSheetActive;
                        }
                    }

                    public bool IsTokenReferenceViewActive
                    {
                        get
                        {
                            return FindScreenInstance<UiScreenBhv>(m_tokenGlossaryPrefab) != null;
                        }
                    }

                    public void ToggleTokenGlossary(
                        ScreenStackBhv.Layer layer = ScreenStackBhv.Layer.Modal)
                    {
                        if (FindScreenInstance<UiScreenBhv>(m_tokenGlossaryPrefab) == null)
                        {
                            StartCoroutine(ShowTokenGlossary(layer));
                        }
                        else
                        {
                            HideTokenGlossary();
                        }
                    }

                    /// <summary>
                    /// Loads the prefab each time it is shown. Skipped while typing, during boss
                    /// select and on the valley tile. The second lookup runs after the async load,
                    /// so a double request does not push twice.
                    /// </summary>
                    public IEnumerator ShowTokenGlossary(
                        ScreenStackBhv.Layer layer = ScreenStackBhv.Layer.Modal)
                    {
                        if (IsInputtingText)
                        {
                            yield break;
                        }

                        bool isInValley = AudioConditionUtils.IsDrivingInValley && RoadMaterialUtils.InInkfireTile;
                        if(IsBossSelectActive || isInValley)
                        {
                            yield break;
                        }

                        yield return AddressableUtils.SafeLoad<GameObject>(
                         m_tokenGlossaryRef,
                         (bool success, GameObject result) =>
                         {
                             if (success)
                             {
                                 m_tokenGlossaryPrefab = result;
                             }
                         });

                        if (m_tokenGlossaryPrefab == null)
                        {
                            yield break;
                        }

                        if (FindScreenInstance<UiScreenBhv>(m_tokenGlossaryPrefab) == null)
                        {
                            ShowScreen<UiScreenBhv>(m_tokenGlossaryPrefab, layer);
                        }
                    }

                    public void HideTokenGlossary()
                    {
                        if (m_tokenGlossaryPrefab == null)
                        {
                            return;
                        }

                        UiScreenBhv screenBhv = FindScreenInstance<UiScreenBhv>(m_tokenGlossaryPrefab);

                        if (screenBhv != null)
                        {
                            screenBhv.TryCloseScreen();

                            // The reference is released only after a live instance closes, and
                            // clearing the field makes the next show load it again.
                            AddressableUtils.SafeRelease(m_tokenGlossaryRef);

                            m_tokenGlossaryPrefab = null;
                        }
                    }

                    public void ShowBossSelectScreen()
                    {
                        if (FindScreenInstance<UiScreenBhv>(m_bossSelectPrefab) == null)
                        {
                            ShowScreen<UiScreenBhv>(m_bossSelectPrefab, ScreenStackBhv.Layer.Story);
                        }
                    }

                    public bool IsBossSelectActive
                    {
                        get
                        {
                            UiScreenBhv screenBhv = FindScreenInstance<UiScreenBhv>(m_bossSelectPrefab);

                            return screenBhv != null && (screenBhv.ScreenState == UiScreenState.Opening || screenBhv.ScreenState == UiScreenState.Open);
                        }
                    }

                    public bool IsTutorialArchiveDisplaying
                    {
                        get
                        {
                            return HasScreenInstance<UiScreenBhv>(m_tutorialArchivePrefab);
                        }
                    }

                    // --------------------------------
                    // Tutorials

                    public void ShowTutorialScreen(TutorialType type)
                    {
                        ScreenStackBhv.Layer viewLayer = ScreenStackBhv.Layer.Modal;
                        if (IsPauseOrOptionsMenuActive())
                        {
                            viewLayer = ScreenStackBhv.Layer.PauseModal;
                        }

                        ShowTutorialArchive(viewLayer, type);

                        RedDebug.Log(TextBasedEditorPrefsBaseType.UI_TAG, string.Format("Showing tutorial screen \"{0}\".", type), this.gameObject);
                    }

                    public void ShowTutorialArchive(ScreenStackBhv.Layer layer, TutorialType type = null)
                    {
                        var onPopulate = new Action<UiScreenBhv>((bhv) =>
                        {
                            var widget = bhv.GetWidget<TutorialArchiveWidgetBhv>();
                            widget.ViewTutorialType(type);
                            widget.ResetTutorialScroll();
                        });

                        var pushParams = new TutorialArchivePushParams(type);
                        GameObject usePrefab = m_tutorialArchivePrefab;
                        // Screens no larger than 1280 by 800 use the full-screen archive.
                        if (Screen.width <= (1080 + 200) && Screen.height <= (768 + 32))
                        {
                            usePrefab = m_tutorialArchiveFullScreenPrefab;
                        }

                        ShowOrPopulateScreen<UiScreenBhv>(usePrefab, layer, pushParams, onPopulate);
                    }

                    // --------------------------------
                    // Credits

                    public void OnCreditsClosed()
                    {
                        AddressableUtils.SafeRelease(m_creditsRef);
                    }

                    public void ShowGameResultsScreen()
                    {
                        if (FindScreenInstance<UiScreenBhv>(m_gameResultsPrefab) == null)
                        {
                            ShowScreen<UiScreenBhv>(m_gameResultsPrefab, ScreenStackBhv.Layer.Story);
                        }
                    }

                    public bool IsGameResultsActive
                    {
                        get
                        {
                            UiScreenBhv screenBhv = FindScreenInstance<UiScreenBhv>(m_gameResultsPrefab);

                            return screenBhv != null && (screenBhv.ScreenState == UiScreenState.Opening || screenBhv.ScreenState == UiScreenState.Open);
                        }
                    }

                    /// <summary>
                    /// A failed load leaves the prefab null, and nothing opens. OnCreditsClosed
                    /// releases the reference.
                    /// </summary>
                    public IEnumerator ShowCredits()
                    {
                        GameObject prefab = null;
                        yield return AddressableUtils.SafeLoad<GameObject>(
                            m_creditsRef,
                            (bool success, GameObject result) =>
                            {
                                if(success)
                                {
                                    prefab = result;
                                }
                            });
                        ShowOrPopulateScreen<UiScreenBhv>(prefab, ScreenStackBhv.Layer.Pause, null, null);
                    }

                    // --------------------------------
                    // Dungeons

                    public void ShowDungeonConfirmationDialog(System.Action confirmCmd, System.Action declineCmd, int nextBattleIndex, IReadOnlyList<LootPreRoll> nextLootPreRolls)
                    {
                        ShowOrPopulateScreen<UiScreenBhv>(m_dungeonConfirmationPrefab, ScreenStackBhv.Layer.Modal, null, null);
                        UiScreenBhv screenBhv = FindScreenInstance<UiScreenBhv>(m_dungeonConfirmationPrefab);
                        DungeonConfirmationDialogBhv dungeonConfirmationDialogBhv = screenBhv.GetWidget<DungeonConfirmationDialogBhv>();
                        dungeonConfirmationDialogBhv.Show(confirmCmd, declineCmd, nextBattleIndex, nextLootPreRolls);
                    }

                    public bool IsDungeonConfirmationDialogActive()
                    {
                        UiScreenBhv screenBhv = FindScreenInstance<UiScreenBhv>(m_dungeonConfirmationPrefab);
                        return screenBhv != null;
                    }

                    // --------------------------------
                    // Patch Notes

                    public void ShowPatchNotes()
                    {
                        if (FindScreenInstance<UiScreenBhv>(m_patchNotesPrefab) == null)
                        {
                            ScreenStackBhv.Layer layer = ScreenStackBhv.Layer.Modal;

                            if (IsPauseOrOptionsMenuActive())
                            {
                                layer = ScreenStackBhv.Layer.PauseModal;
                            }

                            ShowScreen<UiScreenBhv>(m_patchNotesPrefab, layer);
                        }
                    }
                    
                    // --------------------------------
                    // Hunter Hire

                    public IEnumerator ShowHunterHireScreen()
                    {
                        GameObject prefab = null;
                        yield return AddressableUtils.SafeLoad<GameObject>(
                            m_hunterHirePrefab,
                            (bool success, GameObject result) =>
                            {
                                if (success)
                                {
                                    prefab = result;
                                }
                            });
                        // A failed load leaves the prefab null; FindScreenInstance then returns
                        // null, and the push runs with a null prefab.
                        if (FindScreenInstance<UiScreenBhv>(prefab) == null)
                        {
                            const ScreenStackBhv.Layer HUNTER_HIRE_PUSH_LAYER = ScreenStackBhv.Layer.Actor;

                            ShowScreen<UiScreenBhv>(prefab, HUNTER_HIRE_PUSH_LAYER);
                        }
                    }

                    // --------------------------------
                    // Profile Summary

                    public IEnumerator ShowProfileSummaryScreen(ScreenStackBhv.Layer screenLayer = ScreenStackBhv.Layer.Modal)
                    {
                        GameObject prefab = null;
                        yield return AddressableUtils.SafeLoad<GameObject>(
                         m_profileSummaryPrefab,
                         (bool success, GameObject result) =>
                         {
                             if (success)
                             {
                                 prefab = result;
                             }
                         });
                        if (FindScreenInstance<UiScreenBhv>(prefab) == null)
                        {
                            ShowScreen<UiScreenBhv>(prefab, screenLayer);
                        }
                    }

                    public void AttemptToCloseDoomResetScreen()
                    {
                        UiScreenBhv screenBhv = FindScreenInstance<UiScreenBhv>(m_doomResetScreenPrefab);
                        if (screenBhv != null)
                        {
                            screenBhv.TryCloseScreen();
                        }
                    }

                    /// <summary>
                    /// Pushes without an existence check, so repeated calls can stack instances.
                    /// </summary>
                    public void ShowDoomResetScreen(ScreenStackBhv.Layer screenLayer = ScreenStackBhv.Layer.Modal)
                    {
                        ShowScreen<UiScreenBhv>(m_doomResetScreenPrefab, screenLayer);
                    }

                    // --------------------------------

                    public void ShowNameInputDialog(
                        string title,
                        string defaultString,
                        int characterLimit,
                        System.Action<string> confirmBtnAction,
                        string confirmBtnLabel,
                        System.Action<string> declineBtnAction = null,
                        string declineBtnLabel = null,
                        ScreenStackBhv.Layer layer = ScreenStackBhv.Layer.Modal)
                    {
                        ShowOrPopulateScreen<UiScreenBhv>(m_stringInputDialogPrefab, layer, null, null);
                        UiScreenBhv screenBhv = FindScreenInstance<UiScreenBhv>(m_stringInputDialogPrefab);
                        NameInputDialogBhv nameInputDialogBhv = screenBhv.GetWidget<NameInputDialogBhv>();
                        nameInputDialogBhv.Init(title, defaultString, characterLimit, confirmBtnAction, confirmBtnLabel, declineBtnAction, declineBtnLabel);
                    }

                    private bool IsChangingTextByDialog()
                    {
                        UiScreenBhv screenBhv = FindScreenInstance<UiScreenBhv>(m_stringInputDialogPrefab);

                        if (screenBhv != null)
                        {
                            var nameInputDialog = screenBhv.GetWidget<NameInputDialogBhv>();

                            if (nameInputDialog != null)
                            {
                                return nameInputDialog.IsInputtingText;
                            }
                        }

                        return false;
                    }

                    // --------------------------------
                    // Inn Hero Replacement

                    public void CloseInnReplacementScreen()
                    {
                        UiScreenBhv screenBhv = FindScreenInstance<UiScreenBhv>(m_innReplacementScreenPrefab);
                        if (screenBhv != null)
                        {
                            screenBhv.TryCloseScreen();
                        }
                    }

                    public void ToggleInnReplacementScreen(ScreenStackBhv.Layer screenLayer = ScreenStackBhv.Layer.Actor)
                    {
                        UiScreenBhv screenBhv = FindScreenInstance<UiScreenBhv>(m_innReplacementScreenPrefab);
                        if (screenBhv == null)
                        {
                            ShowScreen<UiScreenBhv>(m_innReplacementScreenPrefab, screenLayer);
                        }
                        else
                        {
                            screenBhv.TryCloseScreen();
                        }
                    }

                    public bool IsInnHeroReplacementScreenActive()
                    {
                        return FindScreenInstance<UiScreenBhv>(m_innReplacementScreenPrefab) != null;
                    }

                    public UInt32 GetLastSelectedInnReplacementHero()
                    {
                        UiScreenBhv screenBhv = FindScreenInstance<UiScreenBhv>(m_innReplacementScreenPrefab);

                        if (screenBhv != null)
                        {
                            InnReplacementScreenWidgetBhv innReplacementScreenWidgetBhv = screenBhv.GetWidget<InnReplacementScreenWidgetBhv>();
                            return innReplacementScreenWidgetBhv.LastSelectedActorGuid;
                        }

                        // Returns zero when the screen is closed.
                        return 0;
                    }

                    public void AttemptToSelectInnReplacementActor(UInt32 actorGuid)
                    {
                        UiScreenBhv screenBhv = FindScreenInstance<UiScreenBhv>(m_innReplacementScreenPrefab);

                        if (screenBhv != null)
                        {
                            InnReplacementScreenWidgetBhv innReplacementScreenWidgetBhv = screenBhv.GetWidget<InnReplacementScreenWidgetBhv>();
                            innReplacementScreenWidgetBhv.SelectActor(actorGuid);
                        }
                    }

                    // --------------------------------
                    // Skill Loadout

                    public void ToggleSkillLoadoutScreen(UInt32 actorGuid, ScreenStackBhv.Layer screenLayer = ScreenStackBhv.Layer.Actor)
                    {
                        UiScreenBhv screenBhv = FindScreenInstance<UiScreenBhv>(m_skillLoadoutScreenPrefab);
                        if (screenBhv == null)
                        {
                            SkillLoadoutPushParams skillLoadoutPushParams = new SkillLoadoutPushParams(actorGuid);
                            ShowScreen<UiScreenBhv>(m_skillLoadoutScreenPrefab, screenLayer, skillLoadoutPushParams);
                        }
                        else
                        {
                            screenBhv.TryCloseScreen();
                        }
                    }

                    private bool IsSkillLoadoutInputtingText()
                    {
                        UiScreenBhv screenBhv = FindScreenInstance<UiScreenBhv>(m_skillLoadoutScreenPrefab);

                        return screenBhv != null && screenBhv.GetWidget<SkillLoadoutWidgetBhv>().IsInputtingText;
                    }

                    public void CloseSkillLoadoutScreen()
                    {
                        UiScreenBhv screenBhv = FindScreenInstance<UiScreenBhv>(m_skillLoadoutScreenPrefab);
                        if (screenBhv != null)
                        {
                            screenBhv.TryCloseScreen();
                        }
                    }

                    public void SwitchSkillLoadoutActorIfActive(UInt32 actorGuid)
                    {
                        UiScreenBhv screenBhv = FindScreenInstance<UiScreenBhv>(m_skillLoadoutScreenPrefab);
                        if (screenBhv != null)
                        {
                            screenBhv.GetWidget<SkillLoadoutWidgetBhv>().PopulateNewActor(actorGuid);
                        }
                    }

                    public void ShowDebugCombatActorEditor()
                    {
                        if (FindScreenInstance<UiScreenBhv>(m_debugCombatActorEditorPrefab) == null)
                        {
                            ShowScreen<UiScreenBhv>(m_debugCombatActorEditorPrefab, ScreenStackBhv.Layer.Actor);
                        }
                    }

                    private bool IsDebugActorWindowEditing()
                    {
                        UiScreenBhv screenBhv = FindScreenInstance<UiScreenBhv>(m_debugCombatActorEditorPrefab);

                        return screenBhv != null && screenBhv.GetWidget<DebugCombatActorEditorWindowBhv>().IsInputting;
                    }

                    public void ShowDebugTooltipScreen()
                    {
                        ScreenStackBhv.Layer layer = ScreenStackBhv.Layer.Pause;

                        // Debug screens use the Pause layer, or Modal on the main menu when
                        // neither pause nor options is open.
                        if (IsPauseOrOptionsMenuActive() == false && GameModeMgr.CurrentMode == GameModeType.MAIN_MENU)
                        {
                            layer = ScreenStackBhv.Layer.Modal;
                        }

                        if (FindScreenInstance<UiScreenBhv>(m_debugTooltipScreenPrefab) == null)
                        {
                            ShowScreen<UiScreenBhv>(m_debugTooltipScreenPrefab, layer, null);
                        }
                    }

                    public void ShowEditorPrefPartyBuilderScreen()
                    {
                        ScreenStackBhv.Layer layer = ScreenStackBhv.Layer.Pause;

                        if (IsPauseOrOptionsMenuActive() == false && GameModeMgr.CurrentMode == GameModeType.MAIN_MENU)
                        {
                            layer = ScreenStackBhv.Layer.Modal;
                        }

                        if (FindScreenInstance<UiScreenBhv>(m_debugPartyBuilderScreenPrefab) == null)
                        {
                            ShowScreen<UiScreenBhv>(m_debugPartyBuilderScreenPrefab, layer, null);
                        }
                    }
                }
            }
        }
    }
}
