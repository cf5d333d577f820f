/*
 * Editor-creatable asset holding an achievement's UI data: coloured and grey icons, plus
 * localization keys for the title and description.
 */
using UnityEngine;

namespace Assets.Code.Achievements
{
    [CreateAssetMenu(fileName = "Achievement", menuName = "TalbeVik/Resources/Achievement")]
    public class ResourceAchievement : ScriptableObject
    {
        [Header("UI")]
        public Sprite m_AchievementIcon;
        public Sprite m_AchievementIconGrey;
        public string m_locTitleKey;
        public string m_locDescriptionKey;
    }
}
