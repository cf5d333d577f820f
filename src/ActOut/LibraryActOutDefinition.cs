/*
 * Builds a library of act-out definitions from a text resource database and gathers the distinct
 * additional skill tags used across all of them. InitInternal walks the database by index, creates
 * and initialises each definition, registers it, then appends its tags, removing duplicates once
 * at the end. AllAdditionalSkillTags is null until InitInternal has run.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Code.Library;
using Assets.Code.Resource;

namespace Assets.Code.ActOut
{
    public class LibraryActOutDefinition : Library<string, ActOutDefinition>
    {
        //--------------------------------------------------------------------------------
        #region lib instance | singleton

        public static LibraryActOutDefinition LibraryActOutDefinitionInstance
        { 
            // The shared instance is cast with as, so this returns null if it holds some other
            // library type.
            get => s_instance as LibraryActOutDefinition; 
        } 

        #endregion // instance | singleton

        //--------------------------------------------------------------------------------
        #region fields

        public ResourceDatabaseText             m_ResourceDatabase;
        private List<string>                    m_AllAdditionalSkillTags;

        #endregion // fields

        //--------------------------------------------------------------------------------
        #region properties

        public IReadOnlyList<string> AllAdditionalSkillTags
        {
            // Wraps the list without copying it; because InitInternal replaces the list, a wrapper
            // taken earlier keeps showing the old list.
            get => m_AllAdditionalSkillTags.AsReadOnly();
        }

        #endregion // properties

        //--------------------------------------------------------------------------------
        #region init | unity events

        protected override void InitInternal()
        {
            // A fresh list means running init again does not add to tags from an earlier run.
            m_AllAdditionalSkillTags = new List<string>();

            int numberOfDefinitions = m_ResourceDatabase.GetNumberOfResources();

            for (int i = 0; i < numberOfDefinitions; i++)
            {
                var resource = m_ResourceDatabase.GetResourceAtIndex( i );
                var actOutDef = new ActOutDefinition( resource.m_Name, resource.m_Data );

                // Init runs before the definition is registered and before its tags are read.
                actOutDef.Init();

                AddLibraryElement( actOutDef );

                m_AllAdditionalSkillTags.AddRange( actOutDef.m_AdditionalSkillTags );
            }

            // Distinct keeps first-seen order: tags [a, b] then [b, c] give [a, b, c].
            m_AllAdditionalSkillTags = m_AllAdditionalSkillTags.Distinct().ToList();
        }

        #endregion // init | unity events

        //-------------------------------------------------------------------------------- 
        #region getters

        public override IResourceDatabase GetResourceDatabase()
        {
            return m_ResourceDatabase;
        }

        #endregion // getters
    }
}
