/*
 * Implements PlatformMgr on Steamworks.NET. InitializePlatform checks the native binaries and may
 * hand the launch over to Steam and quit. Otherwise it starts the Steam API and Steam Input,
 * registers callbacks for stats, achievements and gamepad text input, records DLC ownership in
 * DLCManager and prefers gamepad input on Steam Deck. Update pumps Steam callbacks every frame,
 * which is when the asynchronous results of RequestCurrentStats, StoreStats and the virtual
 * keyboard reach the On* handlers. Those handlers update achievement instances or the last
 * keyboard text. OnDestroy shuts Steam Input and the API down.
 */
using RedExternal;
using Steamworks;
using System;
using System.Text;
using Assets.Code.Achievements;
using Assets.Code.DLC;
using Assets.Code.Inputs;
using Assets.Code.Utils;
using UnityEngine;
using AOT;

using StorefrontAppId = Steamworks.AppId_t;
using Assets.Code.Rendering;
using Assets.Code.Events;

namespace Assets.Code.Platform
{
    public class SteamPlatformMgr : PlatformMgr
    {
        //=====================

        protected SteamAPIWarningMessageHook_t m_SteamAPIWarningMessageHook;

        //=====================

        private StorefrontAppId m_AppId = new StorefrontAppId(1940340);

        /// <summary>
        /// Callback objects are held in fields so they stay referenced and registered; their
        /// handlers only run from SteamAPI.RunCallbacks in Update.
        /// </summary>
        private Callback<UserStatsReceived_t> m_UserStatsReceived;
        private Callback<UserStatsStored_t> m_UserStatsStored;
        private Callback<UserAchievementStored_t> m_UserAchievementStored;
        private Callback<GamepadTextInputDismissed_t> m_GamepadTextInputDismissed;

        //=====================

        [MonoPInvokeCallback(typeof(SteamAPIWarningMessageHook_t))]
        protected static void SteamAPIDebugTextHook(int nSeverity, StringBuilder pchDebugText)
        {
            // Called from native code through the hook delegate, which is why it is static and
            // marked as a P/Invoke callback for AOT builds.
            Debug.LogWarning(pchDebugText);
        }

