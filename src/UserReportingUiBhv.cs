using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System;
using Assets.Code.Inputs;
using Assets.Code.Presentation;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Screens;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Unity.Cloud.UserReporting;
using Unity.Cloud.UserReporting.Client;
using Unity.Cloud.UserReporting.Plugin;
using System.Text;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

/// <summary>
/// A MonoBehaviour that controls the UI and flow for reporting issues using
/// Unity User Reporting. The sample Unity project contains several canvas
/// prefabs including a User Report UI prefab that makes use of this
/// prefab. To make use of this prefab outside of the Unity project, create a
/// canvas object and add this prefab as a child. Create UI for the different
/// states of the user reporting feature and link them in the inspector. This
/// prefab will automatically hide/show the UI based on the state.
/// </summary>
public class UserReportingUiBhv : UiScreenBhv
{
    /// <summary>
    /// Parameters used when pushing the user report screen.
    /// </summary>
    public class UserReportingUiPushParams : UiScreenPushParams
    {
        public bool m_pauseGame;
        public UserReportingUiPushParams(bool pauseGame)
        {
            m_pauseGame = pauseGame;
        }
    }

    public const string TEMPORARY_ZIPPED_SAVE_FILE_FILENAME = "/UserReportSaveFile.zip";
    public const string TEMPORARY_ZIPPED_PROFILE_FILENAME = "/UserReportProfile.zip";

    private const string RUN_LOG_FOLDER = "TalbeVikGameLogs";
    private const string RUN_LOG_FILE_NAME = "run_log_";
    private const string RUN_LOG_FILE_EXTENSION = ".txt";

    private const int MAX_LOG_FILE_SIZE = 1048576;
    private const int MAX_DUAL_SAVE_CONTENTS_SIZE = 768000;
    private const int MAX_SCREENSHOT_WIDTH = 1920;
    private const int MAX_SCREENSHOT_HEIGHT = 1080;
    private const string PLATFORM_VERSION_KEY = "Platform.Version";

    #region Integrate with JIRA Dashboard
    private const string GAME_MODE_COMBAT_TEXT = "Combat";
    private const string GAME_MODE_INN_TEXT = "Inn";
    private const string GAME_MODE_DRIVING_TEXT = "Driving";
    private const string GAME_MODE_MAIN_MENU_TEXT = "MainMenu";

    private const string ISSUE_TYPE_BUG = "Bug";
    private const string ISSUE_TYPE_TASK = "Task";
    #endregion

    [Tooltip("The category dropdown.")]
    public Dropdown CategoryDropdown;

    [Tooltip("The category dropdown.")]
    public List<string> CategoryNamesForDashboard;

    [Tooltip("The description input on the user report form.")]
    public InputField DescriptionInput;

    [Tooltip("The UI shown when there's an error.")]
    public UserReportScreenWidgetBhv ErrorPopup;

    bool isCreatingUserReport = false;

    [Tooltip("A value indicating whether the hotkey is enabled (Left Alt + Left Shift + B).")]
    public bool IsHotkeyEnabled = false;

    [Tooltip("A value indicating whether the prefab is in silent mode. Silent mode does not show the user report form.")]
    public bool IsInSilentMode = false;

    [Tooltip("A value indicating whether the user report client reports metrics about itself.")]
    public bool IsSelfReporting = false;

    bool isShowingError = false;
    bool isSubmitting = false;
    bool isTakingAdditionalScreenshot = false;
    public bool doNotCreateUserReport = false;

    [Tooltip("The display text for the progress text.")]
    public Text ProgressText;

    [Tooltip("A value indicating whether the user report client send events to analytics.")]
    public bool SendEventsToAnalytics = false;

    [Tooltip("The UI shown while submitting.")]
    public UserReportScreenWidgetBhv SubmittingPopup;

    [Tooltip("Message shown on screen while the screenshot is being taken")]
    public UserReportScreenWidgetBhv ScreenshotNoticePopup;

    [Tooltip("The summary input on the user report form.")]
    public InputField SummaryInput;

    [Tooltip("The thumbnail viewers on the user report form.")]
    public List<Image> ThumbnailViewers;

    UnityUserReportingUpdater unityUserReportingUpdater = new UnityUserReportingUpdater();

    /// <summary>
    /// Gets the current user report, if any, that can be submitted. This
    /// value is set after a successful call to CreateUserReport. This value
    /// is cleared after a successful call to SubmitUserReport.
    /// </summary>
    public UserReport CurrentUserReport { get; private set; }

    [Tooltip("The UI for the user report form. Shown after a user report is created.")]
    public UserReportScreenWidgetBhv UserReportForm;

    /// <summary>
    /// A value indicating the current UI state of the client.
    /// </summary>
    public UserReportingState State
    {
        get
        {
            // A report that exists takes priority over creation in progress. Silent mode reports
            // Idle even while submitting, and Update closes the screen on Idle.
            if (CurrentUserReport != null)
            {
                if (IsInSilentMode)
                {
                    return UserReportingState.Idle;
                }
                else if (isSubmitting)
                {
                    return UserReportingState.SubmittingForm;
                }
                return UserReportingState.ShowingForm;
            }
            else if (isCreatingUserReport)
            {
                return UserReportingState.CreatingUserReport;
            }

            return UserReportingState.Idle;
        }
    }

