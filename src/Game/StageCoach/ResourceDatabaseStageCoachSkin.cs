/*
 * Editor-creatable asset holding the list of stage coach skin resources.
 */
using Assets.Code.Resource;
using UnityEngine;

namespace Assets.Code.Game.StageCoach
{
    [CreateAssetMenu(fileName = "StageCoachSkinDatabase", menuName = "Ashgrove/ResourceDatabase/StageCoachSkin")]
    public class ResourceDatabaseStageCoachSkin : ResourceDatabaseObject<ResourceStageCoachSkin>
    {
    }
}
