/*
 * Serializable selection wrapper for ActorStatusType that defaults to DEATHS_DOOR when created
 * without a value and lets a plain ActorStatusType be assigned wherever the wrapper is expected.
 */
using Assets.Code.Actor;
using Assets.Code.Utils.Serialization;

namespace Assets.Code.UI
{
    [System.Serializable]
    public class SelectionActorStatusType : SelectionCustomEnum<ActorStatusType>
    {
        public SelectionActorStatusType() : base(ActorStatusType.DEATHS_DOOR)
        {
        }

        public SelectionActorStatusType(ActorStatusType type) : base(type)
        {
        }

        public static implicit operator SelectionActorStatusType(ActorStatusType type)
        {
            return new SelectionActorStatusType(type);
        }
    }
}
