/*
 * Addressable database of skill resources whose fallback id for a requested skill id is
 * LibraryUnlock's root requirement id.
 */
using Assets.Code.Resource;
using Assets.Code.Unlock;
using UnityEngine;

namespace Assets.Code.Actor
{
    public class ResourceDatabaseSkills : ResourceDatabaseAddressable<ResourceDatabaseSkills, ResourceSkillBase>
    {
        protected override string GetFallbackResourceId(string originalResourceId)
        {
            return LibraryUnlock.GetRootRequirementId(originalResourceId);
        }
    }
}
