// What the engine loads from the game's prefabs and scenes, which are not here: the GameInstaller prefab's references,
// the system prefabs the installer asks for by address, and the Loading, main_menu and cinematic scenes, each holding only what
// the game's code reads from it (blank placeholders for art and scene objects, data assets in their plainest form).
// Files the game reads from disk ship under Data/StreamingAssets.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Collections.Generic;
using Assets.Code.Achievements;
using Assets.Code.Actor;
using Assets.Code.Campaign;
using Assets.Code.Combat;
using Assets.Code.Combat.Presentation;
using Assets.Code.Combat.Presentation.ScriptableObjects;
using Assets.Code.Animation.Tweens;
using Assets.Systems.Installers;
using Assets.Code.UI.HeroSelect;
using Cinemachine;
using Assets.Code.Audio;
using Assets.Code.Audio.Music;
using FMODUnity;
using Assets.Code.Bark;
using Assets.Code.Data;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Tooltips;
using Assets.Code.UI.Widgets;
using Assets.Code.CommonLogic.Pooling;
using Assets.Code.Inputs;
using Assets.Code.Resource;
using Assets.Code.Rules;
using Assets.Code.Tutorial;
using Assets.Code.UI.Options;
using UnityEngine.Events;
using Assets.Code.UI;
using Assets.Code.UI.Canvases;
using Assets.Code.UI.Dragging;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Transitions;
using Assets.Code.Video;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Assets.Code.Loading;
using Assets.Code.Map.Generation.Biome;
using Assets.Code.Rendering;
using Assets.Code.Subtitles;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Playables;
using UnityEngine.StandIn;
using UnityEngine.Timeline;

namespace UnityPlayer
{
    internal static class StartAssets
    {
        private const string DependencyMapFile = "SystemStartDependencies.json";

        // The GameInstaller prefab's own references: the start dependency map and the camera it turns on once loaded.
        internal static void FillGameInstaller(GameObject installer)
        {
            var map = new TextAsset(File.ReadAllText(Path.Combine(Application.streamingAssetsPath, DependencyMapFile))) { name = "SystemStartDependencies" };
            StandInCatalog.Register(DependencyMapFile, map);
            GameInstaller gameInstaller = installer.GetComponent<GameInstaller>();
            Set(gameInstaller, "m_dependencyMap", map);
            GameObject camera = Child(installer, "Camera");
            camera.AddComponent<Camera>();
            camera.SetActive(false);
            Set(gameInstaller, "m_cameraObject", camera);
            // The UI event system that outlives the splash scene.
            GameObject events = Child(installer, "EventSystem");
            events.AddComponent<EventSystem>();
            events.AddComponent<StandaloneInputModule>();
            Set(camera.AddComponent<InjectScriptableParameterBhv>(), "m_gameObjectPairs", new[] { new InjectScriptableParameterBhv.GameObjectPair { parameter = MainCamera, value = camera } });
            // The libraries' cross references resolved once the installer is done (the effects' attributes first).
            installer.AddComponent<Assets.Code.Library.LibraryPostInitBhv>();
            // The system prefabs the installer loads by address.
            RegisterSystems();
        }

        // The loading screen scene (shown while scenes change; nothing in it is read by the game's code) and the main menu.
        internal static void RegisterScenes()
        {
            foreach (string scene in new[] { "Loading", "main_menu", "cinematic" }) StandInCatalog.RegisterScene(scene);
            Player.RegisterScene("Loading", () => { });
            Player.RegisterScene("cinematic", () => { }); // the CINEMATIC mode's scene: the video plays on the system's camera
            Player.RegisterScene("main_menu", BuildMainMenu);
            RegisterDrivingScene();
            RegisterRoads();
            RegisterCombat();
            RegisterEnemy("coast_crab", "pinch", "snap"); // Coast's guardian (Excel/coast_resist.Group.csv, coast_modifier.Group.csv)
            RegisterEnemy("coast_kraken", "lash"); // summoned in Coast's warlord battle (Excel/coast_summon.Group.csv)
            RegisterInnScenes();
            RegisterHeroStory();
            RegisterRunEnd();
            RegisterAchievements();
            RegisterShownItems();
            RegisterRelationships();
            RegisterCosmetics();
        }

        // ---- Main menu: the main_menu scene's screen with every button its fields and handlers name, wired as
        // the scene wires them (the first-profile panel, profile select, the cinematics panel), and the screens the menu's
        // common UI opens from it (options, patch notes, profile summary, credits, dialogs). ----

        // The main menu scene: its installer with the menu system, and the menu screen with what its handlers read.
        private static void BuildMainMenu()
        {
            GameObject installer = new GameObject("MainMenuSystemsInstaller");
            installer.AddComponent<MainMenuSystemsInstaller>();
            MainMenuUiBhv menu = Child(installer, "MainMenuUiBhv").AddComponent<MainMenuUiBhv>();

            GameObject screenObject = new GameObject("MainMenuUiScreen");
            screenObject.AddComponent<PlayableDirector>().extrapolationMode = DirectorWrapMode.None;
            MainMenuUiScreenBhv screen = screenObject.AddComponent<MainMenuUiScreenBhv>();
            Set(menu, "m_mainMenuBhv", screen);
            Set(screen, "m_DataContextBhv", screenObject.AddComponent<DataContextBhv>());
            var selectables = new List<Selectable>();
            foreach (var (field, handler) in new (string, UnityAction)[] { ("m_continueButton", screen.OnContinueGameClick), ("m_newGameButton", screen.OnNewGameClick),
                ("m_playWithEditorPrefsButton", screen.OnPlayWithEditorPrefsClicked), ("m_profileSelectButton", screen.OnProfileNameButtonPressed) })
            {
                Button b = PersistentButton(screenObject, field.Substring(2), handler);
                b.gameObject.AddComponent<CanvasGroup>();
                Set(screen, field, b);
                if (field != "m_profileSelectButton") selectables.Add(b);
            }
            screen.transform.Find("profileSelectButton").gameObject.AddComponent<LocalizedTextTooltipBhv>();
            foreach (string go in new[] { "m_buttonsGO", "m_inputBlocker", "m_viewBlocker", "m_selectOnEmptyFallback" })
                Set(screen, go, Child(screenObject, go.Substring(2)));
            Set(screen, "m_bottomLeftButtonGroup", Child(screenObject, "BottomLeftButtons").AddComponent<CanvasGroup>());
            foreach (string timeline in new[] { "m_openTimeline", "m_revealTimeline", "m_closeTimeline", "m_skipTimeline", "m_disclaimerShowTimeline", "m_disclaimerCloseTimeline", "m_cinematicOpen", "m_cinematicClose" })
                Set(screen, timeline, Timeline(timeline.Substring(2)));
            foreach (string director in new[] { "m_disclaimerDirector", "m_gdprDirector", "m_cinematicDirector" })
                Set(screen, director, Director(screenObject, director.Substring(2)));
            Set(screen, "m_mainCamera", MainCamera);
            // The menu's row of buttons (turned off while a panel is open, but the cinematics button, which also closes its
            // panel), and the disclaimer (any press dismisses it).
            foreach (var (name, handler) in new (string, UnityAction)[] { ("ExitButton", screen.OnExitGameClicked), ("SettingsButton", screen.OnSettingsPressed),
                ("PatchNotesButton", screen.OnPatchNotesBtnClicked), ("ProfileButton", screen.OnProfileButtonPressed), ("MailingListButton", screen.HandleMailingListButton) })
                selectables.Add(PersistentButton(screen.transform.Find("buttonsGO").gameObject, name, handler));
            Set(screen, "m_mainMenuSelectables", selectables);
            PersistentButton(screen.transform.Find("buttonsGO").gameObject, "CinematicsButton", screen.OnCinematicsBtnPressed);
            PersistentButton(screen.transform.Find("disclaimerDirector").gameObject, "DisclaimerButton", screen.OnMainMenuPress);
            // The cinematics panel, hidden until its button opens it: the intro (shown once seen) and the ending (once won).
            GameObject cinematics = screen.transform.Find("cinematicDirector").gameObject;
            cinematics.SetActive(false);
            Set(screen, "m_cinematicButton", PersistentButton(cinematics, "IntroCinematicButton", screen.OnIntroCinematicPress).gameObject);
            Set(screen, "m_endCinematicButton", PersistentButton(cinematics, "EndCinematicButton", screen.OnEndCinematicPress).gameObject);
            // The first-profile panel, hidden until the screen shows it for a new profile: its create button continues past it.
            GameObject gdpr = screen.transform.Find("gdprDirector").gameObject;
            gdpr.SetActive(false);
            ProfileCreationWidgetBhv firstProfile = ProfileCreation(gdpr, "ContinueButton");
            Player.AddPersistentListener(((Button)Get(firstProfile, "m_createButton")).onClick, screen.OnGDPRContinue);
            Set(screen, "m_firstTimeProfileCreationBhv", firstProfile);
            ProfileSelect(screen);
            // The menu's ambience, played while in MAIN_MENU.
            ModeAudio(installer, (typeof(Assets.Code.Audio.Ambience.MainMenuAmbienceBhv), "event:/ambience/main_menu"));
            Loaded(installer);
            Loaded(screenObject);
        }

        // Profile select, hidden until shown: a pooled slot per profile up to the profile rules' maximum, its close button,
        // and the window that names a new profile.
        private static void ProfileSelect(MainMenuUiScreenBhv screen)
        {
            ProfileSelectBhv profiles = Child(screen.gameObject, "ProfileSelect").AddComponent<ProfileSelectBhv>();
            Set(screen, "m_profileSelectBhv", profiles);
            Set(profiles, "m_mainMenuScreenBhv", screen);
            PlayableDirector panel = Director(profiles.gameObject, "Panel");
            panel.gameObject.SetActive(false);
            Set(profiles, "m_profileSelectPanel", panel);
            foreach (string timeline in new[] { "m_profileSelectIn", "m_profileSelectOut", "m_createProfileIn", "m_createProfileOut" })
                Set(profiles, timeline, Timeline(timeline.Substring(2)));
            PersistentButton(panel.gameObject, "CloseButton", profiles.OnExitProfileSelectButton);
            ScrollRect scroll = UiChild(panel.gameObject, "Scroll").AddComponent<ScrollRect>();
            Set(profiles, "m_profilesScroll", scroll);
            GameObjectPoolBhv pool = UiChild(scroll.gameObject, "ProfileItems").AddComponent<GameObjectPoolBhv>();
            scroll.content = pool.GetComponent<RectTransform>();
            pool.prefab = ProfileItem(profiles, scroll);
            Set(profiles, "m_profileItemPool", pool);
            GameObject window = Director(profiles.gameObject, "ProfileCreation").gameObject;
            window.SetActive(false);
            ProfileCreationWidgetBhv creation = ProfileCreation(window, "CreateButton");
            Player.AddPersistentListener(((Button)Get(creation, "m_createButton")).onClick, profiles.OnProfileCreated);
            PersistentButton(window, "CancelButton", profiles.OnCreateNewProfileCancel);
            Set(profiles, "m_creationWidgetBhv", creation);
        }

        // A profile slot (the pool's hidden template): pressing it selects its profile, or names a new one when empty; its
        // name field, edit and delete buttons rename and remove the profile.
        private static GameObject ProfileItem(ProfileSelectBhv profiles, ScrollRect scroll)
        {
            GameObject item = UiChild(profiles.gameObject, "ProfileItem");
            item.SetActive(false);
            ProfileSelectItemBhv slot = item.AddComponent<ProfileSelectItemBhv>();
            Player.AddPersistentListener(item.AddComponent<Button>().onClick, profiles.OnProfileSelected, slot);
            Set(slot, "m_selectedOutline", item.AddComponent<Outline>());
            Set(slot, "m_dataContextBhv", item.AddComponent<DataContextBhv>());
            Set(slot, "m_selectOnEmptyNavBhv", item.AddComponent<SelectOnEmptyFallbackBhv>());
            Set(slot, "m_selectedSeal", Child(item, "SelectedSeal"));
            Set(slot, "m_createdBG", Child(item, "CreatedBG"));
            Set(slot, "m_scrollRect", scroll);
            TMP_InputField name = Child(item, "Name").AddComponent<TMP_InputField>();
            Player.AddPersistentListener(name.onEndEdit, slot.OnEditNameComplete);
            Set(slot, "m_nameInputField", name);
            PersistentButton(item, "EditNameButton", slot.OnEditNameButtonPressed);
            PersistentButton(item, "DeleteButton", slot.OnDeleteProfilePressed);
            return item;
        }

        // The profile naming widget: its name field and edit button, language choice, analytics toggle, and the create
        // button that saves the name.
        private static ProfileCreationWidgetBhv ProfileCreation(GameObject widget, string createButton)
        {
            ProfileCreationWidgetBhv creation = widget.AddComponent<ProfileCreationWidgetBhv>();
            TMP_InputField name = Child(widget, "Name").AddComponent<TMP_InputField>();
            Player.AddPersistentListener(name.onEndEdit, creation.OnEditNameComplete);
            Player.AddPersistentListener(name.onDeselect, creation.OnNameDeselect);
            Set(creation, "m_nameInputLabel", name);
            PersistentButton(widget, "EditNameButton", creation.OnEditNameButtonPressed);
            Set(creation, "m_languageDropdownBhv", LanguageWidget(widget));
            Toggle analytics = Child(widget, "Analytics").AddComponent<Toggle>();
            Player.AddPersistentListener(analytics.onValueChanged, creation.OnGDPRAnalyticsToggle);
            Set(creation, "m_analyticsToggle", analytics);
            Set(creation, "m_analyticsCheckLabel", Child(widget, "AnalyticsLabel").AddComponent<TextMeshProUGUI>());
            Set(creation, "m_createButton", PersistentButton(widget, createButton, creation.OnAddProfileContinue));
            return creation;
        }

        // The language dropdown: its template list, and each choice sent to the widget.
        private static LanguageWidgetBhv LanguageWidget(GameObject parent)
        {
            LanguageWidgetBhv language = Child(parent, "Language").AddComponent<LanguageWidgetBhv>();
            TMP_Dropdown dropdown = language.gameObject.AddComponent<TMP_Dropdown>();
            dropdown.template = UiChild(language.gameObject, "Template").GetComponent<RectTransform>();
            Player.AddPersistentListener(dropdown.onValueChanged, language.OnLanguageSelectionChanged);
            Set(language, "m_dropdown", dropdown);
            return language;
        }

        // The screens the common UI opens from the main menu.
        private static void MainMenuScreens(CommonUiBhv common)
        {
            Set(common, "m_optionsMenuPrefab", OptionsMenu());
            Set(common, "m_patchNotesPrefab", PatchNotes());
            // The dialogs the menu and its screens ask for: notices, those the back key closes, and abandoning a run.
            foreach (string dialog in new[] { "m_confirmationPrefab", "m_hotkeyCloseableConfirmationPrefab", "m_abandonRunMainMenuConfirmationPrefab" })
                Set(common, dialog, ConfirmationDialog());
            StandInCatalog.Register(CreditsAddress, Credits());
            Set(common, "m_creditsRef", new AssetReferenceGameObject(CreditsAddress));
            StandInCatalog.Register(ProfileSummaryAddress, ProfileSummary());
            Set(common, "m_profileSummaryPrefab", new AssetReferenceGameObject(ProfileSummaryAddress));
        }

        private const string ProfileSummaryAddress = "AddressableResources/UI/ProfileSummary.prefab";
        private const string CreditsAddress = "AddressableResources/UI/Credits.prefab";

        // The credits (the options' credits button): their scroll view, the owners' line, and the bar that fills while a
        // key is held to leave them.
        private static GameObject Credits() => Player.CreatePrefab("Credits", go =>
        {
            go.AddComponent<RectTransform>();
            UiScreenBhv screen = go.AddComponent<UiScreenBhv>();
            CreditsScreenWidgetBhv credits = go.AddComponent<CreditsScreenWidgetBhv>();
            Set(credits, "m_screenBhv", screen);
            ScrollRect scroll = UiChild(go, "Scroll").AddComponent<ScrollRect>();
            scroll.content = UiChild(scroll.gameObject, "Content").GetComponent<RectTransform>();
            Set(credits, "m_creditsScroll", scroll);
            Set(credits, "m_ownersLabel", UiChild(scroll.content.gameObject, "Owners").AddComponent<TextMeshProUGUI>());
            Set(credits, "m_exitProgressBar", UiChild(go, "ExitProgress").AddComponent<Image>());
            Loaded(go);
        });

        // The profile summary (the profile button, or Tab): the profile's totals, its achievement list, and close.
        private static GameObject ProfileSummary() => Player.CreatePrefab("ProfileSummary", go =>
        {
            go.AddComponent<RectTransform>();
            UiScreenBhv screen = go.AddComponent<UiScreenBhv>();
            ProfileSummaryWidgetBhv summary = go.AddComponent<ProfileSummaryWidgetBhv>();
            Set(summary, "m_dataContextBhv", go.AddComponent<DataContextBhv>());
            GameObject achievement = UiChild(go, "Achievement");
            achievement.SetActive(false);
            achievement.AddComponent<DataContextBhv>();
            Set(summary, "m_achievementPoolBhv", TemplatePool(go, achievement));
            PersistentButton(go, "CloseButton", screen.TryCloseScreen);
            Loaded(go);
        });

        // The options menu: a tab per option group (button, page, layout), the slider and toggle rows the screen spawns for
        // each option (wired to its handlers), the graphics quality slider and the language choice; its back button closes it.
        private static GameObject OptionsMenu() => Player.CreatePrefab("OptionsMenu", go =>
        {
            go.AddComponent<RectTransform>();
            OptionsMenuUiBhv options = go.AddComponent<OptionsMenuUiBhv>();
            Set(options, "m_dataContextBhv", go.AddComponent<DataContextBhv>());
            GameObject tabsParent = UiChild(go, "Tabs");
            Set(options, "m_tabsParent", tabsParent.transform);
            var tabs = new List<OptionsMenuUiBhv.OptionsTab>();
            foreach (OptionsValue.OptionGroup group in new[] { OptionsValue.OptionGroup.GAME, OptionsValue.OptionGroup.AUDIO, OptionsValue.OptionGroup.GRAPHICS, OptionsValue.OptionGroup.CONTROL })
            {
                Button button = Child(tabsParent, group + "Tab").AddComponent<Button>();
                OptionsTabBtnBhv tab = button.gameObject.AddComponent<OptionsTabBtnBhv>();
                CanvasGroup highlight = Child(button.gameObject, "Highlight").AddComponent<CanvasGroup>();
                Set(tab, "m_button", button);
                Set(tab, "m_highlightCanvasGroup", highlight);
                // The group's page (shown while its tab is chosen), and the layout its rows are spawned into (kept active,
                // as the rows read their controls when spawned).
                GameObject page = UiChild(go, group + "Page");
                tabs.Add(new OptionsMenuUiBhv.OptionsTab { m_group = group, m_button = button, m_page = page, m_layout = UiChild(go, group + "Layout").transform, m_highlightCanvasGroup = highlight });
            }
            Set(options, "m_tabs", tabs);
            Set(options, "m_optionsSliderPool", OptionRows(go, "SliderRow", row => Player.AddPersistentListener(UiChild(row, "Slider").AddComponent<Slider>().onValueChanged, options.OnSliderValueChanged, row)));
            Set(options, "m_optionsTogglePool", OptionRows(go, "ToggleRow", row => Player.AddPersistentListener(Child(row, "Toggle").AddComponent<Toggle>().onValueChanged, options.OnOptionsToggle, row)));
            LanguageWidget(tabs[0].m_layout.gameObject);
            GraphicsWidgets(tabs[2].m_layout.gameObject);
            TMP_Dropdown handling = Dropdown(tabs[3].m_layout.gameObject, "InputDeviceHandling");
            InputDeviceHandlingWidgetBhv handlingWidget = handling.gameObject.AddComponent<InputDeviceHandlingWidgetBhv>();
            Set(handlingWidget, "m_dropdown", handling);
            Player.AddPersistentListener(handling.onValueChanged, handlingWidget.OnSelectionChanged);
            KeyBindings(options, go, tabs[3].m_layout.gameObject);
            PersistentButton(go, "CreditsButton", options.ButtonCredits);
            PersistentButton(go, "FeedbackButton", options.ButtonFeedback);
            PersistentButton(go, "BackButton", options.TryCloseScreen);
            DebugOptionButtons(options, go);
            Loaded(go);
        });

        // The graphics page's widgets: window mode, resolution (applied by its button), vsync with the frame rate choice,
        // and quality.
        private static void GraphicsWidgets(GameObject page)
        {
            TMP_Dropdown windowMode = Dropdown(page, "WindowMode", "Exclusive fullscreen", "Fullscreen window", "Window");
            WindowModeWidgetBhv windowModeWidget = windowMode.gameObject.AddComponent<WindowModeWidgetBhv>();
            Set(windowModeWidget, "m_dropdown", windowMode);
            Player.AddPersistentListener(windowMode.onValueChanged, windowModeWidget.OnDropdownValueChanged);
            TMP_Dropdown resolution = Dropdown(page, "Resolution");
            ScreenResolutionWidgetBhv resolutionWidget = resolution.gameObject.AddComponent<ScreenResolutionWidgetBhv>();
            Set(resolutionWidget, "m_resolutionDropdown", resolution);
            Player.AddPersistentListener(resolution.onValueChanged, resolutionWidget.OnResolutionSelectionChanged);
            Set(resolutionWidget, "m_resolutionUpdateButton", PersistentButton(page, "ApplyResolutionButton", resolutionWidget.UpdateResolution));
            TMP_Dropdown frameRate = Dropdown(page, "MaxFPS");
            MaxFPSDropdownBhv frameRateWidget = frameRate.gameObject.AddComponent<MaxFPSDropdownBhv>();
            Set(frameRateWidget, "m_noVsyncTargetFPSOptions", new List<int> { 30, 60 });
            Player.AddPersistentListener(frameRate.onValueChanged, frameRateWidget.OnDropdownChanged);
            Toggle vSync = Child(page, "VSync").AddComponent<Toggle>();
            VSyncToggleBhv vSyncWidget = vSync.gameObject.AddComponent<VSyncToggleBhv>();
            Set(vSyncWidget, "m_toggle", vSync);
            Set(vSyncWidget, "m_fpsDropdownBhv", frameRateWidget);
            Slider quality = UiChild(page, "Quality").AddComponent<Slider>();
            Set(quality, "m_WholeNumbers", true);
            QualityLevelSliderBhv qualityLevel = quality.gameObject.AddComponent<QualityLevelSliderBhv>();
            Set(qualityLevel, "m_dataContextBhv", quality.gameObject.AddComponent<DataContextBhv>());
            Player.AddPersistentListener(quality.onValueChanged, qualityLevel.HandleValueChanged);
        }

        // The key bindings panel (opened and closed by the control page's button): a header per action map and a row per
        // action the player may rebind (the profile button), each with two key slots and their clear buttons; and reset.
        private static void KeyBindings(OptionsMenuUiBhv options, GameObject screen, GameObject page)
        {
            PlayableDirector panel = Director(screen, "KeybindingPanel");
            Set(options, "m_panelDirector", panel);
            Set(options, "m_keybindingOpen", Timeline("KeybindingOpen"));
            Set(options, "m_keybindingClose", Timeline("KeybindingClose"));
            InputBindingsWidgetBhv bindings = Child(page, "InputBindings").AddComponent<InputBindingsWidgetBhv>();
            Set(bindings, "m_optionsMenu", options);
            Set(bindings, "m_validControlsList", new List<string> { "profilebutton" });
            GameObject container = UiChild(panel.gameObject, "Keybindings");
            container.SetActive(false);
            Set(bindings, "m_keybindingContainer", container);
            ScrollRect scroll = UiChild(container, "Scroll").AddComponent<ScrollRect>();
            Set(bindings, "m_scrollRect", scroll);
            scroll.content = UiChild(scroll.gameObject, "Content").GetComponent<RectTransform>();
            Set(bindings, "m_contentContainer", scroll.content);
            GameObject header = UiChild(container, "Header");
            header.SetActive(false);
            header.AddComponent<DataContextBhv>();
            Set(bindings, "m_headerPoolBhv", TemplatePool(container, header));
            GameObject row = UiChild(container, "Binding");
            row.SetActive(false);
            RebindInputActionBhv rebind = row.AddComponent<RebindInputActionBhv>();
            Set(rebind, "m_widgetParent", bindings);
            Set(rebind, "m_dataContextBhv", row.AddComponent<DataContextBhv>());
            for (int slot = 0; slot < 2; slot++)
            {
                Player.AddPersistentListener(Child(row, "Key" + slot).AddComponent<Button>().onClick, rebind.OnInputActionSelected, slot);
                Player.AddPersistentListener(Child(row, "Clear" + slot).AddComponent<Button>().onClick, rebind.ClearBinding, slot);
            }
            Set(bindings, "m_inputActionPoolBhv", TemplatePool(container, row));
            PersistentButton(page, "KeybindingsButton", bindings.ToggleKeybindingContainer);
            PersistentButton(container, "CloseButton", bindings.ToggleKeybindingContainer);
            PersistentButton(container, "ResetButton", bindings.ResetAllBindings);
        }

        private static GameObjectPoolBhv TemplatePool(GameObject parent, GameObject template)
        {
            GameObjectPoolBhv pool = UiChild(parent, template.name + "Pool").AddComponent<GameObjectPoolBhv>();
            pool.prefab = template;
            return pool;
        }

        private static TMP_Dropdown Dropdown(GameObject parent, string name, params string[] options)
        {
            TMP_Dropdown dropdown = Child(parent, name).AddComponent<TMP_Dropdown>();
            foreach (string option in options) dropdown.options.Add(new TMP_Dropdown.OptionData(option));
            return dropdown;
        }

        // A pool of option rows whose template is a hidden row of the screen: its label data, tooltip and control.
        private static GameObjectPoolBhv OptionRows(GameObject screen, string name, Action<GameObject> control)
        {
            GameObject row = UiChild(screen, name);
            row.SetActive(false);
            OptionsPoolItemBhv item = row.AddComponent<OptionsPoolItemBhv>();
            Set(item, "m_dataContextBhv", row.AddComponent<DataContextBhv>());
            Set(item, "m_tooltipObject", Child(row, "Tooltip"));
            control(row);
            return TemplatePool(screen, row);
        }

        // The patch notes: their text (a page per header) in a scroll view, the page buttons, feedback, and close.
        private static GameObject PatchNotes() => Player.CreatePrefab("PatchNotes", go =>
        {
            go.AddComponent<RectTransform>();
            UiScreenBhv screen = go.AddComponent<UiScreenBhv>();
            PatchNotesWidgetBhv notes = go.AddComponent<PatchNotesWidgetBhv>();
            Set(notes, "m_uiBhv", screen);
            ScrollRect scroll = UiChild(go, "Scroll").AddComponent<ScrollRect>();
            Set(notes, "m_scroll", scroll);
            GameObject text = UiChild(scroll.gameObject, "Text");
            scroll.content = text.GetComponent<RectTransform>();
            Set(notes, "m_patchNotesText", text.AddComponent<TextMeshProUGUI>());
            Set(notes, "m_patchNotesTextFile", new TextAsset("<style=\"Header\">#{patch_notes_title}\n#{patch_notes_text}") { name = "patch_notes" });
            foreach (var (name, handler) in new (string, UnityAction)[] { ("PreviousButton", notes.TryPreviousPage), ("NextButton", notes.TryNextPage), ("FeedbackButton", notes.OnFeedbackPressed), ("CloseButton", screen.TryCloseScreen) })
                PersistentButton(go, name, handler);
            Loaded(go);
        });

        private static Button PersistentButton(GameObject parent, string name, UnityAction handler)
        {
            Button button = Child(parent, name).AddComponent<Button>();
            Player.AddPersistentListener(button.onClick, handler);
            return button;
        }

        private static GameObject UiChild(GameObject parent, string name)
        {
            GameObject child = Child(parent, name);
            child.AddComponent<RectTransform>();
            return child;
        }
        // ---- end of main menu ----

        // A confirmation dialog screen: its text, and its buttons wired to the dialog's handlers.
        private static GameObject ConfirmationDialog() => Player.CreatePrefab("ConfirmationDialog", go =>
        {
            UiScreenBhv screen = go.AddComponent<UiScreenBhv>();
            go.AddComponent<DataContextBhv>();
            ConfirmationDialogBhv dialog = go.AddComponent<ConfirmationDialogBhv>();
            Set(dialog, "m_screenBhv", screen);
            Set(dialog, "m_TitleText", Child(go, "Title").AddComponent<TextMeshProUGUI>());
            foreach (var (field, name, handler) in new (string, string, UnityEngine.Events.UnityAction)[]
                { ("m_AcceptBtn", "ConfirmButton", dialog.OnConfirmPressed), ("m_DeclineBtn", "DeclineButton", dialog.OnDeclinePressed), ("m_CloseBtn", "CloseButton", dialog.ForceClose) })
            {
                Button button = Child(go, name).AddComponent<Button>();
                Player.AddPersistentListener(button.onClick, handler);
                Set(dialog, field, button.gameObject);
            }
            Loaded(go);
        });

        // The main camera, set by the GameInstaller prefab's camera when it is turned on.
        private static readonly ScriptableGameObjectParameter MainCamera = Named(ScriptableObject.CreateInstance<ScriptableGameObjectParameter>(), "MainCamera");

        private static T Named<T>(T asset, string name) where T : UnityEngine.Object { asset.name = name; return asset; }

        private static void RegisterSystems()
        {
            // Each subtitles' canvas starts hidden, as the game's code reads it: SubtitlesUtils.TryUpdateDisplay shows it only when a line
            // starts with subtitles on in the options (with them off it writes the line's text and leaves the canvas as it is), and the
            // stop timeline's end and the pause hide it again.
            System<SubtitlesMgr>((s, go) => { Set(s, "m_playableDirector", Director(go)); var canvas = Child(go, "Canvas").AddComponent<Canvas>(); canvas.enabled = false; Set(s, "m_subtitlesCanvas", canvas);
                Parts(s, "m_dataContextBhv", "m_subtitlesTransform", "m_defaultTransform", "m_storyTransform", "m_upperTransform", "m_subtitlesStartTimelineAsset", "m_subtitlesStopTimelineAsset"); SubtitleFades(s); });
            System<CinematicSubtitlesMgr>((s, go) => { Set(s, "m_playableDirector", Director(go)); var canvas = Child(go, "Canvas").AddComponent<Canvas>(); canvas.enabled = false; Set(s, "m_subtitlesCanvas", canvas);
                Parts(s, "m_dataContextBhv", "m_subtitlesStartTimelineAsset", "m_subtitlesStopTimelineAsset"); SubtitleFades(s); });
            System<RenderingManager>((s, go) => Set(s, "supportedScreenResolutions", Resolutions((1280, 720), (1920, 1080), (2560, 1440))));
            System<ActorCreateGameObjectBhv>((s, go) => Set(s, "m_ActorPrefab", ActorPrefab()));
            System<TalbeVikSceneManagerBhv>((s, go) =>
            {
                s.m_categoryData = ScriptableObject.CreateInstance<SceneCategorizationData>();
                s.m_dependencyData = ScriptableObject.CreateInstance<SceneDependancyData>();
                Set(s.m_dependencyData, "m_data", new List<SceneDependancyData.SceneDependency>());
                DrivingSceneData(s.m_categoryData, s.m_dependencyData);
                CombatSceneData(s.m_categoryData, s.m_dependencyData);
                RelationshipSceneData(s.m_dependencyData);
            });
            System<DragCanvasUiBhv>((s, go) =>
            {
                var element = Child(go, "DragElement").AddComponent<DragCanvasElementBhv>();
                Set(element, "m_dragImage", element.gameObject.AddComponent<Image>());
                Set(element, "m_dropCountGO", Child(element.gameObject, "DropCount"));
                Set(s, "m_dragCanvasElementBhv", element);
            });
            System<TooltipCanvasUiBhv>((s, go) =>
            {
                foreach (var (container, element) in new[] { ("m_tooltipContainer", typeof(TooltipCanvasElementBhv)), ("m_skillTooltipContainer", typeof(SkillTooltipCanvasElementBhv)),
                    ("m_upgradeSkillTooltipContainer", typeof(UpgradeSkillTooltipCanvasElementBhv)), ("m_rewardLinkedTooltipContainer", typeof(RewardLinkedTooltipCanvasElement)) })
                {
                    Transform holder = Child(go, container.Substring(2)).transform;
                    GameObjectPoolBhv pool = holder.gameObject.AddComponent<GameObjectPoolBhv>();
                    pool.prefab = Player.CreatePrefab(element.Name, panel =>
                    {
                        panel.SetActive(false);
                        panel.AddComponent<RectTransform>();
                        Component e = panel.AddComponent(element);
                        Set(e, "m_dataContextBhv", panel.AddComponent<DataContextBhv>());
                        panel.AddComponent<TextMeshProUGUI>(); // on the panel itself, found while the panel is still inactive
                        if (e is SkillTooltipCanvasElementBhv skill) SkillTooltipPanel(skill);
                        foreach (Transform part in panel.GetComponentsInChildren<Transform>(true)) if (!(part is RectTransform)) part.gameObject.AddComponent<RectTransform>(); // the layout refresh reads each part as a UI element
                        Loaded(panel);
                    });
                    Set(s, container, new TooltipCanvasUiBhv.TooltipContainer { m_pool = pool, m_containerTransform = holder });
                }
            });
            System<ScreenStackBhv>((s, go) =>
            {
                go.AddComponent<Canvas>();
                Set(s, "m_LayerPrefab", Player.CreatePrefab("Layer", layer => layer.AddComponent<Canvas>()));
                Set(s, "m_LayerOrderOverrides", new ScreenStackBhv.LayerOrderOverride[0]);
                Set(s, "m_BlurCanvas", Child(go, "Blur").AddComponent<Canvas>());
                Set(s, "m_UIPoolParent", Child(go, "UIPool").transform);
            });
            System<ScreenFaderBhv>((s, go) =>
            {
                Set(s, "m_playableDirector", Director(go));
                PlayableDirector throbber = Director(go);
                throbber.gameObject.SetActive(false);
                Set(s, "m_throbber", throbber);
                foreach (string field in new[] { "m_throbberIdle", "m_throbberOpen", "m_throbberClose" }) Set(s, field, Timeline(field.Substring(2)));
                foreach (string field in new[] { "m_fadeTransitions", "m_leftToRightTransitions", "m_rightToLeftTransitions", "m_topToBottomTransitions", "m_bottomToTopTransitions" })
                    Set(s, field, new SceneTransitionDefinition { m_toBlack = Timeline(field.Substring(2) + "ToBlack"), m_fromBlack = Timeline(field.Substring(2) + "FromBlack") });
            });
            System<AudioPathsBhv>((s, go) =>
            {
                Serialized(s);
                object input = Get(s, "m_inputPaths"), mainMenu = Get(s, "m_mainMenuPaths");
                Set(input, "m_clickConfirmEventRef", Event("event:/ui/click_confirm"));
                Set(mainMenu, "m_disclaimerClickEventRef", Event("event:/ui/main_menu/disclaimer_click"));
                Set(mainMenu, "m_mainMenuFirstProfileCreationWipeInEventRef", Event("event:/ui/main_menu/first_profile_wipe_in"));
                DrivingAudioPaths(mainMenu);
                InnAudioPaths(Get(s, "m_innPaths"));
                StoryAudioPaths(Get(s, "m_storyPaths"));
                Set(Get(s, "m_actorPaths"), "m_characterSheetSwitchActorEventRef", Event("event:/ui/character_sheet/switch_actor"));
                Events(Get(s, "m_combatPaths"), "event:/sfx/bark/", "textOpen"); // the bark spawn
                ItemAndRunAudioPaths(s);
                ScreenAudioPaths(s);
                CombatAudioPaths(s);
                RunAudioPaths(s);
            });
            System<AudioMgr>((s, go) => { }); // no pausable buses listed
            System<MusicMgrBhv>((s, go) => { Set(s, "m_mainMenuEventRef", Event("event:/music/main_menu")); RunMusic(s); });
            System<Assets.Code.Audio.Ambience.EmbarkAmbienceMgr>((s, go) => EmbarkAmbience(s));
            System<AchievementsMgr>((s, go) => { });
            System<CommonUiBhv>((s, go) =>
            {
                Set(s, "m_mainMenuExitGameConfirmationPrefab", ConfirmationDialog());
                RoadScreens(s);
                CombatScreens(s);
                InnDialogs(s);
                StoryScreen(s);
                HospitalScreen(s);
                StoreSfx(go);
                StageCoachScreens(s);
                CoastScreens(s);
                InnReplacementScreen(s);
                DoomResetScreen(s);
                GameResultsScreen(s);
                DrivingStoreScreen(s);
                HeroScreens(s);
                DiscardScreens(s);
                SkillLoadoutScreen(s);
                PetNameDialog(s);
                HunterHireScreen(s);
                Set(s, "m_userReportingPrefab", UserReportPrefab());
                DrivingCommonUi(s);
                DebugScreens(s);
                foreach (string font in new[] { "m_titleFont", "m_descFont", "m_barkFont" }) Set(s, font, Named(ScriptableObject.CreateInstance<TMP_FontAsset>(), font.Substring(2)));
                MainMenuScreens(s);
            });
            System<RulesManager>((s, go) => Set(s, "m_ResourceDatabase", TextDatabase("Rules")));
            System<ReplayDisplayBhv>((s, go) => go.AddComponent<TextMeshProUGUI>());
            System<BarkSpawnerSingleton>((s, go) => Set(s, "m_Prefab", Player.CreatePrefab("Bark", bark => { bark.SetActive(false); BarkParts(bark.AddComponent<BarkInstanceBhv>()); }).GetComponent<BarkInstanceBhv>()));
            System<TutorialMgr>((s, go) =>
            {
                Set(s, "m_tutorialToastPool", Pool(Child(go, "ToastPool"), "Toast"));
                Set(s, "m_backupToastContainer", Child(go, "Toasts").transform);
                Tutorial(s, go);
            });
            System<WaitForVideoCompletionBhv>((s, go) =>
            {
                GameObject camera = Child(go, "VideoCamera");
                camera.AddComponent<Camera>();
                Set(go.GetComponent<VideoPlayerControllerBhv>(), "m_Camera", camera.GetComponent<Camera>());
                MovieScreen(go);
                // The intro the loading scene plays and the cinematic a new run opens with: a blank clip at each resolution, and its sound.
                foreach (var (name, sound) in new[] { ("Intro", "intro"), ("BossSelect", "boss_select") })
                {
                    var clip = Named(new UnityEngine.Video.VideoClip { length = name == "BossSelect" ? CinematicLength : 0 }, name);
                    go.GetComponent<VideoPlayerControllerBhv>().m_VideoDictionary.Add(new VideoClipData
                        { m_Name = name, m_VideoClip = clip, m_MediumResVideoClip = clip, m_LowResVideoClip = clip, m_AudioEventRef = Event("event:/cinematics/" + sound) });
                }
            });
            System<InputSystemBhv>(FillInputSystem);
            System<Assets.Code.Profile.ProfileBhv>((s, go) => Set(s, "m_NewNameLocKey", "profile_new_name")); // a new profile's default name
            RegisterDrivingSystems();
            foreach (Type library in typeof(GameInstaller).Assembly.GetTypes())
            {
                if (library.Name.StartsWith("Library") && !library.IsAbstract && !library.ContainsGenericParameters && typeof(MonoBehaviour).IsAssignableFrom(library) && DatabaseField(library) != null)
                    System(library, (s, go) =>
                    {
                        DatabaseField(library).SetValue(s, TextDatabase(library.Name.Substring("Library".Length)));
                        if (s is Assets.Code.Combat.BattleModifier.LibraryBattleModifier) Set(s, "m_ResourceDatabaseBattleModifier", BattleModifierDatabase());
                    });
            }
        }

        // ---- User report ----
        // The user report screen (the F8 hotkey's push) with its report form: the summary and description inputs, the attach
        // toggles (on, as the form is cleared to) and the submit button, whose click calls the screen's SubmitUserReport.
        private static GameObject UserReportPrefab() => Player.CreatePrefab("UserReport", go =>
        {
            go.AddComponent<RectTransform>();
            UserReportingUiBhv screen = go.AddComponent<UserReportingUiBhv>();
            GameObject form = Child(go, "Form");
            screen.UserReportForm = form.AddComponent<UserReportScreenWidgetBhv>();
            screen.SummaryInput = Child(form, "SummaryInput").AddComponent<InputField>();
            screen.DescriptionInput = Child(form, "DescriptionInput").AddComponent<InputField>();
            screen.AttachSaveFilesToggle = Child(form, "AttachSaveFilesToggle").AddComponent<Toggle>();
            screen.AttachLogFilesToggle = Child(form, "AttachLogFilesToggle").AddComponent<Toggle>();
            screen.AttachSaveFilesToggle.isOn = screen.AttachLogFilesToggle.isOn = true;
            screen.SubmitButton = Child(form, "SubmitButton").AddComponent<Button>();
            Player.AddPersistentListener(screen.SubmitButton.onClick, screen.SubmitUserReport);
            Loaded(go);
        });

        // The input system's prefab: an empty prompt map, and a PlayerInput over the input actions (also built by tests that
        // install the input system outside a start).
        internal static void FillInputSystem(InputSystemBhv s, GameObject go)
        {
            var prompts = ScriptableObject.CreateInstance<ButtonPromptMap>();
            foreach (string icons in new[] { "m_switchIconMap", "m_xboxControllerIconMap", "m_playstationControllerIconMap", "m_switchPCControllerIconMap" })
                Set(prompts, icons, new ButtonPromptMap.InputIconEntry[0]);
            Set(s, "m_iconMap", prompts);
            InputActionAsset actions = InputActions();
            var player = go.AddComponent<PlayerInput>();
            player.actions = actions;
            Set(s, "m_unityInput", player);
            Set(s, "m_defaultInputActions", actions);
        }

        // A system prefab under the address the installer loads it from (MonoBehaviourInstaller.CreateMonoBehaviourSystem).
        private static void System<T>(Action<T, GameObject> fill) where T : MonoBehaviour => System(typeof(T), (s, go) => fill((T)s, go));

        private static void System(Type type, Action<Component, GameObject> fill)
        {
            GameObject prefab = Player.CreatePrefab(type.Name, go =>
            {
                fill(go.AddComponent(type), go);
                Loaded(go);
            });
            StandInCatalog.Register($"AddressableResources/Systems/{type.Name}.prefab", prefab);
        }

        // A library's text database: the data files named <anything>.<filter>.csv in the game's text folders.
        private static ResourceDatabaseText TextDatabase(string filter)
        {
            var database = ScriptableObject.CreateInstance<ResourceDatabaseText>();
            database.m_FileTypeFilters = new List<string> { filter };
            database.m_FileExtension = "csv";
            return database;
        }

        private static FieldInfo DatabaseField(Type library)
        {
            for (Type t = library; t != null; t = t.BaseType)
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (field.FieldType == typeof(ResourceDatabaseText)) return field;
            return null;
        }

        // A prefab or scene object as the engine loads it: every script's serialized fields hold at least their defaults.
        private static GameObject Loaded(GameObject root)
        {
            foreach (MonoBehaviour behaviour in root.GetComponentsInChildren<MonoBehaviour>(true)) Serialized(behaviour);
            return root;
        }

        // What the engine's loading leaves in serialized fields the prefab does not set: an empty string, array or list, and
        // a new instance of a serializable class (with its own fields filled the same way).
        private static void Serialized(object target, int depth = 0)
        {
            for (Type t = target.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    Type type = field.FieldType;
                    if (field.IsInitOnly || field.IsDefined(typeof(NonSerializedAttribute)) || !(field.IsPublic || field.IsDefined(typeof(SerializeField))) || field.GetValue(target) != null) continue;
                    if (type == typeof(string)) field.SetValue(target, "");
                    else if (type.IsArray) field.SetValue(target, Array.CreateInstance(type.GetElementType(), 0));
                    else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) field.SetValue(target, Activator.CreateInstance(type));
                    else if (depth < 4 && type.IsClass && type.IsDefined(typeof(SerializableAttribute), false) && !typeof(UnityEngine.Object).IsAssignableFrom(type) && !type.IsAbstract && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                    {
                        object value = Activator.CreateInstance(type, true);
                        Serialized(value, depth + 1);
                        field.SetValue(target, value);
                    }
                }
        }

        // A pool whose template is a blank object.
        private static GameObjectPoolBhv Pool(GameObject holder, string template)
        {
            var pool = holder.AddComponent<GameObjectPoolBhv>();
            pool.prefab = Player.CreatePrefab(template, null);
            return pool;
        }

        // The maps the input system enables by default, and the one the boot and main menu modes turn on; with the actions
        // the main menu and its dialogs listen for by name.
        private static InputActionAsset InputActions()
        {
            var asset = ScriptableObject.CreateInstance<InputActionAsset>();
            InputActionMap defaults = asset.AddActionMap(InputSystemBhv.MAP_DEFAULT);
            defaults.AddAction(CommonUiBhv.INPUT_ACTION_ANY_KEY, InputActionType.Button, "<Keyboard>/anyKey");
            defaults.AddAction("Submit", InputActionType.Button, "<Keyboard>/enter");
            // Escape pauses (the pause handler goes back first); one key for both would go back twice.
            defaults.AddAction("ExitMenu", InputActionType.Button, "<Keyboard>/backspace");
            // The binding the key bindings panel lets the player change, with the id the asset keeps for it across starts.
            defaults.AddAction("ProfileButton", InputActionType.Button).AddBinding(new InputBinding("<Keyboard>/tab") { id = new Guid(MD5.HashData(Encoding.UTF8.GetBytes("ProfileButton"))) });
            defaults.AddAction("PauseMenu", InputActionType.Button, "<Keyboard>/escape");
            // What a keyboard player presses besides: the sheets, tabs, heroes and panels, the stops' and screens' actions, the
            // combat skills by number, and the modifiers held (SplitStack takes one of a stack while shift is held).
            foreach (var (action, key) in new[] { ("CharacterSheet", "c"), ("Inventory", "i"), ("Relationships", "r"), ("StageCoach", "v"), ("TokenReferenceView", "t"),
                ("MoreInfo", "x"), ("Rename", "n"), ("NextTab", "e"), ("PrevTab", "q"), ("NextActor", "rightBracket"), ("PrevActor", "leftBracket"),
                ("CycleLeftPanel", "comma"), ("CycleRightPanel", "period"), ("Interact", "f"), ("Embark", "g"), ("HeroSelectEmbark", "g"), ("PathPanel", "p"),
                ("Discard", "delete"), ("SplitStack", "leftShift"), ("Skip", "space"), ("PatchNotesLeftPage", "leftArrow"), ("PatchNotesRightPage", "rightArrow"),
                ("Minimap", "m"), ("BiomePanel", "b"), ("SkipTurn", "y"), ("TakeAllLoot", "o"), ("UIShiftModifier", "leftShift"), ("UIControlModifier", "leftCtrl"),
                ("UIAltModifier", "leftAlt"), ("CombatSkill1", "1"), ("CombatSkill2", "2"), ("CombatSkill3", "3"), ("CombatSkill4", "4"), ("CombatSkill5", "5") })
                defaults.AddAction(action, InputActionType.Button, "<Keyboard>/" + key);
            defaults.AddAction("ResetSkills", InputActionType.Button, "<Keyboard>/z"); // the inn's skill upgrades: the queued upgrades reset
            foreach (var (action, key) in new[] { ("CycleWeaponSkinLeft", "semicolon"), ("CycleWeaponSkinRight", "quote"), ("CycleActorPaletteLeft", "minus"), ("CycleActorPaletteRight", "equals") })
                defaults.AddAction(action, InputActionType.Button, "<Keyboard>/" + key); // hero select's weapon kit and palette cycled
            foreach (string map in new[] { InputSystemBhv.MAP_UI, InputSystemBhv.MAP_DEBUG, InputSystemBhv.MAP_DRIVING, InputSystemBhv.MAP_CINEMATIC, InputSystemBhv.MAP_COMBAT })
                asset.AddActionMap(map);
            DrivingActions(asset.FindActionMap(InputSystemBhv.MAP_DRIVING));
            ScreenKeys(defaults, asset.FindActionMap(InputSystemBhv.MAP_CINEMATIC));
            ConsoleActions(defaults);
            CombatActions(asset.FindActionMap(InputSystemBhv.MAP_COMBAT));
            return asset;
        }

        // ---- Roads: driving to the map's stops, boss choice, hero select, the tutorial ----

        // The Driving map's actions the stagecoach and the intersection choice read by name: throttle (W/S) and steering
        // (A/D or the left and right arrows) as axes; a route picked forward at an intersection (the up arrow). The keyboard picks
        // a left or right route by the steering (the route indicators read it), so RouteSelectionLeft/Right have no key.
        private static void DrivingActions(InputActionMap driving)
        {
            driving.AddAction("Move").AddCompositeBinding("1DAxis").With("Negative", "<Keyboard>/s").With("Positive", "<Keyboard>/w");
            InputAction steering = driving.AddAction("Steering");
            steering.AddCompositeBinding("1DAxis").With("Negative", "<Keyboard>/a").With("Positive", "<Keyboard>/d");
            steering.AddCompositeBinding("1DAxis").With("Negative", "<Keyboard>/leftArrow").With("Positive", "<Keyboard>/rightArrow");
            driving.AddAction("RouteSelectionLeft", InputActionType.Button);
            driving.AddAction("RouteSelectionForward", InputActionType.Button, "<Keyboard>/upArrow");
            driving.AddAction("RouteSelectionRight", InputActionType.Button);
        }

        // The roster's heroes (their data ships in Excel/heroes.Group.csv, the reserve hero's in Excel/reserve_hero.Group.csv): an
        // actor resource for each class, with a blank art prefab (with the material properties a palette sets), its default path's
        // resource and its five starting skills (strike, then four always equipped that no battle offers), under the base game's
        // label; and the hero_select scene.
        private static readonly string[] Heroes = { "hero_a", "hero_b", "hero_c", "hero_d", "hero_e", "bounty_hunter" };
        private const string BaseGameLabel = "BaseGame";

        private static void RegisterRoads()
        {
            var strike = Named(ScriptableObject.CreateInstance<ResourceZoomInSkill>(), "strike");
            Set(strike, "m_ZoomIn", false); // presented in line
            StandInCatalog.Register("Assets/Resources/Skills/strike.asset", strike, BaseGameLabel);
            var starting = new List<ResourceSkillBase> { strike };
            for (int i = 2; i <= 5; i++)
            {
                starting.Add(Named(ScriptableObject.CreateInstance<ResourceZoomInSkill>(), "skill" + i));
                StandInCatalog.Register($"Assets/Resources/Skills/skill{i}.asset", starting[i - 1], BaseGameLabel);
            }
            InLineSkill("strike_u"); // an upgraded skill (its unlock, cost and data in Excel/skill_upgrades.Group.csv)
            foreach (string hero in Heroes)
            {
                string art = "Actors/" + hero + "_art.prefab";
                StandInCatalog.Register(art, Player.CreatePrefab(hero + "_art", go => { go.AddComponent<Assets.Code.Combat.Signals.BoneRemapping>(); go.AddComponent<MaterialPropertyBhv>(); }), art);
                var actor = Named(ScriptableObject.CreateInstance<ResourceActor>(), hero);
                Set(actor, "m_PrefabReference", new AssetReferenceGameObject(art));
                actor.m_StartingCombatSkills.AddRange(starting);
                actor.m_AdditionalCombatSkills.Add(SecondSkill());
                StoryPortraits(actor, hero);
                StandInCatalog.Register($"Assets/Resources/Actors/{hero}.asset", actor, BaseGameLabel);
                StandInCatalog.Register($"Assets/Resources/Paths/{hero}.asset", Named(ScriptableObject.CreateInstance<ResourceActorPath>(), hero), BaseGameLabel);
            }
            StandInCatalog.RegisterScene("hero_select");
            Player.RegisterScene("hero_select", BuildHeroSelect);
        }

        // ---- Run logs: what the runs' logs show missing (story portraits, rank slides, the loot screen's transitions) ----

        // A hero's portraits on the story screens (its story choices and its hero story's intro): blank sprites.
        private static void StoryPortraits(ResourceActor actor, string hero)
        {
            foreach (string field in new[] { "m_StoryPortraitReferenceSprite", "m_StoryPortraitGlowReferenceSprite", "m_StoryPortraitHighlightReferenceSprite", "m_HeroStoryPortrait" })
            {
                string address = $"Actors/{hero}{field.Substring(1)}.png";
                StandInCatalog.Register(address, Named(Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero), hero + field.Substring(1)), address);
                Set(actor, field, new AssetReferenceSprite(address));
            }
        }

        // An actor's slide to a new rank in a battle, forward or back: one plain curve each (its data asks for at least one).
        private static void RankCurves(CombatActorBhv actor)
        {
            foreach (string curves in new[] { "m_ChangeRankForwardCurves", "m_ChangeRankBackCurves" })
                Set(actor, curves, new List<AnimationCurve> { AnimationCurve.Linear(0, 0, 0.25f, 1) });
        }

        // The loot screen's transitions of a looted item's icon and background: blank timelines.
        private static void LootTransitions(LootScreenWidgetBhv loot)
        {
            foreach (string transition in new[] { "m_lootItemTransitionTimeline", "m_lootBackgroundTransitionTimeline" })
            {
                string address = $"UI/Loot/{transition.Substring(2)}.playable";
                StandInCatalog.Register(address, Timeline(transition.Substring(2)), address);
                Set(loot, transition, new Assets.Code.Animation.TimelineReference(address));
            }
        }

        // The actor every model is built on: its default collider, and its character root where the art is placed.
        private static GameObject ActorPrefab() => Player.CreatePrefab("Actor", actor =>
        {
            actor.AddComponent<BoxCollider>();
            Set(actor.AddComponent<ActorBhv>(), "m_CharacterRoot", Child(actor, "CharacterRoot").transform);
            Set(actor.GetComponent<ActorBhv>(), "m_PlaceholderMesh", Child(actor, "Placeholder")); // shown until the art has loaded
            actor.AddComponent<PlayableDirector>(); // plays the actor's skill timelines
            actor.AddComponent<TweenPosition>();
            RankCurves(actor.AddComponent<CombatActorBhv>()); // its part in a battle, with the move its zoom in tweens
            AcademicZoomCamera(actor.GetComponent<CombatActorBhv>());
        });

        // The hero select scene: HeroSelectBhv with the camera, the model's spawn point and every part of its screen it reads.
        private static void BuildHeroSelect()
        {
            GameObject root = new GameObject("HeroSelect");
            root.SetActive(false);
            HeroSelectBhv select = root.AddComponent<HeroSelectBhv>();
            GameObject camera = Child(root, "Camera");
            Set(select, "m_DefaultCamera", camera.AddComponent<CinemachineVirtualCamera>());
            Set(select, "m_SpawnPosition", Child(root, "SpawnPosition").transform);
            DragRotatingModelBhv rotation = Child(root, "ModelRotation").AddComponent<DragRotatingModelBhv>();
            Set(rotation, "m_rotatingModel", select.transform.Find("SpawnPosition"));
            Set(select, "m_actorDragRotation", rotation);
            Set(select, "m_DataContextBhv", root.AddComponent<DataContextBhv>());
            Set(select, "m_HeroSelectTopActorPrefab", HeroEntry("HeroEntry", false).GetComponent<HeroSelectActorUIBhv>());
            Set(select, "m_HeroSelectContainer", Child(root, "Heroes").transform);
            var slots = new List<HeroSelectActorUIBhv>();
            for (int i = 0; i < 4; i++)
            {
                GameObject slot = UnityEngine.Object.Instantiate(HeroEntry("RosterSlot", true), root.transform);
                slot.name = "RosterSlot" + i;
                slots.Add(slot.GetComponent<HeroSelectActorUIBhv>());
            }
            Set(select, "m_HeroSelectRosterObjects", slots);
            Set(select, "m_textInput", Child(root, "Name").AddComponent<TMP_InputField>());
            foreach (string pips in new[] { "m_skillsLaunchPip", "m_skillsTargetPip" })
            {
                GameObjectPoolBhv pool = Child(root, pips.Substring(2)).AddComponent<GameObjectPoolBhv>();
                pool.prefab = Player.CreatePrefab("Pip", pip => pip.AddComponent<SkillAveragePositionPipBhv>());
                Set(select, pips + "PoolBhv", pool);
            }
            Set(select, "m_launchPipParent", Child(root, "LaunchPips").transform);
            Set(select, "m_targetPipParent", Child(root, "TargetPips").transform);
            foreach (string label in new[] { "m_actorDescriptionLabel", "m_actorDescriptorLabel" }) Set(select, label, Child(root, label.Substring(2)).AddComponent<TextMeshProUGUI>());
            Set(select, "m_actorDescriptionScroll", Child(root, "Description").AddComponent<ScrollRect>());
            foreach (string tooltip in new[] { "m_heroSealTooltip", "m_weaponKitTooltip", "m_heroPaletteTooltip" }) Set(select, tooltip, Child(root, tooltip.Substring(2)).AddComponent<TextTooltipBhv>());
            GameObject objective = Child(root, "Objective");
            Child(objective, "Text").AddComponent<TextMeshProUGUI>();
            Child(objective, "Tooltip").AddComponent<TextTooltipBhv>();
            Set(select, "m_objectiveObj", objective);
            foreach (string button in new[] { "m_resetButton", "m_randomButton" }) Set(select, button, Child(root, button.Substring(2)).AddComponent<Button>().gameObject);
            foreach (string go in new[] { "m_editNameButton", "m_randomNameButton", "m_classNameMemoryObj", "m_controllerButtonLegend", "m_pathRibbonButtonPrompt", "m_weaponKitBtnNotification", "m_heroPaletteBtnNotification", "m_droppableRemoveHeroObj" })
                Set(select, go, Child(root, go.Substring(2)));
            foreach (string director in new[] { "m_pathSelectedDirector", "m_partyLoadoutPanelDirector", "m_pathSelectionPanelDirector", "m_sealDirector" })
                Set(select, director, Director(root, director.Substring(2)));
            GameObjectPoolBhv loadouts = Child(root, "Loadouts").AddComponent<GameObjectPoolBhv>();
            loadouts.prefab = Player.CreatePrefab("Loadout", loadout => loadout.AddComponent<LoadoutSelectBhv>());
            Set(select, "m_partyLoadoutPoolBhv", loadouts);
            GameObjectPoolBhv paths = Child(root, "Paths").AddComponent<GameObjectPoolBhv>();
            paths.prefab = Player.CreatePrefab("Path", path =>
            {
                HighlightableIconButtonBhv button = path.AddComponent<HighlightableIconButtonBhv>();
                Set(button, "m_button", path.AddComponent<Button>());
                Set(button, "m_highlightCanvasGroup", Child(path, "Highlight").AddComponent<CanvasGroup>());
                path.AddComponent<TextTooltipBhv>();
                Child(path, "Name").AddComponent<TextMeshProUGUI>();
                Set(path.AddComponent<ActorPathSelectBhv>(), "m_notificationObj", Child(path, "Notification"));
                Loaded(path);
            });
            Set(select, "m_pathPoolBhv", paths);
            foreach (string button in new[] { "m_saveLoadoutButton", "m_pathSelectCloseButton", "m_partyLoadoutButton" }) Set(select, button, Child(root, button.Substring(2)).AddComponent<Button>());
            // The confirm button, wired to the party's confirmation, and its appear and press timelines.
            Button confirm = Child(root, "ConfirmButton").AddComponent<Button>();
            confirm.gameObject.AddComponent<PlayableDirector>().extrapolationMode = DirectorWrapMode.None;
            Player.AddPersistentListener(confirm.onClick, select.ConfirmRosterSelection);
            Set(select, "m_ConfirmButton", confirm);
            Set(select, "m_confirmBtnAppearTimeline", Timeline("ConfirmAppear"));
            Set(select, "m_confirmBtnPressedTimeline", Timeline("ConfirmPressed"));
            Set(select, "m_selectedActorUiGroup", Child(root, "SelectedActor").AddComponent<CanvasGroup>());
            ModeAudio(root, (typeof(Assets.Code.Audio.Ambience.HeroSelectAmbienceBhv), "event:/ambience/hero_select"));
            HeroSelectRename(select);
            HeroSelectCosmetics(select);
            Loaded(root);
            root.SetActive(true);
        }

        // A hero's entry in the list (or a party slot): its button, portrait and outlines, its tooltips.
        private static GameObject HeroEntry(string name, bool rosterSlot) => Player.CreatePrefab(name, go =>
        {
            go.SetActive(false);
            go.AddComponent<Button>();
            HeroSelectActorUIBhv entry = go.AddComponent<HeroSelectActorUIBhv>();
            Set(entry, "m_DataContextBhv", go.AddComponent<DataContextBhv>());
            Set(entry, "m_IsRosterSlot", rosterSlot);
            foreach (string image in new[] { "m_HeroIcon", "m_backgroundDiamond" }) Set(entry, image, Child(go, image.Substring(2)).AddComponent<Image>());
            foreach (string child in new[] { "m_SelectedOutline", "m_RosteredOutline", "m_blankRosterPortrait", "m_memoriedObject" }) Set(entry, child, Child(go, child.Substring(2)));
            Set(entry, "m_tooltipBhv", go.AddComponent<LocalizedTextTooltipBhv>());
            Set(entry, "m_lockedClassTooltip", Child(go, "LockedTooltip").AddComponent<TextTooltipBhv>());
            Loaded(go);
        });

        // The screens the stops open: the enter-node prompt and the boss choice with one option template; and the tutorial screen.
        private static void RoadScreens(CommonUiBhv common)
        {
            GameObject archive = TutorialArchive();
            foreach (string field in new[] { "m_tutorialArchivePrefab", "m_tutorialArchiveFullScreenPrefab" }) Set(common, field, archive);
            Set(common, "m_enterNodeScreenPrefab", Player.CreatePrefab("EnterNodeScreen", go =>
            {
                go.AddComponent<RectTransform>();
                UiScreenBhv screen = go.AddComponent<UiScreenBhv>();
                EnterNodeScreenWidgetBhv widget = go.AddComponent<EnterNodeScreenWidgetBhv>();
                Set(widget, "m_screenBhv", screen);
                Set(widget, "m_dataContextBhv", go.AddComponent<DataContextBhv>());
                Button enter = Child(go, "EnterButton").AddComponent<Button>();
                Player.AddPersistentListener(enter.onClick, widget.OnInteractButton);
                Set(widget, "m_interactBtn", enter);
                // It closes with a short timeline (a tenth of a second), so the stop's screen its button opens has started before it is gone.
                Set(screen, "m_playableDirector", Director(go));
                TimelineAsset close = Timeline("Close");
                var end = ScriptableObject.CreateInstance<MarkerTrack>();
                Set(end, "m_Parent", close);
                Set(end, "m_Markers", new List<Marker> { new SignalEmitter { time = 0.1 } });
                Set(close, "m_MarkerTrack", end);
                Set(screen, "m_closeTimeline", close);
                Loaded(go);
            }));
            Set(common, "m_bossSelectPrefab", Player.CreatePrefab("BossSelectScreen", go =>
            {
                go.AddComponent<RectTransform>();
                UiScreenBhv screen = go.AddComponent<UiScreenBhv>();
                BossSelectWidgetBhv widget = go.AddComponent<BossSelectWidgetBhv>();
                Set(widget, "m_screenBhv", screen);
                Set(widget, "m_dataContextBhv", go.AddComponent<DataContextBhv>());
                Button confirm = Child(go, "ContinueButton").AddComponent<Button>();
                Player.AddPersistentListener(confirm.onClick, widget.OnConfirm);
                Set(widget, "m_continueButton", confirm);
                GameObject layout = Child(go, "Options");
                layout.AddComponent<ContentSizeFitter>();
                Set(widget, "m_bossOptionLayout", layout.transform);
                GameObject option = Child(layout, "Option");
                option.AddComponent<SelectOnEmptyFallbackBhv>();
                SelectBossOptionBhv optionBhv = option.AddComponent<SelectBossOptionBhv>();
                Button pick = option.AddComponent<Button>();
                Player.AddPersistentListener(pick.onClick, optionBhv.OnSelected);
                Set(optionBhv, "m_buttonComponent", pick);
                Set(optionBhv, "m_parentBhv", widget);
                Set(optionBhv, "m_dataContextBhv", option.AddComponent<DataContextBhv>());
                Set(optionBhv, "m_selectedCanvasGroup", Child(option, "Selected").AddComponent<CanvasGroup>());
                Set(optionBhv, "m_textMask", Child(option, "Mask").AddComponent<Mask>());
                Set(optionBhv, "m_playableDirector", Director(option));
                Set(widget, "m_bossOptionPrefab", option);
                Set(widget, "m_whiteSignature", Child(go, "Signature").AddComponent<Image>());
                Set(widget, "m_goldSignatureUiShiny", Child(go, "GoldSignature").AddComponent<Coffee.UIEffects.UIShiny>());
                Set(widget, "m_signatureDirector", Director(go, "SignatureDirector"));
                Set(widget, "m_signatureClickTimeline", Timeline("SignatureClick"));
                Loaded(go);
            }));
        }

        // The tutorial on the tutorial system's prefab: the script that turns the run's events into tutorial triggers, and the
        // toast template (its director plays the toast, its prompt shows on the newest).
        private static void Tutorial(TutorialMgr tutorial, GameObject go)
        {
            go.AddComponent<TutorialEventsBhv>();
            ((GameObjectPoolBhv)Get(tutorial, "m_tutorialToastPool")).prefab = Player.CreatePrefab("Toast", toast =>
            {
                toast.SetActive(false);
                toast.AddComponent<DataContextBhv>();
                PlayableDirector director = toast.AddComponent<PlayableDirector>();
                director.extrapolationMode = DirectorWrapMode.None;
                director.playableAsset = Timeline("Toast");
                TutorialToastUIBhv toastBhv = toast.AddComponent<TutorialToastUIBhv>();
                Set(toastBhv, "m_toastDirector", director);
                Set(toastBhv, "m_buttonPrompt", Child(toast, "ButtonPrompt"));
                Loaded(toast);
            });
        }

        // The tutorial screen a pop-up tutorial opens: the list of tutorials seen (an option template) and the one shown.
        private static GameObject TutorialArchive() => Player.CreatePrefab("TutorialArchive", go =>
        {
            go.AddComponent<RectTransform>();
            UiScreenBhv screen = go.AddComponent<UiScreenBhv>();
            TutorialArchiveWidgetBhv archive = go.AddComponent<TutorialArchiveWidgetBhv>();
            Set(archive, "m_screenBhv", screen);
            Set(archive, "m_dataContextBhv", go.AddComponent<DataContextBhv>());
            ScrollRect options = Child(go, "Options").AddComponent<ScrollRect>();
            GameObject container = Child(options.gameObject, "Container");
            container.AddComponent<RectTransform>();
            container.AddComponent<ContentSizeFitter>();
            options.content = container.GetComponent<RectTransform>();
            Set(archive, "m_tutorialOptionScroll", options);
            Set(archive, "m_tutorialOptionContainer", container.transform);
            GameObject option = Child(container, "Option");
            option.AddComponent<RectTransform>();
            option.AddComponent<DataContextBhv>();
            option.AddComponent<HorizontalLayoutGroup>();
            HighlightableIconButtonBhv button = option.AddComponent<HighlightableIconButtonBhv>();
            Set(button, "m_button", option.AddComponent<Button>());
            Set(button, "m_highlightCanvasGroup", Child(option, "Highlight").AddComponent<CanvasGroup>());
            Child(option, "Notification");
            Child(option, "Title").AddComponent<TextMeshProUGUI>();
            Set(option.AddComponent<TutorialArchiveOptionBhv>(), "m_parentScreenBhv", archive);
            Set(archive, "m_baseTutorialOption", option);
            GameObject info = Child(go, "Info");
            info.AddComponent<RectTransform>();
            Set(archive, "m_infoContainer", info);
            Set(archive, "m_infoScroll", Child(info, "Scroll").AddComponent<ScrollRect>());
            Set(archive, "m_tutorialImage", Child(info, "Image").AddComponent<Image>());
            Set(archive, "m_scrollLayoutElement", Child(info, "Layout").AddComponent<LayoutElement>());
            Set(archive, "m_tutorialImageDatabase", ScriptableObject.CreateInstance<ResourceDatabaseTutorialTypeImage>());
            Set(archive, "m_videoPlayer", Child(go, "Video").AddComponent<UnityEngine.Video.VideoPlayer>());
            Player.AddPersistentListener(Child(go, "CloseButton").AddComponent<Button>().onClick, screen.TryCloseScreen);
            Loaded(go);
        });

        // ---- Combat: a battle on the road, its results, back to DRIVING ----

        // The enemies of the road's battles (their data ships in Excel/combat.Group.csv): each one's actor resource with a blank
        // art prefab and its one skill; the combat scene, the arena the battles are fought in, and the results scene.
        private static void RegisterCombat()
        {
            RegisterEnemy("enemy_a", "claw");
            RegisterEnemy("boss_a_actor", "crush");
            // The loot's item as the loot screen shows it: its resource with a blank icon, and the currency background (each with the
            // director an inventory plays on a new item).
            var gold = Named(ScriptableObject.CreateInstance<Assets.Code.Item.ResourceItem>(), "gold");
            gold.m_iconPrefab = new AssetReferenceGameObject("Items/Icons/gold.prefab");
            StandInCatalog.Register("Items/Icons/gold.prefab", Player.CreatePrefab("gold_icon", icon => { icon.AddComponent<RectTransform>(); icon.AddComponent<PlayableDirector>(); Set(icon.AddComponent<Assets.Code.Utils.Behaviors.VariableAppearanceBhv>(), "m_base", IconImage(icon, "gold")); }), "Items/Icons/gold.prefab");
            StandInCatalog.Register("Assets/Resources/Items/gold.asset", gold, BaseGameLabel);
            StandInCatalog.Register("Items/Backgrounds/currency.prefab", ItemBackground("currency"));
            foreach (string scene in new[] { CombatScenarioData.SCENE_NAME_COMBAT, "combat_arena_road", "combat_results" }) StandInCatalog.RegisterScene(scene);
            Player.RegisterScene(CombatScenarioData.SCENE_NAME_COMBAT, BuildCombat);
            Player.RegisterScene("combat_arena_road", () => { }); // the battle's backdrop: art only
            Player.RegisterScene("combat_results", BuildCombatResults);
            RegisterTokens();
        }

        // An enemy (its data in Excel): its actor resource with a blank art prefab and its skills, each presented in line.
        private static void RegisterEnemy(string enemyId, params string[] skillIds)
        {
            string art = $"Actors/{enemyId}_art.prefab";
            StandInCatalog.Register(art, Player.CreatePrefab(enemyId + "_art", go => go.AddComponent<Assets.Code.Combat.Signals.BoneRemapping>()), art);
            var enemy = Named(ScriptableObject.CreateInstance<ResourceActor>(), enemyId);
            Set(enemy, "m_PrefabReference", new AssetReferenceGameObject(art));
            foreach (string skillId in skillIds) enemy.m_StartingCombatSkills.Add(InLineSkill(skillId));
            StandInCatalog.Register($"Assets/Resources/Actors/{enemyId}.asset", enemy, BaseGameLabel);
        }

        // ---- Battle modifier: Coast's guardian battle's modifier (its data in Excel/coast_modifier.Group.csv) ----

        // The battle modifiers' resources, read by their library (the combat screen's icon) and the combat presentation (the battle
        // start stamp's sound): the guardian battle's `coast_guardian`, a blank icon and no sound of its own.
        private static Assets.Code.Combat.BattleModifier.ResourceDatabaseBattleModifier s_battleModifierDatabase;

        private static Assets.Code.Combat.BattleModifier.ResourceDatabaseBattleModifier BattleModifierDatabase()
        {
            if (s_battleModifierDatabase != null) return s_battleModifierDatabase;
            var modifier = Named(ScriptableObject.CreateInstance<Assets.Code.Combat.BattleModifier.ResourceBattleModifier>(), "coast_guardian");
            modifier.m_modifierIcon = Named(Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero), "coast_guardian_icon");
            return s_battleModifierDatabase = Database<Assets.Code.Combat.BattleModifier.ResourceDatabaseBattleModifier, Assets.Code.Combat.BattleModifier.ResourceBattleModifier>(modifier);
        }

        // The scene manager's data: the combat scene loads with the main menu and stays loaded (a battle then only loads its
        // arena), in the combat category with the arenas.
        private static void CombatSceneData(SceneCategorizationData categories, SceneDependancyData dependencies)
        {
            var together = new SceneDependancyData.SceneDependency { loadCondition = SceneDependancyData.SceneDependency.LoadConditions.LoadScenesTogether };
            Set(together, "m_scenesToLoad", new List<string> { "main_menu", CombatScenarioData.SCENE_NAME_COMBAT });
            Set(together, "m_conditionalScenes", new List<string>());
            ((List<SceneDependancyData.SceneDependency>)Get(dependencies, "m_data")).Add(together);
            var combat = new SceneCategorizationData.SceneCategory();
            Set(combat, "m_category", SceneCategories.Combat);
            Set(combat, "m_scenes", new List<string> { CombatScenarioData.SCENE_NAME_COMBAT, "combat_arena_road", "combat_results", BossArena });
            ((List<SceneCategorizationData.SceneCategory>)Get(categories, "m_data")).Add(combat);
            typeof(SceneCategorizationData).GetMethod("OnEnable", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(categories, null); // as the engine enables a loaded asset
        }

        // The combat scene: its installer with the systems it installs, the arena's two team layouts, the presentation and the
        // combat screen under it.
        private static void BuildCombat()
        {
            GameObject installer = new GameObject("CombatSystemsInstaller");
            installer.AddComponent<CombatSystemsInstaller>();
            Child(installer, "BeatMgr").AddComponent<BeatMgr>();
            // The battle's camera, that the actors' screen positions are read through, and the virtual camera that drives it.
            GameObject camera = Child(installer, "Camera");
            camera.tag = "MainCamera";
            camera.AddComponent<Camera>();
            camera.AddComponent<CinemachineBrain>();
            Child(installer, "ArenaCamera").AddComponent<CinemachineVirtualCamera>();
            GameObject arena = Child(installer, "Arena");
            arena.AddComponent<Assets.Code.CommonLogic.ParametersBhv>();
            arena.AddComponent<ArenaBhv>();
            GameObject presentationObject = Child(arena, "CombatPresentation");
            presentationObject.AddComponent<PlayableDirector>();
            CombatPresentationBhv presentation = presentationObject.AddComponent<CombatPresentationBhv>();
            presentationObject.AddComponent<DepthSorterBhv>(); // sorts the actors below it
            for (int team = 0; team < 2; team++)
            {
                GameObject layoutObject = Child(presentationObject, "Team" + team);
                layoutObject.AddComponent<TweenGroup>();
                TeamLayout layout = layoutObject.AddComponent<TeamLayout>();
                Set(layout, "m_TeamIndex", team);
                Set(layout, "m_lineLayoutParent", Child(layoutObject, "InLine").AddComponent<ActorSpacingLayout>());
                Set(layout, "m_zoomInLayoutParent", Child(layoutObject, "ZoomIn").AddComponent<ActorSpacingLayout>());
            }
            CombatBhv combat = Child(presentationObject, "CombatBhv").AddComponent<CombatBhv>();
            Set(presentation, "m_CombatBhv", combat);
            Set(presentation, "m_CombatResultsScene", "combat_results");
            Set(presentation, "m_RefreshSortingBeat", Beat("RefreshSorting"));
            Set(presentation, "m_ResourceDatabaseBattleModifier", BattleModifierDatabase());
            // The intro: it ends at once (the director holds its last frame, so the timeline's signal stops it).
            Set(presentation, "m_DefaultIntroTimeline", SignalTimeline(presentationObject, "Intro", (0, presentationObject.GetComponent<PlayableDirector>().Stop)));
            GameObject ui = Child(presentationObject, "CombatUi");
            CombatUiBhv combatUi = ui.AddComponent<CombatUiBhv>();
            Set(combatUi, "m_combatBhv", combat);
            Parts(combatUi, "m_dataContextBhv", "m_gradientTransform", "m_uiBlockerObj", "m_debugContainer", "m_toastContainer");
            BattleInfoUiBhv battleInfo = Child(ui, "BattleInfo").AddComponent<BattleInfoUiBhv>();
            Set(combatUi, "m_battleInfoBhv", battleInfo);
            CombatDebug(combatUi, battleInfo);
            Set(battleInfo, "m_actorInfoPrefab", ActorInfo(battleInfo.gameObject));
            Parts(battleInfo, "m_DataContextBhv", "m_battleStateGO", "m_RetreatTooltip", "m_roundPlayableDirector", "m_TurnOrderDirector", "m_battleModifierIconGO",
                "m_RetreatButton", "m_battleModifierTooltip", "m_StartTurnShowsDotsBeat", "m_TurnStartSfxBeat", "m_TurnUIUpdateBeat", "m_NewRoundUiBeat", "m_AfterTurnActorInfoBeat", "m_NewRoundTimeline",
                "m_TransitionTimeline", "m_actorInfosCanvasGroup", "m_battleInfoCanvasGroup", "m_moreInfoButtonPrompts", "m_RoundTooltipBhv", "m_RetreatSpawnPosition");
            Set(battleInfo, "m_combatsCompletePool", CombatsComplete(battleInfo.gameObject));
            GameObject torch = Child(battleInfo.gameObject, "Torch"); // hidden until a run shows it
            torch.SetActive(false);
            torch.AddComponent<CanvasGroup>();
            CombatTorchUiBhv torchBhv = torch.AddComponent<CombatTorchUiBhv>();
            Parts(torchBhv, "m_DataContextBhv", "m_torchValueAlpha", "m_barSlider", "m_barSliderLeft", "m_barFill", "m_barFillLeft", "m_tooltipGO", "m_torchFlame", "m_yellowGlowObj", "m_baseRunVfxLoop", "m_darkRunVfxLoop",
                "m_barLeftBurnImage", "m_barRightBurnImage", "m_barMiddleBurnImage", "m_playableDirector", "m_increaseTimeline", "m_decreaseTimeline");
            Set(battleInfo, "m_torchBhv", torchBhv);
            CombatInterfaceBarUiBhv bar = Child(ui, "InterfaceBar").AddComponent<CombatInterfaceBarUiBhv>();
            Set(combatUi, "m_combatInterfaceBarBhv", bar);
            Parts(bar, "m_DataContextBhv", "m_combatSelectOnEmptyBhv", "m_skillPositions", "m_skillNameGO", "m_skillTypeGO", "m_skillInfoGO", "m_HeroDisplay", "m_attackStatsParent", "m_attackStatsHitChanceGO",
                "m_attackStatsDamageGO", "m_attackStatsCritChanceGO", "m_attackStatDirector", "m_EnemyDisplay", "m_enemyNameText", "m_enemyHealthBar", "m_resistancesGO", "m_enemyDataContext",
                "m_EnemyStatsDisplayTimeline", "m_SkillBackground", "m_SkillBarPlayableDirector", "m_ShowSkillBarTimeline", "m_ActivateSkillBarTimeline", "m_StartTurnShowUIBeat", "m_ReshowSkillBarBeat",
                "m_ActivateSkillBarBeat", "m_combatSkillBanner", "m_TopBarTooltip", "m_skillDistanceText", "m_academicViewButtonPrompt", "m_enemyBlessingObj", "m_enemyNameVfxContainer", "m_blessedEnemyNameVfx", "m_enemyResistHighlighter");
            ((Component)Get(bar, "m_enemyNameText")).gameObject.AddComponent<LayoutElement>();
            Set(bar, "m_skillTargetLabelPool", Pool(Child(bar.gameObject, "SkillTargetLabels"), "SkillTargetLabel"));
            Parts((Component)Get(bar, "m_combatSkillBanner"), "m_dataContextBhv", "m_activeObject", "m_alwaysInputControllerLegendObj", "m_HideNoZoomBeat");
            // The skill's launch and target ranks: a group of four rank icons with the links between them.
            SkillPositionUiBhv positions = bar.transform.Find("skillPositions").GetComponent<SkillPositionUiBhv>();
            Set(positions, "m_skillPositionMaxIconCount", 4);
            Parts(positions, "m_skillPositionGroups");
            foreach (string prefab in new[] { "m_skillPositionGroupPrefab", "m_skillPositionIconPrefab", "m_skillPositionLinkPrefab" })
                Set(positions, prefab, Player.CreatePrefab(prefab.Substring(2), go => { go.AddComponent<RectTransform>(); if (prefab != "m_skillPositionGroupPrefab") go.AddComponent<Image>(); }));
            // The skill bar: a button for each skill the current hero can use, a click selecting it.
            GameObject skills = Child(bar.gameObject, "SkillSelection");
            skills.AddComponent<RectTransform>();
            SkillSelectionBhv skillSelection = skills.AddComponent<SkillSelectionBhv>();
            Set(skillSelection, "m_Type", SkillSelectionType.EQUIPPED_COMBAT);
            Set(skillSelection, "m_SkillButtonPrefab", Player.CreatePrefab("SkillButton", button =>
            {
                button.AddComponent<RectTransform>();
                SelectableSkillButton skill = button.AddComponent<SelectableSkillButton>();
                Parts(skill, "m_OverlaySelectedImage", "m_OverlayHoveredImage", "m_SkillImage", "m_bgImage", "m_cooldownImage", "m_canvasGroup");
                Loaded(button);
            }));
            Set(bar, "m_skillSelectionBhv", skillSelection);
            // The pass button beside the skills, shown on a hero's turn: a click passes it.
            GameObject pass = Child(bar.gameObject, "PassTurnButton");
            pass.AddComponent<RectTransform>();
            pass.AddComponent<Button>();
            Set(skillSelection, "m_passTurnButtonBhv", pass.AddComponent<PassTurnButtonBhv>());
            ModeAudio(installer, (typeof(Assets.Code.Audio.Narration.CombatNarrationBhv), null), (typeof(Assets.Code.Audio.Ambience.CombatAmbienceBhv), "event:/ambience/combat"), (typeof(Assets.Code.Audio.Ambience.CombatResultsAmbienceBhv), "event:/ambience/combat_results"));
            CombatViews(combatUi, battleInfo);
            Loaded(installer);
        }

        // The bar shown over each actor in battle (the template of the battle info's pool): its health and stress bars, token,
        // dot and turn indicator pools, its hitbox.
        private static GameObject ActorInfo(GameObject parent)
        {
            GameObject info = Child(parent, "ActorInfo");
            info.AddComponent<RectTransform>();
            ActorInfoUiBhv infoBhv = info.AddComponent<ActorInfoUiBhv>();
            Parts(infoBhv, "m_DataContextBhv", "m_LivingPanelGO", "m_characterHitboxBhv", "m_healthNotch", "m_HealthBar", "m_HealthBarObj", "m_StressBar", "m_DotPanel", "m_hoverInfoPanel", "m_modelHighlightGroup", "m_affinityChangeBhv");
            Parts((Component)Get(infoBhv, "m_HealthBar"), "m_Slider", "m_BackSlider", "m_BackSliderFill", "m_healPreviewLabel");
            Component stress = (Component)Get(infoBhv, "m_StressBar");
            Parts(stress, "m_root", "m_stressPipContainer");
            Set(stress, "m_stressPipPrefab", Player.CreatePrefab("StressPip", pip => { pip.AddComponent<RectTransform>(); pip.AddComponent<Image>(); }));
            StressPips(stress);
            // The hitbox the player clicks to pick the actor as a skill's target.
            Component hitbox = (Component)Get(infoBhv, "m_characterHitboxBhv");
            hitbox.gameObject.AddComponent<Button>();
            Parts(hitbox, "m_hitboxImage", "m_highlight");
            foreach (string pool in new[] { "m_TokenPoolBhv", "m_turnRemainingIndicatorPool", "m_dotPoolBhv" }) Set(infoBhv, pool, Pool(Child(info, pool.Substring(2)), pool.Substring(2) + "Item"));
            foreach (string sizes in new[] { "m_hitboxSizes", "m_healthBarSizes", "m_modelHighlightSizes" }) Set(infoBhv, sizes, new List<Vector2> { Vector2.one, Vector2.one, Vector2.one, Vector2.one });
            return info;
        }

        // The combat beats (each a wait of no length) in the one beat group the presentation loads by label.
        private static CombatBeatGroup s_beats;

        private static CombatBeat Beat(string name)
        {
            if (s_beats == null)
            {
                s_beats = Named(ScriptableObject.CreateInstance<CombatBeatGroup>(), "Beats");
                StandInCatalog.Register("CombatBeats/Beats.asset", s_beats, "CombatBeats");
            }
            var beat = Named(ScriptableObject.CreateInstance<CombatBeatWait>(), name);
            Set(beat, "m_BeatGroup", s_beats);
            ((List<CombatBeat>)Get(s_beats, "m_Beats")).Add(beat);
            return beat;
        }

        // The named serialized references of a scene script, each a blank placeholder of the field's type under it: a child
        // object, a component on a child of its own, a director, a timeline or a beat.
        private static void Parts(Component target, params string[] fields)
        {
            foreach (string field in fields)
            {
                FieldInfo info = null;
                for (Type t = target.GetType(); info == null && t != null; t = t.BaseType) info = t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                Type type = info.FieldType;
                string name = field.Substring(2);
                object value;
                if (type == typeof(GameObject)) value = Child(target.gameObject, name);
                else if (type == typeof(PlayableDirector)) value = Director(target.gameObject, name);
                else if (typeof(PlayableAsset).IsAssignableFrom(type)) value = Timeline(name);
                else if (typeof(CombatBeat).IsAssignableFrom(type)) value = Beat(name);
                else if (type == typeof(Transform)) value = Child(target.gameObject, name).transform;
                else
                {
                    GameObject part = Child(target.gameObject, name);
                    if ((type.Namespace ?? "").StartsWith("Assets.Code.UI") || type.Namespace == "UnityEngine.UI" || type.Namespace == "TMPro" || type == typeof(CanvasGroup)) part.AddComponent<RectTransform>(); // a UI element
                    value = part.AddComponent(type);
                }
                info.SetValue(target, value);
            }
        }

        // The loot screen the results show: the looted items in their container, the take all button (into the player's
        // inventory, then onward) and the onward button.
        private static void CombatScreens(CommonUiBhv common) => Set(common, "m_lootPrefab", Player.CreatePrefab("LootScreen", go =>
        {
            go.AddComponent<RectTransform>();
            go.AddComponent<PlayableDirector>().extrapolationMode = DirectorWrapMode.None;
            UiScreenBhv screen = go.AddComponent<UiScreenBhv>();
            go.AddComponent<DataContextBhv>();
            GameObject container = Child(go, "Items");
            container.AddComponent<RectTransform>();
            var items = container.AddComponent<Assets.Code.UI.Items.LootInventoryItemContainerBhv>();
            Parts(items, "m_containerRect", "m_filtersParent", "m_pooledListBhv");
            GameObjectPoolBhv slots = Child(container, "Slots").AddComponent<GameObjectPoolBhv>();
            slots.prefab = Player.CreatePrefab("LootSlot", slot =>
            {
                slot.AddComponent<RectTransform>();
                slot.AddComponent<CanvasGroup>();
                slot.AddComponent<ItemTooltipBhv>();
                var item = slot.AddComponent<Assets.Code.UI.Items.LootInventoryItemBhv>();
                Set(item, "m_emptyItemBackgroundPrefab", Player.CreatePrefab("EmptySlot", empty => empty.AddComponent<RectTransform>()));
                Parts(item, "m_itemQtyGO", "m_itemInteractivityOverlayGO", "m_itemHoverOverlay", "m_selectable", "m_dataContextBhv");
                item.transform.Find("itemQtyGO").gameObject.AddComponent<TextMeshProUGUI>();
                Loaded(slot);
            });
            Set(items, "m_gameObjectPoolBhv", slots);
            var inventory = go.AddComponent<LootInventoryWidgetBhv>();
            Set(inventory, "m_screenBhv", screen);
            Set(inventory, "m_itemContainerBhv", items);
            var loot = go.AddComponent<LootScreenWidgetBhv>();
            Set(loot, "m_screenBhv", screen);
            Set(loot, "m_dataContextBhv", go.GetComponent<DataContextBhv>());
            Set(loot, "m_itemContainerBhv", items);
            Set(loot, "m_playableDirector", go.GetComponent<PlayableDirector>());
            Parts(loot, "m_inventoryInTimeline", "m_inventoryInOnOpenTimeline", "m_inventoryOutTimeline", "m_loopingTimeline", "m_masteryPointTextObj", "m_torchGainTextObj", "m_coachStatGainTextObj",
                "m_hudButtons", "m_questCenterImage", "m_titleCanvas", "m_titleText", "m_takeAllBtnMask", "m_takeAllBtnSheen");
            Set(loot, "m_unlockedSkillsPool", Pool(Child(go, "UnlockedSkills"), "UnlockedSkill"));
            LootTransitions(loot);
            var controller = go.AddComponent<Assets.Code.UI.Controllers.LootUiControllerBhv>();
            Set(loot, "m_lootController", controller);
            Set(controller, "m_screenBhv", screen);
            Set(controller, "m_itemContainerBhv", items);
            Set(controller, "m_lootScreenWidget", loot);
            foreach (var (field, name, handler) in new (string, string, UnityEngine.Events.UnityAction)[] { ("m_takeAllBtn", "TakeAllButton", controller.ButtonTakeAll), ("m_onwardBtn", "OnwardButton", controller.ButtonClose) })
            {
                Button button = Child(go, name).AddComponent<Button>();
                Player.AddPersistentListener(button.onClick, handler);
                Set(controller, field, button);
            }
            Parts(controller, "m_inventoryFullTooltip");
            Loaded(go);
        }));

        // The results scene: the results presentation that registers itself with the combat presentation, the party shown at
        // its spawn positions, and its timeline, held at the loot display until the loot is shown, then ended.
        private static void BuildCombatResults()
        {
            GameObject root = new GameObject("CombatResults");
            PlayableDirector director = root.AddComponent<PlayableDirector>();
            CombatResultsPresentationBhv results = root.AddComponent<CombatResultsPresentationBhv>();
            root.AddComponent<Assets.Code.Presentation.PartyPresentationBhv>();
            GameObject positions = Child(root, "SpawnPositions");
            var spots = new Transform[4];
            for (int i = 0; i < spots.Length; i++) spots[i] = Child(positions, "Spawn" + i).transform;
            Set(positions.AddComponent<Assets.Code.Presentation.SpawnPositions>(), "m_SpawnPositions", spots);
            director.playableAsset = SignalTimeline(root, "Results", (0, results.PauseTimeline), (1, director.Stop));
            Loaded(root);
        }

        // A timeline whose marker track emits a signal at each time, and the signal receiver on the director's object that
        // invokes the signal's reaction.
        private static TimelineAsset SignalTimeline(GameObject directorObject, string name, params (double time, UnityEngine.Events.UnityAction reaction)[] signals)
        {
            TimelineAsset timeline = Timeline(name);
            var track = ScriptableObject.CreateInstance<MarkerTrack>();
            Set(track, "m_Parent", timeline);
            Set(timeline, "m_MarkerTrack", track);
            SignalReceiver receiver = directorObject.GetComponent<SignalReceiver>() ?? directorObject.AddComponent<SignalReceiver>();
            var markers = new List<Marker>();
            foreach (var (time, reaction) in signals)
            {
                var emitter = ScriptableObject.CreateInstance<SignalEmitter>();
                emitter.time = time;
                emitter.asset = Named(ScriptableObject.CreateInstance<SignalAsset>(), name + time);
                markers.Add(emitter);
                var unityEvent = new UnityEngine.Events.UnityEvent();
                Player.AddPersistentListener(unityEvent, reaction);
                receiver.AddReaction(emitter.asset, unityEvent);
            }
            Set(track, "m_Markers", markers);
            return timeline;
        }

        // A stop's ground and what it does when the stagecoach reaches it: the boss select at the start stop, the enter-node
        // screen and hero select at the hero select stop. Its trigger collider is the tile's ground box, so the horses' ground
        // rays meet it at the ground's height.
        private static void Stop(Assets.Code.Map.Generation.TileNodeBhv tile, Assets.Code.Map.Generation.NodeType node)
        {
            BoxCollider trigger = tile.GetComponent<BoxCollider>();
            trigger.center = new Vector3(0f, -0.5f, 0f);
            trigger.size = new Vector3(Assets.Code.Game.GameConstants.TILE_SIZE, 1f, Assets.Code.Game.GameConstants.TILE_SIZE);
            if (node == Assets.Code.Map.Generation.NodeType.BOSS_SELECT)
                Child(tile.gameObject, "BossSelect").AddComponent<Assets.Code.Map.Triggers.TriggerShowBossSelect>();
            else if (node == Assets.Code.Map.Generation.NodeType.HERO_SELECT)
                Set(Child(tile.gameObject, "HeroSelect").AddComponent<Assets.Code.Map.Triggers.TriggerGameModeBhv>(), "m_SetGameModeType", new Assets.Code.Game.SelectionGameModeType(Assets.Code.Game.GameModeType.HERO_SELECT));
        }

        // A tile's ground: a box one tile wide whose top is the road's height, that the horses' rays land on.
        private static void Ground(GameObject tile)
        {
            BoxCollider ground = Child(tile, "Ground").AddComponent<BoxCollider>();
            ground.center = new Vector3(0f, -0.5f, 0f);
            ground.size = new Vector3(Assets.Code.Game.GameConstants.TILE_SIZE, 1f, Assets.Code.Game.GameConstants.TILE_SIZE);
        }

        // The coach's body, which enters the stops' triggers (the Rigidbody is on the stagecoach), on a layer the ground rays ignore.
        private static void CoachBody(GameObject stagecoach)
        {
            GameObject body = Child(stagecoach, "Body");
            body.layer = 2;
            BoxCollider box = body.AddComponent<BoxCollider>();
            box.center = new Vector3(0f, 0.5f, 0f);
            box.size = new Vector3(2f, 2f, 4f);
        }

        // The first region's last stops: hero select, where the party is picked, then the inn.
        private static Assets.Code.Map.Generation.SelectionNodeType[] FirstRegionEndStops() => new[]
        {
            new Assets.Code.Map.Generation.SelectionNodeType(Assets.Code.Map.Generation.NodeType.HERO_SELECT),
            new Assets.Code.Map.Generation.SelectionNodeType(Assets.Code.Map.Generation.NodeType.INN),
        };

        private static TimelineAsset Timeline(string name)
        {
            var timeline = ScriptableObject.CreateInstance<TimelineAsset>();
            timeline.name = name;
            return timeline;
        }

        // A press-and-hold's timeline: a blank clip of half a second, the hold's length.
        private static TimelineAsset HoldTimeline(string name)
        {
            TimelineAsset timeline = Timeline(name);
            timeline.CreateTrack<ControlTrack>(null, "Fill").CreateClip<ControlPlayableAsset>().duration = 0.5;
            return timeline;
        }

        private static ScreenResolutions Resolutions(params (int width, int height)[] sizes)
        {
            var resolutions = ScriptableObject.CreateInstance<ScreenResolutions>();
            resolutions.screenResolutions = new List<ScreenResolution>();
            foreach (var (width, height) in sizes)
            {
                var resolution = ScriptableObject.CreateInstance<ScreenResolution>();
                resolution.width = width;
                resolution.height = height;
                resolutions.screenResolutions.Add(resolution);
            }
            return resolutions;
        }

        private static GameObject Child(GameObject parent, string name)
        {
            var child = new GameObject(name);
            child.transform.SetParent(parent.transform, false);
            return child;
        }

        private static PlayableDirector Director(GameObject parent, string name = "Director")
        {
            var director = Child(parent, name).AddComponent<PlayableDirector>();
            director.extrapolationMode = DirectorWrapMode.None; // stops (and tells its listeners) at the end of what it plays
            director.playableAsset = Timeline("Empty");
            return director;
        }

        // A reference to an event of the shipped banks: FMOD Studio gives each path its GUID (the FMOD stand-in's banks
        // give the one BankState.MakeGuid makes).
        private static EventReference Event(string path) => new EventReference { Guid = FMOD.Studio.BankState.MakeGuid(path) };
        // Sets each name's "m_<name>EventRef" to the event at prefix + name.
        private static void Events(object o, string prefix, params string[] names) { foreach (string n in names) Set(o, $"m_{n}EventRef", Event(prefix + n)); }

        private static object Get(object target, string name) =>
            target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(target);

        // What the engine's loading does with a serialized field.
        internal static void Set(object target, string name, object value)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo field = t.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (field != null) { field.SetValue(target, value); return; }
            }
            throw new MissingFieldException(target.GetType().Name, name);
        }

        // ---- Driving (a new run from the main menu to DRIVING): the run's systems, MainScene and the region's tiles ----

        // The main menu's new game and continue sounds.
        private static void DrivingAudioPaths(object mainMenu)
        {
            Set(mainMenu, "m_mainMenuNewGameEventRef", Event("event:/ui/main_menu/new_game"));
            Set(mainMenu, "m_mainMenuContinueGameEventRef", Event("event:/ui/main_menu/continue_game"));
        }

        // The systems installed once the main menu is left.
        private static void RegisterDrivingSystems()
        {
            System<PopTextManager>((s, go) =>
            {
                PopTextInstanceBhv text = Player.CreatePrefab("PopText", p => { p.AddComponent<PopTextInstanceBhv>(); Loaded(p); }).GetComponent<PopTextInstanceBhv>();
                foreach (string prefab in new[] { "m_DefaultPrefab", "m_DefaultDotPrefab", "m_DefaultResistPrefab", "m_DefaultImmunePrefab" }) Set(s, prefab, text);
                StressPopTexts(s);
                Set(s, "m_StaticTypeInLinePrefabs", new PopTextInstanceBhv[EffectDisplayType.GetFilteredCount(EffectDisplayType.FILTER_PREDICATE_IS_STATIC)]);
                Set(s, "m_PooledStorageTransform", Child(go, "Pool").transform);
                // The dots' database, with the bleed dot (its pop text the default one).
                Set(s, "m_DotResourceDatabase", DotDatabase());
                Set(s, "m_AffinityRelationshipDatabase", RelationshipDatabase());
            });
            // The regions the map generates: the first run's, and a later run's.
            System<Assets.Code.Map.BiomeDataMgr>((s, go) => Set(s, "m_biomeDatas", new List<BiomeData> { Ambushes(Biome(BiomeType.VALLEY_INTRO)), ResultsRegion(ValleyRoadEvents(Fork(Biome(BiomeType.VALLEY)))), NextRegion(Biome(BiomeType.FARM)),
                ForestRegion(TypicalRegion(Biome(BiomeType.FOREST))), CityRegion(TypicalRegion(Biome(BiomeType.CITY))), CoastRegion(TypicalRegion(Biome(BiomeType.COAST))), EndRegion(Biome(BiomeType.MOUNTAIN_BRAIN)) }));
            RegisterTiles(BiomeType.VALLEY_INTRO, BiomeType.VALLEY, BiomeType.FARM, BiomeType.FOREST, BiomeType.CITY, BiomeType.COAST, BiomeType.MOUNTAIN_BRAIN);
            RegisterAmbush();
            RegisterValleyRoadEvents();
            RegisterRouteAudio();
            // The road under the stagecoach in each region with no override: stone.
            System<Assets.Code.Map.RoadMaterialMgr>((s, go) => Set(s, "m_biomeDefaults", Array.ConvertAll(new[] { BiomeType.VALLEY_INTRO, BiomeType.VALLEY, BiomeType.FARM, BiomeType.FOREST, BiomeType.CITY, BiomeType.COAST, BiomeType.MOUNTAIN_BRAIN },
                biome => new Assets.Code.Map.RoadMaterialMgr.BiomeDefault { m_biomeType = biome, m_roadMaterialType = new Assets.Code.Map.SelectionRoadMaterialType() })));
        }

        // The stress pop texts' prefab (its first child the part shown only while the story screen is), the static prefab of the
        // stress damage and heal types.
        private static void StressPopTexts(PopTextManager s)
        {
            PopTextInstanceBhv stress = Player.CreatePrefab("PopTextStress", p => { p.AddComponent<PopTextInstanceBhv>(); Child(p, "Comic"); Loaded(p); }).GetComponent<PopTextInstanceBhv>();
            var prefabs = (PopTextInstanceBhv[])Get(s, "m_StaticTypePrefabs");
            for (int i = 0; i < prefabs.Length; i++)
            {
                EffectDisplayType type = EffectDisplayType.GetFilteredTypeFromIndex(EffectDisplayType.FILTER_PREDICATE_IS_STATIC, i);
                if (type == EffectDisplayType.STRESS_DAMAGE || type == EffectDisplayType.STRESS_HEAL) prefabs[i] = stress;
            }
        }

        // The scene manager's data: the main menu loads with MainScene (the map the run drives on, whose mode takes over from
        // the menu's when it is set), each in its category.
        private static void DrivingSceneData(SceneCategorizationData categories, SceneDependancyData dependencies)
        {
            var together = new SceneDependancyData.SceneDependency { loadCondition = SceneDependancyData.SceneDependency.LoadConditions.LoadScenesTogether };
            Set(together, "m_scenesToLoad", new List<string> { "main_menu", "MainScene" });
            Set(together, "m_conditionalScenes", new List<string>());
            ((List<SceneDependancyData.SceneDependency>)Get(dependencies, "m_data")).Add(together);
            var data = new List<SceneCategorizationData.SceneCategory>();
            foreach (var (category, scene) in new[] { (SceneCategories.Loading, "Loading"), (SceneCategories.FrontEnd, "main_menu"), (SceneCategories.Driving, "MainScene") })
            {
                var entry = new SceneCategorizationData.SceneCategory();
                Set(entry, "m_category", category);
                Set(entry, "m_scenes", new List<string> { scene });
                data.Add(entry);
            }
            Set(categories, "m_data", data);
            typeof(SceneCategorizationData).GetMethod("OnEnable", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(categories, null); // as the engine enables a loaded asset
        }

        private static void RegisterDrivingScene()
        {
            StandInCatalog.RegisterScene("MainScene");
            Player.RegisterScene("MainScene", BuildMainScene);
        }

        // MainScene: the driving installer with the map and its systems, the camera the map culls from.
        private static void BuildMainScene()
        {
            GameObject installer = new GameObject("DrivingSystemsInstaller");
            installer.AddComponent<Assets.Systems.Installers.DrivingSystemsInstaller>();
            GameObject camera = Child(installer, "DrivingCamera");
            camera.AddComponent<Camera>();
            // The HUD ahead of the map: at quit the scene's objects go in order, so the HUD (and the route indicators it pools)
            // is shut down before the map unloads, which would otherwise recycle them after the audio system is released.
            GameUi(Child(installer, "GameUI"));
            GameObject mapObject = Child(installer, "MapMgr");
            mapObject.AddComponent<Assets.Code.Game.DrivingSimulationBhv>();
            Minimap(mapObject.AddComponent<Assets.Code.Map.Minimap.MinimapMgrBhv>());
            Assets.Code.Map.MapMgrBhv map = mapObject.AddComponent<Assets.Code.Map.MapMgrBhv>();
            Set(map, "m_camGameObj", camera);
            Set(map, "m_stageCoachPrefab", Stagecoach());
            Set(map, "m_generationData", Named(ScriptableObject.CreateInstance<Assets.Code.Map.Generation.MapGenerationData>(), "MapGenerationData"));
            Set(map, "m_intersectionData", Intersections());
            Objects(Child(installer, "DrivingUI").AddComponent<Assets.Code.UI.Managers.DrivingUiBhv>(), "m_drivingUIObj");
            // The lighting stack the regions push their lighting on while driving.
            Set(Child(installer, "DrivingLighting").AddComponent<Assets.Code.Rendering.Lighting.EnvironmentEffectsStackBhv>(), "m_ActiveGameMode", new Assets.Code.Game.SelectionGameModeType(Assets.Code.Game.GameModeType.DRIVING));
            ModeAudio(installer, (typeof(Assets.Code.Audio.Narration.DrivingNarrationBhv), null), (typeof(Assets.Code.Audio.Ambience.DrivingAmbienceBhv), "event:/ambience/driving"));
            StagecoachSfx(installer);
            NodeBark(installer);
            Loaded(installer);
        }

        // The driving HUD: its widgets as blank scene objects.
        private static void GameUi(GameObject go)
        {
            var ui = go.AddComponent<Assets.Code.Game.GameUIBhv>();
            Set(ui, "m_DataContextBhv", go.AddComponent<DataContextBhv>());
            go.AddComponent<CanvasGroup>();
            Objects(ui, "m_heroRibbonContainer", "m_drivingPetIcon", "m_toastContainer", "m_doomMeterWidget", "m_stageCoachStatsBhv", "m_biomePanelDirector",
                "m_lastChanceTrophyDirector", "m_objectiveCompleteToast", "m_labelContainer", "m_regionProgressLabel", "m_autosaveThrobberObj", "m_stageCoachTorch",
                "m_coachClickToDrive", "m_biomeGoalMutatorName", "m_biomeGoalMutatorInfo", "m_biomePanelMutatorContainer", "m_biomePanelGoalContainer", "m_biomePanelNotification",
                "m_SelectOnEmptyFallbackObject", "m_biomeGoalTextRewardObj", "m_biomeGoalRewardItem", "m_biomeGoalPanelCanvasGroup", "m_biomeGoalBtn", "m_minimapBtn", "m_inventoryBtn",
                "m_stageCoachBtn");
            Objects(ui, "m_doomMeterContainerCanvas"); // raised above the player's inventory while it is open (the hospital opens it)
            RouteIndicators(ui);
            Objects(ui, "m_drivingVignette"); // the torch's vignette, put out under a region gate's title
            foreach (string tooltip in new[] { "m_loathing", "m_wheels", "m_shields", "m_pet" }) Set(ui, tooltip, Child(go, tooltip.Substring(2)).AddComponent<TextTooltipBhv>());
            Set(ui, "m_lootToastPool", Pool(Child(go, "LootToasts"), "LootToast"));
            LootToast((GameObjectPoolBhv)Get(ui, "m_lootToastPool"));
            GameObject biomePanel = ((Component)Get(ui, "m_biomePanelDirector")).gameObject;
            biomePanel.AddComponent<RectTransform>();
            biomePanel.AddComponent<VerticalLayoutGroup>();
            Objects((Component)Get(ui, "m_biomeGoalRewardItem"), "m_hoverOverlay", "m_backgroundImage", "m_borderImage", "m_itemIcon", "m_itemTooltipBhv"); // shown with the region goal's item reward
            // The ribbons' places for a party of one to four heroes (each a place for every ribbon, as the code reads them).
            var ribbons = (Component)Get(ui, "m_heroRibbonContainer");
            Set(ribbons, "m_heroRibbonPositions", new List<Assets.Code.UI.Banter.HeroRibbonContainerBhv.Vector2ListWrapper>(Array.ConvertAll(new[] { 1, 2, 3, 4 },
                _ => new Assets.Code.UI.Banter.HeroRibbonContainerBhv.Vector2ListWrapper { m_vectorList = new List<Vector2>(new Vector2[4]) })));
            Objects(ribbons, "m_heroRibbonCanvas", "m_ribbonPromptIndicator");
            HeroRibbons(ui, ribbons);
            Objects((Component)Get(ui, "m_objectiveCompleteToast"), "m_toastDirector", "m_buttonPrompt");
            Component torch = (Component)Get(ui, "m_stageCoachTorch");
            torch.gameObject.AddComponent<RectTransform>();
            Objects(torch, "m_DataContextBhv", "m_hoverState", "m_tooltipDataContext", "m_rootCanvas", "m_coachPopTextDirector");
            Objects((Component)Get(ui, "m_coachClickToDrive"), "m_rootCanvas", "m_mouseDrivingClickObj", "m_nonMouseDrivingClickObj");
            Objects((Component)Get(ui, "m_doomMeterWidget"), "m_doomNotchObject", "m_tooltipBhv", "m_maxLoathingDirector");
            DoomMeter((Component)Get(ui, "m_doomMeterWidget"));
            Objects((Component)Get(ui, "m_stageCoachStatsBhv"), "m_wheelPipObj", "m_armorPipObj", "m_wheelTooltipBhv", "m_armorTooltipBhv");
            Objects((Component)Get(ui, "m_drivingPetIcon"), "m_petIcon", "m_tooltipBhv");
            PetIconPlaces((Component)Get(ui, "m_drivingPetIcon"));
            HeroGoals(ui);
        }

        // ---- Heroes' run goals ----

        // The region panel's hero goals: one entry a party place (its goal text, candle score and completed checkmark; blank art),
        // the completed goal's toast (its portrait's data context) and the minimap's inkfire the panel hides.
        private static void HeroGoals(Assets.Code.Game.GameUIBhv ui)
        {
            GameObject panel = ((Component)Get(ui, "m_biomePanelDirector")).gameObject;
            var goals = new List<GameObject>();
            for (int i = 0; i < 4; i++)
            {
                GameObject entry = Child(panel, "HeroGoal" + i);
                var goal = entry.AddComponent<Assets.Code.UI.BiomePanelHeroGoalBhv>();
                Set(goal, "m_dataContextBhv", entry.AddComponent<DataContextBhv>());
                Objects(goal, "m_completedCheckmarkObj", "m_goalText");
                entry.SetActive(false);
                goals.Add(entry);
            }
            Set(ui, "m_heroObjectiveObjects", goals);
            ((Component)Get(ui, "m_objectiveCompleteToast")).gameObject.AddComponent<DataContextBhv>();
            if (Get(ui, "m_minmapInkfire") == null) Objects(ui, "m_minmapInkfire");
        }

        // Scene objects for the named serialized fields: a child holding the field's component (a blank object for a GameObject or
        // Transform, a director with an empty timeline, a timeline for a playable asset).
        private static void Objects(Component owner, params string[] fields)
        {
            foreach (string name in fields)
            {
                Type type = null;
                for (Type t = owner.GetType(); type == null && t != null; t = t.BaseType)
                    type = t.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)?.FieldType;
                string child = name.Substring(2);
                Set(owner, name, type == typeof(GameObject) ? Child(owner.gameObject, child) : type == typeof(Transform) ? Child(owner.gameObject, child).transform
                    : typeof(PlayableAsset).IsAssignableFrom(type) ? Timeline(child) : type == typeof(PlayableDirector) ? Director(owner.gameObject, child)
                    : (object)Child(owner.gameObject, child).AddComponent(type));
            }
        }

        // A region's generation data: its type, the labels its tiles are found under, and its stops' generation (rows, stops a
        // row, the stop it ends at).
        private static BiomeData Biome(BiomeType type)
        {
            var biome = Named(ScriptableObject.CreateInstance<BiomeData>(), type.GetName());
            Set(biome, "m_type", new SelectionBiomeType(type));
            Set(biome, "m_addressableLabels", new Assets.Code.Resource.AddressableLabelsValue(new[] { "ENV_" + type.GetName() }));
            var nodes = Named(ScriptableObject.CreateInstance<NodeGenData>(), type.GetName() + "NodeGen");
            Set(nodes, "m_numberOfRows", new Assets.Code.Math.RangeI(3, 3));
            Set(nodes, "m_startNode", new Assets.Code.Map.Generation.SelectionNodeType(Assets.Code.Map.Generation.NodeType.BOSS_SELECT));
            Set(nodes, "m_endNodes", new[] { new Assets.Code.Map.Generation.SelectionNodeType(Assets.Code.Map.Generation.NodeType.INN) });
            if (type == BiomeType.VALLEY_INTRO) Set(nodes, "m_endNodes", FirstRegionEndStops());
            // After the first run, the region starts at the Altar of Hope: a run begun with no candles skips it for boss select.
            if (type == BiomeType.VALLEY) Set(nodes, "m_startNode", new Assets.Code.Map.Generation.SelectionNodeType(Assets.Code.Map.Generation.NodeType.ALTAR_OF_HOPE));
            // Between its first and last stop, caches only.
            var limits = new Assets.Code.Map.Generation.NodeBankLimitsBiome();
            foreach (FieldInfo field in limits.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
                if (field.FieldType == typeof(Assets.Code.Math.RangeI)) field.SetValue(limits, new Assets.Code.Math.RangeI(field.Name == "m_caches" ? 1 : 0, field.Name == "m_caches" ? 1 : 0));
            Set(nodes, "m_biomeNodeLimits", limits);
            Set(nodes, "m_numberOfNodesPerRowRandomizer", new Assets.Code.Math.Randomizer.CustomRandomizerInt(Assets.Code.Math.Randomizer.RandomizationType.DICE,
                new List<Assets.Code.Math.Randomizer.ValueWeightInt> { new Assets.Code.Math.Randomizer.ValueWeightInt(1, 1f) }));
            Set(biome, "m_RunLengthNodeGenDatas", new List<NodeGenData> { nodes });
            // Its tiles' rows: every tile of no variation fits every row.
            BiomeRowSet AllRows() { var set = Named(ScriptableObject.CreateInstance<BiomeRowSet>(), "AllRows"); set.rows.Add(new Assets.Code.Math.RangeI(0, 1000)); return set; }
            var rowSets = Named(ScriptableObject.CreateInstance<BiomeRowSetConfiguration>(), type.GetName() + "RowSets");
            rowSets.roadTileRowSets = new List<BiomeRowSet> { AllRows() };
            rowSets.decorTileRowSets = new List<BiomeRowSet> { AllRows() };
            rowSets.skirtTileRowSets = new List<BiomeRowSet> { AllRows() };
            Set(biome, "m_rowSetConfigurations", new List<BiomeRowSetConfiguration> { rowSets });
            // The map around the stagecoach that is kept active: a circle.
            foreach (string shape in new[] { "m_stageCoachActiveShape", "m_drivingActiveShape", "m_executeNodeActiveShape" }) Set(biome, shape, Circle(200f));
            // No road events on its roads (no event, banter, route or ambush density).
            foreach (string events in new[] { "m_objectGenData", "m_banterGenData", "m_routeGenData", "m_ambushGenData" })
                Set(biome, events, new Assets.Code.Map.RoadEvents.RoadEventGenerationData(5f, .2f, 0f, 1.5f, 1.5f));
            // Its lighting: the plainest lighting data.
            var lighting = Named(ScriptableObject.CreateInstance<Assets.Code.Rendering.Lighting.EnvironmentLightingContainer>(), type.GetName() + "Lighting");
            Serialized(Get(lighting, "m_Data"));
            StandInCatalog.Register($"Lighting/{lighting.name}.asset", lighting, lighting.name);
            Set(biome, "m_lightingContainerRef", new[] { new AssetReferenceT<Assets.Code.Rendering.Lighting.EnvironmentLightingContainer>(lighting.name) });
            Serialized(biome);
            return biome;
        }

        // ---- Road ambush: the battle the map places on the first region's road ----

        // The first region's ambush: one on the road from hero select to the inn (the boss select's row skipped: no party is picked yet).
        private static BiomeData Ambushes(BiomeData biome)
        {
            var ambushes = new Assets.Code.Map.RoadEvents.RoadEventGenerationData(5f, .2f, 0f, 1.5f, 1.5f);
            Set(ambushes, "m_eventQtyMode", Assets.Code.Map.RoadEvents.EventQtyMode.CONSTANT);
            Set(ambushes, "m_startingRowsToSkip", 1);
            Set(ambushes, "m_endingRowsToSkip", 1); // not the inn's road on to the region's end
            Set(biome, "m_ambushGenData", ambushes);
            return biome;
        }

        // The ambush's road event (its row ships in Excel/roadside_ambush.RoadEvent.csv), under the first region's label: a trigger
        // across the road whose top is the road's height, the road event the coach drives into, and the battle it starts, rolled
        // from the road's battle table (Excel/combat.Group.csv) and fought in the road's arena.
        private static void RegisterAmbush()
        {
            GameObject prefab = Player.CreatePrefab("roadside_ambush", go =>
            {
                RoadEventOnCentre(go, Assets.Code.Map.RoadEvents.RoadEventInteractionType.DRIVE_THROUGH);
                var combat = go.AddComponent<Assets.Code.Map.Triggers.TriggerCombatBhv>();
                Set(combat, "m_battleConfigurationTableId", "road_fights");
                Set(combat, "m_combatArenaBgOverride", "combat_arena_road");
                Set(combat, "m_combatSource", new SelectionCombatSource(CombatSource.AMBUSH));
                Loaded(go);
            });
            StandInCatalog.Register("RoadEvents/roadside_ambush.prefab", prefab, "ENV_" + BiomeType.VALLEY_INTRO.GetName(), "ENV_" + BiomeType.VALLEY.GetName(), "BaseGame");
        }

        // A road event's trigger across the road (its top the road's height) and its road event of the interaction type, placed on
        // the road's centre line (of the spawn locations, whose flags are bit i for location i), so its trigger spans the whole road
        // wherever on it the coach drives: at a side, it would cover only that half of the road.
        private static void RoadEventOnCentre(GameObject go, Assets.Code.Map.RoadEvents.RoadEventInteractionType interaction)
        {
            BoxCollider trigger = go.AddComponent<BoxCollider>();
            trigger.isTrigger = true;
            trigger.center = new Vector3(0f, -0.5f, 0f);
            trigger.size = new Vector3(Assets.Code.Game.GameConstants.ROAD_SIZE, 1f, 2f);
            var roadEvent = go.AddComponent<Assets.Code.Map.RoadEvents.RoadEventBhv>();
            Set(roadEvent, "m_interactionType", interaction);
            Set(roadEvent, "m_spawnLocations", 1 << (int)Assets.Code.Map.RoadEvents.RoadEventSpawnLocation.CENTER);
        }

        // The minimap beside the map: its canvas and timelines, its scrolled content, and the icons and links it places (one blank
        // icon: an image with a tooltip, and two child images, the second with its own tooltip).
        private static void Minimap(Assets.Code.Map.Minimap.MinimapMgrBhv minimap)
        {
            PlayableDirector director = Director(minimap.gameObject, "MinimapDirector");
            director.gameObject.AddComponent<Canvas>();
            Set(minimap, "m_minimapDirector", director);
            Set(minimap, "m_DataContextBhv", minimap.gameObject.AddComponent<DataContextBhv>());
            Set(minimap, "m_openTimeline", Timeline("MinimapOpen"));
            Set(minimap, "m_closeTimeline", Timeline("MinimapClose"));
            GameObject scroll = Child(director.gameObject, "Scroll");
            Set(minimap, "m_contentScrollRect", scroll.AddComponent<ScrollRect>());
            GameObject content = Child(scroll, "Content");
            scroll.GetComponent<ScrollRect>().content = content.AddComponent<RectTransform>(); // scrolled to the stagecoach when shown
            Set(minimap, "m_contentContainerObj", content);
            Set(minimap, "m_biomePerimeterContainer", Child(director.gameObject, "Perimeters").transform);
            GameObject icon = Player.CreatePrefab("MinimapIcon", go =>
            {
                go.AddComponent<RectTransform>();
                go.AddComponent<Image>();
                go.AddComponent<LocalizedTextTooltipBhv>();
                Child(go, "Image").AddComponent<Image>();
                Child(go, "Label").AddComponent<Image>().gameObject.AddComponent<LocalizedTextTooltipBhv>();
                Loaded(go);
            });
            foreach (string prefab in new[] { "m_biomePerimeterPrefab", "m_inkfirePrefab", "m_wagonIcon", "m_pulsePrefab", "m_revealEffectPrefab" }) Set(minimap, prefab, icon);
            var icons = new Assets.Code.Map.Minimap.MinimapIconData();
            foreach (string one in new[] { "m_unknownIcon", "m_knownIcon", "m_candleIcon", "m_doomIcon" }) Set(icons, one, icon);
            foreach (string list in new[] { "m_connectionLines", "m_dangerousLines", "m_routeTypeSafeIcons", "m_routeTypeRoughPatchIcons", "m_routeTypeHazardIcons",
                "m_routeTypeCombatIcons", "m_routeTypeOblivionTearIcons", "m_routeTypeUnknownIcon" }) Set(icons, list, new List<GameObject> { icon });
            Set(minimap, "m_minimapIconData", icons);
        }

        // ---- Hero story: a story stop in the next region, the story screen, the story's results scene ----

        // The hero story's results: the results presentation of combat_results, the story's choice spawned and its loot shown.
        private static void RegisterHeroStory()
        {
            StandInCatalog.RegisterScene("combat_results_hero_story");
            Player.RegisterScene("combat_results_hero_story", BuildCombatResults);
        }

        // The next region (generated once the party is picked) starts at a plain stop (the boss was chosen in the first region);
        // its one row before the inn holds a hero story stop (as many as the party has stories left) instead of a cache.
        private static BiomeData HeroStoryRegion(BiomeData biome)
        {
            NodeGenData nodes = ((List<NodeGenData>)Get(biome, "m_RunLengthNodeGenDatas"))[0];
            Set(nodes, "m_startNode", new Assets.Code.Map.Generation.SelectionNodeType(Assets.Code.Map.Generation.NodeType.GATE));
            object limits = Get(nodes, "m_biomeNodeLimits");
            Set(limits, "m_caches", new Assets.Code.Math.RangeI(0, 0));
            Set(limits, "m_heroStories", new Assets.Code.Math.RangeI(1, 1));
            return biome;
        }

        // The hero story stop on its node tile: its enter-node screen, then a hero story drawn by the tag its rows carry.
        private static void StoryStop(Assets.Code.Map.Generation.NodeType type, GameObject tile)
        {
            if (type != Assets.Code.Map.Generation.NodeType.STORY_HERO) return;
            var story = Child(tile, "Story").AddComponent<Assets.Code.Map.Triggers.TriggerStoryBhv>();
            Set(story, "m_StoryType", new Assets.Code.Story.SelectionStoryType(Assets.Code.Story.StoryType.HERO));
            Set(story, "m_StoryTags", new List<string> { "hero_story" });
        }

        // The story screen: a choice button for each party slot (held to choose), the preview bar, and the torch and doom meter
        // (blank, left inactive: a hero story hides them).
        private static void StoryScreen(CommonUiBhv common) => Set(common, "m_storyPrefab", Player.CreatePrefab("StoryScreen", go =>
        {
            go.AddComponent<RectTransform>();
            UiScreenBhv screen = go.AddComponent<UiScreenBhv>();
            var story = go.AddComponent<StoryScreenBhv>();
            Set(story, "m_screenBhv", screen);
            Set(story, "m_DataContextBhv", go.AddComponent<DataContextBhv>());
            Objects(story, "m_TorchBhv", "m_doomMeterBhv", "m_CurioArt", "m_currencyContainerBhv", "m_previewBar", "m_moreInfoButtonPrompt",
                "m_farmGlow", "m_caveGlow", "m_cityGlow", "m_forestGlow", "m_cultistGlow", "m_coastGlow");
            foreach (string hidden in new[] { "m_TorchBhv", "m_doomMeterBhv" }) ((Component)Get(story, hidden)).gameObject.SetActive(false);
            Component currency = (Component)Get(story, "m_currencyContainerBhv");
            Set(currency, "m_dataContextBhv", currency.gameObject.AddComponent<DataContextBhv>());
            Component bar = (Component)Get(story, "m_previewBar");
            bar.gameObject.AddComponent<DataContextBhv>();
            Objects(bar, "m_PlayerPreviewContainer", "m_EnemyPreviewContainer", "m_altDarkenObject", "m_holdToSelectLabel");
            Set(bar, "m_StoryChoicePreviewPool", Pool(Child(bar.gameObject, "Previews"), "Preview"));
            Set(bar, "m_storyScreenBhv", story);
            var buttons = new List<Assets.Code.UI.Story.StoryChoiceButtonBhv>();
            for (int i = 0; i < 4; i++) buttons.Add(StoryChoiceButton(Child(go, "Choice" + i)));
            Set(story, "m_StoryChoiceButtons", buttons);
            Set(story, "m_AffinityRelationshipDatabase", RelationshipDatabase());
            StoryTorchAndDoom(story);
            AlignmentParts(common, bar);
            Loaded(go);
        }));

        // A hero's choice button: its portrait, bark (typed out), hold fill, hover state, status bars and affinity pop-up.
        private static Assets.Code.UI.Story.StoryChoiceButtonBhv StoryChoiceButton(GameObject go)
        {
            go.AddComponent<RectTransform>();
            go.AddComponent<Button>();
            var button = go.AddComponent<Assets.Code.UI.Story.StoryChoiceButtonBhv>();
            Objects(button, "m_dataContext", "m_popTextPosition", "m_PortraitOutline", "m_holdSelectFillImage", "m_barkIndicator", "m_barkCanvasGroup",
                "m_glowBg", "m_heroPortrait", "m_uiHoverStateBhv", "m_statusBars", "m_barkOutline", "m_relationshipCanvasGroup", "m_affinityChangeUI", "m_quirkObjectContainer",
                "m_barkSizeLayoutGroup", "m_relationshipText");
            ((GameObject)Get(button, "m_barkIndicator")).AddComponent<PlayableDirector>().extrapolationMode = DirectorWrapMode.None;
            Child(((Component)Get(button, "m_barkSizeLayoutGroup")).gameObject, "Bark").AddComponent<TextMeshProUGUI>().gameObject.AddComponent<Assets.Code.UI.TextEffects.TextTypewriterEffectBhv>();
            Component status = (Component)Get(button, "m_statusBars");
            Objects(status, "m_DataContextBhv", "m_healthLabelGO", "m_healthBar", "m_stressBar");
            StressPips((Component)Get(status, "m_stressBar"));
            Objects((Component)Get(status, "m_healthBar"), "m_Slider", "m_BackSlider", "m_BackSliderFill");
            Component affinity = (Component)Get(button, "m_affinityChangeUI");
            affinity.gameObject.AddComponent<DataContextBhv>();
            affinity.gameObject.AddComponent<PlayableDirector>().extrapolationMode = DirectorWrapMode.None;
            ChoiceAlignment(button);
            return button;
        }

        // A choice button's alignment parts: its hover state begins and ends the button's hover (which tints the other
        // choices' glow by their alignment with its own), the particles its portrait flashes in on an affinity change; the common
        // UI's positive and negative colours the glow takes, and the preview bar's canvas (its darkening undone as the hover ends).
        private static void ChoiceAlignment(Assets.Code.UI.Story.StoryChoiceButtonBhv button)
        {
            var hover = (UIHoverStateBhv)Get(button, "m_uiHoverStateBhv");
            foreach (var (name, call) in new (string, UnityEngine.Events.UnityAction)[] { ("m_hoverBeginEvent", button.OnEnter), ("m_hoverEndEvent", button.OnExit) })
            {
                var unityEvent = new UnityEngine.Events.UnityEvent();
                Player.AddPersistentListener(unityEvent, call);
                Set(hover, name, unityEvent);
            }
            Objects(button, "m_glowParticles");
            ((GameObject)Get(button, "m_glowParticles")).AddComponent<ParticleSystem>();
        }

        private static void AlignmentParts(CommonUiBhv common, Component previewBar)
        {
            previewBar.gameObject.AddComponent<Canvas>();
            Set(common, "m_PositiveColour", Color.green);
            Set(common, "m_NegativeColour", Color.red);
        }

        // ---- Hospital: a hospital stop in the next region after its hero story stop, and the hospital screen ----

        // The next region gets a second middle row and one hospital, which may stand only past 0.7 of the region: the generation
        // moves it to the row after the hero story's, before the inn.
        private static BiomeData HospitalRegion(BiomeData biome)
        {
            NodeGenData nodes = ((List<NodeGenData>)Get(biome, "m_RunLengthNodeGenDatas"))[0];
            Set(nodes, "m_numberOfRows", new Assets.Code.Math.RangeI(4, 4));
            Set(Get(nodes, "m_biomeNodeLimits"), "m_hospitals", new Assets.Code.Math.RangeI(1, 1));
            var late = new Assets.Code.Map.Generation.NodeRestriction();
            Set(late, "m_nodeType", new Assets.Code.Map.Generation.SelectionNodeType(Assets.Code.Map.Generation.NodeType.HOSPITAL));
            Set(late, "m_compareType", Enum.Parse(typeof(Assets.Code.Map.Generation.NodeRestriction).GetField("m_compareType", BindingFlags.Instance | BindingFlags.NonPublic).FieldType, "AFTER"));
            Set(late, "m_percentOfMap", 0.7f);
            Set(Get(nodes, "m_nodeRestrictions"), "m_restrictions", new List<Assets.Code.Map.Generation.NodeRestriction> { late });
            return biome;
        }

        // The hospital stop on its node tile: its enter-node screen, then the hospital (its pharmacy's stock one draw of
        // `hospital_pharmacy`).
        private static void HospitalStop(Assets.Code.Map.Generation.NodeType type, GameObject tile)
        {
            if (type == Assets.Code.Map.Generation.NodeType.HOSPITAL) Set(Child(tile, "Hospital").AddComponent<Assets.Code.Map.Triggers.TriggerHospitalBhv>(), "m_lootTables",
                new List<Assets.Code.Map.Triggers.StoreInventory> { new Assets.Code.Map.Triggers.StoreInventory { m_lootTable = "hospital_pharmacy", m_drawQuantity = 1 } });
        }

        // The hospital screen (with the player's inventory it opens beside it): its tabs (treatment, therapy, pharmacy), the party
        // browser and the browsed hero's status bars, the heal and cure buttons with their timelines (a minor heal is a quarter of
        // the hero's health), the quirk lists and buttons, the pharmacy (the road store's item container, slots and filter, and its
        // list's size fitter; shown by its tab, which opens it, hidden by the others) and the close button; blank art.
        // The hero's health, the buttons and the quirk rows, selected, give the screen the store focus its tab keys wait for.
        private static void HospitalScreen(CommonUiBhv common)
        {
            Set(common, "m_playerInventoryPrefab", InnPlayerInventory());
            Set(common, "m_hospitalPrefab", Player.CreatePrefab("HospitalScreen", go =>
            {
                go.AddComponent<RectTransform>();
                UiScreenBhv screen = go.AddComponent<UiScreenBhv>();
                var hospital = go.AddComponent<HospitalScreenBhv>();
                Set(hospital, "m_screenBhv", screen);
                Set(hospital, "m_dataContextBhv", go.AddComponent<DataContextBhv>());
                Parts(hospital, "m_exitPrompt", "m_exitFill", "m_rosterParent", "m_statusBarsBhv", "m_actorHealthObject", "m_positiveQuirksParent", "m_negativeQuirksParent",
                    "m_lockQuirksButton", "m_removeQuirksButton", "m_selectedQuirkPointer", "m_noTreatableQuirksObj", "m_minorHealBtn", "m_minorHealDirector", "m_minorHealHoverAsset",
                    "m_minorHealClickAsset", "m_fullHealBtn", "m_fullHealDirector", "m_fullHealHoverAsset", "m_fullHealClickAsset", "m_cureDiseaseButton", "m_cureDiseaseDirector",
                    "m_cureDiseaseHoverAsset", "m_cureDiseaseClickAsset", "m_diseaseCostGO");
                Set(hospital, "m_minorHealPercent", 0.25f);
                ((GameObject)Get(hospital, "m_exitPrompt")).SetActive(false);
                HospitalQuirkRows(hospital);
                StoreFocus((GameObject)Get(hospital, "m_actorHealthObject"));
                foreach (string button in new[] { "m_minorHealBtn", "m_fullHealBtn", "m_cureDiseaseButton", "m_lockQuirksButton", "m_removeQuirksButton" }) StoreFocus(((Button)Get(hospital, button)).gameObject);
                GameObject browser = Child(go, "PartyBrowser");
                browser.AddComponent<DataContextBhv>();
                Set(hospital, "m_partyBrowser", browser.AddComponent<PartyBrowserBhv>());
                Component status = (Component)Get(hospital, "m_statusBarsBhv");
                Objects(status, "m_DataContextBhv", "m_healthLabelGO", "m_healthBar", "m_stressBar");
                StressPips((Component)Get(status, "m_stressBar"));
                Objects((Component)Get(status, "m_healthBar"), "m_Slider", "m_BackSlider", "m_BackSliderFill");
                var tabs = new[] { Child(go, "TreatmentTab").AddComponent<Button>(), Child(go, "TherapyTab").AddComponent<Button>(), Child(go, "PharmacyTab").AddComponent<Button>() };
                Player.AddPersistentListener(tabs[0].onClick, hospital.OnHealingOpen);
                Player.AddPersistentListener(tabs[1].onClick, hospital.OnQuirksOpen);
                Set(hospital, "m_tabs", tabs);
                Player.AddPersistentListener(((Button)Get(hospital, "m_minorHealBtn")).onClick, hospital.HandleOnClickedMinorHealButton);
                Player.AddPersistentListener(((Button)Get(hospital, "m_fullHealBtn")).onClick, hospital.HandleOnClickedFullHealButton);
                Player.AddPersistentListener(((Button)Get(hospital, "m_cureDiseaseButton")).onClick, hospital.HandleOnClickedDiseaseBuyButton);
                Player.AddPersistentListener(((Button)Get(hospital, "m_lockQuirksButton")).onClick, hospital.HandleOnClickedQuirksLockButton);
                Player.AddPersistentListener(((Button)Get(hospital, "m_removeQuirksButton")).onClick, hospital.HandleOnClickedQuirksRemoveButton);
                Player.AddPersistentListener(Child(go, "CloseButton").AddComponent<Button>().onClick, hospital.HandleCloseButton);
                GameObject store = Child(go, "Pharmacy");
                store.SetActive(false);
                store.AddComponent<RectTransform>();
                var pharmacy = store.AddComponent<StoreUiBhv>();
                InnStoreScreen(pharmacy);
                ((Component)Get(pharmacy, "m_itemContainerBhv")).gameObject.AddComponent<ContentSizeFitter>();
                Set(hospital, "m_storeUI", pharmacy);
                Player.AddPersistentListener(tabs[0].onClick, store.SetActive, false);
                Player.AddPersistentListener(tabs[1].onClick, store.SetActive, false);
                Player.AddPersistentListener(tabs[2].onClick, store.SetActive, true);
                Player.AddPersistentListener(tabs[2].onClick, hospital.OnStoreOpen);
                Set(hospital, "m_slotPool", Pool(Child(go, "Slots"), "HospitalSlot"));
                Loaded(go);
            }));
        }

        // A store screen's selectable that, selected, gives the screen the store focus (SelectableFocusTrigger) its tab or party
        // keys wait for.
        private static void StoreFocus(GameObject selectable) => selectable.AddComponent<SelectableFocusTrigger>().m_focus = InputSystemBhv.InputFocus.STORE_INVENTORY;

        // The store and hospital sounds, heard for the common UI's whole life: a purchase (one or a whole stack), a partial or full
        // heal, a disease or quirk treated, a purchase refused for want of funds.
        private static void StoreSfx(GameObject common)
        {
            var sfx = Child(common, "StoreSfx").AddComponent<Assets.Code.Audio.Sfx.StoreSfxBhv>();
            foreach (string sound in new[] { "purchase", "purchaseStack", "healPartial", "healTotal", "cureDisease", "cureQuirk", "insufficientFunds" })
                Set(sfx, "m_" + sound + "EventRef", Event("event:/sfx/store/" + sound));
        }

        // ---- Quirks: the hospital's quirk rows ----

        // The therapy tab's quirk lists: each list's first row, the template its further rows copy (a button that selects its quirk
        // for the lock and remove buttons, the quirk's name, the lock mark shown while it is locked, its tooltip); blank art.
        private static void HospitalQuirkRows(HospitalScreenBhv hospital)
        {
            foreach (string list in new[] { "m_positiveQuirksParent", "m_negativeQuirksParent" })
            {
                GameObject row = UiChild(((Transform)Get(hospital, list)).gameObject, "Quirk");
                UiChild(row, "Name").AddComponent<TextMeshProUGUI>();
                UiChild(row, "Locked");
                row.AddComponent<TextTooltipBhv>();
                row.AddComponent<ContentSizeFitter>();
                StoreFocus(row);
                Player.AddPersistentListener(row.AddComponent<Button>().onClick, hospital.HandleOnClickedQuirkToggle, (RectTransform)row.transform);
            }
        }

        // The sheet's quirks: the positive and negative containers (by their tags) spawn a quirk entry each from their pools, and
        // the disease holder's entry is one too.
        private static void SheetQuirks(CharacterSheetStatsUiBhv stats)
        {
            Set(Get(stats, "m_positiveQuirksContainerBhv"), "m_containerTag", "positive");
            Set(Get(stats, "m_negativeQuirksContainerBhv"), "m_containerTag", "negative");
            foreach (string field in new[] { "m_positiveQuirksPoolBhv", "m_negativeQuirksPoolBhv" }) ((GameObjectPoolBhv)Get(stats, field)).prefab = SheetQuirk();
            QuirkEntry(((Component)Get(stats, "m_DiseaseQuirk")).gameObject);
        }

        // A quirk entry (the sheet's, the tooltip test screen's): its name in its data context, its tooltip, no rarity glow; blank art.
        private static GameObject SheetQuirk() => Player.CreatePrefab("SheetQuirk", go =>
        {
            go.AddComponent<RectTransform>();
            go.AddComponent<CharacterSheetQuirkBhv>();
            QuirkEntry(go);
            Loaded(go);
        });

        private static void QuirkEntry(GameObject go)
        {
            go.AddComponent<DataContextBhv>();
            go.AddComponent<QuirkTooltipBhv>();
            Set(go.GetComponent<CharacterSheetQuirkBhv>(), "m_rareGlowObjs", new List<GameObject>());
        }

        // ---- Stagecoach: the stagecoach screen (the inn's sub-screen, and what the StageCoach key opens in DRIVING), its slots and rename ----

        // The stagecoach screen: a slot container for each slot type (general, trophy, pet, flame), one upgrade slot a coach
        // slot, the coach's name field wired to its rename handlers, the stats' tooltips, the repair button template and its
        // containers, the tabs and info section; blank art. Also the confirmation an unequippable item asks for.
        private static void StageCoachScreens(CommonUiBhv common)
        {
            Set(common, "m_stagecoachUnequippableItemConfirmationPrefab", ConfirmationDialog());
            // The coach's upgrade (Excel/stagecoach.Group.csv) as the inventories show it, and the upgrades' background.
            InnStoreItem("iron_plating");
            StandInCatalog.Register("Items/Backgrounds/stage_coach_upgrade.prefab", ItemBackground("stage_coach_upgrade"));
            // The inn's (its stagecoach sub-screen, the V key there) and the driving one, alike.
            Set(common, "m_stageCoachPrefab", Player.CreatePrefab("StageCoach", Sheet));
            Set(common, "m_stageCoachDrivingPrefab", Player.CreatePrefab("StageCoachDriving", Sheet));
            void Sheet(GameObject go)
            {
                go.AddComponent<RectTransform>();
                var sheet = go.AddComponent<StageCoachConfigUiBhv>();
                Set(sheet, "m_ScreenNameLocString", "sub_screen_stage_coach"); // its tab's label at the inn
                Parts(sheet, "m_DataContextBhv", "m_baseCanvasGroup", "m_scSkinButton", "m_cargoTooltip", "m_scoutChanceTooltip", "m_coachNameInputLabel", "m_coachSkinCycleButton",
                    "m_repairButtonObj", "m_armorRepairBtnContainer", "m_wheelRepairBtnContainer", "m_infoSectionCanvasGroup", "m_tabGroup", "m_infoSectionContainer", "m_coachItemContainer",
                    "m_repairTabNotification");
                RepairButton(((GameObject)Get(sheet, "m_repairButtonObj")).AddComponent<RunValueTransactionButtonBhv>());
                // The controller's tabs at the inn: the coach's items, and its repairs.
                Type tab = typeof(Assets.Code.UI.TabGroupBhv).GetNestedType("TabPageAssociation", BindingFlags.NonPublic);
                var tabs = (System.Collections.IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(tab));
                foreach (GameObject page in new[] { (GameObject)Get(sheet, "m_coachItemContainer"), Child(go, "Repairs") })
                {
                    object association = Activator.CreateInstance(tab, true);
                    Set(association, "page", page);
                    tabs.Add(association);
                }
                Set(Get(sheet, "m_tabGroup"), "m_tabs", tabs);
                var name = (TMP_InputField)Get(sheet, "m_coachNameInputLabel");
                Player.AddPersistentListener(name.onSelect, sheet.OnEdittingName);
                Player.AddPersistentListener(name.onDeselect, sheet.OnNameDeselect);
                Player.AddPersistentListener(name.onEndEdit, sheet.OnEditNameComplete);
                foreach (var (field, slot) in new[] { ("m_generalSlots", Assets.Code.Item.ItemSlotType.GENERAL), ("m_trophySlots", Assets.Code.Item.ItemSlotType.TROPHY),
                    ("m_petSlots", Assets.Code.Item.ItemSlotType.PET), ("m_flameSlot", Assets.Code.Item.ItemSlotType.FLAME) })
                {
                    GameObject container = UiChild(go, field.Substring(2));
                    var slots = container.AddComponent<Assets.Code.UI.Items.InventoryItemContainerStageCoachUpgradeBhv>();
                    Set(slots, "m_slotType", new Assets.Code.Item.SelectionItemSlotType(slot));
                    Parts(slots, "m_containerRect", "m_pooledListBhv");
                    GameObjectPoolBhv pool = Child(container, "Slots").AddComponent<GameObjectPoolBhv>();
                    Set(slots, "m_gameObjectPoolBhv", pool);
                    pool.prefab = Player.CreatePrefab("CoachSlot", item =>
                    {
                        item.AddComponent<RectTransform>();
                        item.AddComponent<CanvasGroup>();
                        item.AddComponent<ItemTooltipBhv>();
                        var upgrade = item.AddComponent<Assets.Code.UI.Items.InventoryItemStageCoachUpgradeBhv>();
                        Set(upgrade, "m_emptyItemBackgroundPrefab", Player.CreatePrefab("EmptySlot", empty => empty.AddComponent<RectTransform>()));
                        item.AddComponent<DataContextBhv>();
                        Parts(upgrade, "m_itemQtyGO", "m_itemInteractivityOverlayGO", "m_itemHoverOverlay", "m_selectable", "m_highlightImg", "m_emptyGlow",
                            "m_emptyTooltipBhv", "m_unequippableTooltip", "m_equipNotification", "m_lockedTooltip");
                        item.transform.Find("itemQtyGO").gameObject.AddComponent<TextMeshProUGUI>();
                        Loaded(item);
                    });
                    Set(sheet, field, slots);
                }
                Player.AddPersistentListener(Child(go, "CloseButton").AddComponent<Button>().onClick, sheet.HandleCloseButton);
                Loaded(go);
            }
        }

        // ---- Cheats, console, debug screens: what -allowEditorPrefs (with enable_cheats in the editor prefs file) and
        // -consoleEnabled reach: the console's keys, the pause menu's cheat buttons, cheat menu and debug achievement screen, and the
        // debug screens the cheats open ----

        // The developer console's actions, in the map that is always on: F9 shows or hides it, F10 clears it.
        private static void ConsoleActions(InputActionMap defaults)
        {
            defaults.AddAction(CommonUiBhv.INPUT_ACTION_TOGGLE_CONSOLE, InputActionType.Button, "<Keyboard>/f9");
            defaults.AddAction(CommonUiBhv.INPUT_ACTION_CONSOLE_CLEAR, InputActionType.Button, "<Keyboard>/f10");
        }

        // The Combat map's actions (the map is on in battles; the combat debug cheats add theirs to it): the skill bar's and the
        // targets' cycling, left and right arrows.
        private static void CombatActions(InputActionMap combat)
        {
            combat.AddAction("SkillLeft", InputActionType.Button, "<Keyboard>/leftArrow");
            combat.AddAction("SkillRight", InputActionType.Button, "<Keyboard>/rightArrow");
            AcademicViewActions(combat);
        }

        // The pause menu's cheat buttons (shown while cheats are on), each wired to its handler; the cheat menu one opens (a button
        // made from its template for each cheat hotkey) and the debug achievement screen.
        private static void CheatButtons(Assets.Code.UI.Controllers.PauseMenuUiControllerBhv pause)
        {
            GameObject buttons = (GameObject)Get(pause, "m_cheatButtons");
            foreach (var (name, handler) in new (string, UnityAction)[] { ("CheatMenuButton", pause.ButtonShowCheatMenu), ("AchievementsButton", pause.CheatButtonAchievementsScreen),
                ("SkipToInnButton", pause.CheatButtonSkipToInn), ("SkipToAltarOfHopeButton", pause.CheatButtonSkipToAltarOfHope), ("SkipToHeroSelectButton", pause.CheatButtonSkipToHeroSelect),
                ("AddTrophyButton", pause.CheatButtonAddTrophy), ("AddCandlesButton", pause.CheatAddCandles), ("RevealRegionButton", pause.CheatRevealRegionWatchtower),
                ("GiveLotsOfStuffButton", pause.CheatButtonGiveLotsOfStuff), ("FrameTimingsButton", pause.CheatButtonFrameTimings) })
                PersistentButton(buttons, name, handler);
            foreach (var (name, handler, delta) in new (string, UnityAction<int>, int)[] { ("AddArmorButton", pause.CheatButtonChangeStageCoachArmor, 1), ("RemoveArmorButton", pause.CheatButtonChangeStageCoachArmor, -1),
                ("AddWheelButton", pause.CheatButtonChangeStageCoachWheels, 1), ("RemoveWheelButton", pause.CheatButtonChangeStageCoachWheels, -1) })
                Player.AddPersistentListener(Child(buttons, name).AddComponent<Button>().onClick, handler, delta);
            Set(pause, "m_cheatMenuScreen", Player.CreatePrefab("DebugCheatMenu", go =>
            {
                go.AddComponent<RectTransform>();
                go.AddComponent<UiScreenBhv>();
                DebugCheatMenuUiBhv menu = go.AddComponent<DebugCheatMenuUiBhv>();
                Set(menu, "m_Container", UiChild(go, "Container").GetComponent<RectTransform>());
                Set(menu, "m_Template", Player.CreatePrefab("CheatButton", button => { button.AddComponent<RectTransform>(); button.AddComponent<Button>(); }));
                Loaded(go);
            }));
            Set(pause, "m_debugAchievementScreenPrefab", DebugScreen<DebugAchievementsWidgetBhv>("DebugAchievements", DebugAchievementsScreen));
        }

        // ---- Achievements: each achievement's resource (blank icons, its loc keys) as the profile summary reads it, and
        // the debug achievement screen's parts ----

        // The achievements' resources under the base game's label, one for each row of the achievement library.
        private static void RegisterAchievements()
        {
            foreach (string id in new[] { "boss_a_victory" })
            {
                var achievement = Named(ScriptableObject.CreateInstance<ResourceAchievement>(), id);
                achievement.m_AchievementIcon = Named(Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero), id);
                achievement.m_AchievementIconGrey = Named(Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero), id + "_grey");
                achievement.m_locTitleKey = "achievement_title_" + id;
                achievement.m_locDescriptionKey = "achievement_description_" + id;
                StandInCatalog.Register($"Assets/Resources/Achievements/{id}.asset", achievement, BaseGameLabel);
            }
        }

        // The debug achievement screen: its scroll rect (the list's content with its layout), and the pool of entries whose hidden
        // template holds, in order, the name, progress and complete labels and the unlock button.
        private static void DebugAchievementsScreen(DebugAchievementsWidgetBhv screen, GameObject go)
        {
            ScrollRect scroll = UiChild(go, "Scroll").AddComponent<ScrollRect>();
            scroll.content = UiChild(scroll.gameObject, "Content").GetComponent<RectTransform>();
            scroll.content.gameObject.AddComponent<VerticalLayoutGroup>();
            Set(screen, "m_scrollRect", scroll);
            GameObject entry = UiChild(go, "Achievement");
            entry.SetActive(false);
            foreach (string label in new[] { "Name", "Progress", "Complete" }) UiChild(entry, label).AddComponent<TextMeshProUGUI>();
            UiChild(entry, "UnlockButton").AddComponent<Button>();
            Set(screen, "m_achievementPoolBhv", TemplatePool(go, entry));
        }

        // The common UI's debug screens: the audio player (its paged list of voice events), the actor editor (its dropdowns, its
        // modifier labels and a row per affinity of a hero with the other three), and the tooltip test screen (an entry, with its
        // tooltip, for each item and each roster hero's skill and path; the quirk columns and a blank sprite atlas).
        private static void DebugScreens(CommonUiBhv common)
        {
            Set(common, "m_debugAudioPlayerPrefab", DebugScreen<DebugAudioPlayerWidgetBhv>("DebugAudioPlayer", (player, go) =>
            {
                var list = go.AddComponent<PagedListWidgetBhv>();
                GameObject layout = UiChild(go, "List");
                layout.GetComponent<RectTransform>().sizeDelta = new Vector2(400, 400);
                Set(list, "m_layoutGroup", layout.AddComponent<VerticalLayoutGroup>());
                Set(list, "m_gameObjectPoolBhv", Pool(go, "Event"));
                ((GameObjectPoolBhv)Get(list, "m_gameObjectPoolBhv")).prefab.AddComponent<RectTransform>().sizeDelta = new Vector2(400, 40);
                Set(list, "m_dataContextBhv", go.AddComponent<DataContextBhv>());
                Set(player, "m_pagedListWidgetBhv", list);
            }));
            Set(common, "m_debugCombatActorEditorPrefab", DebugScreen<DebugCombatActorEditorWindowBhv>("DebugActorEditor", (editor, go) =>
            {
                foreach (string dropdown in new[] { "m_actorDropdown", "m_tokenDropdown", "m_dotDropdown", "m_buffDropdown", "m_quirkDropdown", "m_combatItemDropdown" })
                    Set(editor, dropdown, Dropdown(go, dropdown.Substring(2)));
                Objects(editor, "m_healthModLabel", "m_stressModLabel");
                var affinities = new List<GameObject>();
                for (int i = 0; i < 3; i++)
                {
                    var row = Child(go, "Affinity" + i).AddComponent<Assets.Code.UI.DebugActorEditorAffinityInputBhv>();
                    Objects(row, "m_classLabel", "m_inputField");
                    affinities.Add(row.gameObject);
                }
                Set(editor, "m_affinities", affinities);
            }));
            Set(common, "m_debugPartyBuilderScreenPrefab", DebugScreen<DebugEditorPrefPartyBuilder>("DebugPartyBuilder", PartyBuilder));
            Set(common, "m_debugTooltipScreenPrefab", DebugScreen<Assets.Code.UI.DebugTooltipTestScreenWidgetBhv>("DebugTooltipTest", (screen, go) =>
            {
                var test = go.AddComponent<TooltipAtlasTestScene>();
                Set(screen, "m_tooltipTestComponent", test);
                Objects(test, "m_pathParent", "m_quirkParentLeft", "m_quirkParentRight", "m_itemParent", "m_skillsParent", "m_spriteAtlasText");
                Set(test, "m_quirkObj", SheetQuirk());
                Set(test, "m_spriteAtlas", ScriptableObject.CreateInstance<TMP_SpriteAsset>());
                Set(test, "m_itemObj", Player.CreatePrefab("Item", item => { Objects(item.AddComponent<Assets.Code.UI.Items.UninteractableRewardItemBhv>(), "m_backgroundImage", "m_borderImage", "m_itemIcon", "m_itemTooltipBhv", "m_hoverOverlay"); Loaded(item); }));
                Set(test, "m_skillsObj", Player.CreatePrefab("Skill", skill => { skill.AddComponent<DataContextBhv>(); Objects(skill.AddComponent<CharacterSheetSkillButtonBhv>(), "m_notificationIcon", "m_upgradeTooltipBhv", "m_OverlaySelectedImage", "m_OverlayHoveredImage"); Loaded(skill); }));
                Set(test, "m_pathObj", Player.CreatePrefab("Path", path => { path.AddComponent<DataContextBhv>(); path.AddComponent<TextTooltipBhv>(); Loaded(path); }));
            }));
        }

        // The options menu's debug buttons (shown with editor prefs on): the tooltip test screen's and the party builder's.
        private static void DebugOptionButtons(OptionsMenuUiBhv options, GameObject go) => Set(options, "m_debugButtons", new List<GameObject>
            { PersistentButton(go, "TooltipTestButton", options.OnTooltipTestButton).gameObject, PersistentButton(go, "PartyBuilderButton", options.OnEditorPrefPartyBuilderButton).gameObject });

        // The party builder: its combat panel (health and stress ranges, stage coach trophy, battle configuration and its error) and
        // party panel (a dropdown a pick, each wired to its handler; the affinity ones each in a labelled row the builder shows or
        // hides), the buttons between them and the export button.
        private static void PartyBuilder(DebugEditorPrefPartyBuilder builder, GameObject go)
        {
            Objects(builder, "m_combatPanel", "m_partyConfigPanel", "m_healthLowerRange", "m_healthUpperRange", "m_StressLowerRange", "m_StressUpperRange", "m_stageCoachTrophy", "m_combatConfig");
            Set(builder, "m_combatConfigError", Child(go, "CombatConfigError").AddComponent<TextMeshProUGUI>());
            foreach (var (field, handler) in new (string, UnityAction<string>)[] { ("m_healthLowerRange", builder.OnStartingHealthLowerChanged), ("m_healthUpperRange", builder.OnStartingHealthUpperChaged),
                ("m_StressLowerRange", builder.OnStartingStressLowerChanged), ("m_StressUpperRange", builder.OnStartingStressUpperChaged), ("m_combatConfig", builder.OnCombatConfigChanged) })
                Player.AddPersistentListener(((TMP_InputField)Get(builder, field)).onEndEdit, handler);
            foreach (var (field, handler) in new (string, UnityAction<int>)[] { ("m_rosterPositionDropdown", builder.OnRosterSelectionChange), ("m_heroClassDropdown", builder.OnHeroClassSelectionChange),
                ("m_heroPathDropdown", builder.OnHeroPathSelectionChange), ("m_trinketSlotOne", builder.OnTrinketSlotOneSelectionChange), ("m_trinketSlotTwo", builder.OnTrinketSlotTwoSelectionChange),
                ("m_combatItemSlot", builder.OnCombatItemSelectionChange), ("m_skillSlotOne", builder.OnSkillOneSelectionChange), ("m_skillSlotTwo", builder.OnSkillTwoSelectionChange),
                ("m_skillSlotThree", builder.OnSkillThreeSelectionChange), ("m_skillSlotFour", builder.OnSkillFourSelectionChange), ("m_skillSlotFive", builder.OnSkillFiveSelectionChange),
                ("m_relationshipSlotOne", builder.OnRelationshipOneSelectionChange), ("m_relationshipSlotTwo", builder.OnRelationshipTwoSelectionChange),
                ("m_relationshipSlotThree", builder.OnRelationshipThreeSelectionChange), ("m_diseaseSlot", builder.OnDiseaseQuirkChanged) })
            {
                GameObject row = field.StartsWith("m_relationship") ? Child(go, field.Substring(2) + "Row") : go;
                if (row != go) row.AddComponent<TextMeshProUGUI>();
                TMP_Dropdown dropdown = Dropdown(row, field.Substring(2));
                Set(builder, field, dropdown);
                Player.AddPersistentListener(dropdown.onValueChanged, handler);
            }
            foreach (var (kind, handler) in new (string, UnityAction<int>)[] { ("positive", builder.OnPositiveQuirkChanged), ("negative", builder.OnNegativeQuirkChanged) })
                for (int slot = 0; slot < 3; slot++)
                {
                    TMP_Dropdown dropdown = Dropdown(go, kind + "Quirk" + slot);
                    Set(builder, $"m_{kind}QuirkSlot{new[] { "One", "Two", "Three" }[slot]}", dropdown);
                    Player.AddPersistentListener(dropdown.onValueChanged, handler, slot);
                }
            PersistentButton(go, "PartyButton", builder.PushPartyConfigPanel);
            PersistentButton(go, "BackButton", builder.PopPartyConfigPanel);
            PersistentButton(go, "ExportButton", builder.ExportParty);
        }

        // A debug screen: its screen and widget, with what the widget reads.
        private static GameObject DebugScreen<T>(string name, Action<T, GameObject> fill = null) where T : Component => Player.CreatePrefab(name, go =>
        {
            go.AddComponent<RectTransform>();
            go.AddComponent<UiScreenBhv>();
            T widget = go.AddComponent<T>();
            fill?.Invoke(widget, go);
            Loaded(go);
        });

        // ---- City stories: City's story stops (cultist, assist, resist, cosmic), one a row before its inn ----

        // City's stops: a row for each of its four story stops (no caches), the order its generation rolls.
        private static BiomeData CityRegion(BiomeData biome)
        {
            NodeGenData nodes = ((List<NodeGenData>)Get(biome, "m_RunLengthNodeGenDatas"))[0];
            Set(nodes, "m_numberOfRows", new Assets.Code.Math.RangeI(6, 6));
            object limits = Get(nodes, "m_biomeNodeLimits");
            Set(limits, "m_caches", new Assets.Code.Math.RangeI(0, 0));
            foreach (string stories in new[] { "m_storiesCultist", "m_storiesAssist", "m_storiesResist", "m_storiesCosmic" }) Set(limits, stories, new Assets.Code.Math.RangeI(1, 1));
            return biome;
        }

        // The story screen's torch (shown but in hero stories) and doom meter (shown in resist and cultist stories): their parts,
        // blank art.
        private static void StoryTorchAndDoom(StoryScreenBhv story)
        {
            Component torch = (Component)Get(story, "m_TorchBhv");
            torch.gameObject.AddComponent<CanvasGroup>();
            Parts(torch, "m_DataContextBhv", "m_torchValueAlpha", "m_barSlider", "m_barSliderLeft", "m_barFill", "m_barFillLeft", "m_tooltipGO", "m_torchFlame", "m_yellowGlowObj",
                "m_baseRunVfxLoop", "m_darkRunVfxLoop", "m_barLeftBurnImage", "m_barRightBurnImage", "m_barMiddleBurnImage", "m_playableDirector", "m_increaseTimeline", "m_decreaseTimeline");
            Objects((Component)Get(story, "m_doomMeterBhv"), "m_doomNotchObject", "m_tooltipBhv", "m_maxLoathingDirector");
            DoomMeter((Component)Get(story, "m_doomMeterBhv"));
        }

        // A City story stop on its node tile: its enter-node screen, then a story of its type drawn by the tag its rows carry.
        private static void CityStoryStop(Assets.Code.Map.Generation.NodeType type, GameObject tile)
        {
            Assets.Code.Story.StoryType story = type == Assets.Code.Map.Generation.NodeType.STORY_CULTIST ? Assets.Code.Story.StoryType.CULTIST
                : type == Assets.Code.Map.Generation.NodeType.STORY_ASSIST ? Assets.Code.Story.StoryType.ASSISTANCE
                : type == Assets.Code.Map.Generation.NodeType.STORY_RESIST ? Assets.Code.Story.StoryType.RESISTANCE
                : type == Assets.Code.Map.Generation.NodeType.STORY_COSMIC ? Assets.Code.Story.StoryType.COSMIC : null;
            if (story == null) return;
            var trigger = Child(tile, "Story").AddComponent<Assets.Code.Map.Triggers.TriggerStoryBhv>();
            Set(trigger, "m_StoryType", new Assets.Code.Story.SelectionStoryType(story));
            Set(trigger, "m_StoryTags", new List<string> { "city_" + story.GetName().ToLowerInvariant() });
        }

        // ---- Coast battle stops: dungeons, guardian, creature den and warlord in Coast's rows, their battles, the dungeon's confirmation ----

        // Coast's rows between its plain start and its inn: two dungeons, a guardian, a creature den and a warlord, one a row (no cache).
        private static BiomeData CoastRegion(BiomeData biome)
        {
            NodeGenData nodes = ((List<NodeGenData>)Get(biome, "m_RunLengthNodeGenDatas"))[0];
            Set(nodes, "m_numberOfRows", new Assets.Code.Math.RangeI(7, 7));
            object limits = Get(nodes, "m_biomeNodeLimits");
            foreach (var (field, count) in new[] { ("m_caches", 0), ("m_dungeon", 2), ("m_guardians", 1), ("m_creatureDen", 1), ("m_warlord", 1) })
                Set(limits, field, new Assets.Code.Math.RangeI(count, count));
            return biome;
        }

        // A battle stop on its node tile. The dungeon, guardian and warlord: the dungeon's enter-node screen, then the battle rolled
        // from the stop's table (coast_dungeons, coast_guardians, coast_warlords) in the road's arena. The creature den: a story
        // (drawn by the tag creature_den) whose choice starts its battle.
        private static void CoastStop(Assets.Code.Map.Generation.NodeType type, GameObject tile)
        {
            if (type == Assets.Code.Map.Generation.NodeType.CREATURE_DEN)
            {
                var den = Child(tile, "Den").AddComponent<Assets.Code.Map.Triggers.TriggerStoryBhv>();
                Set(den, "m_StoryType", new Assets.Code.Story.SelectionStoryType(Assets.Code.Story.StoryType.CREATURE_DEN));
                Set(den, "m_StoryTags", new List<string> { "creature_den" });
                Set(den, "m_combatArenaBgOverride", "combat_arena_road");
                return;
            }
            CombatSource source = new[] { CombatSource.DUNGEON, CombatSource.GUARDIAN, CombatSource.WARLORD }.FirstOrDefault(s => s.m_NodeType == type);
            if (source == null) return;
            Child(tile, "Entrance").AddComponent<Assets.Code.Map.Triggers.TriggerDungeonBhv>();
            var combat = Child(tile, "Battle").AddComponent<Assets.Code.Map.Triggers.TriggerCombatBhv>();
            Set(combat, "m_TriggerOrder", 1);
            Set(combat, "m_battleConfigurationTableId", "coast_" + source.GetName() + "s");
            Set(combat, "m_combatArenaBgOverride", "combat_arena_road");
            Set(combat, "m_combatSource", new SelectionCombatSource(source));
        }

        // The battle info's map of a dungeon's battles: a marker for each (its background, done mark, current mark and icon).
        private static GameObjectPoolBhv CombatsComplete(GameObject battleInfo)
        {
            GameObjectPoolBhv pool = Child(battleInfo, "CombatsComplete").AddComponent<GameObjectPoolBhv>();
            pool.prefab = Player.CreatePrefab("CombatComplete", marker =>
            {
                foreach (string part in new[] { "Background", "Done", "Current" }) Child(marker, part);
                Child(marker, "Icon").AddComponent<Image>();
            });
            return pool;
        }

        // The dungeon's confirmation between a dungeon's battles: the party's ribbons, the looted and upcoming rewards, the
        // continue and decline buttons.
        private static void CoastScreens(CommonUiBhv common)
        {
            Set(common, "m_dungeonConfirmationPrefab", DungeonConfirmation());
        }

        private static GameObject DungeonConfirmation() => Player.CreatePrefab("DungeonConfirmation", go =>
        {
            go.AddComponent<RectTransform>();
            UiScreenBhv screen = go.AddComponent<UiScreenBhv>();
            var dialog = go.AddComponent<DungeonConfirmationDialogBhv>();
            Set(dialog, "m_screenBhv", screen);
            Parts(dialog, "m_lootedItemsContainer", "m_upcomingItemsContainer", "m_scrollRect", "m_titleText", "m_descText", "m_continueButton", "m_declineBtn", "m_heroRibbonContainer");
            Player.AddPersistentListener(((GameObject)Get(dialog, "m_continueButton")).AddComponent<Button>().onClick, dialog.OnConfirm);
            Player.AddPersistentListener(((GameObject)Get(dialog, "m_declineBtn")).AddComponent<Button>().onClick, dialog.OnDecline);
            Set(Get(dialog, "m_heroRibbonContainer"), "m_heroRibbonPositions", new List<Assets.Code.UI.Banter.HeroRibbonContainerBhv.Vector2ListWrapper>(Array.ConvertAll(new[] { 1, 2, 3, 4 },
                _ => new Assets.Code.UI.Banter.HeroRibbonContainerBhv.Vector2ListWrapper { m_vectorList = new List<Vector2>(new Vector2[4]) })));
            GameObjectPoolBhv rewards = Child(go, "Rewards").AddComponent<GameObjectPoolBhv>();
            rewards.prefab = Player.CreatePrefab("RewardItem", item =>
            {
                item.AddComponent<RectTransform>();
                item.AddComponent<DataContextBhv>();
                Parts(item.AddComponent<Assets.Code.UI.Items.UninteractableRewardItemBhv>(), "m_itemTooltipBhv", "m_backgroundImage", "m_borderImage", "m_itemIcon", "m_qtyObj", "m_hoverOverlay");
                Loaded(item);
            });
            Set(dialog, "m_rewardItemPool", rewards);
            Loaded(go);
        });

        // ---- Valley's road events: a roadside shrine taken by its key, banter between the heroes, the heroes' ribbons ----

        // Valley's roads (every run after the first, from its Altar of Hope stop by a cache stop to its inn): the ambush on the
        // first road, then on the road to the inn two banters and a shrine (an object road event); its rows before the altar (the
        // game results stop and the fork's row) are skipped. After hero select the driving HUD, whose heroes' ribbons raise the
        // banter's barks, stays hidden until a region gate's title ends (as the end region's gate) or a battle's results are
        // left: the ambush brings it back.
        private static BiomeData ValleyRoadEvents(BiomeData biome)
        {
            NodeGenData nodes = ((List<NodeGenData>)Get(biome, "m_RunLengthNodeGenDatas"))[0];
            var rows = (Assets.Code.Math.RangeI)Get(nodes, "m_numberOfRows");
            rows.m_min++;
            rows.m_max++;
            Set(nodes, "m_endNodes", new[] { new Assets.Code.Map.Generation.SelectionNodeType(Assets.Code.Map.Generation.NodeType.CACHE), new Assets.Code.Map.Generation.SelectionNodeType(Assets.Code.Map.Generation.NodeType.INN) });
            foreach (var (events, qty, startRowsToSkip, endingRowsToSkip) in new[] { ("m_ambushGenData", 1, 2, 2), ("m_banterGenData", 2, 3, 1), ("m_objectGenData", 1, 3, 1), ("m_routeGenData", 1, 2, 2) })
            {
                var data = new Assets.Code.Map.RoadEvents.RoadEventGenerationData(5f, .2f, 0f, 1.5f, 1.5f);
                Set(data, "m_eventQtyMode", Assets.Code.Map.RoadEvents.EventQtyMode.CONSTANT);
                Set(data, "m_qtyConstant", qty);
                Set(data, "m_startingRowsToSkip", startRowsToSkip);
                Set(data, "m_endingRowsToSkip", endingRowsToSkip);
                Set(biome, events, data);
            }
            return biome;
        }

        // Valley's road events (their rows ship in Excel/wayside_shrine.RoadEvent.csv and road_banter.RoadEvent.csv), under its
        // label: each a trigger across the road on its centre line, as the ambush's. The shrine waits for the Interact key while the
        // coach is in it, then gives its loot, hurts and stresses the party, burns the torch and queues Valley's lore narration;
        // the banter rolls the heroes' banter (an affinity tick trigger or the next act-out).
        private static void RegisterValleyRoadEvents()
        {
            foreach (string id in new[] { "wayside_shrine", "road_banter" })
            {
                GameObject prefab = Player.CreatePrefab(id, go =>
                {
                    if (id == "road_banter")
                    {
                        RoadEventOnCentre(go, Assets.Code.Map.RoadEvents.RoadEventInteractionType.DRIVE_THROUGH);
                        go.AddComponent<Assets.Code.Map.Triggers.TriggerBanterBhv>();
                        Loaded(go);
                        return;
                    }
                    RoadEventOnCentre(go, Assets.Code.Map.RoadEvents.RoadEventInteractionType.OPT_IN);
                    Set(go.AddComponent<Assets.Code.Map.Triggers.TriggerItemBhv>(), "m_lootTableId", "wayside_shrine");
                    Set(go.AddComponent<Assets.Code.Map.Triggers.TriggerChangeHealthBhv>(), "m_quantity", new Assets.Code.Math.RangeI(2, 2));
                    Set(go.AddComponent<Assets.Code.Map.Triggers.TriggerChangeStressBhv>(), "m_quantity", new Assets.Code.Math.RangeI(3, 3));
                    go.AddComponent<Assets.Code.Map.Triggers.TriggerChangeFlameBhv>().m_quantity = new Assets.Code.Math.RangeI(10, 10);
                    Set(go.AddComponent<Assets.Code.Map.Triggers.TriggerNarrationBhv>(), "m_narrationType", new Assets.Code.Audio.Narration.SelectionNarrationType(Assets.Code.Audio.Narration.NarrationType.VALLEY_LORE));
                    Loaded(go);
                });
                StandInCatalog.Register($"RoadEvents/{id}.prefab", prefab, "ENV_" + BiomeType.VALLEY.GetName(), "BaseGame");
            }
        }

        // The driving HUD's hero ribbons, one a party place, which raise the heroes' banter barks: each with the hero's portrait,
        // name, status bars and affinity pop-up (its director and timelines), the place its pop text rises from, blank art.
        private static void HeroRibbons(Component gameUi, Component container)
        {
            var ribbons = new List<Assets.Code.UI.Banter.HeroRibbonBhv>();
            for (int i = 0; i < 4; i++)
            {
                GameObject go = Child(container.gameObject, "HeroRibbon" + i);
                go.AddComponent<RectTransform>();
                var ribbon = go.AddComponent<Assets.Code.UI.Banter.HeroRibbonBhv>();
                Parts(ribbon, "m_dataContextBhv", "m_portrait", "m_name", "m_nameMask", "m_nameSheenObj", "m_anchorObj", "m_portraitTransform", "m_playableDirector",
                    "m_PopTextPosition", "m_notificationIcon", "m_diseaseTooltip", "m_actorStatus", "m_AffinityChangeUi", "m_routePreferenceDirector",
                    "m_routePreferenceGlowDirector", "m_routePreferenceShowAsset", "m_routePreferenceHideAsset");
                Set(ribbon, "m_heroRibbonContainerBhv", container);
                ((PlayableDirector)Get(ribbon, "m_routePreferenceDirector")).gameObject.AddComponent<CanvasGroup>();
                Component status = (Component)Get(ribbon, "m_actorStatus");
                Parts(status, "m_DataContextBhv", "m_healthBar", "m_stressBar", "m_healthLabelGO");
                Parts((Component)Get(status, "m_healthBar"), "m_Slider", "m_BackSlider", "m_BackSliderFill", "m_healPreviewLabel");
                StressPips((Component)Get(status, "m_stressBar"));
                Component affinity = (Component)Get(ribbon, "m_AffinityChangeUi");
                affinity.gameObject.AddComponent<PlayableDirector>();
                affinity.gameObject.AddComponent<DataContextBhv>();
                Parts(affinity, "m_positiveTelegraphTimeline", "m_normalPositiveTimeline", "m_critPositiveTimeline", "m_negativeTelegraphTimeline", "m_normalNegativeTimeline",
                    "m_critNegativeTimeline");
                ribbons.Add(Loaded(go).GetComponent<Assets.Code.UI.Banter.HeroRibbonBhv>());
            }
            Set(gameUi, "m_heroRibbons", ribbons);
            Set(container, "m_heroRibbons", new List<Assets.Code.UI.Banter.HeroRibbonBhv>(ribbons));
            // The slots' places, as its OnEnable sets them once the scene is enabled: here the installer starts the HUD's systems
            // in its own Awake, before its children are enabled, and the HUD's Initialize gives each ribbon its slot's place.
            ((Assets.Code.UI.Banter.HeroRibbonContainerBhv)container).ResetRibbonPositions();
        }

        // The driving HUD's loot toast (a road event's item, put straight into the inventory): the item's place, its quantity and
        // tooltip, and a director whose short timeline despawns it.
        private static void LootToast(GameObjectPoolBhv pool) => pool.prefab = Player.CreatePrefab("LootToast", go =>
        {
            go.AddComponent<RectTransform>();
            var toast = go.AddComponent<Assets.Code.UI.LootToastItemBhv>();
            Parts(toast, "m_objectContainer", "m_playableDirector", "m_dataContextBhv", "m_tooltipBhv", "m_trashedIcon");
            Set(toast, "m_emptyItemBackgroundPrefab", Player.CreatePrefab("EmptySlot", empty => empty.AddComponent<RectTransform>()));
            Loaded(go);
        });

        // A stress bar's pips, one a point of its hero's max stress (the heroes' stress_max, Excel/heroes.Group.csv): its root and
        // pip container where it has none, a blank image for a pip, and the two blank sprites the pips are drawn from.
        private static void StressPips(Component bar)
        {
            if (Get(bar, "m_stressPipContainer") == null) Parts(bar, "m_root", "m_stressPipContainer");
            if (Get(bar, "m_stressPipPrefab") == null) Set(bar, "m_stressPipPrefab", Player.CreatePrefab("StressPip", pip => { pip.AddComponent<RectTransform>(); pip.AddComponent<Image>(); }));
            Set(bar, "m_stressPipSprites", new List<Sprite> { Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero), Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero) });
        }

        // A bark's bubble (the heroes' banter): its left and right tails, its data context filled as loaded.
        private static void BarkParts(BarkInstanceBhv bark)
        {
            Parts(bark, "m_leftTail", "m_rightTail");
            Loaded(bark.gameObject);
        }

        // The wainwright's repair button (cloned for each repair the inn offers): its cost label, notification icon, click and blank
        // press animation.
        private static void RepairButton(RunValueTransactionButtonBhv button)
        {
            Parts(button, "m_DataContextBhv", "m_notificationIcon");
            button.gameObject.AddComponent<PlayableDirector>();
            Player.AddPersistentListener(button.gameObject.AddComponent<Button>().onClick, button.OnClick);
        }

        // ---- Inn replacement: the reserve hero (hero_e in Heroes, a fifth hero of hero select whom a party of four
        // leaves in reserve) and the inn's replacement screen ----

        // The replacement screen an empty party place of the inn's rest widget opens while a hero is in reserve: an entry for each
        // reserve hero (its pool's template, hidden, on the screen), clicked to put the hero in the party; blank art.
        private static void InnReplacementScreen(CommonUiBhv common) => Set(common, "m_innReplacementScreenPrefab", Player.CreatePrefab("InnReplacementScreen", go =>
        {
            go.AddComponent<RectTransform>();
            go.AddComponent<UiScreenBhv>();
            var widget = go.AddComponent<InnReplacementScreenWidgetBhv>();
            GameObject hero = Child(go, "Hero");
            hero.AddComponent<RectTransform>();
            var entry = hero.AddComponent<InnReplacementActorBhv>();
            Set(entry, "m_parentBhv", widget);
            Objects(entry, "m_dataContextBhv", "m_memoryObject", "m_randomObj", "m_buttonPromptObj");
            GameObjectPoolBhv pool = Child(go, "Heroes").AddComponent<GameObjectPoolBhv>();
            pool.prefab = hero;
            Set(pool, "m_PrefabBehaviours", GameObjectPoolBhv.PrefabBehaviours.Hide);
            Set(widget, "m_replacementHeroPool", pool);
            Loaded(go);
        }));

        // ---- Run's end: the boss's end region (its embark, a plain stop, then the mountain stop and the boss's battle in
        // its arena), the game results stop the region after a run's end starts at, and the game results screen ----

        private const string BossArena = "combat_arena_mountain";

        private static void RegisterRunEnd()
        {
            foreach (string scene in new[] { "embark_mountainbrain", BossArena }) StandInCatalog.RegisterScene(scene);
            Player.RegisterScene("embark_mountainbrain", BuildEmbark);
            Player.RegisterScene(BossArena, () => { }); // the boss battle's backdrop: art only
        }

        // The boss's end region, offered by the inn once the run's typical regions are done: from its gate (the region's title) by
        // its end stops, a row each (the ones the generation never rolls): the first cultist mountain story, the bridge, the second
        // cultist mountain story and the mountain stop (no middle rows).
        private static BiomeData EndRegion(BiomeData biome)
        {
            Set(biome, "m_embarkScene", new AssetReference("embark_" + biome.name.ToLowerInvariant()));
            NodeGenData nodes = ((List<NodeGenData>)Get(biome, "m_RunLengthNodeGenDatas"))[0];
            Set(nodes, "m_numberOfRows", new Assets.Code.Math.RangeI(5, 5));
            Set(nodes, "m_startNode", new Assets.Code.Map.Generation.SelectionNodeType(Assets.Code.Map.Generation.NodeType.GATE));
            Set(nodes, "m_endNodes", Array.ConvertAll(new[] { Assets.Code.Map.Generation.NodeType.STORY_CULTIST_MOUNTAIN_01, Assets.Code.Map.Generation.NodeType.BRIDGE,
                Assets.Code.Map.Generation.NodeType.STORY_CULTIST_MOUNTAIN_02, Assets.Code.Map.Generation.NodeType.MOUNTAIN }, t => new Assets.Code.Map.Generation.SelectionNodeType(t)));
            return biome;
        }

        // The region a run begun after a run's end starts at its first row (a new journey skips to the Altar of Hope): the game
        // results stop, its middle rows, then the Altar of Hope (one row more) and the region's own last stops (Valley's cache and inn).
        private static BiomeData ResultsRegion(BiomeData biome)
        {
            NodeGenData nodes = ((List<NodeGenData>)Get(biome, "m_RunLengthNodeGenDatas"))[0];
            Set(nodes, "m_startNode", new Assets.Code.Map.Generation.SelectionNodeType(Assets.Code.Map.Generation.NodeType.GAME_RESULTS));
            var rows = (Assets.Code.Math.RangeI)Get(nodes, "m_numberOfRows");
            rows.m_min++;
            rows.m_max++;
            Set(nodes, "m_endNodes", new[] { new Assets.Code.Map.Generation.SelectionNodeType(Assets.Code.Map.Generation.NodeType.ALTAR_OF_HOPE) }.Concat((Assets.Code.Map.Generation.SelectionNodeType[])Get(nodes, "m_endNodes")).ToArray());
            return biome;
        }

        // The end region's mountain stop starts the boss's battle (rolled from its table, in its arena); the game results stop
        // shows the last run's results.
        private static void EndStop(Assets.Code.Map.Generation.NodeType type, GameObject tile)
        {
            if (type == Assets.Code.Map.Generation.NodeType.GAME_RESULTS) Child(tile, "GameResults").AddComponent<Assets.Code.Map.Triggers.TriggerShowGameResults>();
            MountainStop(type, tile);
            if (type != Assets.Code.Map.Generation.NodeType.MOUNTAIN) return;
            var combat = Child(tile, "Boss").AddComponent<Assets.Code.Map.Triggers.TriggerCombatBhv>();
            Set(combat, "m_battleConfigurationTableId", "boss_a_fights");
            Set(combat, "m_combatArenaBgOverride", BossArena);
            Set(combat, "m_combatSource", new SelectionCombatSource(CombatSource.UNSET));
        }

        // The end region's gate, its region's title on the gate's camera (its director's blank timeline, letterboxed), which hides the
        // driving HUD until the title ends; the cultist mountain stories, drawn by their stop's name (Excel/mountain_stops.Group.csv);
        // the bridge, where the mountain's weather turns (a skybox the scene would hold).
        private static void MountainStop(Assets.Code.Map.Generation.NodeType type, GameObject tile)
        {
            if (type == Assets.Code.Map.Generation.NodeType.GATE)
            {
                var gate = Child(tile, "Gate").AddComponent<Assets.Code.Game.TriggerGateBhv>();
                Objects(gate, "m_DataContextBhv", "m_nodeCamera", "m_PlayableDirector");
                Set(gate, "m_letterboxObjects", new List<GameObject> { Child(gate.gameObject, "Letterbox") });
            }
            else if (type == Assets.Code.Map.Generation.NodeType.BRIDGE) Child(tile, "Weather").AddComponent<Assets.Code.Map.Triggers.TriggerTurnOffMountainWeatherBhv>();
            else if (type == Assets.Code.Map.Generation.NodeType.STORY_CULTIST_MOUNTAIN_01 || type == Assets.Code.Map.Generation.NodeType.STORY_CULTIST_MOUNTAIN_02)
            {
                var story = Child(tile, "Story").AddComponent<Assets.Code.Map.Triggers.TriggerStoryBhv>();
                Set(story, "m_StoryType", new Assets.Code.Story.SelectionStoryType(Assets.Code.Story.StoryType.CULTIST));
                Set(story, "m_StoryTags", new List<string> { type.GetName() });
            }
        }

        // The game results screen: the last run's title, its score lines (or the no-score reason) and the continue button, which
        // closes it.
        private static void GameResultsScreen(CommonUiBhv common) => Set(common, "m_gameResultsPrefab", Player.CreatePrefab("GameResultsScreen", go =>
        {
            go.AddComponent<RectTransform>();
            go.AddComponent<PlayableDirector>();
            UiScreenBhv screen = go.AddComponent<UiScreenBhv>();
            var results = go.AddComponent<GameOverScreenWidgetBhv>();
            Set(results, "m_uiScreenBhv", screen);
            Set(results, "m_dataContextBhv", go.AddComponent<DataContextBhv>());
            ResultsScoreUIWidgetBhv score = ScoreWidget(go);
            Set(results, "m_resultsScoreBhv", score);
            Set(results, "m_scoreScroll", score.GetComponent<ScrollRect>());
            Set(results, "m_scoreLabelPool", Get(score, "m_scoreLabelPool"));
            Parts(results, "m_nonScoringObj", "m_continueButton");
            Player.AddPersistentListener(((GameObject)Get(results, "m_continueButton")).AddComponent<Button>().onClick, screen.TryCloseScreen);
            Loaded(go);
        }));

        // ---- Forest's stops: a cache, a road store, a watch tower, an oasis and a gaunt chirurgeon, and the store's screen ----

        // Forest's rows hold one stop of each kind between its plain start and its inn, a stop a row; the watch tower may stand
        // only before 0.4 of the region (its first row: the stops after it are the ones it reveals), the oasis only after 0.7 (its
        // last two rows).
        private static BiomeData ForestRegion(BiomeData biome)
        {
            NodeGenData nodes = ((List<NodeGenData>)Get(biome, "m_RunLengthNodeGenDatas"))[0];
            Set(nodes, "m_numberOfRows", new Assets.Code.Math.RangeI(7, 7));
            foreach (string kind in new[] { "m_stores", "m_watchtowers", "m_oasis", "m_gauntChirurgeon" }) Set(Get(nodes, "m_biomeNodeLimits"), kind, new Assets.Code.Math.RangeI(1, 1));
            Assets.Code.Map.Generation.NodeRestriction Restriction(Assets.Code.Map.Generation.NodeType type, string compare, float percent)
            {
                var restriction = new Assets.Code.Map.Generation.NodeRestriction();
                Set(restriction, "m_nodeType", new Assets.Code.Map.Generation.SelectionNodeType(type));
                Set(restriction, "m_compareType", Enum.Parse(typeof(Assets.Code.Map.Generation.NodeRestriction).GetField("m_compareType", BindingFlags.Instance | BindingFlags.NonPublic).FieldType, compare));
                Set(restriction, "m_percentOfMap", percent);
                return restriction;
            }
            Set(Get(nodes, "m_nodeRestrictions"), "m_restrictions", new List<Assets.Code.Map.Generation.NodeRestriction>
            {
                Restriction(Assets.Code.Map.Generation.NodeType.WATCH_TOWER, "BEFORE", 0.4f), Restriction(Assets.Code.Map.Generation.NodeType.OASIS, "AFTER", 0.7f),
            });
            return biome;
        }

        // The stops on their node tiles: the cache (one draw of `forest_supplies`) and the store (two draws, its stock), each behind
        // its enter-node screen; the watch tower's enter-node screen, then its scouting pulse over the rows ahead; the oasis's and the
        // chirurgeon's stories, drawn by their type's name.
        private static void ForestStop(Assets.Code.Map.Generation.NodeType type, GameObject tile)
        {
            List<Assets.Code.Map.Triggers.StoreInventory> Supplies(int draws) =>
                new List<Assets.Code.Map.Triggers.StoreInventory> { new Assets.Code.Map.Triggers.StoreInventory { m_lootTable = "forest_supplies", m_drawQuantity = draws } };
            if (type == Assets.Code.Map.Generation.NodeType.CACHE) Set(Child(tile, "Cache").AddComponent<Assets.Code.Map.Triggers.TriggerCacheBhv>(), "m_lootTables", Supplies(1));
            else if (type == Assets.Code.Map.Generation.NodeType.STORE) Set(Child(tile, "Store").AddComponent<Assets.Code.Map.Triggers.TriggerStoreBhv>(), "m_lootTables", Supplies(2));
            else if (type == Assets.Code.Map.Generation.NodeType.WATCH_TOWER)
            {
                Child(tile, "WatchTower").AddComponent<Assets.Code.Map.Triggers.TriggerWatchtowerBhv>();
                var scouting = Child(tile, "Scouting").AddComponent<Assets.Code.Map.Triggers.TriggerScouting>();
                Set(scouting, "m_TriggerOrder", 1);
                Set(scouting, "m_numberOfRows", 5); // every row after it to the inn
            }
            else if (type == Assets.Code.Map.Generation.NodeType.OASIS || type == Assets.Code.Map.Generation.NodeType.GAUNT_CHIRURGEON)
            {
                var story = Child(tile, "Story").AddComponent<Assets.Code.Map.Triggers.TriggerStoryBhv>();
                Set(story, "m_StoryType", new Assets.Code.Story.SelectionStoryType(type == Assets.Code.Map.Generation.NodeType.OASIS ? Assets.Code.Story.StoryType.OASIS : Assets.Code.Story.StoryType.GAUNT_CHIRURGEON));
                Set(story, "m_StoryTags", new List<string> { type.GetName() });
            }
        }

        // The road store's screen: the inn store's item container and filter tab, the hold-to-exit prompt (hidden until the hold
        // starts) and the done button; its open timeline's signal opens the player's inventory beside it (where a bought item
        // goes); blank art.
        private static void DrivingStoreScreen(CommonUiBhv common) => Set(common, "m_drivingStorePrefab", Player.CreatePrefab("DrivingStore", go =>
        {
            go.AddComponent<RectTransform>();
            UiScreenBhv screen = go.AddComponent<UiScreenBhv>();
            var store = go.AddComponent<StoreUiBhv>();
            Set(store, "m_screenBhv", screen);
            InnStoreScreen(store);
            Parts(store, "m_exitPrompt", "m_exitFill");
            ((GameObject)Get(store, "m_exitPrompt")).SetActive(false);
            PlayableDirector director = Director(go);
            Set(screen, "m_playableDirector", director);
            Set(screen, "m_openTimeline", SignalTimeline(director.gameObject, "StoreOpen", (0, store.OnStoreShowInventorySignal), (1, director.Stop)));
            Player.AddPersistentListener(Child(go, "DoneButton").AddComponent<Button>().onClick, store.HandleDoneButton);
            Loaded(go);
        }));


        // ---- Fork: a row of two stops, the intersection the road forks at, the route choice ----

        // The later runs' region (Valley, after the Altar of Hope): its one middle row holds two caches, so the road forks there.
        private static BiomeData Fork(BiomeData biome)
        {
            NodeGenData nodes = ((List<NodeGenData>)Get(biome, "m_RunLengthNodeGenDatas"))[0];
            Set(Get(nodes, "m_biomeNodeLimits"), "m_caches", new Assets.Code.Math.RangeI(2, 2));
            Set(nodes, "m_numberOfNodesPerRowRandomizer", new Assets.Code.Math.Randomizer.CustomRandomizerInt(Assets.Code.Math.Randomizer.RandomizationType.DICE,
                new List<Assets.Code.Math.Randomizer.ValueWeightInt> { new Assets.Code.Math.Randomizer.ValueWeightInt(2, 1f) }));
            return biome;
        }

        // The intersection event placed where the roads part: a road event whose trigger (two tiles across) starts the intersection;
        // inside it, before the parting, the trigger that queues the slow-down (the coach slows toward the slow-down target, the
        // route indicators wait for a choice) and, past it, the one that queues the choice's result (the coach turns onto the road
        // chosen).
        private static Assets.Code.Map.Generation.Row.RoadIntersectionData Intersections()
        {
            var data = new Assets.Code.Map.Generation.Row.RoadIntersectionData();
            Set(data, "m_intersectionEvent", Player.CreatePrefab("Intersection", go =>
            {
                float tile = Assets.Code.Game.GameConstants.TILE_SIZE;
                BoxCollider area = go.AddComponent<BoxCollider>();
                area.isTrigger = true;
                area.center = new Vector3(0f, -0.5f, 0f); // its top the road's height, under the horses' ground rays
                area.size = new Vector3(2f * tile, 1f, 2f * tile);
                Set(go.AddComponent<Assets.Code.Map.RoadEvents.RoadEventBhv>(), "m_interactionType", Assets.Code.Map.RoadEvents.RoadEventInteractionType.DRIVE_THROUGH);
                var intersection = go.AddComponent<Assets.Code.Map.Generation.Row.TriggerIntersectionBhv>();
                Set(intersection, "m_SlowDownTarget", Child(go, "SlowDownTarget").transform);
                Set(intersection, "m_RoadDistanceToAdvance", 3f * tile); // far enough along the chosen road that the coach keeps to it
                foreach (var (state, z) in new[] { (Assets.Code.Map.IntersectionState.SLOW_DOWN, -0.5f), (Assets.Code.Map.IntersectionState.CHOICE_RESULT, 0.25f) })
                {
                    GameObject queue = Child(go, state.GetName());
                    BoxCollider box = queue.AddComponent<BoxCollider>();
                    box.isTrigger = true;
                    box.center = new Vector3(0f, -0.5f, z * tile);
                    box.size = new Vector3(tile, 1f, 0.5f * tile);
                    Set(queue.AddComponent<Assets.Code.Map.Generation.IntersectionQueueStateBhv>(), "m_IntersectionState", new Assets.Code.Map.Generation.Row.SelectionIntersectionState(state));
                }
                Loaded(go);
            }));
            return data;
        }

        // A fork's and a join's road tiles (the roads run up the map; the generation mirrors them): one road parting to both sides,
        // or two joining from both sides, on one tile; a road parting or joining straight on and off to a side on a tile two long
        // (the generation gives the straight road's cell beside the side road's corner to the same tile).
        private static void ForkTiles(Action<string, Action<Assets.Code.Map.Generation.TileRoadBhv>> tile)
        {
            var (down, up, upLeft, upRight, downLeft, downRight) = (Assets.Code.Grid.ConnectionDirection.DOWN, Assets.Code.Grid.ConnectionDirection.UP,
                Assets.Code.Grid.ConnectionDirection.UP_LEFT, Assets.Code.Grid.ConnectionDirection.UP_RIGHT, Assets.Code.Grid.ConnectionDirection.DOWN_LEFT,
                Assets.Code.Grid.ConnectionDirection.DOWN_RIGHT);
            Vector2Int first = Vector2Int.zero, second = Vector2Int.up;
            foreach (var (name, roads) in new[]
            {
                ("RoadFork", new[] { (down, first, upLeft, first), (down, first, upRight, first) }),
                ("RoadJoin", new[] { (downLeft, first, up, first), (downRight, first, up, first) }),
                ("RoadForkLong", new[] { (down, first, up, second), (down, first, upRight, first) }),
                ("RoadForkLongDiagonal", new[] { (downLeft, first, up, second), (downLeft, first, upRight, first) }),
                ("RoadJoinLong", new[] { (down, first, up, second), (downLeft, second, up, second) }),
                ("RoadJoinLongDiagonal", new[] { (down, first, upRight, second), (downLeft, second, upRight, second) }),
            })
                tile(name, t =>
                {
                    var defs = new List<Assets.Code.Map.Generation.Row.RoadDefinition>();
                    foreach (var (from, inCell, to, outCell) in roads)
                    {
                        var road = new Assets.Code.Map.Generation.Row.RoadDefinition();
                        road.SetInDir(from);
                        road.SetOutDir(to);
                        road.SetInCoords(inCell);
                        road.SetOutCoords(outCell);
                        road.SetupDefaultRoad();
                        defs.Add(road);
                    }
                    Set(t, "m_roads", defs);
                    if (!name.Contains("Long")) return;
                    Set(t, "m_shape", new Assets.Code.Grid.SelectionGridShape(Assets.Code.Grid.GridShape.ONE_BY_TWO));
                    BoxCollider ground = Child(t.gameObject, "Ground2").AddComponent<BoxCollider>(); // the second cell's ground
                    ground.center = new Vector3(0f, -0.5f, Assets.Code.Game.GameConstants.TILE_SIZE);
                    ground.size = new Vector3(Assets.Code.Game.GameConstants.TILE_SIZE, 1f, Assets.Code.Game.GameConstants.TILE_SIZE);
                });
        }

        // The driving HUD's route indicators, one for each road at an intersection (held to choose it: with the keyboard, steered
        // toward, A or D): blank art, the fill timeline the hold runs for, its left, forward and right places.
        private static void RouteIndicators(Assets.Code.Game.GameUIBhv ui)
        {
            GameObjectPoolBhv pool = Child(ui.gameObject, "RouteIndicators").AddComponent<GameObjectPoolBhv>();
            pool.prefab = Player.CreatePrefab("RouteIndicator", RouteIndicator);
            Set(ui, "m_roadIntersectionPreviewPool", pool);
        }

        private static void RouteIndicator(GameObject go)
        {
            go.SetActive(false);
            go.AddComponent<RectTransform>();
            var indicator = go.AddComponent<RoadIndicatorUIBhv>();
            Objects(indicator, "m_dataContextBhv", "m_rootCanvas", "m_indicatorBg", "m_revealedGObj", "m_hiddenGObj", "m_highlight", "m_candleObj", "m_doomObj",
                "m_titleContainer", "m_descContentSizeFitter", "m_leftDirectionObj", "m_forwardDirectionObj", "m_rightDirectionObj", "m_playableDirector", "m_hoverTimeline",
                "m_confirmTimeline", "m_fillPlayableDirector", "m_fillImage");
            Set(indicator, "m_dataContext", Get(indicator, "m_dataContextBhv"));
            Events(indicator, "event:/sfx/road/", "hoverLoopSfx", "holdSfx", "confirmSfx");
            Set(indicator, "m_routeImage", Child(Child(go, "Route"), "Image").AddComponent<Image>());
            Set(indicator, "m_threeDirectionIntersectionPositions", new List<Vector3> { Vector3.left, Vector3.up, Vector3.right });
            Set(indicator, "m_twoDirectionIntersectionPositions", new List<Vector3> { Vector3.left, Vector3.right });
            // The fill the hold runs for: half a second (a marker at its end).
            TimelineAsset fill = Timeline("Fill");
            var track = ScriptableObject.CreateInstance<MarkerTrack>();
            Set(track, "m_Parent", fill);
            Set(fill, "m_MarkerTrack", track);
            var end = ScriptableObject.CreateInstance<SignalEmitter>();
            end.time = 0.5;
            Set(track, "m_Markers", new List<Marker> { end });
            ((PlayableDirector)Get(indicator, "m_fillPlayableDirector")).playableAsset = fill;
            foreach (Transform part in go.GetComponentsInChildren<Transform>(true)) if (!(part is RectTransform)) part.gameObject.AddComponent<RectTransform>();
            Loaded(go);
        }

        // ---- Hero screens: the character sheet (its skills and relationships tabs), the token glossary ----

        // The character sheet the CharacterSheet and Relationships keys open (the mirrored one a controller opens is the same
        // prefab), and the token glossary the TokenReferenceView key holds open; blank art.
        private static void HeroScreens(CommonUiBhv common)
        {
            GameObject sheet = CharacterSheet();
            Set(common, "m_characterSheetPrefab", sheet);
            Set(common, "m_mirroredCharacterSheetPrefab", sheet);
            StandInCatalog.Register("UI/TokenGlossary.prefab", TokenGlossary());
            Set(common, "m_tokenGlossaryRef", new AssetReferenceGameObject("UI/TokenGlossary.prefab"));
            // The trinket (Excel/hero_screens.Group.csv) as the inventories show it, and its type and sub type's background.
            InnStoreItem("lucky_charm");
            StandInCatalog.Register("Items/Backgrounds/trinket_charm.prefab", ItemBackground("trinket"));
        }

        // The heroes' second skill (its data in Excel/hero_screens.Group.csv), which the sheet's skills swap in for their first.
        private static ResourceSkillBase s_secondSkill;

        private static ResourceSkillBase SecondSkill()
        {
            if (s_secondSkill != null) return s_secondSkill;
            s_secondSkill = Named(ScriptableObject.CreateInstance<ResourceZoomInSkill>(), "jab");
            Set(s_secondSkill, "m_ZoomIn", false); // presented in line
            StandInCatalog.Register("Assets/Resources/Skills/jab.asset", s_secondSkill, BaseGameLabel);
            return s_secondSkill;
        }

        // The sheet: its top bar (the hero's name field, a tab a panel), the skills panel with the hero's stats (skill slots and
        // rank pips, the combat item and trinket slots, quirks, tooltips) and the relationships panel (a teammate's affinity each).
        private static GameObject CharacterSheet() => Player.CreatePrefab("CharacterSheet", go =>
        {
            go.AddComponent<RectTransform>();
            UiScreenBhv screen = go.AddComponent<UiScreenBhv>();
            var data = go.AddComponent<DataContextBhv>();
            var sheet = go.AddComponent<CharacterSheetUiBhv>();
            Set(sheet, "m_screenBhv", screen);
            Set(sheet, "m_dataContextBhv", data);
            Parts(sheet, "m_canvasGroup", "m_heroSelectBackgroundObject", "m_characterSheetTopBarBhv", "m_characterSheetRotatingModelBhv", "m_heroSealTooltip",
                "m_skillLoadoutButtonContainer", "m_skillLoadoutButton", "m_editNamePrompt", "m_tooltipViewOverlay", "m_tooltipPointerObj");
            Objects((Component)Get(sheet, "m_characterSheetRotatingModelBhv"), "m_rotatingModel");
            var bar = (CharacterSheetTopBarUiBhv)Get(sheet, "m_characterSheetTopBarBhv");
            Parts(bar, "m_characterSheetActorTitleBhv", "m_tabsGO", "m_combatSkillNotification", "m_relationshipNotification", "m_conditionsNotification");
            var title = (CharacterSheetActorTitleUiBhv)Get(bar, "m_characterSheetActorTitleBhv");
            Parts(title, "m_dataContextBhv", "m_nameInputField", "m_editNameObj", "m_renameFill");
            Set(title, "m_parentCharSheetBhv", sheet);
            var name = (TMP_InputField)Get(title, "m_nameInputField");
            Player.AddPersistentListener((UnityEventBase)name.onSelect, title.OnEdittingName);
            Player.AddPersistentListener((UnityEventBase)name.onDeselect, title.OnDeselect);
            Player.AddPersistentListener((UnityEventBase)name.onEndEdit, title.OnEditNameComplete);
            Player.AddPersistentListener(((GameObject)Get(title, "m_editNameObj")).AddComponent<Button>().onClick, title.OnEditNameButtonPressed);
            var tabs = (GameObject)Get(bar, "m_tabsGO");
            GameObject skills = SheetTab(tabs, CharacterSheetUiBhv.Tab.Skills), relationships = SheetTab(tabs, CharacterSheetUiBhv.Tab.Relationships);
            var stats = UiChild(skills, "Stats").AddComponent<CharacterSheetStatsUiBhv>();
            Set(sheet, "m_characterSheetStatsBhv", stats);
            SheetStats(stats, sheet);
            var display = UiChild(relationships, "Relationships").AddComponent<CharacterSheetRelationshipDisplay>();
            Set(display, "m_Key", "actor_guid");
            Parts(display, "m_defaultLighting", "m_positiveLighting", "m_negativeLighting", "m_arcImage");
            Set(display, "m_AffinityRelationshipDatabase", RelationshipDatabase());
            var mates = new List<DataContextBhv>();
            for (int i = 0; i < 3; i++)
            {
                GameObject mate = UiChild(display.gameObject, "TeamMate" + i);
                mates.Add(mate.AddComponent<DataContextBhv>());
                var actor = mate.AddComponent<CharacterSheetRelationshipActorUiBhv>();
                Parts(actor, "m_PipContainer", "m_relationshipTooltip", "m_fullBand", "m_positiveBand", "m_veryPositiveBand", "m_negativeBand", "m_veryNegativeBand", "m_portraitBoarder");
                var pips = Child(mate, "Pips").AddComponent<GameObjectPoolBhv>();
                pips.prefab = Player.CreatePrefab("Pip", pip => { pip.AddComponent<RectTransform>(); UiChild(pip, "Fill").AddComponent<Image>(); });
                Set(actor, "m_pipPool", pips);
            }
            Set(display, "m_TeamMateDataContexts", mates);
            Player.AddPersistentListener(Child(go, "CloseButton").AddComponent<Button>().onClick, sheet.HandleCloseButton);
            Loaded(go);
        });

        // A tab of the sheet's top bar and the panel it shows.
        private static GameObject SheetTab(GameObject tabs, CharacterSheetUiBhv.Tab tab)
        {
            GameObject button = UiChild(tabs, tab + "Tab");
            button.AddComponent<Button>();
            var bhv = button.AddComponent<CharacterSheetTabBhv>();
            Set(bhv, "m_tab", tab);
            GameObject panel = UiChild(tabs.transform.parent.parent.gameObject, tab + "Panel");
            Set(bhv, "m_charSheetPanelGO", panel);
            return panel;
        }

        private static void SheetStats(CharacterSheetStatsUiBhv stats, CharacterSheetUiBhv sheet)
        {
            Set(stats, "m_parentBhv", sheet);
            Set(stats, "m_dataContextBhv", stats.gameObject.AddComponent<DataContextBhv>());
            Parts(stats, "m_arcImageCameraSpace", "m_combatSkillsAverageLaunchPipsPooledListBhv", "m_combatSkillsAverageTargetPipsPooledListBhv", "m_combatSkillsContainer",
                "m_combatItemContainer", "m_positiveQuirksContainerBhv", "m_negativeQuirksContainerBhv", "m_trinketContainerBhv", "m_healthTooltip", "m_stressTooltip", "m_speedTooltip",
                "m_resBleedTooltip", "m_resBlightTooltip", "m_resBurnTooltip", "m_resStunTooltip", "m_resMoveTooltip", "m_resDebuffTooltip", "m_resDiseaseTooltip",
                "m_resDeathsDoorTooltip", "m_sealTooltip", "m_storiesContainer", "m_unlockStoriesObj");
            // The disease quirk in a holder the sheet shows only for a diseased hero.
            Set(stats, "m_DiseaseQuirk", UiChild(UiChild(stats.gameObject, "Disease"), "DiseaseQuirk").AddComponent<CharacterSheetQuirkBhv>());
            // A rank pip: its fill and, fourth, the highlight a hovered skill's ranks light.
            GameObject pip = Player.CreatePrefab("RankPip", p =>
            {
                p.AddComponent<RectTransform>();
                var fill = UiChild(p, "Fill").GetComponent<RectTransform>();
                Set(p.AddComponent<SkillAveragePositionPipBhv>(), "m_fillTransforms", new List<RectTransform> { fill });
                for (int i = 1; i < 4; i++) UiChild(p, "Part" + i);
                Loaded(p);
            });
            foreach (string field in new[] { "m_combatSkillsLaunchPipPoolBhv", "m_combatSkillsTargetPipPoolBhv" })
            {
                var pool = Child(stats.gameObject, field.Substring(2)).AddComponent<GameObjectPoolBhv>();
                pool.prefab = pip;
                Set(stats, field, pool);
            }
            var skillSlots = Child(stats.gameObject, "SkillSlots").AddComponent<GameObjectPoolBhv>();
            skillSlots.prefab = Player.CreatePrefab("SheetSkill", button =>
            {
                button.AddComponent<RectTransform>();
                button.AddComponent<Button>();
                button.AddComponent<DataContextBhv>();
                button.AddComponent<SkillTooltipBhv>();
                var skill = button.AddComponent<CharacterSheetSkillButtonBhv>();
                Parts(skill, "m_OverlaySelectedImage", "m_OverlayHoveredImage", "m_notificationIcon", "m_textTooltipBhv");
                Loaded(button);
            });
            Set(stats, "m_combatSkillsPoolBhv", skillSlots);
            var itemSlots = Child(stats.gameObject, "ItemSlots").AddComponent<GameObjectPoolBhv>();
            itemSlots.prefab = Player.CreatePrefab("SheetCombatItem", slot =>
            {
                slot.AddComponent<RectTransform>();
                slot.AddComponent<DataContextBhv>();
                var container = slot.AddComponent<Assets.Code.UI.Items.CombatInventoryItemContainerBhv>();
                ItemSlots<Assets.Code.UI.Items.CombatInventoryItemBhv>(container, "m_dataContextBhv", "m_emptyGlow", "m_equipNotification", "m_emptyTooltip");
                Loaded(slot);
            });
            Set(stats, "m_combatItemSkillsPoolBhv", itemSlots);
            ItemSlots<Assets.Code.UI.Items.TrinketInventoryItemBhv>((Component)Get(stats, "m_trinketContainerBhv"), "m_emptyGlow", "m_equipItemNotification", "m_emptyItemObj", "m_tooltipBhv", "m_emptyTooltipBhv");
            // A quirk container is its own background and pooled list: its pool spawns entries into it, and the sheet recycles the
            // list's elements before it shows the next hero's.
            foreach (string field in new[] { "m_positiveQuirksContainerBhv", "m_negativeQuirksContainerBhv" })
            {
                var container = (Component)Get(stats, field);
                Set(container, "m_background", container.gameObject.AddComponent<Image>());
                Set(container, "m_pooledListBhv", container.gameObject.AddComponent<PooledListBhv>());
            }
            foreach (string field in new[] { "m_positiveQuirksPoolBhv", "m_negativeQuirksPoolBhv", "m_memoryPool", "m_storiesPoolBhv" })
                Set(stats, field, Pool(Child(stats.gameObject, field.Substring(2)), field.Substring(2, field.Length - 9)));
            SheetQuirks(stats);
            ((GameObjectPoolBhv)Get(stats, "m_memoryPool")).prefab = RewardItem("SheetMemory"); // a memory the hero carries
        }

        // An item container's slots: a slot a pooled item of the container's kind, blank art.
        private static void ItemSlots<TItem>(Component container, params string[] parts) where TItem : Component
        {
            Parts(container, "m_containerRect", "m_pooledListBhv");
            GameObjectPoolBhv pool = Child(container.gameObject, "Slots").AddComponent<GameObjectPoolBhv>();
            pool.prefab = Player.CreatePrefab(typeof(TItem).Name, item =>
            {
                item.AddComponent<RectTransform>();
                item.AddComponent<CanvasGroup>();
                item.AddComponent<ItemTooltipBhv>();
                item.AddComponent<DataContextBhv>();
                var bhv = item.AddComponent<TItem>();
                Set(bhv, "m_emptyItemBackgroundPrefab", Player.CreatePrefab("EmptySlot", empty => empty.AddComponent<RectTransform>()));
                Parts(bhv, "m_itemQtyGO", "m_itemInteractivityOverlayGO", "m_itemHoverOverlay", "m_selectable");
                Parts(bhv, parts);
                item.transform.Find("itemQtyGO").gameObject.AddComponent<TextMeshProUGUI>();
                Loaded(item);
            });
            Set(container, "m_gameObjectPoolBhv", pool);
        }

        // The token glossary: one entry, an override of the buff token's name and detail (in the buff colour), in its pooled container.
        private static GameObject TokenGlossary() => Player.CreatePrefab("TokenGlossary", go =>
        {
            go.AddComponent<RectTransform>();
            UiScreenBhv screen = go.AddComponent<UiScreenBhv>();
            var glossary = go.AddComponent<TokenGlossaryWidgetBhv>();
            Set(glossary, "m_screenBhv", screen);
            Parts(glossary, "m_highlight", "m_tokenContainerTransform");
            var pool = Child(go, "Tokens").AddComponent<GameObjectPoolBhv>();
            pool.prefab = Player.CreatePrefab("Token", token => { token.AddComponent<RectTransform>(); token.AddComponent<DataContextBhv>(); token.AddComponent<TextTooltipBhv>(); Loaded(token); });
            Set(glossary, "m_tokenObjectPool", pool);
            Type type = typeof(TokenGlossaryWidgetBhv).GetNestedType("TokenGlossaryGroup", BindingFlags.NonPublic);
            object group = Activator.CreateInstance(type);
            Set(group, "m_colorId", "stat_buff");
            Set(group, "m_tokenTag", "glossary");
            Set(group, "m_tokenGlossaryOverrides", new[] { new TokenGlossaryWidgetBhv.TokenGlossaryOverride { m_tokenId = "buff" } });
            var groups = Array.CreateInstance(type, 1);
            groups.SetValue(group, 0);
            Set(glossary, "m_tokenGlossaryGroups", groups);
            Loaded(go);
        });

        // ---- Discard: the inventory's discard drop area, the confirmation an item dropped on it asks for ----

        // The confirmation an item dropped on the discard area asks for; blank art.
        private static void DiscardScreens(CommonUiBhv common) => Set(common, "m_discardItemConfirmationPrefab", ConfirmationDialog());

        // The inventory's droppable canvas, hidden until the screen shows it while a bag item is dragged: the discard area on it.
        private static void DiscardArea(GameObject droppableCanvas)
        {
            droppableCanvas.SetActive(false);
            UiChild(droppableCanvas, "DiscardArea").AddComponent<Assets.Code.UI.Items.DroppableRemovePlayerInventoryItemBhv>();
        }

        // An item icon's image with its blank sprite, the one a drag shows.
        private static GameObject IconImage(GameObject icon, string id)
        {
            var image = Child(icon, "Image").AddComponent<Image>();
            image.sprite = Named(Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero), id);
            return image.gameObject;
        }

        // ---- Skill loadout: the skill loadout screen the character sheet's loadout button toggles ----

        // The screen: its save button (the hero's equipped skills saved as a new loadout of its class) and a row a saved loadout of
        // the hero's class (its pool's template, hidden, on the screen): clicked, the row puts its skills on the hero; its name field
        // (edited from its edit button) and delete button. Blank art. The sheet's loadout button, in the part the sheet shows only
        // when editable, toggles it.
        private static void SkillLoadoutScreen(CommonUiBhv common)
        {
            Set(common, "m_skillLoadoutScreenPrefab", Player.CreatePrefab("SkillLoadoutScreen", go =>
            {
                go.AddComponent<RectTransform>();
                var widget = go.AddComponent<SkillLoadoutWidgetBhv>();
                Set(widget, "m_screenBhv", go.AddComponent<UiScreenBhv>());
                Set(widget, "m_saveLoadoutButton", PersistentButton(go, "SaveButton", widget.OnSaveLoadout));
                GameObject row = UiChild(go, "Loadout");
                var entry = row.AddComponent<LoadoutSelectBhv>();
                Player.AddPersistentListener(row.AddComponent<Button>().onClick, entry.OnClickSubmit);
                Parts(entry, "m_nameInputLabel", "m_dataContextBhv", "m_director");
                var name = (TMP_InputField)Get(entry, "m_nameInputLabel");
                name.textComponent = UiChild(name.gameObject, "Text").AddComponent<TextMeshProUGUI>();
                Player.AddPersistentListener((UnityEventBase)name.onSelect, entry.OnEdittingName);
                Player.AddPersistentListener((UnityEventBase)name.onDeselect, entry.OnNameDeselect);
                Player.AddPersistentListener((UnityEventBase)name.onEndEdit, entry.OnEditNameComplete);
                PersistentButton(row, "EditNameButton", entry.OnEditNameButtonPressed);
                Player.AddPersistentListener(Child(row, "DeleteButton").AddComponent<Button>().onClick, widget.OnDeleteLoadoutButton, entry);
                GameObjectPoolBhv pool = Child(go, "Loadouts").AddComponent<GameObjectPoolBhv>();
                pool.prefab = row;
                Set(pool, "m_PrefabBehaviours", GameObjectPoolBhv.PrefabBehaviours.Hide);
                Set(widget, "m_loadoutObjPool", pool);
                Loaded(go);
            }));
            var sheet = ((GameObject)Get(common, "m_characterSheetPrefab")).GetComponent<CharacterSheetUiBhv>();
            var button = (Button)Get(sheet, "m_skillLoadoutButton");
            button.transform.SetParent(((GameObject)Get(sheet, "m_skillLoadoutButtonContainer")).transform, false);
            Player.AddPersistentListener(button.onClick, ((CharacterSheetStatsUiBhv)Get(sheet, "m_characterSheetStatsBhv")).OnSkillLoadoutButtonPressed);
        }

        // ---- Pet name: the string input dialog a pet on the coach is renamed through ----

        // The name input dialog (submitting on the coach's pet renames it): its title, its name field (the end of an edit kept by
        // the dialog), its confirm and decline buttons; blank art. Also the pet (Excel/pet.Group.csv) as the inventories show it.
        private static void PetNameDialog(CommonUiBhv common)
        {
            InnStoreItem("hound");
            Set(common, "m_stringInputDialogPrefab", Player.CreatePrefab("NameInputDialog", go =>
            {
                UiScreenBhv screen = go.AddComponent<UiScreenBhv>();
                go.AddComponent<DataContextBhv>();
                var dialog = go.AddComponent<NameInputDialogBhv>();
                Set(dialog, "m_screenBhv", screen);
                Set(dialog, "m_TitleText", Child(go, "Title").AddComponent<TextMeshProUGUI>());
                TMP_InputField name = Child(go, "Name").AddComponent<TMP_InputField>();
                Player.AddPersistentListener(name.onEndEdit, dialog.OnEditNameComplete);
                Player.AddPersistentListener(name.onDeselect, dialog.OnDeselect);
                Set(dialog, "m_InputField", name);
                Set(dialog, "m_AcceptBtn", PersistentButton(go, "ConfirmButton", dialog.OnConfirmPressed).gameObject);
                Set(dialog, "m_DeclineBtn", PersistentButton(go, "DeclineButton", dialog.OnDeclinePressed).gameObject);
                Loaded(go);
            }));
        }

        // ---- Faults and route audio: Valley's rough road (a route road event with its audio), the combat debug screen ----

        // Valley's rough road (its route row ships in Excel/route_audio.Group.csv, valid in the row of the Altar of Hope, whose road
        // gets it all but always and a route event by Valley's route generation data), under its label: a trigger across the road
        // on its centre line, as the shrine's, whose route audio plays the route's no-combat sound, or its combat sound when the
        // coach's wheels are gone.
        private static void RegisterRouteAudio()
        {
            GameObject prefab = Player.CreatePrefab("rough_road", go =>
            {
                RoadEventOnCentre(go, Assets.Code.Map.RoadEvents.RoadEventInteractionType.DRIVE_THROUGH);
                var audio = go.AddComponent<Assets.Code.Map.Triggers.TriggerRouteAudioBhv>();
                Set(audio, "m_noCombatEventRef", Event("event:/sfx/route/rough_road"));
                Set(audio, "m_combatEventRef", Event("event:/sfx/route/rough_road_combat"));
                Loaded(go);
            });
            StandInCatalog.Register("RoadEvents/rough_road.prefab", prefab, "ENV_" + BiomeType.VALLEY.GetName(), "BaseGame");
        }

        // The combat screen's debug container, which the Combat map's cheat (ctrl+J) shows and hides in a battle: hidden at first, its
        // buttons win or lose the battle or open the actor editor, wired to the battle info's debug handlers.
        private static void CombatDebug(CombatUiBhv combatUi, BattleInfoUiBhv battleInfo)
        {
            GameObject debug = (GameObject)Get(combatUi, "m_debugContainer");
            debug.SetActive(false);
            foreach (var (name, handler) in new (string, UnityAction)[] { ("WinButton", battleInfo.DebugWinCombat), ("LoseButton", battleInfo.DebugLoseCombat),
                ("ActorEditorButton", battleInfo.DebugShowActorEditorWindow) })
                PersistentButton(debug, name, handler);
        }

        // ---- Trinket loot: a cache's second table, the trinket (Excel/hero_screens.Group.csv) ----

        // A cache stop draws `cache_trinket` once after its own tables.
        private static void TrinketLoot(Assets.Code.Map.Generation.NodeType type, GameObject tile)
        {
            if (type == Assets.Code.Map.Generation.NodeType.CACHE)
                ((List<Assets.Code.Map.Triggers.StoreInventory>)Get(tile.GetComponentInChildren<Assets.Code.Map.Triggers.TriggerCacheBhv>(), "m_lootTables"))
                    .Add(new Assets.Code.Map.Triggers.StoreInventory { m_lootTable = "cache_trinket", m_drawQuantity = 1 });
        }

        // ---- Doom meter: the doom meter's notches and boss database, the doom reset screen ----

        // A doom meter (the driving HUD's, a story screen's): its notch template (a director and data context per notch), its fill
        // timelines, the boss database whose blessing sprites (blank) the notches show, and its tooltip (a UI element, placed by
        // the pointer as it is hovered; it lists the doom levels on).
        private static void DoomMeter(Component meter)
        {
            ((Component)Get(meter, "m_tooltipBhv")).gameObject.AddComponent<RectTransform>();
            GameObject notch = (GameObject)Get(meter, "m_doomNotchObject");
            notch.AddComponent<DataContextBhv>();
            notch.AddComponent<PlayableDirector>().extrapolationMode = DirectorWrapMode.None;
            Objects(meter, "m_fillAppearTimeline", "m_fillDisappearTimeline");
            Set(meter, "m_bossDatabase", BossDatabase());
        }

        private static Assets.Code.Boss.ResourceDatabaseBoss s_bossDatabase;

        // The bosses' resources (one, boss_a, its blessing sprites blank), by the boss's id.
        private static Assets.Code.Boss.ResourceDatabaseBoss BossDatabase() => s_bossDatabase ??=
            Database<Assets.Code.Boss.ResourceDatabaseBoss, Assets.Code.Boss.ResourceBoss>(Named(ScriptableObject.CreateInstance<Assets.Code.Boss.ResourceBoss>(), "boss_a"));

        // The doom reset screen the meter pushes when the doom reaches its max: its text and icon, its title's parts and materials,
        // and its continue button, which closes it; blank art.
        private static void DoomResetScreen(CommonUiBhv common) => Set(common, "m_doomResetScreenPrefab", Player.CreatePrefab("DoomResetScreen", go =>
        {
            go.AddComponent<RectTransform>();
            UiScreenBhv screen = go.AddComponent<UiScreenBhv>();
            var widget = go.AddComponent<DoomResetScreenWidgetBhv>();
            Set(widget, "m_dataContextBhv", go.AddComponent<DataContextBhv>());
            Set(widget, "m_bossDatabase", BossDatabase());
            Parts(widget, "m_titleText", "m_titleMask", "m_titleShineObj");
            foreach (string material in new[] { "m_defaultTitleTextMaterial", "m_cjkTitleTextMaterial" }) Set(widget, material, new Material((Shader)null));
            PersistentButton(go, "ContinueButton", screen.TryCloseScreen);
            Loaded(go);
        }));

        // ---- Hunter hire (job 10): the bounty hunter (bounty_hunter in Heroes; its class, a HIRE roster entry, and the run level
        // that offers it at the first inn ship in Excel/hunter.Group.csv and hunter_hire.RunLevel.csv), the inn's poster (its
        // scene's m_hunterPosterBhv) and the hire screen it opens ----

        // The hire screen the poster opens, by address: the party's four places a full party picks the replaced hero in (each
        // clicked selects its hero), the hire button and the controller's confirm (both hire); blank art.
        private static void HunterHireScreen(CommonUiBhv common)
        {
            StandInCatalog.Register("UI/HunterHire.prefab", Player.CreatePrefab("HunterHire", go =>
            {
                go.AddComponent<RectTransform>();
                UiScreenBhv screen = go.AddComponent<UiScreenBhv>();
                var widget = go.AddComponent<HunterHireScreenWidgetBhv>();
                Set(widget, "m_screenBhv", screen);
                Set(widget, "m_dataContextBhv", go.AddComponent<DataContextBhv>());
                Set(widget, "m_controllerInputBtn", PersistentButton(go, "ControllerHireButton", widget.OnHirePressed));
                PersistentButton(go, "HireButton", widget.OnHirePressed);
                GameObject party = Child(go, "FullParty");
                var places = new List<GameObject>();
                for (int i = 0; i < 4; i++)
                {
                    GameObject place = Child(party, "Hero" + i);
                    place.AddComponent<DataContextBhv>();
                    Button button = place.AddComponent<Button>();
                    Player.AddPersistentListener<int>(button.onClick, widget.SelectHero, i);
                    var icon = place.AddComponent<HighlightableIconButtonBhv>();
                    Set(icon, "m_button", button);
                    Set(icon, "m_highlightCanvasGroup", place.AddComponent<CanvasGroup>());
                    places.Add(place);
                }
                Set(widget, "m_fullPartySelectionContainer", party);
                Set(widget, "m_fullPartyHeroObjects", places);
                Loaded(go);
            }));
            Set(common, "m_hunterHirePrefab", new AssetReferenceGameObject("UI/HunterHire.prefab"));
        }

        // ---- Inn, next region, run end, Altar of Hope, hero story: the scenes loaded by address on demand ----

        private static void RegisterInnScenes()
        {
            StandInCatalog.RegisterScene("inn");
            Player.RegisterScene("inn", BuildInn);
            foreach (string embark in new[] { NextRegionEmbark, "embark_forest", "embark_city", "embark_coast" })
            {
                StandInCatalog.RegisterScene(embark);
                Player.RegisterScene(embark, BuildEmbark);
            }
            StandInCatalog.RegisterScene("altar_of_hope");
            Player.RegisterScene("altar_of_hope", BuildAltarOfHope);
            StandInCatalog.RegisterScene("hero_story_intro");
            Player.RegisterScene("hero_story_intro", BuildHeroStoryIntro);
            InnStoreItem("bandage");
            InnStoreItem("boss_memory"); // the memory the altar sells (Excel/memory.Group.csv)
            StandInCatalog.Register("Items/Backgrounds/memory.prefab", ItemBackground("memory"));
            InnStoreItem("hope_charm");
            // Each unlock track's presentation (the tracks in Excel/inn, altar and memory.Group.csv).
            foreach (string track in new[] { "stagecoach", "cosmetics", "dlc", "hero_a", "memory" })
                StandInCatalog.Register($"Assets/Resources/UnlockTracks/{track}.asset", Named(ScriptableObject.CreateInstance<Assets.Code.Unlock.ResourceUnlockTrack>(), track), BaseGameLabel);
        }

        // The hero story's intro: the presentation (its director, the party's place, its open and close timelines, the chapter
        // marks, the continue button).
        private static void BuildHeroStoryIntro()
        {
            GameObject root = new GameObject("HeroStoryIntro");
            GameObject spawns = Child(root, "SpawnPositions");
            Set(spawns.AddComponent<Assets.Code.Presentation.SpawnPositions>(), "m_SpawnPositions", new[] { Child(spawns, "Position0").transform });
            GameObject go = Child(root, "Presentation");
            var intro = go.AddComponent<Assets.Code.Story.HeroStoryIntroPresentationBhv>();
            Objects(intro, "m_dataContextBhv", "m_chapterIndicatorBhv", "m_uiTransitionTimeline", "m_continueButton");
            // Its open and close timelines end through their signals (the presentation holds its director at a timeline's end).
            PlayableDirector director = go.GetComponent<PlayableDirector>();
            foreach (string timeline in new[] { "m_openTimeline", "m_closeTimeline" }) Set(intro, timeline, SignalTimeline(go, timeline.Substring(2), (1, director.Stop)));
            Player.AddPersistentListener(((Button)Get(intro, "m_continueButton")).onClick, intro.OnContinuePressed);
            Component chapters = (Component)Get(intro, "m_chapterIndicatorBhv");
            var outlines = new List<Image>();
            var fills = new List<Image>();
            for (int i = 0; i < 4; i++)
            {
                outlines.Add(Child(chapters.gameObject, "Outline" + i).AddComponent<Image>());
                fills.Add(Child(chapters.gameObject, "Fill" + i).AddComponent<Image>());
            }
            Set(chapters, "m_chapterOutlines", outlines);
            Set(chapters, "m_chapterFills", fills);
            Loaded(root);
        }

        // The Altar of Hope: its installer with the altar and its UI (the candles, the embark buttons, the milestones' pool), and the
        // upgrades sub-screen listing the stagecoach's unlock track, each milestone bought by holding it.
        private static void BuildAltarOfHope()
        {
            GameObject installer = new GameObject("AltarOfHopeSystemsInstaller");
            installer.AddComponent<AltarOfHopeSystemsInstaller>();
            GameObjectPoolBhv milestones = Child(installer, "Milestones").AddComponent<GameObjectPoolBhv>();
            milestones.prefab = Player.CreatePrefab("Milestone", go =>
            {
                go.SetActive(false);
                go.AddComponent<RectTransform>();
                var milestone = go.AddComponent<ProgressTrackMilestoneBhv>();
                Set(milestone, "m_tooltipBhv", go.AddComponent<RewardLinkedTooltipBhv>());
                Events(milestone, "event:/sfx/altar/milestone_", "holdToPurchase");
                Objects(milestone, "m_completionObj", "m_holdDirector", "m_holdEffectSpawnPosition", "m_completedEffectSpawnPosition", "m_completionDirector", "m_smallBurstAsset", "m_largeBurstAsset", "m_hoveredObj", "m_buttonPrompt");
                Loaded(go);
            });
            var altar = Child(installer, "AltarOfHopeBhv").AddComponent<Assets.Code.AltarOfHope.AltarOfHopeBhv>();
            var ui = Child(installer, "AltarOfHopeUiBhv").AddComponent<AltarOfHopeUiBhv>();
            Set(altar, "m_MapCanvasGroup", Child(installer, "Map").AddComponent<CanvasGroup>());
            Set(altar, "m_MilestonePool", milestones);
            Set(altar, "m_AltarOfHopeUi", ui);
            Set(ui, "m_milestonePool", milestones);
            Objects(ui, "m_dataContextBhv", "m_embarkBtn", "m_mouseEmbarkBtn", "m_titleObj", "m_candleChangeDirector", "m_selectionDiamond");
            Player.AddPersistentListener(((GameObject)Get(ui, "m_mouseEmbarkBtn")).AddComponent<Button>().onClick, ui.OnEmbark);
            GameObject upgrades = SubScreen<Assets.Code.UI.Screens.AltarGeneralSubScreenBhv>("Upgrades", UpgradesScreen);
            GameObject screens = Child(installer, "SubScreens");
            var collection = screens.AddComponent<Assets.Code.UI.Widgets.SubScreenCollectionBhv>();
            Set(collection, "m_GameMode", new Assets.Code.Game.SelectionGameModeType(Assets.Code.Game.GameModeType.ALTAR_OF_HOPE));
            Set(collection, "m_SubScreenPrefabs", new List<GameObject> { upgrades, SubScreen<Assets.Code.UI.Screens.AltarClassSubScreenBhv>("Classes", ClassesScreen) });
            ((List<GameObject>)Get(collection, "m_SubScreenPrefabs")).AddRange(new[] { SubScreen<AltarCollectionSubscreenBhv>("Collection", CollectionScreen), SubScreen<Assets.Code.UI.Screens.AltarMemorySubScreenBhv>("Memories", MemoriesScreen),
                SubScreen<AltarCosmeticSubScreenBhv>("Cosmetics", CosmeticsScreen), SubScreen<Assets.Code.UI.Screens.AltarItemSubScreenBhv>("Items", ItemsScreen) });
            SubScreenButtons(collection);
            Set(ui, "m_altarSubScreenCollectionBhv", collection);
            ModeAudio(installer, (typeof(Assets.Code.Audio.Ambience.AltarOfHopeAmbienceBhv), "event:/ambience/altar_of_hope"));
            Loaded(installer);
        }

        // A skill tooltip's panel (the milestones' reward-linked one among them): the skill's launch and target ranks (a group of
        // four rank icons with the links between them), its target labels' pool, its distance mark and, on a reward-linked
        // panel, its skill and reward parts.
        private static void SkillTooltipPanel(SkillTooltipCanvasElementBhv panel)
        {
            Parts(panel, "m_skillPositions", "m_skillDistanceObj");
            GameObjectPoolBhv targets = Child(panel.gameObject, "SkillTargetLabels").AddComponent<GameObjectPoolBhv>();
            targets.prefab = Player.CreatePrefab("SkillTargetLabel", label => { label.AddComponent<RectTransform>(); label.AddComponent<DataContextBhv>(); label.AddComponent<TextMeshProUGUI>(); Loaded(label); });
            Set(panel, "m_skillTargetLabelPool", targets);
            SkillPositionUiBhv positions = panel.transform.Find("skillPositions").GetComponent<SkillPositionUiBhv>();
            Set(positions, "m_skillPositionMaxIconCount", 4);
            Parts(positions, "m_skillPositionGroups");
            foreach (string prefab in new[] { "m_skillPositionGroupPrefab", "m_skillPositionIconPrefab", "m_skillPositionLinkPrefab" })
                Set(positions, prefab, Player.CreatePrefab(prefab.Substring(2), go => { go.AddComponent<RectTransform>(); if (prefab != "m_skillPositionGroupPrefab") go.AddComponent<Image>(); }));
            if (panel is RewardLinkedTooltipCanvasElement) Parts(panel, "m_skillTooltipObj", "m_textRewardTooltipObj", "m_layoutContainer");
            if (panel is UpgradeSkillTooltipCanvasElementBhv) UpgradeTooltipPanel(panel);
        }

        // The upgrades sub-screen: a pool of track rows (each with its progress bar, its upgrade button, its icon's timelines), and
        // the tracks it lists.
        private static void UpgradesScreen(Assets.Code.UI.Screens.AltarGeneralSubScreenBhv screen)
        {
            GameObjectPoolBhv rows = Child(screen.gameObject, "Tracks").AddComponent<GameObjectPoolBhv>();
            rows.prefab = Player.CreatePrefab("Track", go =>
            {
                go.SetActive(false);
                var track = go.AddComponent<AltarGeneralObjectBhv>();
                Objects(track, "m_dataContextBhv", "m_upgradeButton", "m_iconDirector", "m_iconClickAsset", "m_iconHoldAsset");
                TrackProgress(go, track);
                Loaded(go);
            });
            Set(screen, "m_statObjectPool", rows);
            var tracks = ScriptableObject.CreateInstance<Assets.Code.Data.StringValues>();
            Set(tracks, "m_values", new List<string> { "stagecoach" });
            Set(screen, "m_upgradeTrackValues", tracks);
        }

        // An altar track entry's progress bar and its hold and complete vfx pools.
        private static void TrackProgress(GameObject go, MonoBehaviour track)
        {
            GameObject bar = Child(go, "Progress");
            bar.AddComponent<RectTransform>();
            Objects(bar.AddComponent<ProgressTrackBhv>(), "m_progressSlider", "m_barDirector");
            Set(track, "m_singleProgressTrack", bar.GetComponent<ProgressTrackBhv>());
            Set(track, "m_vfxPools", new[] { Pool(Child(go, "HoldVfx"), "HoldVfx"), Pool(Child(go, "CompleteVfx"), "CompleteVfx") });
            Events(track, "event:/sfx/altar/", "trackSpend", "trackMilestone", "trackMilestoneMax", "trackHoldToPurchase");
        }

        // The classes sub-screen: a pool of class entries (each with its portrait's pointer, whose click spends a candle
        // on the class's unlock track, its progress bar, its icon's timelines), in a scroll view.
        private static void ClassesScreen(Assets.Code.UI.Screens.AltarClassSubScreenBhv screen)
        {
            GameObjectPoolBhv entries = Child(screen.gameObject, "Classes").AddComponent<GameObjectPoolBhv>();
            entries.prefab = Player.CreatePrefab("Class", go =>
            {
                go.SetActive(false);
                go.AddComponent<RectTransform>();
                var track = go.AddComponent<AltarClassHeroBhv>();
                Objects(track, "m_dataContextBhv", "m_upgradeButton", "m_spriteIcon", "m_iconDirector", "m_iconHoverAsset", "m_iconClickAsset", "m_characterUnlockAsset", "m_progressSliderObject");
                var portrait = Child(go, "Portrait").AddComponent<Assets.Code.ui.UIPointerDownBhv>();
                foreach (string pointerEvent in new[] { "m_pointerDownEvent", "m_pointerUpEvent", "m_pointerClickEvent", "m_pointerRightClickEvent" }) Set(portrait, pointerEvent, new UnityEngine.Events.UnityEvent());
                Player.AddPersistentListener((UnityEngine.Events.UnityEvent)Get(portrait, "m_pointerClickEvent"), track.OnIconClick);
                Set(track, "m_uiPointerBhv", portrait);
                TrackProgress(go, track);
                Loaded(go);
            });
            Set(screen, "m_classObjectPool", entries);
            Set(screen, "m_scrollRect", Child(screen.gameObject, "Scroll").AddComponent<ScrollRect>());
        }

        // The collection sub-screen: the items collected or unlocked, a reward item each (with its notification icon) in
        // its scroll, and its filter tabs (currencies, the default; rest items), each clicked or stepped to with the tab keys.
        private static void CollectionScreen(AltarCollectionSubscreenBhv screen)
        {
            GameObject filters = Child(screen.gameObject, "Filters");
            InventoryFilter<CollectionInventoryFilterBhv>(filters, "Currency", Assets.Code.Item.ItemType.CURRENCY);
            InventoryFilter<CollectionInventoryFilterBhv>(filters, "Rest", Assets.Code.Item.ItemType.REST);
            InventoryFilterBhv[] tabs = filters.GetComponentsInChildren<InventoryFilterBhv>(true);
            foreach (InventoryFilterBhv tab in tabs) Set(tab, "collectionSubscreenBhv", screen);
            Set(screen, "m_filters", tabs);
            Set(screen, "m_defaultFilter", tabs[0]);
            Parts(screen, "m_itemScroll");
            GameObjectPoolBhv items = Child(((Component)Get(screen, "m_itemScroll")).gameObject, "Items").AddComponent<GameObjectPoolBhv>();
            items.gameObject.AddComponent<RectTransform>();
            items.gameObject.AddComponent<ContentSizeFitter>();
            items.prefab = RewardItem("CollectionItem");
            Set(screen, "m_itemPool", items);
            Set(screen, "m_itemContainer", items.transform);
        }

        // An item shown as it is, not taken (the collection's, the sheet's memories): its tooltip, background, border, icon, quantity,
        // notification icon and hover overlay; blank art.
        private static GameObject RewardItem(string name) => Player.CreatePrefab(name, item =>
        {
            item.SetActive(false);
            item.AddComponent<RectTransform>();
            item.AddComponent<DataContextBhv>();
            Parts(item.AddComponent<Assets.Code.UI.Items.UninteractableRewardItemBhv>(), "m_itemTooltipBhv", "m_backgroundImage", "m_borderImage", "m_itemIcon", "m_qtyObj", "m_notificationIcon", "m_hoverOverlay");
            Loaded(item);
        });

        // The memories sub-screen: the memory track (its milestones bought by holding them), a row a hero who survived a
        // boss (its portrait, right-clicked for the sheet, and a slot a memory slot, clicked to choose), the panel listing the altar's
        // memories for sale (each clicked to buy it for the slot), the memory button's timelines; blank art.
        private static void MemoriesScreen(Assets.Code.UI.Screens.AltarMemorySubScreenBhv screen)
        {
            Objects(screen, "m_memoryButtonDirector", "m_hoverAsset", "m_clickAsset", "m_noMemoriedActorsObj");
            GameObject trackObj = Child(screen.gameObject, "MemoryTrack");
            trackObj.AddComponent<RectTransform>();
            var track = trackObj.AddComponent<AltarProgressTrackBaseBhv>();
            Objects(track, "m_dataContextBhv", "m_upgradeButton");
            TrackProgress(trackObj, track);
            Set(screen, "m_memoryProgressTrack", track);
            GameObject panelObj = Child(screen.gameObject, "SelectionPanel");
            panelObj.AddComponent<RectTransform>();
            var panel = panelObj.AddComponent<AltarMemorySelectionPanelBhv>();
            Objects(panel, "m_dataContextBhv", "m_scrollObj", "m_scrollContainer");
            ((GameObject)Get(panel, "m_scrollObj")).AddComponent<ScrollRect>();
            Set(panel, "m_activeObjects", new List<GameObject> { Child(panelObj, "Frame") });
            GameObjectPoolBhv offers = Child(panelObj, "Memories").AddComponent<GameObjectPoolBhv>();
            offers.gameObject.AddComponent<RectTransform>();
            offers.prefab = Player.CreatePrefab("SelectMemory", go =>
            {
                go.SetActive(false);
                go.AddComponent<RectTransform>();
                go.AddComponent<ItemTooltipBhv>();
                var offer = go.AddComponent<AltarSelectMemoryBhv>();
                Objects(offer, "m_itemIcon", "m_dataContextBhv", "m_hoverImage");
                Set(offer, "m_itemTooltip", go.GetComponent<ItemTooltipBhv>());
                Player.AddPersistentListener(go.AddComponent<Button>().onClick, offer.SelectMemory);
                Loaded(go);
            });
            Set(panel, "m_selectMemoryPool", offers);
            Set(screen, "m_selectionPanel", panel);
            GameObjectPoolBhv rows = Child(screen.gameObject, "Heroes").AddComponent<GameObjectPoolBhv>();
            rows.prefab = Player.CreatePrefab("MemoryHero", go =>
            {
                go.SetActive(false);
                go.AddComponent<RectTransform>();
                var row = go.AddComponent<AltarMemoryActorBhv>();
                Objects(row, "m_dataContextBhv", "m_memoryContainer");
                var portrait = Child(go, "Portrait").AddComponent<Assets.Code.ui.UIPointerDownBhv>();
                foreach (string pointerEvent in new[] { "m_pointerDownEvent", "m_pointerUpEvent", "m_pointerClickEvent", "m_pointerRightClickEvent" }) Set(portrait, pointerEvent, new UnityEngine.Events.UnityEvent());
                Player.AddPersistentListener((UnityEngine.Events.UnityEvent)Get(portrait, "m_pointerRightClickEvent"), row.OnActorIconRightClick);
                GameObject slot = Child(go, "MemorySlot");
                slot.AddComponent<RectTransform>();
                slot.AddComponent<ItemTooltipBhv>();
                var memory = slot.AddComponent<AltarMemoryBhv>();
                Objects(memory, "m_dataContextBhv", "m_director", "m_hoverAsset", "m_clickAsset", "m_lockedTooltipBhv");
                Set(memory, "m_tooltipBhv", slot.GetComponent<ItemTooltipBhv>());
                Set(memory, "m_bossSprites", new List<Sprite> { Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero) });
                Player.AddPersistentListener(slot.AddComponent<Button>().onClick, memory.OnClick);
                Set(row, "m_memoryObject", slot);
                Loaded(go);
            });
            Set(screen, "m_actorMemoryPool", rows);
        }

        // ---- The Altar of Hope's cosmetics: hero_a's weapon kit and palette, rolled for candles, cycled at hero select ----

        // hero_a's cosmetics (their unlocks and the table `hero_a_cosmetics` rolling them ship in Excel/altar.Group.csv): its weapon
        // kit (a blank art prefab, with the material properties a palette sets) and its palette (no material overrides), each on
        // the hero's actor, under the base game's label.
        private static void RegisterCosmetics()
        {
            string art = "Actors/hero_a_kit_art.prefab";
            StandInCatalog.Register(art, Player.CreatePrefab("hero_a_kit_art", go => { go.AddComponent<Assets.Code.Combat.Signals.BoneRemapping>(); go.AddComponent<MaterialPropertyBhv>(); }), art);
            var kit = Named(ScriptableObject.CreateInstance<ResourceActorWeaponKit>(), "hero_a_kit");
            Set(kit, "m_PrefabReference", new AssetReferenceGameObject(art));
            var palette = Named(ScriptableObject.CreateInstance<ResourceActorPalette>(), "hero_a_palette");
            Set(palette, "m_PaletteShortName", "hero_a_palette");
            Set(palette, "m_MaterialPropertySettings", ScriptableObject.CreateInstance<MaterialPropertySettings>());
            foreach (ResourceActorCosmetic cosmetic in new ResourceActorCosmetic[] { kit, palette })
            {
                Set(cosmetic, "m_actorReference", new AssetReferenceT<ResourceActor>("Assets/Resources/Actors/hero_a.asset"));
                StandInCatalog.Register($"Assets/Resources/Cosmetics/{cosmetic.name}.asset", cosmetic, BaseGameLabel);
            }
        }

        // The cosmetics sub-screen: the rolled cosmetic's presentation (its first timeline starts the reward's, which starts the
        // rarity's and pauses until Submit; its name, icon and description; blank art) and hero_a's reward button (its portrait,
        // cost and progress), held for its click timeline's half second to roll one of the hero's cosmetics.
        private static void CosmeticsScreen(AltarCosmeticSubScreenBhv screen)
        {
            GameObject go = screen.gameObject;
            Objects(screen, "m_dataContextBhv", "m_rarityDirector", "m_itemNameText", "m_itemNameMask", "m_itemNameSheen");
            Events(screen, "event:/sfx/altar/", "buttonHold", "buttonCancel", "rewardClose");
            foreach (string sprite in new[] { "m_weaponKitSprite", "m_colorPaletteSprite" }) Set(screen, sprite, Named(Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero), sprite.Substring(2)));
            PlayableDirector initial = Director(go, "InitialReward"), reward = Director(go, "Reward");
            initial.playableAsset = SignalTimeline(initial.gameObject, "InitialReward", (0.1, screen.OnInitialRewardTimelineSignal));
            reward.playableAsset = SignalTimeline(reward.gameObject, "Reward", (0.1, screen.OnRewardDirectorTimelineSignal), (0.2, screen.OnTimelinePauseSignal), (0.3, reward.Stop));
            initial.playOnAwake = reward.playOnAwake = false; // played by the purchase
            Set(screen, "m_initialRewardDirector", initial);
            Set(screen, "m_rewardDirector", reward);
            GameObject button = Child(go, "hero_a");
            button.AddComponent<RectTransform>();
            button.AddComponent<CanvasGroup>();
            var rewardButton = button.AddComponent<AltarItemRewardButtonBhv>();
            TimelineAsset click = HoldTimeline("Click");
            PlayableDirector hold = Director(button, "ButtonDirector");
            hold.playableAsset = click;
            hold.playOnAwake = false;
            Set(rewardButton, "m_screenParent", go);
            Set(rewardButton, "m_buttonDirector", hold);
            Set(rewardButton, "m_clickAsset", click);
            Objects(rewardButton, "m_hoverAsset", "m_dataContextBhv", "m_textTooltip", "m_costBackground");
            Set(rewardButton, "m_unlockTableIds", new List<string> { "hero_a_cosmetics" });
            Set(rewardButton, "m_unlockTrackID", "hero_a");
        }

        // Hero select's cosmetic buttons: under the weapon kit's and the palette's tooltips (shown once one of the shown hero's is
        // unlocked), the previous and next buttons cycle them.
        private static void HeroSelectCosmetics(HeroSelectBhv select)
        {
            foreach (var (tooltip, previous, next) in new (string, UnityAction, UnityAction)[] { ("m_weaponKitTooltip", select.PreviousWeaponKit, select.NextWeaponKit),
                ("m_heroPaletteTooltip", select.PreviousActorPalette, select.NextActorPalette) })
            {
                GameObject parent = ((Component)Get(select, tooltip)).gameObject;
                parent.AddComponent<RectTransform>(); // where the tooltip is shown as a key cycles
                Player.AddPersistentListener(Child(parent, "PreviousButton").AddComponent<Button>().onClick, previous);
                Player.AddPersistentListener(Child(parent, "NextButton").AddComponent<Button>().onClick, next);
            }
        }

        // The items sub-screen: its reward button (held for its click timeline's half second, it rolls the unlock table
        // `altar_items` for its candle cost), the reward's presentation (the initial timeline signals the reward timeline, which
        // signals the rarity's timeline, then holds until the continue button), the rarity objects and the item's title; blank art.
        private static void ItemsScreen(Assets.Code.UI.Screens.AltarItemSubScreenBhv screen)
        {
            GameObject go = screen.gameObject;
            Events(screen, "event:/sfx/altar/", "buttonHold", "buttonCancel", "rewardClose");
            Parts(screen, "m_initialRewardDirector", "m_rewardDirector", "m_rarityDirector", "m_dataContextBhv", "m_itemNameText", "m_itemNameMask", "m_itemNameSheen",
                "m_coachRarityTimeline", "m_combatRarityTimeline", "m_restRarityTimeline", "m_commonRarityTimeline", "m_cultistRarityTimeline", "m_epicRarityTimeline", "m_rareRarityTimeline",
                "m_coachRarityObj", "m_combatRarityObj", "m_restRarityObj", "m_commonRarityObj", "m_cultistRarityObj", "m_epicRarityObj", "m_rareRarityObj");
            PlayableDirector initial = (PlayableDirector)Get(screen, "m_initialRewardDirector"), reward = (PlayableDirector)Get(screen, "m_rewardDirector");
            initial.playOnAwake = reward.playOnAwake = false; // played by the purchase
            initial.playableAsset = SignalTimeline(initial.gameObject, "InitialReward", (0.1, screen.OnInitialRewardTimelineSignal));
            TimelineAsset rewardTimeline = SignalTimeline(reward.gameObject, "Reward", (0.1, screen.OnRewardDirectorTimelineSignal), (0.2, screen.OnTimelinePauseSignal));
            rewardTimeline.CreateTrack<ControlTrack>(null, "Close").CreateClip<ControlPlayableAsset>().duration = 0.3;
            reward.playableAsset = rewardTimeline;
            Player.AddPersistentListener(Child(go, "ContinueButton").AddComponent<Button>().onClick, screen.OnTimelineResume);
            GameObject button = Child(go, "RewardButton");
            button.AddComponent<RectTransform>();
            button.AddComponent<CanvasGroup>();
            var rewardButton = button.AddComponent<AltarItemRewardButtonBhv>();
            Set(rewardButton, "m_screenParent", go);
            Set(rewardButton, "m_unlockTableIds", new List<string> { "altar_items" });
            Objects(rewardButton, "m_buttonDirector", "m_hoverAsset", "m_dataContextBhv", "m_costBackground");
            TimelineAsset click = HoldTimeline("Click");
            Set(rewardButton, "m_clickAsset", click);
            ((PlayableDirector)Get(rewardButton, "m_buttonDirector")).playableAsset = click; // the hold lasts the button timeline's length
        }

        // The stops of this part on their node tiles: the inn's sets INN as the stagecoach reaches it; the altar's sets
        // ALTAR_OF_HOPE once its enter-node screen is confirmed.
        private static void InnStop(Assets.Code.Map.Generation.NodeType type, GameObject tile)
        {
            var mode = type == Assets.Code.Map.Generation.NodeType.INN ? Assets.Code.Game.GameModeType.INN
                : type == Assets.Code.Map.Generation.NodeType.ALTAR_OF_HOPE ? Assets.Code.Game.GameModeType.ALTAR_OF_HOPE : null;
            if (mode != null) Set(Child(tile, "Trigger").AddComponent<Assets.Code.Map.Triggers.TriggerGameModeBhv>(), "m_SetGameModeType", new Assets.Code.Game.SelectionGameModeType(mode));
        }

        // The dialogs the inn asks its questions with: embark, and end the run.
        private static void InnDialogs(CommonUiBhv common)
        {
            foreach (string dialog in new[] { "m_innEmbarkConfirmationPrefab", "m_abandonRunConfirmationPrefab" }) Set(common, dialog, ConfirmationDialog());
            Set(common, "m_innPlayerInventoryPrefab", InnPlayerInventory());
        }

        // -- Inn inventory --

        // The player's inventory the inn keeps open: its screen with one item slot an inventory slot, the filter tabs (every item,
        // the default; rest items, which the inn selects), the currency counts, the overfill warning, blank art.
        private static GameObject InnPlayerInventory() => Player.CreatePrefab("InnPlayerInventory", go =>
        {
            go.AddComponent<RectTransform>();
            go.AddComponent<CanvasGroup>();
            UiScreenBhv screen = go.AddComponent<UiScreenBhv>();
            GameObject filters = Child(go, "Filters");
            InventoryFilter(filters, "All");
            InventoryFilter(filters, "Rest", Assets.Code.Item.ItemType.REST);
            GameObject container = Child(go, "Items");
            container.AddComponent<RectTransform>();
            var items = container.AddComponent<Assets.Code.UI.Items.PlayerInventoryItemContainerBhv>();
            Set(items, "m_filtersParent", filters);
            Parts(items, "m_containerRect", "m_pooledListBhv");
            GameObjectPoolBhv slots = Child(container, "Slots").AddComponent<GameObjectPoolBhv>();
            slots.prefab = Player.CreatePrefab("InventorySlot", slot =>
            {
                slot.AddComponent<RectTransform>();
                slot.AddComponent<CanvasGroup>();
                slot.AddComponent<ItemTooltipBhv>();
                var item = slot.AddComponent<Assets.Code.UI.Items.PlayerInventoryItemBhv>();
                Set(item, "m_emptyItemBackgroundPrefab", Player.CreatePrefab("EmptySlot", empty => empty.AddComponent<RectTransform>()));
                Parts(item, "m_itemQtyGO", "m_itemInteractivityOverlayGO", "m_itemHoverOverlay", "m_selectable", "m_dataContextBhv", "m_highlight", "m_newItemLoop", "m_buttonPrompt", "m_discardPrompt", "m_discardFill");
                ((GameObject)Get(item, "m_highlight")).SetActive(false); // shown while the item is picked for a hero's rest slot
                item.transform.Find("itemQtyGO").gameObject.AddComponent<TextMeshProUGUI>();
                Loaded(slot);
            });
            Set(items, "m_gameObjectPoolBhv", slots);
            var inventory = go.AddComponent<InventoryUiBhv>();
            Set(inventory, "m_screenBhv", screen);
            Set(inventory, "m_filtersGO", filters);
            Set(inventory, "m_defaultFilterGO", filters.transform.Find("All").gameObject);
            Set(inventory, "m_itemContainerBhv", items);
            Set(inventory, "m_inkfireObjects", new List<GameObject>());
            Parts(inventory, "m_closeButton", "m_currencyContainerBhv", "m_droppableCanvas", "m_dataContextBhv", "m_overfilledObj", "m_overfilledDirector", "m_sortButton");
            Parts((Component)Get(inventory, "m_currencyContainerBhv"), "m_dataContextBhv");
            DiscardArea((GameObject)Get(inventory, "m_droppableCanvas"));
            Set(Child(go, "SlotCount").AddComponent<InventorySlotCountBhv>(), "m_dataContextBhv", go.transform.Find("SlotCount").gameObject.AddComponent<DataContextBhv>());
            Loaded(go);
        });

        // The rest item the inn's store sells, as the inventories show it: its resource with a blank icon (its image, the one a drag
        // shows), and the rest background.
        private static void InnStoreItem(string id)
        {
            var item = Named(ScriptableObject.CreateInstance<Assets.Code.Item.ResourceItem>(), id);
            item.m_iconPrefab = new AssetReferenceGameObject($"Items/Icons/{id}.prefab");
            StandInCatalog.Register($"Items/Icons/{id}.prefab", Player.CreatePrefab(id + "_icon", icon => { icon.AddComponent<RectTransform>(); icon.AddComponent<PlayableDirector>(); Set(icon.AddComponent<Assets.Code.Utils.Behaviors.VariableAppearanceBhv>(), "m_base", IconImage(icon, id)); }), $"Items/Icons/{id}.prefab");
            StandInCatalog.Register($"Assets/Resources/Items/{id}.asset", item, BaseGameLabel);
            StandInCatalog.Register("Items/Backgrounds/rest.prefab", ItemBackground("rest"));
        }

        // The inn's store: its items for sale in their container (one slot a store slot, each with its price), its one filter tab
        // (every item), the discounts label, the innkeeper's art.
        private static void InnStoreScreen(Component screen)
        {
            Parts(screen, "m_dataContextBhv", "m_insufficientFundsDirector", "m_discountsLabel", screen is InnStoreUiBhv ? "m_itemScrollRect" : "m_storeScroll");
            GameObject filters = Child(screen.gameObject, "Filters");
            GameObject container = Child(screen.gameObject, "Items");
            container.AddComponent<RectTransform>();
            var items = container.AddComponent<Assets.Code.UI.Items.StoreInventoryItemContainerBhv>();
            Set(items, "m_filtersParent", filters);
            Parts(items, "m_containerRect", "m_pooledListBhv", "m_outOfStockObj");
            GameObjectPoolBhv slots = Child(container, "Slots").AddComponent<GameObjectPoolBhv>();
            slots.prefab = Player.CreatePrefab("StoreSlot", slot =>
            {
                slot.AddComponent<RectTransform>();
                slot.AddComponent<CanvasGroup>();
                slot.AddComponent<ItemTooltipBhv>();
                var item = slot.AddComponent<Assets.Code.UI.Items.StoreInventoryItemBhv>();
                Set(item, "m_emptyItemBackgroundPrefab", Player.CreatePrefab("EmptySlot", empty => empty.AddComponent<RectTransform>()));
                Parts(item, "m_itemQtyGO", "m_itemInteractivityOverlayGO", "m_itemHoverOverlay", "m_selectable", "m_dataContextBhv", "m_priceGO");
                item.transform.Find("itemQtyGO").gameObject.AddComponent<TextMeshProUGUI>();
                Loaded(slot);
            });
            Set(items, "m_gameObjectPoolBhv", slots);
            Set(screen, "m_itemContainerBhv", items);
            InventoryFilter<StoreInventoryFilterBhv>(filters, "All");
            Set(filters.transform.Find("All").GetComponent<StoreInventoryFilterBhv>(), "itemContainerBhv", items);
            Set(screen, "m_startingTab", filters.transform.Find("All").GetComponent<Button>());
        }

        // An inventory's filter tab: its button, and the item types it shows (none: every item).
        private static void InventoryFilter(GameObject filters, string name, params Assets.Code.Item.ItemType[] types) => InventoryFilter<InventoryFilterBhv>(filters, name, types);

        private static void InventoryFilter<T>(GameObject filters, string name, params Assets.Code.Item.ItemType[] types) where T : InventoryFilterBhv
        {
            GameObject tab = Child(filters, name);
            tab.AddComponent<RectTransform>();
            var filter = tab.AddComponent<T>();
            Set(filter, "m_button", tab.AddComponent<Button>());
            Set(filter, "m_locKey", "inventory_filter_" + name.ToLowerInvariant());
            Set(filter, "m_ItemTypes", Array.ConvertAll(types, t => new Assets.Code.Item.SelectionItemType(t)));
            Set(filter, "m_ItemSlotTypes", new Assets.Code.Item.SelectionItemSlotType[0]);
        }

        // -- Inn rest --

        // The rest widget's hero slots, one a party place: a slot the staged rest item is used through on its hero (clicked or
        // dropped on), with the hero's health and stress bars, its affinity pop-up, nameplate and hover objects, blank art.
        private static void RestHeroSlots(RestWidgetBhv rest)
        {
            var slots = new List<RestItemSlotBhv>();
            for (int i = 0; i < 4; i++)
            {
                GameObject go = Child(rest.gameObject, "HeroSlot" + i);
                go.AddComponent<RectTransform>();
                go.AddComponent<Selectable>();
                var slot = go.AddComponent<RestItemSlotBhv>();
                Parts(slot, "m_DataContextBhv", "m_previewItemGO", "m_imageHighlight", "m_nameplateSheen", "m_rosterAdditionHover", "m_indicatorHover", "m_actorStatusBhv", "m_AffinityChangeUi", "m_nameMask", "m_shineObject");
                Component status = (Component)Get(slot, "m_actorStatusBhv");
                Parts(status, "m_DataContextBhv", "m_healthBar", "m_stressBar");
                Parts((Component)Get(status, "m_healthBar"), "m_Slider", "m_BackSlider", "m_BackSliderFill", "m_healPreviewLabel");
                Parts((Component)Get(status, "m_stressBar"), "m_root", "m_stressPipContainer");
                Set(Get(status, "m_stressBar"), "m_stressPipPrefab", Player.CreatePrefab("StressPip", pip => { pip.AddComponent<RectTransform>(); pip.AddComponent<Image>(); }));
                StressPips((Component)Get(status, "m_stressBar"));
                slots.Add(slot);
            }
            Set(rest, "m_heroItemSlots", slots);
        }

        // -- end of inn rest --

        // The region the inn offers next, the embark scene its data names, and its hero story stop.
        private const string NextRegionEmbark = "embark_farm";

        private static BiomeData NextRegion(BiomeData biome)
        {
            Set(biome, "m_embarkScene", new AssetReference(NextRegionEmbark));
            return HospitalRegion(HeroStoryRegion(biome));
        }

        // The other typical regions the first inn offers beside Farm (each its own stops), started at their gate, as Farm, each
        // with its embark scene.
        private static BiomeData TypicalRegion(BiomeData biome)
        {
            Set(biome, "m_embarkScene", new AssetReference("embark_" + biome.name.ToLowerInvariant()));
            NodeGenData nodes = ((List<NodeGenData>)Get(biome, "m_RunLengthNodeGenDatas"))[0];
            Set(nodes, "m_startNode", new Assets.Code.Map.Generation.SelectionNodeType(Assets.Code.Map.Generation.NodeType.GATE));
            return biome;
        }

        // The embark scene: the party's spawn places, the embark controller (its intro, and its outro whose signal ends the
        // embark) and its UI with the embark button.
        private static void BuildEmbark()
        {
            GameObject root = new GameObject("Embark");
            GameObject spawns = Child(root, "SpawnPositions");
            var places = new Transform[4];
            for (int i = 0; i < places.Length; i++) places[i] = Child(spawns, "Position" + i).transform;
            Set(spawns.AddComponent<Assets.Code.Presentation.SpawnPositions>(), "m_SpawnPositions", places);
            GameObject go = Child(root, "EmbarkController");
            var controller = go.AddComponent<Assets.Code.Embark.EmbarkControllerBhv>();
            go.GetComponent<PlayableDirector>().extrapolationMode = DirectorWrapMode.None;
            Set(controller, "m_introTimeline", Timeline("EmbarkIntro"));
            Set(controller, "m_outroTimeline", SignalTimeline(go, "EmbarkOutro", (0, controller.OnOutroSignalEndEmbark)));
            var ui = Child(root, "EmbarkUi").AddComponent<EmbarkUiBhv>();
            Set(controller, "m_embarkUiBhv", ui);
            Set(ui, "m_embarkController", controller);
            Objects(ui, "m_mouseEmbarkBtn", "m_embarkButtonDirector", "m_embarkButtonHoverAsset", "m_embarkButtonSelectAsset", "m_applyAllRelationshipsButton");
            Player.AddPersistentListener(((GameObject)Get(ui, "m_applyAllRelationshipsButton")).AddComponent<RectTransform>().gameObject.AddComponent<Button>().onClick, ui.OnApplyAllRelationshipsButton);
            Set(ui, "m_embarkBtn", Child(Child(ui.gameObject, "GamepadEmbark"), "embarkBtn")); // shown with its frame for a controller
            foreach (string button in new[] { "m_embarkBtn", "m_mouseEmbarkBtn" })
            {
                GameObject b = (GameObject)Get(ui, button);
                b.AddComponent<DataContextBhv>();
                Button click = b.AddComponent<Button>();
                if (button == "m_mouseEmbarkBtn") Player.AddPersistentListener(click.onClick, ui.OnEmbark);
            }
            RelationshipButtons(ui);
            Loaded(root);
        }

        // The inn scene: its installer with the inn, its UI manager and its presentation (the party's spawn places, the embark
        // buttons, the sub-screens: the region's results, the next region's choice, the stagecoach, the run's end and the store), blank art.
        private static void BuildInn()
        {
            GameObject installer = new GameObject("InnSystemsInstaller");
            installer.AddComponent<InnSystemsInstaller>();
            Assets.Code.Inn.InnBhv inn = Child(installer, "InnBhv").AddComponent<Assets.Code.Inn.InnBhv>();
            Child(installer, "InnUiBhv").AddComponent<InnUiBhv>();
            GameObject camera = Child(installer, "InnCamera");
            camera.tag = "MainCamera";
            camera.AddComponent<Camera>();
            GameObject spawns = Child(installer, "SpawnPositions");
            var places = new Transform[4];
            for (int i = 0; i < places.Length; i++) places[i] = Child(spawns, "Position" + i).transform;
            Set(spawns.AddComponent<Assets.Code.Presentation.SpawnPositions>(), "m_SpawnPositions", places);

            GameObject go = Child(installer, "InnPresentation");
            Set(go.AddComponent<Assets.Code.Presentation.PartyPresentationBhv>(), "m_ActorInfosTransform", Child(go, "ActorInfos").transform);
            DataContextBhv data = go.AddComponent<DataContextBhv>();
            var presentation = go.AddComponent<Assets.Code.Inn.Presentation.InnPresentationBhv>();
            Set(presentation, "m_innBhv", inn);
            Set(presentation, "m_dataContextBhv", data);
            Set(presentation, "m_innDatabase", ScriptableObject.CreateInstance<Assets.Code.Inn.ResourceDatabaseInns>());
            // The innkeeper's portrait: a blank sprite.
            var keeper = Named(Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero), "Innkeeper");
            StandInCatalog.Register("Inn/Innkeeper.png", keeper, "inn-keeper");
            Set(presentation, "m_innkeeperSpriteRefs", new List<AssetReferenceSprite> { new AssetReferenceSprite("inn-keeper") });
            Objects(presentation, "m_restWidgetBhv", "m_blurImage", "m_hunterPosterBhv", "m_selectOnEmptyFallbackBhv", "m_innTitleLabel", "m_embarkBtn", "m_mouseEmbarkBtn",
                "m_selectRouteTooltip", "m_mouseSelectRouteTooltip", "m_hirePlayableDirector", "m_hireTimeline", "m_replacementPlayableDirector", "m_replacementTimeline");
            Objects((Component)Get(presentation, "m_restWidgetBhv"), "m_selectItemObject", "m_selectItemLabel");
            RestHeroSlots((RestWidgetBhv)Get(presentation, "m_restWidgetBhv"));
            Objects((Component)Get(presentation, "m_hunterPosterBhv"), "m_posterDirector", "m_posterGameObject", "m_selectable");
            Objects((Component)Get(presentation, "m_innTitleLabel"), "m_DataContextBhv", "m_TooltipBhv", "m_playableDirector", "m_hoverTimeline", "m_fadeInTimeline");
            Player.AddPersistentListener(((Button)Get(presentation, "m_mouseEmbarkBtn")).onClick, presentation.OnEmbark);
            DisabledEmbarkClick(presentation);
            var actors = new List<InnActorUiBhv>();
            for (int i = 0; i < 4; i++) actors.Add(Child(go, "ActorUi" + i).AddComponent<InnActorUiBhv>());
            // Each answers where its hero stands (the inn's pop texts ask) from the inn's party presentation.
            foreach (InnActorUiBhv actor in actors) Set(actor, "m_innPartyPresentation", go.GetComponent<Assets.Code.Presentation.PartyPresentationBhv>());
            Set(presentation, "m_actorUiBhv", actors);

            // The sub-screens and their buttons.
            GameObject results = SubScreen<SubScreenBiomeResultsBhv>("BiomeResults");
            GameObject choice = SubScreen<SubScreenBiomeChoiceBhv>("BiomeChoice", screen => { for (int i = 0; i < 4; i++) BiomeChoiceCard(Child(screen.gameObject, "Choice" + i)); });
            GameObject stageCoach = (GameObject)Get(CommonUiBhv.Instance, "m_stageCoachPrefab");
            GameObject endRun = SubScreen<Assets.Code.UI.Widgets.SubScreenInnEndRunBhv>("EndRun", EndRunScreen);
            GameObject store = SubScreen<InnStoreUiBhv>("Store", InnStoreScreen);
            Set(presentation, "m_biomeResultsPrefab", results);
            Set(presentation, "m_biomeSelectPrefab", choice);
            Set(presentation, "m_stageCoachPrefab", stageCoach);
            Set(presentation, "m_endRunScreenPrefabs", new List<GameObject> { endRun });
            GameObject screens = Child(go, "SubScreens");
            screens.AddComponent<CanvasGroup>();
            var collection = screens.AddComponent<Assets.Code.UI.Widgets.SubScreenCollectionBhv>();
            Set(collection, "m_GameMode", new Assets.Code.Game.SelectionGameModeType(Assets.Code.Game.GameModeType.INN));
            Set(collection, "m_SubScreenPrefabs", new List<GameObject> { results, choice, stageCoach, endRun, store, SubScreen<InnUpgradeSkillsBhv>("UpgradeSkills", UpgradeSkillsScreen) });
            Set(presentation, "m_innSubScreenCollectionBhv", collection);
            SubScreenButtons(collection);
            ModeAudio(installer, (typeof(Assets.Code.Audio.Narration.InnNarrationBhv), null), (typeof(Assets.Code.Audio.Narration.CommonNarrationBhv), null), (typeof(Assets.Code.Audio.Sfx.InnSfxBhv), null), (typeof(Assets.Code.Audio.Ambience.InnAmbienceBhv), "event:/ambience/inn"));
            Loaded(installer);
        }

        // A sub-screen prefab: a screen that opens over the inn, with its close button.
        private static GameObject SubScreen<T>(string name, Action<T> fill = null) where T : Assets.Code.UI.Widgets.SubScreenElementBhv => Player.CreatePrefab(name, go =>
        {
            go.SetActive(false);
            go.AddComponent<RectTransform>();
            T screen = go.AddComponent<T>();
            Set(screen, "m_ScreenNameLocString", "sub_screen_" + Assets.Code.Utils.StringUtils.ToLowerUnderscore(name)); // its tab's label
            Player.AddPersistentListener(Child(go, "CloseButton").AddComponent<Button>().onClick, screen.HandleCloseButton);
            fill?.Invoke(screen);
            Loaded(go);
        });

        // A next region's card on the choice screen: its art, labels, tooltips and timelines as blank objects.
        private static void BiomeChoiceCard(GameObject go)
        {
            go.AddComponent<LayoutElement>();
            var card = go.AddComponent<Assets.Code.Inn.Presentation.BiomeChoiceBhv>();
            Objects(card, "m_DataContextBhv", "m_imageTransform", "m_windowParallax", "m_biomeGoalObj", "m_tooltipBhv", "m_biomeGoalTooltip", "m_textRewardObj", "m_rewardItem",
                "m_choiceNameLabel", "m_mutatorName", "m_biomeGoalName", "m_frameObject", "m_mountainObject", "m_equipTrophyTooltip", "m_director", "m_openAsset", "m_onClickAsset", "m_choiceHighlight");
            ((GameObject)Get(card, "m_choiceHighlight")).AddComponent<CanvasGroup>();
            Objects((Component)Get(card, "m_rewardItem"), "m_hoverOverlay", "m_backgroundImage", "m_borderImage", "m_itemIcon", "m_itemTooltipBhv"); // the region goal's item reward
            ((Component)Get(card, "m_windowParallax")).gameObject.AddComponent<RectTransform>();
            ((Component)Get(card, "m_director")).GetComponent<PlayableDirector>().extrapolationMode = DirectorWrapMode.None;
        }

        // The inn's end-run screen: the run's score, one label a score line, and the end-run button.
        private static void EndRunScreen(Assets.Code.UI.Widgets.SubScreenInnEndRunBhv screen)
        {
            GameObject go = screen.gameObject;
            Set(screen, "m_dataContextBhv", go.AddComponent<DataContextBhv>());
            Set(screen, "m_resultsScoreBhv", ScoreWidget(go));
            Button end = Child(go, "EndRunButton").AddComponent<Button>();
            Player.AddPersistentListener(end.onClick, screen.OnEndRun);
            Set(screen, "m_EndRunButton", end.gameObject);
        }

        // A run's score: one label a score line, in its scroll.
        private static ResultsScoreUIWidgetBhv ScoreWidget(GameObject go)
        {
            var score = Child(go, "Score").AddComponent<ResultsScoreUIWidgetBhv>();
            Set(score, "m_dataContextBhv", score.gameObject.AddComponent<DataContextBhv>());
            Set(score, "m_scoreScroll", score.gameObject.AddComponent<ScrollRect>());
            GameObjectPoolBhv labels = Child(score.gameObject, "Labels").AddComponent<GameObjectPoolBhv>();
            labels.gameObject.AddComponent<RectTransform>();
            labels.gameObject.AddComponent<ContentSizeFitter>();
            labels.prefab = Player.CreatePrefab("ScoreLabel", label =>
            {
                label.SetActive(false);
                Objects(label.AddComponent<GameOverScoreLabelBhv>(), "m_dataContextBhv", "m_textTooltipBhv");
                Loaded(label);
            });
            Set(score, "m_scoreLabelPool", labels);
            return score;
        }

        // A sub-screen collection's buttons: a pool of tab buttons (each opens its sub-screen), their container, its timelines,
        // the sounds of a sub-screen entered and exited.
        private static void SubScreenButtons(Assets.Code.UI.Widgets.SubScreenCollectionBhv collection)
        {
            GameObject container = Child(collection.gameObject, "Buttons");
            container.AddComponent<RectTransform>();
            Set(collection, "m_ButtonContainer", container.transform);
            GameObjectPoolBhv pool = Child(collection.gameObject, "ButtonPool").AddComponent<GameObjectPoolBhv>();
            pool.prefab = Player.CreatePrefab("SubScreenButton", button =>
            {
                button.SetActive(false);
                var tab = button.AddComponent<Assets.Code.UI.Widgets.SubScreenButtonBhv>();
                Objects(tab, "m_Button", "m_Icon", "m_Label", "m_NotificationIcon", "m_Highlight");
                Loaded(button);
            });
            Set(collection, "m_ButtonsGameObjectPoolBhv", pool);
            Set(collection, "m_PlayableDirector", Director(collection.gameObject));
            Set(collection, "m_OpenTimeline", Timeline("Open"));
            Set(collection, "m_CloseTimeline", Timeline("Close"));
            Set(collection, "m_overrideEnterSubScreenEventRef", Event("event:/ui/sub_screen/enter"));
            Set(collection, "m_overrideExitSubScreenEventRef", Event("event:/ui/sub_screen/exit"));
        }

        // The regions' tiles, found under the base game's label and each region's label: a blank tile of each kind the map places
        // (a stop of each type it generates, roads, decor, a low and a high skirt), with the Tile component the generation
        // evaluates.
        private static void RegisterTiles(params BiomeType[] biomes)
        {
            string[] labels = Array.ConvertAll(biomes, b => "ENV_" + b.GetName());
            void Tile<T>(string name, Action<T> fill) where T : Assets.Code.Map.Generation.Tile
            {
                GameObject prefab = Player.CreatePrefab(name, go =>
                {
                    fill(go.AddComponent<T>());
                    Ground(go);
                    Loaded(go);
                });
                StandInCatalog.Register($"Tiles/{name}.prefab", prefab, labels.Append("BaseGame").ToArray());
            }
            foreach (var node in new[] { Assets.Code.Map.Generation.NodeType.BOSS_SELECT, Assets.Code.Map.Generation.NodeType.CACHE, Assets.Code.Map.Generation.NodeType.HERO_SELECT, Assets.Code.Map.Generation.NodeType.INN, Assets.Code.Map.Generation.NodeType.DUMMY, Assets.Code.Map.Generation.NodeType.GATE, Assets.Code.Map.Generation.NodeType.ALTAR_OF_HOPE, Assets.Code.Map.Generation.NodeType.STORY_HERO, Assets.Code.Map.Generation.NodeType.HOSPITAL, Assets.Code.Map.Generation.NodeType.MOUNTAIN, Assets.Code.Map.Generation.NodeType.GAME_RESULTS,
                Assets.Code.Map.Generation.NodeType.BRIDGE, Assets.Code.Map.Generation.NodeType.STORY_CULTIST_MOUNTAIN_01, Assets.Code.Map.Generation.NodeType.STORY_CULTIST_MOUNTAIN_02,
                Assets.Code.Map.Generation.NodeType.STORY_CULTIST, Assets.Code.Map.Generation.NodeType.STORY_ASSIST, Assets.Code.Map.Generation.NodeType.STORY_RESIST, Assets.Code.Map.Generation.NodeType.STORY_COSMIC,
                Assets.Code.Map.Generation.NodeType.DUNGEON, Assets.Code.Map.Generation.NodeType.GUARDIAN, Assets.Code.Map.Generation.NodeType.CREATURE_DEN, Assets.Code.Map.Generation.NodeType.WARLORD,
                Assets.Code.Map.Generation.NodeType.STORE, Assets.Code.Map.Generation.NodeType.WATCH_TOWER, Assets.Code.Map.Generation.NodeType.OASIS, Assets.Code.Map.Generation.NodeType.GAUNT_CHIRURGEON })
                Tile<Assets.Code.Map.Generation.TileNodeBhv>("Node" + node.GetName(), tile =>
                {
                    tile.gameObject.AddComponent<BoxCollider>().isTrigger = true;
                    Set(tile, "m_nodeType", new Assets.Code.Map.Generation.SelectionNodeType(node));
                    InnStop(node, tile.gameObject);
                    StoryStop(node, tile.gameObject);
                    HospitalStop(node, tile.gameObject);
                    CityStoryStop(node, tile.gameObject);
                    CoastStop(node, tile.gameObject);
                    EndStop(node, tile.gameObject);
                    ForestStop(node, tile.gameObject);
                    TrinketLoot(node, tile.gameObject);
                    Stop(tile, node);
                });
            // Roads across one tile, in at one edge or corner and out at another: straight, bending onto and off a diagonal, and diagonal
            // (the generation mirrors and reverses them).
            var down = Assets.Code.Grid.ConnectionDirection.DOWN;
            var downRight = Assets.Code.Grid.ConnectionDirection.DOWN_RIGHT;
            foreach (var (name, from, to) in new[] { ("RoadStraight", down, Assets.Code.Grid.ConnectionDirection.UP), ("RoadBendIn", down, Assets.Code.Grid.ConnectionDirection.UP_LEFT),
                ("RoadBendOut", Assets.Code.Grid.ConnectionDirection.DOWN_LEFT, Assets.Code.Grid.ConnectionDirection.UP),
                ("RoadDiagonal", downRight, Assets.Code.Grid.ConnectionDirection.UP_LEFT) })
                Tile<Assets.Code.Map.Generation.TileRoadBhv>(name, tile => Set(tile, "m_roads", new List<Assets.Code.Map.Generation.Row.RoadDefinition> { RoadAcross(from, to) }));
            ForkTiles(Tile);
            // Decor and skirts fit beside road (or decor) on any side.
            var anySide = new List<Vector2Int> { new(-1, -1), new(0, -1), new(1, -1), new(-1, 0), new(1, 0), new(-1, 1), new(0, 1), new(1, 1) };
            Tile<Assets.Code.Map.Generation.TileDecorBhv>("Decor", tile => Set(tile, "m_wildCardRoadCellPositions", new List<Vector2Int>(anySide)));
            foreach (var skirt in new[] { Assets.Code.Map.Generation.TileSkirtBhv.SkirtType.Low, Assets.Code.Map.Generation.TileSkirtBhv.SkirtType.High })
                Tile<Assets.Code.Map.Generation.TileSkirtBhv>("Skirt" + skirt, tile => { Set(tile, "m_skirtType", skirt); Set(tile, "m_wildCardPositions", new List<Vector2Int>(anySide)); });
        }

        // A road across one tile from one side to another.
        private static Assets.Code.Map.Generation.Row.RoadDefinition RoadAcross(Assets.Code.Grid.ConnectionDirection from, Assets.Code.Grid.ConnectionDirection to)
        {
            var road = new Assets.Code.Map.Generation.Row.RoadDefinition();
            road.SetInDir(from);
            road.SetOutDir(to);
            road.SetupDefaultRoad();
            return road;
        }

        // The stagecoach the map places at its start: its vehicle control with the coach, its two horses and the camera's targets.
        private static GameObject Stagecoach() => Player.CreatePrefab("Stagecoach", go =>
        {
            var coach = go.AddComponent<Assets.Code.Game.StageCoach.StageCoachVehicleControlBhv>();
            Objects(coach, "m_VisualEffectTransformPosition", "m_CameraFollowTarget", "m_CameraLookAtTarget", "m_coachGObj", "m_horsesGObj", "m_torchStatesParent", "m_leftHorse", "m_rightHorse");
            go.AddComponent<Rigidbody>();
            CoachBody(go);
            // The coach's skin spawner, with the wagon skin (a blank driving prefab).
            var wagon = Named(ScriptableObject.CreateInstance<Assets.Code.Game.StageCoach.ResourceStageCoachSkin>(), "wagon");
            StandInCatalog.Register("StageCoach/wagon_driving.prefab", Player.CreatePrefab("WagonDriving", null), "wagon_driving");
            Set(wagon, "m_DrivingPrefab", new AssetReferenceGameObject("wagon_driving"));
            var spawner = ((GameObject)Get(coach, "m_coachGObj")).AddComponent<Assets.Code.Game.StageCoach.StageCoachSkinSpawnerBhv>();
            Set(spawner, "m_prefabType", Assets.Code.Game.StageCoach.StageCoachSkinPrefabType.DRIVING);
            Set(spawner, "m_resourceDatabaseStageCoachSkin", Database<Assets.Code.Game.StageCoach.ResourceDatabaseStageCoachSkin, Assets.Code.Game.StageCoach.ResourceStageCoachSkin>(wagon));
            Set(coach, "m_accelCurve", AnimationCurve.EaseInOut(0f, 0f, 1f, 1f));
            var slowDown = new Assets.Code.Game.StageCoach.MovementVariables();
            Set(slowDown, "m_maxSpd", 3f); // an intersection's slow-down: the coach stops in it until a route is chosen
            Set(coach, "m_intersectionMoveVars", slowDown);
            // Fast travel (CanFastTravel): once a stretch between stops, in the lane's first half at 6 or more, the coach boosts to
            // the fast travel's top speed (its movement's defaults, as the road's); it ends at the lane's half, or below half that speed.
            Set(coach, "m_fastTravelTriggerRatio", new Assets.Code.Math.Range(0f, 0.5f));
            Set(coach, "m_fastTravelMinSpeedToTrigger", 6f);
            Set(coach, "m_fastTravelBoostAccel", 5f);
            Set(coach, "m_maxFastTravelRatio", 0.5f);
            foreach (string horse in new[] { "m_leftHorse", "m_rightHorse" })
                Objects((Component)Get(coach, horse), "m_rayPosFrontL", "m_rayPosFrontR", "m_rayPosBack", "m_animator");
            Loaded(go);
        });

        // A circle of the given radius, as the engine loads a custom shape (its shape built after it is read).
        private static Assets.Code.Math.CustomShape Circle(float radius)
        {
            var shape = new Assets.Code.Math.CustomShape();
            FieldInfo circle = typeof(Assets.Code.Math.CustomShape).GetField("m_circleDef", BindingFlags.Instance | BindingFlags.NonPublic);
            object definition = Activator.CreateInstance(circle.FieldType, true);
            Set(definition, "m_radius", radius);
            circle.SetValue(shape, definition);
            shape.OnAfterDeserialize();
            return shape;
        }

        // The pause menu the common UI opens in a run: its screen, and its main menu and exit game buttons wired to the controller
        // (each asks to confirm; the exit's dialog declined quits); and the language warning screen (its title, scrolled text).
        private static void DrivingCommonUi(CommonUiBhv commonUi)
        {
            Set(commonUi, "m_abandonRunExitGameConfirmationPrefab", ConfirmationDialog());
            Set(commonUi, "m_languageWarningPrefab", Player.CreatePrefab("LanguageWarning", go =>
            {
                go.AddComponent<UiScreenBhv>();
                go.AddComponent<DataContextBhv>();
                ScrollRect scroll = UiChild(go, "Scroll").AddComponent<ScrollRect>();
                scroll.content = UiChild(scroll.gameObject, "Content").GetComponent<RectTransform>();
                scroll.content.gameObject.AddComponent<TextMeshProUGUI>();
                scroll.content.gameObject.AddComponent<ContentSizeFitter>();
                Loaded(go);
            }));
            DrivingPauseMenu(commonUi);
        }

        private static void DrivingPauseMenu(CommonUiBhv commonUi) => Set(commonUi, "m_pauseMenuPrefab", Player.CreatePrefab("PauseMenu", go =>
        {
            go.AddComponent<UiScreenBhv>();
            go.AddComponent<DataContextBhv>();
            var pause = go.AddComponent<Assets.Code.UI.Controllers.PauseMenuUiControllerBhv>();
            Set(pause, "m_screenBhv", go.GetComponent<UiScreenBhv>());
            Set(pause, "m_dataContextBhv", go.GetComponent<DataContextBhv>());
            Objects(pause, "m_tutorialNotificationIcon", "m_baseCanvasGroup", "m_cheatButtons", "m_exitGameButton", "m_exitToMainMenuButton");
            Player.AddPersistentListener(Child(go, "MainMenuButton").AddComponent<Button>().onClick, pause.ButtonTriggerExitToMainMenu);
            Player.AddPersistentListener(((GameObject)Get(pause, "m_exitGameButton")).AddComponent<Button>().onClick, pause.ButtonExitApplication);
            PersistentButton(go, "ProfileButton", pause.OnProfileButtonPress);
            // The options button (the common UI's options screen, as at the main menu), made selectable by its button widget.
            Button options = PersistentButton(go, "OptionsButton", pause.ButtonOptions);
            var optionsWidget = options.gameObject.AddComponent<PauseMenuButtonBhv>();
            Set(optionsWidget, "m_button", options);
            Parts(optionsWidget, "m_highlightCanvasGroup");
            var selectable = new Assets.Code.UI.Events.ButtonSelectableEvent();
            Player.AddPersistentListener(selectable, pause.SetButtonSelectableOptions);
            Set(optionsWidget, "m_selectableEvent", selectable);
            CheatButtons(pause);
            Loaded(go);
        }));

        // ---- Relationships at embark: the embark screen's relationship buttons, the relationship test scene loaded
        // with each embark scene (and unloaded by EmbarkBhv as the embark ends) and the relationships' resources ----

        private const string RelationshipTestScene = "relationship_test";
        private static Assets.Code.Affinity.ResourceDatabaseAffinityRelationship s_relationshipDatabase;

        private static void RegisterRelationships()
        {
            StandInCatalog.RegisterScene(RelationshipTestScene);
            Player.RegisterScene(RelationshipTestScene, BuildRelationshipTest);
        }

        // The relationships' resources (relationship.Group.csv's `bond`, a positive one), one database for every screen that reads them.
        private static Assets.Code.Affinity.ResourceDatabaseAffinityRelationship RelationshipDatabase()
        {
            if (s_relationshipDatabase != null) return s_relationshipDatabase;
            var bond = Named(ScriptableObject.CreateInstance<Assets.Code.Affinity.ResourceAffinityRelationship>(), "bond");
            Set(bond, "m_isPositive", true);
            return s_relationshipDatabase = Database<Assets.Code.Affinity.ResourceDatabaseAffinityRelationship, Assets.Code.Affinity.ResourceAffinityRelationship>(bond);
        }

        // The scene manager's data: each embark scene loads with the relationship test scene.
        private static void RelationshipSceneData(SceneDependancyData dependencies)
        {
            foreach (string embark in new[] { NextRegionEmbark, "embark_forest", "embark_city", "embark_coast", "embark_mountainbrain" })
            {
                var together = new SceneDependancyData.SceneDependency { loadCondition = SceneDependancyData.SceneDependency.LoadConditions.LoadScenesTogether };
                Set(together, "m_scenesToLoad", new List<string> { embark, RelationshipTestScene });
                Set(together, "m_conditionalScenes", new List<string>());
                ((List<SceneDependancyData.SceneDependency>)Get(dependencies, "m_data")).Add(together);
            }
        }

        // The relationship test scene: its installer with the presentation that plays a relationship as it is applied (its
        // camera, the two heroes' places, the positive and negative timelines), blank art.
        private static void BuildRelationshipTest()
        {
            GameObject installer = new GameObject("RelationshipTestSystemsInstaller");
            installer.AddComponent<RelationshipTestSystemsInstaller>();
            GameObject go = Child(installer, "RelationshipTestPresentation");
            PlayableDirector director = go.AddComponent<PlayableDirector>();
            var presentation = go.AddComponent<Assets.Code.Affinity.Presentation.RelationshipTestPresentation>();
            Parts(presentation, "m_Camera", "m_DataContextBhv", "m_LeftCharacterPosition", "m_RightCharacterPosition", "m_IntroPlayableDirector", "m_textLabelMask");
            // The outcome's timeline (played held on its last frame) ends with a signal that stops it.
            foreach (string timeline in new[] { "m_PositiveTimeline", "m_NegativeTimeline" }) Set(presentation, timeline, SignalTimeline(go, timeline.Substring(2), (0, director.Stop)));
            Set(presentation, "m_ResourceDatabaseAffinityRelationship", RelationshipDatabase());
            Loaded(installer);
        }

        // The embark screen's relationship buttons, one for each pair of a party of four: the two heroes' portraits, the
        // relationship's name, the modified skills of each, its timelines; a click applies it.
        private static void RelationshipButtons(EmbarkUiBhv ui)
        {
            Set(ui, "m_AffinityRelationshipDatabase", RelationshipDatabase());
            var buttons = new List<EmbarkRelationshipBtnBhv>();
            for (int i = 0; i < 6; i++)
            {
                GameObject go = UiChild(ui.gameObject, "RelationshipButton" + i);
                Button click = go.AddComponent<Button>();
                var button = go.AddComponent<EmbarkRelationshipBtnBhv>();
                Parts(button, "m_buttonDirector", "m_hoverAsset", "m_introAsset", "m_relationshipAppliedDirector", "m_DataContextBhv");
                Set(button, "m_outroEventRef", Event("event:/ui/embark/relationship_outro"));
                var skills = new List<CharacterSheetSkillButtonBhv>();
                for (int j = 0; j < 2; j++)
                {
                    GameObject skill = UiChild(go, "ModifiedSkill" + j);
                    skill.AddComponent<Button>();
                    skill.AddComponent<DataContextBhv>();
                    skill.AddComponent<SkillTooltipBhv>();
                    var sheetSkill = skill.AddComponent<CharacterSheetSkillButtonBhv>();
                    Parts(sheetSkill, "m_OverlaySelectedImage", "m_OverlayHoveredImage", "m_notificationIcon", "m_textTooltipBhv");
                    skills.Add(sheetSkill);
                }
                Set(button, "m_skillModifiedButtons", skills);
                Player.AddPersistentListener(click.onClick, button.OnRelationshipButtonPressed);
                buttons.Add(button);
            }
            Set(ui, "m_relationshipButtons", buttons);
        }

        // ---- Battle views: the academic view, the actor indicators, the turn order, tokens and dots ----

        // The dots' database (the bleed dot, blank art), read by the pop texts, the actor infos and the academic view.
        private static Assets.Code.Dot.ResourceDatabaseDots s_dotDatabase;

        private static Assets.Code.Dot.ResourceDatabaseDots DotDatabase() => s_dotDatabase ??=
            Database<Assets.Code.Dot.ResourceDatabaseDots, Assets.Code.Dot.ResourceDot>(Named(ScriptableObject.CreateInstance<Assets.Code.Dot.ResourceDot>(), "bleed"));

        // The academic view's keys in the Combat map: H held or Z shows it on a hero's turn, K and J step to the next and previous actor.
        private static void AcademicViewActions(InputActionMap combat)
        {
            foreach (var (action, key) in new[] { (AcademicViewUiBhv.INPUT_ACTION_ID_HOLD, "h"), (AcademicViewUiBhv.INPUT_ACTION_ID_TOGGLE, "z"),
                (AcademicViewUiBhv.INPUT_ACTION_NEXT_ACTOR, "k"), (AcademicViewUiBhv.INPUT_ACTION_PREV_ACTOR, "j") })
                combat.AddAction(action, InputActionType.Button, "<Keyboard>/" + key);
        }

        // The camera the academic view zooms to on an actor: off until the view turns it on.
        private static void AcademicZoomCamera(CombatActorBhv actor)
        {
            GameObject camera = Child(actor.gameObject, "CharacterZoomCamera");
            camera.AddComponent<CinemachineVirtualCamera>();
            camera.SetActive(false);
            Set(actor, "m_CharacterZoomCamera", camera.GetComponent<CinemachineVirtualCamera>());
        }

        // The combat screen's views: the academic view and the actor indicator spawner under it, the battle info's turn order
        // portraits, and the actor info's token and dot icons with the dots' database.
        private static void CombatViews(CombatUiBhv combatUi, BattleInfoUiBhv battleInfo)
        {
            Set(combatUi, "m_academicViewBhv", AcademicView(combatUi.gameObject));
            Set(combatUi, "m_actorIndicatorSpawnerBhv", IndicatorSpawner(combatUi.gameObject));
            Set(combatUi, "m_bossDatabase", BossDatabase()); // the run's boss, whose blessing the academic view shows on a blessed enemy
            GameObject turnOrder = Child(battleInfo.gameObject, "TurnOrder");
            turnOrder.AddComponent<RectTransform>();
            var portraits = new List<TurnOrderPortrait>();
            for (int i = 0; i < 8; i++)
            {
                GameObject portrait = Child(turnOrder, "Portrait" + i);
                portrait.AddComponent<RectTransform>();
                portrait.SetActive(false);
                var bhv = portrait.AddComponent<TurnOrderPortrait>();
                Set(bhv, "m_DataContextBhv", portrait.AddComponent<DataContextBhv>());
                Set(bhv, "m_selectable", portrait.AddComponent<Button>());
                Parts(bhv, "m_tooltipBhv", "m_sheenDirector");
                portraits.Add(bhv);
            }
            Set(battleInfo, "m_TurnOrderObjects", portraits);
            Set(battleInfo, "m_NewRoundUiBeat", s_roundBeat ??= RoundBeat());
            // The actor info's token and dot icons.
            var info = ((GameObject)Get(battleInfo, "m_actorInfoPrefab")).GetComponent<ActorInfoUiBhv>();
            Set(info, "m_DotResourceDatabase", DotDatabase());
            ((GameObjectPoolBhv)Get(info, "m_TokenPoolBhv")).prefab = Player.CreatePrefab("TokenIcon", icon =>
            {
                icon.AddComponent<RectTransform>();
                icon.AddComponent<CanvasGroup>();
                icon.AddComponent<TokenTooltipBhv>();
                var token = icon.AddComponent<TokenIconBhv>();
                Set(token, "m_DataContextBhv", icon.AddComponent<DataContextBhv>());
                Parts(token, "m_IconTransform", "m_TokenDirector", "m_SkillFadeInAnim", "m_fadeOutAnim", "m_loopingHighlightAnim");
                Loaded(icon);
            });
            ((GameObjectPoolBhv)Get(info, "m_dotPoolBhv")).prefab = Player.CreatePrefab("DotIcon", icon =>
            {
                icon.AddComponent<RectTransform>();
                var dot = icon.AddComponent<DotIconBhv>();
                Set(dot, "m_DataContextBhv", icon.AddComponent<DataContextBhv>());
                Parts(dot, "m_playableDirector", "m_addTimeline", "m_TickTimeline", "m_RemoveTimeline");
                Loaded(icon);
            });
            // The skill's target labels on the skill bar (each its text and tooltip, a background and a separator shown between labels).
            var bar = (CombatInterfaceBarUiBhv)Get(combatUi, "m_combatInterfaceBarBhv");
            ((GameObjectPoolBhv)Get(bar, "m_skillTargetLabelPool")).prefab = Player.CreatePrefab("SkillTargetLabel", label =>
            {
                label.AddComponent<RectTransform>();
                label.AddComponent<TextTooltipBhv>();
                label.AddComponent<TextMeshProUGUI>();
                Child(label, "Background").AddComponent<RectTransform>();
                Child(label, "Separator").AddComponent<RectTransform>();
                Loaded(label);
            });
        }

        // The tokens' resources (blank art), looked up by the token's id: the mark a hero's strike puts on its target.
        private static void RegisterTokens() =>
            StandInCatalog.Register("Assets/Resources/Tokens/mark.asset", Named(ScriptableObject.CreateInstance<Assets.Code.Token.ResourceToken>(), "mark"), BaseGameLabel);

        // The battle info's round transition: a beat of a group run as a new round begins (the other beats run at each turn's start).
        private static CombatBeat s_roundBeat;

        private static CombatBeat RoundBeat()
        {
            var group = Named(ScriptableObject.CreateInstance<CombatBeatGroup>(), "RoundBeats");
            Set(group, "m_CombatPresentationState", new SelectionCombatPresentationState(CombatPresentationState.NEW_ROUND));
            StandInCatalog.Register("CombatBeats/RoundBeats.asset", group, "CombatBeats");
            var beat = Named(ScriptableObject.CreateInstance<CombatBeatWait>(), "NewRoundUiBeat");
            Set(beat, "m_BeatGroup", group);
            ((List<CombatBeat>)Get(group, "m_Beats")).Add(beat);
            return beat;
        }

        // The academic view (hidden until shown): the actor's name, health, stats and resistances, the hero's or the enemy's panel
        // with its status container (tokens, dots, buffs, death's door) in a scroll view and its skills; blank art.
        private static AcademicViewUiBhv AcademicView(GameObject parent)
        {
            GameObject go = Child(parent, "AcademicView");
            go.AddComponent<RectTransform>();
            var view = go.AddComponent<AcademicViewUiBhv>();
            Set(view, "m_CharacterZoomBlend", ScriptableObject.CreateInstance<ScriptableFloatParameter>());
            Parts(view, "m_UIRoot", "m_DataContextBhv", "m_DeathsDoorGO", "m_DeathsDoorDescription", "m_blessingTokenGO", "m_resistancesGO", "m_resBleedTooltip", "m_resBlightTooltip",
                "m_resBurnTooltip", "m_resStunTooltip", "m_resMoveTooltip", "m_resDebuffTooltip", "m_resDiseaseTooltip", "m_resDeathsDoorTooltip", "m_diseaseResistGO", "m_uiDirector",
                "m_uiEnterTimeline", "m_uiExitTimeline", "m_buttonPromptObj", "m_userDirector", "m_userFadeInTimeline", "m_userFadeOutTimeline", "m_userContainer", "m_userResistancePosition",
                "m_userHealthBar", "m_enemyDirector", "m_enemyFadeInTimeline", "m_enemyFadeOutTimeline", "m_enemyNameText", "m_enemyContainer", "m_enemyResistancePosition",
                "m_enemyNameVfxContainer", "m_enemyHealthBar", "m_gamepadOrdainmentTooltip", "m_tokenFadeInAnim", "m_tokenFadeOutAnim", "m_blendedMaterialPropertiesBhv", "m_ForegroundCamera");
            ((GameObject)Get(view, "m_UIRoot")).SetActive(false);
            ((Component)Get(view, "m_buttonPromptObj")).gameObject.AddComponent<VerticalLayoutGroup>();
            Set(view, "m_heroButtonPrompts", new List<GameObject> { Child(go, "CharacterSheetPrompt") });
            foreach (string token in new[] { "m_DeathsDoorGO", "m_blessingTokenGO" })
            {
                GameObject tokenObject = (GameObject)Get(view, token);
                tokenObject.AddComponent<PlayableDirector>();
                StateViewToken(tokenObject);
                Child(tokenObject, "Tooltip").AddComponent<TextTooltipBhv>();
            }
            foreach (string properties in new[] { "m_buffProperties", "m_debuffProperties" })
            {
                var icon = Named(ScriptableObject.CreateInstance<Assets.Code.UI.Data.BuffIconProperties>(), properties.Substring(2));
                Serialized(icon);
                Set(view, properties, icon);
            }
            Set(view, "m_dotResourceDatabase", DotDatabase());
            // The status containers, each in its scroll view.
            foreach (var (container, scroll) in new[] { ("m_userStatusContainer", "UserStatus"), ("m_enemyStatusContainer", "EnemyStatus") })
            {
                GameObject scrollView = Child(go, scroll + "Scroll");
                scrollView.AddComponent<RectTransform>();
                scrollView.AddComponent<ScrollRect>();
                GameObject status = Child(scrollView, scroll);
                status.AddComponent<RectTransform>();
                status.AddComponent<ContentSizeFitter>();
                Set(view, container, status.transform);
            }
            // The token entries of the status containers.
            GameObjectPoolBhv tokens = Child(go, "Tokens").AddComponent<GameObjectPoolBhv>();
            tokens.prefab = Player.CreatePrefab("StateViewToken", token =>
            {
                token.AddComponent<RectTransform>();
                token.AddComponent<PlayableDirector>();
                StateViewToken(token);
                Loaded(token);
            });
            Set(view, "m_tokenPoolBhv", tokens);
            // A hero's skills.
            GameObjectPoolBhv heroSkills = Child(go, "HeroSkills").AddComponent<GameObjectPoolBhv>();
            heroSkills.prefab = Player.CreatePrefab("HeroSkill", skill =>
            {
                skill.AddComponent<RectTransform>();
                var unlock = skill.AddComponent<LootSkillUnlockBhv>();
                Parts(unlock, "m_dataContextBhv", "m_tooltipBhv", "m_backgroundDirector", "m_iconDirector", "m_selectedOverlay");
                Loaded(skill);
            });
            Set(view, "m_heroSkillsPool", heroSkills);
            // An enemy's skills, in their scroll view: each its name, description, type and ranks.
            GameObject enemySkills = Child(go, "EnemySkillsScroll");
            enemySkills.AddComponent<RectTransform>();
            Set(view, "m_enemySkillsScroll", enemySkills.AddComponent<ScrollRect>());
            GameObject enemySkillList = Child(enemySkills, "EnemySkills");
            enemySkillList.AddComponent<RectTransform>();
            enemySkillList.AddComponent<ContentSizeFitter>();
            GameObjectPoolBhv enemySkillPool = enemySkillList.AddComponent<GameObjectPoolBhv>();
            enemySkillPool.prefab = Player.CreatePrefab("EnemySkill", skill =>
            {
                skill.AddComponent<RectTransform>();
                var entry = skill.AddComponent<Assets.Code.UI.TokenViewEnemySkillBhv>();
                Parts(entry, "m_skillDistanceObj", "m_skillPositionsGO", "m_skillName", "m_skillDesc", "m_skillType", "m_typeIcon");
                SkillPositions(((GameObject)Get(entry, "m_skillPositionsGO")).AddComponent<SkillPositionUiBhv>());
                Loaded(skill);
            });
            Set(view, "m_enemySkillsPool", enemySkillPool);
            return view;
        }

        // An entry of a status container: its title, description and icon.
        private static void StateViewToken(GameObject token)
        {
            var entry = token.AddComponent<CharacterStateViewTokenBhv>();
            Parts(entry, "m_TitleLabel", "m_DescLabel", "m_Icon");
        }

        // A skill's launch and target ranks: a group of four rank icons with the links between them.
        private static void SkillPositions(SkillPositionUiBhv positions)
        {
            Set(positions, "m_skillPositionMaxIconCount", 4);
            Parts(positions, "m_skillPositionGroups");
            foreach (string prefab in new[] { "m_skillPositionGroupPrefab", "m_skillPositionIconPrefab", "m_skillPositionLinkPrefab" })
                Set(positions, prefab, Player.CreatePrefab(prefab.Substring(2), go => { go.AddComponent<RectTransform>(); if (prefab != "m_skillPositionGroupPrefab") go.AddComponent<Image>(); }));
        }

        // The indicators over the actors in a battle (the performer's, and a skill's targets'), each following its actor: one
        // per actor size of each kind (each an image, shown in the prefab: the indicator reads the enemy one's colour as it
        // wakes, and hides all but the kind it shows), and the marker between two targets hit together.
        private static Assets.Code.CommonLogic.Presentation.ActorIndicatorSpawnerBhv IndicatorSpawner(GameObject parent)
        {
            GameObject go = Child(parent, "ActorIndicators");
            go.AddComponent<RectTransform>();
            var spawner = go.AddComponent<Assets.Code.CommonLogic.Presentation.ActorIndicatorSpawnerBhv>();
            Set(spawner, "m_ActorSelectionIndicatorPrefab", Player.CreatePrefab("ActorSelectionIndicator", indicator =>
            {
                indicator.AddComponent<RectTransform>();
                Set(indicator.AddComponent<Assets.Code.CommonLogic.Presentation.ActorSelectionIndicatorBhv>(), "m_followWorldTargetBhv", indicator.AddComponent<UIFollowWorldTargetBhv>());
                foreach (string kind in new[] { "m_performerIndicators", "m_friendlyIndicators", "m_enemyIndicators" })
                {
                    var sizes = new GameObject[4];
                    for (int size = 0; size < sizes.Length; size++)
                    {
                        sizes[size] = Child(indicator, kind.Substring(2) + (size + 1));
                        sizes[size].AddComponent<RectTransform>();
                        sizes[size].AddComponent<Image>();
                        Child(sizes[size], "Art").AddComponent<RectTransform>();
                    }
                    Set(indicator.GetComponent<Assets.Code.CommonLogic.Presentation.ActorSelectionIndicatorBhv>(), kind, sizes);
                }
                Loaded(indicator);
            }));
            Set(spawner, "m_ActorMultiHitIndicatorsPrefab", Player.CreatePrefab("ActorMultiHitIndicators", indicators =>
            {
                indicators.AddComponent<RectTransform>();
                var markers = new GameObject[2];
                for (int i = 0; i < markers.Length; i++)
                {
                    markers[i] = Child(indicators, "Marker" + i);
                    markers[i].AddComponent<RectTransform>();
                    markers[i].SetActive(false);
                }
                Set(indicators.AddComponent<Assets.Code.CommonLogic.Presentation.ActorMultiHitIndicatorBhv>(), "m_indicators", markers);
                Loaded(indicators);
            }));
            Set(spawner, "m_BeginTurnBeat", Beat("IndicatorBeginTurn"));
            Set(spawner, "m_SheenBeat", Beat("IndicatorSheen"));
            return spawner;
        }

        // A resource database asset listing the given resources by name, each served by address, as the engine enables it.
        private static TDatabase Database<TDatabase, TResource>(params TResource[] resources) where TDatabase : ScriptableObject where TResource : UnityEngine.Object
        {
            var database = ScriptableObject.CreateInstance<TDatabase>();
            var references = new List<AssetReferenceT<TResource>>();
            foreach (TResource resource in resources)
            {
                StandInCatalog.Register($"{typeof(TResource).Name}/{resource.name}.asset", resource, typeof(TResource).Name + "-" + resource.name);
                references.Add(new AssetReferenceT<TResource>(typeof(TResource).Name + "-" + resource.name));
            }
            Set(database, "m_Resources", references);
            Set(database, "assetNames", Array.ConvertAll(resources, r => r.name).ToList());
            typeof(Assets.Code.Resource.ResourceDatabaseObject<TResource>).GetMethod("OnEnable", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(database, null);
            return database;
        }

        // ---- Shown items: what the item views (the tooltip test screen's, the dungeon confirmation's rewards) read ----

        // The cheats' combat item (Excel/cheats.Group.csv) and the regions' currencies (Excel/currencies.Group.csv) as the item
        // views show them (their resources with blank icons), and the combat items' background.
        private static void RegisterShownItems()
        {
            foreach (string id in new[] { "flask", "cave_dirt", "forest_medals", "farm_spoons", "city_books", "coast_starfish", "valley_baubles" }) InnStoreItem(id);
            StandInCatalog.Register("Items/Backgrounds/combat.prefab", ItemBackground("combat"));
        }

        // An item's background as the item views read it: its first child the background's image, its second the border's (blank
        // art), with the director an inventory plays on a new item.
        private static GameObject ItemBackground(string name) => Player.CreatePrefab(name + "_background", background =>
        {
            background.AddComponent<RectTransform>();
            background.AddComponent<PlayableDirector>();
            foreach (string part in new[] { "Background", "Border" }) Child(background, part).AddComponent<Image>();
        });

        // ---- Skill upgrades: the inn's upgrade sub-screen ----

        // A skill's resource, presented in line (no zoom).
        private static ResourceZoomInSkill InLineSkill(string id)
        {
            var skill = Named(ScriptableObject.CreateInstance<ResourceZoomInSkill>(), id);
            Set(skill, "m_ZoomIn", false);
            StandInCatalog.Register($"Assets/Resources/Skills/{id}.asset", skill, BaseGameLabel);
            return skill;
        }

        // An upgrade tooltip's panel: the upgrade's hold hint and title, and its pool of target labels (each its text on itself: the
        // labels are filled while the pool is off).
        private static void UpgradeTooltipPanel(SkillTooltipCanvasElementBhv panel)
        {
            Parts(panel, "m_holdToExpandObj", "m_upgradeTitleObj");
            GameObjectPoolBhv labels = UiChild(panel.gameObject, "UpgradeTargetLabels").AddComponent<GameObjectPoolBhv>();
            labels.prefab = Player.CreatePrefab("UpgradeTargetLabel", label =>
            {
                label.AddComponent<RectTransform>();
                label.AddComponent<DataContextBhv>();
                label.AddComponent<TextMeshProUGUI>();
                Loaded(label);
            });
            Set(panel, "m_upgradeTargetLabelPool", labels);
        }

        // The inn's skill upgrade sub-screen: the party browser with its previous and next buttons, an upgrade button a skill (held
        // for the fill timeline's half second to queue its upgrade; selected, it gives the screen the store focus its party keys
        // wait for), the apply button with the confirmation it opens, the reset button, the path panel (its toggle, the
        // paths' pool, each path selecting itself, the purchase button); the close button is the sub-screen's own. Blank art.
        private static void UpgradeSkillsScreen(InnUpgradeSkillsBhv screen)
        {
            GameObject go = screen.gameObject;
            Parts(screen, "m_dataContextBhv", "m_confirmationDialog", "m_shinyArchObj", "m_confirmButton", "m_declineButton", "m_bountyHunterLabel", "m_heroSealTooltip", "m_upgradeFill",
                "m_upgradePointDirector", "m_fillPlayableDirector", "m_partyBrowser", "m_pathSelectPanelDirector", "m_pathSelectPanelOpenTimeline", "m_pathSelectPanelCloseTimeline",
                "m_pathPurchaseButton", "m_pathPanelBlocker", "m_pathPanelButton");
            ((GameObject)Get(screen, "m_bountyHunterLabel")).SetActive(false);
            var browser = (PartyBrowserBhv)Get(screen, "m_partyBrowser");
            PersistentButton(browser.gameObject, "PreviousButton", browser.Previous);
            PersistentButton(browser.gameObject, "NextButton", browser.Next);
            ((PlayableDirector)Get(screen, "m_fillPlayableDirector")).playableAsset = HoldTimeline("Fill");
            Button apply = (Button)Get(screen, "m_confirmButton"), reset = (Button)Get(screen, "m_declineButton");
            Player.AddPersistentListener(apply.onClick, screen.OnApplyPressed);
            Player.AddPersistentListener(reset.onClick, screen.OnResetPressed);
            Set(screen, "m_ResetButton", reset.gameObject);
            GameObject dialog = (GameObject)Get(screen, "m_confirmationDialog");
            dialog.SetActive(false);
            PersistentButton(dialog, "ConfirmButton", screen.OnConfirmationApply);
            PersistentButton(dialog, "CancelButton", screen.OnConfirmationCancel);
            // The skills: the upgrade button's template, a hidden part of the screen (its copies keep the screen).
            var skills = UiChild(go, "Skills").AddComponent<SkillSelectionBhv>();
            Set(skills, "m_Type", SkillSelectionType.UPGRADE_COMBAT_SKILLS);
            GameObject button = UiChild(go, "UpgradeSkillButton");
            button.SetActive(false);
            button.AddComponent<PlayableDirector>().playableAsset = Timeline("Upgrade");
            button.AddComponent<UpgradeSkillTooltipBhv>();
            StoreFocus(button);
            var upgrade = button.AddComponent<UpgradeSkillButton>();
            Parts(upgrade, "m_OverlaySelectedImage", "m_OverlayHoveredImage");
            Set(upgrade, "m_upgradeScreen", screen);
            Set(skills, "m_SkillButtonPrefab", button);
            Set(screen, "m_skillSelectionBhv", skills);
            // The path panel: its toggle, the purchase button, and the paths' template (a hidden part of the screen).
            Player.AddPersistentListener(((Button)Get(screen, "m_pathPanelButton")).onClick, screen.TogglePathSwitchingPanel);
            Button purchase = (Button)Get(screen, "m_pathPurchaseButton");
            var highlight = purchase.gameObject.AddComponent<HighlightableButtonBhv>();
            Set(highlight, "m_button", purchase);
            Set(highlight, "m_highlightCanvasGroup", Child(purchase.gameObject, "Highlight").AddComponent<CanvasGroup>());
            Player.AddPersistentListener(purchase.onClick, screen.PurchasePathChange);
            GameObject path = UiChild(go, "Path");
            path.SetActive(false);
            HighlightableIconButtonBhv pathButton = path.AddComponent<HighlightableIconButtonBhv>();
            Button select = path.AddComponent<Button>();
            Set(pathButton, "m_button", select);
            Set(pathButton, "m_highlightCanvasGroup", Child(path, "Highlight").AddComponent<CanvasGroup>());
            Player.AddPersistentListener(select.onClick, screen.SelectPath, path);
            path.AddComponent<TextTooltipBhv>();
            Child(path, "Name").AddComponent<TextMeshProUGUI>();
            Set(path.AddComponent<ActorPathSelectBhv>(), "m_notificationObj", Child(path, "Notification"));
            Set(screen, "m_pathPoolBhv", TemplatePool(go, path));
        }

        // ---- Audio in a run: each mode's ambience and narration behaviours in its scene, the regions', inn's and
        // altar's music, the embark's ambience. ----

        // The Altar of Hope's progress parameter (nothing in the start moves it from 0), read by its ambience and music.
        private static readonly ScriptableFloatParameter AltarProgress = Named(ScriptableObject.CreateInstance<ScriptableFloatParameter>(), "AltarOfHopeProgress");

        // The regions a run drives through, each with its driving and combat music.
        private static readonly BiomeType[] MusicRegions = { BiomeType.VALLEY_INTRO, BiomeType.VALLEY, BiomeType.FARM, BiomeType.FOREST, BiomeType.CITY, BiomeType.COAST, BiomeType.MOUNTAIN_BRAIN };

        // A scene's audio behaviours on one child of its root: each with its event (none for the narration behaviours).
        private static void ModeAudio(GameObject root, params (Type behaviour, string eventPath)[] parts)
        {
            GameObject audio = Child(root, "Audio");
            foreach (var (type, path) in parts)
            {
                Component part = audio.AddComponent(type);
                if (path != null) Set(part, "m_eventRef", Event(path));
                if (part is Assets.Code.Audio.Ambience.AltarOfHopeAmbienceBhv) Set(part, "m_progressParam", AltarProgress);
            }
        }

        // The stagecoach's sounds beside the driving audio: its loop (following the coach while driving), fast travel's start and
        // end, the pet's squeal.
        private static void StagecoachSfx(GameObject installer)
        {
            var sfx = installer.transform.Find("Audio").gameObject.AddComponent<Assets.Code.Audio.Sfx.StagecoachSfxBhv>();
            foreach (string sound in new[] { "audio", "fastTravelStart", "fastTravelEnd", "petSqueal" })
                Set(sfx, $"m_{sound}EventRef", Event("event:/sfx/stagecoach/" + (sound == "audio" ? "loop" : sound)));
        }

        // The music manager's run music: each region's driving and combat music, the inn's and the Altar of Hope's.
        private static void RunMusic(MusicMgrBhv music)
        {
            Set(music, "m_biomeMusics", Array.ConvertAll(MusicRegions, region => new MusicMgrBhv.BiomeMusic
            {
                m_biomeType = new SelectionBiomeType(region),
                m_drivingEventRef = Event($"event:/music/{region.GetName().ToLowerInvariant()}/driving"),
                m_combatEventRef = Event($"event:/music/{region.GetName().ToLowerInvariant()}/combat"),
            }));
            Set(music, "m_innEventRef", Event("event:/music/inn"));
            Set(music, "m_altarOfHopeEventRefs", new[] { Event("event:/music/altar_of_hope") });
            Set(music, "m_altarOfHopeProgressParam", AltarProgress);
        }

        // The subtitles' fade in and fade out: a quarter of a second each (a blank clip, as long as a fade).
        private static void SubtitleFades(Component subtitles)
        {
            foreach (string fade in new[] { "m_subtitlesStartTimelineAsset", "m_subtitlesStopTimelineAsset" })
                ((TimelineAsset)Get(subtitles, fade)).CreateTrack<ControlTrack>(null, "Fade").CreateClip<ControlPlayableAsset>().duration = 0.25;
        }

        // The inn's sounds: the region card chosen, a rest item used (food, drink or another), a skill upgrade queued, refused,
        // its hold let go early (reset) and the queued upgrades reset (reset points).
        private static void InnAudioPaths(object inn)
        {
            Set(inn, "m_innBiomeSelectEventRef", Event("event:/ui/inn/biome_select"));
            foreach (string use in new[] { "Food", "Drink", "General" }) Set(inn, $"m_restItemUse{use}EventRef", Event("event:/sfx/inn/rest_item_" + use.ToLowerInvariant()));
            foreach (var (field, path) in new[] { ("", ""), ("Invalid", "_invalid"), ("Reset", "_reset"), ("ResetPoints", "_reset_points") })
                Set(inn, $"m_innSkillUpgrade{field}EventRef", Event("event:/ui/inn/skill_upgrade" + path));
        }

        // The combat's sounds: a turn's start (a hero's, a monster's, a boss monster's), a pass, a relationship test's outcome;
        // the affinity changes (in combat, critical, while driving; a story choice's outline) and a story's alignment outcome.
        private static void CombatAudioPaths(AudioPathsBhv paths)
        {
            object combat = Get(paths, "m_combatPaths"), actor = Get(paths, "m_actorPaths"), affinity = Get(paths, "m_affinityPaths"), story = Get(paths, "m_storyPaths");
            foreach (var (field, path) in new[] { ("turnHero", "turn_hero"), ("turnMonster", "turn_monster"), ("turnMonsterOrdained", "turn_monster_ordained"), ("passTurn", "pass_turn"),
                ("relationshipTestPositive", "relationship_test_positive"), ("relationshipTestNegative", "relationship_test_negative") })
                Set(combat, $"m_{field}EventRef", Event("event:/ui/combat/" + path));
            foreach (string change in new[] { "Gained", "Lost" }) Set(actor, $"m_drivingAffinity{change}EventRef", Event("event:/ui/affinity/driving_" + change.ToLowerInvariant()));
            foreach (string change in new[] { "Up", "UpCrit", "UpDriving", "Down", "DownCrit", "DownDriving" }) Set(affinity, $"m_affinityChange{change}EventRef", Event("event:/ui/affinity/change_" + change.ToLowerInvariant()));
            foreach (string outcome in new[] { "Positive", "Negative", "Neutral" }) Set(story, $"m_story{outcome}OutcomeEventRef", Event("event:/ui/story/outcome_" + outcome.ToLowerInvariant()));
        }

        // The run's other sounds: a combat actor's change of position and its skills equipped and unequipped; the affinity
        // preview's hover; the Altar's region highlight and its memory list; the doom meter's rise and fall (to the maximum and the
        // minimum); combat's act-outs, combos, crits, spawns, battle start stamp, dungeon's next battle, final round, meltdown and
        // resolute, results wipes, retreat, round start and its warning, the skill's return and the quest bark's spawn; hero select's
        // path chosen, the hero story's hero appearing; the inn's region hover, its sub-screens' moves, the hunter declined and the
        // run log's quirk reveals; an invalid click, a hero and a monster hovered, a menu opened and closed.
        private static void RunAudioPaths(AudioPathsBhv paths) => GroupEvents(paths, "event:/", new[]
            {
                ("m_actorPaths", "actorChangePosition", "sfx/actor/change_position"), ("m_actorPaths", "skillEquip", "ui/character_sheet/skill_equip"),
                ("m_actorPaths", "skillUnequip", "ui/character_sheet/skill_unequip"), ("m_affinityPaths", "affinityChangeUpMouseover", "ui/affinity/change_up_mouseover"),
                ("m_affinityPaths", "affinityChangeDownMouseover", "ui/affinity/change_down_mouseover"), ("m_altarOfHopePaths", "biomeHighlight", "ui/altar_of_hope/biome_highlight"),
                ("m_altarOfHopePaths", "biomeUnhighlight", "ui/altar_of_hope/biome_unhighlight"), ("m_altarOfHopePaths", "memoryMenuListOpen", "ui/altar_of_hope/memory_list_open"),
                ("m_altarOfHopePaths", "memoryMenuListClose", "ui/altar_of_hope/memory_list_close"), ("m_altarOfHopePaths", "memoryMenuListEquip", "ui/altar_of_hope/memory_list_equip"),
                ("m_campaignPaths", "doomIncrease", "ui/shared/doom_up"), ("m_campaignPaths", "doomIncreaseMax", "ui/shared/doom_up_max"),
                ("m_campaignPaths", "doomDecrease", "ui/shared/doom_down"), ("m_campaignPaths", "doomDecreaseMax", "ui/shared/doom_down_max"),
                ("m_combatPaths", "actOutCostner", "sfx/combat/act_out_costner"), ("m_combatPaths", "actOutDoubleStrike", "sfx/combat/act_out_double_strike"),
                ("m_combatPaths", "comboHero", "sfx/combat/combo_hero"), ("m_combatPaths", "comboEnemy", "sfx/combat/combo_enemy"),
                ("m_combatPaths", "critHero", "sfx/combat/crit_hero"), ("m_combatPaths", "critEnemy", "sfx/combat/crit_enemy"),
                ("m_combatPaths", "cultistSpawn", "sfx/combat/cultist_spawn"), ("m_combatPaths", "enemyWaveSpawn", "sfx/combat/enemy_wave_spawn"),
                ("m_combatPaths", "defaultBattleStartStamp", "ui/combat/battle_start_stamp"), ("m_combatPaths", "dungeonNextBattle", "ui/combat/dungeon_next_battle"),
                ("m_combatPaths", "dungeonNextBattleStart", "ui/combat/dungeon_next_battle_start"), ("m_combatPaths", "finalRound", "ui/combat/final_round"),
                ("m_combatPaths", "meltdownPresentationStart", "sfx/combat/meltdown_start"), ("m_combatPaths", "resolutePresentationStart", "sfx/combat/resolute_start"),
                ("m_combatPaths", "resultsWipeIn", "ui/combat/results_wipe_in"), ("m_combatPaths", "resultsWipeInNew", "ui/combat/results_wipe_in_new"),
                ("m_combatPaths", "resultsWipeOut", "ui/combat/results_wipe_out"), ("m_combatPaths", "retreatSuccess", "ui/combat/retreat_success"),
                ("m_combatPaths", "retreatFailure", "ui/combat/retreat_failure"), ("m_combatPaths", "roundStart", "ui/combat/round_start"),
                ("m_combatPaths", "roundStartWarning", "ui/combat/round_start_warning"), ("m_combatPaths", "skillReturnWhoosh", "sfx/combat/skill_return_whoosh"),
                ("m_combatPaths", "textOpenQuestPositive", "sfx/bark/textOpenQuestPositive"), ("m_heroSelectPaths", "heroPathSelect", "ui/hero_select/path_select"),
                ("m_heroStoryPaths", "heroStoryHeroAppear", "ui/hero_story/hero_appear"), ("m_innPaths", "innBiomeHoverLeft", "ui/inn/biome_hover_left"),
                ("m_innPaths", "innBiomeHoverRight", "ui/inn/biome_hover_right"), ("m_innPaths", "innHeroesToMenuTransition", "ui/inn/heroes_to_menu"),
                ("m_innPaths", "innMenuToHeroesTransition", "ui/inn/menu_to_heroes"), ("m_innPaths", "innMenuToMenuTransition", "ui/inn/menu_to_menu"),
                ("m_innPaths", "innHireBountyHunterDecline", "ui/inn/hunter_decline"), ("m_innPaths", "runLogQuirkRevealPositive", "ui/inn/run_log_quirk_positive"),
                ("m_innPaths", "runLogQuirkRevealNegative", "ui/inn/run_log_quirk_negative"), ("m_inputPaths", "clickInvalid", "ui/click_invalid"),
                ("m_inputPaths", "drivingMouseOverCharacter", "ui/driving/mouseover_character"), ("m_inputPaths", "monsterMouseOver", "ui/monster_mouseover"),
                ("m_inputPaths", "menuOpen", "ui/menu_open"), ("m_inputPaths", "menuClose", "ui/menu_close"),
            });

        // The story choices' sounds: a choice hovered, and the hold sound (also the hold of the inn's upgrades, the hospital's and
        // the store's buttons, the hold-to-act buttons and the credits).
        private static void StoryAudioPaths(object story)
        {
            Set(story, "m_storyChoiceHoverEventRef", Event("event:/ui/story/choice_hover"));
            Set(story, "m_storyChoiceHoldEventRef", Event("event:/ui/story/choice_hold"));
        }

        // The screens' sounds outside combat: a node entered (the enter-node screen, the boss chosen, the watchtower) and each node's
        // engage, a tab clicked, a hover (the tutorial archive's first entry), the minor click, the inn's embark (with or without a
        // region) and its bounty hunter offered and hired, the embark left, the loot's take all, the minimap shown and hidden, the
        // hero story's continue, the store's and hospital's exit and the hospital's tabs.
        private static void ScreenAudioPaths(object paths) => GroupEvents(paths, "event:/ui/", new[]
            {
                ("m_nodeTilePaths", "nodeClickToEnter", "node/click_to_enter"), ("m_nodeTilePaths", "cacheNodeEngage", "node/cache_engage"),
                ("m_nodeTilePaths", "dungeonNodeEngage", "node/dungeon_engage"), ("m_nodeTilePaths", "hospitalNodeEngage", "node/hospital_engage"),
                ("m_nodeTilePaths", "merchantNodeEngage", "node/merchant_engage"), ("m_inputPaths", "tabClick", "tab_click"),
                ("m_inputPaths", "mouseOver", "mouseover"), ("m_sharedPaths", "minorClick", "minor_click"),
                ("m_innPaths", "innEmbarkWithDestination", "inn/embark_with_destination"), ("m_innPaths", "innEmbarkWithoutDestination", "inn/embark_without_destination"),
                ("m_innPaths", "innHireBountyHunterAvailable", "inn/hunter_available"), ("m_innPaths", "innHireBountyHunterAccept", "inn/hunter_accept"),
                ("m_innPaths", "embarkSceneExit", "embark/exit"), ("m_rewardPaths", "rewardWindowTakeAll", "reward/take_all"),
                ("m_minimapPaths", "minimapShow", "minimap/show"), ("m_minimapPaths", "minimapHide", "minimap/hide"),
                ("m_heroStoryPaths", "heroStoryContinue", "hero_story/continue"), ("m_storePaths", "storeExitButton", "store/exit"),
                ("m_storePaths", "hospitalExitButton", "hospital/exit"), ("m_storePaths", "hospitalHealingTab", "hospital/healing_tab"),
                ("m_storePaths", "hospitalQuirksTab", "hospital/quirks_tab"),
            });

        // Each (group, field, path) of AudioPathsBhv: the group's m_<field>EventRef set to the event at the prefix and path.
        private static void GroupEvents(object paths, string prefix, (string group, string field, string path)[] events)
        {
            foreach (var (group, field, path) in events) Set(Get(paths, group), $"m_{field}EventRef", Event(prefix + path));
        }

        // The items' sounds (a combat item, trinket or stagecoach upgrade equipped and unequipped, the pet's unequip, an item dragged,
        // returned and discarded, the loot and tutorial toasts), the options menu opened and closed from the main menu, the minimap's
        // node and route reveals and the region goal's panel, the assist, resist, cultist, creature den and Gaunt Chirurgeon nodes'
        // engage, the reward window's embark, the game results' lines and candles, the back clicks, the stagecoach screen's open and
        // close, its armor and wheel points and repairs and its overencumbrance, the hospital's store tab, a story choice selected;
        // the sounds: the road's combat transition, the typewriter's text loops (plain and a quest-positive bark's), the tokens'
        // general positive and negative, the torchlight's up, down and out.
        private static void ItemAndRunAudioPaths(object paths)
        {
            GroupEvents(paths, "event:/", new[]
            {
                ("m_itemPaths", "combatItemEquip", "ui/item/combat_equip"), ("m_itemPaths", "combatItemUnequip", "ui/item/combat_unequip"),
                ("m_itemPaths", "discardItem", "ui/item/discard"), ("m_itemPaths", "itemDragStart", "ui/item/drag_start"), ("m_itemPaths", "itemReturn", "ui/item/return"),
                ("m_itemPaths", "lootToastHide", "ui/item/loot_toast_hide"), ("m_itemPaths", "stagecoachUpgradeEquip", "ui/item/stagecoach_upgrade_equip"),
                ("m_itemPaths", "stagecoachUpgradeUnequip", "ui/item/stagecoach_upgrade_unequip"), ("m_itemPaths", "stagecoachUpgradeUnequipPet", "ui/item/stagecoach_upgrade_unequip_pet"),
                ("m_itemPaths", "trinketEquip", "ui/item/trinket_equip"), ("m_itemPaths", "trinketUnequip", "ui/item/trinket_unequip"),
                ("m_itemPaths", "tutorialToastShow", "ui/item/tutorial_toast_show"), ("m_itemPaths", "tutorialToastHide", "ui/item/tutorial_toast_hide"),
                ("m_mainMenuPaths", "mainMenuOptionsMenuOpen", "ui/main_menu/options_open"), ("m_mainMenuPaths", "mainMenuOptionsMenuClose", "ui/main_menu/options_close"),
                ("m_minimapPaths", "minimapNodeReveal", "ui/minimap/node_reveal"), ("m_minimapPaths", "minimapRouteReveal", "ui/minimap/route_reveal"),
                ("m_minimapPaths", "regionGoalPanelShow", "ui/minimap/region_goal_show"), ("m_minimapPaths", "regionGoalPanelHide", "ui/minimap/region_goal_hide"),
                ("m_nodeTilePaths", "assistNodeEngage", "ui/node/assist_engage"), ("m_nodeTilePaths", "resistNodeEngage", "ui/node/resist_engage"),
                ("m_nodeTilePaths", "cultistNodeEngage", "ui/node/cultist_engage"), ("m_nodeTilePaths", "creatureDenEngage", "ui/node/creature_den_engage"),
                ("m_nodeTilePaths", "gauntChirurgeonNodeEngage", "ui/node/gaunt_chirurgeon_engage"), ("m_rewardPaths", "rewardWindowEmbark", "ui/reward/embark"),
                ("m_runPaths", "gameResultsTextPopUp", "ui/game_results/text_pop_up"), ("m_runPaths", "gameResultsListItemShow", "ui/game_results/list_item_show"),
                ("m_runPaths", "gameResultsListItemShowCandles", "ui/game_results/list_item_show_candles"), ("m_runPaths", "gameResultsCandlesTickUp", "ui/game_results/candles_tick_up"),
                ("m_runPaths", "gameResultsNoCandles", "ui/game_results/no_candles"), ("m_sharedPaths", "minorClickBack", "ui/minor_click_back"), ("m_sharedPaths", "sharedBack", "ui/back"),
                ("m_stagecoachPaths", "drivingStagecoachScreenOpen", "ui/stagecoach/screen_open"), ("m_stagecoachPaths", "drivingStagecoachScreenClose", "ui/stagecoach/screen_close"),
                ("m_stagecoachPaths", "stagecoachArmorPointAdded", "ui/stagecoach/armor_point_added"), ("m_stagecoachPaths", "stagecoachArmorPointRemoved", "ui/stagecoach/armor_point_removed"),
                ("m_stagecoachPaths", "stagecoachWheelPointAdded", "ui/stagecoach/wheel_point_added"), ("m_stagecoachPaths", "stagecoachWheelPointRemoved", "ui/stagecoach/wheel_point_removed"),
                ("m_stagecoachPaths", "stagecoachRepairArmor", "ui/stagecoach/repair_armor"), ("m_stagecoachPaths", "stagecoachRepairWheel", "ui/stagecoach/repair_wheel"),
                ("m_stagecoachPaths", "stagecoachOverencumbered", "ui/stagecoach/overencumbered"), ("m_storePaths", "hospitalStoreTab", "ui/hospital/store_tab"),
                ("m_storyPaths", "storyChoiceSelect", "ui/story/choice_select"), ("m_roadEventPaths", "routeCombatTransition", "sfx/route/combat_transition"),
                ("m_textPaths", "textLoop", "sfx/text/loop"), ("m_textPaths", "textLoopQuestPositive", "sfx/text/loop_quest_positive"),
                ("m_tokenPaths", "generalPositiveToken", "sfx/token/general_positive"), ("m_tokenPaths", "generalNegativeToken", "sfx/token/general_negative"),
            });
            foreach (string change in new[] { "Up", "Down", "Out" }) Set(Get(paths, "m_torchPaths"), "m_torchlight" + change, Event("event:/sfx/torchlight/" + change.ToLowerInvariant()));
        }

        // The embark's ambience, its region parameter for each region embarked on (the music regions but the two Valleys).
        private static void EmbarkAmbience(Assets.Code.Audio.Ambience.EmbarkAmbienceMgr embark)
        {
            Set(embark, "m_eventRef", Event("event:/ambience/embark"));
            Type mapping = embark.GetType().GetNestedType("BiomeMapping", BindingFlags.NonPublic);
            Array mappings = Array.CreateInstance(mapping, MusicRegions.Length - 2);
            for (int i = 2; i < MusicRegions.Length; i++)
            {
                object m = Activator.CreateInstance(mapping);
                Set(m, "m_biomeType", new SelectionBiomeType(MusicRegions[i]));
                Set(m, "m_eventParam", i - 2);
                mappings.SetValue(m, i - 2);
            }
            Set(embark, "m_biomeMappings", mappings);
        }

        // ---- Screens' buttons and keys: the inn's embark before a card, hero select's rename and party name, the
        // cinematic's skip prompt and clip length, the keys the screens listen for ----

        // The keys: RenamePet (H; hero select: held, the name edit; tapped, a random name), HoldExitMenu (Backspace held; leaves the
        // hospital and the road store, which block the ordinary back); in the Cinematic map (on while a skippable cinematic plays)
        // any key shows the skip prompt, Space held skips.
        private static void ScreenKeys(InputActionMap defaults, InputActionMap cinematic)
        {
            defaults.AddAction("RenamePet", InputActionType.Button, "<Keyboard>/h");
            defaults.AddAction(CommonUiBhv.INPUT_ACTION_HOLD_EXIT_MENU, InputActionType.Button, "<Keyboard>/backspace", "hold");
            cinematic.AddAction(CommonUiBhv.INPUT_ACTION_ANY_KEY_OR_BUTTON, InputActionType.Button, "<Keyboard>/anyKey");
            cinematic.AddAction("SkipCinematic", InputActionType.Button, "<Keyboard>/space");
        }

        // The new run's cinematic lasts long enough for its skip (the prompt, then the skip key held a second).
        private const double CinematicLength = 1.5;

        // The movie screen on the video system's canvas (found by the video player as a cinematic starts): its panel, shown in the
        // CINEMATIC mode, with the skip prompt and its hold bar.
        private static void MovieScreen(GameObject video)
        {
            var movie = Child(video, "MovieScreen").AddComponent<Assets.Code.Video.MovieScreenBhv>();
            GameObject prompt = Child(Child(movie.gameObject, "Panel"), "SkipPrompt");
            prompt.SetActive(false);
            movie.m_skipDialog = prompt.AddComponent<Assets.Code.Video.VideoSkipScreenWidgetBhv>();
            movie.m_skipDialog.m_loadingBar = Child(prompt, "HoldBar").AddComponent<Image>();
        }

        // The inn's mouse embark button, pressed before a region card is chosen (not interactable then): it shows the cards.
        private static void DisabledEmbarkClick(Assets.Code.Inn.Presentation.InnPresentationBhv presentation)
        {
            var trigger = ((Button)Get(presentation, "m_mouseEmbarkBtn")).gameObject.AddComponent<EventTrigger>();
            var click = new EventTrigger.Entry { eventID = EventTriggerType.PointerClick };
            Player.AddPersistentListener(click.callback, presentation.OnDisabledEmbarkClick);
            trigger.triggers.Add(click);
        }

        // Hero select's name: its field ends the edit, the edit button starts one, the random button rolls a name; and the party's
        // name, shown once a party that has one is picked.
        private static void HeroSelectRename(HeroSelectBhv select)
        {
            Player.AddPersistentListener((UnityEventBase)((TMP_InputField)Get(select, "m_textInput")).onEndEdit, select.OnEditNameComplete);
            Player.AddPersistentListener(((GameObject)Get(select, "m_editNameButton")).AddComponent<Button>().onClick, select.OnEditNameButtonPressed);
            Player.AddPersistentListener(((GameObject)Get(select, "m_randomNameButton")).AddComponent<Button>().onClick, select.RollNewActorName);
            var party = Child(select.gameObject, "PartyName").AddComponent<Assets.Code.UI.PartyNameBhv>();
            Set(party, "m_textGO", Child(party.gameObject, "Text"));
            Set(party, "m_dataContext", party.gameObject.AddComponent<DataContextBhv>());
        }

        // ---- Node replacements: the node exit barks beside the driving systems ----

        // MainScene's node exit barks (NodeBarkBhv): a stop left barks as its type says; a node replacement of the run's (the hound's
        // `hound_nose`, Excel/node_replacement.Group.csv) that names the stop's type forces its bark. No plain exit bark ships
        // (`m_nodeExitBarkChance` 0 in driving.Rules.csv).
        private static void NodeBark(GameObject installer) => Child(installer, "NodeBark").AddComponent<Assets.Code.Bark.NodeBarkBhv>();

        // The driving HUD's pet icon (shown while a pet is on the coach, as the hound is in NodeReplacementStartTests): its and its
        // tooltip's rects, its place for a party of one to four heroes.
        private static void PetIconPlaces(Component icon)
        {
            icon.gameObject.AddComponent<RectTransform>();
            ((Component)Get(icon, "m_tooltipBhv")).gameObject.AddComponent<RectTransform>();
            Set(icon, "m_petPositions", new List<Vector2>(new Vector2[4]));
        }
    }
}