    /// <summary>
    /// Returns a UserReportingClientConfiguration object configured for Unity
    /// User Reporting.
    /// </summary>
    /// <returns>The configuration.</returns>
    public static UserReportingClientConfiguration GetConfiguration()
    {
        var configuration = new UserReportingClientConfiguration();
        return configuration;
    }

    public void DoNotCreateUserReportAfterScreenshot()
    {
        doNotCreateUserReport = true;
    }

    public void CancelUserReport()
    {
        CurrentUserReport = null;
        ClearForm();
    }

    IEnumerator ClearError()
    {
        // This is how long the error popup stays visible.
        yield return new WaitForSeconds(5);
        isShowingError = false;
    }

    void ClearForm()
    {
        // The attachment toggles are reset to on for the next report.
        SummaryInput.text = null;
        DescriptionInput.text = null;
        AttachSaveFilesToggle.isOn = true;
        AttachLogFilesToggle.isOn = true;
    }

    /// <summary>
    /// Creates a new user report based upon the current state of the game. The report is initially
    /// uploaded as a private report.
    /// </summary>
    public void CreateUserReport()
    {
        // Guards against a second request while one is in progress, for example from the hotkey or
        // a repeated push.
        if (isCreatingUserReport)
        {
            return;
        }
        isCreatingUserReport = true;

        // Take photos
        UnityUserReporting.CurrentClient.TakeScreenshot(MAX_SCREENSHOT_WIDTH, MAX_SCREENSHOT_HEIGHT, s =>  
        {
        });

        // Also take a small photo to send to JIRA
        UnityUserReporting.CurrentClient.TakeScreenshot(512, 512, s =>
        {
        });

        // Hide user report form during screenshot
        UserReportForm.SetVisibility(false);

        // Hides the pause menu so it is not in the captured screenshots.
        HidePauseMenu();

        UnityUserReporting.CurrentClient.CreateUserReport(br =>
        {
            if (doNotCreateUserReport)
            {
                isCreatingUserReport = false;
                CommonUiBhv.Instance.HideUserReportScreen();
                return;
            }

            // This user report created at this point is private and will only
            // be visible to the developer dashboard and API. Public user reports
            // can be created by setting IsPublic = true on the user report.
            // The following code adds some extra dimensions and fields to the report...
            if (String.IsNullOrEmpty(br.ProjectIdentifier))
            {
                Debug.LogWarning("The user report's project identifier is not set. Please setup cloud services using the Services tab or manually specify a project identifier when calling UnityUserReporting.Configure().");
            }
            
            string platform = "Unknown";
            var version = "0.0";
            foreach (var dimension in br.DeviceMetadata)
            {
                if (dimension.Name == "Platform")
                {
                    platform = dimension.Value;
                }
                if (dimension.Name == "Version")
                {
                    version = dimension.Value;
                }
            }
            // Stores a combined platform and version that SubmitUserReport later reads back as the
            // ticket environment. For example, "WindowsPlayer" and "1.2" give "WindowsPlayer.1.2".
            // Missing metadata gives "Unknown.0.0".
            br.Dimensions.Add(new UserReportNamedValue(PLATFORM_VERSION_KEY, string.Format("{0}.{1}", platform, version)));

            CurrentUserReport = br;
            isCreatingUserReport = false;

            SetThumbnails(br);

            // Skip the User Report Form in Silent Mode
            if (this.IsInSilentMode)
            {
                this.SubmitUserReport();
            }
        });
    }

    public bool IsSubmitting()
    {
        return isSubmitting;
    }

    void SetThumbnails(UserReport userReport)
    {
        if (userReport != null && ThumbnailViewers != null)
        {
            for (int i = 0; i < ThumbnailViewers.Count; i++)
            {
                if (i < userReport.ThumbnailList.Count)
                {
                    byte[] bytes = Convert.FromBase64String(userReport.ThumbnailList[i].DataBase64);
                    Texture2D texture = new Texture2D(1, 1);
                    // LoadImage resizes the 1x1 placeholder to the decoded image size, so the
                    // sprite rect uses the real dimensions.
                    texture.LoadImage(bytes);

                    ThumbnailViewers[i].sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                    ThumbnailViewers[i].preserveAspect = true;
                    ThumbnailViewers[i].enabled = true;
                }
                else
                {
                    ThumbnailViewers[i].enabled = false;
                }
            }
        }
    }

