/*
 * Serialized description of one addressable effect and of the live instances spawned from it,
 * keyed either by actor or by team slot. Spawn starts a coroutine that loads the prefab through
 * AddressableUtils, places it with SpawnVFXUtil, records it, attaches a SpawnedVfxBhv and plays
 * it. When asked to destroy, Despawn removes the record and runs the instance's remove sequence
 * before recycling or destroying it. Pooled prefabs go into a static set that
 * UnloadGameObjectPools empties; unpooled instances are tracked through
 * AddressableReferencesManager. Each instance's SpawnedVfxBhv calls back into Despawn, so the
 * dictionaries and the live objects stay in step.
 */
using Assets.Code.CommonLogic.Pooling;
using Assets.Code.Resource;
using UnityEngine.AddressableAssets;
using System.Collections;
using System.Collections.Generic;
using Assets.Code.Actor;
using Assets.Code.Combat.Presentation;
using Assets.Code.Editor.Attributes;
using Assets.Code.Management;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Gfx
{
    [System.Serializable]
    public class SpawnVfxData {
        /// <summary>
        /// Called with the new instance after it is recorded, set up and playing; not called when
        /// loading or placement fails.
        /// </summary>
        public delegate void VFXInstanceSpawnDelegate(GameObject instance);

        [SerializeField]
        [Tooltip("Which prefab to spawn")]
        AssetReferenceGameObject m_Prefab;

        /// <summary>
        /// Bone path handed to SpawnVFXOnTarget for actor spawns; an unknown path places the effect
        /// at the actor root. Team-slot spawns ignore it.
        /// </summary>
        [SerializeField, StringValuesFromFile("Editor/common_actor_bones.txt")]
        [Tooltip("Which bone should be used for positioning")]
        string m_BonePath;

        /// <summary>
        /// Passed as attachToBone, so the effect keeps tracking the bone through FollowTargetBhv
        /// instead of staying where it spawned.
        /// </summary>
        [SerializeField]
        [Tooltip("Should this follow the bone position")]
        bool m_FollowBonePosition;

        [SerializeField]
        [Tooltip("Should this follow the bone rotation?")]
        bool m_FollowBoneRotation = false;

        /// <summary>
        /// Only matters when bone rotation is not followed: the spawn takes the combat actor's or
        /// hierarchy root's rotation instead of the bone's.
        /// </summary>
        [SerializeField]
        bool m_SetToRootRotation;

        public AssetReferenceGameObject Prefab => m_Prefab;

        /// <summary>
        /// Created lazily. A new spawn for an actor despawns the effect already recorded for it.
        /// </summary>
        Dictionary<ActorBhv, GameObject> m_SpawnedOnActorVfxMap;

        /// <summary>
        /// Effects pinned to team slots, keyed by GetTeamPositionHash; unlike actor spawns, an
        /// occupied slot blocks a new spawn instead of being replaced.
        /// </summary>
        Dictionary<int, GameObject> m_RankLockedSpawns;

        /// <summary>
        /// Shared by every SpawnVfxData: each prefab that produced a pooled instance, so
        /// UnloadGameObjectPools can destroy its pool and release the asset.
        /// </summary>
        static HashSet<AssetReferenceGameObject> s_AssetReferenceGameObjectPools = new HashSet<AssetReferenceGameObject>();

        /// <summary>
        /// Returns at once for an unset or invalid reference. Any effect already on the actor
        /// starts its removal before the new load begins, so the old effect leaves while the new
        /// one loads.
        /// </summary>
        public void Spawn(ActorBhv actorBhv, VFXInstanceSpawnDelegate onSpawn = null) {
            if (m_Prefab == null || !m_Prefab.RuntimeKeyIsValid()) {
                return;
            }

            if(m_SpawnedOnActorVfxMap == null) {
                m_SpawnedOnActorVfxMap = new Dictionary<ActorBhv, GameObject>();
            }

            // A destroyed instance compares equal to null through Unity's overloaded operator, so
            // only a live effect triggers the despawn here.
            m_SpawnedOnActorVfxMap.TryGetValue(actorBhv, out var existingObject);

            if(existingObject != null) {
                Despawn(actorBhv);
            }

            MonoBehaviourRunner.Instance.StartCoroutine(Routine_Spawn(actorBhv, onSpawn));
        }

        public void Spawn(int teamIndex, int teamPosition, VFXInstanceSpawnDelegate onSpawn = null) {
            if (m_Prefab == null || !m_Prefab.RuntimeKeyIsValid()) {
                return;
            }

            // Team index and position fold into one key; e.g. team 1, position 3 gives 13.
            int teamPositionHash = GetTeamPositionHash(teamIndex, teamPosition);

            if (m_RankLockedSpawns == null) {
                m_RankLockedSpawns = new Dictionary<int, GameObject>();
            }

            m_RankLockedSpawns.TryGetValue(teamPositionHash, out var existingObject);

            // Only an empty slot starts a load; a slot still holding an effect keeps it, and
            // onSpawn is not called.
            if (existingObject == null) {
                MonoBehaviourRunner.Instance.StartCoroutine(Routine_Spawn(teamIndex, teamPosition, onSpawn));
            }
        }

        /// <summary>
        /// With destroy false the record is only forgotten and the object is left alone;
        /// SpawnedVfxBhv takes that path when its object is already being destroyed.
        /// </summary>
        public void Despawn(ActorBhv actorBhv, bool destroy = true) {
            if (m_Prefab == null || !m_Prefab.RuntimeKeyIsValid()) {
                return;
            }

            if (m_SpawnedOnActorVfxMap != null) {
                if (m_SpawnedOnActorVfxMap.TryGetValue(actorBhv, out var vfxInstance)) {
                    // The entry goes before the remove sequence runs, so a spawn issued while the
                    // old effect is leaving is neither blocked nor replaced by it.
                    m_SpawnedOnActorVfxMap.Remove(actorBhv);

                    if (!destroy) return;

                    Despawn_Internal(vfxInstance);
                }
            }
        }

        public void Despawn(int teamIndex, int teamPosition, bool destroy = true) {
            if (m_Prefab == null || !m_Prefab.RuntimeKeyIsValid()) {
                return;
            }

            int teamPositionHash = GetTeamPositionHash(teamIndex, teamPosition);

            if (m_RankLockedSpawns != null) {
                if (m_RankLockedSpawns.TryGetValue(teamPositionHash, out var vfxInstance)) {
                    m_RankLockedSpawns.Remove(teamPositionHash);

                    if (!destroy) return;

                    Despawn_Internal(vfxInstance);
                }
            }
        }

        /// <summary>
        /// An effect whose load has not finished is not recorded yet, so it is not found.
        /// </summary>
        public bool TryGetInstanceForTeamPosition(int teamIndex, int teamPosition, out GameObject instance) {
            instance = null;
            if (m_RankLockedSpawns == null) {
                return false;
            }
            int teamHash = GetTeamPositionHash(teamIndex, teamPosition);
            if (m_RankLockedSpawns.TryGetValue(teamHash, out instance)) {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Moves a slot's record from otherData into this object without touching the instance,
        /// overwriting any record this object already had for that slot.
        /// </summary>
        public void TransferFrom(int teamIndex, int teamPosition, SpawnVfxData otherData) {
            int teamPositionHash = GetTeamPositionHash(teamIndex, teamPosition);
            if (m_RankLockedSpawns == null) {
                m_RankLockedSpawns = new Dictionary<int, GameObject>();
            }

            if(otherData.m_RankLockedSpawns != null && otherData.m_RankLockedSpawns.ContainsKey(teamPositionHash)) {
                m_RankLockedSpawns[teamPositionHash] = otherData.m_RankLockedSpawns[teamPositionHash];
                otherData.m_RankLockedSpawns.Remove(teamPositionHash);
                return;
            }

            // Reached when otherData has no record for the slot; this object's dictionary has been
            // created regardless.
            Debug.LogError($"SpawnVfxData: Uanble to transfer from teamIndex:{teamIndex}, teamPosition:{teamPosition}");
        }

        /// <summary>
        /// Starts the remove sequence for every slot effect and clears the dictionary at once, so
        /// the records are gone before the effects finish leaving.
        /// </summary>
        public void DespawnRankLockedInstances() {
            if (m_RankLockedSpawns == null) {
                return;
            }
            foreach(var instance in m_RankLockedSpawns.Values) {
                Despawn_Internal(instance);
            }
            m_RankLockedSpawns.Clear();
        }

        /// <summary>
        /// Destroys each remembered pool and releases its addressable asset; entries whose asset is
        /// not loaded are skipped, yet the whole set is cleared afterwards.
        /// </summary>
        public static void UnloadGameObjectPools() {
            foreach (var assetReferenceGameObject in s_AssetReferenceGameObjectPools) {
                if(assetReferenceGameObject.Asset == null) { continue; }
                GlobalObjectPool.DestroyPool(assetReferenceGameObject.Asset as GameObject);
                AddressableUtils.SafeRelease(assetReferenceGameObject);
            }
            s_AssetReferenceGameObjectPools.Clear();
        }

        /// <summary>
        /// The load callback stores only a successful result, so a failed load ends the routine at
        /// the null check with nothing recorded.
        /// </summary>
        IEnumerator Routine_Spawn(ActorBhv actorBhv, VFXInstanceSpawnDelegate onSpawn) {
            GameObject prefabGameObject = null;
            var loadingPrefab = AddressableUtils.SafeLoad(m_Prefab, (bool success, GameObject result) => {
                if(success) {
                    prefabGameObject = result;
                }
            });
            yield return loadingPrefab;

            if(prefabGameObject == null) {
                yield break;
            }

            // m_FollowBonePosition maps to attachToBone; no layer is passed, so the effect takes
            // the animator's layer.
            var spawnedInstance = SpawnVFXUtil.SpawnVFXOnTarget(actorBhv, m_BonePath, prefabGameObject, m_FollowBonePosition, m_FollowBoneRotation, m_SetToRootRotation);
            if(spawnedInstance == null) {
                yield break;
            }

            if (m_SpawnedOnActorVfxMap == null) {
                m_SpawnedOnActorVfxMap = new Dictionary<ActorBhv, GameObject>(8);
            }
            // Two spawns for the same actor can be loading at once, so an entry added meanwhile is
            // despawned here to keep one effect per actor.
            if (m_SpawnedOnActorVfxMap.ContainsKey(actorBhv)) {
                Despawn(actorBhv);
            }
            m_SpawnedOnActorVfxMap.Add(actorBhv, spawnedInstance);

            // Setup gives the behaviour this data and the actor so it can despawn itself later;
            // Setup runs OnSpawn before Play is called.
            var spawnVfxBhv = AddOrGetSpawnVfxBhv(spawnedInstance);
            spawnVfxBhv.Setup(this, actorBhv);
            spawnVfxBhv.Play();

            var poolTagBhv = spawnedInstance.GetComponent<PooledObjectBhv>();
            if (poolTagBhv != null) {
                s_AssetReferenceGameObjectPools.Add(m_Prefab);
            } else {
                AddressableReferencesManager.Instance.AddReference(m_Prefab, spawnedInstance);
            }

            RegisterInstance(spawnedInstance);
            onSpawn?.Invoke(spawnedInstance);
        }

        /// <summary>
        /// Places a slot effect on the team layout's inline element at teamPosition, on the
        /// characters layer and never attached.
        /// </summary>
        IEnumerator Routine_Spawn(int teamIndex, int teamPosition, VFXInstanceSpawnDelegate onSpawn) {
            TeamLayout spawnTeamLayout = null;
            var allTeamLayouts = GameObject.FindGameObjectsWithTag("TeamLayout");

            // Objects are found by tag, which only returns active ones; the candidate is reset to
            // null on each mismatch, so a loop without a match ends with null.
            foreach (var layout in allTeamLayouts) {
                spawnTeamLayout = layout.GetComponentInChildren<TeamLayout>();
                if (spawnTeamLayout.TeamIndex == teamIndex) break;
                else spawnTeamLayout = null;
            }

            if(spawnTeamLayout == null) {
                Debug.LogError($"Could not spawn vfx prefab {m_Prefab.AssetGUID} because TeamLayout with TeamLayout tag");
                yield break;
            }

            GameObject prefabGameObject = null;
            var loadingPrefab = AddressableUtils.SafeLoad(m_Prefab, (isLoaded, result) => {
                if(isLoaded) { prefabGameObject = result; }
            });
            yield return loadingPrefab;
            
            if (prefabGameObject == null) {
                yield break;
            }

            // A slot filled by another spawn while this one was loading keeps its effect.
            if (m_RankLockedSpawns != null && m_RankLockedSpawns.ContainsKey(GetTeamPositionHash(teamIndex, teamPosition))) {
                yield break;
            }

            // The element index is the team position itself; a position the layout lacks is logged
            // and nothing is recorded.
            var inlineElement = spawnTeamLayout.InlineLayout.GetElementByIndex(teamPosition);
            if (inlineElement == null) {
                Debug.LogError($"Could not spawn vfx prefab {m_Prefab.AssetGUID} because Team Position {teamPosition} does not exist for Team {teamIndex}");
                yield break;
            }

            var inlineTransform = inlineElement.transform;
            // Only the transform and layer are passed, so the effect is detached, placed once at
            // the element and given its rotation; the element still needs an Animator above it, or
            // null comes back.
            GameObject spawnedInstance = SpawnVFXUtil.SpawnVFXOnTransform(inlineTransform, prefabGameObject, layer: CommonLayers.CharactersLayerIndex);
            if(spawnedInstance == null) {
                yield break;
            }

            int teamPositionHash = GetTeamPositionHash(teamIndex, teamPosition);

            if (m_RankLockedSpawns == null) {
                m_RankLockedSpawns = new Dictionary<int, GameObject>();
            }

            // The slot was checked again after the load, so it is still empty here.
            m_RankLockedSpawns.Add(teamPositionHash, spawnedInstance);

            var spawnVfxBhv = AddOrGetSpawnVfxBhv(spawnedInstance);
            // Setup stores the slot, and with no actor set the behaviour despawns by team and
            // position.
            spawnVfxBhv.Setup(this, teamIndex, teamPosition);
            spawnVfxBhv.Play();

            RegisterInstance(spawnedInstance);
            onSpawn?.Invoke(spawnedInstance);
        }

        /// <summary>
        /// Runs the removal as a coroutine, so the caller returns before the remove sequence ends.
        /// </summary>
        void Despawn_Internal(GameObject vfxInstance) {
            MonoBehaviourRunner.RunRoutine(Despawn_Routine(vfxInstance));
        }

        /// <summary>
        /// Waits for the behaviour's remove sequence, then recycles a pooled instance, or destroys
        /// an unpooled one and drops its addressable reference; both spawn routines add the
        /// SpawnedVfxBhv read here.
        /// </summary>
        IEnumerator Despawn_Routine(GameObject vfxInstance) {
            SpawnedVfxBhv spawnVfxBhv = vfxInstance.GetComponent<SpawnedVfxBhv>();
            yield return spawnVfxBhv.PlayRemoveSequence();

            var poolTagBhv = vfxInstance.GetComponent<PooledObjectBhv>();
            if (poolTagBhv != null) {
                poolTagBhv.Recycle();
            } else {
                Object.Destroy(vfxInstance);
                AddressableReferencesManager.Instance.ReleaseReference(m_Prefab, vfxInstance);
            }
        }

        /// <summary>
        /// e.g. team 2, position 4 gives 24.
        /// </summary>
        int GetTeamPositionHash(int teamIndex, int teamPosition) {
            // This scheme assumes a position has a max of 10 entries (0-9)
            return (teamIndex * 10 + teamPosition);
        }

        /// <summary>
        /// Pooled instances are tracked by prefab in the static set for UnloadGameObjectPools;
        /// unpooled ones are referenced per instance and released in Despawn_Routine.
        /// </summary>
        void RegisterInstance(GameObject instance) {
            var poolTagBhv = instance.GetComponent<PooledObjectBhv>();
            if (poolTagBhv != null) {
                s_AssetReferenceGameObjectPools.Add(m_Prefab);
            } else {
                AddressableReferencesManager.Instance.AddReference(m_Prefab, instance);
            }
        }

        /// <summary>
        /// Reuses a SpawnedVfxBhv already on the prefab; otherwise a PlayableDirector selects the
        /// timeline variant, and anything else gets the particle system variant.
        /// </summary>
        SpawnedVfxBhv AddOrGetSpawnVfxBhv(GameObject instance) {
            var spawnVfxBhv = instance.GetComponent<SpawnedVfxBhv>();
            if(spawnVfxBhv == null) {
                if (instance.GetComponent<UnityEngine.Playables.PlayableDirector>() != null) {
                    spawnVfxBhv = instance.AddComponent<SpawnedTimelineBhv>();
                } else {
                    spawnVfxBhv = instance.AddComponent<SpawnedParticleSystemBhv>();
                }
            }
            return spawnVfxBhv;
        }

        /// <summary>
        /// Mutes the audio of each SpawnedTokenAnimatorBhv inside every recorded instance, actor
        /// and slot alike; effects still loading are not reached.
        /// </summary>
        public void MuteAnimators() {
            if(m_SpawnedOnActorVfxMap != null) {
                foreach(var kvp in m_SpawnedOnActorVfxMap) {
                    var animators = kvp.Value.GetComponentsInChildren<SpawnedTokenAnimatorBhv>();
                    foreach(var animator in animators) {
                        Audio.AudioMgr.Instance.MuteAnimator(animator.MyAnimator);
                    }
                }
            }

            if(m_RankLockedSpawns != null) {
                foreach(var kvp in m_RankLockedSpawns) {
                    var animators = kvp.Value.GetComponentsInChildren<SpawnedTokenAnimatorBhv>();
                    foreach(var animator in animators) {
                        Audio.AudioMgr.Instance.MuteAnimator(animator.MyAnimator);
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors MuteAnimators over the same recorded instances.
        /// </summary>
        public void UnmuteAnimators() {
            if (m_SpawnedOnActorVfxMap != null) {
                foreach (var kvp in m_SpawnedOnActorVfxMap) {
                    var animators = kvp.Value.GetComponentsInChildren<SpawnedTokenAnimatorBhv>();
                    foreach (var animator in animators) {
                        Audio.AudioMgr.Instance.UnmuteAnimator(animator.MyAnimator);
                    }
                }
            }

            if (m_RankLockedSpawns != null) {
                foreach (var kvp in m_RankLockedSpawns) {
                    var animators = kvp.Value.GetComponentsInChildren<SpawnedTokenAnimatorBhv>();
                    foreach (var animator in animators) {
                        Audio.AudioMgr.Instance.UnmuteAnimator(animator.MyAnimator);
                    }
                }
            }
        }
    }
}
