/*
 * Builds a standalone installer outside the scene-based flow. Create makes a root GameObject and
 * loads the system dependency map from an addressable JSON asset. It then resolves the registered
 * systems and hands each to a load sequencer that runs the PreLoad and SystemStart groups. Install
 * callbacks for IMainInstaller, then for this type, fire after a successful load, or at once when
 * s_disableLoad is set. Uninstall runs the SystemStop group and can destroy the created objects.
 */
using System;
using Assets.Code.Utils;
using LoadingSequencer.Src;
using Newtonsoft.Json;
using UnityEngine;


namespace Assets.Systems.Installers
{
    public class LibrarysOnlyInstaller : IMainInstaller
    {
        public const string COMMON_LIBRARIES_ASSET = "common_libraries";

        /// <summary>
        /// Create replaces this with a sequencer built from the dependency map.
        /// </summary>
        private LoadSequencer m_loadSequencer = new LoadSequencer();
        private Transform m_systemsRoot = null;
        private GameObject m_commonLibraryObject = null;

        public SystemsContainer Systems { get; private set; } = new SystemsContainer();
        /// <summary>
        /// When true, Create runs no load groups and leaves State at its default value, but still
        /// fires the install callbacks.
        /// </summary>
        public static bool s_disableLoad = false;
        public InstallerState State { get; private set; }
        public ILoadSequencer Loader => m_loadSequencer;
        public Transform SystemsRoot => m_systemsRoot;

        public static IInstaller Create()
        {
            LibrarysOnlyInstaller instance = new LibrarysOnlyInstaller();
            instance.m_systemsRoot = new GameObject("LibrarysOnlyInstaller").transform;
            DependencyMap dependencyMap = JsonConvert.DeserializeObject<DependencyMap>(AddressableUtils.LoadAsset<TextAsset>("SystemStartDependencies.json").text);
            // The sequencer must be built from the map before operations are registered on it; the
            // field's default instance is discarded here.
            instance.m_loadSequencer = new LoadSequencer(dependencyMap);
            instance.SetupSystemResolvers();
            instance.Systems.ExecuteResolvers();
            var systems = instance.Systems.GetSystems();

            for (int i = 0; i < systems.Count; i++)
            {
                instance.m_loadSequencer.RegisterOperations(systems[i]);
            }

            if (!s_disableLoad)
            {
                instance.State = InstallerState.Loading;

                instance.m_loadSequencer.RegisterFinishLoadCallback((success) =>
                {
                    if (success)
                    {
                        Debug.Log("Editor systems loaded");
                        // State becomes Loaded only after both callback sets have run, so those
                        // callbacks still observe Loading.
                        Globals.InvokeInstallCallbacks<IMainInstaller>();
                        Globals.InvokeInstallCallbacks<LibrarysOnlyInstaller>();
                        instance.State = InstallerState.Loaded;
                    }
                    else
                    {
                        instance.State = InstallerState.Failed;
                    }
                })
                .RunGroups("PreLoad", "SystemStart");
            }
            else
            {
                Globals.InvokeInstallCallbacks<IMainInstaller>();
                Globals.InvokeInstallCallbacks<LibrarysOnlyInstaller>();    
            }
            return instance;
        }

        /// <summary>
        /// Private, so instances come only from Create, which sets up the root and the sequencer.
        /// </summary>
        private LibrarysOnlyInstaller() { }

        public void Uninstall(bool destroy)
        {
            // SystemStop runs before destruction so systems can shut down while their GameObjects
            // still exist.
            m_loadSequencer.RunGroups("SystemStop");
            if (destroy)
            {
                if (m_commonLibraryObject != null)
                {
                    UnityEngine.Object.DestroyImmediate(m_commonLibraryObject);
                }

                // Destroying the root also destroys every system parented under it.
                UnityEngine.Object.DestroyImmediate(m_systemsRoot.gameObject);
            }
        }

        public void SetupSystemResolvers()
        {
        }

        // Helpers
        private void SetupMonoBehaviourSystemResolver<T>(SystemsContainer systemsContainer) where T : MonoBehaviour
        {
            var type = typeof(T);
            var resolverData = new SystemResolverData(type.Name, type, new Func<object>(() =>
            {
                // An instance already in the loaded scenes is reused; a new one is created only
                // when none exists.
                T comp = UnityEngine.Object.FindObjectOfType<T>();
                if (comp == null)
                {
                    comp = CreateMonoBehaviourSystem<T>();
                }

                return comp;
            }));
            systemsContainer.RegisterResolver(resolverData);
        }
        private T CreateMonoBehaviourSystem<T>(string name = null, bool attemptLoadPrefab = true) where T : MonoBehaviour
        {
            if (string.IsNullOrEmpty(name))
            {
                name = typeof(T).Name;
            }

            if (attemptLoadPrefab)
            {
                // The prefab path comes from the name; for example, a type named BeatMgr loads
                // AddressableResources/Systems/BeatMgr.prefab.
                GameObject prefab = AddressableUtils.LoadAsset<GameObject>($"AddressableResources/Systems/{name}.prefab");
                if (prefab != null)
                {
                    return CreateSystem<T>(prefab, name);
                }
            }

            // Without a prefab, the system gets a bare GameObject under the systems root with the
            // component added.
            var goName = new GameObject()
            {
                name = name,
                transform =
                {
                    parent = m_systemsRoot
                }
            };

            return goName.AddComponent<T>();
        }
        private T CreateSystem<T>(GameObject prefab, string name = null) where T : MonoBehaviour
        {
            GameObject go = UnityEngine.Object.Instantiate(prefab);
            // Renaming replaces the (Clone) suffix that Unity gives instantiated objects.
            go.name = string.IsNullOrEmpty(name) ? typeof(T).Name : name;
            go.transform.parent = m_systemsRoot;
            // Returns null when the prefab has no component of type T.
            return go.GetComponent<T>();
        }
    }
}