    protected override void Start()
    {
        // The UI needs an EventSystem to receive input. One is created only if the scene has none.
        if (Application.isPlaying && FindObjectOfType<EventSystem>() == null)
        {
            GameObject eventSystemGameObject = new GameObject("EventSystem");
            eventSystemGameObject.AddComponent<EventSystem>();
            eventSystemGameObject.AddComponent<StandaloneInputModule>();
        }

        bool configured = false;
        // The async platform is looked up by name through reflection. If the type or cast is
        // missing, it falls back to the default configuration, but only when no client is
        // configured yet.
        if (UserReportingPlatform == UserReportingPlatformType.Async)
        {
            Type type = Assembly.GetExecutingAssembly().GetType("Unity.Cloud.UserReporting.Plugin.Version2018_3.AsyncUnityUserReportingPlatform");
            if (type != null)
            {
                var platform = Activator.CreateInstance(type) as Unity.Cloud.UserReporting.Client.IUserReportingPlatform;
                if (platform != null)
                {
                    UnityUserReporting.Configure(platform, GetConfiguration());
                    configured = true;
                }
            }
        }

        if (!configured && !UnityUserReporting.IsClientConfigured())
        {
            UnityUserReporting.Configure(GetConfiguration());
        }

        base.Start();
    }

    /// <summary>
    /// Submits the user report. The user report must already have been created with a successful call
    /// to CreateUserReport.
    /// </summary>
    public void SubmitUserReport()
    {
        if (isSubmitting || CurrentUserReport == null)
        {
            return;
        }

        isSubmitting = true;

        // Resets the progress state for a new submission. -1 keeps the displayed percent at 0
        // until the upload reports real sizes.
        m_reportBytesToSend = -1;
        m_reportBytesSent = 0;
        m_JIRABytesToSend = -1;
        m_JIRABytesSent = 0;
        m_reportSendComplete = false;
        m_JIRASendComplete = false;
        m_progressTextDirty = false;

        var summaryText = this.SummaryInput.text;
        var descriptionText = this.DescriptionInput.text;

        // This fallback is used only when the report has no Platform.Version dimension.
        var version = "WindowsPlayer.0.0.0";
        foreach (var dimension in CurrentUserReport.Dimensions)
        {
            if (dimension.Name == PLATFORM_VERSION_KEY)
            {
                version = dimension.Value;
                break;
            }
        }

        // Setup JRIA Attachments
        List<JIRAReportAttachment> attachmentList = new List<JIRAReportAttachment>();

        // Add Screenshots to the attachments of JIRA ticket
        GetScreenshotsAsJIRAAttachments(CurrentUserReport, attachmentList);

        // Add Metadata for JIRA ticket
        GetReportMetadataAsJIRAAttachment(CurrentUserReport, attachmentList);

        // Setup the User Reporting form
        if (this.SummaryInput != null)
        {
            CurrentUserReport.Summary = summaryText;
        }

        var category = "";
        // Setup Category List
        if (this.CategoryDropdown != null)
        {
            var option = CategoryDropdown.options[CategoryDropdown.value];
            // Use category names if JIRA dashboard has custom names
            if (CategoryNamesForDashboard.Count > CategoryDropdown.value)
            {
                category = CategoryNamesForDashboard[CategoryDropdown.value];
            } 
            // Otherwise fallback to the CategoryDropdown names
            else
            {
                category = option.text;
            }
            CurrentUserReport.Dimensions.Add(new UserReportNamedValue("Category", category));
            CurrentUserReport.Fields.Add(new UserReportNamedValue("Category", category));
        }

        // Setup Description
        if (this.DescriptionInput != null)
        {
            var descriptionField = new UserReportNamedValue();
            descriptionField.Name = "Description";
            descriptionField.Value = descriptionText;
            CurrentUserReport.Fields.Add(descriptionField);
        }

        // Attach Save File
        if (this.AttachSaveFilesToggle != null && this.AttachSaveFilesToggle.isOn)
        {
            try
            {
                // A failure while attaching is logged and the submission continues without that
                // attachment.
                AttachSaveFilesToReport(CurrentUserReport, attachmentList);
            }
            catch (System.Exception)
            {
                Debug.LogError("Couldn't attach save files to report");
            }
        }

        // Attach Log File
        if (this.AttachLogFilesToggle != null && this.AttachLogFilesToggle.isOn)
        {
            try
            {
                AttachLogFileToReport(CurrentUserReport, attachmentList);
            }
            catch (System.Exception)
            {
                Debug.LogError("Couldn't attach log files to report");
            }
        }

        // Clear the Form so that the user can submit a new report
        ClearForm();

        // Raise an event
        RaiseUserReportSubmitting();

        // Update the progress bar
        m_reportBytesSent = 0;
        // The report side has no upload of its own here. It is marked complete with zero bytes, so
        // the progress and completion depend on the ticket upload alone.
        m_reportBytesToSend = 0;
        m_reportSendComplete = true;

        StartCoroutine(CreateJIRATicket(summaryText, descriptionText, version, category, attachmentList));
    }

