/*
 * A ScriptableObject asset that describes one DLC: the Addressables labels it adds, its Steam and
 * Epic Games Store identifiers and store URLs, the actor ids it owns, and its icon, localization
 * key, number and build version. DLCManager loads these assets and reads them only through the
 * read-only properties.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.DLC
{	
	[CreateAssetMenu(menuName = "TalbeVik/DLC/DLC Config")]
	public class DLCConfig : ScriptableObject
	{
        #region inspector configured fields

        [Header("Addressables")]
        [SerializeField] private string[] m_addressableLabelsToLoad;
        [Header("Steam")]
        [SerializeField] private uint m_steamAppId;
        [SerializeField] private string m_steamURL;
		[Header("Epic Games Store")]
		[SerializeField] private string m_epicGamesCatalogId;
		[SerializeField] private string m_epicGamesURL;

		[SerializeField] private List<string> m_actorIds;

        [SerializeField] private Sprite m_dlcIcon;

		[SerializeField] private string m_dlcLocKey;

		[SerializeField] private int m_dlcNumber;

		[SerializeField] private string m_buildVersion;

		#endregion

		#region publics and properties

		/// <summary>
		/// Not serialized, so it is empty in the asset; DLCManager.Init fills it with the asset's
		/// name, and DLCManager looks configs up by that name.
		/// </summary>
		private string m_dlcName;

		public IReadOnlyList<string> AddressableLabelsToLoad => m_addressableLabelsToLoad;
		public uint SteamAppID => m_steamAppId;
		public string EpicGamesCatalogID => m_epicGamesCatalogId;
		public string DLCName { get { return m_dlcName; } set { m_dlcName = value; } }
		public string SteamURL => m_steamURL;
		public string EpicGamesURL => m_epicGamesURL;
		public IReadOnlyList<string> ActorIDs => m_actorIds;

		/// <summary>
		/// Settable at runtime as well as in the inspector, so the value DLCManager logs at load
		/// can differ from later reads.
		/// </summary>
		public string BuildVersion { get { return m_buildVersion; } set { m_buildVersion = value; } }

		public Sprite DLCIcon => m_dlcIcon;
		public string DLCLocKey => m_dlcLocKey;
		public int DLCNumber => m_dlcNumber;

        #endregion
	}
}
