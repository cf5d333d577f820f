/*
 * Editor-creatable addressable database of coach visual upgrade resources, passing its own type as
 * the first type argument.
 */
using Assets.Code.Resource;
using UnityEngine;

namespace Assets.Code.Game.StageCoach
{
    [CreateAssetMenu(menuName = "Ashgrove/ResourceDatabase/StageCoachVisualUpgrade",
        fileName = "StageCoachVisualUpgradeDatabase")]
    public class ResourceDatabaseStageCoachVisualUpgrade : ResourceDatabaseAddressable<ResourceDatabaseStageCoachVisualUpgrade, ResourceStageCoachVisualUpgrade>{}
}