    IEnumerator CreateJIRATicket(string summaryText, string descriptionText, string versionText, string category, List<JIRAReportAttachment> attachmentList)
    {
        // Integrate with JIRA Dashboard
        string tokenLine2 = "YOUR_JIRA_API_TOKEN"; // token line 2
        string trackerAddress = Environment.GetEnvironmentVariable("USER_REPORT_TRACKER_URL") ?? "https://studio-tracker.example"; // USER_REPORT_TRACKER_URL, when set, names another tracker
        HttpClient httpClient = new HttpClient();


        // Convert strings into JSON escaped strings
        string jsonSummaryText = Newtonsoft.Json.JsonConvert.ToString(summaryText);
        string jsonDescriptionText = Newtonsoft.Json.JsonConvert.ToString(descriptionText);


        // prepare the message we want to pass in the POST request
        var credentials = string.Format("reporter@studio-tracker.example:" + tokenLine2);
        byte[] credentialBytes = Encoding.UTF8.GetBytes(credentials);
        var base64Credentials = Convert.ToBase64String(credentialBytes);

        // Provide the game mode to the label for JIRA
        string gameModeText;
        // Any mode other than these three is labelled MainMenu.
        if (Assets.Code.Game.GameModeMgr.CurrentMode == Assets.Code.Game.GameModeType.COMBAT)
        {
            gameModeText = GAME_MODE_COMBAT_TEXT;
        }
        else if (Assets.Code.Game.GameModeMgr.CurrentMode == Assets.Code.Game.GameModeType.INN)
        {
            gameModeText = GAME_MODE_INN_TEXT;
        }
        else if (Assets.Code.Game.GameModeMgr.CurrentMode == Assets.Code.Game.GameModeType.DRIVING)
        {
            gameModeText = GAME_MODE_DRIVING_TEXT;
        }
        else
        {
            gameModeText = GAME_MODE_MAIN_MENU_TEXT;
        }

        string ticketTypeName;
        // Only the exact category "Suggestion" becomes a Task. Every other category, including an
        // empty one, becomes a Bug.
        if (category == "Suggestion")
        {
            ticketTypeName = ISSUE_TYPE_TASK;
        }
        else
        {
            ticketTypeName = ISSUE_TYPE_BUG;
        }

        httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", base64Credentials);
        httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        // The summary and description come from JsonConvert.ToString, which already adds the
        // surrounding quotes, so none are added here. The version, issue type and game mode are
        // placed inside literal quotes as they are.
        StringContent jsonPostData = new StringContent("{\"fields\":{\"project\": {\"key\":\"BUFG\"},\"summary\":" + jsonSummaryText + ", \"description\":" + jsonDescriptionText + ", \"issuetype\":{\"name\":\"" + ticketTypeName + "\"}, \"environment\":\"" + versionText + "\", \"labels\":[\"" + gameModeText + "\"]}}", Encoding.UTF8, "application/json");

        // Post report to create JIRA ticket
        var response = httpClient.PostAsync(trackerAddress + "/rest/api/2/issue", jsonPostData);

        // Wait until the task is completed
        while (response.IsCompleted == false)
        {
            yield return null;
        }

        // Get the response contents
        Task<string> responseReadTask = (response.IsFaulted || response.IsCanceled) ? null : response.Result.Content.ReadAsStringAsync();

        // Wait until the task is completed
        while (responseReadTask != null && responseReadTask.IsCompleted == false)
        {
            yield return null;
        }

        // Get the response that should contain the issueID of the new ticket
        string postResult = (responseReadTask == null || responseReadTask.IsFaulted || responseReadTask.IsCanceled) ? null : responseReadTask.Result;
        Debug.Log(postResult);

        // Parse the response and get the issueID to use for attaching files
        string issueID = null;
        JToken idNode = null;
        if (postResult != null)
        {
            try
            {
                JObject receivedJson = JObject.Parse(postResult);
                idNode = receivedJson.GetValue("id");
            }
            catch (Newtonsoft.Json.JsonReaderException)
            {
            }
        }
        // A response with no "id" means the ticket was not created. Progress is forced to
        // complete, and the error stays visible for 5 seconds. isSubmitting stays true until the
        // coroutine returns, so the form cannot be resubmitted in the meantime. After that the
        // report is dropped.
        if (idNode == null)
        {
            // Ticket creation failed: complete the progress, show the error and drop the report
            m_JIRABytesSent = 0;
            m_JIRABytesToSend = 0;
            m_JIRASendComplete = true;
            isShowingError = true;
            yield return StartCoroutine(ClearError());
            isSubmitting = false;
            CurrentUserReport = null;
            yield break;
        }
        else
        {
            issueID = idNode.ToString();
        }

        // Create a ticket for the report and obtain the issueID to attach to the ticket 
        var url = trackerAddress + "/rest/api/2/issue/" + issueID + "/attachments";

        // Setup headers for attachment
        HttpClient httpClientForAttachments = new HttpClient();
        httpClientForAttachments.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", base64Credentials); ;
        httpClientForAttachments.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        // The tracker's attachment endpoint expects this header on multipart uploads.
        httpClientForAttachments.DefaultRequestHeaders.Add("X-Atlassian-Token", "nocheck");

        // Setup attached file for the report
        var multiPartContent = new MultipartFormDataContent();

        // Add Multiple Attachments to the ticket
        foreach (var file in attachmentList)
        { 
            var fileContent = new ByteArrayContent(file.Data);
            // Every part uses the form name "file". Files are told apart only by their file names.
            multiPartContent.Add(fileContent, "file", file.FileName);
        }

        var fileProgressContent = new ProgressableStreamContent(
            multiPartContent,
            (sent, total) =>
            {
                // Only records the numbers and sets the dirty flag; Update redraws the text. The
                // upload counts as complete once sent equals total.
                m_JIRABytesToSend = (int)total;
                m_JIRABytesSent = (int)sent;
                m_progressTextDirty = true;
                if (sent == total)
                {
                    m_JIRASendComplete = true;
                }
            });

        var attachResponse = httpClientForAttachments.PostAsync(url, fileProgressContent);

        // Wait until the task is completed
        while (attachResponse.IsCompleted == false)
        {
            yield return null;
        }

        // Get the response contents
        Task<string> attachResponseReadTask = attachResponse.Result.Content.ReadAsStringAsync();

        // Wait until the task is completed
        while (attachResponseReadTask.IsCompleted == false)
        {
            yield return null;
        }

        // Get the response of the attachment upload
        string attachPostResult = attachResponseReadTask.Result;
        Debug.Log(attachPostResult);


        // Clear the screenshots whether ticket creation seems to have worked or not. We don't want to leave the user in a situation where
        // their next report could accidentally contain a wrong or old screenshot.
        UnityUserReporting.CurrentClient.ClearScreenshots();

        // Mark send complete.
        if (m_JIRASendComplete && m_reportSendComplete)
        {
            CurrentUserReport = null;
            isSubmitting = false;
        }
    }

