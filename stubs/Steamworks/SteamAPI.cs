// Stand-in for Steamworks (Steamworks.NET): the API entry points the game calls. Init fails while no local
// client runs (SteamLocalClient.IsRunning); otherwise achievements are kept in a local file and the callbacks
// come through SteamAPI.RunCallbacks. Nothing is owned or unlocked by the stand-in itself, and RestartAppIfNecessary
// asks for a relaunch through Steam: Steam did not start the game.
using System.Text;

namespace Steamworks
{
    public static class Packsize { public static bool Test() => true; }

    public static class DllCheck { public static bool Test() => true; }

    public static class SteamAPI
    {
        /// <summary>Records the app the game says it is. Steam relaunches a game it did not start itself, and
        /// nothing here is Steam: this answers true (relaunch) unless a test's own call set StartedBySteam.</summary>
        public static bool RestartAppIfNecessary(AppId_t unOwnAppID)
        {
            SteamLocalClient.AppId = unOwnAppID.m_AppId;
            return !SteamLocalClient.StartedBySteam;
        }

        public static bool Init()
        {
            if (!SteamLocalClient.IsRunning || SteamLocalClient.ResolveAppId() == 0) return false;
            SteamLocalClient.Initialized = true;
            SteamLocalClient.Load();
            return true;
        }

        public static void RunCallbacks() => CallbackQueue.Run();

        public static void Shutdown()
        {
            SteamLocalClient.Initialized = false;
            CallbackQueue.Clear();
        }
    }

    public static class SteamClient
    {
        public static void SetWarningMessageHook(SteamAPIWarningMessageHook_t pFunction) => SteamLocalClient.WarningHook = pFunction;
    }

    public static class SteamInput
    {
        static bool s_Initialized;

        public static bool Init(bool bExplicitlyCallRunFrame)
        {
            s_Initialized = SteamLocalClient.Initialized;
            return s_Initialized;
        }

        public static bool Shutdown()
        {
            bool was = s_Initialized;
            s_Initialized = false;
            return was;
        }

        /// <summary>No controllers are connected through Steam here: every index answers the empty handle.</summary>
        public static InputHandle_t GetControllerForGamepadIndex(int nIndex) => new InputHandle_t(0);

        public static ESteamInputType GetInputTypeForHandle(InputHandle_t inputHandle) => ESteamInputType.k_ESteamInputType_Unknown;
    }

    public static class SteamUser
    {
        public static CSteamID GetSteamID() => SteamLocalClient.Initialized ? SteamLocalClient.LocalUserId() : new CSteamID(0);

        public static bool BLoggedOn() => SteamLocalClient.Initialized;
    }

    public static class SteamApps
    {
        // The store lists no DLC for this app here: none is available, owned or installed.
        public static int GetDLCCount() => 0;

        public static bool BGetDLCDataByIndex(int iDLC, out AppId_t pAppID, out bool pbAvailable, out string pchName, int cchNameBufferSize)
        {
            pAppID = default; pbAvailable = false; pchName = string.Empty;
            return false;
        }

        public static bool BIsDlcInstalled(AppId_t appID) => false;
    }

    public static class SteamUserStats
    {
        static ulong GameId => SteamLocalClient.ResolveAppId();

        public static bool RequestCurrentStats()
        {
            if (!SteamLocalClient.Initialized) return false;
            SteamLocalClient.Load();
            CallbackQueue.Post(new UserStatsReceived_t { m_nGameID = GameId, m_eResult = EResult.k_EResultOK, m_steamIDUser = SteamLocalClient.LocalUserId() });
            return true;
        }

        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            pbAchieved = false;
            if (!SteamLocalClient.Initialized || string.IsNullOrEmpty(pchName)) return false;
            SteamLocalClient.Achievements.TryGetValue(pchName, out pbAchieved);
            return true;
        }

        public static bool SetAchievement(string pchName)
        {
            if (!SteamLocalClient.Initialized || string.IsNullOrEmpty(pchName)) return false;
            if (!SteamLocalClient.Achievements.TryGetValue(pchName, out bool had) || !had) SteamLocalClient.UnstoredUnlocks.Add(pchName);
            SteamLocalClient.Achievements[pchName] = true;
            return true;
        }

        public static bool ClearAchievement(string pchName)
        {
            if (!SteamLocalClient.Initialized || string.IsNullOrEmpty(pchName)) return false;
            SteamLocalClient.Achievements[pchName] = false;
            SteamLocalClient.UnstoredUnlocks.Remove(pchName);
            return true;
        }

        public static bool ResetAllStats(bool bAchievementsToo)
        {
            if (!SteamLocalClient.Initialized) return false;
            if (bAchievementsToo)
            {
                SteamLocalClient.Achievements.Clear();
                SteamLocalClient.UnstoredUnlocks.Clear();
            }
            SteamLocalClient.Save();
            return true;
        }

        /// <summary>Writes the local file, then raises one UserAchievementStored_t per new unlock and UserStatsStored_t.</summary>
        public static bool StoreStats()
        {
            if (!SteamLocalClient.Initialized) return false;
            SteamLocalClient.Save();
            foreach (string name in SteamLocalClient.UnstoredUnlocks)
                CallbackQueue.Post(new UserAchievementStored_t { m_nGameID = GameId, m_rgchAchievementName = name });
            SteamLocalClient.UnstoredUnlocks.Clear();
            CallbackQueue.Post(new UserStatsStored_t { m_nGameID = GameId, m_eResult = EResult.k_EResultOK });
            return true;
        }
    }

    public static class SteamUtils
    {
        /// <summary>Steam marks its handheld with the environment variable SteamDeck=1.</summary>
        public static bool IsSteamRunningOnSteamDeck() =>
            SteamLocalClient.Initialized && System.Environment.GetEnvironmentVariable("SteamDeck") == "1";

        /// <summary>Opens the (local) text input; it stays open, as no user dismisses it here.</summary>
        public static bool ShowGamepadTextInput(EGamepadTextInputMode eInputMode, EGamepadTextInputLineMode eLineInputMode, string pchDescription, uint unCharMax, string pchExistingText)
        {
            if (!SteamLocalClient.Initialized || SteamLocalClient.GamepadTextShowing) return false;
            SteamLocalClient.GamepadTextShowing = true;
            SteamLocalClient.GamepadText = pchExistingText ?? string.Empty;
            return true;
        }

        public static bool GetEnteredGamepadTextInput(out string pchText, uint cchText)
        {
            pchText = string.Empty;
            if (!SteamLocalClient.Initialized || SteamLocalClient.GamepadText == null) return false;
            byte[] bytes = Encoding.UTF8.GetBytes(SteamLocalClient.GamepadText);
            if (cchText == 0) return false;
            int n = System.Math.Min(bytes.Length, (int)cchText - 1);
            pchText = Encoding.UTF8.GetString(bytes, 0, n);
            return true;
        }
    }
}
