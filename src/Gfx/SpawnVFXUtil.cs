/*
 * Spawns a pooled effect prefab at an actor's bone or at any transform, and can keep it attached.
 * Both SpawnVFXOnTarget overloads resolve a bone transform and hand it to SpawnVFXOnTransform,
 * which does the work. One overload resolves it through the QueryActorTransform query. The other
 * uses the actor's own bone lookup and falls back to the actor root. SpawnVFXOnTransform needs an
 * Animator above the transform: it parents attached effects to that animator, copies the layer
 * onto the renderers, refreshes the combat actor's material property blocks and sets position and
 * rotation. When the transform or the animator is missing it logs an error and returns null.
 */
using Assets.Code.Actor;
using Assets.Code.Actor.Queries;
using Assets.Code.Combat;
using Assets.Code.CommonLogic.Pooling;
using Assets.Code.Game;
using Assets.Code.Utils;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Assets.Code.Gfx {
    public static class SpawnVFXUtil {
        public static GameObject SpawnVFXOnTarget(uint targetActorGuid, string bonePath, GameObject vfxPrefab,
                                                  bool attachToBone = false, bool followBoneRotation = false, bool setToRootRotation = false, int layer = -1) {
            // If the query yields no transform, SpawnVFXOnTransform logs an error and returns null
            // instead of spawning.
            var actorBoneGetResult = QueryActorTransform.Trigger(targetActorGuid, bonePath);

            return SpawnVFXOnTransform(actorBoneGetResult.Transform, vfxPrefab, attachToBone, followBoneRotation, setToRootRotation, layer);
        }
        public static GameObject SpawnVFXOnTarget(ActorBhv actorBhv, string bonePath, GameObject vfxPrefab,
                                                  bool attachToBone = false, bool followBoneRotation = false, bool setToRootRotation = false, int layer = -1) {

            // A bone path the actor cannot resolve falls back to the actor's root transform, so a
            // bad path still spawns the effect at the actor itself.
            var boneTransform = actorBhv.GetAnimationBone(bonePath);
            if (boneTransform == null) {
                boneTransform = actorBhv.transform;
            }

            return SpawnVFXOnTransform(boneTransform, vfxPrefab, attachToBone, followBoneRotation, setToRootRotation, layer);
        }

        public static GameObject SpawnVFXOnTransform(Transform boneTransform, GameObject vfxPrefab,
                                                     bool attachToTransform = false, bool followTransformRotation = false, bool setToRootRotation = false, int layer = -1) {
            if(boneTransform != null) {
                // The Animator found upward from the bone is the anchor: attached effects are
                // parented to its transform, and its layer is the default render layer.
                var animator = boneTransform.GetComponentInParent<Animator>();
                if (animator != null) {
                    // Detached effects get no parent, which MoveGameObjectToScene requires, and
                    // are moved into the bone's scene just below.
                    var vfxInstance = GlobalObjectPool.Spawn(vfxPrefab, attachToTransform ? animator.transform : null);

                    if(!attachToTransform) {
                        SceneManager.MoveGameObjectToScene(vfxInstance, boneTransform.gameObject.scene);
                    }

                    if (attachToTransform) {
                        // Attachment uses FollowTargetBhv tracking the bone in local space under
                        // the animator rather than parenting to the bone itself; rotation is
                        // tracked only when requested.
                        var followBhv = vfxInstance.AddOrGetComponent<FollowTargetBhv>();
                        followBhv.m_IsLocalSpace = true;
                        followBhv.m_FollowRotation = followTransformRotation;
                        followBhv.SetTarget(boneTransform);
                    }

                    // -1 means no layer was given, so the effect takes the animator object's
                    // layer; e.g. a character on layer 8 gets its effect on layer 8.
                    if (layer == -1) {
                        layer = animator.gameObject.layer;
                    }

                    vfxInstance.layer = layer;
                    // Inactive renderers are included, so children enabled later also draw on the
                    // chosen layer.
                    foreach (var renderer in vfxInstance.GetComponentsInChildren<Renderer>(true)) {
                        renderer.gameObject.layer = layer;
                    }
                    
                    // When the bone belongs to a combat actor, its material property blocks are
                    // refreshed once the effect exists; the same combatActor also supplies the
                    // root rotation below.
                    var combatActor = boneTransform.GetComponentInParent<CombatActorBhv>();
                    
                    if (combatActor != null) {
                        combatActor.CachedActorBhv.UpdateMaterialPropertyBlocks();
                    }
                    
                    // An attached effect is positioned by FollowTargetBhv, so only detached ones
                    // are placed here, once, at the bone's current position.
                    if(!attachToTransform) {
                        vfxInstance.transform.position = boneTransform.position;
                    }

                    // Rotation is set once, at spawn, unless the bone's rotation is followed; with
                    // setToRootRotation the combat actor's facing wins, and the hierarchy root is
                    // the fallback.
                    if(!followTransformRotation) {
                        // Workaround for off-center hitsparks
                        if(setToRootRotation) {
                            vfxInstance.transform.rotation = combatActor != null ? combatActor.transform.rotation : boneTransform.root.rotation;
                        } else {
                            vfxInstance.transform.rotation = boneTransform.rotation;
                        }
                    }

                    return vfxInstance;
                } else {
                    Debug.LogError("SpawnVFXUtil: Cannot find animator to spawn VFX:" + vfxPrefab.name);
                }
            } else {
                Debug.LogError("SpawnVFXUtil: Cannot find actor to spawn VFX:" + vfxPrefab.name);
            }

            return null;
        }
    }
}