    int m_reportBytesToSend = -1;
    int m_reportBytesSent = 0;
    int m_JIRABytesToSend = -1;
    int m_JIRABytesSent = 0;
    bool m_reportSendComplete = false;
    bool m_JIRASendComplete = false;
    bool m_progressTextDirty = false;
    private void UpdateProgressText()
    {
        if (this.ProgressText != null)
        {
            float percent = 0;
            if (m_reportBytesToSend >= 0 && m_JIRABytesToSend >= 0)
            {
                // A byte total of -1 means the size is not known yet, so the percent stays 0 until
                // both totals are set. The report side is zeroed before the ticket upload, so only
                // ticket bytes drive this. For example, 500 of 2000 bytes gives 0.25, which "P"
                // formats as 25 percent.
                percent = (float)(m_reportBytesSent + m_JIRABytesSent) / (float)(m_reportBytesToSend + m_JIRABytesToSend);
            }
            string progressText = string.Format("{0:P}", percent);
            ProgressText.text = progressText;
        }
    }

    private static void GetScreenshotsAsJIRAAttachments(UserReport report, List<JIRAReportAttachment> jiraAttachments)
    {
        // Create Attachment for a User Report Screenshot
        int i = 1;
        foreach (var screenshot in report.Screenshots)
        {
            // Skip the low resolution screenshots, we only want hi-res for JIRA tickets.
            if (i % 2 == 1)
            {
                // Attach screenshot to JIRA
                jiraAttachments.Add(new JIRAReportAttachment("Screenshot" + i, "screenshot" + i + ".png", "text/plain", Convert.FromBase64String(screenshot.DataBase64)));
            }
            i++;
        }
    }

    private static void GetReportMetadataAsJIRAAttachment(UserReport report, List<JIRAReportAttachment> jiraAttachments)
    {
        // Create Attachment for Report Metadata
        System.IO.MemoryStream metadataFileStream = new System.IO.MemoryStream();
        byte[] separatorText = Encoding.UTF8.GetBytes(": ");
        byte[] newlineText = Encoding.UTF8.GetBytes("\n");
        foreach (var metadataPair in report.DeviceMetadata)
        {
            var nameText = Encoding.UTF8.GetBytes(metadataPair.Name);
            metadataFileStream.Write(nameText, 0, nameText.Length);
            metadataFileStream.Write(separatorText, 0, separatorText.Length);
            var valueText = Encoding.UTF8.GetBytes(metadataPair.Value);
            // Each entry is written as "Name: Value" followed by a newline.
            metadataFileStream.Write(valueText, 0, valueText.Length);
            metadataFileStream.Write(newlineText, 0, newlineText.Length);
        }
        jiraAttachments.Add(new JIRAReportAttachment("Metadata", "metadata.txt", "text/plain", metadataFileStream.ToArray()));
    }


