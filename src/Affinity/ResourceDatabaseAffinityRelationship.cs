/*
 * Asset type holding the affinity relationship resources, created from the editor's asset menu.
 */
using Assets.Code.Resource;
using UnityEngine;

namespace Assets.Code.Affinity
{
    [CreateAssetMenu(fileName = "AffinityRelationshipDatabase", menuName = "TalbeVik/ResourceDatabase/Affinity Relationship")]
    public class ResourceDatabaseAffinityRelationship : ResourceDatabaseObject<ResourceAffinityRelationship>
    {
    }
}
