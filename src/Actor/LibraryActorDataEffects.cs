/*
 * Library of ActorDataEffects entries built from CSV text by the given lambda; its Awake and
 * InitInternal overrides only call the base versions.
 */
using Assets.Code.Data;
using Assets.Code.Library;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Actor
{
    public class LibraryActorDataEffects : LibraryDataContainerCsv<ActorDataEffects>
    {
        public LibraryActorDataEffects()
            : base(new CreateActorDataLambda((parseId, csvText) =>
            {
                return new ActorDataEffects(parseId, csvText);
            }))
        {
        }

        protected override void Awake()
        {
            base.Awake();
        }

        protected override void InitInternal()
        {
            base.InitInternal();
        }
    }
}
