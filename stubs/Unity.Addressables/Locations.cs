// Stand-in for Unity.Addressables: resource locations, scene instances and the locator the catalog answers as.
using System;
using System.Collections.Generic;
using UnityEngine.ResourceManagement.ResourceLocations;
using UnityEngine.SceneManagement;

namespace UnityEngine.ResourceManagement.ResourceLocations
{
    public interface IResourceLocation
    {
        string InternalId { get; }
        object Data { get; }
        string PrimaryKey { get; }
    }

    public class ResourceLocationBase : IResourceLocation
    {
        public string InternalId { get; }
        public string ProviderId { get; }
        public IList<IResourceLocation> Dependencies { get; } = new List<IResourceLocation>();
        public object Data { get; set; }
        public string PrimaryKey { get; set; }
        public Type ResourceType { get; }

        /// <summary>
        /// A null or empty id or providerId is accepted here. The Addressables constructor throws
        /// ArgumentNullException for them.
        /// </summary>
        public ResourceLocationBase(string name, string id, string providerId, Type t, params IResourceLocation[] dependencies)
        {
            PrimaryKey = name;
            InternalId = id;
            ProviderId = providerId;
            ResourceType = t ?? typeof(object);
            if (dependencies != null) foreach (var d in dependencies) Dependencies.Add(d);
        }

        public override string ToString() => InternalId;
    }
}

namespace UnityEngine.ResourceManagement.ResourceProviders
{
    public struct SceneInstance
    {
        internal string m_Name;
        internal Scene m_Scene;
        internal AsyncOperation m_Operation;

        public Scene Scene
        {
            get
            {
                // When the stored scene is not valid, this looks it up by name. Addressables'
                // SceneInstance just returns the scene it stored.
                if (!m_Scene.IsValid() && m_Name != null) m_Scene = SceneManager.GetSceneByName(m_Name);
                return m_Scene;
            }
        }

        public AsyncOperation ActivateAsync()
        {
            if (m_Operation != null) m_Operation.allowSceneActivation = true;
            return m_Operation;
        }

        public override int GetHashCode() => Scene.GetHashCode();
        public override bool Equals(object obj) => obj is SceneInstance s && s.Scene == Scene;
    }
}

namespace UnityEngine.AddressableAssets.ResourceLocators
{
    public interface IResourceLocator
    {
        IEnumerable<object> Keys { get; }
        bool Locate(object key, Type type, out IList<IResourceLocation> locations);
    }
}
