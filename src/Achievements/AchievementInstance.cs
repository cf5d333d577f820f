/*
 * Tracks whether one achievement, identified by its definition id, is unlocked. Locally this means
 * the id is in a profile's unlocked-id list. Globally it means the storefront reports the
 * achievement or any loaded profile has it.
 */
using Assets.Code.Profile;
using Assets.Code.Utils;
using System;

namespace Assets.Code.Achievements
{
    [Serializable]
    public class AchievementInstance
    {
        public readonly string m_defId;

        public bool m_isLoadedFromStorefront;
        public bool m_isAchievedOnStorefront;

        public bool IsAchievedLocally(ProfileInstance profileInst)
        {
            return profileInst.m_UnlockedAchievements.Contains(m_defId);
        }

        public void SetAchievedLocally(ProfileInstance profileInst)
        {
            // The check keeps the id from being added twice when the unlock fires repeatedly.
            if (!profileInst.m_UnlockedAchievements.Contains(m_defId))
            {
                profileInst.m_UnlockedAchievements.Add(m_defId);
            }
        }

        public bool IsAchievedGlobally
        {
            get
            {
                if (m_isAchievedOnStorefront)
                {
                    return true;
                }

                bool achieved = false;

                // Scans the profiles in order and stops at the first one that holds the id; with
                // no profiles the result is false.
                for (int profileIndex = 0; profileIndex < ProfileBhv.Instance.GetNumberOfProfiles(); ++profileIndex)
                {
                    ProfileInstance profileInst = ProfileBhv.Instance.GetProfileAtIndex(profileIndex);

                    if (IsAchievedLocally(profileInst))
                    {
                        achieved = true;
                        break;
                    }
                }

                return achieved;
            }
        }

        public AchievementInstance(string defId)
        {
            m_defId = defId;
        }
    }
}