    /// <summary>
    /// Attaches the most recent zipped save file to the specified user report. 
    /// If there is a current run save, also attaches the zipped profile save file.
    /// </summary>
    /// <param name="report">The user report.</param>
    public static void AttachSaveFilesToReport(UserReport report, List<JIRAReportAttachment> jiraAttachments)
    {
        // Stays true unless a run save was zipped and found to be too large.
        bool canAttachProfile = true;

        // is there a current run? if so, this is probably a mid-run report, so attach the save for the current run
        if (StringUtils.IsNullOrEmpty(SaveUtils.GetMostRecentValidRunSaveFile()) == false)
        {
            string filePath = SaveUtils.MakeGameSaveZipFileForUserReports();
            if (StringUtils.IsNullOrEmpty(filePath) == false)
            {
                byte[] contents = System.IO.File.ReadAllBytes(filePath);
                report.Attachments.Add(new UserReportAttachment("Save File", "SaveFile.zip", "text/plain", contents));

                if (jiraAttachments != null)
                {
                    jiraAttachments.Add(new JIRAReportAttachment("Save File", "SaveFile.zip", "text/plain", contents));
                }

                // after the per-run save file, also add the profile save file, unless the per-run save was too large
                canAttachProfile = (contents.Length < MAX_DUAL_SAVE_CONTENTS_SIZE);
            }

            if (canAttachProfile)
            {
                string prevValidSaveFile = SaveUtils.GetPrevRunZippedSaveFile();
                if (StringUtils.IsNullOrEmpty(prevValidSaveFile) == false)
                {
                    byte[] contents = System.IO.File.ReadAllBytes(prevValidSaveFile);
                    report.Attachments.Add(new UserReportAttachment("Prev Save File", "PrevSaveFile.zip", "text/plain", contents));

                    if (jiraAttachments != null)
                    {
                        jiraAttachments.Add(new JIRAReportAttachment("Prev Save File", "PrevSaveFile.zip", "text/plain", contents));
                    }
                }
            }
        }
        // otherwise, attach the profile only
        else
        {
            string profileZipFile = SaveUtils.MakeProfileOnlyZipFileForUserReports();
            if (StringUtils.IsNullOrEmpty(profileZipFile) == false)
            {
                byte[] contents = System.IO.File.ReadAllBytes(profileZipFile);
                report.Attachments.Add(new UserReportAttachment("Save File", "SaveFile.zip", "text/plain", contents));

                if (jiraAttachments != null)
                {
                    jiraAttachments.Add(new JIRAReportAttachment("Save File", "SaveFile.zip", "text/plain", contents));
                }
            }
        }
    }

