/*
 * Reads plain text files from disk and exposes them by index as named ResourceText entries. Each
 * call to GetNumberOfResources clears the entries and gathers again. A gather scans every
 * ResourceTextFolder for files named *.<filter>.<extension>, then appends the entries the group
 * CSV singleton holds for the same filters. The other lookups read whatever the last gather left,
 * so GetNumberOfResources has to be called first.
 */
using System;
using System.Collections.Generic;
using Assets.Code.Analytics;
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;
using UnityEngine;

namespace Assets.Code.Resource
{
	[CreateAssetMenu(fileName = "TextDatabase", menuName = "Greyforge Studio/ResourceDatabase/Text")]
	public class ResourceDatabaseText : ScriptableObject, IResourceDatabase, IResourceDatabaseValidation
	{
		[SerializeField]
		public List<string> m_FileTypeFilters;

		[SerializeField]
		public string m_FileExtension;

		[SerializeField]
		private List<UnityEngine.Object> m_ResourceDatabaseValidations;

		private List<ResourceText> m_Resources;

		public ResourceDatabaseText()
		{
			m_Resources = new List<ResourceText>();
		}

		#region IResourceDatabase Interface
		public int GetNumberOfResources()
		{
			ClearTextResources();
			GatherTextResources();
			return m_Resources.Count;
		}

		/// <summary>
		/// Returns null rather than an empty string when the index is past the end, and
		/// includeTypeIfPossible has no effect.
		/// </summary>
		public string GetResourceNameAtIndex(int index, bool includeTypeIfPossible)
		{
			string name = null;
			if (index < m_Resources.Count)
			{
				name = m_Resources[index].m_Name;
			}
			return name;
		}
		#endregion

		#region IResourceDatabaseValidation Interface
		/// <summary>
		/// Scans every entry without stopping at the first match, and only checks names from the
		/// last gather.
		/// </summary>
		public bool GetIsValid(string checkResourceName, bool inclincludeTypeIfPossibleude)
		{
			bool isValid = false;
			foreach (var resource in m_Resources)
			{
				if (resource.m_Name == checkResourceName)
				{
					isValid = true;
				}
			}
			return isValid;
		}

		/// <summary>
		/// Joins the filters with " or ", so [Units, Items] gives "Units or Items". An empty first
		/// filter means no separator is added before the second one.
		/// </summary>
		public string GetResourceTypeName()
		{
			var resourceName = "";
			foreach (var fileTypeFilter in m_FileTypeFilters)
			{
				if (!StringUtils.IsNullOrEmpty(resourceName))
				{
					resourceName += " or ";
				}
				resourceName += fileTypeFilter;
			}
			return resourceName;
		}
		#endregion

		private void GatherTextResources()
		{
			foreach (var textFolder in CustomEnum<ResourceTextFolder>.GetInstances())
			{
				if (System.IO.Directory.Exists(textFolder.m_Folder) == false)
				{
					continue;
				}

				foreach (var filterType in m_FileTypeFilters)
				{
					foreach (string validPath in GetValidResourceFilePaths(textFolder.m_Folder, filterType, m_FileExtension))
					{
						// Takes the name from the last path separator up to the first following dot.
						// For "Excel\Units.Stats.txt" or "Excel/Units.Stats.txt" this is "Units".
						int indexStart = validPath.LastIndexOfAny(new[] { '\\', '/' });
						indexStart++;
						int indexEnd = validPath.IndexOf('.', indexStart);
						string name = validPath.Substring(indexStart, indexEnd - indexStart);
						string data = FileUtils.ReadAllText(validPath, true);

						// The content is hashed for the analytics modification check before the
						// entry is stored.
						TestAnalytics(textFolder.m_Folder, validPath, data);
						AddResource(name, data);
					}
				}
			}

			// Group CSV entries are appended after the file entries, so their indexes follow those
			// of the files.
			Singleton<ResourceGroupCsvDatabase>.Instance.AddToResourceDatabase(this);
		}

		private void ClearTextResources()
		{
			m_Resources.Clear();
		}

		public ResourceText GetResourceAtIndex(int index)
		{
			ResourceText textResource = null;

			if (index < m_Resources.Count)
			{
				textResource = m_Resources[index];
			}

			return textResource;
		}

		/// <summary>
		/// For fileType "Units" and extension "txt" the pattern is "*.Units.txt".
		/// </summary>
		public static List<string> GetValidResourceFilePaths(string folder, string fileType, string fileExtension)
		{
			string searchPattern = "*." + fileType + "." + fileExtension;

			return FileUtils.GetValidFilePathsRecursive(folder, searchPattern);
		}

		public static void TestAnalytics(string folder, string filePath, string data)
		{
			Hash128 dataHash = Hash128.Compute(data);
			AnalyticsBhv.TestHashForFileModification(folder, filePath, dataHash);
		}

		public static void LogMissingFiles()
		{
			AnalyticsBhv.LogMissingExcelFiles();
		}

		public void AddResource(string name, string data)
		{
			var resource = new ResourceText(name, data);

			m_Resources.Add(resource);
		}

		public IReadOnlyList<UnityEngine.Object> ResourceDatabaseValidations
		{
			get
			{
				return m_ResourceDatabaseValidations;
			}
		}
	}
}
