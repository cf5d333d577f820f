/*
 * ScriptableObject base for actor cosmetics that points at a ResourceActor through an Addressables
 * reference. Actor loads that reference in play mode and registers this object with
 * AddressableReferencesManager. ReleaseAssetReferences hands the reference back and clears the
 * cache.
 */
using Assets.Code.Library;
using Assets.Code.Resource;
using Assets.Code.Utils;
using LoadingSequencer.Src;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Assets.Code.Actor
{
    public abstract class ResourceActorCosmetic : ScriptableObject, IResourceActorAccessor, INamedResourceActor, IResourceActorCosmetic, IResourceReleaseAssetRef
    {
        protected ResourceActor m_cacheActor;
        [SerializeField]
        protected AssetReferenceT<ResourceActor> m_actorReference;

        private string m_actorName;

        public ResourceActor Actor
        {
            get
            {
                // In play mode, every read waits for the load to finish and registers again;
                // outside play mode, the cached value is returned as is.
                if (Application.isPlaying)
                {
                    m_cacheActor = AddressableUtils.SafeLoadHandle(m_actorReference).WaitForCompletion();
                    Singleton<AddressableReferencesManager>.Instance.AddReference(m_actorReference, this);
                }

                return m_cacheActor;
            }
        }

        public ResourceActor BaseResourceActor => Actor;

        string INamedResourceActor.name => base.name;

        public string ActorName
        {
            get
            {
                // Cached after the first lookup that finds a name; a lookup that leaves it null is
                // retried on the next read.
                if (m_actorName == null)
                {
                    AddressableUtils.TryGetAssetName(AddressableUtils.GetAddressFromAssetReference(m_actorReference), out m_actorName);
                }
                
                return m_actorName;
            }
        }
        
        public void ReleaseAssetReferences()
        {
            if(m_cacheActor != null)
            {
                Singleton<AddressableReferencesManager>.Instance.ReleaseReference(m_actorReference, this, false);
                m_cacheActor = null;
            }
        }
    }
}
