/*
 * Looks up a skin's display name using the localization key "stagecoach_skin_" followed by the
 * skin id.
 */
using Assets.Code.Locale;
using UnityEngine;
using Assets.Code.Utils;
using Assets.Code.Game.StageCoach;

namespace Assets.Code.Game.StageCoach
{
    public static class StageCoachSkinDescription
    {
        public static string GetNameString(StageCoachSkinDefinition stageCoachSkin)
        {
            return Localization.Instance.GetString("stagecoach_skin_" + stageCoachSkin.m_Id);
        }
    }
}
