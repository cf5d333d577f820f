/*
 * Finds, loads or builds a MonoBehaviour installer and drives its systems through a load
 * sequencer. CreateInstallerInstance locates or creates the installer and calls Install. Install
 * builds the systems from resolvers, registers their operations and runs the "PreLoad" and
 * "SystemStart" groups. Update then polls the sequencer each frame, starting unblocked operations
 * and firing completion once. Non-main installers cross-link their sequencer with the main
 * installer's so their operations can interleave. Uninstall runs "SystemStop", and it can also
 * destroy the system instances.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using LoadingSequencer.Src;
using Newtonsoft.Json;
using RedExternal;
using Assets.Code.Loading.Installers;
using Assets.Code.Utils.Interfaces;
using Assets.Code.Utils;

public abstract class MonoBehaviourInstaller : MonoBehaviour, IInstaller
{
    /// <summary>
    /// JSON text that Install deserializes into m_dependencies; when left unassigned,
    /// m_dependencies keeps whatever value it already had, null on a fresh instance.
    /// </summary>
    [SerializeField]
    protected TextAsset m_dependencyMap;
    protected DependencyMap m_dependencies;

    /// <summary>
    /// Each installer owns its own sequencer; Install links it both ways to the main installer's
    /// sequencer unless this is the main installer.
    /// </summary>
    protected LoadSequencer m_loadSequencer = new LoadSequencer();
    protected SystemsContainer m_systems = new SystemsContainer();

    public SystemsContainer Systems => m_systems;
    public InstallerState State { get; private set; } = InstallerState.None;

    /// <summary>
    /// Float division of finished over total operations, so 3 of 12 gives 0.25; with a total of
    /// zero the result is NaN rather than an exception.
    /// </summary>
    public float InstallPercentage => (float)m_loadSequencer.CompletedCount / (float)m_loadSequencer.TotalCount;
    public ILoadSequencer Loader => m_loadSequencer;

    /// <summary>
    /// Set once when the sequencer first reports Finished and never cleared in this class, so
    /// TriggerCompletion fires at most once per component.
    /// </summary>
    private bool m_loadSequencerCompleted = false;

    public abstract void SetupSystemResolvers();

    /// <summary>
    /// Search order is active objects of type T, then the root objects of every loaded scene, then
    /// an addressable prefab, and last a bare GameObject. The instance found is installed only if
    /// it has not started yet, and it is kept across scene loads during play.
    /// </summary>
    public static IInstaller CreateInstallerInstance<T>() where T : MonoBehaviourInstaller
    {
        T instance = FindObjectOfType<T>();

        if (instance == null)
        {
            int sceneCount = SceneManager.sceneCount;
            // The loop stops at the first scene whose roots yield a T, even if later scenes also
            // have one.
            for (int i = 0; i < sceneCount && instance == null; i++)
            {
                Scene scene = SceneManager.GetSceneAt(i);
                if (scene.isLoaded)
                {
                    var rootObjects = scene.GetRootGameObjects();
                    // Only root objects are checked; a T on a child object is not found here.
                    foreach (GameObject g in rootObjects)
                    {
                        instance = g.GetComponent<T>();
                        if (instance != null)
                            break;
                    }
                }
            }

            if (instance == null)
            {
                // The prefab path is built from the type's cached name under
                // "AddressableResources/".
                GameObject loadedPrefab = AddressableUtils.LoadAsset<GameObject>("AddressableResources/" + typeof(T).Cache().Name + ".prefab");
                if (loadedPrefab != null)
                {
                    instance = Instantiate(loadedPrefab).GetComponent<T>();
                }

                if (instance == null)
                {
                    Debug.LogError("Unable to find or create " + typeof(T).Cache().Name + " from a preset, we are continuing without proper prefab references for systems");
                    // This fallback has no prefab-assigned fields, so serialized references such
                    // as m_dependencyMap stay unset.
                    instance = new GameObject(typeof(T).Cache().Name).AddComponent<T>();
                }
            }
        }

        if (instance != null)
        {
            // Any state other than None means Install already ran, so the instance is not
            // installed a second time.
            if (instance.State == InstallerState.None)
            {
                instance.Install();
            }

            // DontDestroyOnLoad is only applied while the instance is in play mode.
            if (Application.IsPlaying(instance))
            {
                DontDestroyOnLoad(instance.gameObject);
            }
        }

        return instance;
    }

    /// <summary>
    /// Ensures the main GameInstaller exists, then defers Install until the main installer reports
    /// that it has finished.
    /// </summary>
    protected virtual void Awake()
    {
        Globals.CreateMainInstaller<GameInstaller>();
        RedDebug.Log("LoadSequencer", "[" + GetType().Cache().Name + $"] waiting for main installer to finish.", gameObject);
        Globals.RegisterPostInstallerCallback<IMainInstaller>(Install);
    }

    /// <summary>
    /// Per-frame pump: in the Staged state it starts operations whose dependencies are met, and
    /// once the sequencer is Finished it triggers completion a single time.
    /// </summary>
    protected virtual void Update()
    {
        if (null != m_loadSequencer)
        {
            if (m_loadSequencer.State == LoadSequencer.LoaderState.Finished && !m_loadSequencerCompleted)
            {
                m_loadSequencerCompleted = true;
                m_loadSequencer.TriggerCompletion();
            }
            else if (m_loadSequencer.State == LoadSequencer.LoaderState.Staged)
            {
                m_loadSequencer.StartAnyUnblockedOperations();
            }
        }
    }

    /// <summary>
    /// May be called more than once; calls after the first still register as pending and re-run
    /// SetupSystemResolvers, but they return before any systems are added again.
    /// </summary>
    [ContextMenu("Install")]
    public virtual void Install()
    {
        Globals.CreateMainInstaller<GameInstaller>();
        Globals.RegisterPendingInstaller((IInstaller)this);

        SetupSystemResolvers();

        if (this.State != InstallerState.None)
            return; // return before adding all the systems because we've already proceeded past loading in a previous Load call

        RedDebug.Log(LoadingSequencer.Src.LoadSequencer.LOAD_SEQUENCER_TAG, $"{GetType().Cache().Name} installing ...", gameObject);

        // Setting Loading before any operation runs makes re-entrant calls take the early return
        // above.
        State = InstallerState.Loading;

        if (m_dependencyMap != null)
        {
            m_dependencies = JsonConvert.DeserializeObject<DependencyMap>(m_dependencyMap.text);
        }

        // m_dependencies may be null here when no map asset is assigned.
        m_loadSequencer.SetDependencyMap(m_dependencies);

        if (Globals.MainInstaller != (IInstaller)this)
        {
            Globals.MainInstaller.Loader.AddOtherLoadSequencer(m_loadSequencer);
            m_loadSequencer.AddOtherLoadSequencer(Globals.MainInstaller.Loader);
        }

        // Instances must exist before the resolvers execute, because the resolvers fill Systems,
        // which the loop below reads.
        CreateSystemInstances();
        m_systems.ExecuteResolvers();

        // Outside play mode Update does not run to start staged operations, so auto-start is
        // forced on; in play mode an existing true setting is kept.
        m_loadSequencer.AutoStartNextOperations = m_loadSequencer.AutoStartNextOperations || !Application.isPlaying;

        var systems = Systems.GetSystems();

        // register system operations in order
        for (var i = 0; i < systems.Count; ++i)
            m_loadSequencer.RegisterOperations(systems[i]);

        RedDebug.Log(LoadSequencer.LOAD_SEQUENCER_TAG, $"{GetType().Cache().Name} running [PreLoad]", gameObject);
        RedDebug.Log(LoadSequencer.LOAD_SEQUENCER_TAG, $"{GetType().Cache().Name} running [SystemStart]", gameObject);

        // The callbacks are registered before RunGroups so that even a load finishing at once
        // still reaches OnLoadFinished.
        m_loadSequencer.RegisterOperationStarted(OnOperationStarted).
            RegisterOperationFinished(OnOperationFinished).
            RegisterFinishLoadCallback(OnLoadFinished).
            RunGroups("PreLoad", "SystemStart");
    }

    /// <summary>
    /// Only a successful load moves the state to Loaded and notifies the callbacks waiting on this
    /// installer; a failure leaves the state at Failed.
    /// </summary>
    protected virtual void OnLoadFinished(bool success)
    {
        if (success)
        {
            State = InstallerState.Loaded;

            RedDebug.Log(LoadingSequencer.Src.LoadSequencer.LOAD_SEQUENCER_TAG, $"{GetType().Cache().Name} installer complete.", gameObject);
            // invoke other callbacks
            Globals.InvokeInstallCallbacks(this);
        }
        else
        {
            State = InstallerState.Failed;
        }
    }

    /// <summary>
    /// Empty hook that Uninstall passes as the finish callback for the "SystemStop" run.
    /// </summary>
    protected virtual void OnUninstallFinished(bool success)
    {
    }
    void OnOperationStarted(string operationName)
    {
    }

    void OnOperationFinished(string operationName)
    {
    }

    protected virtual void OnApplicationQuit()
    {
        Globals.Workflow.OnApplicationQuit(this);
    }

    /// <summary>
    /// Skips teardown when the state is None. Otherwise it runs "SystemStop", and it returns to
    /// None unless the install failed. The destroy flag independently unregisters the installer and
    /// destroys system instances.
    /// </summary>
    [ContextMenu("Uninstall")]
    public void Uninstall(bool destroy)
    {
        if (State != InstallerState.None)
        {
            string name = null;
            // The this != null test uses Unity's null check on destroyed objects, so a destroyed
            // installer logs the error branch instead of its name.
            if (this != null && GetType() != null)
                name = GetType().Cache().Name;

            if (name != null)
                RedDebug.Log(TextBasedEditorPrefsBaseType.LOAD_SEQUENCER_TAG, $"Uninstall {name}.", gameObject);
            else
                Debug.LogError("MonoBehaviourInstaller: Previous uninstall failed");

            if (m_loadSequencer != null)
            {
                if (name != null)
                    RedDebug.Log(LoadSequencer.LOAD_SEQUENCER_TAG, $"{name} running [SystemStop]", gameObject);

                // When deployed, each system that never completed "SystemStart" loses its
                // operations and is torn down if it supports singleton teardown, before the
                // sequencer is reset.
                if (m_loadSequencer.State == LoadSequencer.LoaderState.Deployed)
                {
                    foreach (var system in m_systems.GetSystems())
                    {
                        if (!m_loadSequencer.HasOperationGroupCompletedForTarget(system, "SystemStart"))
                        {
                            m_loadSequencer.UnregisterOperations(system);

                            if (system is ISingletonTeardown teardownSystem)
                            {
                                teardownSystem.TeardownSingleton();
                            }
                        }
                    }

                    m_loadSequencer.Reset();
                }
                else if (m_loadSequencer.State == LoadSequencer.LoaderState.Staged)
                {
                    m_loadSequencer.Reset();
                }

                // Auto-start lets "SystemStop" progress without relying on Update.
                m_loadSequencer.AutoStartNextOperations = true;

                m_loadSequencer.RegisterFinishLoadCallback(OnUninstallFinished).
                Run("SystemStop");
            }

            // Failed is kept so that a failed install stays visible after uninstalling.
            if (State != InstallerState.Failed)
                State = InstallerState.None;
        }

        if (destroy)
        {
            Globals.UnregisterInstaller(this);

            m_systems.DestroySystemInstances();
        }
    }

    /// <summary>
    /// Registers a resolver keyed by the type's cached name whose factory defers to
    /// FetchOrCreateMonoBehaviour.
    /// </summary>
    protected void SetupMonoBehaviourSystemResolver<MonoBehaviourT>() where MonoBehaviourT : MonoBehaviour
    {
        var type = typeof(MonoBehaviourT);

        m_systems.RegisterResolver(new SystemResolverData(
            type.Cache().Name,
            type,
            () => { return FetchOrCreateMonoBehaviour<MonoBehaviourT>(); }
            )
        );
    }

    /// <summary>
    /// Lookup order is the InstallerRegister entry, then this installer's children (inactive
    /// included), then any object in the scene (inactive included), and only then a newly created
    /// system.
    /// </summary>
    private object FetchOrCreateMonoBehaviour<MonoBehaviourT>() where MonoBehaviourT : MonoBehaviour
    {
        var type = typeof(MonoBehaviourT);

        if (InstallerRegister.GetReference(type, out var behaviour))
        {
            // Catches destroyed Unity objects still held in the register; the stale entry is
            // removed and the search falls through to the scene lookups.
            if (behaviour == null || (behaviour is UnityEngine.Object uObject && uObject == null))
            {
                Debug.LogError($"{type} null, not properly deregistered from InstallerRegister");
                InstallerRegister.RemoveReference(type);
            }
            else
            {
                RedDebug.Log("Installer", "RegisteredSystems: " + type.Name, null);
                return behaviour;
            }
        }


        var system = GetComponentInChildren<MonoBehaviourT>(true);
        if (system == null)
        {
            system = GameObject.FindObjectOfType<MonoBehaviourT>(true);
            if (system == null)
            {
                system = CreateMonoBehaviourSystem<MonoBehaviourT>();
            }
            else
            {
                RedDebug.Log("Installer", "FindObjectOfType: " + type.Name, null);
            }
        }
        else
        {
            RedDebug.Log("Installer", "GetComponentInChildren: " + type.Name, null);
        }

        return system;
    }

    /// <summary>
    /// For example, with name "Audio" and no prefab, it tries
    /// "AddressableResources/Systems/Audio.prefab" and falls back to an empty child object named
    /// "Audio". An explicit prefab always takes priority.
    /// </summary>
    protected MonoBehaviourT CreateMonoBehaviourSystem<MonoBehaviourT>(string name = null, GameObject prefab = null, bool attemptLoadPrefab = true) where MonoBehaviourT : MonoBehaviour
    {
        RedDebug.Log("Installer", "CreateMonoBehaviourSystem: " + typeof(MonoBehaviourT).Name, null);
        if (string.IsNullOrEmpty(name))
            name = typeof(MonoBehaviourT).Cache().Name;

        if (prefab != null)
        {
            var newInstance = Instantiate(prefab);
            return SetupSystemInstance<MonoBehaviourT>(newInstance, name);
        }
        else if (attemptLoadPrefab && AddressableUtils.TryInstantiateAsset($"AddressableResources/Systems/{name}.prefab", out GameObject loadedPrefab))
        {
            // TryInstantiateAsset already returns an instance, so no further Instantiate is
            // needed.
            return SetupSystemInstance<MonoBehaviourT>(loadedPrefab, name);
        }
        else
        {
            //if we didn't find the system this frame, we may just not have been ready to find it, so let's just add a game object to hold it
            var newInstance = new GameObject() { name = name };
            // Parenting under the installer keeps the system with this object, including across
            // scene loads once the installer is marked DontDestroyOnLoad.
            newInstance.transform.SetParent(this.transform);

            var typeComp = newInstance.AddComponent<MonoBehaviourT>();
            // If AddComponent returns null, any existing component of that type on the new object
            // is used instead.
            if (typeComp == null)
                typeComp = newInstance.GetComponent<MonoBehaviourT>();

            return typeComp;
        }
    }

    /// <summary>
    /// Names and parents the instance under the installer; the result is null if the object has no
    /// component of that type.
    /// </summary>
    protected MonoBehaviourT SetupSystemInstance<MonoBehaviourT>(GameObject systemInstance, string name = null) where MonoBehaviourT : MonoBehaviour
    {
        systemInstance.name = string.IsNullOrEmpty(name) ? typeof(MonoBehaviourT).Name : name;

        systemInstance.transform.SetParent(this.transform);

        return systemInstance.GetComponent<MonoBehaviourT>();
    }

    /// <summary>
    /// Hook called in Install just before the resolvers execute; the base version does nothing.
    /// </summary>
    public virtual void CreateSystemInstances()
    {
    }
}
