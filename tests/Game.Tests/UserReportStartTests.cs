/*
 * Drives a started game through the user report flow and compares what a scripted player saw with
 * an expected list. The test starts a local tracker server in a temporary folder and points
 * USER_REPORT_TRACKER_URL at it. StartHarness then runs ReportPlayer with that folder as its
 * option. ReportPlayer advances one step per main menu frame and repeats a step by undoing its
 * increment. At the end it reads the ticket the tracker wrote, to check its fields and
 * attachments.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Assets.Code.Game;
using Assets.Code.Profile;
using Assets.Code.UI.Screens;
using Assets.Code.Utils;
using IssueTracker;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests.Start
{
    /// <summary>
    /// The user report screen from the start: at the main menu F8 shows the report form, a blank summary keeps submit off,
    /// a filled form is posted to the tracker the setting names (a tracker started on this machine), and the screen closes.
    /// </summary>
    public class UserReportStartTests
    {
        [Fact]
        public void F8AtTheMainMenuShowsTheFormWhoseSubmitFilesATicketWithTheSaveAndLogThenCloses()
        {
            string folder = Path.Combine(Path.GetTempPath(), "tracker-" + Guid.NewGuid().ToString("N"));
            using var tracker = new TrackerServer(folder);
            // The tracker's address reaches the game through this environment variable; the
            // finally block clears it and deletes the folder whatever the outcome.
            Environment.SetEnvironmentVariable("USER_REPORT_TRACKER_URL", tracker.Address);
            try
            {
                Assert.Equal(new[]
                {
                    "exit code 0", "quit", "report form shown, paused", "blank summary: submit off, not sent", "submitting",
                    "idle and closed, running", "ticket 1: Car stalls / It stops on the bridge., version, MainMenu",
                    "attached: LogFile.txt (the player log), SaveFile.zip (the current profile), metadata.txt, screenshot1.png",
                }, StartHarness.Run<ReportPlayer>(option: folder));
            }
            finally
            {
                Environment.SetEnvironmentVariable("USER_REPORT_TRACKER_URL", null);
                Directory.Delete(folder, true);
            }
        }
    }

    // A player at the main menu: continues past the first-profile panel and the disclaimer, presses F8, tries a blank
    // summary, fills the form and submits it, waits for the screen to close, notes what the tracker (its folder is the
    // option) holds and quits.
    public class ReportPlayer : StartedPlayer
    {
        /// <summary>
        /// Index of the next step; the switch reads the current value and then increments it, so
        /// m_step-- makes the same step run again on the next frame.
        /// </summary>
        private int m_step;
        private UserReportingUiBhv m_screen;

        private void Update()
        {
            // Steps advance only while the main menu is the mode and no mode change is under way.
            if (GameModeMgr.CurrentMode != GameModeType.MAIN_MENU || Singleton<GameModeMgr>.Instance.IsChangingState()) return;
            var menu = FindObjectOfType<MainMenuUiScreenBhv>();
            switch (m_step++)
            {
                // Repeated every frame until a first profile exists.
                case 0: if (!CreateFirstProfile(menu.transform)) m_step--; break;
                case 1: Click(menu.transform.Find("disclaimerDirector/DisclaimerButton")); break;
                // F8 is pressed here and released only once the report screen is found on the
                // pause layer.
                case 2: Key(UnityEngine.InputSystem.Key.F8, true); break;
                case 3:
                    m_screen = ScreenStackBhv.Instance.FindLayerScreen<UserReportingUiBhv>(ScreenStackBhv.Layer.Pause);
                    if (m_screen == null) { m_step--; break; }
                    Key(UnityEngine.InputSystem.Key.F8, false);
                    break;
                case 4:
                    // Waits while the screen is active but its form is not yet visible; the pause
                    // is read as a time scale of 0.
                    if (m_screen.gameObject.activeInHierarchy && !m_screen.UserReportForm.IsVisible) { m_step--; break; }
                    if (m_screen.gameObject.activeInHierarchy && m_screen.UserReportForm.IsVisible && Time.timeScale == 0f) Seen.Add("report form shown, paused");
                    // A summary of only spaces counts as blank, which the next step checks keeps
                    // submit disabled.
                    m_screen.SummaryInput.text = "  ";
                    break;
                case 5:
                    Click(m_screen.SubmitButton.transform);
                    // The blank submit must leave the button off and the state at ShowingForm; the
                    // real text is then filled in for the next click.
                    if (!m_screen.SubmitButton.interactable && m_screen.State == UserReportingState.ShowingForm) Seen.Add("blank summary: submit off, not sent");
                    m_screen.SummaryInput.text = "Car stalls";
                    m_screen.DescriptionInput.text = "It stops on the bridge.";
                    break;
                case 6:
                    Click(m_screen.SubmitButton.transform);
                    if (m_screen.State == UserReportingState.SubmittingForm) Seen.Add("submitting");
                    break;
                case 7:
                    // The upload takes real time: wait for it as frames do.
                    System.Threading.Thread.Sleep(10);
                    if (ScreenStackBhv.Instance.GetLayerScreenCount(ScreenStackBhv.Layer.Pause) != 0) { m_step--; break; }
                    // Closed means idle with the time scale back at 1; only after this check is
                    // the ticket read and the game quit.
                    if (m_screen.State == UserReportingState.Idle && Time.timeScale == 1f) Seen.Add("idle and closed, running");
                    NoteTicket();
                    Application.Quit();
                    break;
            }
        }

        private void NoteTicket()
        {
            // The tracker stores each ticket in a folder named by its number under the option
            // folder, so the first ticket is folder 1.
            string ticket = Path.Combine(Option, "1");
            JObject fields = (JObject)JObject.Parse(File.ReadAllText(Path.Combine(ticket, "ticket.json")))["fields"];
            // The environment field must be the platform and the version joined by a dot.
            bool version = (string)fields["environment"] == Application.platform + "." + Application.version;
            // The ticket number shown is the count of ticket folders, so a second ticket would
            // show as 2; labels are joined with commas.
            Seen.Add($"ticket {Directory.GetDirectories(Option).Length}: {fields["summary"]} / {fields["description"]}, {(version ? "version" : "no version")}, {string.Join(",", fields["labels"])}");
            string log = File.ReadAllText(Path.Combine(ticket, "LogFile.txt"));
            string profile = $"profile_{ProfileBhv.Instance.GetCurrentProfileGuid()}.json";
            using var zip = ZipFile.OpenRead(Path.Combine(ticket, "SaveFile.zip"));
            // Attachment names other than ticket.json are sorted ordinally, which puts uppercase
            // first: LogFile.txt, SaveFile.zip, metadata.txt, screenshot1.png.
            string files = string.Join(", ", Directory.GetFiles(ticket).Select(Path.GetFileName).Where(f => f != "ticket.json").OrderBy(f => f, StringComparer.Ordinal));
            // LogFile.txt is marked as the player log only if it is non-empty and the console log
            // starts with it. SaveFile.zip is marked as the current profile only if it holds
            // profile_ plus the current profile guid plus .json.
            files = files.Replace("LogFile.txt", File.ReadAllText(Application.consoleLogPath).StartsWith(log) && log.Length > 0 ? "LogFile.txt (the player log)" : "LogFile.txt")
                .Replace("SaveFile.zip", zip.Entries.Any(e => e.Name == profile) ? "SaveFile.zip (the current profile)" : "SaveFile.zip");
            Seen.Add("attached: " + files);
        }
    }
}
