/*
 * Addressable resource database that stores ResourceQuest assets.
 */
using UnityEngine;
using Assets.Code.Resource;
using Assets.Code.Utils;
using UnityEngine.Serialization;

namespace Assets.Code.Quest
{
    public class ResourceDatabaseQuest : ResourceDatabaseAddressable<ResourceDatabaseQuest, ResourceQuest>
    {
        public ResourceDatabaseQuest()
        {
        }
    }
}
