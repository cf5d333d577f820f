// Stand-in for Unity.Addressables: serialized references to catalog entries (by GUID or address) and labels.
using System;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;

namespace UnityEngine.AddressableAssets
{
    [Serializable]
    public class AssetReference
    {
        [SerializeField] private string m_AssetGUID = "";
        [SerializeField] private string m_SubObjectName;
        [NonSerialized] private AsyncOperationHandle m_Operation;

        public AssetReference() { }
        public AssetReference(string guid) { m_AssetGUID = guid; }

        public virtual string AssetGUID => m_AssetGUID;
        public virtual object RuntimeKey => string.IsNullOrEmpty(m_SubObjectName) ? m_AssetGUID ?? "" : $"{m_AssetGUID}[{m_SubObjectName}]";
        public AsyncOperationHandle OperationHandle { get => m_Operation; internal set => m_Operation = value; }
        public virtual Object Asset => m_Operation.IsValid() ? m_Operation.Result as Object : null;
        public bool IsDone => m_Operation.IsDone;
        public bool IsValid() => m_Operation.IsValid();

        public virtual bool RuntimeKeyIsValid()
        {
            string key = RuntimeKey?.ToString();
            if (string.IsNullOrEmpty(key)) return false;
            int bracket = key.IndexOf('[');
            // Besides a GUID, this stub also accepts any key its catalog knows, unlike Unity's
            // AssetReference, which accepts only a GUID that parses, taken before any '['.
            return Guid.TryParse(bracket > 0 ? key.Substring(0, bracket) : key, out _) || StandInCatalog.Knows(key);
        }

        public virtual AsyncOperationHandle<TObject> LoadAssetAsync<TObject>()
        {
            if (m_Operation.IsValid())
            {
                Debug.LogError($"The AssetReference {RuntimeKey} is already loaded; its handle is OperationHandle.");
                return m_Operation.Convert<TObject>();
            }
            AsyncOperationHandle<TObject> h = Addressables.LoadAssetAsync<TObject>(RuntimeKey);
            m_Operation = h;
            return h;
        }

        public virtual AsyncOperationHandle<SceneInstance> LoadSceneAsync(LoadSceneMode loadMode = LoadSceneMode.Single, bool activateOnLoad = true, int priority = 100)
        {
            AsyncOperationHandle<SceneInstance> h = Addressables.LoadSceneAsync(RuntimeKey, loadMode, activateOnLoad, priority);
            m_Operation = h;
            return h;
        }

        public virtual AsyncOperationHandle<GameObject> InstantiateAsync(Transform parent = null, bool instantiateInWorldSpace = false)
            => Addressables.InstantiateAsync(RuntimeKey, parent, instantiateInWorldSpace);

        public virtual void ReleaseAsset()
        {
            if (!m_Operation.IsValid()) { Debug.LogWarning($"Cannot release {RuntimeKey}: it was not loaded."); return; }
            Addressables.Release(m_Operation);
            m_Operation = default;
        }

        public virtual void ReleaseInstance(GameObject obj) => Addressables.ReleaseInstance(obj);

        public virtual bool ValidateAsset(Object obj) => true;
        public virtual bool ValidateAsset(string path) => true;

        public override string ToString() => string.IsNullOrEmpty(m_SubObjectName) ? $"[{m_AssetGUID}]" : $"[{m_AssetGUID}]{m_SubObjectName}";
    }

    [Serializable]
    public class AssetReferenceT<TObject> : AssetReference where TObject : Object
    {
        public AssetReferenceT(string guid) : base(guid) { }

        public virtual AsyncOperationHandle<TObject> LoadAssetAsync() => LoadAssetAsync<TObject>();
        public override bool ValidateAsset(Object obj) => obj != null && obj is TObject;
    }

    [Serializable] public class AssetReferenceGameObject : AssetReferenceT<GameObject> { public AssetReferenceGameObject(string guid) : base(guid) { } }
    [Serializable] public class AssetReferenceSprite : AssetReferenceT<Sprite> { public AssetReferenceSprite(string guid) : base(guid) { } }
    [Serializable] public class AssetReferenceTexture2D : AssetReferenceT<Texture2D> { public AssetReferenceTexture2D(string guid) : base(guid) { } }

    [Serializable]
    public class AssetLabelReference
    {
        [SerializeField] private string m_LabelString;
        public string labelString { get => m_LabelString; set => m_LabelString = value; }
        public override string ToString() => m_LabelString;
        public override int GetHashCode() => m_LabelString?.GetHashCode() ?? 0;
        public override bool Equals(object obj) => obj is AssetLabelReference l && l.m_LabelString == m_LabelString;
    }
}
