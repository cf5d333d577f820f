/*
 * Reads a build number and a major.minor pair from text assets loaded through AddressableUtils in
 * player builds, and caches each in a static field where -1 means not loaded. In the editor, every
 * getter returns -1 without loading anything.
 */
using UnityEngine;

namespace Assets.Code.Utils.Version
{
	public static class VersionInfoUtils
	{
		public const string VERSION_FILE_EXT = ".txt";
		public const string VERSION_FILE_NAME = "changeset_text";
		public const string VERSION_FILE_NAME_FULL = VERSION_FILE_NAME + VERSION_FILE_EXT;
		public const string VERSION_FILE_PATH = "Version/" + VERSION_FILE_NAME_FULL;
		/// <summary>
		/// Asset paths live under Assets/Data/AddressableResources, while the load paths prefix the
		/// same Version path with Data/, as in Data/Version/changeset_text.txt.
		/// </summary>
		public const string VERSION_FILE_ASSET_PATH = "Assets/Data/AddressableResources/" + VERSION_FILE_PATH;
		public const string VERSION_FILE_ADDRESSABLES_PATH = "Data/" + VERSION_FILE_PATH;

		public const string MAJOR_MINOR_VERSION_FILE_NAME = "game_version_text";
		public const string MAJOR_MINOR_VERSION_FILE_NAME_FULL = MAJOR_MINOR_VERSION_FILE_NAME + VERSION_FILE_EXT;
		public const string MAJOR_MINOR_VERSION_FILE_PATH = "Version/" + MAJOR_MINOR_VERSION_FILE_NAME_FULL;
		public const string MAJOR_MINOR_VERSION_FILE_ASSET_PATH = "Assets/Data/AddressableResources/" + MAJOR_MINOR_VERSION_FILE_PATH;
		public const string MAJOR_MINOR_VERSION_FILE_ADDRESSABLES_PATH = "Data/" + MAJOR_MINOR_VERSION_FILE_PATH;

		static int VersionNumber = -1;
		static int MajorVersion = -1;
		static int MinorVersion = -1;

		/// <summary>
		/// Runs at subsystem registration before each play session, so cached values are reloaded
		/// even when static fields survive between sessions.
		/// </summary>
		[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
		private static void ResetForExpPlayMode()
		{
			VersionNumber = -1;
			MajorVersion = -1;
			MinorVersion = -1;
		}

		public static int GetVersionNumber()
		{
			if (VersionNumber < 0)
			{
				if (!Application.isEditor)
				{
					var versionNumberString = AddressableUtils.LoadAsset<TextAsset>(VERSION_FILE_ADDRESSABLES_PATH).text;

					// Parses straight into the cache field. A parse failure logs an error and
					// returns 0 for this call.
					if (!Assets.Code.Utils.Serialization.ParseInvariantUtils.TryParse(versionNumberString, out VersionNumber))
					{
						Debug.LogError($"Couldn't parse version number \"{versionNumberString}\".");
						return 0;
					}
				}
				else
				{
					return -1;
				}
			}
			return VersionNumber;
		}

		private static void LoadMajorMinorVersion()
		{
			if (!Application.isEditor)
			{
				var versionNumberStrings = AddressableUtils.LoadAsset<TextAsset>(MAJOR_MINOR_VERSION_FILE_ADDRESSABLES_PATH).text.Split('.');
				// Exactly two parts are required. "1.4" gives major 1 and minor 4, while "1.4.2"
				// logs an error and leaves the fields unchanged, so later calls try again.
				if (versionNumberStrings.Length == 2)
				{
					MajorVersion = StringUtils.ToInt(versionNumberStrings[0]);
					MinorVersion = StringUtils.ToInt(versionNumberStrings[1]);
				}
				else
				{
					Debug.LogError($"Incorrect major minor version file format. Expected major.minor format in file: \"{MAJOR_MINOR_VERSION_FILE_ASSET_PATH}\".");
				}
			}
			else
			{
				MajorVersion = -1;
				MinorVersion = -1;
			}
		}

		public static int GetMajorVersionNumber()
		{
			if (MajorVersion < 0)
				LoadMajorMinorVersion();

			return MajorVersion;
		}

		public static int GetMinorVersionNumber()
		{
			if (MinorVersion < 0)
				LoadMajorMinorVersion();

			return MinorVersion;
		}
	}
}
