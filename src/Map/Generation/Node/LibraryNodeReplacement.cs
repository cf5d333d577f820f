/*
 * Loads one NodeReplacementDefinition per text resource in the serialized database, using the
 * resource name as its id and its data as the CSV to parse.
 */
using Assets.Code.Library;
using Assets.Code.Resource;
using UnityEngine;

namespace Assets.Code.Map.Generation.Node
{
    public class LibraryNodeReplacement : Library<string, NodeReplacementDefinition>
    {
        [SerializeField] private ResourceDatabaseText m_ResourceDatabase = default;

        /// <summary>
        /// Each definition is built, then Init is called on it, and only then is it added.
        /// Definitions are added in database index order.
        /// </summary>
        protected override void InitInternal()
        {
            int numResources = m_ResourceDatabase.GetNumberOfResources();
            for ( int i = 0; i < numResources; i++ )
            {
                ResourceText resourceText = m_ResourceDatabase.GetResourceAtIndex( i );
                NodeReplacementDefinition nodeReplacementDefinition = new NodeReplacementDefinition( resourceText.m_Name, resourceText.m_Data );
                nodeReplacementDefinition.Init();
                AddLibraryElement( nodeReplacementDefinition );
            }
        }

        public override IResourceDatabase GetResourceDatabase()
        {
            return m_ResourceDatabase;
        }

        /// <summary>
        /// Returning true lets the library hold definitions without reporting them as invalid for
        /// being empty.
        /// </summary>
        protected override bool GetIsEmptyElementsValid()
        {
            return true;
        }
    }
}
