using Assets.Code.Loading;
using Assets.Code.Loading.Installers;
using Assets.Code.Utils;
using RedExternal;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Describes how to create a system lazily. m_installName is its key in SystemsContainer.
/// </summary>
public struct SystemResolverData
{
    public string m_installName;
    public Type m_type;
    public Func<object> m_resolveMethod;

    public SystemResolverData(string installAsName, Type type, Func<object> resolveMethod)
    {
        m_installName = installAsName;
        m_type = type;
        m_resolveMethod = resolveMethod;
    }

    public SystemResolverData(Type type, Func<object> resolveMethod)
    {
        // Defaults the key to the short type name, so types with the same name in different
        // namespaces collide.
        m_installName = type.Name;
        m_type = type;
        m_resolveMethod = resolveMethod;
    }
}

/// <summary>
/// A registry of system instances keyed by ordinal, case-sensitive names, with optional resolvers
/// that create missing systems.
/// </summary>
public class SystemsContainer
{
    private const bool CREATE_IF_MISSING = true;

    // VARIABLES: Private.
    private Dictionary<string, object> m_registeredSystems = new Dictionary<string, object>(32, StringComparer.Ordinal);
    private Dictionary<string, SystemResolverData> m_resolverMethods = new Dictionary<string, SystemResolverData>(StringComparer.Ordinal);
    
    public void ClearResolvers() => m_resolverMethods.Clear();

    public void RegisterSingleton<SingletonT>() where SingletonT : Singleton<SingletonT>, new()
    {
        Type type = typeof(SingletonT);
        // The singleton is created eagerly at registration. The resolver only hands back its
        // Instance.
        Singleton<SingletonT>.Create();
        RegisterResolver(new SystemResolverData(type.Name, type, () => { return Singleton<SingletonT>.Instance; }));
    }
    /// <summary>
    /// A later resolver with the same name replaces the earlier one.
    /// </summary>
    public void RegisterResolver(SystemResolverData data) => m_resolverMethods[data.m_installName] = data; 

    #region Manual Creation, Modification & Destruction of System Messengers.
    /// <summary>
    /// Create a instance of the given system. Will refer to the name of SystemT to index the registered system. 
    /// </summary>
    public void Register<SystemT>(object system) => Register(typeof(SystemT).Cache().Name, system);
    /// <summary>
    /// Create a instance of the given system. Will refer to the actual type's name to index the registered system. 
    /// </summary>
    public void Register(object system)
    {
        if (system != null)
        {
            Register(system.GetType().Cache().Name, system);
        }
    }
    /// <summary>
    /// Create a instance of the given system. Will refer to the provided string as the index to the registered system. 
    /// </summary>
    public void Register(string name, object system) => m_registeredSystems[name] = system;
    #endregion

    #region Getters.
    /// <summary>
    /// Get the a instance of the the given system. This is done by referring to it's name (SystemT) from the registered systems. Will create a new instance if missing. 
    /// </summary>
    public SystemT Get<SystemT>(bool createIfMissing = CREATE_IF_MISSING) => Get<SystemT>(typeof(SystemT).Cache().Name, createIfMissing);
    /// <summary>
    /// Get the a instance of the the given system. This is done by referring to it's actual type name from the registered systems. Will create a new instance if missing. 
    /// </summary>
    public SystemT Get<SystemT>(Type type, bool createIfMissing = CREATE_IF_MISSING) => Get<SystemT>(type.Cache().Name, createIfMissing);
    /// <summary>
    /// Get the a instance of the the given system. This is done by referring to the provided string from the registererd systems. Will create a new instance if missing. 
    /// </summary>
    public SystemT Get<SystemT>(string name, bool createIfMissing = CREATE_IF_MISSING)
    {
        SystemT outSystem = default(SystemT);

        // A stored null counts as missing, so the resolver can replace it.
        if (m_registeredSystems.TryGetValue(name, out object system) && system != null)
        {
            outSystem = (SystemT)system;
        }
        else if (createIfMissing)
        {
            if (m_resolverMethods.TryGetValue(name, out SystemResolverData resolve))
            {
                // The cast throws if the resolver returns an incompatible type. The result is
                // cached under the requested name.
                outSystem = (SystemT)resolve.m_resolveMethod();
                Register(name, outSystem);
            }
        }

        return outSystem;
    }
    /// <summary>
    /// createIfMissing has no effect here. This overload never runs resolvers and can return a
    /// stored null.
    /// </summary>
    public object Get(string name, bool createIfMissing = CREATE_IF_MISSING)
    {
        if (m_registeredSystems.TryGetValue(name, out object system))
        {
            return system;
        }
        return null;
    }
    #endregion
    #region Uility
    public bool Exists(string name) => m_registeredSystems.TryGetValue(name, out object system) && system != null;
    public bool Exists(Type type) => Exists(type.Cache().Name);
    public bool Exists<SystemT>() => Exists(typeof(SystemT).Cache().Name);
    public List<object> GetSystems() => new List<object>(m_registeredSystems.Values);
    public IEnumerable<object> GetSystemEnumerable() => m_registeredSystems.Values;
    
    /// <summary>
    /// Destroy all System instances.
    /// </summary>
    public void DestroySystemInstances()
    {
        foreach(KeyValuePair<string, object> pairs in m_registeredSystems)
        {
            object obj = pairs.Value;
            if (obj != null)
            {
                (obj as IDisposable)?.Dispose();
                // The second test is Unity's overloaded null check, which skips components whose
                // objects are already destroyed.
                if (obj is MonoBehaviour mb && mb != null)
                {
                    GameObjectUtils.UnityObjectDestroy(mb.gameObject);
                }
            }
        }

        // Clear all instance data.
        m_registeredSystems.Clear();
    }
    /// <summary>
    /// Execute all resolver methods.
    /// </summary>
    public void ExecuteResolvers()
    {
        foreach (KeyValuePair<string, SystemResolverData> pairs in m_resolverMethods)
        {
            SystemResolverData data = pairs.Value;
            // The entry is rebuilt when it is missing or null, when it is a destroyed Unity object
            // (whose ToString gives "null"), or when it is not an instance of the resolver type.
            if (!m_registeredSystems.TryGetValue(data.m_installName, out object instance) || instance == null || instance.ToString().Equals("null", StringComparison.OrdinalIgnoreCase) || data.m_type == null || !data.m_type.IsInstanceOfType(instance))
            {
                // Registers under m_installName. A null result is ignored.
                object resolved = data.m_resolveMethod?.Invoke();
                if (resolved != null)
                {
                    Register(data.m_installName, resolved);
                }
            }
        }
    }
    #endregion
}