        protected override bool InitializePlatform()
        {
            m_Type = PlatformType.STEAM;

            // Both binary checks only log; initialization continues even when they fail.
            if (!Packsize.Test())
            {
                Debug.LogError("[Steamworks.NET] Packsize Test returned false, the wrong version of Steamworks.NET is being run in this platform.", this);
            }

            if (!DllCheck.Test())
            {
                Debug.LogError("[Steamworks.NET] DllCheck Test returned false, One or more of the Steamworks binaries seems to be the wrong version.", this);
            }

            try
            {
                // If Steam is not running or the game wasn't started through Steam, SteamAPI_RestartAppIfNecessary starts the
                // Steam client and also launches this game again if the User owns it. This can act as a rudimentary form of DRM.
                if (SteamAPI.RestartAppIfNecessary(m_AppId))
                {
                    Debug.Log("[Steamworks.NET] Shutting down because RestartAppIfNecessary returned true. Steam will restart the application.");
                    // Returning false makes PlatformMgr.Initialize destroy this object and clear
                    // Instance while the application quits.
                    Application.Quit();

                    return false;
                }
            }
            catch (DllNotFoundException e)
            {
                // We catch this exception here, as it will be the first occurrence of it.
                Debug.LogError("[Steamworks.NET] Could not load [lib]steam_api.dll/so/dylib. It's likely not in the correct location. Refer to the README for more details.\n" + e, this);
                Application.Quit();
                return false;
            }

            // Init is the manual version of RestartAppIfNecessary and Initializes the steam API.
            // It returns a bool value whether the API was succesfully initialized or not.
            if (!SteamAPI.Init())
            {
                Debug.LogError("[Steamworks.NET] SteamAPI_Init() failed. Refer to Valve's documentation or the comment above this line for more information.", this);
                // Marked complete even on failure so anything waiting on IsDLCQueryComplete stops
                // waiting, although no DLC ownership has been recorded.
                m_QueryDLCComplete = true;
                return false;
            }

            if (!SteamInput.Init(false))
            {
                Debug.LogError("[Steamworks.NET] SteamInput Init() failed. Refer to Valve's documentation or the comment above this line for more information.", this);
                m_QueryDLCComplete = true;
                return false;
            }

            if (m_SteamAPIWarningMessageHook == null)
            {
                // Set up our callback to receive warning messages from Steam.
                // You must launch with "-debug_steamapi" in the launch args to receive warnings.
                m_SteamAPIWarningMessageHook = new SteamAPIWarningMessageHook_t(SteamAPIDebugTextHook);
                // The delegate is kept in a field because native code keeps calling it after this
                // method returns; a garbage-collected delegate would leave Steam holding a dead
                // pointer.
                SteamClient.SetWarningMessageHook(m_SteamAPIWarningMessageHook);
            }

            // cache achievements
            m_UserStatsReceived = Callback<UserStatsReceived_t>.Create(OnUserStatsReceived);
            m_UserStatsStored = Callback<UserStatsStored_t>.Create(OnUserStatsStored);
            m_UserAchievementStored = Callback<UserAchievementStored_t>.Create(OnAchievementStored);
            m_GamepadTextInputDismissed = Callback<GamepadTextInputDismissed_t>.Create(OnVirtualKeyboardDismissed);

            // setup dlcs
            var dlcs = SteamApps.GetDLCCount();
            Debug.Log($"SteamPlatformMgr: DLC Count: {dlcs}");

            for (int i = 0; i < dlcs; i++)
            {
                // 256 is the size of the name buffer; indices whose data cannot be read are
                // skipped.
                if (SteamApps.BGetDLCDataByIndex(i, out AppId_t appId, out bool available, out string name, 256))
                {
                    Debug.Log($"SteamPlatformMgr: Got DLC - AppId: {appId}, Available: {available}, Name: {name}");

                    // Only the first config whose SteamAppID equals this DLC's ID is updated; DLCs
                    // without a matching config are only logged.
                    foreach (var dlcConfig in DLCManager.Instance.DLCConfigs)
                    {
                        if (new AppId_t(dlcConfig.SteamAppID) == appId)
                        {
                            // Ownership is taken from BIsDlcInstalled, so it reflects whether the
                            // DLC is installed.
                            bool owned = SteamApps.BIsDlcInstalled(appId);
                            DLCManager.Instance.SetDLCOwned(dlcConfig, owned);

                            Debug.Log($"SteamPlatformMgr: DLC Ownership - AppId: {appId}, Owned : {owned}");

                            break;
                        }
                    }
                }
            }

            // Set after the loop, so IsDLCQueryComplete turns true only once every DLC index has
            // been checked.
            m_QueryDLCComplete = true;

            bool isSteamDeck = IsRunningSteamDeck();

            // On Steam Deck the preferred input becomes the gamepad; other devices keep the base
            // defaults of keyboard input.
            if (isSteamDeck)
            {
                m_PreferredControllerName = "Gamepad";
                m_preferredInputDeviceType = InputSystemBhv.InputDevice.CONTROLLER;
            }

            return true;
        }

        void Update()
        {
            if (m_Instance != null)
            {
                // Steam callbacks are queued and only dispatched here, on the main thread, once
                // per frame; without this call none of the On* handlers would run.
                SteamAPI.RunCallbacks();

                if (m_QueryAchievements)
                {
                    // The flag is cleared before the request, so one set produces one request; the
                    // results come back through OnUserStatsReceived on a later frame.
                    m_QueryAchievements = false;
                    GetUserStats();
                }
            }
        }

        protected virtual void OnDestroy()
        {
            if (m_Instance != null)
            {
                // Shuts down in the reverse order of initialization, Steam Input first and then
                // the API.
                var inputReturned = SteamInput.Shutdown();
                Debug.Log($"Steam Input Shutdown: {inputReturned}");

                SteamAPI.Shutdown();
                Debug.Log("SteamAPI Shutdown");
            }
        }

        public override string GetPlatformID()
        {
            // Returns the Steam ID of the logged-on user as a decimal string.
            return SteamUser.GetSteamID().ToString();
        }

        public override string GetUserName()
        {
            // Returns the same Steam ID string as GetPlatformID.
            return SteamUser.GetSteamID().ToString();
        }

