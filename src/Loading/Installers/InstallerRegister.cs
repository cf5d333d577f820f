/*
 * Process-wide registry mapping each system's runtime type to the one instance registered for it,
 * created lazily on first use.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Loading.Installers
{
    //Store a reference to installed systems and allow lookup of references by type
    //Just like a dependency injection framework, but these systems need to manage life time themselfs
    public class InstallerRegister
    {
        /// <summary>
        /// Keyed by the concrete runtime type from GetType, so a lookup by a base class or
        /// interface type finds nothing.
        /// </summary>
        private readonly Dictionary<Type, object> _registeredSystems;

        private static InstallerRegister _instance;

        private static InstallerRegister Instance
        {
            get { return _instance ?? (_instance = new InstallerRegister()); }
        }

        private InstallerRegister()
        {
            _registeredSystems = new Dictionary<Type, object>();
        }

        public static void AddReference(object system)
        {
            Type systemType = system.GetType();
            // A second system of the same type is not stored; the first registration stays and a
            // warning is logged.
            if(!Instance._registeredSystems.ContainsKey(systemType))
            {
                Instance._registeredSystems.Add(systemType, system);
            }
            else
            {
                Debug.LogWarning(string.Format("System duplicate: {0}", systemType));
            }
        }

        public static void RemoveReference(object system)
        {
            RemoveReference(system.GetType());
        }

        public static void RemoveReference(Type systemType)
        {
            if (Instance._registeredSystems.Remove(systemType) == false)
            {
                Debug.LogWarning(string.Format("System not found during removal: {0}", systemType));
            }
        }

        /// <summary>
        /// On a miss the out value is set to null and false is returned.
        /// </summary>
        public static bool GetReference(Type systemType, out object result)
        {
            if (Instance._registeredSystems.TryGetValue(systemType, out result))
                return true;

            result = null;
            return false;
        }

        /// <summary>
        /// Clears all entries and drops the instance, so the next call starts from a fresh, empty
        /// register.
        /// </summary>
        public static void Reset()
        {
            Debug.Log("InstallerRegister reset");
            Instance._registeredSystems.Clear();
            _instance = null;
        }
    }
}
