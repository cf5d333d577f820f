// Stand-in for Steamworks (Steamworks.NET): the ids, enums, callback structs and delegates the game names.
using System;
using System.Text;

namespace Steamworks
{
    public struct AppId_t : IEquatable<AppId_t>
    {
        public uint m_AppId;
        public AppId_t(uint value) { m_AppId = value; }
        public bool Equals(AppId_t other) => m_AppId == other.m_AppId;
        public override bool Equals(object obj) => obj is AppId_t o && Equals(o);
        public override int GetHashCode() => m_AppId.GetHashCode();
        public override string ToString() => m_AppId.ToString();
        public static bool operator ==(AppId_t a, AppId_t b) => a.m_AppId == b.m_AppId;
        public static bool operator !=(AppId_t a, AppId_t b) => a.m_AppId != b.m_AppId;
    }

    public struct CSteamID : IEquatable<CSteamID>
    {
        public ulong m_SteamID;
        public CSteamID(ulong id) { m_SteamID = id; }
        public bool Equals(CSteamID other) => m_SteamID == other.m_SteamID;
        public override bool Equals(object obj) => obj is CSteamID o && Equals(o);
        public override int GetHashCode() => m_SteamID.GetHashCode();
        public override string ToString() => m_SteamID.ToString();
    }

    public struct InputHandle_t
    {
        public ulong m_InputHandle;
        public InputHandle_t(ulong value) { m_InputHandle = value; }
    }

    /// <summary>
    /// Here k_EResultOK is 0 and k_EResultInvalidParam is 1, while Steamworks numbers them 1 and 8.
    /// A zeroed callback struct therefore reads as OK in this stub.
    /// </summary>
    public enum EResult { k_EResultOK, k_EResultInvalidParam }

    public enum EGamepadTextInputMode { k_EGamepadTextInputModeNormal }

    public enum EGamepadTextInputLineMode { k_EGamepadTextInputLineModeSingleLine }

    public enum ESteamInputType
    {
        k_ESteamInputType_Unknown, k_ESteamInputType_XBox360Controller, k_ESteamInputType_XBoxOneController,
        k_ESteamInputType_PS4Controller, k_ESteamInputType_PS5Controller, k_ESteamInputType_SwitchProController
    }

    public delegate void SteamAPIWarningMessageHook_t(int nSeverity, StringBuilder pchDebugText);

    public struct UserStatsReceived_t
    {
        public ulong m_nGameID;
        public EResult m_eResult;
        public CSteamID m_steamIDUser;
    }

    public struct UserStatsStored_t
    {
        public ulong m_nGameID;
        public EResult m_eResult;
    }

    public struct UserAchievementStored_t
    {
        public ulong m_nGameID;
        public string m_rgchAchievementName;
        public uint m_nCurProgress;
        public uint m_nMaxProgress;
    }

    public struct GamepadTextInputDismissed_t
    {
        public bool m_bSubmitted;
        public uint m_unSubmittedText;
    }
}