        public override void UpdateAchievementProgressInteger(string achievementName, int value)
        {
            // Only logs; the progress value is not sent to Steam.
            RedDebug.LogWarning(Utils.TextBasedEditorPrefsBaseType.ACHIEVEMENTS_TAG, $"{nameof(SteamPlatformMgr)}: {nameof(UpdateAchievementProgressInteger)}() not implemented ({achievementName}: {value}).", gameObject);
        }

        public override void UpdateAchievementProgressFloat(string achievementName, float value)
        {
            RedDebug.LogWarning(Utils.TextBasedEditorPrefsBaseType.ACHIEVEMENTS_TAG, $"{nameof(SteamPlatformMgr)}: {nameof(UpdateAchievementProgressFloat)}() not implemented ({achievementName}: {value}).", gameObject);
        }

        public override void UnlockAchievement(string achievementName)
        {
            if (PlatformMgr.m_Instance == null)
            {
                Debug.LogWarning("No SteamPlatformMgr instance for \"" + achievementName + "\" unlock attempt.", gameObject);
                return;
            }

            // SetAchievement only changes the local copy; StoreStats uploads it, and the outcome
            // arrives later through OnUserStatsStored and OnAchievementStored.
            if (SteamUserStats.SetAchievement(achievementName) == false)
            {
                Debug.LogError("Steam SetAchievement() failed for achievement \"" + achievementName + "\".", gameObject);
                return;
            }

            if (true == SteamUserStats.StoreStats())
            {
                Debug.Log("Steam achievement unlock attempt valid for \"" + achievementName + "\".", gameObject);
            }
            else
            {
                Debug.LogError("Steam StoreStats() failed for achievement \"" + achievementName + "\".", gameObject);
            }
        }

        public override void GetUserStats()
        {
            // The request is skipped when the user is not logged on, and nothing is queued for
            // later.
            if (PlatformMgr.m_Instance != null && SteamUser.BLoggedOn() == true)
            {
                SteamUserStats.RequestCurrentStats();
            }
        }

        public override void ClearAllAchievements()
        {
            if (PlatformMgr.m_Instance != null && SteamUser.BLoggedOn() == true)
            {
                // Passing true resets achievements as well as stats.
                SteamUserStats.ResetAllStats(true);
            }
        }

        public override void ClearAchievement(string achievementName)
        {
            if (PlatformMgr.m_Instance != null && SteamUser.BLoggedOn() == true)
            {
                // Clears the achievement locally; no StoreStats call follows here.
                SteamUserStats.ClearAchievement(achievementName);
            }
        }

        private void OnUserStatsReceived(UserStatsReceived_t userStats)
        {
            if (PlatformMgr.m_Instance == null)
            {
                return;
            }

            // Callbacks for other app IDs are ignored.
            if (m_AppId.m_AppId != userStats.m_nGameID)
            {
                return;
            }

            if (userStats.m_eResult == EResult.k_EResultOK)
            {
                Debug.Log("Received stats and achievements from Steam");

                // do achievements
                {
                    // Each known achievement is refreshed; any achievement whose lookup fails
                    // keeps its previous flags.
                    foreach (AchievementInstance pAchievementInstance in AchievementsMgr.Instance.Achievements)
                    {
                        // Note: stats received is now based on a potentially cached value, read "A Note About the Per-User Stats Caching Method"
                        // See also: https://partner.steamgames.com/doc/api/ISteamUserStats#GetAchievement
                        // See also: https://partner.steamgames.com/doc/features/achievements/ach_guide#I_CachedStats

                        if (SteamUserStats.GetAchievement(pAchievementInstance.m_defId, out bool isAchievedBool))
                        {
                            Debug.Log($"SteamUserStats.GetAchievement success for Achievement {pAchievementInstance.m_defId}");

                            pAchievementInstance.m_isLoadedFromStorefront = true;
                            pAchievementInstance.m_isAchievedOnStorefront = isAchievedBool;
                        }
                        else
                        {
                            Debug.LogWarning($"SteamUserStats.GetAchievement failed for Achievement {pAchievementInstance.m_defId} Is it registered in the Steam Partner site?");
                        }
                    }
                }
            }
            else
            {
                Debug.Log("RequestStats - failed, " + userStats.m_eResult);
            }
        }

