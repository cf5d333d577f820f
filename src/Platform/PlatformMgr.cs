/*
 * Owns the per-platform services and is created before the first scene loads. Initialize builds a
 * persistent GameObject holding a SteamPlatformMgr plus a DLCManager, then calls the subclass's
 * InitializePlatform. If that fails it discards the object and leaves Instance null. Subclasses
 * fill the protected fields that the read-only properties expose, and they implement identity,
 * achievements, the virtual keyboard and controller detection.
 */
using System;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Platform
{
    [DisallowMultipleComponent]
    public abstract class PlatformMgr : MonoBehaviour
    {
        public enum PlatformType
        {
            NONE,
            EGS,
            STEAM,
            EDITOR,
            WINDOWS,
            SWITCH
        }

        public PlatformType Type => m_Type;

        public string PreferredControllerName => m_PreferredControllerName;

        public Inputs.InputSystemBhv.InputDevice PreferredInputDeviceType => m_preferredInputDeviceType;

        public string LocalePrefix => m_LocalePrefix;

        public string ControllerAsset
        {
            get
            {
                // The asset name follows the controller type the subclass reports at each read;
                // any unmapped type falls back to the Xbox set.
                switch (GetActiveControllerType())
                {
                    case ButtonPromptMap.ControllerType.SWITCH: return "SwitchButtons";
                    case ButtonPromptMap.ControllerType.PLAYSTATION: return "PSButtons";
                    case ButtonPromptMap.ControllerType.XBOX: return "XboxButtons";
                    default: return "XboxButtons";
                }
            }
        }

        public string ControllerInputGroup => m_ControllerInputGroup;

        public bool IsConsole => m_isConsole;

        /// <summary>
        /// Setting this to true makes SteamPlatformMgr.Update request user stats on its next frame
        /// and reset the flag.
        /// </summary>
        public bool QueryAchievements { get { return m_QueryAchievements; } set { m_QueryAchievements = value; } }

        public bool IsDLCQueryComplete => m_QueryDLCComplete;

        public string LastVirtualKeyboardInput => m_lastVirtualKeyboardInput;

        public bool VirtualKeyboardActive => m_isVirtualKeyboardActive;

        protected abstract bool InitializePlatform();

        public abstract string GetPlatformID();

        public abstract string GetUserName();

        public abstract void UpdateAchievementProgressInteger(string achievementName, int value);

        public abstract void UpdateAchievementProgressFloat(string achievementName, float value);

        public abstract void UnlockAchievement(string achievementName);

        public abstract void GetUserStats();

        public abstract void ClearAllAchievements();

        public abstract void ClearAchievement(string achievementName);

        public abstract bool ShowVirtualKeyboard(uint maxChars, string existingText);

        public abstract ButtonPromptMap.ControllerType GetActiveControllerType();

        public static PlatformMgr Instance => m_Instance;

        /// <summary>
        /// Runs once before the first scene loads, so scene objects can use Instance in Awake; an
        /// existing instance is reused rather than created again.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        public static void Initialize()
        {
            if (m_Instance == null)
            {
                m_Instance = CreateGameObject<SteamPlatformMgr>();
                if (m_Instance == null)
                {
                    Debug.LogError("PlatformMgr is null!");
                    return;
                }
            }

            // DLCManager is added and initialized before InitializePlatform, whose Steam
            // implementation reads DLCManager.Instance.DLCConfigs while checking DLC ownership.
            m_Instance.gameObject.AddComponent<DLC.DLCManager>().Init();

            if (!m_Instance.InitializePlatform())
            {
                Debug.LogError("Failed to initialize PlatformMgr");
                // On failure the GameObject is destroyed and Instance is set to null, so later
                // callers must cope with a missing manager.
                GameObjectUtils.UnityObjectDestroy(m_Instance.gameObject);
                m_Instance = null;
                return;
            }

            Debug.Log("Initalized PlatformMgr as type " + m_Instance.m_Type.ToString());
        }

        public static bool IsSteamDeck()
        {
            return (m_Instance as SteamPlatformMgr).IsRunningSteamDeck();
        }

        public virtual void SavePlayerPrefs()
        {
            // Subclasses may override this to persist differently; OptionsDeviceBhv routes every
            // preference write through here.
            PlayerPrefs.Save();
        }

        protected PlatformType m_Type;

        protected string m_PreferredControllerName = "Keyboard";

        protected Inputs.InputSystemBhv.InputDevice m_preferredInputDeviceType;

        protected string m_LocalePrefix = "";

        protected string m_ControllerAsset = "XboxButtons";

        protected string m_ControllerInputGroup = "";

        protected bool m_isConsole = false;

        protected bool m_isVirtualKeyboardActive = false;

        protected bool m_QueryAchievements = false;

        /// <summary>
        /// Has the game finished the intial DLC query?
        /// </summary>
        protected bool m_QueryDLCComplete = false;

        /// <summary>
        /// The visible string from the last virtual keyboard event
        /// </summary>
        protected string m_lastVirtualKeyboardInput = "";

        protected static PlatformMgr m_Instance;

        private static PlatformMgr CreateGameObject<PlatformMgrType>() where PlatformMgrType : PlatformMgr
        {
            GameObject gameObj = null;
            if (gameObj == null)
            {
                gameObj = new GameObject("PlatformMgr");
            }

            // In play mode the object survives scene changes; outside play mode it is kept out of
            // saved scenes instead.
            if (Application.isPlaying)
            {
                DontDestroyOnLoad(gameObj);
            }
            else
            {
                gameObj.gameObject.hideFlags = HideFlags.DontSave;
            }

            return gameObj.AddComponent<PlatformMgrType>();
        }
    }
}
