/*
 * Holds one serialized resource actor and accepts another actor only when both objects' names
 * compare as exactly equal.
 */
using Assets.Code.Actor;
using UnityEngine;

namespace Assets.Code.Combat.Presentation
{
    public class ActorFilterBhv : MonoBehaviour
    {
        [SerializeField]
        private ResourceActor m_actor;
    
        public bool IsValidResourceActor(ResourceActor actor)
        {
            return m_actor.name.CompareTo(actor.name) == 0;
        }
    }
}
