/*
 * Query that carries an actor guid and an optional child bone path; Trigger dispatches it through
 * EventManager so a handler can fill in Transform, Result and IsInLine. Handlers use SetFromActor
 * or SetFromCombatActor, which sort the outcome into a ResultType and fall back to the actor's
 * root transform when no bone is found. Result stays NONE if nothing answers.
 */
using Assets.Code.Combat;
using Assets.Code.Events;
using UnityEngine;

namespace Assets.Code.Actor.Queries
{
    public class QueryActorTransform : QueryBase
    {
        public readonly uint m_ActorGuid;
        public readonly string m_ChildPath;

        public ResultType Result { get; private set; }
        public Transform Transform { get; private set; }
        public bool IsInLine { get; private set; }

        public enum ResultType
        {
            NONE,
            GAME_OBJECT,
            FOUND_BONE,
            MISSING_BONE,
            HIDDEN,
            UI,

            COUNT
        }

        private QueryActorTransform(uint actorGuid, string childPath = null)
        {
            m_ActorGuid = actorGuid;
            m_ChildPath = childPath;

            Result = ResultType.NONE;
            IsInLine = false;
        }

        public static QueryActorTransform Trigger(uint actorGuid, string childPath = null)
        {
            var instance = new QueryActorTransform(actorGuid, childPath);
            EventManager.TriggerEvent(instance);
            return instance;
        }

        public void SetFromCombatActor(CombatActorBhv combatActorBhv)
        {
            SetFromActor(combatActorBhv.CachedActorBhv);
            //ActorBhv does not know if they are currently in line or not so we have to take that from the combat actor
            IsInLine = combatActorBhv.IsInLine;
        }

        public void SetFromActor(ActorBhv actorBhv)
        {
            ResultType result = ResultType.GAME_OBJECT;

            // A null actor, one still loading, or one lacking art state all count as HIDDEN; a
            // loading actor that is not null still gets its root transform below.
            if(actorBhv == null || actorBhv.IsLoading || !actorBhv.HasArtState)
            {
                result = ResultType.HIDDEN;
            }
            else
            if (m_ChildPath != null)
            {
                var child = actorBhv.GetAnimationBone(m_ChildPath);
                if (child != null)
                {
                    SetTransform(child);
                    result = ResultType.FOUND_BONE;
                }
                else
                {
                    result = ResultType.MISSING_BONE;
                }
            }
            
            // Falls back to the root transform in three cases: MISSING_BONE, GAME_OBJECT with no
            // child path, and a non-null HIDDEN actor. A Transform set earlier is kept.
            if(Transform == null && actorBhv != null)
            {
                SetTransform(actorBhv.gameObject.transform);
            }

            SetResult(result);
        }

        public void SetTransform(Transform transform)
        {
            Transform = transform;
        }

        public void SetResult(ResultType result)
        {
            Result = result;
        }
    }
}
