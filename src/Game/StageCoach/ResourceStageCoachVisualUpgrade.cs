/*
 * Pairs a visual upgrade prefab with the coach location it attaches to.
 */
using UnityEngine;

namespace Assets.Code.Game.StageCoach
{
    [CreateAssetMenu(fileName = "StageCoachVisualUpgrade", menuName = "Ashgrove/Resources/StageCoachVisualUpgrade")]
    public class ResourceStageCoachVisualUpgrade : ScriptableObject
    {
        public StageCoachVisualUpgradeLocation m_Location;
        public GameObject m_Prefab;
    }
}
