/*
 * Builds a library of data containers from text resources, one per resource, using a
 * caller-supplied factory that parses a name and its CSV text. Initialization creates, initializes
 * and registers each container under its resource name. Lookups can also hand out per-instance
 * copies: a container that allows instancing is cloned from its definition and registered under a
 * derived key, otherwise the shared container is returned.
 */
using Assets.Code.Library;
using Assets.Code.Resource;
using UnityEngine;

namespace Assets.Code.Data
{
    public abstract class LibraryDataContainerCsv<DataContainerType> : Library<string, DataContainerType> where DataContainerType : class, IDataContainer, ILibraryElement<string>, new()
    {
        public delegate DataContainerType CreateActorDataLambda(string parseId, string csvText);

        [SerializeField]
        private ResourceDatabaseText m_ResourceDatabase;

        private CreateActorDataLambda m_CreateActorDataLambda;

        public LibraryDataContainerCsv(CreateActorDataLambda createActorDataLambda)
        {
            m_CreateActorDataLambda = createActorDataLambda;
        }

        protected override void InitInternal()
        {
            int numResources = m_ResourceDatabase.GetNumberOfResources();
            for (int i = 0; i < numResources; i++)
            {
                ResourceText resourceCSV = m_ResourceDatabase.GetResourceAtIndex(i);
                DataContainerType actorData = m_CreateActorDataLambda(resourceCSV.m_Name, resourceCSV.m_Data);
                actorData.Init(resourceCSV.m_Name);
                AddLibraryElement(actorData);
            }
        }

        public override IResourceDatabase GetResourceDatabase()
        {
            return m_ResourceDatabase;
        }

        /// <summary>
        /// Example: key "Orc" with instanceId "7" and an instanceable template gives a new
        /// container initialized and registered as "Orc_7"; a non-instanceable template is returned
        /// itself, and a null base lookup gives null.
        /// </summary>
        public DataContainerType GetLibraryElement(string libraryElementKey, string instanceId)
        {
            DataContainerType dataContainerInstance = default;
            DataContainerType dataContainer = GetLibraryElement(libraryElementKey);
            if (dataContainer != null)
            {
                if (dataContainer.GetCanInstance())
                {
                    string instanceElementKey = libraryElementKey + "_" + instanceId;
                    dataContainerInstance = new DataContainerType();
                    dataContainerInstance.SetInstanceDefinition(dataContainer);
                    dataContainerInstance.Init(libraryElementKey + "_" + instanceId);
                    AddLibraryElement(dataContainerInstance);
                }
                else
                {
                    dataContainerInstance = dataContainer;
                }
            }

            return dataContainerInstance;
        }

        /// <summary>
        /// Runs the factory only; the result is neither initialized nor added to the library.
        /// </summary>
        public DataContainerType CreateUninitializedDataContainerAtIndex(int index)
        {
            ResourceText resourceCSV = m_ResourceDatabase.GetResourceAtIndex(index);
            return m_CreateActorDataLambda(resourceCSV.m_Name, resourceCSV.m_Data);
        }
    }
}
