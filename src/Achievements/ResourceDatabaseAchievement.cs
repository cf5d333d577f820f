/*
 * Addressable resource database asset for achievement resources, creatable from the editor asset
 * menu; it adds no members.
 */
using Assets.Code.Resource;
using UnityEngine;

namespace Assets.Code.Achievements
{
    [CreateAssetMenu(fileName = "AchievementDatabase", menuName = "TalbeVik/ResourceDatabase/Achievement")]
    public class ResourceDatabaseAchievement :
        ResourceDatabaseAddressable<ResourceDatabaseAchievement, ResourceAchievement>
    {}
}
