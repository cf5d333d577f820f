/*
 * Loads each text resource into a TokenIgnoreDefinition, initialises it and adds it to the library
 * in database order, with no sorting or post-init pass.
 */
using Assets.Code.Library;
using Assets.Code.Resource;

namespace Assets.Code.Token
{
    public class LibraryTokenIgnore : Assets.Code.Library.Library<string, TokenIgnoreDefinition>
    {
        /// <summary>
        /// Must be set before InitInternal, which reads every resource from it.
        /// </summary>
        public ResourceDatabaseText         m_ResourceDatabase;

        protected override void InitInternal()
        {
            int resourceCount = m_ResourceDatabase.GetNumberOfResources();

            for ( int i = 0; i < resourceCount; ++i )
            {
                ResourceText resource = m_ResourceDatabase.GetResourceAtIndex( i );

                TokenIgnoreDefinition tokenDefinition = new TokenIgnoreDefinition( resource.m_Name, resource.m_Data );
                tokenDefinition.Init();

                AddLibraryElement( tokenDefinition );
            }

        }

        public override IResourceDatabase GetResourceDatabase()
        {
            return m_ResourceDatabase;
        }
    }
}