    private static bool AttachFileToReport(UserReport report, string filePath, string name, string fileName, List<JIRAReportAttachment>  jiraAttachments)
    {
        if (System.IO.File.Exists(filePath))
        {
            var fileStream = new System.IO.FileStream(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite);
            byte[] fileBytes = new byte[fileStream.Length];
            // The file is read in a single call. If it is empty, nothing is attached and false is
            // returned, which also skips the previous log. FileShare.ReadWrite lets a file still
            // open for writing be read.
            if (fileStream.Read(fileBytes, 0, fileBytes.Length) > 0)
            {
                // Trim byte buffer to the last portion of the log file.
                if (fileBytes.Length > MAX_LOG_FILE_SIZE)
                {
                    byte[] trimmedBytes = new byte[MAX_LOG_FILE_SIZE];
                    // Keeps the newest end of the log. For example, a 1,500,000-byte file is
                    // copied from offset 451,424, leaving exactly 1,048,576 bytes.
                    System.Array.Copy(fileBytes, fileBytes.Length - MAX_LOG_FILE_SIZE, trimmedBytes, 0, MAX_LOG_FILE_SIZE);
                    fileBytes = trimmedBytes;
                }
                report.Attachments.Add(new UserReportAttachment(name, fileName, "text/plain", fileBytes));
                if (jiraAttachments != null)
                {
                    jiraAttachments.Add(new JIRAReportAttachment(name, fileName, "text/plain", fileBytes));
                }
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Convenience method to attach log files to a user report. Attach both the unity console log and
    /// the previous console log.
    /// </summary>
    /// <param name="report">The user report.</param>
    public static void AttachLogFileToReport(UserReport report, List<JIRAReportAttachment> jiraAttachments)
    {
        string consoleLogPath = Application.consoleLogPath;
        if (AttachFileToReport(report, consoleLogPath, "Log File", "LogFile.txt", jiraAttachments))
        {
            string prevLogPath = consoleLogPath;
            int dotLogIndex = consoleLogPath.IndexOf(".log");
            if (dotLogIndex > 0)
            {
                // Builds the previous log path by inserting before ".log", so "Player.log" becomes
                // "Player-prev.log". It is only tried when the current log was attached and ".log"
                // is not at index 0.
                prevLogPath = prevLogPath.Insert(dotLogIndex, "-prev");
                AttachFileToReport(report, prevLogPath, "Prev Log File", "PrevLogFile.txt", jiraAttachments);
            }
        }
    }

    /// <summary>
    /// Attaches a new screenshot to the currently pending user report. Useful when the user's machine is
    /// powerful enough to manage failed report captures by letting them take more screenshots.
    /// </summary>
    public void TakeAdditionalScreenshot()
    {
        isTakingAdditionalScreenshot = true;

        HidePauseMenu();

        UnityUserReporting.CurrentClient.TakeScreenshot(MAX_SCREENSHOT_WIDTH, MAX_SCREENSHOT_HEIGHT, s =>
        {
        });

        // Also take a small photo to send to JIRA
        UnityUserReporting.CurrentClient.TakeScreenshot(512, 512, s =>
        {
        });

        // Waits for both new captures before rebuilding the thumbnails, then lets Update show the
        // form again.
        UnityUserReporting.CurrentClient.WaitForOutstandingScreenshots(CurrentUserReport, s =>
        {
            isTakingAdditionalScreenshot = false;
            if (CurrentUserReport.Screenshots.Count > 0)
            {
                CurrentUserReport.ThumbnailList = new List<UserReportScreenshot>();
                for (int i = 0; i < ThumbnailViewers.Count; i++)
                {
                    // Only use the high resolution screenshots as thumbnails - skip the low res ones.
                    if (CurrentUserReport.Screenshots.Count > i * 2 + 1)
                    {
                        CurrentUserReport.ThumbnailList.Add(CurrentUserReport.Screenshots[i * 2 + 1]);
                    }
                }
            }
            SetThumbnails(CurrentUserReport);
        });
    }

    public static void AttachMostRecentRunLog(UserReport report, List<JIRAReportAttachment> jiraAttachments)
    {
        try
        {
            string runLogFolder = System.IO.Path.Combine(Application.persistentDataPath, RUN_LOG_FOLDER);
            if (System.IO.Directory.Exists(runLogFolder))
            {
                // Matches "run_log_*.txt". The file with the newest last-write time wins. Starting
                // from DateTime.MinValue means any existing file beats the start value.
                string searchPattern = string.Format("run_log_*{0}", RUN_LOG_FILE_EXTENSION);
                string[] fileNames = System.IO.Directory.GetFiles(runLogFolder, searchPattern);
                string latestFileName = null;
                System.DateTime latestLastWriteTime = DateTime.MinValue;

                foreach (var fileName in fileNames)
                {
                    System.DateTime lastWriteTime = System.IO.File.GetLastWriteTime(fileName);
                    if (lastWriteTime > latestLastWriteTime)
                    {
                        latestFileName = fileName;
                        latestLastWriteTime = lastWriteTime;
                    }
                }

                if (latestFileName != null)
                {
                    var fileStream = new System.IO.FileStream(latestFileName, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite);
                    byte[] fileBytes = new byte[fileStream.Length];
                    if (fileStream.Read(fileBytes, 0, fileBytes.Length) > 0)
                    {
                        report.Attachments.Add(new UserReportAttachment("Run Log File", "RunLogFile.txt", "text/plain", fileBytes));
                        if (jiraAttachments != null)
                        {
                            jiraAttachments.Add(new JIRAReportAttachment("Run Log File", "RunLogFile.txt", "text/plain", fileBytes));
                        }
                    }
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogError(string.Format("Exception thrown while trying to attach log file to user report  ({0})", e));
        }
    }

    protected override void Update()
    {
        if (IsHotkeyEnabled && Input.GetKey(KeyCode.LeftAlt) && Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown(KeyCode.B))
        {
            CreateUserReport();
        }

        UnityUserReporting.CurrentClient.IsSelfReporting = IsSelfReporting;
        UnityUserReporting.CurrentClient.SendEventsToAnalytics = SendEventsToAnalytics;

        if (UserReportForm != null)
        {
            UserReportForm.SetVisibility(this.State == UserReportingState.ShowingForm && !isTakingAdditionalScreenshot);
            if (SummaryInput != null && SubmitButton != null)
            {
                // Submit is enabled only when the summary has a character that is not whitespace.
                SubmitButton.interactable = !string.IsNullOrWhiteSpace(SummaryInput.text);
            }
        }

        if (SubmittingPopup != null)
        {
            SubmittingPopup.SetVisibility(this.State == UserReportingState.SubmittingForm && !isShowingError);
        }

        if (ErrorPopup != null)
        {
            ErrorPopup.SetVisibility(isShowingError);
        }

        if (ScreenshotNoticePopup != null)
        {
            if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.DISABLE_SCREENSHOT_MESSAGE))
            {
                ScreenshotNoticePopup.SetVisibility(false);
            }
            else
            {
                ScreenshotNoticePopup.SetVisibility(isCreatingUserReport || isTakingAdditionalScreenshot);
            }
        }

        // The pause menu and blur come back on the first frame with no capture in progress. Both
        // capture paths hide them, so the screenshots are taken without the pause menu in them.
        if (isCreatingUserReport == false && isTakingAdditionalScreenshot == false)
        {
            UnhidePauseMenu();
        }

        // The updater is reset and restarted every frame. This is what drives the reporting
        // client's pending work.
        unityUserReportingUpdater.Reset();
        StartCoroutine(unityUserReportingUpdater);

        // This runs every frame. The screen closes as soon as there is no report and none is being
        // created, for example after a cancel or a finished submission.
        if (this.State == UserReportingState.Idle)
        {
            ForceCloseScreen();
        }

        // Render Progress Text
        if (m_progressTextDirty)
        {
            UpdateProgressText();
        }
    }

    private bool m_isHidingBlurCanvas = false;
    private bool m_isDisablingUIBlur = false;
    Transform pauseMenuPanelTransform = null;
    IReadOnlyList<string> m_cachedInputActionMapNames = null;
    private void HidePauseMenu()
    {
        UiScreenBhv pauseScreen = ScreenStackBhv.Instance.FindLayerScreen<UiScreenBhv>(ScreenStackBhv.Layer.Pause);
        if (pauseScreen != null)
        {
            // Records which of the two blur paths was taken, so UnhidePauseMenu reverses exactly
            // that one.
            if (Shader.IsKeywordEnabled("UI_BLUR_ON"))
            {
                m_isDisablingUIBlur = true; // need to remember to enable the keyword when closing the user report screen
                Shader.DisableKeyword("UI_BLUR_ON");
            }
            else
            {
                m_isHidingBlurCanvas = true; // need to remember to re-enable the blur canvas when closing the user report screen
                ScreenStackBhv.Instance.SetBlurCanvasEnabled(false);
            }

            // there's no way, using Unity layout to layer the user report screen over the pause menu and have it appear on top.
            // so we need to hide the pause menu while the user report screen is showing (when this screen is first on the layer, there is none)
            pauseMenuPanelTransform = pauseScreen != this ? pauseScreen.gameObject.transform : null;
            if(pauseMenuPanelTransform != null)
            {
                pauseMenuPanelTransform.gameObject.SetActive(false);
            }
        }
    }

    private void UnhidePauseMenu()
    {
        if (m_isHidingBlurCanvas)
        {
            m_isHidingBlurCanvas = false;
            ScreenStackBhv.Instance.SetBlurCanvasEnabled(true);
        }
        if (m_isDisablingUIBlur)
        {
            m_isDisablingUIBlur = false;
            Shader.EnableKeyword("UI_BLUR_ON");
        }
        if (pauseMenuPanelTransform != null)
        {
            pauseMenuPanelTransform.gameObject.SetActive(true);
            pauseMenuPanelTransform = null;
        }
    }
    /// <summary>
    /// An event raised when the user report client is submitting.
    /// </summary>
    [Tooltip("The event raised when a user report is submitting.")]
    public UnityEvent UserReportSubmitting = new UnityEvent();

    /// <summary>
    /// Raises the user report submitting event.
    /// </summary>
    protected virtual void RaiseUserReportSubmitting()
    {
        if (UserReportSubmitting != null)
        {
            UserReportSubmitting.Invoke();
        }
    }

    public override void OnScreenPushed(UiScreenPushParams pushParams)
    {
        base.OnScreenPushed(pushParams);

        CreateUserReport();

        // disable all but the default action maps
        m_cachedInputActionMapNames = InputSystemBhv.Instance.GetInputActionMapNames(true);
        foreach (var mapName in m_cachedInputActionMapNames)
        {
            if (mapName != "Default")
            {
                InputSystemBhv.Instance.SetInputActionMapEnabled(mapName, false);
            }
        }

        // if we are configured to pause the game, pause it while the user report screen is showing
        if (((UserReportingUiPushParams)PushParams).m_pauseGame)
        {
            GameSpeedMgr.Instance.SetPauseActive(true);
        }
    }

    public override void OnScreenPopped()
    {
        base.OnScreenPopped();

        // re-enable action maps
        if (ListUtils.IsNullOrEmpty(m_cachedInputActionMapNames) == false)
        {
            foreach (var mapName in m_cachedInputActionMapNames)
            {
                InputSystemBhv.Instance.SetInputActionMapEnabled(mapName, true);
            }
        }
        m_cachedInputActionMapNames = null;

        // if we are configured to pause the game, un-pause it when the user report screen is hidden.
        if (((UserReportingUiPushParams)PushParams).m_pauseGame)
        {
            GameSpeedMgr.Instance.SetPauseActive(false);
        }
    }
    /// <summary>
    /// The User Reporting platform. Different platforms have different features but may require certain Unity versions or target platforms.
    /// The Async platform adds async screenshotting and report creation, but requires Unity 2018.3 and above, the package manager version
    /// of Unity User Reporting, and a target platform that supports asynchronous GPU readback such as DirectX.
    /// </summary>
    [Tooltip("The User Reporting platform. Different platforms have different features but may require certain Unity versions or target platforms. The Async platform adds async screenshotting and report creation, but requires Unity 2018.3 and above, the package manager version of Unity User Reporting, and a target platform that supports asynchronous GPU readback such as DirectX.")]
    public UserReportingPlatformType UserReportingPlatform;

    /// <summary>
    /// Link to submit button on the user report form
    /// </summary>
    [Tooltip("Link to submit button on the user report form")]
    public Button SubmitButton;
    /// <summary>
    /// Indicates whether save files should be attached.
    /// </summary>
    [Tooltip("Indicates whether save files should be attached.")]
    public Toggle AttachSaveFilesToggle;
    /// <summary>
    /// Indicates whether log files should be attached.
    /// </summary>
    [Tooltip("Indicates whether log files should be attached.")]
    public Toggle AttachLogFilesToggle;

}