        private void OnUserStatsStored(UserStatsStored_t callback)
        {
            if (m_AppId.m_AppId == callback.m_nGameID)
            {
                if (EResult.k_EResultOK == callback.m_eResult)
                {
                    Debug.Log("StoreStats - success");
                }
                else if (EResult.k_EResultInvalidParam == callback.m_eResult)
                {
                    // One or more stats we set broke a constraint. They've been reverted,
                    // and we should re-iterate the values now to keep in sync.
                    Debug.Log("StoreStats - some failed to validate");
                    // Fake up a callback here so that we re-load the values.
                    UserStatsReceived_t callbackFake = new UserStatsReceived_t();
                    callbackFake.m_eResult = EResult.k_EResultOK;
                    callbackFake.m_nGameID = m_AppId.m_AppId;
                    // The fake carries OK and this app's ID, so it passes both guards in
                    // OnUserStatsReceived and rereads every achievement from Steam's current
                    // values.
                    OnUserStatsReceived(callbackFake);
                }
                else
                {
                    Debug.Log("StoreStats - failed, " + callback.m_eResult);
                }
            }
        }

        private void OnAchievementStored(UserAchievementStored_t callback)
        {
            if (m_AppId.m_AppId == callback.m_nGameID)
            {
                // A max progress of zero marks an unlock rather than a progress update.
                if (callback.m_nMaxProgress == 0)
                {
                    Debug.Log("Achievement '" + callback.m_rgchAchievementName + "' unlocked!");

                    // Names not known to AchievementsMgr are only logged.
                    AchievementInstance achievementInstance = AchievementsMgr.Instance.FindAchievementInstance(callback.m_rgchAchievementName);
                    if (achievementInstance != null)
                    {
                        // Steam modified - this callback will only come isAchived when no max progress present
                        achievementInstance.m_isAchievedOnStorefront = true;
                        return;
                    }


                }
                else
                {
                    Debug.Log("Achievement '" + callback.m_rgchAchievementName + "' progress callback, (" + callback.m_nCurProgress + "," + callback.m_nMaxProgress + ")");
                }
            }
        }

        public bool IsRunningSteamDeck()
        {
            return SteamUtils.IsSteamRunningOnSteamDeck();
        }

        public override bool ShowVirtualKeyboard(uint maxChars, string existingText)
        {
            // Opens a single-line normal text overlay with an empty description; the return only
            // says whether the overlay opened, and the typed text arrives later in
            // OnVirtualKeyboardDismissed, which clears the active flag.
            m_isVirtualKeyboardActive = SteamUtils.ShowGamepadTextInput(EGamepadTextInputMode.k_EGamepadTextInputModeNormal, EGamepadTextInputLineMode.k_EGamepadTextInputLineModeSingleLine, "", maxChars, existingText);
            return m_isVirtualKeyboardActive;
        }

        private void OnVirtualKeyboardDismissed(GamepadTextInputDismissed_t callback)
        {
            if (callback.m_bSubmitted)
            {
                // The buffer size adds one for the terminating null: 5 submitted characters give a
                // size of 6.
                if (!SteamUtils.GetEnteredGamepadTextInput(out this.m_lastVirtualKeyboardInput, callback.m_unSubmittedText + 1))
                {
                    m_lastVirtualKeyboardInput = string.Empty;
                    Debug.LogError("Unable to get last input from Steam");
                }
            }
            else
            {
                m_lastVirtualKeyboardInput = string.Empty;
            }

            m_isVirtualKeyboardActive = false;
        }

        public override ButtonPromptMap.ControllerType GetActiveControllerType()
        {
            // Only the controller at gamepad index 0 is inspected.
            switch (SteamInput.GetInputTypeForHandle(SteamInput.GetControllerForGamepadIndex(0)))
            {
                case ESteamInputType.k_ESteamInputType_PS4Controller:
                case ESteamInputType.k_ESteamInputType_PS5Controller:
                    return ButtonPromptMap.ControllerType.PLAYSTATION;
                case ESteamInputType.k_ESteamInputType_XBox360Controller:
                case ESteamInputType.k_ESteamInputType_XBoxOneController:
                    return ButtonPromptMap.ControllerType.XBOX;

                case ESteamInputType.k_ESteamInputType_SwitchProController:
                    return ButtonPromptMap.ControllerType.SWITCH;
            }

            // Any other type, including no controller at all, reports Xbox prompts.
            return ButtonPromptMap.ControllerType.XBOX;
        }
    }
}
