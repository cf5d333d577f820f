/*
 * Spawns and tracks the on-screen party actors. SpawnParty finds a SpawnPositions component under
 * a transform or scene root, then walks the roster's party GUIDs, keeping actors already in the
 * right slot and destroying mismatched or extra ones. New actors are created at spawn positions
 * and queued. LateUpdate hands the queue to a coroutine that waits for loading, inserts the actors
 * in roster order alongside optional info UIs, and notifies registered spawn handlers. IsLoading
 * stays true while any actor is queued or loading, and the inn-state listener is added after
 * spawning and removed in DestroyParty.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Code.Actor;
using Assets.Code.Campaign;
using Assets.Code.CommonLogic.Pooling;
using Assets.Code.Inn;
using Assets.Code.Inn.Events;
using Assets.Code.Presentation;
using Assets.Code.UI;
using Assets.Code.Utils;
using Assets.Code.Events;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Assets.Code.Presentation
{
    public class PartyPresentationBhv : MonoBehaviour, IActorSpawnSource
    {
        /// <summary>
        /// Guards AddListeners and RemoveListeners so the inn-state listener is subscribed at most
        /// once, however often SpawnParty runs.
        /// </summary>
        private bool m_ListenersSubscribed = false;
        [SerializeField, Tooltip("Which Animator State should the spawned characters try to start in")]
        private string m_DefaultAnimatorState = "idle_neutral";
        [SerializeField, Tooltip("ActorInfoUiPrefab to spawn with each actor")]
        private ActorInfoUiBhv m_ActorInfoUiPrefab = null;
        [SerializeField]
        private Transform m_ActorInfosTransform = null;

        /// <summary>
        /// Replaced by every UpdateSpawnPositions call, so a failed search leaves it null.
        /// </summary>
        private SpawnPositions m_SpawnPositions;
        /// <summary>
        /// Actors created but not yet placed in m_SpawnedActors; LateUpdate empties this queue.
        /// </summary>
        private List<ActorBhv> m_ActorsToSpawn = new List<ActorBhv>();
        /// <summary>
        /// Kept in roster order, so index i matches party slot i and, when info UIs are spawned,
        /// m_actorInfoInstances[i].
        /// </summary>
        private List<ActorBhv> m_SpawnedActors = new List<ActorBhv>();
        private List<ActorInfoUiBhv> m_actorInfoInstances = new List<ActorInfoUiBhv>();

        /// <summary>
        /// Invoked once per actor, after the actor has loaded and been inserted into
        /// m_SpawnedActors.
        /// </summary>
        private LightweightAction<ActorBhv> m_SpawnListeners = new LightweightAction<ActorBhv>();

        private void AddListeners()
        {
            if (m_ListenersSubscribed)
            {
                return;
            }

            // Marks every info UI for refresh whenever the inn state changes.
            EventManager.AddListener<EventInnStateChanged>(HandleEventInnStateChanged, false, -1000);

            m_ListenersSubscribed = true;
        }

        private void RemoveListeners()
        {
            if (!m_ListenersSubscribed)
            {
                return;
            }

            EventManager.RemoveListener<EventInnStateChanged>(HandleEventInnStateChanged);

            m_ListenersSubscribed = false;
        }

        #region Event Listeners
        private void HandleEventInnStateChanged(EventInnStateChanged evt)
        {
            foreach (ActorInfoUiBhv actorInfoUiInstance in m_actorInfoInstances)
            {
                actorInfoUiInstance.MarkForRefresh(false);
            }
        }
        #endregion

        // Party is not loaded if:
        // Actor currently loading
        // OR
        // Actor has Actor Data that isn't loaded
        public bool IsLoading
        {
            get
            {
                //actors are still spawning once labourer is done (Bhv are created at LateUpdate)
                if (m_ActorsToSpawn.Count > 0)
                {
                    return true;
                }

                foreach (ActorBhv spawned in m_SpawnedActors)
                {
                    if (spawned.IsLoading)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public int SpawnedActors
        {
            get { return m_SpawnedActors.Count; }
        }

        /// <summary>
        /// Counts queued plus placed actors, and TryGetSpawnPosition uses this as the next free
        /// position when no index is given. For example, two placed actors and one queued give
        /// index 3.
        /// </summary>
        private int NumActors
        {
            get { return m_ActorsToSpawn.Count + m_SpawnedActors.Count; }
        }

        public string DefaultAnimatorState
        {
            get { return m_DefaultAnimatorState; }
        }

        public void DestroyParty()
        {
            // Listeners are only removed when at least one actor is queued or placed.
            if (NumActors > 0)
            {
                RemoveListeners();
            }

            foreach (ActorBhv spawned in m_SpawnedActors)
            {
                Destroy(spawned.gameObject);
            }
            m_SpawnedActors.Clear();

            foreach (ActorInfoUiBhv actorInfo in m_actorInfoInstances)
            {
                // Info UIs come from the global pool in SpawnPartyRoutine, so they are returned to
                // it here rather than destroyed.
                GlobalObjectPool.Recycle(actorInfo.gameObject);
            }
            m_actorInfoInstances.Clear();
        }

        public ICollection<ActorBhv> GetActors()
        {
            return m_SpawnedActors;
        }

        public void RegisterSpawnHandler(LightweightListener<ActorBhv> handler)
        {
            m_SpawnListeners += handler;
        }

        public void UnregisterSpawnHandler(LightweightListener<ActorBhv> handler)
        {
            m_SpawnListeners -= handler;
        }

        public void SpawnParty(string animatorStateOverride = null)
        {
            // Searches the root objects of the scene this component belongs to.
            SpawnParty(this.gameObject.scene, animatorStateOverride);
        }

        public void SpawnParty(Transform transform, string animatorStateOverride = null)
        {
            // Searches only under the given transform; if nothing is found, it logs an error and
            // spawns nothing.
            if (!UpdateSpawnPositions(transform))
            {
                Debug.LogError("Could not find SpawnPositions under " + transform.name, this.gameObject);
                return;
            }

            SpawnPartyAtSpawnPositions(animatorStateOverride);
        }


        public void SpawnParty(Scene scene, string animatorStateOverride = null)//scene needs to have a SpawnPosition script in it to actually spawn and place the actor
        {
            // Stops at the first root object whose hierarchy, inactive children included, contains
            // a SpawnPositions component.
            var roots = scene.GetRootGameObjects();
            foreach (GameObject gObj in roots)
            {
                if (UpdateSpawnPositions(gObj.transform))
                {
                    SpawnPartyAtSpawnPositions(animatorStateOverride);
                    return;
                }
            }
            Debug.LogError("Spawn Positions script not found in " + scene.name + " Scene");
        }

        private void SpawnPartyAtSpawnPositions(string animatorStateOverride)
        {
                    //add party actors to roles in Roles list, fill rest with null
                    IReadOnlyList<uint> actorGuidList = SingletonMonoBehaviour<CampaignBhv>.Instance.Roster.GetActorGuids(RosterStatusType.PARTY);

                    //spawn party
                    for (int i = 0; i < actorGuidList.Count; i++)
                    {
                        // When slot i already holds an actor, a matching GUID keeps it. A
                        // different GUID destroys that actor and its info UI so the roster's actor
                        // is spawned in its place. For example, spawned [A,B] with roster [A,C]
                        // keeps A and replaces B with C.
                        if (m_SpawnedActors.Count > i)
                        {
                            if (m_SpawnedActors[i].GetActorGuid() == actorGuidList[i])
                            {
                                // skip spawning if it's already spawned
                                continue;
                            }
                            else
                            {
                                // if all hell breaks loose, get rid of the faulty actor and respawn it
                                Destroy(m_SpawnedActors[i].gameObject);
                                // The slot is set to null here and removed after the loop, so
                                // later indices still line up with the roster inside the loop.
                                m_SpawnedActors[i] = null;

                                if (m_actorInfoInstances.Count > i && m_actorInfoInstances[i] != null)
                                {
                                    GlobalObjectPool.Recycle(m_actorInfoInstances[i].gameObject);
                                    m_actorInfoInstances[i] = null;
                                }
                            }
                        }

                        //Actor Guid is not spawnable, but may still exist in party, value will be 0.
                        string actorAnimatorState = m_DefaultAnimatorState;
                        if (animatorStateOverride != null)
                            actorAnimatorState = animatorStateOverride;

                        // Passing i places the actor at spawn position i, matching its roster
                        // slot. The actor is only queued here and reaches m_SpawnedActors on a
                        // later LateUpdate.
                        SpawnActorByActorGuid(actorGuidList[i], actorAnimatorState, i);
                    }

                    // Actors past the end of the roster no longer have a party slot.
                    for (int i = actorGuidList.Count; i < m_SpawnedActors.Count; i++)
                    {
                        Destroy(m_SpawnedActors[i].gameObject);
                        m_SpawnedActors[i] = null;

                        if (m_actorInfoInstances.Count > i && m_actorInfoInstances[i] != null)
                        {
                            GlobalObjectPool.Recycle(m_actorInfoInstances[i].gameObject);
                            m_actorInfoInstances[i] = null;
                        }
                    }
                    // Removing the null slots only after both loops compacts the lists, so
                    // surviving actors and info UIs stay aligned by index.
                    m_SpawnedActors.RemoveAll(actor => actor == null);
                    m_actorInfoInstances.RemoveAll(actorInfo => actorInfo == null);

                    // Called after every spawn pass; the subscription flag keeps it from adding a
                    // second listener.
                    AddListeners();
        }


        public ActorBhv SpawnActorByActorGuid(uint partyGuid, string animatorState, int? index)
        {
            // A failed lookup returns null and creates nothing.
            if (TryGetSpawnPosition(out Transform spawnTransform, index))
            {
                ActorBhv spawnedActorBhv = SingletonMonoBehaviour<ActorCreateGameObjectBhv>.Instance.CreateActorGameObject(partyGuid, spawnTransform, spawnTransform.gameObject.layer, animatorState, false);

                // The actor is queued even when already loaded, so placement and handler
                // notification always happen through LateUpdate.
                m_ActorsToSpawn.Add(spawnedActorBhv);

                // Actors still loading run OnSpawnedActor from their OnSpawned event; loaded ones
                // run it immediately.
                if (spawnedActorBhv.IsLoading)
                {
                    spawnedActorBhv.OnSpawned.AddListener(OnSpawnedActor);
                }
                else
                {
                    OnSpawnedActor(spawnedActorBhv);
                }

                return spawnedActorBhv;
            }
            return null;            
        }


        public ActorBhv SpawnActorByDataId(string actorDataId, string animatorState)
        {
            // No index is passed, so the actor takes the position after all queued and placed
            // actors.
            if (TryGetSpawnPosition(out Transform spawnTransform))
            {
                ActorBhv spawnedActorBhv = SingletonMonoBehaviour<ActorCreateGameObjectBhv>.Instance.CreateActorGameObject(actorDataId, spawnTransform, spawnTransform.gameObject.layer, animatorState, false);

                m_ActorsToSpawn.Add(spawnedActorBhv);

                if (spawnedActorBhv.IsLoading)
                {
                    spawnedActorBhv.OnSpawned.AddListener(OnSpawnedActor);
                }
                else
                {
                    OnSpawnedActor(spawnedActorBhv);
                }

                return spawnedActorBhv;
            }
            return null;
        }


        public void SetAnimatorTrigger(uint partyGuid, string triggerName)
        {
            foreach (ActorBhv actorBhv in m_SpawnedActors)
            {
                if (actorBhv.GetActorGuid() == partyGuid)
                {
                    actorBhv.AttemptAnimatorTrigger(triggerName);   //attempts and fails silently
                    return;
                }
            }
            // Only placed actors are searched, so a GUID that is still queued also reaches this
            // error.
            Debug.LogError($"{partyGuid} does not match any spawned actors");
        }


        public void SetAnimatorState(uint partyGuid, string stateName)
        {
            foreach (ActorBhv actorBhv in m_SpawnedActors)
            {
                if (actorBhv.GetActorGuid() == partyGuid)
                {
                    actorBhv.SetAnimatorState(stateName);
                    return;
                }
            }
            Debug.LogError($"{partyGuid} does not match any spawned actors");
        }

        public ActorBhv GetActorBhv(uint actorGuid)
        {
            foreach (ActorBhv actor in m_SpawnedActors)
            {
                if (actor.GetActorGuid() == actorGuid)
                    return actor;
            }
            // Returns null when the GUID is not among placed actors, including actors that are
            // still queued.
            return null;
        }

        private void LateUpdate()
        {
            if (m_ActorsToSpawn.Count > 0)
            {
                // The queue is copied before clearing, so the coroutine keeps its own list while
                // new spawns queue again.
                List<ActorBhv> actorsToSpawn = new List<ActorBhv>(m_ActorsToSpawn);
                StartCoroutine(SpawnPartyRoutine(actorsToSpawn));

                m_ActorsToSpawn.Clear();
            }
        }

        private IEnumerator SpawnPartyRoutine(List<ActorBhv> actorsToSpawn)
        {
            //WaitForActorsToLoad for Non-null Actor Guids, in case they're still loading
            WaitForActorsToLoad WaitForActorsToLoad = new WaitForActorsToLoad(actorsToSpawn.ToArray());
            yield return WaitForActorsToLoad;

            //order spawned party members in the order they appear in the Roster
            IReadOnlyList<uint> actorGuidList = SingletonMonoBehaviour<CampaignBhv>.Instance.Roster.GetActorGuids(RosterStatusType.PARTY);
            foreach (var actorBhv in actorsToSpawn)
            {
                // Position of the actor's GUID in the party roster; -1 means the actor is not in
                // the party, and it is appended at the end.
                int rosterOrder = actorGuidList.FindIndex(actorBhv.GetActorGuid());

                if (rosterOrder == -1)
                    rosterOrder = m_SpawnedActors.Count;

                // Clamping keeps Insert in range when earlier roster slots are not filled yet. For
                // example, roster index 3 with two placed actors inserts at 2.
                m_SpawnedActors.Insert(Mathf.Min(rosterOrder, m_SpawnedActors.Count), actorBhv);

                // An info UI is created only when both the prefab and its parent transform are
                // set.
                if (m_ActorInfoUiPrefab != null && m_ActorInfosTransform != null)
                {
                    ActorInfoUiBhv actorInfoUiInstance = GlobalObjectPool.Spawn<ActorInfoUiBhv>(m_ActorInfoUiPrefab.gameObject, m_ActorInfosTransform);
                    actorInfoUiInstance.Populate(actorBhv.GetActorGuid());
                    // Uses the same clamped roster index so each info UI sits at the same index as
                    // its actor.
                    m_actorInfoInstances.Insert(Mathf.Min(rosterOrder, m_actorInfoInstances.Count), actorInfoUiInstance);
                }

                // Handlers hear about each actor only after it has loaded and been inserted.
                m_SpawnListeners.Invoke(actorBhv);
            }
        }

        //get spawnTransform from SpawnPositions gameObject
        //check that there are actually any spawn positions in the scene
        private bool TryGetSpawnPosition(out Transform spawnTransform, int? spawnPosition = null)
        {
            // Stays null on every failure path, so the return value is just the null check.
            spawnTransform = null;

            // Falls back to searching under this object when no SpawnPositions component is
            // cached.
            if (m_SpawnPositions == null && !UpdateSpawnPositions(this.transform))
            {
                Debug.LogError("Could not find SpawnPositions under " + this.name, this.gameObject);
                return false;
            }

            IReadOnlyList<Transform> spawnPositions = m_SpawnPositions.GetSpawnPositions();

            // Without an explicit index, the next free position is the count of queued and placed
            // actors.
            if (spawnPosition == null)
                spawnPosition = NumActors;

            // An index at or past the number of positions logs an error and returns false. For
            // example, three positions with index 3 fails.
            if (spawnPosition < spawnPositions.Count)
            {
                spawnTransform = spawnPositions[spawnPosition.Value];
            }
            else
            {
                Debug.LogError("Not enough positions to spawn party");
            }

            return spawnTransform != null;
        }

        private bool UpdateSpawnPositions(Transform root)
        {
            // Inactive children are searched too, and the result replaces the cached component
            // whether it is null or not.
            m_SpawnPositions = root.GetComponentInChildren<SpawnPositions>(true);
            return m_SpawnPositions != null;
        }

        private void OnSpawnedActor(ActorBhv spawnedActorBhv)
        {
            GameObject wardrobeGO = spawnedActorBhv.transform.parent.gameObject; //This is a big flaw that sorta works for now 

            // Every IActorSpawned component under the actor's parent, the actor's own subtree
            // included, receives the spawned actor and the parent transform.
            IActorSpawned[] spawnedParents = wardrobeGO.GetComponentsInChildren<IActorSpawned>();
            foreach (var spawned in spawnedParents)
                spawned.OnSpawned(spawnedActorBhv, wardrobeGO.transform);
        }
    }
}
