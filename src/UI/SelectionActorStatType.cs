/*
 * Serializable selection wrapper for ActorStatType that defaults to SPEED when created without a
 * value and lets a plain ActorStatType be assigned wherever the wrapper is expected.
 */
using Assets.Code.Actor;
using Assets.Code.Utils.Serialization;

namespace Assets.Code.UI
{
    [System.Serializable]
    public class SelectionActorStatType : SelectionCustomEnum<ActorStatType>
    {
        public SelectionActorStatType() : base(ActorStatType.SPEED)
        {
        }

        public SelectionActorStatType(ActorStatType type) : base(type)
        {
        }

        public static implicit operator SelectionActorStatType(ActorStatType type)
        {
            return new SelectionActorStatType(type);
        }
    }
}
