using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets.Code.Data;
using Assets.Code.Game;
using Assets.Code.Profile;
using Assets.Code.UI;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Options;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Widgets;
using Assets.Code.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Start
{
    /// <summary>
    /// The main menu's buttons and the screens they open, pressed as a player does from the start behind the licence check:
    /// the first-profile panel, profile select, the options menu, the patch notes, the profile summary and the cinematics
    /// panel. A restart runs the start again in the same folder.
    /// </summary>
    public class MainMenuStartTests
    {
        private static void Restarted(Action<string> runs)
        {
            string folder = StartHarness.NewFolder();
            try { runs(folder); }
            finally { Directory.Delete(folder, true); }
        }

        [Fact]
        public void AFirstProfileNamedAtTheFirstProfilePanelIsLoadedByNameAfterARestart() => Restarted(folder =>
        {
            Assert.Equal(new[] { "exit code 0", "quit", "profile Alice" }, StartHarness.Run<FirstProfilePlayer>(folder));
            Assert.Equal(new[] { "exit code 0", "quit", "no first-profile panel", "profile Alice" }, StartHarness.Run<FirstProfilePlayer>(folder, option: "restart"));
        });

        [Fact]
        public void ProfileSelectCreatesASecondProfileSelectsTheFirstAndRenamesIt()
        {
            Assert.Equal(new[]
            {
                "exit code 0", "quit", "profiles First, Second; current Second", "profiles First, Second; current First",
                "profiles Renamed, Second; current Renamed",
            }, StartHarness.Run<ProfileSelectPlayer>());
        }

        [Fact]
        public void ProfileCreationOpenedAgainWhileItsCancelClosesStaysOpen()
        {
            Assert.Equal(new[] { "exit code 0", "quit", "creation window open True" }, StartHarness.Run<ProfileCreationReopenPlayer>());
        }

        [Fact]
        public void MusicVolumeQualityAndAKeyBindingChangedOnTheOptionsScreenAreKeptAfterARestart() => Restarted(folder =>
        {
            Assert.Equal(new[] { "exit code 0", "quit", "music 1", "quality 2", "profile button key Tab" }, StartHarness.Run<OptionsPlayer>(folder));
            Assert.Equal(new[] { "exit code 0", "quit", "music 0.25", "quality 0", "profile button key H" }, StartHarness.Run<OptionsPlayer>(folder, option: "restart"));
        });

        [Fact]
        public void PatchNotesTheProfileSummaryOnTabAndTheCinematicsPanelOpenAndClose()
        {
            Assert.Equal(new[]
            {
                "exit code 0", "quit", "patch notes: <style=\"Header\">Patch notes\nFixes and changes.", "patch notes closed", "profile summary open", "profile summary closed", "cinematics panel open", "cinematics panel closed",
            }, StartHarness.Run<PatchNotesAndCinematicsPlayer>());
        }
    }

    // A player at the main menu: runs its steps in order, one a frame once MAIN_MENU is entered and settled; an action step
    // is done at once, a wait step when it returns true.
    public abstract class MainMenuPlayer : StartedPlayer
    {
        private readonly List<Func<bool>> m_steps = new List<Func<bool>>();
        private int m_next;

        protected static MainMenuUiScreenBhv Menu => FindObjectOfType<MainMenuUiScreenBhv>();
        protected static ProfileInstance Current => ProfileBhv.Instance.GetCurrentProfile();

        protected void Then(Action action) => m_steps.Add(() => { action(); return true; });
        protected void When(Func<bool> done) => m_steps.Add(done);
        protected static Transform At(string path) => Menu.transform.Find(path);

        // What typing leaves in a text field.
        protected static void TypeInto(Transform field, string text) => field.GetComponent<TMP_InputField>().text = text;

        // Names the profile at the first-profile panel a new player sees, and dismisses the disclaimer.
        protected void NameFirstProfile(string name)
        {
            Then(() => TypeInto(At("gdprDirector/Name"), name));
            Then(() => Click(At("gdprDirector/ContinueButton")));
            Then(() => Click(At("disclaimerDirector/DisclaimerButton")));
        }

        // The menu's quit button, confirmed.
        protected void QuitGame()
        {
            Then(() => Click(At("buttonsGO/ExitButton")));
            When(() => FindObjectOfType<ConfirmationDialogBhv>() != null);
            Then(() => Click(FindObjectOfType<ConfirmationDialogBhv>().transform.Find("ConfirmButton")));
        }

        private void Update()
        {
            if (GameModeMgr.CurrentMode != GameModeType.MAIN_MENU || Singleton<GameModeMgr>.Instance.IsChangingState() || m_next == m_steps.Count) return;
            if (m_steps[m_next]()) m_next++;
        }
    }

    // Names the first profile and quits; after a restart, notes whether the first-profile panel shows again and the
    // profile's name, and quits past the disclaimer.
    public class FirstProfilePlayer : MainMenuPlayer
    {
        private void Awake()
        {
            if (Option == "restart")
            {
                Then(() => Seen.Add(At("gdprDirector").gameObject.activeSelf ? "first-profile panel" : "no first-profile panel"));
                Then(() => Click(At("disclaimerDirector/DisclaimerButton")));
            }
            else NameFirstProfile("Alice");
            Then(() => Seen.Add("profile " + Current.GetName()));
            QuitGame();
        }
    }

    // From profile select: presses the empty slot and names a second profile, selects the first, renames it with its edit
    // button (Enter ends the edit), closes the list and quits.
    public class ProfileSelectPlayer : MainMenuPlayer
    {
        private static ProfileSelectItemBhv Slot(string name) => FindObjectsOfType<ProfileSelectItemBhv>().First(s => name == null ? s.IsEmpty : !s.IsEmpty && s.GetProfileInstance().GetName() == name);

        private static void NoteProfiles()
        {
            var names = Enumerable.Range(0, ProfileBhv.Instance.GetNumberOfProfiles()).Select(i => ProfileBhv.Instance.GetProfileAtIndex(i).GetName());
            Seen.Add($"profiles {string.Join(", ", names)}; current {Current.GetName()}");
        }

        private void Awake()
        {
            NameFirstProfile("First");
            Then(() => Click(At("profileSelectButton")));
            Then(() => Click(Slot(null).transform));
            Then(() => TypeInto(At("ProfileSelect/ProfileCreation/Name"), "Second"));
            Then(() => Click(At("ProfileSelect/ProfileCreation/CreateButton")));
            Then(NoteProfiles);
            Then(() => Click(Slot("First").transform));
            Then(NoteProfiles);
            Then(() => Click(Slot("First").transform.Find("EditNameButton")));
            Then(() =>
            {
                Transform name = Slot("First").transform.Find("Name");
                TypeInto(name, "Renamed");
                ExecuteEvents.Execute(name.gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
            });
            Then(NoteProfiles);
            Then(() => Click(At("ProfileSelect/Panel/CloseButton")));
            When(() => !At("ProfileSelect/Panel").gameObject.activeSelf);
            QuitGame();
        }
    }

    // From profile select: presses the empty slot, cancels the creation window and presses the empty slot again while the
    // window's exit still plays (the stand-in's timelines are blank, so in the same frame); once the entry has played, notes
    // whether the creation window is still open, closes the list and quits.
    public class ProfileCreationReopenPlayer : MainMenuPlayer
    {
        private static Transform EmptySlot => FindObjectsOfType<ProfileSelectItemBhv>().First(s => s.IsEmpty).transform;
        private static bool WindowPlaying => At("ProfileSelect/ProfileCreation").GetComponent<UnityEngine.Playables.PlayableDirector>().state == UnityEngine.Playables.PlayState.Playing;

        private void Awake()
        {
            NameFirstProfile("First");
            Then(() => Click(At("profileSelectButton")));
            Then(() => Click(EmptySlot));
            When(() => !WindowPlaying);
            Then(() =>
            {
                Click(At("ProfileSelect/ProfileCreation/CancelButton"));
                Click(EmptySlot);
            });
            When(() => !WindowPlaying);
            Then(() => Seen.Add("creation window open " + At("ProfileSelect/ProfileCreation").gameObject.activeSelf));
            Then(() => Click(At("ProfileSelect/Panel/CloseButton")));
            When(() => !At("ProfileSelect/Panel").gameObject.activeSelf);
            QuitGame();
        }
    }

    // Opens the options from the menu and notes the music volume (audio tab), the quality (graphics tab) and the profile
    // button's key (control tab, key bindings); sets them to 0.25, the lowest level and H (pressed after choosing the
    // key's slot), closes the options with its back button and quits. After a restart only notes them.
    public class OptionsPlayer : MainMenuPlayer
    {
        private static OptionsMenuUiBhv Options => FindObjectOfType<OptionsMenuUiBhv>();
        private static Slider Music => FindObjectsOfType<OptionsPoolItemBhv>().First(row => row.GetComponent<DataContextBhv>().GetStringValue("option_name") == OptionsValue.MUSIC_VOLUME.m_locKey).GetComponentInChildren<Slider>();
        private static Slider Quality => Options.transform.Find("GRAPHICSLayout/Quality").GetComponent<Slider>();
        private static RebindInputActionBhv ProfileKey => FindObjectOfType<RebindInputActionBhv>();

        private void Awake()
        {
            bool restart = Option == "restart";
            if (restart) Then(() => Click(At("disclaimerDirector/DisclaimerButton")));
            else NameFirstProfile("Player");
            Then(() => Click(At("buttonsGO/SettingsButton")));
            When(() => Options != null && Options.ScreenState == UiScreenState.Open);
            Then(() => Click(Options.transform.Find("Tabs/AUDIOTab")));
            Then(() => Seen.Add($"music {Music.value}"));
            Then(() => Click(Options.transform.Find("Tabs/GRAPHICSTab")));
            Then(() => Seen.Add($"quality {Quality.value}"));
            Then(() => Click(Options.transform.Find("Tabs/CONTROLTab")));
            Then(() => Click(Options.transform.Find("CONTROLLayout/KeybindingsButton")));
            Then(() => Seen.Add("profile button key " + ProfileKey.GetComponent<DataContextBhv>().GetStringValue("first_key_label")));
            if (!restart)
            {
                Then(() => { Music.value = 0.25f; Quality.value = 0f; });
                Then(() => Click(ProfileKey.transform.Find("Key0")));
                Then(() => Key(UnityEngine.InputSystem.Key.H, true));
                Then(() => Key(UnityEngine.InputSystem.Key.H, false));
                When(() => !FindObjectOfType<InputBindingsWidgetBhv>().IsBinding());
            }
            Then(() => Click(Options.transform.Find("KeybindingPanel/Keybindings/CloseButton")));
            Then(() => Click(Options.transform.Find("BackButton")));
            When(() => !CommonUiBhv.Instance.IsOptionsMenuActive());
            QuitGame();
        }
    }

    // Opens the patch notes and closes them, opens the profile summary with Tab and closes it, then opens the cinematics
    // panel and closes it with Escape.
    public class PatchNotesAndCinematicsPlayer : MainMenuPlayer
    {
        private static PatchNotesWidgetBhv Notes => FindObjectOfType<PatchNotesWidgetBhv>();
        private static ProfileSummaryWidgetBhv Summary => FindObjectOfType<ProfileSummaryWidgetBhv>();

        private void Awake()
        {
            NameFirstProfile("Player");
            Then(() => Click(At("buttonsGO/PatchNotesButton")));
            When(() => Notes != null && Notes.GetComponent<UiScreenBhv>().ScreenState == UiScreenState.Open);
            Then(() => Seen.Add("patch notes: " + Notes.GetComponentInChildren<TextMeshProUGUI>().text));
            Then(() => Click(Notes.transform.Find("CloseButton")));
            When(() => Notes == null);
            Then(() => Seen.Add("patch notes closed"));
            Then(() => Key(UnityEngine.InputSystem.Key.Tab, true));
            When(() => Summary != null && Summary.GetComponent<UiScreenBhv>().ScreenState == UiScreenState.Open);
            Then(() => { Key(UnityEngine.InputSystem.Key.Tab, false); Seen.Add("profile summary open"); });
            Then(() => Click(Summary.transform.Find("CloseButton")));
            When(() => Summary == null);
            Then(() => Seen.Add("profile summary closed"));
            Then(() => Click(At("buttonsGO/CinematicsButton")));
            Then(() => { if (Menu.IsCinematicPanelActive() && At("cinematicDirector").gameObject.activeSelf) Seen.Add("cinematics panel open"); });
            Then(() => Key(UnityEngine.InputSystem.Key.Escape, true));
            Then(() => Key(UnityEngine.InputSystem.Key.Escape, false));
            When(() => !At("cinematicDirector").gameObject.activeSelf);
            Then(() => Seen.Add("cinematics panel closed"));
            QuitGame();
        }
    }
}
