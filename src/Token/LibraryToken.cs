/*
 * Builds the token library from a text resource database. Each resource becomes a TokenDefinition,
 * which is initialised, registered and scanned for its tags and skill id. The library is then
 * sorted by id. A second pass runs post-init and validation on every definition in that sorted
 * order. The collected tag list is de-duplicated, while skill ids keep load order and may repeat.
 * Both lists exist only between InitInternal and DestroyInternal.
 */
using Assets.Code.Actor;
using Assets.Code.Library;
using Assets.Code.Resource;
using Assets.Code.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Assets.Code.Token
{
    public class LibraryToken : Assets.Code.Library.Library<string, TokenDefinition>
    {
        /// <summary>
        /// Public and assigned from outside; InitInternal reads every resource from it, so it must
        /// be set before init runs.
        /// </summary>
        public ResourceDatabaseText         m_ResourceDatabase;

        // These are calculated on init!
        private List<string>                m_AllTags;
        /// <summary>
        /// One entry per definition whose ActorDataSkill is non-null; unlike m_AllTags it is not
        /// de-duplicated.
        /// </summary>
        private List<string>                m_AllTokenSkillIds;

        public static LibraryToken LibraryTokenInstance
        {
            // The cast uses as, so this is null whenever the shared instance is a different
            // library type.
            get { return SingletonMonoBehaviour<Library<string, TokenDefinition>>.s_instance as LibraryToken; }
        }

        protected override void InitInternal()
        {
            // Sorts definitions by id using string.CompareTo.
            int GlossarySortPredicate( TokenDefinition tokenDefinitionA, TokenDefinition tokenDefinitionB )
            {
                return tokenDefinitionA.m_Id.CompareTo( tokenDefinitionB.m_Id );
            }

            m_AllTags = new List<string>();
            m_AllTokenSkillIds = new List<string>();

            int resourceCount = m_ResourceDatabase.GetNumberOfResources();

            for ( int i = 0; i < resourceCount; ++i )
            {
                ResourceText resource = m_ResourceDatabase.GetResourceAtIndex( i );

                TokenDefinition tokenDefinition = new TokenDefinition( resource.m_Name, resource.m_Data );
                tokenDefinition.Init( );

                AddLibraryElement( tokenDefinition );

                // Tags can repeat across definitions at this point; duplicates are removed after
                // the loop.
                m_AllTags.AddRange( tokenDefinition.Tags );

                ActorDataSkill actorDataSkill = tokenDefinition.ActorDataSkill;
                if ( actorDataSkill != null )
                {
                    m_AllTokenSkillIds.Add( actorDataSkill.Id );
                }
            }

            // Init them in a sorted order so we can more easily debug / handle actual library instance.
            SortLibraryElements( GlossarySortPredicate );

            // Distinct keeps the first occurrence of each tag: definitions tagged [a, b] and [b,
            // c] give [a, b, c].
            m_AllTags       = m_AllTags.Distinct().ToList();

            // Now init.
            for ( int i = 0; i < GetNumberOfLibraryElements(); i++ )
            {
                TokenDefinition tokenDefinition = GetLibraryElementAtIndex( i );
                // This runs in a second pass, after every definition has been added and sorted, so
                // PostInit and PostInitValidate see the full library and run in id order.
                tokenDefinition.PostInit();
                tokenDefinition.PostInitValidate();
            }
        }

        /// <summary>
        /// The null checks let this run even if init never did; afterwards AllTags and
        /// AllTokenSkillIds return null.
        /// </summary>
        protected override void DestroyInternal()
        {
            if ( m_AllTags != null )
            {
                m_AllTags.Clear();
                m_AllTags = null;
            }

            if ( m_AllTokenSkillIds != null )
            {
                m_AllTokenSkillIds.Clear();
                m_AllTokenSkillIds = null;
            }
        }

        public override IResourceDatabase GetResourceDatabase()
        {
            return m_ResourceDatabase;
        }

        public IReadOnlyList<string> AllTags
        {
            get { return m_AllTags; }
        }

        public IReadOnlyList<string> AllTokenSkillIds
        {
            get { return m_AllTokenSkillIds; }
        }
    }
}
