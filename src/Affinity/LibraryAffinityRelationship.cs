/*
 * Builds relationship definitions from each text resource in the resource database, using the
 * resource name as id and its data as CSV text, and collects the distinct tags they use into
 * AllTags. Each definition's Init runs here and resolves data from the act-out, external buff and
 * effect libraries. Those libraries therefore need their elements loaded first, or the references
 * stay null.
 */
using Assets.Code.Library;
using Assets.Code.Resource;
using System.Collections.Generic;
using System.Linq;
using Assets.Code.Utils;

namespace Assets.Code.Affinity
{
    public class LibraryAffinityRelationship : Library<string, AffinityRelationshipDefinition>
    {
        /// <summary>
        /// The cast with as yields null when the shared instance is not this type.
        /// </summary>
        public static LibraryAffinityRelationship LibraryAffinityRelationshipInstance{ get{ return s_instance as LibraryAffinityRelationship;}}

        public ResourceDatabaseText m_ResourceDatabase;

        private List<string> m_AllTags;
        /// <summary>
        /// m_AllTags is null until InitInternal runs, and each read of AllTags wraps the list in a
        /// new read-only view.
        /// </summary>
        public IReadOnlyList<string> AllTags => m_AllTags.AsReadOnly();

        protected override void InitInternal()
        { 
            m_AllTags = new List<string>();

            int numberOfResources = m_ResourceDatabase.GetNumberOfResources();
            for (int index = 0; index < numberOfResources; index++)
            {
                ResourceText resource = m_ResourceDatabase.GetResourceAtIndex(index);

                AffinityRelationshipDefinition world = new AffinityRelationshipDefinition(resource.m_Name, resource.m_Data);
                world.Init();

                AddLibraryElement(world);

                m_AllTags.AddRange(world.m_Tags);
            }
            // Distinct drops tags shared by several relationships, so each tag appears once.
            m_AllTags = m_AllTags.Distinct().ToList();
        }

        public override IResourceDatabase GetResourceDatabase()
        {
            return m_ResourceDatabase;
        }
    }
}
