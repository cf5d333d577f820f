/*
 * Collects named text blocks from group CSV files when the singleton is constructed and hands them
 * out to text databases by type. GatherResources finds *.Group.csv files in each
 * ResourceTextFolder and slices each file into spans that run from a start key to an end key. The
 * first line of a span gives the element's name and type, and its last line becomes the data.
 * Entries are grouped by type, and AddToResourceDatabase copies the group for each of a database's
 * filters into that database.
 */
using System;
using System.Collections.Generic;
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;
using UnityEngine;

namespace Assets.Code.Resource
{
    [AutoInitialize]
    public class ResourceGroupCsvDatabase : Singleton<ResourceGroupCsvDatabase>
    {
        private const string GROUP_FILE_TYPE = "Group";
        private const string GROUP_FILE_EXTENSTION = "csv";
        private const string GROUP_ELEMENT_START_KEY = "element_start";
        private const string GROUP_ELEMENT_END_KEY = "element_end";
        /// <summary>
        /// These are column positions in the comma-split first line. Empty fields are removed
        /// before indexing, so a blank column shifts every later column down by one.
        /// </summary>
        private const int GROUP_ELEMENT_NAME_INDEX = 1;
        private const int GROUP_ELEMENT_TYPE_INDEX = 2;

        private struct NamedResourceData
        {
            public readonly string m_Name;
            public readonly string m_Data;

            public NamedResourceData(string name, string data)
            {
                m_Name = name;
                m_Data = data;
            }
        }

        private Dictionary<string, List<NamedResourceData>> m_GroupResourcesDictionary;


        /// <summary>
        /// Gathering happens in the constructor, so files are read once per instance, and later
        /// file changes are not seen until the singleton is torn down.
        /// </summary>
        public ResourceGroupCsvDatabase()
        {
            m_GroupResourcesDictionary = new Dictionary<string, List<NamedResourceData>>();
            GatherResources();
        }

        /// <summary>
        /// Tears down any existing instance at subsystem registration, when play mode starts.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        public static void ResetForExpPlayMode()
        {
            if (HasInstance())
            {
                Instance.TeardownSingleton();
            }
        }

        public void AddToResourceDatabase(ResourceDatabaseText db)
        {
            foreach (var typeFilter in db.m_FileTypeFilters)
            {
                if (m_GroupResourcesDictionary.ContainsKey(typeFilter))
                {
                    var groupData = m_GroupResourcesDictionary[typeFilter];
                    if (groupData != null)
                    {
                        foreach (var namedResource in groupData)
                        {
                            db.AddResource(namedResource.m_Name, namedResource.m_Data);
                        }
                    }
                }
            }
        }

        private void GatherResources()
        {
            foreach (var textFolder in CustomEnum<ResourceTextFolder>.GetInstances())
            {
                if (System.IO.Directory.Exists(textFolder.m_Folder) == false)
                {
                    continue;
                }

                foreach (string filePath in ResourceDatabaseText.GetValidResourceFilePaths(textFolder.m_Folder, GROUP_FILE_TYPE, GROUP_FILE_EXTENSTION))
                {
                    string data = FileUtils.ReadAllText(filePath, true);
                    ResourceDatabaseText.TestAnalytics(textFolder.m_Folder, filePath, data);

                    int index = 0;
                    int endIndex = 0;
                    // Each search resumes at the previous end key. Example: with the start key at
                    // 10 and the end key at 80, characters 10 to 79 are parsed and the next search
                    // starts at 80. The loop ends when no start key is left, or when no end key
                    // follows, because IndexOf then returns -1.
                    do
                    {
                        index = data.IndexOf(GROUP_ELEMENT_START_KEY, endIndex);
                        if (index < 0)
                        {
                            break;
                        }

                        endIndex = data.IndexOf(GROUP_ELEMENT_END_KEY, index);
                        if (endIndex > index)
                        {
                            string[] elementLines = StringUtils.SplitFirstLine(data.Substring(index, endIndex - index));
                            string[] elementParameters = ListUtils.First(elementLines).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                            string elementName = elementParameters[GROUP_ELEMENT_NAME_INDEX];
                            string elementType = elementParameters[GROUP_ELEMENT_TYPE_INDEX];
                            string elementData = "";

                            // A span that splits into a single line gets empty data.
                            if (elementLines.Length > 1)
                            {
                                elementData = ListUtils.Last(elementLines);
                            }

                            // Repeated names within one type are kept as separate entries.
                            if (!m_GroupResourcesDictionary.ContainsKey(elementType))
                            {
                                m_GroupResourcesDictionary.Add(elementType, new List<NamedResourceData>());
                            }
                            m_GroupResourcesDictionary[elementType].Add(new NamedResourceData(elementName, elementData));
                        }

                    } while (endIndex > index);
                }
            }

            // Runs once, after every folder has been scanned.
            ResourceDatabaseText.LogMissingFiles();
        }
    }
}
