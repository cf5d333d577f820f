/*
 * Yield instruction that keeps a coroutine waiting while any tracked non-null actor is loading.
 * The actor list can be changed while it waits, and each poll uses its current contents.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Actor
{
    public class WaitForActorsToLoad : CustomYieldInstruction
    {
        private List<ActorBhv> m_Actors;

        public WaitForActorsToLoad( params ActorBhv[] actors)
        {
            // Copies the params array into a new list; passing no actors means the wait ends at
            // once.
            m_Actors = new List<ActorBhv>(actors);
        }

        public override bool keepWaiting
        {
            get
            {
                foreach (var child in m_Actors)
                {
                    //some actors may not be loaded
                    if(child != null && child.IsLoading)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        public void AddActor(ActorBhv actorBhv)
        {
            m_Actors.Add(actorBhv);
        }

        public void AddActors(ICollection<ActorBhv> actors)
        {
            m_Actors.AddRange(actors);
        }

        public void ClearActors()
        {
            m_Actors.Clear();
        }

        public void RemoveActor(ActorBhv actorBhv)
        {
            // Removes only the first occurrence when an actor was added more than once.
            m_Actors.Remove(actorBhv);
        }
    }
}
