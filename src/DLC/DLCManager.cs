/*
 * Loads every DLCConfig asset and tracks two things per config: whether it is owned, and whether
 * its content catalog has been loaded. Init must run first because it creates the collections that
 * every other method reads. It marks each config unowned, and something outside this class then
 * calls SetDLCOwned. The query methods all walk the ownership dictionary or the config list to
 * produce labels, names, owned or unowned configs, or a config for an actor. Separately,
 * ISDLCInstalled checks for an installed DLC folder on disk.
 */
using Assets.Code.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Assets.Code.DLC
{	
	public class DLCManager : MonoBehaviour
	{
        #region private and protected members

        /// <summary>
        /// Keeps the load order of Resources.LoadAll, which by-name and by-actor lookups search in
        /// sequence.
        /// </summary>
        private List<DLCConfig> m_dlcConfigs;
        /// <summary>
        /// Set by each Init call, so the most recent component to run Init is the one Instance
        /// returns.
        /// </summary>
        protected static DLCManager s_Instance;

        private readonly string CONTENT_CATALOG_PREFIX = "catalog_";

        /// <summary>
        /// Has a key for every loaded config once Init has run, each starting at false.
        /// </summary>
        private Dictionary<DLCConfig, bool> m_dlcOwnership;
        /// <summary>
        /// An owned config with no entry here counts as loaded in IsAllOwnedDLCContentLoaded; only
        /// an explicit false counts as not loaded.
        /// </summary>
        private Dictionary<DLCConfig, bool> m_dlcCatalogLoaded;

		#endregion

		#region publics and properties

		public IReadOnlyList<DLCConfig> DLCConfigs => m_dlcConfigs;
        public static DLCManager Instance { get { return s_Instance; } }

        /// <summary>
        /// Calling this again discards all ownership and load state, because it builds new
        /// collections and marks every config unowned again.
        /// </summary>
        public void Init()
        {
			s_Instance = this;
            m_dlcConfigs = new List<DLCConfig>();
            m_dlcOwnership = new Dictionary<DLCConfig, bool>();
            m_dlcCatalogLoaded = new Dictionary<DLCConfig, bool>();

            // Loads every DLCConfig under a "DLC" folder inside any Resources folder.
            DLCConfig[] allConfigs = Resources.LoadAll<DLCConfig>("DLC");
            m_dlcConfigs.AddRange(allConfigs);
            foreach (var config in allConfigs)
            {
                config.DLCName = config.name;
                // Gives each config an explicit false entry, so GetUnownedDLCConfigs returns all
                // of them until ownership is set.
                SetDLCOwned(config, false);
                Debug.Log($"DLC Manager: Loaded config with version {config.BuildVersion}");
            }
            
		}
		
		/// <summary>
		/// Returns "BaseGame" first, followed by every label of each owned config. Duplicate labels
		/// across configs are kept, and the order after "BaseGame" follows dictionary enumeration.
		/// </summary>
		public List<string> GetAllOwnedDLCLabels()
		{
            var labels = new List<string>();

			// Added even when nothing is owned, so the list is never empty.
			labels.Add("BaseGame");


			foreach (KeyValuePair<DLCConfig, bool> entry in m_dlcOwnership)
            {
                if (entry.Value)
                    labels.AddRange(entry.Key.AddressableLabelsToLoad);
            }
            return labels;

        }

        /// <summary>
        /// Returns asset names, which match DLCName as set in Init.
        /// </summary>
        public List<string> GetAllOwnedDLCNames()
        {
            var labels = new List<string>();

            foreach (KeyValuePair<DLCConfig, bool> entry in m_dlcOwnership)
            {
                if (entry.Value)
                    labels.Add(entry.Key.name);
            }
            return labels;
        }

        public List<DLCConfig> GetUnownedDLCConfigs()
        {
            var unownedConfigs = new List<DLCConfig>();

            foreach (KeyValuePair<DLCConfig, bool> entry in m_dlcOwnership)
            {
                if (!entry.Value)
                {
                    unownedConfigs.Add(entry.Key);
                }
            }

            return unownedConfigs;
        }

        public List<DLCConfig> GetOwnedDLCConfigs()
        {
            var ownedConfigs = new List<DLCConfig>();

            foreach (KeyValuePair<DLCConfig, bool> entry in m_dlcOwnership)
            {
                if (entry.Value)
                {
                    ownedConfigs.Add(entry.Key);
                }
            }

            return ownedConfigs;
        }

        /// <summary>
        /// Stops at the first config whose DLCName matches. An unknown name, or a config with no
        /// ownership entry, gives false.
        /// </summary>
        public bool DoesOwnDLCByName(string dlcName)
        {
            bool dlcOwned = false;
            foreach (DLCConfig config in m_dlcConfigs)
            {
                if(config.DLCName == dlcName)
                {
                    // TryGetValue sets dlcOwned to false when the key is absent.
                    m_dlcOwnership.TryGetValue(config, out dlcOwned);
                    break;
                }
            }

            return dlcOwned;
        }

        /// <summary>
        /// Adds the entry or overwrites it, so it can be called in any order and repeatedly without
        /// throwing on duplicates.
        /// </summary>
        public void SetDLCOwned(DLCConfig config, bool owned)
        {
            if (!m_dlcOwnership.ContainsKey(config))
            {
                m_dlcOwnership.Add(config, owned);
            }
            else
            {
                m_dlcOwnership[config] = owned;
            }
        }

        /// <summary>
        /// True unless some owned config has a load entry explicitly set to false. With nothing
        /// owned, it returns true.
        /// </summary>
        public bool IsAllOwnedDLCContentLoaded()
        {
            bool fullyLoaded = true;
            foreach (KeyValuePair<DLCConfig, bool> entry in m_dlcOwnership)
            {
                // The TryGetValue check means an owned config without a load entry does not make
                // this return false.
                if (entry.Value && m_dlcCatalogLoaded.TryGetValue(entry.Key, out bool loaded) && !loaded)
                {
                    fullyLoaded = false;
                    break;
                }
            }

            return fullyLoaded;
        }

        /// <summary>
        /// Returns the first config, in load order, whose ActorIDs contain actorName. Otherwise
        /// config is null and the result is false.
        /// </summary>
        public bool TryGetDLCConfigForActor(string actorName, out DLCConfig config)
        {
            config = null;
            bool foundConfig = false;
            foreach (DLCConfig c in m_dlcConfigs)
            {
                if (ListUtils.Contains(c.ActorIDs, actorName))
                {
                    foundConfig = true;
                    config = c;
                    break;
                }
            }
            return foundConfig;
        }

        public bool IsDLCInstalled(DLCConfig config)
        {
            return ISDLCInstalled(config.DLCName);
        }

        /// <summary>
        /// Checks the disk rather than ownership: the DLC counts as installed when a folder named
        /// dlcName exists under the Addressables runtime path.
        /// </summary>
        public bool ISDLCInstalled(string dlcName)
        {
            var isInstalled = false;
            // For example, a config named "DLC1" is looked up at RuntimePath/DLC1.
            var dlcPath = System.IO.Path.Combine(Addressables.RuntimePath, dlcName);
            if (Directory.Exists(dlcPath))
            {
                isInstalled = true;
                Debug.Log($"DLC: {dlcName} is installed!");
            }
            else
            {
                Debug.Log($"DLC: {dlcName} is NOT installed!");
            }

            return isInstalled;

		}

        /// <summary>
        /// Compares each profile entry with owned names, not installed folders. For example,
        /// profile ["A","B"] with only "A" owned gives missingDLCs ["B"] and returns true. An empty
        /// profile returns false with an empty list, and a repeated missing name is listed once per
        /// occurrence.
        /// </summary>
        public bool IsMissingInstalledDLCForProfile(List<string> profileDLCs, out List<string> missingDLCs)
        {
            bool isMissing = false;
            missingDLCs = new List<string>();
            var installedDLC = GetAllOwnedDLCNames();
            foreach (var dlc in profileDLCs)
            {
                bool found = false;
                foreach (var installed in installedDLC)
                {
                    if (dlc == installed)
                    {
                        found = true;
                    }
                }
                if (!found)
                {
                    missingDLCs.Add(dlc);
                    isMissing = true;
                }
            }
            return isMissing;
        }
		#endregion
	}
}
