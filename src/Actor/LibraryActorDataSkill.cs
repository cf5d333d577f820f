/*
 * Library of ActorDataSkill entries built from CSV text. It collects each skill's tags as the
 * skill is added. PostInit is separate from InitInternal and has to be called on its own to run
 * each skill's PostInit.
 */
using System.Collections.Generic;
using Assets.Code.Data;
using Assets.Code.Library;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Actor
{
    public class LibraryActorDataSkill : LibraryDataContainerCsv<ActorDataSkill>
    {
        private List<string> m_AllTags;

        public LibraryActorDataSkill()
            : base(new CreateActorDataLambda((parseId, csvText) =>
            {
                return new ActorDataSkill(parseId, csvText);
            }))
        {
            m_AllTags = new List<string>();
        }

        public static LibraryActorDataSkill LibraryActorDataSkillInstance => SingletonMonoBehaviour<Library<string, ActorDataSkill>>.s_instance as
            LibraryActorDataSkill;

        protected override void InitInternal()
        {
            base.InitInternal();
        }

        /// <summary>
        /// Runs PostInit on each element returned by GetLibraryElements; InitInternal does not call
        /// this method.
        /// </summary>
        public void PostInit()
        {
            foreach (ActorDataSkill actorDataSkill in GetLibraryElements())
            {
                actorDataSkill.PostInit();
            }
        }

        protected override void DestroyInternal()
        {
            base.DestroyInternal();
        }

        /// <summary>
        /// Tags are appended for each added skill without removing duplicates, so AllTags can
        /// contain repeats, unlike the de-duplicated tag list in LibraryActorDataClass.
        /// </summary>
        protected override void OnAddLibraryElement(ActorDataSkill libraryElement)
        {
            base.OnAddLibraryElement(libraryElement);
            m_AllTags.AddRange(libraryElement.m_Tags);
        }

        public IReadOnlyList<string> AllTags => m_AllTags;
    }
}
