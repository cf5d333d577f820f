/*
 * Provides the platform layer for editor runs. On initialization it sets each configured DLC's
 * ownership, defaulting to owned unless a text-based editor preference says otherwise, then marks
 * the DLC query complete. Achievement, stats and keyboard calls do nothing. The user name,
 * platform ID and controller type are fixed values.
 */
using Assets.Code.DLC;
using Assets.Code.Utils;

namespace Assets.Code.Platform
{
    public class EditorPlatformMgr : PlatformMgr
    {
        protected override bool InitializePlatform()
        {
            m_Type = PlatformType.EDITOR;

            foreach (DLCConfig dlcConfig in DLCManager.Instance.DLCConfigs)
            {
                bool dlcOwned = true;
                // The preference is found by the DLC name plus "_enabled"; if the lookup gives no
                // bool preference, the result is null and the DLC stays owned.
                TextBasedEditorPrefsBoolType dlcEditorPref = CustomEnum<TextBasedEditorPrefsBaseType>.Cast(dlcConfig.DLCName + "_enabled") as TextBasedEditorPrefsBoolType;
                if (dlcEditorPref != null)
                {
                    dlcOwned = dlcEditorPref.GetValue();
                }

                DLCManager.Instance.SetDLCOwned(dlcConfig, dlcOwned);
            }

            // Set only after the loop, so the DLC query reads as complete once every DLC's
            // ownership has been set.
            m_QueryDLCComplete = true;
            return true;
        }


        public override string GetPlatformID()
        {
            return "editor";
        }

        public override void UpdateAchievementProgressInteger(string achievementName, int value)
        {
        }

        public override string GetUserName()
        {
            return "Editor";
        }

        public override void UpdateAchievementProgressFloat(string achievementName, float value)
        {
        }

        public override void UnlockAchievement(string achievementName)
        {
        }

        public override void GetUserStats()
        {
        }

        public override void ClearAllAchievements()
        {
            return;
        }

        public override void ClearAchievement(string achievementName)
        {
            return;
        }

        public override bool ShowVirtualKeyboard(uint maxChars, string existingText)
        {
            return false;
        }

        public override ButtonPromptMap.ControllerType GetActiveControllerType()
        {
            // default to Xbox
            return ButtonPromptMap.ControllerType.XBOX;
        }
    }
}
