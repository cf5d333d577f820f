/*
 * Library of ActorDataClass entries, each built from its id and CSV text by the lambda passed to
 * the base. After the base initialisation, InitInternal runs PostInit on each non-null class. It
 * also gathers every class's potential tags into one de-duplicated list, which AllTags exposes.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Code.Data;
using Assets.Code.Library;
using Assets.Code.Utils;

namespace Assets.Code.Actor
{
    public class LibraryActorDataClass : LibraryDataContainerCsv<ActorDataClass>
    {
        public LibraryActorDataClass()
            : base(new CreateActorDataLambda((parseId, csvText) => { return new ActorDataClass(parseId, csvText); }))
        {
        }

        /// <summary>
        /// Casts the shared library singleton with "as", so this is null when that instance is not
        /// a LibraryActorDataClass.
        /// </summary>
        public static LibraryActorDataClass LibraryActorDataClassInstance => SingletonMonoBehaviour<Library<string, ActorDataClass>>.s_instance as
            LibraryActorDataClass;

        protected override void InitInternal()
        {
            base.InitInternal();
            
            m_AllTags = new List<string>();
            for (int i = 0; i < GetNumberOfLibraryElements(); ++i)
            {
                ActorDataClass actorDataClass = GetLibraryElementAtIndex(i);
                
                if (actorDataClass != null)
                {
                    actorDataClass.PostInit();
                    m_AllTags.AddRange(actorDataClass.GetPotentialTags());
                }
            }
            
            // Distinct keeps the order of first occurrence, so tags stay in the order of the first
            // class that lists them.
            m_AllTags = m_AllTags.Distinct().ToList();
        }

        private List<string> m_AllTags;

        /// <summary>
        /// m_AllTags is created only in InitInternal, so AllTags must not be read before
        /// initialisation.
        /// </summary>
        public IReadOnlyList<string> AllTags => m_AllTags.AsReadOnly();
    }
}
